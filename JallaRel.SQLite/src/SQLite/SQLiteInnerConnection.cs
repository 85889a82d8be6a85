using System;
using System.Globalization;
using System.IO;
using JallaRel.Common;

namespace JallaRel.SQLite
{
	/// <summary>
	/// The inner connection: one open SQLite database handle, set up with the settings of its
	/// connection string.
	/// </summary>
	internal class SQLiteInnerConnection : DbConnectionInternal
	{
		private const string MemoryDataSource = ":memory:";

		private readonly SQLiteConnectionOptions options;
		private readonly SQLite3 sqlite;
		private readonly string dataSource;

		internal SQLiteInnerConnection(SQLiteConnectionOptions options, DbConnectionPool pool)
			: base(pool)
		{
			this.options = options;
			dataSource = options.DataSource == MemoryDataSource ? MemoryDataSource : SQLiteConvert.ExpandDataDirectory(options.DataSource);
			if (options.Builder.FailIfMissing && dataSource != MemoryDataSource && !File.Exists(dataSource))
				throw new SQLiteException((int)SQLiteErrorCode.CantOpen, ResourceStrings.GetString("DatabaseFileMissing", dataSource));
			sqlite = new SQLite3(options.Builder.DateTimeFormat);
			sqlite.Open(dataSource, options.UTF16);
		}

		internal SQLite3 NativeDatabase
		{
			get { return sqlite; }
		}

		internal SQLiteConnectionOptions GetOptions()
		{
			return options;
		}

		internal string GetDataSource()
		{
			return dataSource;
		}

		internal bool BinaryGUID
		{
			get { return options.BinaryGUID; }
		}

		public override string ServerVersion
		{
			get { return SQLite3.Version; }
		}

		internal string ServerVersionNormalized
		{
			get { return SQLiteConvert.NormalizeVersion(ServerVersion); }
		}

		/// <summary>
		/// Applies the connection string's database settings through PRAGMA statements.
		/// </summary>
		internal void InitializeConnection()
		{
			SQLiteConnectionStringBuilder b = options.Builder;
			Execute("PRAGMA page_size = " + b.PageSize.ToString(CultureInfo.InvariantCulture));
			Execute("PRAGMA cache_size = " + b.CacheSize.ToString(CultureInfo.InvariantCulture));
			Execute("PRAGMA synchronous = " + SQLiteConnectionStringBuilder.SynchronizationToString(b.Synchronous));
			Execute("PRAGMA auto_vacuum = " + SQLiteConnectionStringBuilder.AutoVacuumToString(b.AutoVacuum));
			Execute("PRAGMA locking_mode = " + SQLiteConnectionStringBuilder.LockingToString(b.Locking));
			Execute("PRAGMA temp_store = " + SQLiteConnectionStringBuilder.TempStoreToString(b.TempStore));
			Execute("PRAGMA case_sensitive_like = " + Flag(b.CaseSensitiveLike));
			Execute("PRAGMA count_changes = " + Flag(b.CountChanges));
			Execute("PRAGMA full_column_names = " + Flag(b.FullColumnNames));
			Execute("PRAGMA short_column_names = " + Flag(b.ShortColumnNames));
			Execute("PRAGMA fullfsync = " + Flag(b.FullFSync));
			Execute("PRAGMA legacy_file_format = " + Flag(b.LegacyFileFormat));
			Execute("PRAGMA read_uncommitted = " + Flag(b.ReadUncommitted));
			if (b.MaxPageCount > 0)
				Execute("PRAGMA max_page_count = " + b.MaxPageCount.ToString(CultureInfo.InvariantCulture));
			if (b.TempStoreDirectory.Length > 0)
				Execute("PRAGMA temp_store_directory = '" + b.TempStoreDirectory.Replace("'", "''") + "'");
		}

		private static string Flag(bool value)
		{
			return value ? "1" : "0";
		}

		private void Execute(string sql)
		{
			SQLiteStatement statement = new SQLiteStatement(this, sql);
			try
			{
				statement.Prepare();
				while (statement.Step())
				{
				}
			}
			finally
			{
				statement.Dispose();
			}
		}

		/// <summary>
		/// Ends the transaction after a failed COMMIT or ROLLBACK: the database leaves it and the
		/// connection forgets it.
		/// </summary>
		internal void RollbackTransaction(Exception exception)
		{
			try
			{
				Execute("ROLLBACK");
			}
			catch (SQLiteException)
			{
				// No transaction was open any more.
			}
			SQLiteConnection owner = Owner as SQLiteConnection;
			if (owner != null)
				owner.Transaction = null;
		}

		/// <summary>
		/// A transaction the connection left open is rolled back before the handle goes back to
		/// its pool.
		/// </summary>
		internal override void CloseConnection(object owner)
		{
			SQLiteConnection connection = owner as SQLiteConnection;
			if (connection != null && connection.Transaction != null)
				RollbackTransaction(null);
			base.CloseConnection(owner);
		}

		/// <summary>
		/// Called after a statement failed: a corrupt database file keeps the handle out of its
		/// pool.
		/// </summary>
		internal void AbortError(Exception exception)
		{
			SQLiteException sqliteException = exception as SQLiteException;
			if (sqliteException != null && SQLiteTypeConverter.IsCorruptError(sqliteException))
				Doom();
		}

		/// <summary>
		/// Closes the handle of a reader that was made straight from it.
		/// </summary>
		internal void Close()
		{
			Dispose();
		}

		public override void Dispose()
		{
			sqlite.Close();
		}

		/// <summary>
		/// A connection string value as text.
		/// </summary>
		internal static string ToText(object value)
		{
			return Convert.ToString(value, CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// A connection string value as a number; a text that is no number throws FormatException.
		/// </summary>
		internal static int ToInt32(object value)
		{
			string text = value as string;
			if (text != null)
				return Int32.Parse(text.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture);
			return Convert.ToInt32(value, CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// A connection string value as a flag: true and false in any case.
		/// </summary>
		internal static bool ToBoolean(object value)
		{
			string text = value as string;
			if (text != null)
				return Boolean.Parse(text.Trim());
			return Convert.ToBoolean(value, CultureInfo.InvariantCulture);
		}
	}
}
