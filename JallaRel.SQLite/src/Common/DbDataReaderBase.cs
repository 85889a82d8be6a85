using System;
using System.Data;
using System.Data.Common;

namespace JallaRel.Common
{
	/// <summary>
	/// The shared part of the provider's data readers: the command behavior, the closed state and
	/// the checks made before a value is read.
	/// </summary>
	public abstract class DbDataReaderBase : DbDataReader
	{
		private readonly CommandBehavior behavior;

		/// <summary>
		/// True until the reader's statement has run, and again after Close.
		/// </summary>
		protected bool closed = true;

		protected DbDataReaderBase(CommandBehavior behavior)
		{
			this.behavior = behavior;
		}

		protected abstract bool IsValidRow { get; }

		public virtual bool EndOfData
		{
			get { return closed; }
		}

		public override bool IsClosed
		{
			get { return closed; }
		}

		public override int Depth
		{
			get { return 0; }
		}

		public override object this[int ordinal]
		{
			get { return GetValue(ordinal); }
		}

		public override object this[string name]
		{
			get { return GetValue(GetOrdinal(name)); }
		}

		/// <summary>
		/// Checks that the reader is open; the subclass moves to the next row.
		/// </summary>
		public override bool Read()
		{
			AssertReaderIsOpen("Read");
			return false;
		}

		protected bool IsCommandBehavior(CommandBehavior condition)
		{
			return (behavior & condition) == condition;
		}

		protected void AssertReaderIsOpen(string method)
		{
			if (closed)
				throw new InvalidOperationException(String.Format(ResourceStrings.GetString("DataReaderClosed"), method));
		}

		protected void AssertReaderHasData()
		{
			if (!IsValidRow)
				throw new InvalidOperationException(ResourceStrings.GetString("DataReaderNoData"));
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
				Close();
			base.Dispose(disposing);
		}
	}
}
