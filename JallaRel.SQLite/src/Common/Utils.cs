using System;
using System.Collections;
using System.Data;
using System.Data.Common;
using System.Globalization;

namespace JallaRel.Common
{
	/// <summary>
	/// Small helpers shared by the provider's classes.
	/// </summary>
	internal static class Utils
	{
		/// <summary>
		/// Set by the designers, so runtime classes can tell that they run inside a designer.
		/// </summary>
		internal static bool DesignMode;

		internal static void CheckArgumentNull(object value, string name)
		{
			if (value == null)
				throw new ArgumentNullException(name);
		}

		internal static void CheckConnectionOpen(DbConnection connection)
		{
			if (connection == null || connection.State != ConnectionState.Open)
				throw new InvalidOperationException(ResourceStrings.GetString("ConnMustOpen"));
		}

		internal static bool Compare(string a, string b, bool ignoreCase)
		{
			return String.Compare(a, b, ignoreCase, CultureInfo.InvariantCulture) == 0;
		}

		internal static bool TryGetValue(Hashtable table, string key, ref object value)
		{
			if (key == null || !table.ContainsKey(key))
				return false;
			value = table[key];
			return true;
		}

		/// <summary>
		/// Reads the digits that start at pos and leaves pos on the first character after them.
		/// No digits there give 0.
		/// </summary>
		internal static int TryParseInt(string text, ref int pos)
		{
			int result = 0;
			while (pos < text.Length && Char.IsDigit(text[pos]))
			{
				result = result * 10 + (text[pos] - '0');
				pos++;
			}
			return result;
		}

		/// <summary>
		/// At a quoted name or string, or a comment, of SQL text: the index of its last character
		/// (-1 when it is not closed); elsewhere i itself.
		/// </summary>
		internal static int SkipQuoteOrComment(string sql, int i)
		{
			char c = sql[i];
			char next = i + 1 < sql.Length ? sql[i + 1] : '\0';
			if (c == '\'' || c == '"' || c == '`' || c == '[')
				return sql.IndexOf(c == '[' ? ']' : c, i + 1);
			if (c == '-' && next == '-')
				return sql.IndexOf('\n', i);
			if (c == '/' && next == '*')
			{
				int end = sql.IndexOf("*/", i + 2, StringComparison.Ordinal);
				return end < 0 ? -1 : end + 1;
			}
			return i;
		}

		internal static bool IsEmpty(string value)
		{
			return value == null || value.Length == 0;
		}

		/// <summary>
		/// Splits a ';'-separated list; a separator inside one of the quote characters does not
		/// split. Items are trimmed and empty items dropped.
		/// </summary>
		internal static string[] SplitItems(string value, char[] quoteChars)
		{
			ArrayList items = new ArrayList();
			int start = 0;
			char quote = '\0';
			for (int i = 0; i <= value.Length; i++)
			{
				if (i == value.Length || (quote == '\0' && value[i] == ';'))
				{
					string item = value.Substring(start, i - start).Trim();
					if (item.Length > 0)
						items.Add(item);
					start = i + 1;
				}
				else if (quote != '\0')
				{
					if (value[i] == quote)
						quote = '\0';
				}
				else if (Array.IndexOf(quoteChars, value[i]) >= 0)
					quote = value[i];
			}
			return (string[])items.ToArray(typeof(string));
		}

		internal static Hashtable CreateHashtable(bool ignoreCase)
		{
			return ignoreCase ? new Hashtable(StringComparer.OrdinalIgnoreCase) : new Hashtable();
		}
	}
}
