using System;
using System.Data.Common;

namespace JallaRel.SQLite
{
	/// <summary>
	/// The provider factory for the invariant name "JallaRel.SQLite": DbProviderFactories finds it
	/// through its public static Instance field once a program's configuration registers it.
	/// </summary>
	public sealed class SQLiteProviderFactory : DbProviderFactory
	{
		public static readonly SQLiteProviderFactory Instance = new SQLiteProviderFactory();

		private SQLiteProviderFactory()
		{
		}

		public override DbConnection CreateConnection()
		{
			return new SQLiteConnection();
		}

		public override DbCommand CreateCommand()
		{
			return new SQLiteCommand();
		}

		public override DbParameter CreateParameter()
		{
			return new SQLiteParameter();
		}

		public override DbDataAdapter CreateDataAdapter()
		{
			return new SQLiteDataAdapter();
		}

		public override DbCommandBuilder CreateCommandBuilder()
		{
			return new SQLiteCommandBuilder();
		}

		public override DbConnectionStringBuilder CreateConnectionStringBuilder()
		{
			return new SQLiteConnectionStringBuilder();
		}
	}
}
