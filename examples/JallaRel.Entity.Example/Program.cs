using System;
using System.Collections.Generic;
using System.Data.Entity.Design;
using System.Data.Metadata.Edm;
using System.Xml;
using JallaRel.SQLite;
using JallaRel.SQLite.Entity.Design;

namespace JallaRel.Entity.Example
{
	/// <summary>
	/// Writes the storage model (SSDL) of a database file: the tables and views named after the
	/// file, with their columns, keys and foreign keys.
	/// </summary>
	internal static class Program
	{
		private static int Main(string[] args)
		{
			// args[0] is the database file, and at least one table or view name must follow. A
			// usage error exits with 2.
			if (args.Length < 2)
			{
				Console.Error.WriteLine("usage: JallaRel.Entity.Example.exe <database file> <table or view>...");
				return 2;
			}

			var filters = new List<EntityStoreSchemaFilterEntry>();
			// Starts at 1 to skip the file. Each name is allowed as either a table or a view.
			for (int i = 1; i < args.Length; i++)
				filters.Add(new EntityStoreSchemaFilterEntry(null, null, args[i], EntityStoreSchemaFilterObjectTypes.Table | EntityStoreSchemaFilterObjectTypes.View, EntityStoreSchemaFilterEffect.Allow));

			var generator = new SQLiteEntityStoreSchemaGenerator("JallaRel.SQLite", "Data Source=" + args[0], "Example.Store");
			IList<EdmSchemaError> errors;
			try
			{
				errors = generator.GenerateStoreMetadata(filters);
			}
			catch (SQLiteException e)
			{
				Console.WriteLine("Open refused: no licence for this provider. " + e.Message);
				return 1;
			}

			// Errors are printed as warnings, and the schema is still written.
			foreach (EdmSchemaError error in errors)
				Console.Error.WriteLine("warning {0}: {1}", error.ErrorCode, error.Message);
			using (XmlWriter writer = XmlWriter.Create(Console.Out, new XmlWriterSettings { Indent = true }))
				generator.WriteStoreSchema(writer);
			// The XmlWriter ends without a newline.
			Console.WriteLine();
			return 0;
		}
	}
}
