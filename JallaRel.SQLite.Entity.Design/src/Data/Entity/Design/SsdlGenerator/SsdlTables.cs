namespace JallaRel.Data.Entity.Design.SsdlGenerator {
    using System;
    using System.Data;
    using System.Data.Metadata.Edm;

    /// <summary>
    /// The column rows a schema loader reads: one row a table or view column. Each one-letter
    /// accessor names a column of the table.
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

        public DataColumn l() { return Columns["CatalogName"]; }
        public DataColumn m() { return Columns["SchemaName"]; }
        public DataColumn e() { return Columns["TableName"]; }
        public DataColumn d() { return Columns["ColumnName"]; }
        public DataColumn n() { return Columns["Ordinal"]; }
        public DataColumn g() { return Columns["IsNullable"]; }
        public DataColumn i() { return Columns["DataType"]; }
        public DataColumn k() { return Columns["KeyOrdinal"]; }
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

        public DataColumn n() { return Columns["PkCatalog"]; }
        public DataColumn l() { return Columns["PkSchema"]; }
        public DataColumn di() { return Columns["PkTable"]; }
        public DataColumn g() { return Columns["PkColumn"]; }
        public DataColumn e() { return Columns["FkCatalog"]; }
        public DataColumn m() { return Columns["FkSchema"]; }
        public DataColumn i() { return Columns["FkTable"]; }
        public DataColumn h() { return Columns["FkColumn"]; }
        public DataColumn c() { return Columns["Ordinal"]; }
        public DataColumn j() { return Columns["RelationshipName"]; }
        public DataColumn k() { return Columns["IsCascadeDelete"]; }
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
