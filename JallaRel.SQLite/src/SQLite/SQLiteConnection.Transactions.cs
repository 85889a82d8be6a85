using System;
using System.Data;
using System.Data.Common;

namespace JallaRel.SQLite
{
	public partial class SQLiteConnection
	{
		/// <summary>
		/// The transaction begun on this connection and not yet ended through it.
		/// </summary>
		private SQLiteTransaction transaction;

		protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
		{
			return BeginTransaction(isolationLevel);
		}

		protected override DbCommand CreateDbCommand()
		{
			return CreateCommand();
		}
	}
}
