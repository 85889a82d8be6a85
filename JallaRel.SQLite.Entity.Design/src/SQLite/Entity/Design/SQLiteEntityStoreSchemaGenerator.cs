namespace JallaRel.SQLite.Entity.Design {
    using System;
    using System.Data.Common;
    using System.Data.Entity.Design;
    using System.Globalization;
    using System.IO;
    using JallaRel.Data.Entity.Design;
    using JallaRel.Data.Entity.Design.SsdlGenerator;
    using JallaRel.SQLite;

    public class SQLiteEntityStoreSchemaGenerator : JallaRel.Data.Entity.Design.EntityStoreSchemaGenerator {
        // Methods
        public SQLiteEntityStoreSchemaGenerator(string providerInvariantName, string connectionString, string namespaceName)
            : base(providerInvariantName, connectionString, namespaceName) {
        }

        internal override StoreSchemaGeneratorBase CreateSchemaGenerator(string providerInvariantName, string connectionString) {
            return new SQLiteStoreSchemaLoader(providerInvariantName, connectionString);
        }

        // Nested Types
        private class SQLiteStoreSchemaLoader : StoreSchemaGeneratorBase {
            // Methods
            public SQLiteStoreSchemaLoader(string providerInvariantName, string connectionString)
                : base(providerInvariantName, connectionString) {
            }

            internal override System.Collections.Generic.IList<StoreSchemaItem> GetStoreItems(System.Collections.Generic.IEnumerable<EntityStoreSchemaFilterEntry> filters) {
                var list = new System.Collections.Generic.List<StoreSchemaItem>();
                return list;
            }

            /// <summary>
            /// Null connection, null or empty DataSource, and ":memory:" in any letter case all
            /// give "memory". Any other DataSource gives the file name after SQLiteConvert.ExpandDataDirectory,
            /// minus its extension, so a path ending in shop.db gives shop.
            /// </summary>
            private string GetCatalogName(SQLiteConnection connection) {
                if (connection == null) {
                    return "memory";
                }
                string str = connection.DataSource;
                if ((str == null) || (str == string.Empty)) {
                    return "memory";
                }
                if (string.Compare(str, ":MEMORY:", true, CultureInfo.InvariantCulture) == 0)
                    str = "memory";
                else {
                    str = System.IO.Path.GetFileNameWithoutExtension(SQLiteConvert.ExpandDataDirectory(str));
                }
                return str;
            }

            internal override SsdlSchema GenerateSsdlSchema(System.Collections.Generic.IEnumerable<EntityStoreSchemaFilterEntry> filters) {
                GetStoreConnection().Open();
                SsdlSchema generator = new SsdlSchema();
                SQLiteConnection connection = (SQLiteConnection)GetStoreConnection();
                // Only objects in the "main" schema are read.
                System.Data.DataTable views = connection.GetSchema(SQLiteMetaDataCollectionNames.Views, new[] { "main" });
                foreach (System.Data.DataRow row in views.Rows) {
                    string viewName = row["Name"] as string;

                    // A view is emitted only when the first filter entry that covers views and
                    // matches its name has Effect Allow. Names are compared ignoring case under
                    // the current culture. No match, a Disallow match or an empty filter list
                    // leaves the view out, and later entries for the same name are never
                    // consulted.
                    bool isExcluded = false;
                    foreach (var schemaFilterEntry in filters) {
                        if (((schemaFilterEntry.Types & EntityStoreSchemaFilterObjectTypes.View) != 0) && string.Compare(schemaFilterEntry.Name, viewName, System.StringComparison.CurrentCultureIgnoreCase) == 0) {
                            isExcluded = (schemaFilterEntry.Effect == EntityStoreSchemaFilterEffect.Allow);
                            break;
                        }
                    }
                    if (isExcluded) {
                        System.Data.DataTable viewDetails = GetStoreConnection().GetSchema(SQLiteMetaDataCollectionNames.ViewColumns, new[] { "main", viewName });
                        foreach (System.Data.DataRow viewColumn in viewDetails.Rows) {
                            // Adds a row with every column at its default, then fills the columns
                            // one by one.
                            System.Data.DataRow newRow = generator.Rows.Add(new object[0]);
                            newRow[generator.CatalogNameColumn()] = GetCatalogName(GetStoreConnection() as SQLiteConnection);
                            newRow[generator.SchemaNameColumn()] = viewColumn["Catalog"];
                            newRow[generator.TableNameColumn()] = viewColumn["View"];
                            newRow[generator.ColumnNameColumn()] = viewColumn["Name"];
                            newRow[generator.IsNullableColumn()] = true;

                            // Type and key come from the base table column named by TableName and
                            // TableColumn on the view column. A computed column has none: it gets
                            // the type of no declared type and is no key member.
                            if (SQLiteConvert.IsEmpty(viewColumn["TableColumn"] as string)) {
                                newRow[generator.DataTypeColumn()] = SQLiteTypeMapper.GetStoreTypeName(null);
                                continue;
                            }
                            System.Data.DataTable tableDetails = GetStoreConnection().GetSchema(SQLiteMetaDataCollectionNames.Columns, new[] { "main", viewColumn["TableName"] as string, viewColumn["TableColumn"] as string });

                            // Rows[0] is the base column that the lookup names.
                            newRow[generator.DataTypeColumn()] = SQLiteTypeMapper.GetStoreTypeName(tableDetails.Rows[0]["TypeName"] as string);
                            if ((bool)tableDetails.Rows[0]["PrimaryKey"]) {
                                // Stored one-based, so Position 0 becomes 1.
                                newRow[generator.KeyOrdinalColumn()] = System.Convert.ToInt32(tableDetails.Rows[0]["Position"]) + 1;
                            }
                        }
                    }
                }
                return generator;
            }

            internal override SsdlSchema GenerateStoreSchema(System.Collections.Generic.IEnumerable<EntityStoreSchemaFilterEntry> filters) {
                GetStoreConnection().Open();
                SsdlSchema generator = new SsdlSchema();
                SQLiteConnection connection = (SQLiteConnection)GetStoreConnection();
                System.Data.DataTable tables = connection.GetSchema(SQLiteMetaDataCollectionNames.Tables, new[] { "main" });
                foreach (System.Data.DataRow row in tables.Rows) {
                    string tableName = row["Name"] as string;

                    // This is the same first-match rule as for views, applied to entries that
                    // cover tables.
                    bool isExcluded = false;
                    foreach (var schemaFilterEntry in filters) {
                        if (((schemaFilterEntry.Types & EntityStoreSchemaFilterObjectTypes.Table) != 0) && string.Compare(schemaFilterEntry.Name, tableName, System.StringComparison.CurrentCultureIgnoreCase) == 0) {
                            isExcluded = (schemaFilterEntry.Effect == EntityStoreSchemaFilterEffect.Allow);
                            break;
                        }
                    }
                    if (isExcluded) {
                        System.Data.DataTable tableDetails = GetStoreConnection().GetSchema(SQLiteMetaDataCollectionNames.Columns, new[] { "main", tableName });
                        // Index columns are read once per table and reused for every column of
                        // that table.
                        System.Data.DataTable indexDetails = GetStoreConnection().GetSchema(SQLiteMetaDataCollectionNames.IndexColumns, new[] { "main", tableName });
                        foreach (System.Data.DataRow tableColumn in tableDetails.Rows) {
                            System.Data.DataRow newRow = generator.Rows.Add(new object[0]);
                            newRow[generator.CatalogNameColumn()] = GetCatalogName(GetStoreConnection() as SQLiteConnection);
                            newRow[generator.SchemaNameColumn()] = tableColumn["Catalog"];
                            newRow[generator.TableNameColumn()] = tableColumn["Table"];
                            newRow[generator.ColumnNameColumn()] = tableColumn["Name"];
                            newRow[generator.OrdinalColumn()] = System.Convert.ToInt32(tableColumn["Position"]) + 1;
                            newRow[generator.IsNullableColumn()] = tableColumn["Nullable"];
                            newRow[generator.DataTypeColumn()] = SQLiteTypeMapper.GetStoreTypeName(tableColumn["TypeName"] as string);
                            bool isIndex = false;
                            bool isIdentity = false;
                            // A primary-key column counts as a key when an index-column row has
                            // the same name, ignoring case; the first match ends the search. Only
                            // an INTEGER PRIMARY KEY (the rowid, which the database assigns) has
                            // the provider's sqlite_master_PK_ index, and only it is an identity.
                            foreach (System.Data.DataRow indexRow in indexDetails.Rows) {
                                if (string.Compare((string)indexRow["Name"], (string)tableColumn["Name"], true) == 0 && (bool)tableColumn["PrimaryKey"]) {
                                    isIndex = true;
                                    isIdentity = ((string)indexRow["Index"]).StartsWith("sqlite_master_PK_", System.StringComparison.Ordinal);
                                    break;
                                }
                            }
                            // A key column reuses its one-based column ordinal as its key ordinal,
                            // so the third column (Position 2) gets 3. Other columns get DBNull.
                            newRow[generator.KeyOrdinalColumn()] = isIndex ? newRow[generator.OrdinalColumn()] : System.DBNull.Value;
                            newRow["IsIdentity"] = isIdentity;
                        }
                    }
                }
                return generator;
            }

            internal override SsdlDocument BuildSsdlDocument(System.Collections.Generic.IEnumerable<EntityStoreSchemaFilterEntry> filters) {
                SsdlDocument generator = new SsdlDocument();
                GetStoreConnection().Open();
                SQLiteConnection connection = (SQLiteConnection)GetStoreConnection();
                System.Data.DataTable tables = connection.GetSchema(SQLiteMetaDataCollectionNames.Tables, new[] { "main" });
                foreach (System.Data.DataRow row in tables.Rows) {
                    string tableName = row["Name"] as string;

                    bool isExcluded = false;
                    foreach (var schemaFilterEntry in filters) {
                        if (((schemaFilterEntry.Types & EntityStoreSchemaFilterObjectTypes.Table) != 0) && string.Compare(schemaFilterEntry.Name, tableName, System.StringComparison.CurrentCultureIgnoreCase) == 0) {
                            isExcluded = (schemaFilterEntry.Effect == EntityStoreSchemaFilterEffect.Allow);
                            break;
                        }
                    }
                    // Only tables passing the first-match rule contribute their outgoing keys. The
                    // referenced table is not checked against the filters, so a key pointing at a
                    // filtered-out table is still emitted.
                    if (isExcluded) {
                        System.Data.DataTable foreignKeys = GetStoreConnection().GetSchema("ForeignKeys", new[] { "main", tableName });
                        foreach (System.Data.DataRow foreignKey in foreignKeys.Rows) {
                            string foreignKeyName = foreignKey["Name"].ToString();
                            string catalogName = foreignKey["Table"].ToString();
                            // Both ends take the catalog name of the one connection, so they are
                            // always equal.
                            string primaryCatalogName = GetCatalogName(GetStoreConnection() as SQLiteConnection);
                            string foreignCatalogName = GetCatalogName(GetStoreConnection() as SQLiteConnection);
                            string primaryTableName = foreignKey["ReferencedTable"].ToString();
                            string primaryTableColumnName = foreignKey["ReferencedKey"].ToString();
                            System.Data.DataTable foreignKeyColumns = GetStoreConnection().GetSchema("ForeignKeyColumns", new[] { "main", catalogName, foreignKeyName });
                            foreach (System.Data.DataRow foreignKeyColumn in foreignKeyColumns.Rows) {
                                // Rows whose ForeignKey differs from this key's name are skipped;
                                // the comparison is ordinal and case-sensitive.
                                if (foreignKeyColumn["ForeignKey"].ToString() == foreignKeyName) {
                                    System.Data.DataRow newRow = generator.Rows.Add(new object[0]);
                                    newRow[generator.FkCatalogColumn()] = foreignCatalogName;
                                    newRow[generator.PkSchemaColumn()] = foreignKey["ReferencedCatalog"];
                                    newRow[generator.PkTableColumn()] = primaryTableName;
                                    newRow[generator.PkColumnColumn()] = foreignKeyColumn["ReferencedColumn"];
                                    newRow[generator.PkCatalogColumn()] = primaryCatalogName;
                                    newRow[generator.FkSchemaColumn()] = foreignKey["Catalog"];
                                    newRow[generator.FkTableColumn()] = catalogName;
                                    newRow[generator.FkColumnColumn()] = foreignKeyColumn["Name"];
                                    // One-based position within the key, so Position 0 becomes 1
                                    // and the columns of a multi-column key keep their order.
                                    newRow[generator.OrdinalColumn()] = System.Convert.ToInt32(foreignKeyColumn["Position"]) + 1;
                                    newRow[generator.RelationshipNameColumn()] = foreignKeyColumn["ForeignKey"];
                                    newRow[generator.IsCascadeDeleteColumn()] = false;
                                }
                            }
                        }
                    }
                }

                return generator;
            }
        }
    }
}
