using System;
using System.Reflection;
using JallaRel.SQLite;
using JallaRel.SQLite.ReportingServices;
using JallaRel.SQLite.Tests;
using Microsoft.ReportingServices.DataExtensions;
using Microsoft.ReportingServices.DataProcessing;
using Microsoft.ReportingServices.Diagnostics;
using Xunit;

namespace JallaRel.SQLite.ReportingServices.Tests
{
	public class ConnectionWrapperTests
	{
		/// <summary>
		/// A report server's connection on a database with a table of two rows, opened behind the
		/// licence check.
		/// </summary>
		private static SQLiteConnectionWrapper OpenWrapper(out string file)
		{
			file = TestConnections.NewDatabase();
			// The setup connection is closed before the wrapper opens the same file.
			using (var setup = TestConnections.Open("Data Source=" + file + ";Pooling=False"))
				new SQLiteCommand("CREATE TABLE sale (id INTEGER PRIMARY KEY, region TEXT, amount REAL); INSERT INTO sale VALUES (1, 'north', 10.5); INSERT INTO sale VALUES (2, 'south', 20.25);", setup).ExecuteNonQuery();
			var wrapper = new SQLiteConnectionWrapper();
			wrapper.ConnectionString = "Data Source=" + file + ";Pooling=False";
			wrapper.UserName = "reader";
			wrapper.Password = "secret";
			Open(wrapper);
			return wrapper;
		}

		/// <summary>
		/// Opens the wrapper's own connection, which the report server's stand-in keeps private,
		/// behind the licence check.
		/// </summary>
		private static void Open(SQLiteConnectionWrapper wrapper)
		{
			// Found by name through reflection, so renaming ConnectionWrapper's private field
			// breaks every test here.
			FieldInfo connection = typeof(ConnectionWrapper).GetField("connection", BindingFlags.NonPublic | BindingFlags.Instance);
			TestConnections.Open((SQLiteConnection)connection.GetValue(wrapper));
		}

		[Fact]
		public void AReportQueryWithAParameterReturnsItsRows()
		{
			string file;
			using (var wrapper = OpenWrapper(out file))
			{
				IDbCommand command = wrapper.CreateCommand();
				// The SQL writes :least, while the parameter is named least without the prefix.
				command.CommandText = "SELECT region, amount FROM sale WHERE amount > :least ORDER BY id";
				IDataParameter least = command.CreateParameter();
				least.ParameterName = "least";
				// The integer 15 compares with REAL amounts: only 20.25 passes and 10.5 does not.
				least.Value = 15;
				command.Parameters.Add(least);
				using (IDataReader reader = command.ExecuteReader(CommandBehavior.SingleResult))
				{
					Assert.Equal(2, reader.FieldCount);
					Assert.Equal("region", reader.GetName(0));
					Assert.Equal(1, reader.GetOrdinal("amount"));
					Assert.Equal(typeof(string), reader.GetFieldType(0));
					// REAL columns read as double.
					Assert.Equal(typeof(double), reader.GetFieldType(1));
					Assert.True(reader.Read());
					Assert.Equal("south", reader.GetValue(0));
					Assert.Equal(20.25, reader.GetValue(1));
					Assert.False(reader.Read());
				}
			}
		}

		[Fact]
		public void ATransactionCommits()
		{
			string file;
			using (var wrapper = OpenWrapper(out file))
			{
				IDbTransaction transaction = wrapper.BeginTransaction();
				IDbCommand insert = wrapper.CreateCommand();
				insert.Transaction = transaction;
				insert.CommandText = "INSERT INTO sale (region, amount) VALUES ('east', 1)";
				// This IDbCommand offers only ExecuteReader, so the insert runs through it.
				// Disposing the reader finishes the statement before the commit.
				insert.ExecuteReader(CommandBehavior.SingleResult).Dispose();
				transaction.Commit();
			}
			// A second wrapper on the same file sees the committed row: 2 set up plus 1 gives 3.
			using (var wrapper = new SQLiteConnectionWrapper())
			{
				wrapper.ConnectionString = "Data Source=" + file + ";Pooling=False";
				Open(wrapper);
				IDbCommand count = wrapper.CreateCommand();
				count.CommandText = "SELECT count(*) FROM sale";
				using (IDataReader reader = count.ExecuteReader(CommandBehavior.SingleResult))
				{
					Assert.True(reader.Read());
					// count(*) comes back as a long.
					Assert.Equal(3L, reader.GetValue(0));
				}
			}
		}

		[Fact]
		public void ABadQueryFailsWithTheProvidersError()
		{
			string file;
			using (var wrapper = OpenWrapper(out file))
			{
				IDbCommand command = wrapper.CreateCommand();
				command.CommandText = "SELECT * FROM missing";
				// The provider's SQLiteException reaches the caller unwrapped.
				var error = Assert.Throws<SQLiteException>(() => command.ExecuteReader(CommandBehavior.SingleResult));
				Assert.Contains("no such table: missing", error.Message);
			}
		}

		[Fact]
		public void TheLocalizedNameComesFromTheAttributesMember()
		{
			var attribute = (ExtensionLocalizedNameAttribute)Attribute.GetCustomAttribute(typeof(SQLiteConnectionWrapper), typeof(ExtensionLocalizedNameAttribute));
			Assert.Equal("JallaRel.SQLite", attribute.LocalizedName);
			Assert.Equal(attribute.LocalizedName, new SQLiteConnectionWrapper().LocalizedName);
		}
	}
}
