using System;
using System.Data;
using System.Data.Common;
using JallaRel.SQLite;

namespace JallaRel.SQLite.Tests
{
	/// <summary>
	/// A connection whose Open runs the tests' opener (behind the licence check), and a factory
	/// that hands it to the web part where the code creates connections through a provider factory.
	/// </summary>
	internal sealed class GateConnection : SQLiteConnection
	{
		public override void Open()
		{
			if (State != ConnectionState.Open)
				TestConnections.Open(this);
		}
	}

	internal sealed class GateFactory : DbProviderFactory
	{
		public static readonly GateFactory Instance = new GateFactory();

		public override DbConnection CreateConnection()
		{
			return new GateConnection();
		}

		public override DbCommand CreateCommand()
		{
			return SQLiteProviderFactory.Instance.CreateCommand();
		}

		public override DbParameter CreateParameter()
		{
			return SQLiteProviderFactory.Instance.CreateParameter();
		}

		public override DbDataAdapter CreateDataAdapter()
		{
			return SQLiteProviderFactory.Instance.CreateDataAdapter();
		}
	}
}
