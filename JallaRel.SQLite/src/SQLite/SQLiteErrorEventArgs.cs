using System;

namespace JallaRel.SQLite
{
	#region SQLiteErrorEventArgs

	/// <summary>
	/// Provides data for an error event that carries a <see cref="SQLiteException"/>.
	/// </summary>
	public sealed class SQLiteErrorEventArgs : EventArgs
	{
		private SQLiteException _sqliteException;

		internal SQLiteErrorEventArgs(SQLiteException sqliteException)
		{
			// The exception may be null; nothing here checks it.
			_sqliteException = sqliteException;
		}

		/// <summary>
		/// Returns an instance of SQLiteException.
		/// </summary>
		/// <value>An instance of SQLiteException.</value>
		public SQLiteException Exception
		{
			get { return _sqliteException; }
		}
	}

	#endregion
}
