namespace JallaRel.SQLite
{
	/// <summary>
	/// The names of the provider's schema collections (GetSchema) that the store-schema loader reads.
	/// </summary>
	internal static class SQLiteMetaDataCollectionNames
	{
		public const string Tables = "Tables";
		public const string Columns = "Columns";
		public const string Views = "Views";
		public const string ViewColumns = "ViewColumns";
		public const string IndexColumns = "IndexColumns";
	}
}
