using System;
using System.IO;
using System.Text;

namespace JallaRel.SQLite
{
	/// <summary>
	/// Represents a variable length variable of unicode or ansi text.
	/// </summary>
	/// <seealso cref="SQLiteBlob"/>
	/// <seealso cref="SQLiteValue"/>
	public class SQLiteText : SQLiteBlob
	{

		internal bool unicode16Flag;
		internal string ValueText;


		#region Constructors
		/// <summary>
		/// Creates an new instance of SQLiteText with null text value.
		/// </summary>
		public SQLiteText()
		{
		}

		/// <summary>
		/// Creates and initializes an new instance of SQLiteText with unicode text value.
		/// </summary>
		/// <param name="value">A string object containing the text.</param>
		public SQLiteText(string value)
		{
			ValueText = value;
		}

		/// <summary>
		/// Creates and initializes a new instance of SQLiteText.
		/// </summary>
		/// <param name="value">A string object containing the text.</param>
		/// <param name="isUnicode16">Unicode16 flag.</param>
		public SQLiteText(string value, bool isUnicode16)
		{
			ValueText = value;
			this.unicode16Flag = isUnicode16;
		}
		#endregion

		internal SQLiteText(int size) : base(size)
		{
		}

		internal SQLiteText(bool isNull) : base(isNull)
		{
		}


		/// <summary>
		/// Gets or sets a flag indicating whether the SQLiteText value is Unicode16.
		/// </summary>
		public bool IsUnicode16
		{
			set
			{
				unicode16Flag = value;
			}
			get
			{
				return unicode16Flag;
			}
		}

		/// <summary>
		/// Gets the string from the SQLiteText.
		/// </summary>
		public string Value
		{
			get
			{
				// Text that is still held as a string is returned directly. Otherwise the buffer
				// is decoded, and a null flag or a missing buffer gives an empty string.
				if (ValueText == null)
				{
					if (NullFlag || MemoryBuffer == null)
						return "";
					Encoding encoding;
					if (unicode16Flag)
						encoding = Encoding.Unicode;
					else
						encoding = Encoding.UTF8;
					byte[] bytes = MemoryBuffer.GetBuffer();
					// Only Length bytes are decoded, because the buffer returned by GetBuffer may
					// be longer than the data.
					return encoding.GetString(bytes, 0, (int)MemoryBuffer.Length);
				}
				return ValueText;
			}
		}

		/// <summary>
		/// Converts the value of the current SQLiteText object to its equivalent string representation.
		/// </summary>
		public override string ToString()
		{
			if (!IsNull)
				return Value;
			else
				return "";
		}

		/// <summary>
		/// Determines whether the specified object is equal to the current SQLiteText.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (!(obj is SQLiteText))
				return base.Equals(obj);
			SQLiteText val = (SQLiteText)obj;
			// Two null values are equal. A null value never equals a non-null one.
			if (IsNull || val.IsNull)
			{
				if (IsNull && val.IsNull)
					return true;
				return false;
			}
			return Value == val.Value;
		}

		/// <summary>
		/// Gets the stream with the blob.
		/// </summary>
		/// <returns>The stream holding the encoded text.</returns>
		protected internal override MemoryStream GetMemoryStream()
		{
			// On the first call the string is encoded into the buffer and then dropped. Later
			// calls return the same stream without encoding again.
			if (ValueText != null)
			{
				string temp = ValueText;
				Encoding encoding;
				if (unicode16Flag)
					encoding = Encoding.Unicode;
				else
					encoding = Encoding.UTF8;
				// The buffer is grown to the worst-case size first, so GetBytes can write into it.
				// It is then trimmed to the actual byte count. For example, 3 characters might
				// reserve 12 bytes and end at 3.
				MemoryBuffer.SetLength(encoding.GetMaxByteCount(temp.Length));
				MemoryBuffer.SetLength(encoding.GetBytes(temp, 0, temp.Length, MemoryBuffer.GetBuffer(), 0));
				MemoryBuffer.Position = 0;
				ValueText = null;
			}
			return MemoryBuffer;
		}


		/// <summary>
		/// Represents a null value of SQLiteText. This field is read-only.
		/// </summary>
		public static readonly SQLiteText Null = new SQLiteText(true);
	}
}
