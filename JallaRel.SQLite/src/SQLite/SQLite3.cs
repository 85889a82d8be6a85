using System;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;

namespace JallaRel.SQLite
{
	/// <summary>
	/// One database handle of the native library and the calls made on it. Text crosses the
	/// boundary as UTF-8; strings the library returns stay owned by it and are copied.
	/// </summary>
	internal sealed class SQLite3 : IDisposable
	{
		private const int SQLITE_OK = 0;
		private const int SQLITE_ROW = 100;
		private const int SQLITE_DONE = 101;

		/// <summary>
		/// Tells the library to copy a bound value before the call returns.
		/// </summary>
		private static readonly IntPtr SQLITE_TRANSIENT = new IntPtr(-1);

		private IntPtr db;
		private int stepReturn;
		private SQLiteDateFormats dateTimeFormat;

		internal SQLite3(SQLiteDateFormats dateTimeFormat)
		{
			this.dateTimeFormat = dateTimeFormat;
		}

		internal SQLiteDateFormats DateTimeFormat
		{
			get { return dateTimeFormat; }
		}

		internal static string Version
		{
			get { return FromUtf8(SQLiteNativeMethods.sqlite3_libversion()); }
		}

		internal void Open(string fileName, bool utf16)
		{
			int rc = utf16
				? SQLiteNativeMethods.sqlite3_open16(fileName, out db)
				: SQLiteNativeMethods.sqlite3_open(ToUtf8(fileName, true), out db);
			if (rc != SQLITE_OK)
			{
				string message = ErrorMessage;
				Close();
				throw new SQLiteException(rc, message);
			}
		}

		internal void Close()
		{
			if (db != IntPtr.Zero)
				SQLiteNativeMethods.sqlite3_close(db);
			db = IntPtr.Zero;
		}

		public void Dispose()
		{
			Close();
		}

		internal void Interrupt()
		{
			SQLiteNativeMethods.sqlite3_interrupt(db);
		}

		internal string ErrorMessage
		{
			get { return FromUtf8(SQLiteNativeMethods.sqlite3_errmsg(db)); }
		}

		internal long LastInsertRowId
		{
			get { return SQLiteNativeMethods.sqlite3_last_insert_rowid(db); }
		}

		private void Check(int rc)
		{
			if (rc != SQLITE_OK)
				throw new SQLiteException(rc, ErrorMessage);
		}

		internal static int sqlite3_finalize(IntPtr statement)
		{
			return SQLiteNativeMethods.sqlite3_finalize(statement);
		}

		/// <summary>
		/// Compiles the first statement of sql; tail receives the text after it. Text with no
		/// statement gives a zero handle.
		/// </summary>
		internal IntPtr sqlite3_prepare(string sql, SQLiteStatement previous, out string tail)
		{
			byte[] bytes = ToUtf8(sql ?? "", false);
			GCHandle pin = GCHandle.Alloc(bytes, GCHandleType.Pinned);
			try
			{
				IntPtr start = pin.AddrOfPinnedObject();
				IntPtr statement, tailPointer;
				Check(SQLiteNativeMethods.sqlite3_prepare_v2(db, start, bytes.Length, out statement, out tailPointer));
				int offset = tailPointer == IntPtr.Zero ? bytes.Length : (int)(tailPointer.ToInt64() - start.ToInt64());
				tail = Encoding.UTF8.GetString(bytes, offset, bytes.Length - offset);
				return statement;
			}
			finally
			{
				pin.Free();
			}
		}

		internal void Bind_Null(SQLiteStatement statement, int index)
		{
			Check(SQLiteNativeMethods.sqlite3_bind_null(statement.Handle, index));
		}

		internal void Bind_Text(SQLiteStatement statement, int index, string value)
		{
			byte[] bytes = ToUtf8(value, false);
			Check(SQLiteNativeMethods.sqlite3_bind_text(statement.Handle, index, bytes, bytes.Length, SQLITE_TRANSIENT));
		}

		/// <summary>
		/// Binds a date as the connection's DateTime Format stores it: ticks as an integer, or
		/// ISO8601 text.
		/// </summary>
		internal void Bind_DateTime(SQLiteStatement statement, int index, DateTime value)
		{
			if (dateTimeFormat == SQLiteDateFormats.Ticks)
				Bind_Int64(statement, index, value.Ticks);
			else
				Bind_Text(statement, index, new SQLiteDateTime(value).ToString(SQLiteStatement.DateFormats[3]));
		}

		internal void Bind_Int64(SQLiteStatement statement, int index, long value)
		{
			Check(SQLiteNativeMethods.sqlite3_bind_int64(statement.Handle, index, value));
		}

		internal void Bind_Int32(SQLiteStatement statement, int index, int value)
		{
			Check(SQLiteNativeMethods.sqlite3_bind_int(statement.Handle, index, value));
		}

		internal void Bind_Double(SQLiteStatement statement, int index, double value)
		{
			Check(SQLiteNativeMethods.sqlite3_bind_double(statement.Handle, index, value));
		}

		internal void Bind_Blob(SQLiteStatement statement, int index, byte[] value)
		{
			Check(SQLiteNativeMethods.sqlite3_bind_blob(statement.Handle, index, value, value.Length, SQLITE_TRANSIENT));
		}

		/// <summary>
		/// Steps the statement: true on a row, false when it is done.
		/// </summary>
		internal bool Step(SQLiteStatement statement)
		{
			stepReturn = SQLiteNativeMethods.sqlite3_step(statement.Handle);
			if (stepReturn == SQLITE_ROW)
				return true;
			if (stepReturn == SQLITE_DONE)
				return false;
			string message = ErrorMessage;
			SQLiteNativeMethods.sqlite3_reset(statement.Handle);
			throw new SQLiteException(stepReturn, message);
		}

		internal int StepReturn()
		{
			return stepReturn;
		}

		/// <summary>
		/// The declared type of a result column, or null for an expression.
		/// </summary>
		internal string Step_ColumnType(SQLiteStatement statement, int index)
		{
			return FromUtf8(SQLiteNativeMethods.sqlite3_column_decltype(statement.Handle, index));
		}

		/// <summary>
		/// The declared type of a result column (the statement's declared TYPES first) and the
		/// storage type of its current value.
		/// </summary>
		internal string Step_ColumnDeclaredType(SQLiteStatement statement, int index, out SQLiteType type)
		{
			type = Column_Type(statement, index);
			string[] declared = statement.DeclaredTypes;
			if (declared != null && index < declared.Length && declared[index] != null)
				return declared[index];
			return Step_ColumnType(statement, index);
		}

		internal int Column_Count(SQLiteStatement statement)
		{
			return SQLiteNativeMethods.sqlite3_column_count(statement.Handle);
		}

		internal SQLiteType Column_Type(SQLiteStatement statement, int index)
		{
			return SQLiteNativeMethods.sqlite3_column_type(statement.Handle, index);
		}

		/// <summary>
		/// The current value as the plain CLR value of the given type; NULL gives DBNull.
		/// </summary>
		internal object Column_Value(SQLiteStatement statement, int index, SQLiteType type)
		{
			if (Column_IsNull(statement, index))
				return DBNull.Value;
			switch (type)
			{
				case SQLiteType.Int16: return (short)Column_Int32(statement, index);
				case SQLiteType.Int32: return Column_Int32(statement, index);
				case SQLiteType.Int64: return Column_Int64(statement, index);
				case SQLiteType.Double: return Column_Double(statement, index);
				case SQLiteType.Text: return Column_Text(statement, index);
				case SQLiteType.DateTime: return Column_DateTime(statement, index);
				case SQLiteType.Blob:
					byte[] bytes = new byte[Column_Bytes(statement, index, 0, null, 0, 0)];
					Column_Bytes(statement, index, 0, bytes, 0, bytes.Length);
					return bytes;
				case SQLiteType.Null: return DBNull.Value;
				default: return Column_Value(statement, index, Column_Type(statement, index));
			}
		}

		internal string Column_Name(SQLiteStatement statement, int index)
		{
			return FromUtf8(SQLiteNativeMethods.sqlite3_column_name(statement.Handle, index));
		}

		/// <summary>
		/// Where a result column comes from: its database, table and column; null for an
		/// expression.
		/// </summary>
		internal void Column_MetaData(SQLiteStatement statement, int index, out string databaseName, out string tableName, out string originName)
		{
			databaseName = FromUtf8(SQLiteNativeMethods.sqlite3_column_database_name(statement.Handle, index));
			tableName = FromUtf8(SQLiteNativeMethods.sqlite3_column_table_name(statement.Handle, index));
			originName = FromUtf8(SQLiteNativeMethods.sqlite3_column_origin_name(statement.Handle, index));
		}

		internal int Column_Int32(SQLiteStatement statement, int index)
		{
			return SQLiteNativeMethods.sqlite3_column_int(statement.Handle, index);
		}

		internal long Column_Int64(SQLiteStatement statement, int index)
		{
			return SQLiteNativeMethods.sqlite3_column_int64(statement.Handle, index);
		}

		/// <summary>
		/// Copies up to count bytes from offset into buffer at bufferIndex and returns how many
		/// were copied; a null buffer gives the length of the value.
		/// </summary>
		internal long Column_Bytes(SQLiteStatement statement, int index, int offset, byte[] buffer, int bufferIndex, int count)
		{
			IntPtr data = SQLiteNativeMethods.sqlite3_column_blob(statement.Handle, index);
			int length = SQLiteNativeMethods.sqlite3_column_bytes(statement.Handle, index);
			if (buffer == null)
				return length;
			count = Math.Min(count, Math.Min(length - offset, buffer.Length - bufferIndex));
			if (count <= 0)
				return 0;
			Marshal.Copy(new IntPtr(data.ToInt64() + offset), buffer, bufferIndex, count);
			return count;
		}

		internal string Column_Text(SQLiteStatement statement, int index)
		{
			IntPtr text = SQLiteNativeMethods.sqlite3_column_text(statement.Handle, index);
			if (text == IntPtr.Zero)
				return null;
			int length = SQLiteNativeMethods.sqlite3_column_bytes(statement.Handle, index);
			byte[] bytes = new byte[length];
			Marshal.Copy(text, bytes, 0, length);
			return Encoding.UTF8.GetString(bytes);
		}

		internal DateTime Column_DateTime(SQLiteStatement statement, int index)
		{
			return statement.ParseDateTime(Column_Text(statement, index)).Value;
		}

		internal TimeSpan Column_TimeSpan(SQLiteStatement statement, int index)
		{
			return Column_DateTime(statement, index).TimeOfDay;
		}

		internal double Column_Double(SQLiteStatement statement, int index)
		{
			return SQLiteNativeMethods.sqlite3_column_double(statement.Handle, index);
		}

		internal bool Column_IsNull(SQLiteStatement statement, int index)
		{
			return Column_Type(statement, index) == SQLiteType.Null;
		}

		/// <summary>
		/// The index of the result column of that name, in any case.
		/// </summary>
		internal int Step_ColumnIndex(SQLiteStatement statement, string name)
		{
			int count = Column_Count(statement);
			for (int i = 0; i < count; i++)
			{
				if (String.Compare(Column_Name(statement, i), name, true, CultureInfo.InvariantCulture) == 0)
					return i;
			}
			throw new IndexOutOfRangeException(name);
		}

		/// <summary>
		/// The rows the statement changed; -1 for a statement that returns columns or is no
		/// INSERT, UPDATE, DELETE or REPLACE, as sqlite3_changes keeps the count of the last of those.
		/// </summary>
		internal int Rows_AffectCount(SQLiteStatement statement)
		{
			if (Column_Count(statement) > 0 || !ChangingStatement.IsMatch(statement.Sql ?? ""))
				return -1;
			return SQLiteNativeMethods.sqlite3_changes(db);
		}

		/// <summary>
		/// A statement text that starts, past blanks, comments and empty statements, with a word that
		/// changes rows.
		/// </summary>
		private static readonly Regex ChangingStatement = new Regex(@"^(?>\s|;|--[^\n]*|/\*.*?\*/)*(INSERT|UPDATE|DELETE|REPLACE|WITH)\b",
			RegexOptions.IgnoreCase | RegexOptions.Singleline | RegexOptions.CultureInvariant);

		private static byte[] ToUtf8(string text, bool terminate)
		{
			int length = Encoding.UTF8.GetByteCount(text);
			byte[] bytes = new byte[terminate ? length + 1 : length];
			Encoding.UTF8.GetBytes(text, 0, text.Length, bytes, 0);
			return bytes;
		}

		private static string FromUtf8(IntPtr text)
		{
			if (text == IntPtr.Zero)
				return null;
			int length = 0;
			while (Marshal.ReadByte(text, length) != 0)
				length++;
			byte[] bytes = new byte[length];
			Marshal.Copy(text, bytes, 0, length);
			return Encoding.UTF8.GetString(bytes);
		}
	}
}
