using System;
using System.Data;
using System.Linq;
using System.Reflection;
using JallaRel.SQLite;
using Xunit;

namespace JallaRel.SQLite.Tests
{
	public class DataTableTests
	{
		private const string People = DataAdapterTests.People;
		private const string Rows = DataAdapterTests.Rows;

		/// <summary>
		/// Reaches the protected FillPage as a table of a derived type would.
		/// </summary>
		private class PagedTable : SQLiteDataTable
		{
			public PagedTable(string select, SQLiteConnection connection) : base(select, connection) { }

			public int Page(int startRecord, int pageSize)
			{
				return FillPage(SelectCommand, startRecord, pageSize);
			}
		}

		/// <summary>
		/// Opens behind the licence check, as the table's own Open call would.
		/// </summary>
		private class TestConnection : SQLiteConnection
		{
			public TestConnection(string connectionString) : base(connectionString) { }

			public override void Open()
			{
				TestConnections.Open(this);
			}
		}

		[Fact]
		public void ActiveTableFillsItselfWithSchemaRulesAndWritesBack()
		{
			using (var connection = TestConnections.OpenNew(People, Rows, "CREATE UNIQUE INDEX people_name ON people (name)"))
			{
				var table = new SQLiteDataTable("SELECT * FROM people", connection);
				string updating = "";
				table.RowUpdating += (sender, e) => updating += e.StatementType.ToString()[0];
				// Activating fills the table and reads the schema: id becomes the key, NOT NULL
				// clears AllowDBNull, and the unique index becomes a UniqueConstraint.
				table.Active = true;
				Assert.Equal(3, table.Rows.Count);
				Assert.Equal(new[] { table.Columns["id"] }, table.PrimaryKey);
				Assert.False(table.Columns["name"].AllowDBNull);
				Assert.Contains(table.Constraints.Cast<Constraint>(), c => c is UniqueConstraint && ((UniqueConstraint)c).Columns.Contains(table.Columns["name"]));
				Assert.True(table.Columns["score"].AllowDBNull);
				Assert.Equal(typeof(long), table.Columns["id"].DataType);

				table.Rows[0]["name"] = "Anne";
				table.Rows[1].Delete();
				table.Rows.Add(4, "Dee", 4.5);
				// RowUpdating sees update, delete and insert in that order. Afterwards the changes
				// are accepted, so the new row is Unchanged.
				Assert.Equal(3, table.Update());
				Assert.Equal("UDI", updating);
				Assert.Equal("1Anne1.5,3Cy,4Dee4.5", DataAdapterTests.Names(connection));
				Assert.Equal(DataRowState.Unchanged, table.Rows[2].RowState);

				table.Active = false;
				// Deactivating empties the rows.
				Assert.Equal(0, table.Rows.Count);
				table.BeginInit();
				// Between BeginInit and EndInit, activation waits for EndInit.
				table.Active = true;
				Assert.Equal(0, table.Rows.Count);
				table.EndInit();
				Assert.Equal(3, table.Rows.Count);
			}
		}

		[Fact]
		public void CreateColumnsBuildsTheSchemaWithoutRows()
		{
			using (var connection = TestConnections.OpenNew(People, Rows))
			{
				var table = new SQLiteDataTable("SELECT * FROM people", connection);
				// CreateColumns is not public. It builds the columns and the key but loads no
				// rows.
				typeof(SQLiteDataTable).GetMethod("CreateColumns", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(table, null);
				Assert.Equal(3, table.Columns.Count);
				Assert.Equal(new[] { table.Columns["id"] }, table.PrimaryKey);
				Assert.Equal(0, table.Rows.Count);
			}
		}

		[Fact]
		public void FillPageReadsOnePageOfRows()
		{
			using (var connection = TestConnections.OpenNew(People, Rows, "INSERT INTO people VALUES (4, 'Dee', NULL)"))
			{
				var table = new PagedTable("SELECT * FROM people ORDER BY id", connection);
				// Start 1 skips Ann and reads two rows.
				Assert.Equal(2, table.Page(1, 2));
				Assert.Equal("Bob,Cy", table.Rows[0]["name"] + "," + table.Rows[1]["name"]);
				// A page size of 0 still reads what remains (Dee), appended after the rows already
				// loaded, so it lands at index 2.
				Assert.Equal(1, table.Page(3, 0));
				Assert.Equal("Dee", table.Rows[2]["name"]);

				var closed = new TestConnection("Data Source=" + TestConnections.NewDatabase() + ";Pooling=False");
				// When the query fails on a connection the table opened itself, Page and Fill both
				// leave it closed again.
				Assert.ThrowsAny<SQLiteException>(() => new PagedTable("SELECT * FROM missing", closed).Page(0, 1));
				Assert.Equal(ConnectionState.Closed, closed.State);
				Assert.ThrowsAny<SQLiteException>(() => new SQLiteDataTable("SELECT * FROM missing", closed).Fill());
				Assert.Equal(ConnectionState.Closed, closed.State);
			}
		}

		[Fact]
		public void ResultsNotOfOneTableGetNoKeyAndMappedNames()
		{
			using (var connection = TestConnections.OpenNew(People, Rows, "CREATE TABLE pets (id INTEGER PRIMARY KEY, owner INTEGER)", "INSERT INTO pets VALUES (7, 1)"))
			{
				var join = new SQLiteDataTable("SELECT pets.id AS pet, people.name AS name FROM pets JOIN people ON people.id = pets.owner", connection);
				join.TableMapping.ColumnMappings.Add("name", "Owner");
				join.Active = true;
				// Joins and expressions have no single source table, so no key is set; column
				// mappings still rename name to Owner.
				Assert.Empty(join.PrimaryKey);
				Assert.Equal("Ann", join.Rows[0]["Owner"]);

				var expression = new SQLiteDataTable("SELECT id * 2 AS twice, id FROM people", connection);
				expression.Active = true;
				Assert.Empty(expression.PrimaryKey);
				Assert.Equal(6L, expression.Rows[2]["twice"]);
			}
		}

		[Fact]
		public void TypedDataSetTablesUseItsConnection()
		{
			using (var connection = TestConnections.OpenNew(People, Rows))
			{
				// A table whose command has no connection uses the data set's connection, without
				// assigning it to the command.
				var set = new SQLiteDataSet { Connection = connection };
				var table = Assert.IsType<SQLiteDataTable>(set.CreateDataTable());
				table.TableName = "people";
				table.SelectCommand = new SQLiteCommand("SELECT * FROM people");
				table.TableMapping.ColumnMappings.Add("score", "Points");
				set.Tables.Add(table);
				table.Active = true;
				Assert.Equal(3, table.Rows.Count);
				Assert.Null(table.SelectCommand.Connection);

				// Points maps back to score when writing.
				table.Rows[2]["Points"] = 3.5;
				Assert.Equal(1, table.Update());
				Assert.Equal("1Ann1.5,2Bob2.5,3Cy3.5", DataAdapterTests.Names(connection));
			}
		}
	}
}
