using System;
using System.IO;
using JallaRel.SQLite;

namespace JallaRel.Example
{
	/// <summary>
	/// Opens a database file, creates a table, inserts rows with parameters and reads them back.
	/// </summary>
	internal static class Program
	{
		private static int Main(string[] args)
		{
			string file = args.Length > 0 ? args[0] : Path.Combine(Path.GetTempPath(), "example.db");
			SQLiteConnection.CreateFile(file);
			using (var connection = new SQLiteConnection("Data Source=" + file))
			{
				try
				{
					connection.Open();
				}
				catch (SQLiteException e)
				{
					Console.WriteLine("Open refused: no licence for this provider. " + e.Message);
					return 1;
				}

				// There is no IF NOT EXISTS, so the table must be absent. An INTEGER PRIMARY KEY
				// column is SQLite's rowid, so the two inserts get ids 1 and 2.
				new SQLiteCommand("CREATE TABLE person (id INTEGER PRIMARY KEY, name TEXT, born DATETIME)", connection).ExecuteNonQuery();
				var insert = new SQLiteCommand("INSERT INTO person (name, born) VALUES (:name, :born)", connection);
				// The parameters are added once. Each row only replaces their values and reruns
				// the same command.
				insert.Parameters.Add("name", SQLiteType.Text);
				insert.Parameters.Add("born", SQLiteType.DateTime);
				foreach (var person in new[] { Tuple.Create("Ada", new DateTime(1815, 12, 10)), Tuple.Create("Alan", new DateTime(1912, 6, 23)) })
				{
					insert.Parameters["name"].Value = person.Item1;
					insert.Parameters["born"].Value = person.Item2;
					insert.ExecuteNonQuery();
				}

				using (var reader = new SQLiteCommand("SELECT id, name, born FROM person ORDER BY id", connection).ExecuteReader())
				{
					while (reader.Read())
						Console.WriteLine("{0} {1} {2:yyyy-MM-dd}", reader.GetInt64(0), reader.GetString(1), reader.GetDateTime(2));
				}
			}
			return 0;
		}
	}
}
