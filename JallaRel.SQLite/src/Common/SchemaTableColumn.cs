namespace JallaRel.Common
{
    /// <summary>
    /// Names of the columns in a schema table.
    /// </summary>
    public sealed class SchemaTableColumn
    {
        /// <summary>
        /// The private constructor prevents instances, so the class only serves as a holder for the
        /// names. The names are static readonly fields rather than constants, so other assemblies
        /// read them at run time instead of compiling in their own copies.
        /// </summary>
        private SchemaTableColumn()
        {

        }

        /// <summary>
        /// An optional standards column.
        /// </summary>
        public static readonly string AllowDBNull = "AllowDBNull";

        /// <summary>
        /// A required standard column.
        /// </summary>
        public static readonly string BaseColumnName = "BaseColumnName";

        /// <summary>
        /// An optional standards column.
        /// </summary>
        public static readonly string BaseSchemaName = "BaseSchemaName";

        /// <summary>
        /// An optional standards column.
        /// </summary>
        public static readonly string BaseTableName = "BaseTableName";

        /// <summary>
        /// A required standard column.
        /// </summary>
        public static readonly string ColumnName = "ColumnName";

        /// <summary>
        /// A required standard column.
        /// </summary>
        public static readonly string ColumnOrdinal = "ColumnOrdinal";

        /// <summary>
        /// A required standard column.
        /// </summary>
        public static readonly string ColumnSize = "ColumnSize";

        /// <summary>
        /// A required standard column.
        /// </summary>
        public static readonly string DataType = "DataType";

        /// <summary>
        /// An optional standards column.
        /// </summary>
        public static readonly string IsAliased = "IsAliased";

        /// <summary>
        /// An optional standards column.
        /// </summary>
        public static readonly string IsExpression = "IsExpression";

        /// <summary>
        /// An optional standards column.
        /// </summary>
        public static readonly string IsKey = "IsKey";

        /// <summary>
        /// An optional standards column.
        /// </summary>
        public static readonly string IsLong = "IsLong";

        /// <summary>
        /// An optional standards column.
        /// </summary>
        public static readonly string IsUnique = "IsUnique";

        /// <summary>
        /// An optional standards column.
        /// </summary>
        public static readonly string NumericPrecision = "NumericPrecision";

        /// <summary>
        /// An optional standards column.
        /// </summary>
        public static readonly string NumericScale = "NumericScale";

        /// <summary>
        /// An optional standards column.
        /// </summary>
        public static readonly string ProviderType = "ProviderType";
    }
}
