using System;
using System.Data.Common;
using System.Runtime.Serialization;

namespace JallaRel.SQLite
{
	/// <summary>
	/// The result codes of the SQLite library.
	/// </summary>
	public enum SQLiteErrorCode
	{
		Ok = 0,
		Error = 1,
		Internal = 2,
		Perm = 3,
		Abort = 4,
		Busy = 5,
		Locked = 6,
		NoMem = 7,
		ReadOnly = 8,
		Interrupt = 9,
		IOErr = 10,
		Corrupt = 11,
		NotFound = 12,
		Full = 13,
		CantOpen = 14,
		Protocol = 15,
		Empty = 16,
		Schema = 17,
		TooBig = 18,
		Constraint = 19,
		Mismatch = 20,
		Misuse = 21,
		NoLfs = 22,
		Auth = 23,
		Format = 24,
		Range = 25,
		NotADb = 26,
		Row = 100,
		Done = 101
	}

	/// <summary>
	/// An error reported by SQLite or by the provider.
	/// </summary>
	[Serializable]
	public class SQLiteException : DbException
	{
		private readonly SQLiteErrorCode errorCode;

		public SQLiteException(string message)
			: this((int)SQLiteErrorCode.Error, message)
		{
		}

		public SQLiteException(int errorCode, string message)
			: base(message, errorCode)
		{
			this.errorCode = (SQLiteErrorCode)errorCode;
		}

		protected SQLiteException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			this.errorCode = (SQLiteErrorCode)base.ErrorCode;
		}

		public new SQLiteErrorCode ErrorCode
		{
			get { return errorCode; }
		}
	}
}
