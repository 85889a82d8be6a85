namespace JallaRel.SQLite
{
    using System;
    using System.Collections.Generic;
    using System.Text;

    using System.Data;
    using System.Data.Common;
    using System.Globalization;
    using System.Collections;
    using System.Reflection;
    using System.IO;

    using JallaRel.Common;

    using SchemaTableColumn = JallaRel.Common.SchemaTableColumn;
    using SchemaTableOptionalColumn = JallaRel.Common.SchemaTableOptionalColumn;

    /// <summary>
    /// Declares no fields, so every collection is rebuilt from the database on each request and the
    /// overrides keep nothing between calls. Builders that query the database cast the connection
    /// to SQLiteConnection, so another DbConnection type fails there with InvalidCastException.
    /// </summary>
    internal class SQLiteMetaDataFactory : Common.DbMetaDataFactory
    {
        /// <summary>
        /// Static because it runs inside the constructor's base(...) argument list, before any
        /// instance exists. The resource name must match the embedded file's manifest name exactly.
        /// </summary>
        private static Stream GetMetaDataStream()
        {
            // This returns null when the resource name does not match an embedded resource. The
            // base constructor receives that stream as is.
            return Assembly.GetExecutingAssembly().GetManifestResourceStream("JallaRel.SQLite.MetaData.xml");
        }

        /// <summary>
        /// Only forwards its arguments. None of the collection builders below read
        /// providerSchemaFile or providerManifestToken.
        /// </summary>
        public SQLiteMetaDataFactory(string providerSchemaFile, string providerManifestToken)
            : base(GetMetaDataStream(), providerSchemaFile, providerManifestToken)
        {
        }

        #region Override Methods

        /// <summary>
        /// No branch consults connectionInner. Restrictions reach each builder unchanged, so a
        /// caller's array must follow the RestrictionNumber order published by GetRestrictions.
        /// </summary>
        public override DataTable GetSchema(DbConnection connection, DbConnectionInternal connectionInner, string collectionName, string[] restrictions)
        {
            // A null or empty collection name returns the list of collections, the same as asking
            // for "MetaDataCollections".
            if (Utils.IsEmpty(collectionName))
            {
                // GetMetaDataCollections does not read restrictions, so any filter passed with an
                // empty name still yields the full list.
                return GetMetaDataCollections(connection, restrictions);
            }        

            // Collection names are matched case-insensitively. Unknown names throw
            // ArgumentException.
            switch (collectionName.ToLowerInvariant())
            {
                // Because of ToLowerInvariant above, every case label must be all lowercase. A new
                // collection needs a lowercase label here plus matching rows in
                // GetMetaDataCollections and GetRestrictions.
                case "metadatacollections":
                    return GetMetaDataCollections(connection, restrictions);

                case "reservedwords":
                    return GetReservedWords(connection, restrictions);

                case "datasourceinformation":
                    // Among the fixed collections, DataSourceInformation is the only one that
                    // touches the connection; it reads the server version strings.
                    return GetDataSourceInformation(connection);

                case "datatypes":
                    // DataTypes and Restrictions take neither the connection nor the restrictions,
                    // so they return the same content on every call.
                    return GetDataTypes();

                case "restrictions":
                    return GetRestrictions();

                case "catalogs":
                    return GetCatalogs(connection, restrictions);

                case "tables":
                    return GetTables(connection, restrictions);

                case "columns":
                    return GetColumns(connection, restrictions);

                case "foreignkeys":
                    return GetForeignKeys(connection, restrictions);

                case "foreignkeycolumns":
                    return GetForeignKeyColumns(connection, restrictions);

                case "views":
                    return GetViews(connection, restrictions);

                case "viewcolumns":
                    return GetViewColumns(connection, restrictions);

                case "indexes":
                    return GetIndexes(connection, restrictions);

                case "indexcolumns":
                    return GetIndexColumns(connection, restrictions);

                case "triggers":
                    return GetTriggers(connection, restrictions);

                case "primarykeys":
                    // PrimaryKeys and UniqueKeys run no query of their own and both reuse the
                    // Indexes result. Changing the columns or the PrimaryKey/Unique flags in
                    // GetIndexes therefore changes these two as well.
                    return GetPrimaryKeys(connection, restrictions);

                case "uniquekeys":
                    return GetUniqueKeys(connection, restrictions);

                default:
                    throw new ArgumentException(ResourceStrings.GetString("RequestedCollectionNotDefined", collectionName));
            }
        }

        /// <summary>
        /// RestrictionNumber is the index into the restrictions array that each Get* method reads.
        /// Changing the order here without changing the readers breaks how restrictions are
        /// applied.
        /// </summary>
        private DataTable GetRestrictions()
        {
            // No method in this class reads this table back. Each builder hard-codes its own
            // defaults, so editing RestrictionDefault here changes only what callers are told, not
            // how filtering behaves.
            DataTable table = new DataTable("Restrictions");
            table.Columns.Add("CollectionName", typeof(string));
            table.Columns.Add("RestrictionName", typeof(string));
            table.Columns.Add("RestrictionDefault", typeof(string));
            table.Columns.Add("RestrictionNumber", typeof(int));

            // Catalogs is the only collection whose restriction defaults to the quoted '%'.
            // GetCatalogs treats exactly that string, quotes included, as no filter.
            table.Rows.Add(new object[] { "Catalogs", "CatalogName", "'%'", 0 });
            table.Rows.Add(new object[] { "Tables", "CatalogName", "main", 0 });
            table.Rows.Add(new object[] { "Tables", "TableName", "%", 1 });
            table.Rows.Add(new object[] { "Tables", "TableType", "table", 2 });
            table.Rows.Add(new object[] { "Columns", "CatalogName", "main", 0 });
            table.Rows.Add(new object[] { "Columns", "TableName", string.Empty, 1 });
            table.Rows.Add(new object[] { "Columns", "ColumnName", string.Empty, 2 });
            table.Rows.Add(new object[] { "ForeignKeys", "CatalogName", "main", 0 });
            table.Rows.Add(new object[] { "ForeignKeys", "TableName", string.Empty, 1 });
            table.Rows.Add(new object[] { "ForeignKeys", "KeyName", string.Empty, 2 });
            table.Rows.Add(new object[] { "ForeignKeyColumns", "CatalogName", "main", 0 });
            table.Rows.Add(new object[] { "ForeignKeyColumns", "TableName", string.Empty, 1 });
            table.Rows.Add(new object[] { "ForeignKeyColumns", "KeyName", string.Empty, 2 });
            table.Rows.Add(new object[] { "Views", "CatalogName", "main", 0 });
            table.Rows.Add(new object[] { "Views", "ViewName", "'%'", 1 });
            table.Rows.Add(new object[] { "ViewColumns", "CatalogName", "main", 0 });
            table.Rows.Add(new object[] { "ViewColumns", "ViewName", string.Empty, 1 });
            table.Rows.Add(new object[] { "ViewColumns", "ColumnName", string.Empty, 2 });
            table.Rows.Add(new object[] { "Indexes", "CatalogName", "main", 0 });
            table.Rows.Add(new object[] { "Indexes", "TableName", string.Empty, 1 });
            table.Rows.Add(new object[] { "Indexes", "IndexName", string.Empty, 2 });
            table.Rows.Add(new object[] { "IndexColumns", "CatalogName", "main", 0 });
            table.Rows.Add(new object[] { "IndexColumns", "TableName", string.Empty, 1 });
            table.Rows.Add(new object[] { "IndexColumns", "IndexName", string.Empty, 2 });
            // IndexColumns is the only collection with a fourth restriction. GetIndexColumns reads
            // index 3 as the column name.
            table.Rows.Add(new object[] { "IndexColumns", "ColumnName", string.Empty, 3 });
            table.Rows.Add(new object[] { "Triggers", "CatalogName", "main", 0 });
            table.Rows.Add(new object[] { "Triggers", "TableName", "%", 1 });
            table.Rows.Add(new object[] { "Triggers", "TriggerName", "%", 2 });
            table.Rows.Add(new object[] { "PrimaryKeys", "CatalogName", "main", 0 });
            table.Rows.Add(new object[] { "PrimaryKeys", "TableName", string.Empty, 1 });
            table.Rows.Add(new object[] { "PrimaryKeys", "KeyName", string.Empty, 2 });
            table.Rows.Add(new object[] { "UniqueKeys", "CatalogName", "main", 0 });
            table.Rows.Add(new object[] { "UniqueKeys", "TableName", string.Empty, 1 });
            table.Rows.Add(new object[] { "UniqueKeys", "KeyName", string.Empty, 2 });
            
            return table;
        }

        /// <summary>
        /// The restriction counts listed here must match the number of restriction rows that
        /// GetRestrictions declares for each collection.
        /// </summary>
        private DataTable GetMetaDataCollections(DbConnection cnn, string[] restrictions)
        {
            // NumberOfIdentifierParts is 0 in every row. Catalogs declares 1 restriction, Views 2
            // and Indexcolumns 4, while the other filtered collections declare 3.
            DataTable table = new DataTable("MetaDataCollections");
            table.Columns.Add("CollectionName", typeof(string));
            table.Columns.Add("NumberOfRestrictions", typeof(int));
            table.Columns.Add("NumberOfIdentifierParts", typeof(int));

            table.Rows.Add(new object[] { "MetaDataCollections", 0, 0 });
            table.Rows.Add(new object[] { "ReservedWords", 0, 0 });
            table.Rows.Add(new object[] { "DataSourceInformation", 0, 0 });
            table.Rows.Add(new object[] { "DataTypes", 0, 0 });
            table.Rows.Add(new object[] { "Restrictions", 0, 0 });
            table.Rows.Add(new object[] { "Catalogs", 1, 0 });
            table.Rows.Add(new object[] { "Tables", 3, 0 });
            table.Rows.Add(new object[] { "Columns", 3, 0 });
            table.Rows.Add(new object[] { "ForeignKeys", 3, 0 });
            table.Rows.Add(new object[] { "ForeignKeyColumns", 3, 0 });
            table.Rows.Add(new object[] { "Views", 2, 0 });
            table.Rows.Add(new object[] { "ViewColumns", 3, 0 });
            table.Rows.Add(new object[] { "Indexes", 3, 0 });
            // The name is spelled Indexcolumns here. GetSchema lowercases the requested name, so
            // either spelling reaches GetIndexColumns.
            table.Rows.Add(new object[] { "Indexcolumns", 4, 0 });

            table.Rows.Add(new object[] { "Triggers", 3, 0 });
            table.Rows.Add(new object[] { "PrimaryKeys", 3, 0 });
            table.Rows.Add(new object[] { "UniqueKeys", 3, 0 });

            return table;
        }

        /// <summary>
        /// Runs one query over the chosen catalog's sqlite_master through GetDataTable. {0} becomes
        /// the bracketed catalog and {3} the catalog literal shown in the Catalog column. The
        /// script never references {2}, the type slot, so table type is applied only by the
        /// SYSTEM_TABLE branch. Example: restrictions {null, "Cust%"} give FROM
        /// [main].sqlite_master WHERE [type] LIKE 'table' AND tbl_name LIKE followed by the quoted
        /// pattern.
        /// </summary>
        private DataTable GetTables(DbConnection cnn, string[] restrictions)
        {
            // The Type column is computed in SQL from the name: names matching sqlite_% report
            // system_table and all others report table. The returned columns are named by these
            // aliases.
            string sql = @"SELECT {3} AS Catalog, 
          tbl_name AS Name,
          CASE WHEN tbl_name LIKE 'sqlite_%' THEN 'system_table' ELSE 'table' END AS Type,
          sql AS SQL,
          rootpage AS RootPage 
        FROM [{0}].sqlite_master 
        WHERE [type] LIKE 'table'";

            // Asking for type SYSTEM_TABLE narrows the result to sqlite_-prefixed tables. Any
            // other type value adds no filter.
            if (restrictions != null && restrictions.Length > 2 && restrictions[2] != null && restrictions[2].ToUpper() == "SYSTEM_TABLE")
            {
                sql += " AND tbl_name LIKE 'sqlite_%'";
            }

            // A null or missing table restriction adds no LIKE clause, so {1} never appears in the
            // script and its default is not used.
            if (restrictions != null && restrictions.Length > 1 && restrictions[1] != null)
            {
                sql += " AND tbl_name LIKE {1}";
            }

            // Three defaults mean four placeholder slots. Only slot 0 carries the default "main",
            // and GetDataTable uses that value to recognise the catalog position.
            return GetDataTable(cnn, "Tables", sql, restrictions, new string[] { "main", "%", "table" });
        }

        private DataTable GetTriggers(DbConnection cnn, string[] restrictions)
        {
            // Restriction 1 filters by the owning table and restriction 2 by the trigger name,
            // both as LIKE patterns, so % and _ in caller values act as wildcards.
            string sql = @"SELECT {3} AS Catalog, 
          name AS Name,
          tbl_name AS 'Table',
          sql AS SQL
        FROM [{0}].sqlite_master
        WHERE [type] LIKE 'trigger' AND [name] LIKE {2} AND tbl_name LIKE {1}";

            // The default table and trigger patterns are quoted literals because they go straight
            // into LIKE {1} and LIKE {2}.
            return GetDataTable(cnn, "Triggers", sql, restrictions, new string[] { "main", "'%'", "'%'" }); 
        }

        /// <summary>
        /// Builds one row per column of every table and view in the catalog. It opens each object
        /// with a schema-only reader and copies fields from that reader's schema table.
        /// Restrictions are catalog, then table name, then column name. The cost is one extra
        /// command per table or view scanned.
        /// </summary>
        private DataTable GetColumns(DbConnection cnn, string[] restrictions)
        {
            DataTable ret = new DataTable("Columns");

            string cat = null;
            if (restrictions != null && restrictions.Length > 0)
                cat = restrictions[0];

            string tbl = null;
            if (restrictions != null && restrictions.Length > 1)
                tbl = restrictions[1];

            string col = null;
            if (restrictions != null && restrictions.Length > 2)
                col = restrictions[2];

            // An empty or missing catalog defaults to "main", in line with the Restrictions
            // defaults.
            if (SQLiteConvert.IsEmpty(cat))
            {
                cat = "main";
            }

            // The invariant locale keeps string comparison and sorting inside the returned
            // DataTable independent of the current thread culture.
            ret.Locale = CultureInfo.InvariantCulture;
            ret.Columns.Add("Catalog", typeof(string));
            ret.Columns.Add("Schema", typeof(string));
            ret.Columns.Add("Table", typeof(string));
            ret.Columns.Add("Name", typeof(string));
            ret.Columns.Add("Position", typeof(int));
            ret.Columns.Add("HasDefaultValue", typeof(bool));
            ret.Columns.Add("DefaultValue", typeof(string));
            ret.Columns.Add("Nullable", typeof(bool));
            ret.Columns.Add("TypeName", typeof(string));
            ret.Columns.Add("CharacterMaximumLength", typeof(int));
            ret.Columns.Add("NumericPrecision", typeof(int));
            ret.Columns.Add("NumericScale", typeof(int));
            ret.Columns.Add("IsUnique", typeof(bool));
            ret.Columns.Add("PrimaryKey", typeof(bool));
            // BeginLoadData suspends notifications, index maintenance and constraints until
            // EndLoadData below, so the rows added in the loops are not checked one at a time.
            ret.BeginLoadData();

            // Both tables and views are scanned. Column 2 of sqlite_master is tbl_name. Each
            // object is opened with a schema-only SELECT to read its column metadata without
            // fetching rows.
            using (SQLiteCommand cmd = new SQLiteCommand(string.Format(CultureInfo.InvariantCulture, "SELECT * FROM [{0}].[sqlite_master] WHERE [type] LIKE 'table' OR [type] LIKE 'view'", new object[] { EscapeIdentifier(cat) }), (SQLiteConnection)cnn))
            {
                // The outer reader stays open while the inner commands run on the same connection.
                // Each inner command and reader is disposed before the next sqlite_master row is
                // read, so at most one nested reader exists at a time.
                using (SQLiteDataReader rdr = cmd.ExecuteReader())
                {
                    while (rdr.Read())
                    {
                        // The table restriction is an exact, case-insensitive name match, not a
                        // LIKE pattern.
                        if (SQLiteConvert.IsEmpty(tbl) || (string.Compare(tbl, rdr.GetString(2), true, CultureInfo.InvariantCulture) == 0))
                        {
                            // The table name from column 2 is escaped and bracketed, so a name
                            // containing spaces or ] still forms a single identifier.
                            using (SQLiteCommand toprows = new SQLiteCommand(string.Format(CultureInfo.InvariantCulture, "SELECT * FROM [{0}].[{1}]", new object[] { EscapeIdentifier(cat), EscapeIdentifier(rdr.GetString(2)) }), (SQLiteConnection)cnn))
                            using (SQLiteDataReader restrdr = toprows.ExecuteReader(CommandBehavior.SchemaOnly))
                            using (DataTable rs = restrdr.BuildSchemaTable(false))
                            {
                                foreach (DataRow schemaRow in rs.Rows)
                                {
                                    // An empty column restriction accepts every column.
                                    if (string.Compare(schemaRow[SchemaTableColumn.ColumnName].ToString(), col, true, CultureInfo.InvariantCulture) == 0 || SQLiteConvert.IsEmpty(col))
                                    {
                                        DataRow row = ret.NewRow();
                                        row["Catalog"] = cat;
                                        row["Schema"] = schemaRow[SchemaTableColumn.BaseSchemaName];
                                        row["Table"] = rdr.GetString(2);
                                        row["Name"] = schemaRow[SchemaTableColumn.ColumnName];
                                        row["Position"] = schemaRow[SchemaTableColumn.ColumnOrdinal];
                                        // HasDefaultValue is derived rather than read. It is true
                                        // exactly when the schema row's DefaultValue is not
                                        // DBNull, so a column with no reported default gets false
                                        // and DBNull in DefaultValue.
                                        row["HasDefaultValue"] = (schemaRow[SchemaTableOptionalColumn.DefaultValue] != DBNull.Value);
                                        row["DefaultValue"] = schemaRow[SchemaTableOptionalColumn.DefaultValue];
                                        row["Nullable"] = schemaRow[SchemaTableColumn.AllowDBNull];
                                        // DataTypeName is read by its literal name, not through
                                        // SchemaTableColumn. The schema table must therefore carry
                                        // a column of exactly that name, or the DataRow indexer
                                        // throws ArgumentException.
                                        row["TypeName"] = schemaRow["DataTypeName"];
                                        row["NumericPrecision"] = schemaRow[SchemaTableColumn.NumericPrecision];
                                        row["NumericScale"] = schemaRow[SchemaTableColumn.NumericScale];
                                        // ColumnSize and the numeric precision and scale are
                                        // copied as is, including DBNull, into
                                        // CharacterMaximumLength and the numeric columns.
                                        row["CharacterMaximumLength"] = schemaRow[SchemaTableColumn.ColumnSize];
                                        row["IsUnique"] = schemaRow[SchemaTableColumn.IsUnique];
                                        row["PrimaryKey"] = schemaRow[SchemaTableColumn.IsKey];
                                        ret.Rows.Add(row);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // AcceptChanges marks the loaded rows Unchanged, so the returned table reports no
            // pending changes.
            ret.AcceptChanges();
            ret.EndLoadData();

            return ret;
        }

        /// <summary>
        /// Adds one Name row per key of SQLiteKeywords.keywordNames, in that collection's
        /// enumeration order. The restrictions and the connection are not used.
        /// </summary>
        private DataTable GetReservedWords(DbConnection cnn, string[] restrictions)
        {
            DataTable dtRet = new DataTable("ReservedWords");
            dtRet.Columns.Add("Name", typeof(string));

            foreach (string str in SQLiteKeywords.keywordNames.Keys)
            {
                dtRet.Rows.Add(new object[] { str });
            }

            return dtRet;
        }

        /// <summary>
        /// Both the columns and the rows come from the resource, so changing the DataTypes
        /// collection means editing that XML, not this method.
        /// </summary>
        private DataTable GetDataTypes()
        {
            DataTable ret = new DataTable("DataTypes");
            // DataTypes are read entirely from an embedded XML resource. GetManifestResourceStream
            // returns null if that resource name is not found.
            ret.ReadXml(Assembly.GetExecutingAssembly().GetManifestResourceStream("JallaRel.SQLite.SQLiteDataTypes.xml"));
            return ret;
        }

        private DataTable GetDataSourceInformation(DbConnection cnn)
        {
            DataTable table = new DataTable("DataSourceInformation");

            // Declares seventeen columns, and the ItemArray below supplies seventeen values in the
            // same order.
            table.Locale = CultureInfo.InvariantCulture;
            table.Columns.Add("CompositeIdentifierSeparatorPattern", typeof(string));
            table.Columns.Add("DataSourceProductName", typeof(string));
            table.Columns.Add("DataSourceProductVersion", typeof(string));
            table.Columns.Add("DataSourceProductVersionNormalized", typeof(string));
            table.Columns.Add("GroupByBehavior", typeof(int));
            table.Columns.Add("IdentifierPattern", typeof(string));
            table.Columns.Add("IdentifierCase", typeof(int));
            table.Columns.Add("OrderByColumnsInSelect", typeof(bool));
            table.Columns.Add("ParameterMarkerFormat", typeof(string));
            table.Columns.Add("ParameterMarkerPattern", typeof(string));
            table.Columns.Add("ParameterNameMaxLength", typeof(int));
            table.Columns.Add("ParameterNamePattern", typeof(string));
            table.Columns.Add("QuotedIdentifierPattern", typeof(string));
            table.Columns.Add("QuotedIdentifierCase", typeof(int));
            table.Columns.Add("StatementSeparatorPattern", typeof(string));
            table.Columns.Add("StringLiteralPattern", typeof(string));
            table.Columns.Add("SupportedJoinOperators", typeof(int));
            table.BeginLoadData();

            // The row stays detached until Rows.Add below. Among its values, the separator pattern
            // is a regex for a literal dot, and ParameterMarkerFormat ":{0}" turns a parameter
            // name such as id into :id.
            DataRow row = table.NewRow();

            // The values must appear in the same order as the columns declared above, because
            // ItemArray assigns them by position.
            row.ItemArray = new object[]
                  {
                        @"\.",
                        "SQLite Server",
                        cnn.ServerVersion,
                        ((SQLiteConnection)(cnn)).GetInnerConnection().ServerVersionNormalized,
                        (int)GroupByBehavior.MustContainAll,
                        @"(^[\p{Lo}\p{Lu}\p{Ll}_@#][\p{Lo}\p{Lu}\p{Ll}\p{Nd}@$#_]*$)|(^\`[^\`\0]|\`\`+\`$)|(^\""[^\""\0]|\""\""+\""$)",
                        (int)IdentifierCase.Insensitive,
                        false,
                        ":{0}",
                        @"[:@$][\p{Lo}\p{Lu}\p{Ll}\p{Lm}_@#][\p{Lo}\p{Lu}\p{Ll}\p{Lm}\p{Nd}\uff3f_@#\$]*(?=\s+|$)",
                        255,
                        @"^[\p{Lo}\p{Lu}\p{Ll}\p{Lm}_@#][\p{Lo}\p{Lu}\p{Ll}\p{Lm}\p{Nd}\uff3f_@#\$]*(?=\s+|$)",
                        "(([^\"]|\"\")*)",
                        (int)IdentifierCase.Insensitive,
                        ";",
                        "'(([^']|'')*)'",
                        (int)(SupportedJoinOperators.Inner | SupportedJoinOperators.LeftOuter | SupportedJoinOperators.RightOuter | SupportedJoinOperators.FullOuter)
                  };

            // ServerVersion and ServerVersionNormalized come from the live connection, so this
            // single row can differ between connections. Every other value is fixed text, a fixed
            // number or an enum cast to int.
            table.Rows.Add(row);

            table.AcceptChanges();

            table.EndLoadData();

            return table;
        }

        private DataTable GetCatalogs(DbConnection cnn, string[] restrictions)
        {
            string cat = null;
            // The literal '%' (quotes included) is treated as "no filter", matching the default
            // for Catalogs in GetRestrictions.
            if (restrictions != null && restrictions.Length > 0 && restrictions[0] != "'%'")
                cat = restrictions[0];

            DataTable ret = new DataTable("Catalogs");

            ret.Locale = CultureInfo.InvariantCulture;
            ret.Columns.Add("Name", typeof(string));
            ret.Columns.Add("Description", typeof(string));
            ret.Columns.Add("ID", typeof(Int64));
            ret.BeginLoadData();

            using (SQLiteCommand cmd = new SQLiteCommand("PRAGMA database_list", (SQLiteConnection)cnn))
            using (SQLiteDataReader rdr = cmd.ExecuteReader())
            {
                while (rdr.Read())
                {
                    // The catalog restriction is an exact name match that ignores case. For
                    // example, restrictions {"MAIN"} keep only the database named main, while the
                    // default '%' leaves cat null and lets every row through.
                    if (string.Compare(rdr.GetString(1), cat, true, CultureInfo.InvariantCulture) == 0 || SQLiteConvert.IsEmpty(cat))
                    {
                        DataRow row = ret.NewRow();
                        row["Name"] = rdr.GetString(1);
                        row["Description"] = rdr.GetString(2);
                        row["ID"] = rdr.GetInt64(0);
                        ret.Rows.Add(row);
                    }
                }
            }

            ret.AcceptChanges();
            ret.EndLoadData();
            return ret;
        }

        /// <summary>
        /// Produces one row per index of each table, plus a synthetic
        /// sqlite_master_PK_&lt;table&gt; row for a single-column INTEGER primary key. For each
        /// table it first gathers the primary-key column ids from table_info. It then lists the
        /// indexes with index_list and, for sqlite_autoindex_ indexes, checks index_info to decide
        /// whether that index is the primary key. Restrictions are catalog, table name and index
        /// name, each an exact match that ignores case.
        /// </summary>
        private DataTable GetIndexes(DbConnection cnn, string[] restrictions)
        {
            string cat = null;
            if (restrictions != null && restrictions.Length > 0)
                cat = restrictions[0];

            string tbl = null;
            if (restrictions != null && restrictions.Length > 1)
                tbl = restrictions[1];

            string idx = null;
            if (restrictions != null && restrictions.Length > 2)
                idx = restrictions[2];

            DataTable ret = new DataTable("Indexes");
            // Holds the table_info cid of each primary-key column of the current table. It also
            // acts as a marker: clearing it stops any later index on this table from being flagged
            // as the key.
            ArrayList columns = new ArrayList();

            ret.Locale = CultureInfo.InvariantCulture;
            ret.Columns.Add("Catalog", typeof(string));
            ret.Columns.Add("Name", typeof(string));
            ret.Columns.Add("TableCatalog", typeof(string));
            ret.Columns.Add("TableName", typeof(string));
            ret.Columns.Add("PrimaryKey", typeof(bool));
            ret.Columns.Add("Unique", typeof(bool));
            ret.BeginLoadData();

            if (SQLiteConvert.IsEmpty(cat))
            {
                cat = "main";
            }

            // Only objects of type table are scanned, so views contribute no index rows.
            using (SQLiteCommand cmd = new SQLiteCommand(string.Format(CultureInfo.InvariantCulture, "SELECT * FROM [{0}].[sqlite_master] WHERE [type] LIKE 'table'", new object[] { EscapeIdentifier(cat) }), (SQLiteConnection)cnn))
            using (SQLiteDataReader rdr = cmd.ExecuteReader())
            {
                bool hasIllegalPrimaryKey;
                while (rdr.Read())
                {
                    hasIllegalPrimaryKey = false;
                    // The pk column list is per table and must be reset before each table.
                    // Otherwise keys from the previous table would leak into this one.
                    columns.Clear();

                    if (SQLiteConvert.IsEmpty(tbl) || (string.Compare(rdr.GetString(2), tbl, true, CultureInfo.InvariantCulture) == 0))
                    {
                        using (SQLiteCommand col = new SQLiteCommand(string.Format(CultureInfo.InvariantCulture, "PRAGMA [{0}].table_info([{1}])", new object[] { EscapeIdentifier(cat), EscapeIdentifier(rdr.GetString(2)) }), (SQLiteConnection)cnn))
                        using (SQLiteDataReader colrdr = col.ExecuteReader())
                        {
                            while (colrdr.Read())
                            {
                                if (colrdr.GetInt32(5) > 0)
                                {
                                    columns.Add(colrdr.GetInt32(0));

                                    // The declared type must equal INTEGER, ignoring case. A key
                                    // column declared INT or BIGINT does not set the flag and gets
                                    // no synthetic row.
                                    if (string.Compare(colrdr.GetString(2), "INTEGER", true, CultureInfo.InvariantCulture) == 0)
                                        hasIllegalPrimaryKey = true;
                                }
                            }
                        }

                        // Only a single-column primary key declared as INTEGER gets a synthetic
                        // row. Multi-column keys are left for the sqlite_autoindex check below.
                        // Table_info column 5 is the column's position in the key, 0 outside it.
                        if (columns.Count == 1) // if columns greater than 1, skip because sqlite-automatic-index inspection will find it and notice it's a primary key and add it.
                        {
                            // Example: CREATE TABLE t(id INTEGER PRIMARY KEY, x) leaves columns =
                            // [0] with the flag set, so a row named sqlite_master_PK_t with
                            // PrimaryKey and Unique both true is emitted. A single-column TEXT key
                            // keeps its list entry and is left to the autoindex check.
                            if (hasIllegalPrimaryKey)
                            {
                                DataRow row2 = ret.NewRow();
                                row2["TableCatalog"] = cat;
                                row2["TableName"] = rdr.GetString(2);
                                row2["Catalog"] = cat;
                                // The name is built from the table name alone, so GetIndexColumns
                                // can produce the same "sqlite_master_PK_<table>" value and the
                                // two collections can be matched.
                                row2["Name"] = string.Format(CultureInfo.InvariantCulture, "sqlite_master_PK_{0}", new object[] { rdr.GetString(2) }); // idx must be the same for participants in the primary key
                                row2["PrimaryKey"] = true;
                                row2["Unique"] = true;

                                if (string.Compare((string)row2["Name"], idx, true, CultureInfo.InvariantCulture) == 0 || SQLiteConvert.IsEmpty(idx))
                                {
                                    ret.Rows.Add(row2);
                                }
                                // Clearing the list means the autoindex check below cannot mark a
                                // second row as the primary key for this table.
                                columns.Clear();
                            }
                        }

                        using (SQLiteCommand ind = new SQLiteCommand(string.Format(CultureInfo.InvariantCulture, "PRAGMA [{0}].index_list([{1}])", new object[] { EscapeIdentifier(cat), EscapeIdentifier(rdr.GetString(2)) }), (SQLiteConnection)cnn))
                        using (SQLiteDataReader indrdr = ind.ExecuteReader())
                        {
                            while (indrdr.Read())
                            {
                                // index_list column 1 is the index name and column 2 its unique
                                // flag. The idx filter treats real indexes the same way it treats
                                // the synthetic row.
                                if (string.Compare(indrdr.GetString(1), idx, true, CultureInfo.InvariantCulture) == 0 || SQLiteConvert.IsEmpty(idx))
                                {
                                    DataRow row = ret.NewRow();
                                    row["TableCatalog"] = cat;
                                    row["TableName"] = rdr.GetString(2);
                                    row["Catalog"] = cat;
                                    row["Name"] = indrdr.GetString(1);
                                    row["Unique"] = indrdr.GetBoolean(2);
                                    row["PrimaryKey"] = false;

                                    // An index counts as the primary key only when its name starts
                                    // with "sqlite_autoindex_<table>" (compared
                                    // case-insensitively) and every column it covers is in the pk
                                    // column list gathered above.
                                    if (columns.Count > 0 && indrdr.GetString(1).ToLower().StartsWith("sqlite_autoindex_" + rdr.GetString(2).ToLower())) // if autoindex and in pragma column list means primary key
                                    {
                                        using (SQLiteCommand indexInfo = new SQLiteCommand(string.Format(CultureInfo.InvariantCulture, "PRAGMA [{0}].index_info([{1}])", new object[] { EscapeIdentifier(cat), EscapeIdentifier(indrdr.GetString(1)) }), (SQLiteConnection)cnn))
                                        using (SQLiteDataReader indexInfoRdr = indexInfo.ExecuteReader())
                                        {
                                            // Example: t(a, b, PRIMARY KEY(a, b)) gives columns =
                                            // [0, 1]. An index sqlite_autoindex_t_1 whose
                                            // index_info lists cids 0 and 1 counts 2, which equals
                                            // the list size, so that row is flagged.
                                            int matchCountInTableColumns = 0;
                                            while (indexInfoRdr.Read())
                                            {
                                                // The rowid values read from table_info column 0 are
                                                // compared with index_info column 1. A single column
                                                // outside the list resets the count, so the row is
                                                // not flagged as the primary key.
                                                if (!columns.Contains(indexInfoRdr.GetInt32(1)))
                                                {
                                                    matchCountInTableColumns = 0;
                                                    break;
                                                }
                                                else
                                                {
                                                    matchCountInTableColumns++;
                                                }
                                            }

                                            // If the index covers fewer columns than the key, the
                                            // counts differ, so partial coverage is not treated as
                                            // the primary key.
                                            if (matchCountInTableColumns == columns.Count)
                                            {
                                                row["PrimaryKey"] = true;
                                                // Clearing the list stops a later autoindex on the
                                                // same table from also being flagged as the primary
                                                // key.
                                                columns.Clear();
                                            }
                                        }
                                    }

                                    // Every index that passes the name filter is added, whether or
                                    // not it was flagged. PrimaryKeys later keeps only the flagged
                                    // ones.
                                    ret.Rows.Add(row);
                                }
                            }
                        }
                    }
                }
            }

            ret.AcceptChanges();
            ret.EndLoadData();

            return ret;
        }

        private DataTable GetPrimaryKeys(DbConnection cnn, string[] restrictions)
        {
            // The result has the Indexes columns and rows under a new table name. Restrictions are
            // read in the Indexes order: catalog, table, then index name, which this collection
            // calls KeyName.
            DataTable ret = cnn.GetSchema("indexes", restrictions);
            ret.TableName = "PrimaryKeys";

            // This re-enters the public GetSchema with the same restrictions, so Indexes and
            // PrimaryKeys accept the same restriction layout. Rows are collected first and removed
            // afterwards, because removing rows while enumerating would invalidate the
            // enumeration.
            DataRow[] notPrimaryKeys = ret.Select("PrimaryKey <> true");
            foreach (DataRow notIndex in notPrimaryKeys)
            {
                ret.Rows.Remove(notIndex);
            }

            return ret;
        }

        private DataTable GetUniqueKeys(DbConnection cnn, string[] restrictions)
        {
            // This follows the same path as GetPrimaryKeys but filters on Unique, so an index is
            // listed here by its unique flag alone. A synthetic sqlite_master_PK_ row has Unique
            // set to true and therefore appears in both collections.
            DataTable ret = cnn.GetSchema("indexes", restrictions);
            ret.TableName = "UniqueKeys";

            DataRow[] notUniqueKeys = ret.Select("Unique <> true");
            foreach (DataRow notIndex in notUniqueKeys)
            {
                ret.Rows.Remove(notIndex);
            }

            return ret;
        }

        private DataTable GetForeignKeys(DbConnection cnn, string[] restrictions)
        {
            string cat = null;
            if (restrictions != null && restrictions.Length > 0)
                cat = restrictions[0];

            string tbl = null;
            if (restrictions != null && restrictions.Length > 1)
                tbl = restrictions[1];

            string constr = null;
            if (restrictions != null && restrictions.Length > 2)
                constr = restrictions[2];

            DataTable ret = new DataTable("ForeignKeys");
            ret.Locale = CultureInfo.InvariantCulture;
            ret.Columns.Add("Name", typeof(string));
            ret.Columns.Add("Catalog", typeof(string));
            ret.Columns.Add("Table", typeof(string));
            ret.Columns.Add("ReferencedCatalog", typeof(string));
            ret.Columns.Add("ReferencedTable", typeof(string));
            ret.Columns.Add("ReferencedKey", typeof(string));
            
            if (SQLiteConvert.IsEmpty(cat))
            {
                cat = "main";
            }

            ret.BeginLoadData();
            
            using (SQLiteCommand cmd = new SQLiteCommand(string.Format(CultureInfo.InvariantCulture, "SELECT * FROM [{0}].[sqlite_master] WHERE [type] LIKE 'table'", new object[] { EscapeIdentifier(cat) }), (SQLiteConnection)cnn))
            using (SQLiteDataReader rdr = cmd.ExecuteReader())
            {
                while (rdr.Read())
                {
                    // The table restriction is compared with the raw sqlite_master tbl_name, while
                    // the row stores the unquoted form.
                    if (SQLiteConvert.IsEmpty(tbl) || (string.Compare(tbl, rdr.GetString(2), true, CultureInfo.InvariantCulture) == 0))
                    {
                        using (SQLiteCommand toprows = new SQLiteCommand(string.Format(CultureInfo.InvariantCulture, "SELECT * FROM [{0}].[{1}]", new object[] { EscapeIdentifier(cat), EscapeIdentifier(rdr.GetString(2)) }), (SQLiteConnection)cnn))
                        using (SQLiteDataReader restrdr = toprows.ExecuteReader(CommandBehavior.SchemaOnly))
                        using (SQLiteCommand fk = new SQLiteCommand(string.Format(CultureInfo.InvariantCulture, "PRAGMA [{0}].foreign_key_list([{1}])", new object[] { EscapeIdentifier(cat), EscapeIdentifier(rdr.GetString(2)) }), (SQLiteConnection)cnn))
                        using (SQLiteDataReader rdrdr = fk.ExecuteReader())
                        {
                            while (rdrdr.Read())
                            {
                                DataRow row = ret.NewRow();
                                string tableName = SQLiteConvert.Unquote(rdr.GetString(2));
                                string refTbl = SQLiteConvert.Unquote(rdrdr.GetString(2));
                                // Every column row of a multi-column key carries the same id, so
                                // all of them build the same name, and the duplicate check below
                                // relies on that.
                                row["Name"] = string.Format(CultureInfo.InvariantCulture, "FK_{0}_{1}_{2}", new object[] { tableName, refTbl, rdrdr.GetString(0) }); ;
                                row["Catalog"] = cat;
                                row["Table"] = tableName;
                                row["ReferencedCatalog"] = cat;
                                row["ReferencedTable"] = refTbl;

                                try
                                {
                                    // The primary key of the referenced table is looked up through
                                    // the public collection. Any failure is swallowed, and
                                    // ReferencedKey then stays DBNull.
                                    DataTable priKeys = cnn.GetSchema("PrimaryKeys", new string[] { cat, refTbl });
                                    if (priKeys.Rows.Count > 0)
                                        row["ReferencedKey"] = priKeys.Rows[0]["Name"];
                                }
                                catch
                                {
                                }
                                
                                // The constraint filter runs before the duplicate check, and it
                                // matches against the synthesized FK_ name rather than any
                                // constraint name written in the CREATE TABLE text.
                                if (SQLiteConvert.IsEmpty(constr) || (string.Compare(constr, row["Name"].ToString(), true, CultureInfo.InvariantCulture) == 0))
                                {
                                    bool duplicate = false;
                                    // This ordinal, case-sensitive name check collapses the
                                    // per-column rows of a multi-column key into one ForeignKeys
                                    // row. The scan is linear, so the cost grows with the square
                                    // of the number of keys.
                                    foreach (DataRow existing in ret.Rows)
                                    {
                                        if (string.Compare(existing["Name"] as string, row["Name"] as string) == 0)
                                        {
                                            duplicate = true;
                                            break;
                                        }
                                    }

                                    if (!duplicate)
                                        ret.Rows.Add(row);
                                }
                            }
                        }
                    }
                }
            }

            // EndLoadData restores the constraints and index maintenance that BeginLoadData
            // suspended above.
            ret.EndLoadData();
            ret.AcceptChanges();

            return ret;
        }

        /// <summary>
        /// Emits one row per column of each foreign key. Name is the local column (foreign_key_list
        /// column 3), ReferencedColumn is the target column (column 4), and Position is the
        /// column's sequence within the key. Restrictions are catalog, table and the synthesized
        /// key name, so a key found in ForeignKeys can be expanded here by passing its Name.
        /// </summary>
        private DataTable GetForeignKeyColumns(DbConnection cnn, string[] restrictions)
        {
            string cat = null;
            if (restrictions != null && restrictions.Length > 0)
                cat = restrictions[0];

            string tbl = null;
            if (restrictions != null && restrictions.Length > 1)
                tbl = restrictions[1];

            string constr = null;
            if (restrictions != null && restrictions.Length > 2)
                constr = restrictions[2];

            DataTable ret = new DataTable("ForeignKeysColumns");
            ret.Locale = CultureInfo.InvariantCulture;
            ret.Columns.Add("ForeignKey", typeof(string));
            ret.Columns.Add("Catalog", typeof(string));
            ret.Columns.Add("Table", typeof(string));
            ret.Columns.Add("Name", typeof(string));
            ret.Columns.Add("Position", typeof(int));
            ret.Columns.Add("ReferencedCatalog", typeof(string));
            ret.Columns.Add("ReferencedTable", typeof(string));
            ret.Columns.Add("ReferencedColumn", typeof(string));

            if (SQLiteConvert.IsEmpty(cat))
            {
                cat = "main";
            }

            ret.BeginLoadData();


            using (SQLiteCommand cmd = new SQLiteCommand(string.Format(CultureInfo.InvariantCulture, "SELECT * FROM [{0}].[sqlite_master] WHERE [type] LIKE 'table'", new object[] { EscapeIdentifier(cat) }), (SQLiteConnection)cnn))
            using (SQLiteDataReader rdr = cmd.ExecuteReader())
            {
                while (rdr.Read())
                {
                    // The table name is unquoted once, and that form is used for the filter, the
                    // row, both bracketed queries and the key name.
                    string tableName = SQLiteConvert.Unquote(rdr.GetString(2));

                    if (SQLiteConvert.IsEmpty(tbl) || (string.Compare(tbl, tableName, true, CultureInfo.InvariantCulture) == 0))
                    {
                        using (SQLiteCommand toprows = new SQLiteCommand(string.Format(CultureInfo.InvariantCulture, "SELECT * FROM [{0}].[{1}]", new object[] { EscapeIdentifier(cat), EscapeIdentifier(tableName) }), (SQLiteConnection)cnn))
                        using (SQLiteDataReader restrdr = toprows.ExecuteReader(CommandBehavior.SchemaOnly))
                        using (SQLiteCommand fk = new SQLiteCommand(string.Format(CultureInfo.InvariantCulture, "PRAGMA [{0}].foreign_key_list([{1}])", new object[] { EscapeIdentifier(cat), EscapeIdentifier(tableName) }), (SQLiteConnection)cnn))
                        using (SQLiteDataReader fkrdr = fk.ExecuteReader())
                        {
                            while (fkrdr.Read())
                            {
                                string refTbl = SQLiteConvert.Unquote(fkrdr.GetString(2));

                                DataRow row = ret.NewRow();
                                row["Catalog"] = cat;
                                row["Table"] = tableName;
                                // Example: on table orders, FOREIGN KEY(cust_id, region)
                                // REFERENCES customers(id, region) with key id 0 gives two rows
                                // with ForeignKey FK_orders_customers_0, Positions 0 and 1, and
                                // Names cust_id and region.
                                row["Name"] = SQLiteConvert.Unquote(fkrdr.GetString(3));
                                // Column 1 of foreign_key_list is the column's sequence within the
                                // key, so every column of one key shares the same ForeignKey name.
                                row["Position"] = fkrdr.GetInt32(1);
                                // This must build the same FK_<table>_<refTable>_<id> format as
                                // GetForeignKeys, so that a KeyName restriction matches across
                                // both collections.
                                row["ForeignKey"] = string.Format(CultureInfo.InvariantCulture, "FK_{0}_{1}_{2}", new object[] { tableName, refTbl, fkrdr.GetString(0) });
                                row["ReferencedCatalog"] = cat;
                                row["ReferencedTable"] = refTbl;
                                row["ReferencedColumn"] = SQLiteConvert.Unquote(fkrdr.GetString(4));

                                // There is no duplicate check here, because each row is a distinct
                                // column of its key.
                                if (SQLiteConvert.IsEmpty(constr) || (string.Compare(constr, row["ForeignKey"].ToString(), true, CultureInfo.InvariantCulture) == 0))
                                {
                                        ret.Rows.Add(row);
                                }
                            }
                        }
                    }
                }
            }

            ret.EndLoadData();
            ret.AcceptChanges();

            return ret;
        }

        /// <summary>
        /// Lists the views in the catalog, with each body cut from the CREATE VIEW text stored in
        /// sqlite_master column 4. Restrictions are catalog and view name. The name test compares
        /// against column 1, the name column, as an exact match that ignores case.
        /// </summary>
        private DataTable GetViews(DbConnection cnn, string[] restrictions)
        {
            string cat = null;
            if (restrictions != null && restrictions.Length > 0)
                cat = restrictions[0];

            string tbl = null;
            if (restrictions != null && restrictions.Length > 1)
                tbl = restrictions[1];

            DataTable ret = new DataTable("Views");

            ret.Locale = CultureInfo.InvariantCulture;
            ret.Columns.Add("Catalog", typeof(string));
            ret.Columns.Add("Name", typeof(string));
            ret.Columns.Add("Defenition", typeof(string));
            ret.Columns.Add("IsUpdatable", typeof(bool));
            ret.BeginLoadData();

            if (SQLiteConvert.IsEmpty(cat))
            {
                cat = "main";
            }

            using (SQLiteCommand cmd = new SQLiteCommand(string.Format(CultureInfo.InvariantCulture, "SELECT * FROM [{0}].[sqlite_master] WHERE [type] LIKE 'view'", new object[] { EscapeIdentifier(cat) }), (SQLiteConnection)cnn))
            using (SQLiteDataReader rdr = cmd.ExecuteReader())
            {
                while (rdr.Read())
                {
                    if (string.Compare(rdr.GetString(1), tbl, true, CultureInfo.InvariantCulture) == 0 || SQLiteConvert.IsEmpty(tbl))
                    {
                        // Line breaks and tabs become spaces so that the " AS " search also finds
                        // an AS that sits at the end of a line.
                        string sqlStatement = rdr.GetString(4).Replace('\r', ' ').Replace('\n', ' ').Replace('\t', ' ');

                        // The view body is taken as the text after the first " AS ", ignoring
                        // case. A view whose text has no space-surrounded AS produces no row.
                        int i = CultureInfo.InvariantCulture.CompareInfo.IndexOf(sqlStatement, " AS ", CompareOptions.IgnoreCase);
                        if (i > -1)
                        {
                            // Adding 4 to i skips the four characters of " AS ". For example,
                            // CREATE VIEW v AS SELECT a FROM t yields the Defenition SELECT a FROM
                            // t after Trim.
                            sqlStatement = sqlStatement.Substring(i + 4).Trim();

                            DataRow row = ret.NewRow();
                            row["Catalog"] = cat;
                            // Name is taken from column 2, tbl_name, while the filter above reads
                            // column 1.
                            row["Name"] = rdr.GetString(2);
                            // IsUpdatable is false for every view listed.
                            row["IsUpdatable"] = false; // no support
                            row["Defenition"] = sqlStatement;
                            ret.Rows.Add(row);
                        }
                    }
                }
            }

            ret.AcceptChanges();
            ret.EndLoadData();
            return ret;
        }

        /// <summary>
        /// Maps each output column of a view to the base table and column it comes from. It opens
        /// the view itself schema-only to get the view's column names. Separately, it runs the body
        /// text after the first " AS " schema-only to get BaseTableName and BaseColumnName.
        /// Restrictions are catalog, view name and column name, each an exact match that ignores
        /// case.
        /// </summary>
        private DataTable GetViewColumns(DbConnection cnn, string[] restrictions)
        {
            string cat = null;
            if (restrictions != null && restrictions.Length > 0)
                cat = restrictions[0];

            string tbl = null;
            if (restrictions != null && restrictions.Length > 1)
                tbl = restrictions[1];

            string col = null;
            if (restrictions != null && restrictions.Length > 2)
                col = restrictions[2];

            DataTable ret = new DataTable("ViewColumns");

            ret.Locale = CultureInfo.InvariantCulture;
            ret.Columns.Add("Catalog", typeof(string));
            ret.Columns.Add("View", typeof(string));
            ret.Columns.Add("Name", typeof(string));
            ret.Columns.Add("TableCatalog", typeof(string));
            ret.Columns.Add("TableName", typeof(string));
            ret.Columns.Add("TableColumn", typeof(string));

            if (SQLiteConvert.IsEmpty(cat))
            {
                cat = "main";
            }

            ret.BeginLoadData();

            using (SQLiteCommand cmd = new SQLiteCommand(string.Format(CultureInfo.InvariantCulture, "SELECT * FROM [{0}].[sqlite_master] WHERE [type] LIKE 'view'", new object[] { EscapeIdentifier(cat) }), (SQLiteConnection)cnn))
            using (SQLiteDataReader rdr = cmd.ExecuteReader())
            {
                while (rdr.Read())
                {
                    if (SQLiteConvert.IsEmpty(tbl) || (string.Compare(tbl, rdr.GetString(2), true, CultureInfo.InvariantCulture) == 0))
                    {
                        using (SQLiteCommand tlrdr = new SQLiteCommand(string.Format(CultureInfo.InvariantCulture, "SELECT * FROM [{0}].[{1}]", new object[] { EscapeIdentifier(cat), EscapeIdentifier(rdr.GetString(2)) }), (SQLiteConnection)cnn))
                        {
                            string sqlStatement = rdr.GetString(4).Replace('\r', ' ').Replace('\n', ' ').Replace('\t', ' ');
                            int i = CultureInfo.InvariantCulture.CompareInfo.IndexOf(sqlStatement, " AS ", CompareOptions.IgnoreCase);
                            // A view with no " AS " is skipped entirely, which matches GetViews
                            // leaving it out.
                            if (i < 0)
                            {
                                // continue leaves the using block, so tlrdr is disposed before the
                                // next view is read.
                                continue;
                            }

                            // The body is not trimmed here and runs as its own command on the same
                            // connection. A body that fails to prepare on its own throws out of
                            // ExecuteReader and ends the whole collection.
                            sqlStatement = sqlStatement.Substring(i + 4);
                            using (SQLiteCommand tblcmd = new SQLiteCommand(sqlStatement, (SQLiteConnection)cnn))
                            using (SQLiteDataReader trdr = tlrdr.ExecuteReader(CommandBehavior.SchemaOnly))
                            using (SQLiteDataReader viewrdr = tblcmd.ExecuteReader(CommandBehavior.SchemaOnly))
                            using (DataTable trs = trdr.BuildSchemaTable(false))
                            using (DataTable vrs = viewrdr.BuildSchemaTable(false))
                            {
                                // View output columns and body columns are paired by ordinal. trs
                                // is indexed using the count from vrs, so the two schemas are
                                // assumed to have the same number of columns.
                                for (i = 0; i < vrs.Rows.Count; i++)
                                {
                                    // Example: CREATE VIEW v AS SELECT a AS x FROM t gives Name x
                                    // from the view's own schema, and TableName t with TableColumn
                                    // a as reported by the body's schema table.
                                    DataRow schemaRow = trs.Rows[i];
                                    DataRow viewSchemaRow = vrs.Rows[i];
                                    // The column filter compares against the view's own column
                                    // name, not the name in the base table.
                                    if (string.Compare(schemaRow[SchemaTableColumn.ColumnName].ToString(), col, true, CultureInfo.InvariantCulture) == 0 || SQLiteConvert.IsEmpty(col))
                                    {
                                        DataRow row = ret.NewRow();
                                        row["Catalog"] = cat;
                                        row["View"] = rdr.GetString(2); ;
                                        row["TableCatalog"] = cat;
                                        row["TableName"] = viewSchemaRow[SchemaTableColumn.BaseTableName];
                                        row["TableColumn"] = viewSchemaRow[SchemaTableColumn.BaseColumnName];
                                        row["Name"] = schemaRow[SchemaTableColumn.ColumnName];
                                        ret.Rows.Add(row);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            ret.EndLoadData();
            ret.AcceptChanges();

            return ret;
        }

        private DataTable GetIndexColumns(DbConnection cnn, string[] restrictions)
        {
            string cat = null;
            if (restrictions != null && restrictions.Length > 0)
                cat = restrictions[0];

            string tbl = null;
            if (restrictions != null && restrictions.Length > 1)
                tbl = restrictions[1];

            string idx = null;
            if (restrictions != null && restrictions.Length > 2)
                idx = restrictions[2];

            string col = null;
            if (restrictions != null && restrictions.Length > 3)
                col = restrictions[3];

            DataTable ret = new DataTable("IndexColumns");
            DataRow row;
            // Maps each table_info cid to the column name for the current table's primary-key
            // columns. The name is kept, not just the cid, because the synthetic row needs it.
            Hashtable columns = new Hashtable();

            ret.Locale = CultureInfo.InvariantCulture;
            ret.Columns.Add("IndexCatalog", typeof(string));
            ret.Columns.Add("Index", typeof(string));
            ret.Columns.Add("TableCatalog", typeof(string));
            ret.Columns.Add("TableName", typeof(string));
            ret.Columns.Add("Name", typeof(string));
            ret.Columns.Add("Position", typeof(int));

            if (SQLiteConvert.IsEmpty(cat))
            {
                cat = "main";
            }

            ret.BeginLoadData();

            using (SQLiteCommand cmd = new SQLiteCommand(string.Format(CultureInfo.InvariantCulture, "SELECT * FROM [{0}].[sqlite_master] WHERE [type] LIKE 'table'", new object[] { EscapeIdentifier(cat) }), (SQLiteConnection)cnn))
            using (SQLiteDataReader rdr = cmd.ExecuteReader())
            {
                bool hasIllegalPrimaryKey;
                while (rdr.Read())
                {
                    hasIllegalPrimaryKey = false;
                    // The hashtable is keyed by the cid from table_info column 0. It is cleared
                    // for each table, because Hashtable.Add throws on a duplicate key.
                    columns.Clear();

                    if (SQLiteConvert.IsEmpty(tbl) || (string.Compare(rdr.GetString(2), tbl, true, CultureInfo.InvariantCulture) == 0))
                    {
                        using (SQLiteCommand col2 = new SQLiteCommand(string.Format(CultureInfo.InvariantCulture, "PRAGMA [{0}].table_info([{1}])", new object[] { EscapeIdentifier(cat), EscapeIdentifier(rdr.GetString(2)) }), (SQLiteConnection)cnn))
                        using (SQLiteDataReader colrdr = col2.ExecuteReader())
                        {
                            while (colrdr.Read())
                            {
                                if (colrdr.GetInt32(5) > 0)
                                {
                                    columns.Add(colrdr.GetInt32(0), colrdr.GetString(1));

                                    if (string.Compare(colrdr.GetString(2), "INTEGER", true, CultureInfo.InvariantCulture) == 0)
                                        hasIllegalPrimaryKey = true;
                                }
                            }
                        }

                        if (columns.Count == 1) // if columns greater than 1, skip because sqlite-automatic-index inspection will find it and notice it's a primary key and add it.
                        {
                            if (hasIllegalPrimaryKey)
                            {
                                row = ret.NewRow();
                                row["IndexCatalog"] = cat;
                                // This uses the same sqlite_master_PK_<table> format as
                                // GetIndexes, so an Index value from here can be passed as the
                                // index restriction of either collection.
                                row["Index"] = string.Format(CultureInfo.InvariantCulture, "sqlite_master_PK_{0}", new object[] { rdr.GetString(2) });
                                row["TableCatalog"] = cat;
                                row["TableName"] = rdr.GetString(2);
                                // The loop runs over exactly one entry, because this branch
                                // requires columns.Count == 1, so Name ends up as that single pk
                                // column.
                                foreach (object pkColumn in columns.Values)
                                {
                                    row["Name"] = pkColumn;
                                }
                                // Position is 0 because the synthetic key has a single column.
                                row["Position"] = 0;
                                // Both the index filter and the column filter must pass for the
                                // synthetic row; real index columns below face the same tests.
                                if ((SQLiteConvert.IsEmpty(idx) || (string.Compare(idx, (string)row["Index"], true, CultureInfo.InvariantCulture) == 0))
                                    && (SQLiteConvert.IsEmpty(col) || (string.Compare(col, (string)row["Name"], true, CultureInfo.InvariantCulture) == 0)))
                                {
                                    ret.Rows.Add(row);
                                }
                            }
                        }

                        // The table name goes in as a quoted literal with its single quotes
                        // doubled. Because it is used with LIKE, any % or _ in the name act as
                        // wildcards.
                        using (SQLiteCommand indCmd = new SQLiteCommand(string.Format(CultureInfo.InvariantCulture, "SELECT * FROM [{0}].[sqlite_master] WHERE [type] LIKE 'index' AND [tbl_name] LIKE '{1}'", new object[] { EscapeIdentifier(cat), rdr.GetString(2).Replace("'", "''") }), (SQLiteConnection)cnn))
                        using (SQLiteDataReader indRdr = indCmd.ExecuteReader())
                        {
                            while (indRdr.Read())
                            {
                                // The position counter is reset for each index, so positions run
                                // 0, 1, 2 within that index. It still advances for columns the col
                                // filter drops, so the numbering can have gaps.
                                int position = 0;

                                if (SQLiteConvert.IsEmpty(idx) || (string.Compare(idx, indRdr.GetString(1), true, CultureInfo.InvariantCulture) == 0))
                                {
                                    // index_info column 2 is the indexed column's name. Rows
                                    // arrive in index order, and the position counter follows that
                                    // order.
                                    using (SQLiteCommand indCol = new SQLiteCommand(string.Format(CultureInfo.InvariantCulture, "PRAGMA [{0}].index_info([{1}])", new object[] { EscapeIdentifier(cat), EscapeIdentifier(indRdr.GetString(1)) }), (SQLiteConnection)cnn))
                                    using (SQLiteDataReader indColRdr = indCol.ExecuteReader())
                                    {
                                        while (indColRdr.Read())
                                        {
                                            row = ret.NewRow();
                                            row["IndexCatalog"] = cat;
                                            row["Index"] = indRdr.GetString(1);
                                            row["TableCatalog"] = cat;
                                            // TableName comes from the index row's tbl_name in
                                            // column 2, not from the outer table row.
                                            row["TableName"] = indRdr.GetString(2);
                                            row["Name"] = indColRdr.GetString(2);
                                            // Example: an index ix on t(b, a) yields (ix, b, 0)
                                            // and (ix, a, 1). With column restriction a, only (ix,
                                            // a, 1) is added.
                                            row["Position"] = position;

                                            position++;

                                            if (SQLiteConvert.IsEmpty(col) || (string.Compare(col, row["Name"].ToString(), true, CultureInfo.InvariantCulture) == 0))
                                            {
                                                ret.Rows.Add(row);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // EndLoadData restores the checks that BeginLoadData suspended, and AcceptChanges then
            // marks all rows Unchanged.
            ret.EndLoadData();
            ret.AcceptChanges();
            return ret;
        }

        /// <summary>
        /// Doubles closing brackets so that a name such as a]b becomes a]]b and stays a single
        /// identifier inside [..]. A null name throws NullReferenceException.
        /// </summary>
        private static string EscapeIdentifier(string name)
        {
            return name.Replace("]", "]]");
        }

        /// <summary>
        /// Fills a script's numbered placeholders. Slots 0..n-1 come from defaultParams, overridden
        /// by restrictions at the same index, and slot n (one past the defaults) always holds the
        /// catalog as a quoted string literal. In GetTables, {3} is that literal and {0} the
        /// bracketed catalog.
        /// </summary>
        private DataTable GetDataTable(DbConnection cnn, string tableName, string script, string[] restrictions, string[] defaultParams)
        {
            // Params has one slot more than defaultParams, for the trailing catalog literal. The
            // defaults are copied in first, so slots the caller leaves out keep them verbatim.
            object[] Params = new object[defaultParams.Length + 1];
            string catalog = "main";

            defaultParams.CopyTo(Params, 0);

            if (restrictions != null)
            {
                int i;
                // Example with GetTables and restrictions {"aux", "T%"}: slot 0 has the default
                // main, so catalog becomes the unquoted aux and slot 0 gets its escaped form. Slot
                // 1 becomes a quoted literal such as 'T%', slot 2 keeps table, and slot 3 is later
                // set to the quoted catalog.
                for (i = 0; i < restrictions.Length; i++)
                {
                    // A null entry leaves the raw default in its slot with no quoting added.
                    // Defaults that land inside SQL, such as the Triggers patterns, therefore
                    // carry their own quotes.
                    if (restrictions[i] != null)
                    {
                        // A default of "main" marks the catalog slot. It is inserted as an escaped
                        // identifier inside brackets, and every other slot becomes a single-quoted
                        // SQL literal. Indexing defaultParams by i assumes restrictions is no
                        // longer than defaultParams; a longer array throws
                        // IndexOutOfRangeException.
                        if (defaultParams[i] != "main")
                        {
                            // Quotes from the caller are stripped, then embedded single quotes are
                            // doubled. For example, O'Neil becomes 'O''Neil', so the value stays
                            // one string literal inside the LIKE clause.
                            Params[i] = ("'" + SQLiteConvert.Unquote(restrictions[i]).Replace("'", "''") + "'");
                        }
                        else
                        {
                            // The unquoted catalog is kept for the trailing literal, while its
                            // slot gets the bracket-escaped form used inside [{0}].
                            catalog = SQLiteConvert.Unquote(restrictions[i]);
                            Params[i] = EscapeIdentifier(catalog);
                        }
                    }
                }
            }

            // This slot is filled after the loop, so it reflects the catalog restriction when one
            // was given and "main" otherwise.
            Params[defaultParams.Length] = "'" + catalog.Replace("'", "''") + "'";

            // string.Format is called here without a culture, and it will throw FormatException if
            // the script holds a placeholder index beyond Params.Length - 1.
            using (SQLiteDataAdapter da = new SQLiteDataAdapter(string.Format(script, Params), (SQLiteConnection)cnn))
            {
                DataTable dtRet = new DataTable(tableName);
                // Fill creates the table's columns from the result set, so the returned columns
                // are the script's SELECT aliases, for example Catalog, Name, Type, SQL and
                // RootPage for Tables.
                da.Fill(dtRet);
                return dtRet;
            }
        }

        #endregion
    }
}
