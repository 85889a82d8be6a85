using System;
using System.Data;
using JallaRel.SQLite;
using Xunit;

namespace JallaRel.SQLite.Tests
{
	public class DataAdapterTests
	{
		internal const string People = "CREATE TABLE people (id INTEGER PRIMARY KEY, name TEXT NOT NULL, score REAL)";
		/// <summary>
		/// Cy's NULL score exercises null handling in generated commands and in Names.
		/// </summary>
		internal const string Rows = "INSERT INTO people VALUES (1, 'Ann', 1.5), (2, 'Bob', 2.5), (3, 'Cy', NULL)";

		/// <summary>
		/// Each row prints as id, name and score joined, and NULL prints as nothing. The initial
		/// rows give "1Ann1.5,2Bob2.5,3Cy".
		/// </summary>
		internal static string Names(SQLiteConnection connection)
		{
			return (string)new SQLiteCommand("SELECT group_concat(id || name || ifnull(score, ''), ',') FROM people", connection).ExecuteScalar();
		}

		private static string ColumnList(DataTable table)
		{
			string list = "";
			foreach (DataColumn column in table.Columns)
				list += (list == "" ? "" : ",") + column.ColumnName + ":" + column.DataType.Name;
			return list;
		}

		[Fact]
		public void FillsDataSetsAndTablesFromEachConstructor()
		{
			string path = TestConnections.NewDatabase();
			using (var connection = TestConnections.Open("Data Source=" + path + ";Pooling=False"))
			{
				new SQLiteCommand(People, connection).ExecuteNonQuery();
				new SQLiteCommand(Rows, connection).ExecuteNonQuery();
				const string select = "SELECT * FROM people";
				var byString = new SQLiteDataAdapter(select, "Data Source=" + path + ";Pooling=False");
				// The adapter built from a string gets its own connection, which is not open. It
				// is opened here and closed at the end.
				TestConnections.Open(byString.SelectCommand.Connection);
				var adapters = new[] { new SQLiteDataAdapter { SelectCommand = new SQLiteCommand(select, connection) },
					new SQLiteDataAdapter(new SQLiteCommand(select, connection)), byString, new SQLiteDataAdapter(select, connection) };
				foreach (var adapter in adapters)
				{
					var set = new DataSet();
					Assert.Equal(3, adapter.Fill(set));
					// Filling a DataSet names the first table "Table". Column types follow the
					// declared types: INTEGER Int64, TEXT String, REAL Double.
					Assert.Equal("id:Int64,name:String,score:Double", ColumnList(set.Tables["Table"]));
					var table = new DataTable();
					Assert.Equal(3, adapter.Fill(table));
					Assert.Equal("Bob", table.Rows[1]["name"]);
				}
				byString.SelectCommand.Connection.Close();
			}
		}

		[Fact]
		public void FillMapsNamesTypesAndRecordRanges()
		{
			using (var connection = TestConnections.OpenNew(People, Rows))
			{
				var adapter = new SQLiteDataAdapter("SELECT id, name, name || '!' AS name, score AS name1 FROM people", connection);
				var set = new DataSet();
				adapter.Fill(set);
				// Duplicate names get a numeric suffix. "name1" is already taken by the alias, so
				// the second "name" becomes name2.
				Assert.Equal("id:Int64,name:String,name2:String,name1:Double", ColumnList(set.Tables[0]));
				Assert.Equal("Ann!", set.Tables[0].Rows[0]["name2"]);

				adapter.ReturnProviderSpecificTypes = true;
				set = new DataSet();
				adapter.Fill(set);
				// With ReturnProviderSpecificTypes on, text columns hold SQLiteText wrappers.
				Assert.Equal(typeof(SQLiteText), set.Tables[0].Columns["name"].DataType);
				Assert.Equal("Ann", set.Tables[0].Rows[0]["name"].ToString());

				adapter.ReturnProviderSpecificTypes = false;
				adapter.SelectCommand.CommandText = "SELECT id, name FROM people";
				adapter.TableMappings.Add("Table", "Persons").ColumnMappings.Add("name", "FullName");
				set = new SQLiteDataSet();
				// Start 1 and maximum 1 read only Bob. The mappings rename Table to Persons and
				// name to FullName, and SQLiteDataSet creates SQLiteDataTable tables.
				Assert.Equal(1, adapter.Fill(set, 1, 1, "Table"));
				DataTable persons = set.Tables["Persons"];
				Assert.IsType<SQLiteDataTable>(persons);
				Assert.Equal("id:Int64,FullName:String", ColumnList(persons));
				Assert.Equal("Bob", persons.Rows[0]["FullName"]);

				// Refilling adds the three rows to the one already there, giving four, and keeps
				// the mapped schema.
				Assert.Equal(3, adapter.Fill(set));
				Assert.Equal("id:Int64,FullName:String", ColumnList(persons));
				Assert.Equal(4, persons.Rows.Count);
			}
		}

		[Fact]
		public void UpdateWritesChangesThroughTheCommandsWithTypedEvents()
		{
			foreach (int batchSize in new[] { 1, 2 })
				using (var connection = TestConnections.OpenNew(People, Rows))
				{
					var adapter = new SQLiteDataAdapter("SELECT * FROM people", connection);
					adapter.InsertCommand = new SQLiteCommand("INSERT INTO people VALUES (:id, :name, :score)", connection);
					adapter.UpdateCommand = new SQLiteCommand("UPDATE people SET name = :name WHERE id = :id", connection);
					adapter.DeleteCommand = new SQLiteCommand("DELETE FROM people WHERE id = :id", connection);
					foreach (var command in new[] { adapter.InsertCommand, adapter.UpdateCommand, adapter.DeleteCommand })
					{
						// None means nothing is read back into the row after each command runs.
						command.UpdatedRowSource = UpdateRowSource.None;
						command.Parameters.Add("id", SQLiteType.Int64, 0, "id");
						command.Parameters.Add("name", SQLiteType.Text, 0, "name");
						command.Parameters.Add("score", SQLiteType.Double, 0, "score");
					}
					adapter.UpdateBatchSize = batchSize;
					string events = "";
					adapter.RowUpdating += (sender, e) => events += e.Command.CommandText.Substring(0, 1);
					adapter.RowUpdated += (sender, e) => events += e.StatementType == StatementType.Batch ? "b" + e.RowCount + e.RecordsAffected : e.Command.Connection == connection ? "+" : "?";
					var table = new DataTable();
					adapter.Fill(table);
					table.Rows[0]["name"] = "Anne";
					table.Rows[1].Delete();
					table.Rows.Add(4, "Dee", 4.5);

					Assert.Equal(3, adapter.Update(table));
					Assert.Equal("1Anne1.5,3Cy,4Dee4.5", Names(connection));
					// With batch size 2, the update and delete go in one batch reported as b22 (2
					// rows, 2 affected), and the insert goes alone as b11. With batch size 1, each
					// row is reported on its own with "+".
					Assert.Equal(batchSize == 1 ? "U+D+I+" : "UDb22Ib11", events);
				}
		}

		[Fact]
		public void BuilderGeneratesQuotedCommandsForTheKeyedTable()
		{
			using (var connection = TestConnections.OpenNew(People, Rows))
			{
				var adapter = new SQLiteDataAdapter("SELECT * FROM people", connection);
				var builder = new SQLiteCommandBuilder(adapter);
				// Names are quoted and qualified with "main", and parameters are numbered :p1
				// onward in column order.
				Assert.Equal("INSERT INTO \"main\".\"people\" (\"id\", \"name\", \"score\") VALUES (:p1, :p2, :p3)", builder.GetInsertCommand().CommandText);
				// Delete matches every original value. The nullable score needs a null flag and a
				// value, so three columns take four parameters.
				Assert.Equal("DELETE FROM \"main\".\"people\" WHERE ((\"id\" = :p1) AND (\"name\" = :p2) AND ((:p3 = 1 AND \"score\" IS NULL) OR (\"score\" = :p4)))", builder.GetDeleteCommand().CommandText);
				Assert.Equal(4, builder.GetDeleteCommand().Parameters.Count);

				// OverwriteChanges with KeyFields keys the WHERE on name only; UpdatingFields
				// limits SET to score.
				builder.ConflictOption = ConflictOption.OverwriteChanges;
				builder.KeyFields = "\"name\"";
				builder.UpdatingFields = "score";
				Assert.Equal("UPDATE \"main\".\"people\" SET \"score\" = :p1 WHERE ((\"name\" = :p2))", builder.GetUpdateCommand().CommandText);
				// Building an insert from an explicit field list leaves the update settings
				// unchanged, as the next line checks.
				Assert.Equal("INSERT INTO \"main\".\"people\" (\"id\", \"name\") VALUES (:p1, :p2)", builder.GetInsertCommand(new[] { "id", "name" }, false).CommandText);
				Assert.Equal("UPDATE \"main\".\"people\" SET \"score\" = :p1 WHERE ((\"name\" = :p2))", builder.GetUpdateCommand().CommandText);

				// With UpdatingFields empty, the update still writes the changed row keyed on
				// name, and the delete and insert go through too.
				builder.UpdatingFields = "";
				var table = new DataTable();
				adapter.Fill(table);
				table.Rows[0]["score"] = 9.5;
				table.Rows[2].Delete();
				table.Rows.Add(5, "Eve");
				Assert.Equal(3, adapter.Update(table));
				Assert.Equal("1Ann9.5,2Bob2.5,5Eve", Names(connection));
			}
		}

		[Fact]
		public void DeriveParametersFillsTheParametersFromTheText()
		{
			// A ':x' inside a string literal is no parameter. The repeated :a yields one entry, ?
			// yields an unnamed one, $c in the second statement counts, and "old" is dropped.
			var command = new SQLiteCommand("SELECT * FROM t WHERE a = :a AND b = @b AND c = ? AND d = ':x' AND e = :a; SELECT $c");
			command.Parameters.AddWithValue("old", 1);
			SQLiteCommandBuilder.DeriveParameters(command);
			string names = "";
			foreach (SQLiteParameter parameter in command.Parameters)
				names += "[" + parameter.ParameterName + "]";
			Assert.Equal("[a][b][][c]", names);

			// With ParameterCheck on, derivation after Clear adds no parameters.
			command.ParameterCheck = true;
			command.Parameters.Clear();
			SQLiteCommandBuilder.DeriveParameters(command);
			Assert.Equal(0, command.Parameters.Count);
			Assert.Throws<ArgumentNullException>(() => SQLiteCommandBuilder.DeriveParameters(null));
		}

		[Fact]
		public void TicksDatesFillAsDateTime()
		{
			var moment = new DateTime(2024, 3, 5, 14, 7, 9);
			using (var connection = TestConnections.Open("Data Source=" + TestConnections.NewDatabase() + ";Pooling=False;DateTime Format=Ticks"))
			{
				new SQLiteCommand("CREATE TABLE d (d DATETIME)", connection).ExecuteNonQuery();
				var insert = new SQLiteCommand("INSERT INTO d VALUES (:d)", connection);
				insert.Parameters.AddWithValue("d", moment);
				insert.ExecuteNonQuery();
				using (var reader = new SQLiteCommand("SELECT d FROM d", connection).ExecuteReader())
				{
					Assert.True(reader.Read());
					// With DateTime Format=Ticks, the value reads back exactly through the reader,
					// the provider value and the adapter.
					Assert.Equal(moment, reader.GetValue(0));
					Assert.Equal(moment, ((SQLiteDateTime)reader.GetProviderSpecificValue(0)).Value);
				}
				var table = new DataTable();
				new SQLiteDataAdapter("SELECT d FROM d", connection).Fill(table);
				Assert.Equal(moment, table.Rows[0][0]);
			}
		}

		[Fact]
		public void BuilderQuotingRules()
		{
			var builder = new SQLiteCommandBuilder();
			// Dotted names are split and each part quoted. Embedded quotes are doubled, and an
			// already quoted part is not quoted twice.
			Assert.Equal("\"main\".\"my\"\"tab\"", builder.QuoteIdentifier("main.my\"tab"));
			Assert.Equal("\"main\".\"tab\"", builder.QuoteIdentifier("\"main\".tab"));
			Assert.Equal("my\"tab", builder.UnquoteIdentifier("\"my\"\"tab\""));
			Assert.Equal("The identifier tab is not quoted.", Assert.Throws<ArgumentException>(() => builder.UnquoteIdentifier("tab")).Message);
			builder.Quoted = false;
			Assert.Equal("main.tab", builder.QuoteIdentifier("main.tab"));
			Assert.Throws<InvalidOperationException>(() => builder.SchemaSeparator = ":");
		}
	}
}
