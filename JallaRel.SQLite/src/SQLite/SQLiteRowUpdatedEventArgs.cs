using System;
using System.Data;
using System.Data.Common;

namespace JallaRel.SQLite
{
	/// <summary>
	/// Exposes Command as SQLiteCommand.
	/// </summary>
	public class SQLiteRowUpdatedEventArgs : RowUpdatedEventArgs
	{
		public SQLiteRowUpdatedEventArgs(DataRow row, IDbCommand command,
			StatementType statementType, DataTableMapping tableMapping)
			: base(row, command, statementType, tableMapping) { }

		new public SQLiteCommand Command
		{
			get { return (SQLiteCommand)base.Command; }
		}
	}
}
