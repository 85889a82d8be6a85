using System;
using System.Collections.Generic;
using System.Data.Entity.Design;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using JallaRel.SQLite.Entity.Design;
using JallaRel.SQLite.Tests;
using Xunit;

namespace JallaRel.SQLite.Entity.Design.Tests
{
	public class StoreSchemaGeneratorTests
	{
		private static readonly XNamespace Ssdl = "http://schemas.microsoft.com/ado/2006/04/edm/ssdl";

		private static readonly string[] Shop = {
			"CREATE TABLE customer (id INTEGER PRIMARY KEY, name VARCHAR(50) NOT NULL, note TEXT, active BOOLEAN, joined DATE, uid UNIQUEIDENTIFIER, photo)",
			"CREATE INDEX customer_name ON customer (name)",
			"CREATE TABLE line (orderno INT NOT NULL, pos INT NOT NULL, customer_id INTEGER REFERENCES customer (id), price REAL, PRIMARY KEY (orderno, pos))",
			"CREATE VIEW names AS SELECT id, name FROM customer",
			"CREATE VIEW labels AS SELECT id, name || ' (' || ifnull(note, '?') || ')' AS label FROM customer",
			"CREATE TABLE log (text TEXT)",
			"CREATE TABLE note (id INTEGER PRIMARY KEY, customer_id INTEGER NOT NULL REFERENCES customer)",
			"CREATE TABLE author (author_no INTEGER PRIMARY KEY, full_name TEXT)",
			"CREATE TABLE edition (book_code CHAR(12) NOT NULL, printing SMALLINT NOT NULL, author_no INTEGER, PRIMARY KEY (book_code, printing))",
			"CREATE VIEW author_list AS SELECT e.book_code, e.printing, a.author_no, a.full_name FROM edition e JOIN author a ON a.author_no = e.author_no",
			"CREATE TABLE stock (id INTEGER PRIMARY KEY, book_code CHAR(12) NOT NULL, printing SMALLINT, FOREIGN KEY (book_code, printing) REFERENCES edition)",
		};

		/// <summary>
		/// A generator on a new database file whose store connection is opened behind the licence
		/// check and holds the statements' objects.
		/// </summary>
		private static SQLiteEntityStoreSchemaGenerator Generator(string dataSource, params string[] statements)
		{
			var generator = new SQLiteEntityStoreSchemaGenerator("JallaRel.SQLite", "Data Source=" + dataSource + ";Pooling=False", "Shop.Store");
			var connection = TestConnections.Open((SQLiteConnection)generator.schemaGenerator.GetStoreConnection());
			foreach (string sql in statements)
				using (var command = new SQLiteCommand(sql, connection))
					command.ExecuteNonQuery();
			return generator;
		}

		private static EntityStoreSchemaFilterEntry Entry(string name, EntityStoreSchemaFilterObjectTypes types, EntityStoreSchemaFilterEffect effect = EntityStoreSchemaFilterEffect.Allow)
		{
			return new EntityStoreSchemaFilterEntry(null, null, name, types, effect);
		}

		private static List<EntityStoreSchemaFilterEntry> Allow(params string[] names)
		{
			return names.Select(n => Entry(n, EntityStoreSchemaFilterObjectTypes.Table | EntityStoreSchemaFilterObjectTypes.View)).ToList();
		}

		private static XElement Write(SQLiteEntityStoreSchemaGenerator generator)
		{
			string file = Path.Combine(Path.GetTempPath(), "jallarel-" + Guid.NewGuid().ToString("N") + ".ssdl");
			generator.WriteStoreSchema(file);
			return XElement.Load(file);
		}

		private static IEnumerable<string> Sets(SQLiteEntityStoreSchemaGenerator generator)
		{
			return Write(generator).Element(Ssdl + "EntityContainer").Elements().Select(e => (string)e.Attribute("Name"));
		}

		private static XElement EntityType(XElement schema, string name)
		{
			return schema.Elements(Ssdl + "EntityType").SingleOrDefault(e => (string)e.Attribute("Name") == name);
		}

		private static string Property(XElement entityType, string name)
		{
			var p = entityType.Elements(Ssdl + "Property").Single(e => (string)e.Attribute("Name") == name);
			return string.Join(" ", new[] { "Type", "Nullable", "StoreGeneratedPattern" }.Select(a => (string)p.Attribute(a)).Where(v => v != null));
		}

		private static string[] Keys(XElement entityType)
		{
			return entityType.Element(Ssdl + "Key").Elements().Select(e => (string)e.Attribute("Name")).ToArray();
		}

		[Fact]
		public void GenerateWritesTablesViewsKeysAndForeignKeys()
		{
			var generator = Generator(TestConnections.NewDatabase(), Shop);

			var errors = generator.GenerateStoreMetadata(Allow("customer", "line", "names", "labels"));
			var schema = Write(generator);

			Assert.Empty(errors);
			Assert.Equal("Shop.Store", (string)schema.Attribute("Namespace"));
			Assert.Equal("JallaRel.SQLite", (string)schema.Attribute("Provider"));
			var sets = schema.Element(Ssdl + "EntityContainer").Elements(Ssdl + "EntitySet").Select(e => (string)e.Attribute("Name"));
			Assert.Equal(new[] { "customer", "line", "names", "labels" }, sets);

			var customer = EntityType(schema, "customer");
			Assert.Equal(new[] { "id" }, Keys(customer));
			Assert.Equal("INTEGER false Identity", Property(customer, "id"));
			Assert.Equal("TEXT false", Property(customer, "name"));
			Assert.Equal("TEXT true", Property(customer, "note"));
			Assert.Equal(new[] { "BOOL true", "DATETIME true", "GUID true", "BLOB true" }, new[] { "active", "joined", "uid", "photo" }.Select(c => Property(customer, c)));

			var line = EntityType(schema, "line");
			Assert.Equal(new[] { "orderno", "pos" }, Keys(line));
			Assert.Equal("INT false", Property(line, "orderno"));
			Assert.Equal("REAL true", Property(line, "price"));

			var names = EntityType(schema, "names");
			Assert.Equal(new[] { "id" }, Keys(names));
			Assert.Equal("INTEGER false", Property(names, "id"));
			Assert.Equal("TEXT true", Property(names, "name"));
			var labels = EntityType(schema, "labels");
			Assert.Equal(new[] { "id" }, Keys(labels));
			Assert.Equal("BLOB true", Property(labels, "label"));

			var association = schema.Element(Ssdl + "Association");
			Assert.Equal(new[] { "customer 0..1", "line *" }, association.Elements(Ssdl + "End").Select(e => e.Attribute("Role").Value + " " + e.Attribute("Multiplicity").Value));
			var constraint = association.Element(Ssdl + "ReferentialConstraint");
			Assert.Equal("id", constraint.Element(Ssdl + "Principal").Element(Ssdl + "PropertyRef").Attribute("Name").Value);
			Assert.Equal("customer_id", constraint.Element(Ssdl + "Dependent").Element(Ssdl + "PropertyRef").Attribute("Name").Value);
			Assert.Single(schema.Element(Ssdl + "EntityContainer").Elements(Ssdl + "AssociationSet"));
		}

		[Fact]
		public void FirstFilterEntryCoveringTheTypeDecides()
		{
			var generator = Generator(TestConnections.NewDatabase(), Shop);

			generator.GenerateStoreMetadata(new[] {
				Entry("CUSTOMER", EntityStoreSchemaFilterObjectTypes.View),
				Entry("customer", EntityStoreSchemaFilterObjectTypes.Table, EntityStoreSchemaFilterEffect.Exclude),
				Entry("customer", EntityStoreSchemaFilterObjectTypes.Table),
				Entry("LINE", EntityStoreSchemaFilterObjectTypes.Table),
				Entry("names", EntityStoreSchemaFilterObjectTypes.Table),
			});

			Assert.Equal(new[] { "line" }, Sets(generator));
		}

		[Fact]
		public void UnknownNameAndEmptyFiltersReadNothing()
		{
			var generator = Generator(TestConnections.NewDatabase(), Shop);

			Assert.Empty(generator.GenerateStoreMetadata(Allow("nothing")));
			Assert.Empty(Sets(generator));
			TestConnections.Open((SQLiteConnection)generator.schemaGenerator.GetStoreConnection());
			Assert.Empty(generator.GenerateStoreMetadata(new EntityStoreSchemaFilterEntry[0]));
			Assert.Empty(Sets(generator));
		}

		[Fact]
		public void KeylessTableAndForeignKeyToAnExcludedTableAreLeftOutWithWarnings()
		{
			var generator = Generator(TestConnections.NewDatabase(), Shop);

			var errors = generator.GenerateStoreMetadata(Allow("line", "log"));

			Assert.Equal(new[] { "line" }, Sets(generator));
			Assert.Equal(2, errors.Count);
			Assert.Contains(errors, e => e.Message.Contains("'log'"));
			Assert.Contains(errors, e => e.Message.Contains("FK_line_customer_0"));
		}

		/// <summary>
		/// note's key is NOT NULL, stock's is partly NOT NULL: either makes the referenced end one.
		/// </summary>
		[Fact]
		public void ForeignKeyWithoutColumnsReferencesTheKeyAndANotNullColumnMakesItOne()
		{
			var generator = Generator(TestConnections.NewDatabase(), Shop);

			Assert.Empty(generator.GenerateStoreMetadata(Allow("customer", "note", "edition", "stock")));
			var associations = Write(generator).Elements(Ssdl + "Association");

			Assert.Equal(new[] { "customer 1 note *", "edition 1 stock *" }, associations.Select(a => string.Join(" ", a.Elements(Ssdl + "End").Select(e => e.Attribute("Role").Value + " " + e.Attribute("Multiplicity").Value))));
			Assert.Equal("id", associations.First().Element(Ssdl + "ReferentialConstraint").Element(Ssdl + "Principal").Element(Ssdl + "PropertyRef").Attribute("Name").Value);
		}

		[Fact]
		public void ViewOverAJoinKeepsTheKeyColumnsOfBothTables()
		{
			var generator = Generator(TestConnections.NewDatabase(), Shop);

			Assert.Empty(generator.GenerateStoreMetadata(Allow("author_list")));

			Assert.Equal(new[] { "book_code", "printing", "author_no" }, Keys(EntityType(Write(generator), "author_list")));
		}

		[Fact]
		public void CatalogIsTheFileNameOrMemory()
		{
			string file = Path.Combine(Path.GetTempPath(), "shop-" + Guid.NewGuid().ToString("N") + ".db");
			SQLiteConnection.CreateFile(file);
			var onFile = Generator(file, Shop).schemaGenerator.LoadTableDetails(Allow("customer"));
			var inMemory = Generator(":memory:", Shop).schemaGenerator.LoadTableDetails(Allow("customer"));

			Assert.Equal(Path.GetFileNameWithoutExtension(file), onFile.Rows[0][onFile.CatalogNameColumn()]);
			Assert.Equal("memory", inMemory.Rows[0][inMemory.CatalogNameColumn()]);
		}

		[Fact]
		public void GenerationOpensThroughTheLicenceCheck()
		{
			var generator = new SQLiteEntityStoreSchemaGenerator("JallaRel.SQLite", "Data Source=" + TestConnections.NewDatabase(), "Shop.Store");

			Assert.Throws<SQLiteException>(() => generator.GenerateStoreMetadata(Allow("customer")));
		}
	}
}
