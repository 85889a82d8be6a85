using System.Data;

namespace JallaRel.SQLite
{
	/// <summary>
	/// Maps a column's declared type to the store type name written into the storage model: one
	/// of the type names of the provider's DataTypes collection.
	/// </summary>
	internal static class SQLiteTypeMapper
	{
		/// <summary>
		/// The declared type is read as the provider reads it (SQLiteConvert.ParseDbTypeName, a
		/// prefix match, so "VARCHAR(50)" is TEXT). Bytes take the smallest integer type and
		/// decimals REAL; a missing or unknown type is a BLOB, as SQLite stores such values as given.
		/// </summary>
		internal static string GetStoreTypeName(string declaredType)
		{
			switch (SQLiteConvert.ParseDbTypeName(declaredType))
			{
				case DbType.Int64: return "INTEGER";
				case DbType.Int32: return "INT";
				case DbType.Int16:
				case DbType.Byte: return "SMALLINT";
				case DbType.Boolean: return "BOOL";
				case DbType.Double:
				case DbType.Decimal: return "REAL";
				case DbType.DateTime: return "DATETIME";
				case DbType.Guid: return "GUID";
				case DbType.String: return "TEXT";
				default: return "BLOB";
			}
		}
	}
}
