using System;
using System.IO;
using System.Data;
using System.Data.SqlTypes;
using System.Globalization;

using JallaRel.Common;

namespace JallaRel.SQLite
{
	#region Internal Classes
	/// <summary>
	/// Maps between the provider's value types, .NET types and DbType values, and builds SQL
	/// literals.
	/// </summary>
	internal class SQLiteTypeConverter
	{
		#region Conversions

		// We allow coercions to go in and out of these types only
		internal static DbType ToDbType(Type inType)
		{
			// The provider's own wrapper types are checked first, because their TypeCode is Object
			// and would otherwise fall through to String.
			if (inType == typeof(SQLiteText)) return DbType.String;
			if (inType == typeof(SQLiteBlob)) return DbType.Binary;
			if (inType == typeof(SQLiteDateTime)) return DbType.DateTime;

			switch (Type.GetTypeCode(inType))
			{
				case TypeCode.Object:
					if (inType == typeof(byte[])) return DbType.Binary;
					if (inType == typeof(Guid)) return DbType.Guid;
					// Any other object type is treated as a string.
					return DbType.String;

				default:
					// Indexed by TypeCode value. For example, TypeCode.Int32 (9) gives
					// DbType.Int32. The table has 19 entries, TypeCode.Empty through
					// TypeCode.String.
					return _ToDbType[(int)Type.GetTypeCode(inType)]; // lookup acceptable value
			}
		}

		internal static Type ToManagedType(SQLiteType inType)
		{
			switch (inType)
			{
				// Uninitialized maps to null, not to a type, so callers must handle that.
				case SQLiteType.Uninitialized: return null;
				case SQLiteType.Int16: return typeof(short);
				case SQLiteType.Int32: return typeof(int);
				case SQLiteType.Int64: return typeof(long);
				case SQLiteType.Double: return typeof(double);
				case SQLiteType.Text: return typeof(string);
				case SQLiteType.Blob: return typeof(byte[]);
				case SQLiteType.Null: return typeof(DBNull);
				case SQLiteType.DateTime: return typeof(DateTime);
				default: throw new NotSupportedException();
			}
		}

		/// <summary>
		/// Same as ToManagedType, except that text, blob and datetime map to the provider's wrapper
		/// types.
		/// </summary>
		internal static Type ToWrapperType(SQLiteType inType)
		{
			switch (inType)
			{
				case SQLiteType.Uninitialized: return null;
				case SQLiteType.Int16: return typeof(short);
				case SQLiteType.Int32: return typeof(int);
				case SQLiteType.Int64: return typeof(long);
				case SQLiteType.Double: return typeof(double);
				case SQLiteType.Text: return typeof(SQLiteText);
				case SQLiteType.Blob: return typeof(SQLiteBlob);
				case SQLiteType.Null: return typeof(DBNull);
				case SQLiteType.DateTime: return typeof(SQLiteDateTime);
				default: throw new NotSupportedException();
			}
		}

		internal static DbType GetDbTypeFromSQLiteType(SQLiteType inType)
		{
			return ToDbType(ToManagedType(inType));
		}

		internal static int GetDbTypeSize(DbType inType)
		{
			// Indexed by the DbType enum value, for example DbType.Int32 (11) gives 4. A DbType
			// beyond the table throws IndexOutOfRangeException.
			return _ToDbTypeColumnSize[(int)inType];
		}

		/// <summary>
		/// Returns the precision for the DbType, or DBNull if it has none
		/// </summary>
		internal static object GetDbTypePrecision(DbType inType)
		{
			// The precision table has 25 entries, so DbType.Xml (25) is out of range here.
			return _ToDbTypePrecision[(int)inType];
		}

		internal static object GetDbTypeScale( DbType inType )
		{
			// Like the precision table, the scale table stops before DbType.Xml.
			return _ToDbTypeScale[ (int)inType ];
		}

		internal static object ConvertToSQLiteValue(object inValue, SQLiteType inTargetAffinity)
		{
			// Handle nulls
			if (inValue == null)
			{
				// A null becomes the typed Null of the target wrapper. Numeric targets stay as
				// plain null.
				switch (inTargetAffinity)
				{
					case SQLiteType.Blob: return SQLiteBlob.Null;
					case SQLiteType.Text: return SQLiteText.Null;
					case SQLiteType.DateTime: return SQLiteDateTime.Null;
					case SQLiteType.Null: return System.DBNull.Value;
					default: return null;
				}
			}

			// DBNull passes through whatever the target is.
			if (inValue is DBNull) return inValue;

			Type srcType = inValue.GetType();

			// Handle affinity first
			if (inTargetAffinity == SQLiteType.Text)
				return new SQLiteText(Convert.ToString(inValue, CultureInfo.InvariantCulture));
			else if (inValue is string && (string)inValue == "")
				return null;

			switch (inTargetAffinity)
			{
				case SQLiteType.Blob:
					if (inValue is byte[]) return new SQLiteBlob(inValue as byte[]);
					// A blob target accepts only byte arrays. Other values become null, not an
					// error.
					return null;

				case SQLiteType.Int16:
					// The integer conversions use the current culture and throw OverflowException
					// when out of range, for example 40000 to Int16.
					return Convert.ToInt16(inValue);

				case SQLiteType.Int32:
					return Convert.ToInt32(inValue);

				case SQLiteType.Int64:
					return Convert.ToInt64(inValue);

				case SQLiteType.Double:
					if (inValue is string)
						return Convert.ToDouble((string)inValue, CultureInfo.InvariantCulture);
					return Convert.ToDouble(inValue, CultureInfo.InvariantCulture);

				case SQLiteType.Null:
					return DBNull.Value;

				case SQLiteType.DateTime:
					return ConvertToSqlDateTime(inValue, srcType, inTargetAffinity);
			}

			// Targets with no case here, such as Uninitialized, pass the value through unchanged.
			return inValue;
		}

		private static SQLiteDateTime ConvertToSqlDateTime(
			object inValue,
			Type inSrcType,
			SQLiteType inTargetType)
		{
			if (inSrcType == typeof(TimeSpan))
			{
				if (inTargetType != SQLiteType.DateTime)
				{
					return new SQLiteDateTime(new DateTime(((TimeSpan)inValue).Ticks));
				}

				return new SQLiteDateTime(new DateTime(((TimeSpan)inValue).Ticks));
			}
			else if (inSrcType == typeof(DateTime))
			{
				if (inTargetType != SQLiteType.DateTime)
					return new SQLiteDateTime((DateTime)inValue);

				return new SQLiteDateTime((DateTime)inValue);
			}
			else if (inSrcType == typeof(SQLiteDateTime))
			{
				if (inTargetType != SQLiteType.DateTime)
					return (SQLiteDateTime)inValue;

				return (SQLiteDateTime)inValue;
			}
			else if (inSrcType == typeof(string) && inTargetType == SQLiteType.DateTime)
			{
				try
				{
					// Tries the default parse first. On failure it retries with the current
					// culture's short date pattern, and that second parse may throw to the caller.
					return SQLiteDateTime.Parse((string)inValue);
				}
				catch
				{
					return SQLiteDateTime.Parse((string)inValue, SQLiteDateTime.DataFormatDate(DateTimeFormatInfo.CurrentInfo.ShortDatePattern));
				}
			}

			// Reached for any source that is not a TimeSpan, DateTime, SQLiteDateTime or string.
			throw new ArgumentException(ResourceStrings.GetString("CannotConvert"));
		}

		internal static string GetSQLiteTypeName(SQLiteType inType)
		{
			string strType = String.Empty;
			switch (inType)
			{
				case SQLiteType.Int32: strType = "int"; break;
				case SQLiteType.Int64: strType = "int64"; break;
				case SQLiteType.Blob: strType = "blob"; break;
				case SQLiteType.DateTime: strType = "datetime"; break;
				case SQLiteType.Double: strType = "double"; break;
				case SQLiteType.Null: strType = "null"; break;
				case SQLiteType.Text: strType = "text"; break;
				case SQLiteType.Uninitialized: strType = String.Empty; break;
				case SQLiteType.Int16: strType = "int16"; break;
				// Unknown types fall back to "text".
				default: strType = "text"; break;
			}

			return strType;
		}

		/// <summary>
		/// Returns true if the exception reports a corrupt database file.
		/// </summary>
		internal static bool IsCorruptError(SQLiteException sqlite_exception)
		{
			if (sqlite_exception.ErrorCode == SQLiteErrorCode.Corrupt)
				return true;
			else
				return false;
		}
		
		internal static string FormatSqlLiteral(SQLiteType inTargetType, object inValue)
		{
			// Handle nulls
			if (inValue == null || inValue == (object)String.Empty ||
				Convert.IsDBNull(inValue) ||
				(inValue is INullable && ((INullable)inValue).IsNull))
				return "NULL";

			switch (inTargetType)
			{
				case SQLiteType.DateTime:
				case SQLiteType.Text:
				case SQLiteType.Blob:
				case SQLiteType.Null:
				case SQLiteType.Uninitialized:
					// Values are quoted, and any embedded quote is doubled: O'Neil becomes
					// 'O''Neil'. Blob values use their ToString text.
					return "'" + inValue.ToString().Replace("'", "''") + "'";

				case SQLiteType.Double:
				case SQLiteType.Int16:
				case SQLiteType.Int32:
				case SQLiteType.Int64:
					// Numbers are written in the invariant culture, so a double keeps its decimal point.
					return Convert.ToString(inValue, CultureInfo.InvariantCulture);
			}

			return "NULL";
		}
		#endregion

		#region Type Maps

		/// <summary>
		/// This array is indexed by TypeCode value.  It will return the corresponding DbType
		/// </summary>
		private static DbType[] _ToDbType = new DbType[]
		{
			DbType.Object,
			DbType.Binary,
			DbType.Object,
			DbType.Boolean,
			DbType.SByte,
			DbType.SByte,
			DbType.Byte,
			DbType.Int16,
			DbType.UInt16,
			DbType.Int32,
			DbType.UInt32,
			DbType.Int64,
			DbType.UInt64,
			DbType.Single,
			DbType.Double,
			DbType.Decimal,
			DbType.DateTime,
			DbType.Object,
			DbType.String
		};

		/// <summary>
		/// Indexed by DbType value. It gives the column size in bytes, with Int32.MaxValue for
		/// types of variable length.
		/// </summary>
		private static int[] _ToDbTypeColumnSize = new int[]
		{
			Int32.MaxValue, // DbType.AnsiString
			Int32.MaxValue,	// DbType.Binary
			1,	// DbType.Byte
			1,	// DbType.Boolean
			8,	// DbType.Currency
			8,	// DbType.Date
			8,	// DbType.DateTime
			8,	// DbType.Decimal
			8,	// DbType.Double
			16,	// DbType.Guid
			2,	// DbType.Int16
			4,	// DbType.Int32
			8,	// DbType.Int64
			Int32.MaxValue,	// DbType.Object
			1,	// DbType.SByte
			4,	// DbType.Single
			Int32.MaxValue,	// DbType.String
			8,	// DbType.Time
			2,	// DbType.UInt16
			4,	// DbType.UInt32
			8,	// DbType.UInt64
			8,	// DbType.VarNumeric
			Int32.MaxValue,	// DbType.AnsiStringFixedLength
			Int32.MaxValue, // DbType.StringFixedLength
			Int32.MaxValue,	// unused
			Int32.MaxValue // DbType.Xml
		};

		/// <summary>
		/// This array is indexed by DbType value.  It will return the precision of the type
		/// </summary>
		private static object[] _ToDbTypePrecision = new object[]
		{
			System.Convert.DBNull,	// AnsiString
			System.Convert.DBNull,	// Binary			
			3,	// Byte
			System.Convert.DBNull,	// Boolean
			19,	// Currency
			System.Convert.DBNull, // Date
			System.Convert.DBNull,	// DateTime
			53, // Decimal
			53, // Double
			System.Convert.DBNull,	// Guid
			5,	// Int16
			10,	// Int32
			19,	// Int64
			System.Convert.DBNull,	// Object
			3,	// SByte
			24,	// Single
			System.Convert.DBNull,	// String
			System.Convert.DBNull,	// Time
			5,	// UInt16 
			10,	// UInt32
			19,	// UInt64
			53,	// VarNumeric
			System.Convert.DBNull,	// AnsiStringFixedLength
			System.Convert.DBNull,	// StringFixedLength
			System.Convert.DBNull	// unused
		};

		/// <summary>
		/// This array is indexed by DbType value.  It will return the scale of the type
		/// </summary>
		private static object[] _ToDbTypeScale = new object[]
		{
			System.Convert.DBNull,	// AnsiString			
			System.Convert.DBNull,	// Binary
			0,		// Byte
			System.Convert.DBNull,	// Boolean 
			4,		// Currency
			System.Convert.DBNull,	// Date
			System.Convert.DBNull,  // DateTime
			System.Convert.DBNull,	// Decimal
			System.Convert.DBNull,	// Double
			System.Convert.DBNull,	// Guid
			0,		// Int16
			0, 		// Int32
			0,		// Int64
			System.Convert.DBNull,	// Object
			0,		// SByte
			System.Convert.DBNull,	// Single
			System.Convert.DBNull,	// String
			System.Convert.DBNull,	// Time
			0,		// UInt16
			0,		// UInt32
			0,		// UInt64
			0,		// VarNumeric
			System.Convert.DBNull,	// AnsiStringFixedLength		
			System.Convert.DBNull,	// StringFixedLength	
			System.Convert.DBNull	// unused
		};
		#endregion
	}
	#endregion

	/// <summary>
	/// A binary value kept in a memory stream.
	/// </summary>
	public class SQLiteBlob : Stream, IDisposable, ICloneable, INullable
	{
		/// <summary>
		/// The backing store. It is null for null blobs, so every member checks NullFlag and
		/// MemoryBuffer before using it.
		/// </summary>
		protected MemoryStream MemoryBuffer;
		protected bool NullFlag;

		/// <summary>
		/// Initializes a new instance of the <see cref="SQLiteBlob"/> class.
		/// </summary>
		public SQLiteBlob()
		{
			// An empty, writable, non-null blob.
			this.MemoryBuffer = new MemoryStream();
		}

		/// <summary>
		/// Copies an array of bytes to a new <see cref="SQLiteBlob"/> class.
		/// </summary>
		public SQLiteBlob(byte[] value)
		{			
			// A null array gives a null blob with no buffer, not an empty one.
			if(value == null)
			{
				this.NullFlag = true;
				return;
			}

			// The bytes are copied, so later changes to the caller's array do not reach the blob.
			// Position is left at the end of the data.
			this.MemoryBuffer = new MemoryStream( value.Length );
			this.MemoryBuffer.Write( value, 0, value.Length );
		}

		internal SQLiteBlob( int size )
		{
			this.MemoryBuffer = new MemoryStream(size);
			// Sets the buffer to size zero bytes and leaves Position at 0, ready to be filled.
			this.MemoryBuffer.SetLength(size);
		}

		internal SQLiteBlob( bool isNull )
		{
			this.NullFlag = isNull;
		}

		#region IDisposable Members

		public void Dispose()
		{
			// Close does nothing, so the buffer stays usable after Dispose.
			this.Close();
			GC.SuppressFinalize(this);
		}
		#endregion

		#region Internal Members

		internal byte[] GetBytes()
		{
			// A null blob gives an empty array, never null.
			if (this.NullFlag || MemoryBuffer == null) return new byte[0];
			else return this.MemoryBuffer.ToArray();
		}
		
		#endregion

		#region Protected Methods

		protected internal virtual MemoryStream GetMemoryStream()
		{
			return MemoryBuffer;
		}
		#endregion

		#region Abstract Base Class Methods
		
		/// <summary>
		/// Indicates whether the blob can be read
		/// </summary>
		public override bool CanRead
		{
			get { return !this.NullFlag && this.MemoryBuffer != null && this.MemoryBuffer.CanRead; }
		}

		/// <summary>
		/// Indicates whether the blob supports seeking
		/// </summary>
		public override bool CanSeek
		{
			get { return !this.NullFlag && this.MemoryBuffer != null && this.MemoryBuffer.CanSeek; }
		}
		
		/// <summary>
		/// Indicates whether the blob can be written
		/// </summary>
		public override bool CanWrite
		{
			get { return !this.NullFlag && this.MemoryBuffer != null && this.MemoryBuffer.CanWrite; }
		}

		/// <summary>
		/// This property indicates whether the underlying buffer is empty
		/// </summary>
		public bool IsEmpty
		{
			// A null blob also counts as empty.
			get { return this.NullFlag || this.MemoryBuffer == null || this.MemoryBuffer.Length == 0; }
		}

		/// <summary>
		/// This property indicates the null status of the blob
		/// </summary>
		public bool IsNull
		{
			get { return this.NullFlag; }
		}

		/// <summary>
		/// Returns the length of the blob, or zero if it is null
		/// </summary>
		public override long Length
		{
			get { return this.NullFlag || this.MemoryBuffer == null ? 0 : this.MemoryBuffer.Length; }
		}

		/// <summary>
		/// Returns the position within the stream
		/// </summary>
		public override long Position
		{
			get { return this.NullFlag || this.MemoryBuffer == null ? 0 : this.MemoryBuffer.Position; }
			// A null blob ignores any new position.
			set { if (!this.NullFlag && this.MemoryBuffer != null) this.MemoryBuffer.Seek(value, SeekOrigin.Begin); }
		}

		/// <summary>
		/// Returns the raw contents of the stream
		/// </summary>
		public byte[] Value
		{
			// Returns a copy of the Length bytes of data. A null blob returns null.
			get { return this.NullFlag || this.MemoryBuffer == null ? null : MemoryBuffer.ToArray(); }
		}		
													  
		/// <summary>
		/// For ICloneable, this function returns the same instance
		/// </summary>
		public object Clone()
		{
			// Returns the same instance, so changes through the clone affect the original.
			return this;
		}

		/// <summary>
		/// A no-op for this class
		/// </summary>
		public override void Close()
		{
		}

		/// <summary>
		/// For the SQLite blob class, this is just a no-op
		/// </summary>
		public override void Flush()
		{
		}

		/// <summary>
		/// Because SQLite blobs are identical to stream objects, we just read the underlying stream and return the value from it
		/// </summary>
		public override int Read(byte[] buffer, int offset, int count)
		{
			if (this.NullFlag || this.MemoryBuffer == null) return 0;
			return this.MemoryBuffer.Read(buffer, offset, count);
		}

		/// <summary>
		/// Seeks within the underlying stream and returns that value
		/// </summary>
		public override long Seek(long offset, SeekOrigin origin)
		{
			if (this.NullFlag || this.MemoryBuffer == null) return 0;
			return this.MemoryBuffer.Seek(offset, origin);
		}

		/// <summary>
		/// Changes the length of the raw backing store
		/// </summary>
		public override void SetLength(long newlen)
		{
			if (this.NullFlag || this.MemoryBuffer == null) return;
			this.MemoryBuffer.SetLength(newlen);
		}
		
		/// <summary>
		/// Writes the specified buffer into the underlying SQLite backing store
		/// </summary>
		public override void Write(byte[] buffer, int offset, int count)
		{
			if (this.NullFlag || this.MemoryBuffer == null) return;
			this.MemoryBuffer.Write(buffer, offset, count);
		}

		/// <summary>
		/// Returns a string value (implicitly encoded using the default code page) of the underlying contents
		/// </summary>
		public override string ToString()
		{
			if (this.NullFlag || this.MemoryBuffer == null) return "";
			byte[] b = this.MemoryBuffer.GetBuffer();
			// Decodes the Length bytes of data with the machine's default code page.
			return System.Text.Encoding.Default.GetString(b, 0, (int)this.MemoryBuffer.Length);
		}
		#endregion

		/// <summary>
		/// A static null Blob, which never has a valid underlying stream
		/// </summary>
		public readonly static SQLiteBlob Null = new SQLiteBlob(true);
	}
}
