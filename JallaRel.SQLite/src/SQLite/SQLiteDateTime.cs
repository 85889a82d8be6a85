using System;
using System.Data.SqlTypes;
using System.Globalization;
using System.Text;

namespace JallaRel.SQLite
{
	/// <summary>
	/// A date and time value as SQLite stores it. Patterns are written in SQLite's style:
	/// YYYY year, MM month (minutes once HH has been seen), DD day, HH hour, SS seconds, SSS after
	/// a dot the milliseconds, T a literal; "now" is the current time and "DDDD.DDDD" a julian day
	/// number.
	/// </summary>
	public class SQLiteDateTime : INullable
	{
		/// <summary>
		/// The julian day number of 0001-01-01.
		/// </summary>
		internal const int JulianDayOfMinValue = 1721426;

		private const string NowPattern = "now";
		private const string JulianDayPattern = "DDDD.DDDD";

		private readonly DateTime value;
		private readonly bool isNull;

		public SQLiteDateTime(DateTime value)
		{
			this.value = value;
		}

		/// <summary>
		/// A value given as a julian day number and the microseconds since the start of that day.
		/// </summary>
		public SQLiteDateTime(int julianDay, long microseconds)
		{
			this.value = DateTime.MinValue.AddDays(julianDay - JulianDayOfMinValue).AddTicks(microseconds * 10);
		}

		private SQLiteDateTime(bool isNull)
		{
			this.isNull = isNull;
		}

		public static readonly SQLiteDateTime Null = new SQLiteDateTime(true);

		public bool IsNull
		{
			get { return isNull; }
		}

		public DateTime Value
		{
			get
			{
				if (isNull)
					throw new SqlNullValueException();
				return value;
			}
		}

		public static SQLiteDateTime Parse(string s)
		{
			return new SQLiteDateTime(DateTime.Parse(s, CultureInfo.CurrentCulture));
		}

		public static SQLiteDateTime Parse(string s, string format)
		{
			return ParseExact(s, new string[] { format });
		}

		/// <summary>
		/// Parses s with the first of the SQLite-style patterns that fits it.
		/// </summary>
		public static SQLiteDateTime ParseExact(string s, string[] formats)
		{
			string text = s.Trim();
			string[] netFormats = new string[formats.Length];
			int count = 0;
			foreach (string format in formats)
			{
				if (format == NowPattern)
				{
					if (String.Compare(text, NowPattern, true, CultureInfo.InvariantCulture) == 0)
						return new SQLiteDateTime(DateTime.UtcNow);
				}
				else if (format == JulianDayPattern)
				{
					double julianDay;
					if (Double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out julianDay))
						return new SQLiteDateTime(DateTime.MinValue.AddTicks((long)Math.Round((julianDay - JulianDayOfMinValue + 0.5) * TimeSpan.TicksPerDay)));
				}
				else
					netFormats[count++] = ToNetFormat(format, false);
			}
			Array.Resize(ref netFormats, count);
			return new SQLiteDateTime(DateTime.ParseExact(text, netFormats, CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces));
		}

		/// <summary>
		/// Turns a .NET date pattern, such as a culture's short date pattern, into the SQLite
		/// style: "M/d/yyyy" gives "M/D/YYYY".
		/// </summary>
		public static string DataFormatDate(string format)
		{
			StringBuilder result = new StringBuilder(format.Length);
			foreach (char c in format)
			{
				switch (c)
				{
					case 'y': result.Append('Y'); break;
					case 'd': result.Append('D'); break;
					case 'm': result.Append('M'); break;
					case 's': result.Append('S'); break;
					case 'f': result.Append('S'); break;
					default: result.Append(c); break;
				}
			}
			return result.ToString();
		}

		public string ToString(string format)
		{
			if (isNull)
				return "";
			return value.ToString(ToNetFormat(format, true), CultureInfo.InvariantCulture);
		}

		public override string ToString()
		{
			return ToString("YYYY-MM-DD HH:MM:SS.SSS");
		}

		/// <summary>
		/// Turns a SQLite-style pattern into a .NET custom pattern, letter by letter, keeping the
		/// count of each letter; parsing takes the shortest form so one or two digits both fit.
		/// </summary>
		private static string ToNetFormat(string format, bool formatting)
		{
			StringBuilder result = new StringBuilder();
			bool time = false;
			for (int i = 0; i < format.Length; )
			{
				char c = format[i];
				int n = 1;
				while (i + n < format.Length && format[i + n] == c)
					n++;
				char letter;
				switch (c)
				{
					case 'Y': letter = 'y'; break;
					case 'D': letter = 'd'; break;
					case 'H': letter = 'H'; time = true; break;
					case 'M': letter = time ? 'm' : 'M'; break;
					case 'S': letter = i > 0 && format[i - 1] == '.' ? 'f' : 's'; break;
					default: letter = '\0'; break;
				}
				if (letter == '\0')
					result.Append(Char.IsLetter(c) ? "'" + new string(c, n) + "'" : new string(c, n));
				else
					result.Append(letter, letter == 'y' || letter == 'f' || formatting ? n : 1);
				i += n;
			}
			return result.ToString();
		}
	}
}
