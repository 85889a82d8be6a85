using System;
using System.ComponentModel;

namespace JallaRel.SQLite
{
	/// <summary>
	/// Contains various SQLite values.
	/// </summary>
	public enum AutoVacuumMode
	{
		/// <summary>
		/// Auto vacuum will not be performed. Contents of the databse is not compacted,
		/// but will increase without bounds as information is added to the database.
		/// </summary>
		None = 0,

		/// <summary>
		/// Auto vacuum will be performed immediately after each transaction is committed.
		/// </summary>
		Full = 1,

		/// <summary>
		/// Auto vacuum will compact the contents of the database only when the PRAGMA incremental_vacuum
		/// command is fired. 
		/// </summary>
		Incremental = 2
	}

	/// <summary>
	/// Specifies the data types that are reflected in an SQLite database.
	/// </summary>
	public enum SQLiteType
	{
		/// <summary>
		/// The data type has not been determined.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		[Browsable(false)]
		Uninitialized = 0,

		/// <summary>
		/// An Int64 data type.
		/// </summary>
		Int64 = 1,

		/// <summary>
		/// A Double data type.
		/// </summary>
		Double = 2,

		/// <summary>
		/// A Text data type.
		/// </summary>
		Text = 3,

		/// <summary>
		/// A Blob data type.
		/// </summary>
		Blob = 4,

		/// <summary>
		/// A Null data type.
		/// </summary>
		Null = 5,

		/// <summary>
		/// A DateTime data type.
		/// </summary>
		DateTime = 10,

		/// <summary>
		/// An Int32 data type.
		/// </summary>
		Int32 = 20,

		/// <summary>
		/// An Int16 data type.
		/// </summary>
		Int16 = 30
	}

	/// <summary>
	/// Specifies the date format used when retrieving DateTime values.
	/// </summary>
	public enum SQLiteDateFormats
	{
		/// <summary>
		/// The number of 100-nanosecond intervals that have elapsed since 12:00:00 midnight, January 1, 0001. This value is compatible with the .NET
		/// built-in DateTime implementation.
		/// </summary>
		Ticks = 0,

		/// <summary>
		/// UTF-8 text string formatted YYY-MM-DD HH:MM:SS. 
		/// </summary>
		ISO8601 = 1
	}


	/// <summary>
	/// Specifies the locking mode.
	/// </summary>
	public enum LockingMode
	{
		/// <summary>
		/// Normal locking mode allows transactions to be started.
		/// </summary>
		Normal = 0,

		/// <summary>
		/// Exclusive locking mode will lock out all other database connections. Even read operations cannot occur. 
		/// </summary>
		Exclusive = 1
	}

	/// <summary>
	/// Specifies a synchronization mode.
	/// </summary>
	public enum SynchronizationMode
	{
		/// <summary>
		/// The operating will still stall after sudden failures of the operating system. Failures such as power losses 
		/// can cause the databse to become corrupted.
		/// </summary>
		Normal = 0,

		/// <summary>
		/// This synchronization mode is much safer then Off at the expense of some loss of speed.
		/// </summary>
		Full = 1,

		/// <summary>
		/// Cavalier synchronization mode. This is the fastest mode, but may result in database corruption if a power loss or catastrophic error occurs.
		/// </summary>
		Off = 2
	}

	/// <summary>
	/// Specifies the temporary file storage mode.
	/// </summary>
	public enum TempStoreMode
	{
		/// <summary>
		/// The default storage of the engine is used.
		/// </summary>
		Default = 0,

		/// <summary>
		/// Information is stored on disk.
		/// </summary>
		File = 1,

		/// <summary>
		/// Information is stored in memory.
		/// </summary>
		Memory = 2
	}

	/// <summary>
	/// Specifies the transaction mode.
	/// </summary>
	public enum SQLiteTransactionMode
	{
		/// <summary>
		/// Defers locking the database until a lock is actually required.
		/// </summary>
		Deferred = 0,

		/// <summary>
		/// When a BEGIN IMMEDIATE occurs, any other attempts to write to the database will be blocked until the transaction is commited.
		/// A write lock is acquired immediately, this does not exclude other processs from reading the database.
		/// </summary>
		Immediate = 1,

		/// <summary>
		/// When a BEGIN EXCLUSIVE occurs, any attempt to read or write to that database by any other processs is
		/// blocked until the transaction completed
		/// </summary>
		Exclusive = 2

	}

	/// <summary>
	/// Schema and Data are independent bits. Test with a bitwise AND so that All matches both; for
	/// example, (All &amp; Schema) != 0 is true.
	/// </summary>
	[Flags]
	public enum DumpMode
	{
		/// <summary>
		/// All must equal Schema | Data (0x1 | 0x2 = 0x3). A new bit added below needs to be OR-ed
		/// in here as well, otherwise All will not include it. The value 0 has no named member.
		/// </summary>
		All = 0x3,
		Schema = 0x1,
		Data = 0x2
	}
}
