using System;
using System.Linq;
using System.Reflection;
using Xunit;

namespace JallaRel.SQLite.Design.Tests
{
	public class LoadTests
	{
		/// <summary>
		/// Mono's System.Design has no SqlDataSourceDesigner: only the web data source's designers
		/// (DataSourceDesignerBase, SQLiteDataSourceDesigner) may fail to load.
		/// </summary>
		[Fact]
		public void EveryTypeButTheWebDataSourceDesignersLoads()
		{
			Assembly assembly = typeof(SQLiteCommandDesigner).Assembly;
			try
			{
				assembly.GetTypes();
			}
			catch (ReflectionTypeLoadException e)
			{
				foreach (Exception x in e.LoaderExceptions)
					Assert.Contains("SqlDataSourceDesigner", x.Message);
				Assert.Equal(2, e.Types.Count(t => t == null));
				return;
			}
			Assert.NotNull(Type.GetType("System.Web.UI.Design.WebControls.SqlDataSourceDesigner, System.Design, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a"));
		}
	}
}
