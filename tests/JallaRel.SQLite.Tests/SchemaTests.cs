using System;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using JallaRel.SQLite;
using Xunit;

namespace JallaRel.SQLite.Tests
{
	public class SchemaTests
	{
		private static readonly string[] Database =
		{
			"CREATE TABLE customer (id INTEGER PRIMARY KEY, name VARCHAR(40) NOT NULL, email TEXT UNIQUE, region TEXT DEFAULT 'north')",
			"CREATE TABLE orderline (order_no INTEGER, line INTEGER, customer_id INTEGER NOT NULL REFERENCES customer(id), amount DECIMAL(10,2), PRIMARY KEY (order_no, line))",
			"CREATE INDEX ix_orderline_customer ON orderline(customer_id)",
			"CREATE INDEX ix_customer_name_region ON customer(name, region)",
			"CREATE VIEW v_orders AS SELECT c.name AS customer, o.amount FROM customer c JOIN orderline o ON o.customer_id = c.id",
			"CREATE TRIGGER tr_customer AFTER DELETE ON customer BEGIN DELETE FROM orderline WHERE customer_id = old.id; END",
		};

		private const string Query = "SELECT c.id, c.name AS who, c.email, c.region, o.line, o.amount, 1 + 1 AS two FROM customer c JOIN orderline o ON o.customer_id = c.id";

		private static string[] Column(DataTable table, string column)
		{
			return table.Rows.Cast<DataRow>().Select(row => Convert.ToString(row[column])).ToArray();
		}

		private static DataRow Row(DataTable table, string column, string value)
		{
			return table.Rows.Cast<DataRow>().Single(row => Convert.ToString(row[column]) == value);
		}

		[Fact]
		public void SchemaCollectionsListTheDatabaseObjects()
		{
			using (var connection = TestConnections.OpenNew(Database))
			{
				DataTable collections = connection.GetSchema();
				Assert.Equal(17, collections.Rows.Count);
				foreach (string name in Column(collections, "CollectionName"))
					Assert.NotEmpty(connection.GetSchema(name).Rows);

				Assert.Equal(new[] { "main" }, Column(connection.GetSchema("Catalogs", new[] { "main" }), "Name"));
				Assert.Equal(new[] { "orderline" }, Column(connection.GetSchema("Tables", new[] { "main", "order%" }), "Name"));
				DataRow region = connection.GetSchema("Columns", new[] { "main", "customer", "region" }).Rows.Cast<DataRow>().Single();
				Assert.Equal(new object[] { "TEXT", "'north'", true, true, false }, new[] { region["TypeName"], region["DefaultValue"], region["HasDefaultValue"], region["Nullable"], region["PrimaryKey"] });
				DataRow key = connection.GetSchema("ForeignKeys", new[] { "main", "orderline" }).Rows.Cast<DataRow>().Single();
				Assert.Equal(new object[] { "FK_orderline_customer_0", "customer", "sqlite_master_PK_customer" }, new[] { key["Name"], key["ReferencedTable"], key["ReferencedKey"] });
				DataRow keyColumn = connection.GetSchema("ForeignKeyColumns", new[] { "main", "orderline", "FK_orderline_customer_0" }).Rows.Cast<DataRow>().Single();
				Assert.Equal(new object[] { "customer_id", "customer", "id" }, new[] { keyColumn["Name"], keyColumn["ReferencedTable"], keyColumn["ReferencedColumn"] });
				Assert.Empty(connection.GetSchema("ForeignKeys", new[] { "main", "orderline", "FK_other" }).Rows);
				Assert.Equal(new[] { "v_orders" }, Column(connection.GetSchema("Views", new[] { "main", "v_orders" }), "Name"));
				Assert.Equal(new[] { "amount" }, Column(connection.GetSchema("ViewColumns", new[] { "main", "v_orders", "amount" }), "Name"));
				Assert.Equal(new[] { "ix_customer_name_region", "sqlite_autoindex_customer_1", "sqlite_master_PK_customer" }, Column(connection.GetSchema("Indexes", new[] { "main", "customer" }), "Name").OrderBy(n => n));
				Assert.Equal(new[] { "name:0", "region:1" }, connection.GetSchema("IndexColumns", new[] { "main", "customer", "ix_customer_name_region" }).Rows.Cast<DataRow>().Select(row => row["Name"] + ":" + row["Position"]));
				Assert.Equal(new[] { "tr_customer" }, Column(connection.GetSchema("Triggers", new[] { "main", "customer" }), "Name"));
				Assert.Empty(connection.GetSchema("Triggers", new[] { "main", "orderline" }).Rows);
				Assert.Equal(new[] { "sqlite_master_PK_customer" }, Column(connection.GetSchema("PrimaryKeys", new[] { "main", "customer" }), "Name"));
				Assert.Equal(new[] { "sqlite_autoindex_customer_1", "sqlite_master_PK_customer" }, Column(connection.GetSchema("UniqueKeys", new[] { "main", "customer" }), "Name").OrderBy(n => n));
				Assert.Contains("SELECT", Column(connection.GetSchema("ReservedWords"), "Name"));
				Assert.Equal(connection.ServerVersion, connection.GetSchema("DataSourceInformation").Rows[0]["DataSourceProductVersion"]);
				Assert.Equal("System.Int64", Row(connection.GetSchema("DataTypes"), "TypeName", "INTEGER")["DataType"]);
				Assert.Equal(4, connection.GetSchema("Restrictions").Select("CollectionName = 'IndexColumns'").Length);

				var error = Assert.Throws<ArgumentException>(() => connection.GetSchema("Sequences"));
				Assert.Equal("The requested collection (Sequences) is not defined.", error.Message);
				Assert.Throws<InvalidOperationException>(() => new SQLiteConnection().GetSchema());
			}
		}

		[Fact]
		public void ResultSchemaDescribesTheColumnsOfAQuery()
		{
			using (var connection = TestConnections.OpenNew(Database))
			{
				DataTable schema;
				using (var reader = new SQLiteCommand(Query, connection).ExecuteReader(CommandBehavior.KeyInfo))
					schema = reader.GetSchemaTable();
				Assert.Equal(7, schema.Rows.Count);
				DataRow id = schema.Rows[0], who = schema.Rows[1], email = schema.Rows[2], region = schema.Rows[3], amount = schema.Rows[5], two = schema.Rows[6];
				Assert.Equal(new object[] { typeof(long), true, true, false, "customer", "main" }, new[] { id["DataType"], id["IsKey"], id["IsUnique"], id["AllowDBNull"], id["BaseTableName"], id["BaseCatalogName"] });
				Assert.Equal(new object[] { "who", "name", true, 40, "VARCHAR", false, false }, new[] { who["ColumnName"], who["BaseColumnName"], who["IsAliased"], who["ColumnSize"], who["DataTypeName"], who["AllowDBNull"], who["IsUnique"] });
				Assert.Equal(new object[] { false, true }, new[] { email["IsUnique"], email["AllowDBNull"] });
				Assert.Equal("'north'", region["DefaultValue"]);
				Assert.Equal(new object[] { typeof(double), "orderline", (short)10, (short)2 }, new[] { amount["DataType"], amount["BaseTableName"], amount["NumericPrecision"], amount["NumericScale"] });
				Assert.Equal(new object[] { true, DBNull.Value }, new[] { two["IsExpression"], two["BaseTableName"] });

				using (var reader = new SQLiteCommand(Query, connection).ExecuteReader(CommandBehavior.SchemaOnly))
				{
					Assert.Equal(Column(schema, "ColumnName"), Column(reader.GetSchemaTable(), "ColumnName"));
					Assert.False(reader.Read());
				}
			}
		}

		[Fact]
		public void ACompositePrimaryKeyIsOneKeyOverAllItsColumns()
		{
			using (var connection = TestConnections.OpenNew(Database))
			{
				DataRow key = connection.GetSchema("PrimaryKeys", new[] { "main", "orderline" }).Rows.Cast<DataRow>().Single();
				Assert.Equal("sqlite_autoindex_orderline_1", key["Name"]);
				Assert.Equal(new[] { "order_no", "line" }, Column(connection.GetSchema("IndexColumns", new[] { "main", "orderline", (string)key["Name"] }), "Name"));
				Assert.DoesNotContain("sqlite_master_PK_orderline", Column(connection.GetSchema("IndexColumns", new[] { "main", "orderline" }), "Index"));

				DataTable columns = connection.GetSchema("Columns", new[] { "main", "orderline" });
				using (var reader = new SQLiteCommand("SELECT order_no, line FROM orderline", connection).ExecuteReader(CommandBehavior.KeyInfo))
				{
					foreach (DataRow column in reader.GetSchemaTable().Rows)
						Assert.Equal(new object[] { true, false }, new[] { column["IsKey"], column["IsUnique"] });
				}
				Assert.Equal(new object[] { true, false }, new[] { Row(columns, "Name", "line")["PrimaryKey"], Row(columns, "Name", "line")["IsUnique"] });
			}
		}

		[Fact]
		public void ViewColumnsNameTheBaseColumnBehindAnAlias()
		{
			using (var connection = TestConnections.OpenNew(Database))
			{
				DataTable columns = connection.GetSchema("ViewColumns", new[] { "main", "v_orders" });
				Assert.Equal(new[] { "customer", "amount" }, Column(columns, "Name"));
				Assert.Equal(new[] { "customer.name", "orderline.amount" }, columns.Rows.Cast<DataRow>().Select(row => row["TableName"] + "." + row["TableColumn"]));
			}
		}

		[Fact]
		public void DataSourceInformationPatternsMatchWhatTheyDescribe()
		{
			using (var connection = TestConnections.OpenNew())
			{
				DataRow information = connection.GetSchema("DataSourceInformation").Rows[0];
				string identifier = (string)information["IdentifierPattern"];
				Assert.Matches(identifier, "customer_2");
				Assert.Matches(identifier, "\"order line\"");
				Assert.DoesNotMatch(identifier, "order line");
				Assert.Matches((string)information["ParameterMarkerPattern"], string.Format((string)information["ParameterMarkerFormat"], "id"));
			}
		}

		[Fact]
		public void CollectionNamesMatchUnderAnyCulture()
		{
			CultureInfo culture = Thread.CurrentThread.CurrentCulture;
			Thread.CurrentThread.CurrentCulture = new CultureInfo("tr-TR");
			try
			{
				using (var connection = TestConnections.OpenNew(Database))
				{
					Assert.NotEmpty(connection.GetSchema("Indexes").Rows);
					using (var reader = new SQLiteCommand("SELECT id FROM customer", connection).ExecuteReader(CommandBehavior.KeyInfo))
						Assert.True((bool)reader.GetSchemaTable().Rows[0]["IsUnique"]);
				}
			}
			finally
			{
				Thread.CurrentThread.CurrentCulture = culture;
			}
		}

		[Fact]
		public void SchemaOnlyLeavesTheDataAlone()
		{
			using (var connection = TestConnections.OpenNew(Database))
			{
				using (var reader = new SQLiteCommand("INSERT INTO customer (name) VALUES ('x')", connection).ExecuteReader(CommandBehavior.SchemaOnly))
					Assert.False(reader.Read());
				Assert.Equal(0L, new SQLiteCommand("SELECT count(*) FROM customer", connection).ExecuteScalar());
			}
		}

		[Fact]
		public void ResultSchemaOfATemporaryTableNamesItsCatalog()
		{
			using (var connection = TestConnections.OpenNew("CREATE TEMP TABLE scratch (k TEXT PRIMARY KEY, v TEXT)"))
			using (var reader = new SQLiteCommand("SELECT k FROM scratch", connection).ExecuteReader(CommandBehavior.KeyInfo))
			{
				DataRow k = reader.GetSchemaTable().Rows[0];
				Assert.Equal(new object[] { "temp", true, false }, new[] { k["BaseCatalogName"], k["IsKey"], k["AllowDBNull"] });
			}
		}
	}
}
