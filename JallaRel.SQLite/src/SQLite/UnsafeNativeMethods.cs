/*
 * Declares the P/Invoke bindings to the SQLite C library, together with internal callback delegate
 * types, a flags enum and a struct used with them. A statement's usual path through these calls is
 * open, prepare_v2, the bind calls, step repeated, the column readers, then reset for reuse, or
 * finalize, and finally close on the connection. Text goes in either as Byte[] for the UTF-8 entry
 * points or as String for the UTF-16 ("16") ones, which the marshaller converts under
 * CharSet.Unicode. Text comes back as IntPtr pointing at memory SQLite owns, which the caller must
 * copy before that memory is invalidated.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;

namespace JallaRel.SQLite
{
	#region Delegates

	/// <summary>
	/// A callback function that takes no arguments and returns a result code.
	/// </summary>
	internal delegate Int32 ReturnCodeCallback();

	/// <summary>
	/// Called when a row is updated, inserted or deleted.
	/// </summary>
	internal delegate void RowUpdateCallback(Int32 action, IntPtr database, Int32 databaseLength, IntPtr table, Int32 tableLength, Int64 rowid);

	/// <summary>
	/// Callback function invoked when an error is logged.
	/// </summary>
	internal delegate void ErrorLogCallback(IntPtr userData, Int32 errorCode, IntPtr message);

	/// <summary>
	/// Callback function invoked for each result row.
	/// </summary>
	internal delegate Int32 ResultRowCallback(Int32 count, IntPtr values, Int32 length, IntPtr names);

	/// <summary>
	/// Callback function invoked to release resources.
	/// </summary>
	internal delegate void CleanupCallback();

	#endregion

	#region Enums

	/// <summary>
	/// An enumeration of possible select options.
	/// </summary>
	[Flags]
	internal enum SelectOption : int
	{
		/// <summary>
		/// These are bit flags, so All | Distinct combines to 3.
		/// </summary>
		None		= 0,
		/// <summary>
		/// Test these with a bitwise AND rather than equality, because a combined value matches
		/// neither single name.
		/// </summary>
		All			= 1,
		Distinct	= 2
	}

	#endregion

	#region Structs

	/// <summary>
	/// C# structs default to sequential layout, so ExtraHandle is placed after the twelve private
	/// fields in declaration order. Reordering or resizing those fields moves it.
	/// </summary>
	internal struct NativeStatBuffer
	{
		#region Private members

		private IntPtr pointer1;

		private IntPtr pointer2;

		private IntPtr pointer3;

		private Int32 value1;

		private Int32 value2;

		private IntPtr pointer4;

		private Int32 value3;

		private Int32 value4;

		private IntPtr pointer5;

		private IntPtr pointer6;

		private IntPtr pointer7;

		private IntPtr pointer8;

		#endregion

		public IntPtr ExtraHandle;
	}


	#endregion

	#region Native methods

	/// <summary>
	/// This attribute skips the runtime's per-call unmanaged-code permission stack walk, which
	/// matters for calls made per row, such as step and the column readers.
	/// </summary>
	[SuppressUnmanagedCodeSecurity]
	internal sealed class SQLiteNativeMethods
	{
		/// <summary>
		/// The native library is resolved by this file name at the first call, so a missing DLL
		/// fails there, not at load.
		/// </summary>
		private const String DllName = "SQLite3.DLL";

		/// <summary>
		/// SQLite reads the name up to a zero byte, and a Byte[] is passed as a pointer with no
		/// terminator added, so the caller must append the zero itself.
		/// </summary>
		[DllImport(DllName, EntryPoint = "sqlite3_open", CallingConvention = CallingConvention.Cdecl)]
		internal static extern Int32 sqlite3_open(Byte[] fileName, out IntPtr db);

		[DllImport(DllName, EntryPoint = "sqlite3_open16", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
		internal static extern Int32 sqlite3_open16(String fileName, out IntPtr db);

		[DllImport(DllName, EntryPoint = "sqlite3_close", CallingConvention = CallingConvention.Cdecl)]
		internal static extern Int32 sqlite3_close(IntPtr db);

		/// <summary>
		/// The message stays owned by the connection and is overwritten by the next failing call,
		/// so copy it immediately.
		/// </summary>
		[DllImport(DllName, EntryPoint = "sqlite3_errmsg", CallingConvention = CallingConvention.Cdecl)]
		internal static extern IntPtr sqlite3_errmsg(IntPtr db);

		[DllImport(DllName, EntryPoint = "sqlite3_libversion", CallingConvention = CallingConvention.Cdecl)]
		internal static extern IntPtr sqlite3_libversion();

		[DllImport(DllName, EntryPoint = "sqlite3_interrupt", CallingConvention = CallingConvention.Cdecl)]
		internal static extern void sqlite3_interrupt(IntPtr db);

		/// <summary>
		/// length counts bytes of UTF-8, and a negative length makes SQLite read up to the
		/// terminator. tail receives a pointer to the first unparsed byte, which lets text with
		/// several statements be prepared one at a time.
		/// </summary>
		[DllImport(DllName, EntryPoint = "sqlite3_prepare_v2", CallingConvention = CallingConvention.Cdecl)]
		internal static extern Int32 sqlite3_prepare_v2(IntPtr db, IntPtr sql, Int32 length, out IntPtr statement, out IntPtr tail);

		/// <summary>
		/// This returns a result code such as SQLITE_ROW while rows remain, and SQLITE_DONE once
		/// the statement has finished.
		/// </summary>
		[DllImport(DllName, EntryPoint = "sqlite3_step", CallingConvention = CallingConvention.Cdecl)]
		internal static extern Int32 sqlite3_step(IntPtr statement);

		[DllImport(DllName, EntryPoint = "sqlite3_column_count", CallingConvention = CallingConvention.Cdecl)]
		internal static extern Int32 sqlite3_column_count(IntPtr statement);

		/// <summary>
		/// Each prepared statement must be finalized exactly once. After this call the handle and
		/// every pointer obtained from it are invalid.
		/// </summary>
		[DllImport(DllName, EntryPoint = "sqlite3_finalize", CallingConvention = CallingConvention.Cdecl)]
		internal static extern Int32 sqlite3_finalize(IntPtr statement);

		/// <summary>
		/// Parameter indexes are 1-based in SQLite, unlike the 0-based column indexes.
		/// </summary>
		[DllImport(DllName, EntryPoint = "sqlite3_bind_null", CallingConvention = CallingConvention.Cdecl)]
		internal static extern Int32 sqlite3_bind_null(IntPtr statement, Int32 index);

		/// <summary>
		/// The array is pinned only for the duration of the call. The destructor argument therefore
		/// has to make SQLite copy the bytes (SQLITE_TRANSIENT, -1), or SQLite would keep a pointer
		/// into memory the collector may move.
		/// </summary>
		[DllImport(DllName, EntryPoint = "sqlite3_bind_text", CallingConvention = CallingConvention.Cdecl)]
		internal static extern Int32 sqlite3_bind_text(IntPtr statement, Int32 index, Byte[] value, Int32 length, IntPtr destructor);

		/// <summary>
		/// length is in bytes, not characters, so a string of n characters passes 2n, or -1 to read
		/// to the terminator.
		/// </summary>
		[DllImport(DllName, EntryPoint = "sqlite3_bind_text16", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
		internal static extern Int32 sqlite3_bind_text16(IntPtr statement, Int32 index, String value, Int32 length, Int32 destructor);

		[DllImport(DllName, EntryPoint = "sqlite3_bind_int64", CallingConvention = CallingConvention.Cdecl)]
		internal static extern Int32 sqlite3_bind_int64(IntPtr statement, Int32 index, Int64 value);

		[DllImport(DllName, EntryPoint = "sqlite3_bind_int", CallingConvention = CallingConvention.Cdecl)]
		internal static extern Int32 sqlite3_bind_int(IntPtr statement, Int32 index, Int32 value);

		[DllImport(DllName, EntryPoint = "sqlite3_bind_double", CallingConvention = CallingConvention.Cdecl)]
		internal static extern Int32 sqlite3_bind_double(IntPtr statement, Int32 index, Double value);

		[DllImport(DllName, EntryPoint = "sqlite3_bind_blob", CallingConvention = CallingConvention.Cdecl)]
		internal static extern Int32 sqlite3_bind_blob(IntPtr statement, Int32 index, Byte[] value, Int32 length, IntPtr destructor);

		/// <summary>
		/// Reset rewinds the statement for another run but keeps existing bindings.
		/// </summary>
		[DllImport(DllName, EntryPoint = "sqlite3_reset", CallingConvention = CallingConvention.Cdecl)]
		internal static extern Int32 sqlite3_reset(IntPtr statement);

		/// <summary>
		/// The count covers only the most recent INSERT, UPDATE or DELETE on this connection.
		/// </summary>
		[DllImport(DllName, EntryPoint = "sqlite3_changes", CallingConvention = CallingConvention.Cdecl)]
		internal static extern Int32 sqlite3_changes(IntPtr db);

		[DllImport(DllName, EntryPoint = "sqlite3_last_insert_rowid", CallingConvention = CallingConvention.Cdecl)]
		internal static extern Int64 sqlite3_last_insert_rowid(IntPtr db);

		[DllImport(DllName, EntryPoint = "sqlite3_column_origin_name", CallingConvention = CallingConvention.Cdecl)]
		internal static extern IntPtr sqlite3_column_origin_name(IntPtr statement, Int32 index);

		/// <summary>
		/// The returned UTF-16 name stays owned by the statement, so it is returned as a pointer
		/// for the caller to copy (Marshal.PtrToStringUni) rather than freed by the marshaller.
		/// </summary>
		[DllImport(DllName, EntryPoint = "sqlite3_column_origin_name16", CallingConvention = CallingConvention.Cdecl)]
		internal static extern IntPtr sqlite3_column_origin_name16(IntPtr statement, Int32 index);

		[DllImport(DllName, EntryPoint = "sqlite3_column_table_name", CallingConvention = CallingConvention.Cdecl)]
		internal static extern IntPtr sqlite3_column_table_name(IntPtr statement, Int32 index);

		[DllImport(DllName, EntryPoint = "sqlite3_column_table_name16", CallingConvention = CallingConvention.Cdecl)]
		internal static extern IntPtr sqlite3_column_table_name16(IntPtr statement, Int32 index);

		[DllImport(DllName, EntryPoint = "sqlite3_column_database_name", CallingConvention = CallingConvention.Cdecl)]
		internal static extern IntPtr sqlite3_column_database_name(IntPtr statement, Int32 index);

		[DllImport(DllName, EntryPoint = "sqlite3_column_database_name16", CallingConvention = CallingConvention.Cdecl)]
		internal static extern IntPtr sqlite3_column_database_name16(IntPtr statement, Int32 index);

		/// <summary>
		/// Every out pointer refers to memory owned by SQLite and must not be freed by the caller.
		/// </summary>
		[DllImport(DllName, EntryPoint = "sqlite3_table_column_metadata", CallingConvention = CallingConvention.Cdecl)]
		internal static extern Int32 sqlite3_table_column_metadata(IntPtr db, Byte[] databaseName, Byte[] tableName, Byte[] columnName, out IntPtr dataType, out IntPtr collationSequence, out Int32 notNull, out Int32 primaryKey, out Int32 autoIncrement);

		[DllImport(DllName, EntryPoint = "sqlite3_column_decltype", CallingConvention = CallingConvention.Cdecl)]
		internal static extern IntPtr sqlite3_column_decltype(IntPtr statement, Int32 index);

		/// <summary>
		/// The native type codes 1 to 5 line up with Int64 through Null in SQLiteType, so the
		/// return value can be marshalled straight into the enum. DateTime, Int32 and Int16 never
		/// come from this call.
		/// </summary>
		[DllImport(DllName, EntryPoint = "sqlite3_column_type", CallingConvention = CallingConvention.Cdecl)]
		internal static extern SQLiteType sqlite3_column_type(IntPtr statement, Int32 index);

		/// <summary>
		/// Call this after column_blob or column_text, because fetching text or a blob can convert
		/// the value and change its byte length.
		/// </summary>
		[DllImport(DllName, EntryPoint = "sqlite3_column_bytes", CallingConvention = CallingConvention.Cdecl)]
		internal static extern Int32 sqlite3_column_bytes(IntPtr statement, Int32 index);

		[DllImport(DllName, EntryPoint = "sqlite3_column_blob", CallingConvention = CallingConvention.Cdecl)]
		internal static extern IntPtr sqlite3_column_blob(IntPtr statement, Int32 index);

		[DllImport(DllName, EntryPoint = "sqlite3_column_text", CallingConvention = CallingConvention.Cdecl)]
		internal static extern IntPtr sqlite3_column_text(IntPtr statement, Int32 index);

		[DllImport(DllName, EntryPoint = "sqlite3_column_text16", CallingConvention = CallingConvention.Cdecl)]
		internal static extern IntPtr sqlite3_column_text16(IntPtr statement, Int32 index);

		[DllImport(DllName, EntryPoint = "sqlite3_column_double", CallingConvention = CallingConvention.Cdecl)]
		internal static extern Double sqlite3_column_double(IntPtr statement, Int32 index);

		[DllImport(DllName, EntryPoint = "sqlite3_column_int64", CallingConvention = CallingConvention.Cdecl)]
		internal static extern Int64 sqlite3_column_int64(IntPtr statement, Int32 index);

		[DllImport(DllName, EntryPoint = "sqlite3_column_int", CallingConvention = CallingConvention.Cdecl)]
		internal static extern Int32 sqlite3_column_int(IntPtr statement, Int32 index);

		[DllImport(DllName, EntryPoint = "sqlite3_column_name", CallingConvention = CallingConvention.Cdecl)]
		internal static extern IntPtr sqlite3_column_name(IntPtr statement, Int32 index);

		[DllImport(DllName, EntryPoint = "sqlite3_column_name16", CallingConvention = CallingConvention.Cdecl)]
		internal static extern IntPtr sqlite3_column_name16(IntPtr statement, Int32 index);

		/// <summary>
		/// The private constructor stops instances from being created; every member is static.
		/// </summary>
		private SQLiteNativeMethods()
		{
		}
	}

	#endregion
}
