using System;
using System.ComponentModel;
using System.ComponentModel.Design.Serialization;
using System.Data;
using JallaRel.SQLite;
using Xunit;

namespace JallaRel.SQLite.Tests
{
	public class CommandTests
	{
		/// <summary>
		/// One column per storage kind. n is always left null.
		/// </summary>
		private const string Table = "CREATE TABLE t (i INTEGER, r REAL, s TEXT, b BLOB, d DATETIME, g GUID, n INT)";

		[Fact]
		public void RunsSqlWithParametersOfEachKind()
		{
			var guid = Guid.NewGuid();
			var moment = new DateTime(2024, 3, 5, 14, 7, 9, 250);
			// Each pass runs with the default options and then with ticks and text GUIDs, which
			// change how d and g are stored.
			foreach (string options in new[] { "", ";DateTime Format=Ticks;Binary GUID=False" })
			{
				using (var connection = TestConnections.Open("Data Source=" + TestConnections.NewDatabase() + ";Pooling=False" + options))
				{
					new SQLiteCommand(Table, connection).ExecuteNonQuery();
					// The three SQL prefixes all bind. Names match with or without a prefix, and
					// ":r" still binds @r.
					var insert = new SQLiteCommand("INSERT INTO t VALUES (:i, @r, $s, :b, :d, :g, :n)", connection);
					// 5000000000 is beyond Int32 range, so only a 64-bit binding keeps it.
					insert.Parameters.Add("i", SQLiteType.Int64).Value = 5000000000L;
					insert.Parameters.AddWithValue(":r", 2.5);
					insert.Parameters.Add(new SQLiteParameter("$s", "it's"));
					insert.Parameters.AddWithValue("b", new byte[] { 1, 2, 3 });
					insert.Parameters.AddWithValue("d", moment).DbType = DbType.DateTime2;
					insert.Parameters.AddWithValue("g", guid);
					insert.Parameters.AddWithValue("n", DBNull.Value);
					Assert.Equal(1, insert.ExecuteNonQuery());

					// By default the DateTime2 is stored as text and the Guid as a blob. With the
					// options they are stored as integer ticks and as text.
					string storage = options == "" ? "integer real text blob text blob null" : "integer real text blob integer text null";
					Assert.Equal(storage, new SQLiteCommand("SELECT typeof(i)||' '||typeof(r)||' '||typeof(s)||' '||typeof(b)||' '||typeof(d)||' '||typeof(g)||' '||typeof(n) FROM t", connection).ExecuteScalar());

					using (var reader = new SQLiteCommand("SELECT * FROM t", connection).ExecuteReader())
					{
						Assert.True(reader.Read());
						Assert.Equal(5000000000L, reader.GetInt64(0));
						Assert.Equal(2.5, reader.GetDouble(1));
						Assert.Equal("it's", reader.GetString(2));
						Assert.Equal(new byte[] { 1, 2, 3 }, (byte[])reader.GetValue(3));
						// The value round-trips to the millisecond, 250 ms here, under both
						// formats.
						Assert.Equal(moment, reader.GetDateTime(4));
						Assert.Equal(guid, reader.GetGuid(5));
						Assert.True(reader.IsDBNull(6));
					}
				}
			}
		}

		[Fact]
		public void AStatementSQLiteRejectsRaisesItsError()
		{
			using (var connection = TestConnections.OpenNew(Table))
			{
				SQLiteException reported = null;
				// The Error event receives the very exception that is thrown.
				connection.Error += (sender, e) => reported = e.Exception;
				var error = Assert.Throws<SQLiteException>(() => new SQLiteCommand("SELECT * FROM missing", connection).ExecuteNonQuery());
				Assert.Contains("no such table: missing", error.Message);
				Assert.Same(error, reported);

				// A named parameter left unbound is an SQLite error. A command without a
				// connection throws before it reaches SQLite.
				var unbound = new SQLiteCommand("SELECT :absent", connection);
				Assert.Throws<SQLiteException>(() => unbound.ExecuteScalar());
				Assert.Throws<InvalidOperationException>(() => new SQLiteCommand("SELECT 1").ExecuteScalar());

				// A reader made straight from the inner handle has no connection to report to.
				var reader = new SQLiteStatement(connection.GetInnerConnection(), "SELECT abs(x) FROM (SELECT 1 AS x UNION ALL SELECT -9223372036854775807 - 1)").ExecuteReader();
				Assert.True(reader.Read());
				Assert.Contains("integer overflow", Assert.Throws<SQLiteException>(() => reader.Read()).Message);
				reader.Close();
			}
		}

		[Fact]
		public void OnlyStatementsThatChangeRowsCountThem()
		{
			using (var connection = TestConnections.OpenNew(Table, "INSERT INTO t (i) VALUES (1), (2), (3)"))
			{
				Assert.Equal(3, new SQLiteCommand("UPDATE t SET r = 1", connection).ExecuteNonQuery());
				// Statements that change no rows report -1, even when several of them run.
				Assert.Equal(-1, new SQLiteCommand("CREATE TABLE u (x); BEGIN; COMMIT", connection).ExecuteNonQuery());
				// 3 plus 3 is 6. The CREATE, the empty statement and the comment add nothing.
				Assert.Equal(6, new SQLiteCommand("UPDATE t SET r = 2; CREATE TABLE v (x);; /* c */ UPDATE t SET r = 3", connection).ExecuteNonQuery());
				using (var reader = new SQLiteCommand("DELETE FROM t WHERE i = 1; CREATE TABLE w (x)", connection).ExecuteReader())
				{
					// RecordsAffected is per statement: 1 for the DELETE, then -1 for the CREATE.
					Assert.Equal(1, reader.RecordsAffected);
					Assert.True(reader.NextResult());
					Assert.Equal(-1, reader.RecordsAffected);
				}
			}
		}

		[Fact]
		public void BlobParametersStoreTheBlobsBytes()
		{
			var blob = new SQLiteBlob();
			blob.Write(new byte[] { 7, 8, 9 }, 0, 3);
			Assert.Equal(new byte[] { 7, 8, 9 }, blob.Value);
			Assert.Equal(new byte[] { 7, 8, 9 }, blob.GetBytes());
			using (var connection = TestConnections.OpenNew(Table))
			{
				var insert = new SQLiteCommand("INSERT INTO t (b) VALUES (:b)", connection);
				insert.Parameters.Add("b", SQLiteType.Blob).Value = blob;
				insert.ExecuteNonQuery();
				// Under the Blob type, the text is stored as its UTF-8 bytes: "Grüße" is 5
				// characters but 7 bytes, hence "3,7".
				insert.Parameters[0].Value = new SQLiteText("Grüße");
				insert.ExecuteNonQuery();
				Assert.Equal("3,7", new SQLiteCommand("SELECT group_concat(length(b)) FROM t", connection).ExecuteScalar());
			}
		}

		[Fact]
		public void ReadsResultsOfSeveralStatements()
		{
			using (var connection = TestConnections.OpenNew(Table, "INSERT INTO t (i, s) VALUES (1, 'one'), (2, NULL)"))
			{
				// The ? parameter binds by position, whatever it is named.
				var command = new SQLiteCommand("UPDATE t SET r = 1.5; SELECT i, s, d FROM t ORDER BY i; SELECT count(*) AS n FROM t WHERE i > ?", connection);
				command.Parameters.Add(new SQLiteParameter("any", 1));
				using (var reader = command.ExecuteReader())
				{
					// The UPDATE is the first result: no columns and 2 rows changed.
					Assert.Equal(0, reader.FieldCount);
					Assert.Equal(2, reader.RecordsAffected);
					Assert.True(reader.NextResult());
					Assert.True(reader.HasRows);
					Assert.Equal(3, reader.FieldCount);
					Assert.Equal("s", reader.GetName(1));
					// GetOrdinal ignores case.
					Assert.Equal(1, reader.GetOrdinal("S"));
					Assert.Equal(typeof(long), reader.GetFieldType(0));
					// The declared DATETIME gives the field type even though every d is null.
					Assert.Equal(typeof(DateTime), reader.GetFieldType(2));
					Assert.Equal("TEXT", reader.GetDataTypeName(1));
					// Values cannot be read before Read.
					Assert.Throws<InvalidOperationException>(() => reader.GetValue(0));

					Assert.True(reader.Read());
					var values = new object[3];
					Assert.Equal(3, reader.GetValues(values));
					// A null column reads as DBNull.Value.
					Assert.Equal(new object[] { 1L, "one", DBNull.Value }, values);
					Assert.Equal(1, reader.GetInt32(0));
					Assert.Equal("one", reader["s"]);
					reader.GetProviderSpecificValues(values);
					Assert.IsType<SQLiteText>(values[1]);
					Assert.Equal("one", ((SQLiteText)values[1]).Value);
					Assert.IsType<SQLiteText>(reader.GetSQLiteText(1));
					// An integer column cannot be read as a Guid.
					Assert.Throws<InvalidCastException>(() => reader.GetGuid(0));

					Assert.True(reader.Read());
					Assert.True(reader.IsDBNull(1));
					Assert.False(reader.Read());

					Assert.True(reader.NextResult());
					Assert.True(reader.Read());
					Assert.Equal(typeof(long), reader.GetFieldType(0));
					Assert.Equal(1L, reader.GetValue(0));
					Assert.False(reader.NextResult());
					Assert.False(reader.Read());
				}

				// A reader whose command nothing holds any more still reaches the next statement.
				Func<SQLiteDataReader> open = () => new SQLiteCommand("SELECT 1; SELECT 2", connection).ExecuteReader();
				using (var reader = open())
				{
					// The collection runs finalizers on the unreferenced command, and the reader
					// must still reach SELECT 2.
					GC.Collect();
					GC.WaitForPendingFinalizers();
					Assert.True(reader.NextResult());
					Assert.True(reader.Read());
					Assert.Equal(2L, reader.GetValue(0));
				}

				using (var reader = new SQLiteCommand("SELECT i FROM t WHERE i > 5", connection).ExecuteReader())
				{
					Assert.False(reader.HasRows);
					Assert.False(reader.Read());
					reader.Close();
					Assert.True(reader.IsClosed);
					// After Close, even metadata such as FieldCount throws.
					Assert.Throws<InvalidOperationException>(() => reader.FieldCount);
				}
			}
		}

		[Fact]
		public void ClosingTheConnectionClosesItsReaders()
		{
			var connection = TestConnections.OpenNew(Table, "INSERT INTO t (i) VALUES (1)");
			// CloseConnection ties the connection's lifetime to the reader's Close.
			var reader = new SQLiteCommand("SELECT i FROM t", connection).ExecuteReader(CommandBehavior.CloseConnection);
			Assert.True(reader.Read());
			reader.Close();
			Assert.Equal(ConnectionState.Closed, connection.State);
		}

		[Fact]
		public void TheParameterCollectionKeepsItsParameters()
		{
			var command = new SQLiteCommand();
			var parameters = command.Parameters;
			var a = parameters.Add("a", SQLiteType.Int32);
			var b = parameters.Add("b", SQLiteType.Text, 10, "col");
			parameters.AddRange(new[] { new SQLiteParameter("c", 1), new SQLiteParameter("d", 2) });
			parameters.Insert(0, new SQLiteParameter("z", 0));
			Assert.Equal(5, parameters.Count);
			// Inserting at 0 gives the order z, a, b, c, d, so index 4 is d.
			Assert.Same(parameters, parameters[4].Parent);
			// Lookup by name ignores case.
			Assert.Same(b, parameters["B"]);
			Assert.Equal(2, parameters.IndexOf("b"));
			Assert.True(parameters.Contains("d"));
			Assert.Equal("col", b.SourceColumn);
			Assert.Equal(DbType.Int32, a.DbType);

			parameters.Remove(a);
			Assert.Null(a.Parent);
			// After a and z go, RemoveAt(0) takes b and leaves c and d.
			parameters.RemoveAt("z");
			parameters.RemoveAt(0);
			Assert.Equal(2, parameters.Count);
			Assert.Throws<IndexOutOfRangeException>(() => parameters.RemoveAt("missing"));
			// Add(object) takes only SQLiteParameter instances.
			Assert.Throws<ArgumentException>(() => parameters.Add((object)"not a parameter"));
			var c = parameters[0];
			parameters.Clear();
			Assert.Equal(0, parameters.Count);
			// Clear unparents every parameter it removes.
			Assert.Null(c.Parent);
		}

		[Fact]
		public void ParametersSerializeAsTheConstructorThatRebuildsThem()
		{
			var converter = TypeDescriptor.GetConverter(typeof(SQLiteParameter));
			var parameters = new[]
			{
				new SQLiteParameter("text", "value"),
				new SQLiteParameter("typed", SQLiteType.Int32),
				new SQLiteParameter("sized", SQLiteType.Text, 20),
				new SQLiteParameter("column", SQLiteType.Blob, 0, "source"),
				new SQLiteParameter("full", SQLiteType.Int64, 8, ParameterDirection.InputOutput, false, 0, 0, "src", DataRowVersion.Original, 42L),
				new SQLiteParameter("mapped", SQLiteType.Double, 0, ParameterDirection.Input, true, 0, 0, "src", DataRowVersion.Current, true, 1.5),
			};
			// The smallest constructor that rebuilds each parameter: name and value or type 2,
			// plus size 3, plus source column 4, the full form 10, and with
			// SourceColumnNullMapping 11.
			int[] arguments = { 2, 2, 3, 4, 10, 11 };
			for (int i = 0; i < parameters.Length; i++)
			{
				var p = parameters[i];
				var descriptor = (InstanceDescriptor)converter.ConvertTo(p, typeof(InstanceDescriptor));
				Assert.Equal(arguments[i], descriptor.Arguments.Count);
				var rebuilt = (SQLiteParameter)descriptor.Invoke();
				Assert.Equal(p.ParameterName, rebuilt.ParameterName);
				Assert.Equal(p.SQLiteType, rebuilt.SQLiteType);
				Assert.Equal(p.Size, rebuilt.Size);
				Assert.Equal(p.Direction, rebuilt.Direction);
				Assert.Equal(p.IsNullable, rebuilt.IsNullable);
				Assert.Equal(p.SourceColumn, rebuilt.SourceColumn);
				Assert.Equal(p.SourceVersion, rebuilt.SourceVersion);
				Assert.Equal(p.SourceColumnNullMapping, rebuilt.SourceColumnNullMapping);
				Assert.Equal(p.Value, rebuilt.Value);
			}
		}
	}
}
