using System;
using System.Data;
using System.Data.Common;
using JallaRel.Common;

namespace JallaRel.SQLite
{
	/// <summary>
	/// A transaction begun with BEGIN in one of SQLite's modes.
	/// </summary>
	public sealed class SQLiteTransaction : DbTransaction
	{
		private SQLiteConnection connection;

		internal SQLiteTransaction(SQLiteConnection connection, SQLiteTransactionMode mode)
		{
			Utils.CheckConnectionOpen(connection);
			using (SQLiteCommand command = new SQLiteCommand("BEGIN " + mode.ToString().ToUpperInvariant(), connection))
				command.ExecuteNonQuery();
			this.connection = connection;
			connection.Transaction = this;
		}

		public new SQLiteConnection Connection
		{
			get { return connection; }
		}

		protected override DbConnection DbConnection
		{
			get { return connection; }
		}

		public override IsolationLevel IsolationLevel
		{
			get { return IsolationLevel.Serializable; }
		}

		public override void Commit()
		{
			CheckActive();
			try
			{
				connection.Commit();
			}
			finally
			{
				End();
			}
		}

		public override void Rollback()
		{
			CheckActive();
			try
			{
				connection.Rollback();
			}
			finally
			{
				End();
			}
		}

		private void CheckActive()
		{
			if (connection == null)
				throw new InvalidOperationException(ResourceStrings.GetString("TransactionCompleted"));
		}

		private void End()
		{
			if (connection.Transaction == this)
				connection.Transaction = null;
			connection = null;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && connection != null && connection.State == ConnectionState.Open)
				Rollback();
			base.Dispose(disposing);
		}
	}
}
