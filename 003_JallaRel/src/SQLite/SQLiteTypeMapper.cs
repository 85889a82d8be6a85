using System.Data;

namespace JallaRel.SQLite
{
	/// <summary>
	/// Maps a column's declared type to the store type name written into the storage model.
	/// </summary>
	internal static class SQLiteTypeMapper
	{
		/// <summary>
		/// The declared type is read as the provider reads it (SQLiteConvert.ParseDbTypeName, a
		/// prefix match, so "VARCHAR(50)" is text); a missing or unknown type is a blob, as SQLite
		/// stores such values as given.
		/// </summary>
		internal static string a(string declaredType)
		{
			switch (SQLiteConvert.ParseDbTypeName(declaredType))
			{
				case DbType.Int64: return "integer";
				case DbType.Int32: return "int";
				case DbType.Int16: return "smallint";
				case DbType.Byte: return "tinyint";
				case DbType.Boolean: return "bit";
				case DbType.Double: return "real";
				case DbType.Decimal: return "decimal";
				case DbType.DateTime: return "datetime";
				case DbType.Guid: return "uniqueidentifier";
				case DbType.String: return "text";
				default: return "blob";
			}
		}
	}
}
