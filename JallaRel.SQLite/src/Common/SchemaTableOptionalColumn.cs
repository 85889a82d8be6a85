namespace JallaRel.Common
{
    /// <summary>
    /// Names of the optional columns of a reader's schema table.
    /// </summary>
    public sealed class SchemaTableOptionalColumn
    {
        private SchemaTableOptionalColumn()
        {
        }

        public static readonly string BaseCatalogName = "BaseCatalogName";

        public static readonly string BaseServerName = "BaseServerName";

        public static readonly string DefaultValue = "DefaultValue";

        public static readonly string IsAutoIncrement = "IsAutoIncrement";

        public static readonly string IsHidden = "IsHidden";

        public static readonly string IsReadOnly = "IsReadOnly";

        public static readonly string IsRowVersion = "IsRowVersion";

        public static readonly string ProviderSpecificDataType = "ProviderSpecificDataType";
    }
}
