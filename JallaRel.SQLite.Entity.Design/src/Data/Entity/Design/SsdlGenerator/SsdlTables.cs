namespace JallaRel.Data.Entity.Design.SsdlGenerator {
    using System;
    using System.Data;
    using System.Data.Metadata.Edm;

    /// <summary>
    /// The column rows a schema loader reads: one row a table or view column. Each accessor
    /// returns a column of the table.
    /// </summary>
    internal class SsdlSchema : DataTable {
        public SsdlSchema() : base("TableDetails") {
            Columns.Add("CatalogName", typeof(string));
            Columns.Add("SchemaName", typeof(string));
            Columns.Add("TableName", typeof(string));
            Columns.Add("ColumnName", typeof(string));
            Columns.Add("Ordinal", typeof(int));
            Columns.Add("IsNullable", typeof(bool)).DefaultValue = true;
            Columns.Add("DataType", typeof(string));
            // The column's place in the primary key, one-based; DBNull outside the key.
            Columns.Add("KeyOrdinal", typeof(int));
            Columns.Add("IsIdentity", typeof(bool)).DefaultValue = false;
        }

        public DataColumn CatalogNameColumn() { return Columns["CatalogName"]; }
        public DataColumn SchemaNameColumn() { return Columns["SchemaName"]; }
        public DataColumn TableNameColumn() { return Columns["TableName"]; }
        public DataColumn ColumnNameColumn() { return Columns["ColumnName"]; }
        public DataColumn OrdinalColumn() { return Columns["Ordinal"]; }
        public DataColumn IsNullableColumn() { return Columns["IsNullable"]; }
        public DataColumn DataTypeColumn() { return Columns["DataType"]; }
        public DataColumn KeyOrdinalColumn() { return Columns["KeyOrdinal"]; }
    }

    /// <summary>
    /// The foreign-key rows a schema loader reads: one row a column of a relationship, from the
    /// referenced (primary) column to the referencing (foreign) column.
    /// </summary>
    internal class SsdlDocument : DataTable {
        public SsdlDocument() : base("RelationshipDetails") {
            Columns.Add("PkCatalog", typeof(string));
            Columns.Add("PkSchema", typeof(string));
            Columns.Add("PkTable", typeof(string));
            Columns.Add("PkColumn", typeof(string));
            Columns.Add("FkCatalog", typeof(string));
            Columns.Add("FkSchema", typeof(string));
            Columns.Add("FkTable", typeof(string));
            Columns.Add("FkColumn", typeof(string));
            Columns.Add("Ordinal", typeof(int));
            Columns.Add("RelationshipName", typeof(string));
            Columns.Add("IsCascadeDelete", typeof(bool)).DefaultValue = false;
        }

        public DataColumn PkCatalogColumn() { return Columns["PkCatalog"]; }
        public DataColumn PkSchemaColumn() { return Columns["PkSchema"]; }
        public DataColumn PkTableColumn() { return Columns["PkTable"]; }
        public DataColumn PkColumnColumn() { return Columns["PkColumn"]; }
        public DataColumn FkCatalogColumn() { return Columns["FkCatalog"]; }
        public DataColumn FkSchemaColumn() { return Columns["FkSchema"]; }
        public DataColumn FkTableColumn() { return Columns["FkTable"]; }
        public DataColumn FkColumnColumn() { return Columns["FkColumn"]; }
        public DataColumn OrdinalColumn() { return Columns["Ordinal"]; }
        public DataColumn RelationshipNameColumn() { return Columns["RelationshipName"]; }
        public DataColumn IsCascadeDeleteColumn() { return Columns["IsCascadeDelete"]; }
    }

    /// <summary>
    /// A store item a schema loader adds beside the tables and views (a store function, say).
    /// </summary>
    internal class StoreSchemaItem {
        public StoreSchemaItem(GlobalItem item) {
            Item = item;
        }

        public GlobalItem Item { get; private set; }
    }
}
