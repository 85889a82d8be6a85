using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Reflection;
using System.Web.UI;
using System.Web.UI.WebControls;
using JallaRel.Common.Web;
using JallaRel.SQLite.Web;
using Xunit;

namespace JallaRel.SQLite.Tests
{
	public class DataSourceTests
	{
		/// <summary>
		/// The data source as a page holds it, with its connections made by the gate factory.
		/// </summary>
		private sealed class GateDataSource : SQLiteDataSource
		{
			protected override DbProviderFactory GetDbProviderFactory()
			{
				return GateFactory.Instance;
			}
		}

		private static GateDataSource NewDataSource(string selectCommand)
		{
			string path = TestConnections.NewDatabase();
			using (var connection = TestConnections.Open("Data Source=" + path + ";Pooling=False"))
			using (var command = new SQLiteCommand("CREATE TABLE items (id INTEGER PRIMARY KEY, name TEXT, qty INTEGER);" +
				"INSERT INTO items (name, qty) VALUES ('a', 1), ('b', 2), ('c', 3), ('d', 4)", connection))
				command.ExecuteNonQuery();
			var ds = new GateDataSource();
			ds.ConnectionString = "Data Source=" + path + ";Pooling=False";
			ds.SelectCommand = selectCommand;
			ds.SelectParameters.Add("minqty", TypeCode.Int32, "2");
			return ds;
		}

		private static List<string> Names(IEnumerable rows)
		{
			var names = new List<string>();
			foreach (object row in rows)
				names.Add(row is DataRowView ? (string)((DataRowView)row)["name"] : ((IDataRecord)row).GetString(1));
			return names;
		}

		[Fact]
		public void SelectsSortsInsertsUpdatesAndDeletesWithParameters()
		{
			var ds = NewDataSource("SELECT id, name FROM items WHERE qty >= :minqty ORDER BY id");
			Assert.Equal("JallaRel.SQLite", ds.ProviderName);

			ds.InsertCommand = "INSERT INTO items (name, qty) VALUES (:name, :qty)";
			ds.InsertParameters.Add("name", "e");
			ds.InsertParameters.Add("qty", TypeCode.Int32, "5");
			Assert.Equal(1, ds.Insert());
			ds.UpdateCommand = "UPDATE items SET qty = :qty WHERE name = :name";
			ds.UpdateParameters.Add("qty", TypeCode.Int32, "0");
			ds.UpdateParameters.Add("name", "b");
			Assert.Equal(1, ds.Update());
			ds.DeleteCommand = "DELETE FROM items WHERE name = :name";
			ds.DeleteParameters.Add("name", "c");
			Assert.Equal(1, ds.Delete());

			Assert.Equal(new[] { "e", "d" }, Names(ds.Select(new DataSourceSelectArguments("name DESC"))));
			ds.DataSourceMode = SqlDataSourceMode.DataReader;
			Assert.Equal(new[] { "d", "e" }, Names(ds.Select(DataSourceSelectArguments.Empty)));
		}

		[Fact]
		public void AutoPagingWithoutAPageSortsInSqlAndCountsTheMatchingRows()
		{
			var ds = NewDataSource("SELECT id, name FROM items WHERE qty >= :minqty ORDER BY id");
			ds.DataPagingMode = DataPagingMode.Auto;
			string sql = null;
			ds.Selecting += (sender, e) => sql = e.Command.CommandText;

			// A bound control that does not page asks for no rows in particular (MaximumRows 0).
			var arguments = new DataSourceSelectArguments("name DESC");
			Assert.Equal(new[] { "d", "c", "b" }, Names(ds.Select(arguments)));
			Assert.Equal("SELECT id, name FROM items WHERE qty >= :minqty ORDER BY name DESC", sql);
			Assert.Equal(3, arguments.TotalRowCount);

			ds.DataSourceMode = SqlDataSourceMode.DataReader;
			arguments = new DataSourceSelectArguments();
			Assert.Equal(new[] { "b", "c", "d" }, Names(ds.Select(arguments)));
			Assert.Equal(3, arguments.TotalRowCount);
		}

		/// <summary>
		/// Mono's SqlDataSourceView.ExecuteSelect refuses a page before OnSelecting runs, so the
		/// view's OnSelecting is called here as ExecuteSelect calls it.
		/// </summary>
		[Fact]
		public void AutoPagingRewritesAPageAndRefusesANonTextCommand()
		{
			var ds = NewDataSource("SELECT id, name FROM items ORDER BY id");
			ds.DataPagingMode = DataPagingMode.Auto;
			var view = ((IDataSource)ds).GetView(string.Empty);
			MethodInfo onSelecting = view.GetType().GetMethod("OnSelecting", BindingFlags.Instance | BindingFlags.NonPublic);
			var command = new SQLiteCommand(ds.SelectCommand, new GateConnection());
			var args = new SqlDataSourceSelectingEventArgs(command, new DataSourceSelectArguments("name DESC", 20, 10));

			onSelecting.Invoke(view, new object[] { args });
			Assert.Equal("SELECT id, name FROM items ORDER BY name DESC LIMIT 10 OFFSET 20", command.CommandText);

			ds.SelectCommandType = SqlDataSourceCommandType.StoredProcedure;
			var e = Assert.Throws<TargetInvocationException>(() => onSelecting.Invoke(view, new object[] { args }));
			Assert.IsType<NotSupportedException>(e.InnerException);
			Assert.StartsWith("Automatic server-side paging", e.InnerException.Message);
		}
	}
}
