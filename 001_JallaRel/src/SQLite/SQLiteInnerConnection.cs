using System;
using System.Globalization;

namespace JallaRel.SQLite
{
	/// <summary>
	/// The inner connection: one open SQLite database handle.
	/// </summary>
	internal class SQLiteInnerConnection
	{
		/// <summary>
		/// A connection string value as text.
		/// </summary>
		internal static string a(object value)
		{
			return Convert.ToString(value, CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// A connection string value as a number; a text that is no number throws FormatException.
		/// </summary>
		internal static int b(object value)
		{
			string text = value as string;
			if (text != null)
				return Int32.Parse(text.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture);
			return Convert.ToInt32(value, CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// A connection string value as a flag: true and false in any case.
		/// </summary>
		internal static bool c(object value)
		{
			string text = value as string;
			if (text != null)
				return Boolean.Parse(text.Trim());
			return Convert.ToBoolean(value, CultureInfo.InvariantCulture);
		}
	}
}
