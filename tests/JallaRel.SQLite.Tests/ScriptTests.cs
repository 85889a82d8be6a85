using System;
using System.IO;
using System.Text;
using JallaRel.Common;
using JallaRel.SQLite;
using Xunit;

namespace JallaRel.SQLite.Tests
{
	public class ScriptTests
	{
		private const string Script =
			"CREATE TABLE a (x);\n" +
			"-- a comment; not a statement\n" +
			"INSERT INTO a VALUES ('x;y'); /* ; */ ;;\n" +
			"CREATE TRIGGER tr AFTER INSERT ON a BEGIN\n" +
			"  UPDATE a SET x = CASE WHEN x THEN 1 END;\n" +
			"END;\n" +
			"  SELECT \"a;b\" FROM a\n";

		[Fact]
		public void SplitsAScriptIntoItsStatements()
		{
			var fromText = new SQLiteScript();
			fromText.ScriptText = Script;
			var scripts = new[] { fromText, new SQLiteScript(new StringReader(Script)),
				new SQLiteScript(new MemoryStream(Encoding.UTF8.GetBytes(Script))) };
			foreach (SQLiteScript script in scripts)
			{
				SqlStatement[] statements = script.Statements;
				Assert.Equal(new[] { "CREATE TABLE a (x)", "INSERT INTO a VALUES ('x;y')",
					"CREATE TRIGGER tr AFTER INSERT ON a BEGIN\n  UPDATE a SET x = CASE WHEN x THEN 1 END;\nEND",
					"SELECT \"a;b\" FROM a" }, Array.ConvertAll(statements, st => st.Text));
				Assert.Equal(new[] { 1, 3, 4, 7 }, Array.ConvertAll(statements, st => st.Line));
				Assert.Equal(new[] { 1, 1, 1, 3 }, Array.ConvertAll(statements, st => st.Column));
				Assert.Equal(Script.IndexOf("SELECT", StringComparison.Ordinal), statements[3].Offset);
				// Running needs an open connection.
				Assert.Throws<InvalidOperationException>(() => script.Execute());
			}
		}

		[Fact]
		public void RunsAScriptOnAConnection()
		{
			using (var connection = TestConnections.OpenNew())
			{
				new SQLiteScript(Script, connection).Execute();
				Assert.Equal("x;y", new SQLiteCommand("SELECT x FROM a", connection).ExecuteScalar());
				new SQLiteCommand("INSERT INTO a VALUES (2)", connection).ExecuteNonQuery();
				// The trigger ran: it set every x to CASE WHEN x THEN 1 END.
				Assert.Equal(",1", new SQLiteCommand("SELECT group_concat(ifnull(x, '')) FROM a", connection).ExecuteScalar());

				var failing = new SQLiteScript("CREATE TABLE b (y); INSERT INTO b VALUES (3); INSERT INTO missing VALUES (1); INSERT INTO b VALUES (4)", connection);
				var error = Assert.Throws<SQLiteException>(() => failing.Execute());
				Assert.Contains("no such table", error.Message);
				Assert.Equal(1L, new SQLiteCommand("SELECT count(*) FROM b WHERE y = 3", connection).ExecuteScalar());
				Assert.Equal(0L, new SQLiteCommand("SELECT count(*) FROM b WHERE y = 4", connection).ExecuteScalar());
			}
		}
	}
}
