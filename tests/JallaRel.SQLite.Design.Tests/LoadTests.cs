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
		/// (DataSourceDesignerBase, SQLiteDataSourceDesigner; built where the web part is in the
		/// tree) may fail to load.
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
			}
		}
	}
}
