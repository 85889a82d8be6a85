/*
 * Produces store schema rows for SQLite: the generator hands its base class a nested loader, and
 * the loader reads the "main" schema through GetSchema on the store connection. Each Load method
 * opens the store connection, lists the tables or views, and keeps only those that a filter entry
 * allows. For each kept object it looks up column, index or foreign-key metadata and copies it
 * into one row per column. The catalog name of every row comes from the data source file name.
 * SQLite's zero-based positions are turned into one-based ordinals.
 */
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

        /// <summary>
        /// Each call makes a new loader from the given provider name and connection string.
        /// </summary>
        internal override StoreSchemaGeneratorBase CreateSchemaGenerator(string providerInvariantName, string connectionString) {
            return new SQLiteStoreSchemaLoader(providerInvariantName, connectionString);
        }

        // Nested Types
        private class SQLiteStoreSchemaLoader : StoreSchemaGeneratorBase {
            // Methods
            public SQLiteStoreSchemaLoader(string providerInvariantName, string connectionString)
                : base(providerInvariantName, connectionString) {
            }

            /// <summary>
            /// Returns a new empty list whatever the filters are, so this path yields no store
            /// items.
            /// </summary>
            internal override System.Collections.Generic.IList<StoreSchemaItem> GetStoreItems(System.Collections.Generic.IEnumerable<EntityStoreSchemaFilterEntry> filters) {
                return new System.Collections.Generic.List<StoreSchemaItem>();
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
                string dataSource = connection.DataSource;
                if ((dataSource == null) || (dataSource == string.Empty)) {
                    return "memory";
                }
                if (string.Compare(dataSource, ":MEMORY:", true, CultureInfo.InvariantCulture) == 0)
                    dataSource = "memory";
                else {
                    dataSource = System.IO.Path.GetFileNameWithoutExtension(SQLiteConvert.ExpandDataDirectory(dataSource));
                }
                return dataSource;
            }

            /// <summary>
            /// Fills one SsdlSchema row per column of each allowed view in "main". View rows get no
            /// Ordinal.
            /// </summary>
            internal override SsdlSchema LoadViewDetails(System.Collections.Generic.IEnumerable<EntityStoreSchemaFilterEntry> filters) {
                GetStoreConnection().Open();
                SsdlSchema columns = new SsdlSchema();
                SQLiteConnection connection = (SQLiteConnection)GetStoreConnection();
                System.Data.DataTable views = connection.GetSchema(SQLiteMetaDataCollectionNames.Views, new[] { "main" });
                foreach (System.Data.DataRow row in views.Rows) {
                    // The view name is null when the Name cell does not hold a string.
                    string viewName = row["Name"] as string;

                    // The first entry whose Types include View and whose Name matches the view
                    // name, ignoring case in the current culture, decides the outcome; the view is
                    // kept only if that entry's Effect is Allow. With no matching entry, or an
                    // empty filter list, the view is skipped. For example, entries Exclude Table
                    // "orders" then Allow View "orders" keep the view orders, because the first
                    // entry lacks the View flag.
                    bool isAllowed = false;
                    foreach (var schemaFilterEntry in filters) {
                        if (((schemaFilterEntry.Types & EntityStoreSchemaFilterObjectTypes.View) != 0) && string.Compare(schemaFilterEntry.Name, viewName, System.StringComparison.CurrentCultureIgnoreCase) == 0) {
                            isAllowed = (schemaFilterEntry.Effect == EntityStoreSchemaFilterEffect.Allow);
                            break;
                        }
                    }
                    if (isAllowed) {
                        // The lookup is restricted by schema "main" and the view name, so only
                        // this view's columns come back.
                        System.Data.DataTable viewDetails = GetStoreConnection().GetSchema(SQLiteMetaDataCollectionNames.ViewColumns, new[] { "main", viewName });
                        foreach (System.Data.DataRow viewColumn in viewDetails.Rows) {
                            // Rows.Add with an empty value array adds a row whose unset columns
                            // keep their default values.
                            System.Data.DataRow newRow = columns.Rows.Add(new object[0]);
                            // The catalog name is worked out again for every column from the
                            // current store connection.
                            newRow[columns.CatalogNameColumn()] = GetCatalogName(GetStoreConnection() as SQLiteConnection);
                            // The provider's Catalog value fills the schema name, and the view
                            // name fills the table name.
                            newRow[columns.SchemaNameColumn()] = viewColumn["Catalog"];
                            newRow[columns.TableNameColumn()] = viewColumn["View"];
                            newRow[columns.ColumnNameColumn()] = viewColumn["Name"];
                            // Every view column is marked nullable without consulting its base
                            // table.
                            newRow[columns.IsNullableColumn()] = true;

                            // Type and key come from the base table column named by TableName and
                            // TableColumn on the view column. A computed column has none: it gets
                            // the type of no declared type and is no key member.
                            if (SQLiteConvert.IsEmpty(viewColumn["TableColumn"] as string)) {
                                newRow[columns.DataTypeColumn()] = SQLiteTypeMapper.GetStoreTypeName(null);
                                continue;
                            }
                            // The Columns lookup is restricted by schema, base table name and base
                            // column name.
                            System.Data.DataTable tableDetails = GetStoreConnection().GetSchema(SQLiteMetaDataCollectionNames.Columns, new[] { "main", viewColumn["TableName"] as string, viewColumn["TableColumn"] as string });

                            // Rows[0] is the base column that the lookup names.
                            newRow[columns.DataTypeColumn()] = SQLiteTypeMapper.GetStoreTypeName(tableDetails.Rows[0]["TypeName"] as string);
                            // A primary-key base column gets a key ordinal of its zero-based
                            // Position plus one, so Position 0 becomes 1. Otherwise KeyOrdinal
                            // stays unset.
                            if ((bool)tableDetails.Rows[0]["PrimaryKey"]) {
                                newRow[columns.KeyOrdinalColumn()] = System.Convert.ToInt32(tableDetails.Rows[0]["Position"]) + 1;
                            }
                        }
                    }
                }
                return columns;
            }

            /// <summary>
            /// Fills one SsdlSchema row per column of each allowed table in "main". Each row
            /// carries ordinal, reported nullability, mapped type, key ordinal and an IsIdentity
            /// flag.
            /// </summary>
            internal override SsdlSchema LoadTableDetails(System.Collections.Generic.IEnumerable<EntityStoreSchemaFilterEntry> filters) {
                GetStoreConnection().Open();
                SsdlSchema columns = new SsdlSchema();
                SQLiteConnection connection = (SQLiteConnection)GetStoreConnection();
                System.Data.DataTable tables = connection.GetSchema(SQLiteMetaDataCollectionNames.Tables, new[] { "main" });
                foreach (System.Data.DataRow row in tables.Rows) {
                    string tableName = row["Name"] as string;

                    // Same first-match filter rule as for views, except that the deciding entry
                    // must carry the Table flag.
                    bool isAllowed = false;
                    foreach (var schemaFilterEntry in filters) {
                        if (((schemaFilterEntry.Types & EntityStoreSchemaFilterObjectTypes.Table) != 0) && string.Compare(schemaFilterEntry.Name, tableName, System.StringComparison.CurrentCultureIgnoreCase) == 0) {
                            isAllowed = (schemaFilterEntry.Effect == EntityStoreSchemaFilterEffect.Allow);
                            break;
                        }
                    }
                    if (isAllowed) {
                        // Column and index-column metadata are fetched once per table. The index
                        // rows are then scanned again for each column.
                        System.Data.DataTable tableDetails = GetStoreConnection().GetSchema(SQLiteMetaDataCollectionNames.Columns, new[] { "main", tableName });
                        System.Data.DataTable indexDetails = GetStoreConnection().GetSchema(SQLiteMetaDataCollectionNames.IndexColumns, new[] { "main", tableName });
                        foreach (System.Data.DataRow tableColumn in tableDetails.Rows) {
                            System.Data.DataRow newRow = columns.Rows.Add(new object[0]);
                            newRow[columns.CatalogNameColumn()] = GetCatalogName(GetStoreConnection() as SQLiteConnection);
                            newRow[columns.SchemaNameColumn()] = tableColumn["Catalog"];
                            newRow[columns.TableNameColumn()] = tableColumn["Table"];
                            newRow[columns.ColumnNameColumn()] = tableColumn["Name"];
                            // Position is zero-based, so the first column gets ordinal 1.
                            newRow[columns.OrdinalColumn()] = System.Convert.ToInt32(tableColumn["Position"]) + 1;
                            // Nullability is copied as the provider reports it, unlike view
                            // columns.
                            newRow[columns.IsNullableColumn()] = tableColumn["Nullable"];
                            // The declared type name is passed through SQLiteTypeMapper to get the
                            // store type name.
                            newRow[columns.DataTypeColumn()] = SQLiteTypeMapper.GetStoreTypeName(tableColumn["TypeName"] as string);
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
                            newRow[columns.KeyOrdinalColumn()] = isIndex ? newRow[columns.OrdinalColumn()] : System.DBNull.Value;
                            // IsIdentity is written for every table column and stays false when no
                            // matching key index row is found.
                            newRow["IsIdentity"] = isIdentity;
                        }
                    }
                }
                return columns;
            }

            /// <summary>
            /// Builds one SsdlDocument row per foreign-key column of each allowed table. Cascade
            /// delete is recorded as false on every row.
            /// </summary>
            internal override SsdlDocument LoadRelationshipDetails(System.Collections.Generic.IEnumerable<EntityStoreSchemaFilterEntry> filters) {
                SsdlDocument relationships = new SsdlDocument();
                GetStoreConnection().Open();
                SQLiteConnection connection = (SQLiteConnection)GetStoreConnection();
                System.Data.DataTable tables = connection.GetSchema(SQLiteMetaDataCollectionNames.Tables, new[] { "main" });
                foreach (System.Data.DataRow row in tables.Rows) {
                    string tableName = row["Name"] as string;

                    // Same first-match filter rule as in LoadTableDetails, keyed on the Table
                    // flag.
                    bool isAllowed = false;
                    foreach (var schemaFilterEntry in filters) {
                        if (((schemaFilterEntry.Types & EntityStoreSchemaFilterObjectTypes.Table) != 0) && string.Compare(schemaFilterEntry.Name, tableName, System.StringComparison.CurrentCultureIgnoreCase) == 0) {
                            isAllowed = (schemaFilterEntry.Effect == EntityStoreSchemaFilterEffect.Allow);
                            break;
                        }
                    }
                    if (isAllowed) {
                        // Each foreign-key row names the key, its table, and the referenced table
                        // and key.
                        System.Data.DataTable foreignKeys = GetStoreConnection().GetSchema("ForeignKeys", new[] { "main", tableName });
                        foreach (System.Data.DataRow foreignKey in foreignKeys.Rows) {
                            string foreignKeyName = foreignKey["Name"].ToString();
                            string foreignTableName = foreignKey["Table"].ToString();
                            // Both catalog names come from the same call on the same connection,
                            // so they are always equal.
                            string primaryCatalogName = GetCatalogName(GetStoreConnection() as SQLiteConnection);
                            string foreignCatalogName = GetCatalogName(GetStoreConnection() as SQLiteConnection);
                            string primaryTableName = foreignKey["ReferencedTable"].ToString();
                            string primaryKeyName = foreignKey["ReferencedKey"].ToString();
                            // Columns are looked up by the table name reported on the foreign-key
                            // row and by the key's name.
                            System.Data.DataTable foreignKeyColumns = GetStoreConnection().GetSchema("ForeignKeyColumns", new[] { "main", foreignTableName, foreignKeyName });
                            foreach (System.Data.DataRow foreignKeyColumn in foreignKeyColumns.Rows) {
                                // Only columns whose ForeignKey value equals this key's name add
                                // rows, so columns of other keys in the lookup result are ignored.
                                if (foreignKeyColumn["ForeignKey"].ToString() == foreignKeyName) {
                                    System.Data.DataRow newRow = relationships.Rows.Add(new object[0]);
                                    newRow[relationships.FkCatalogColumn()] = foreignCatalogName;
                                    // The referenced side takes its schema from ReferencedCatalog,
                                    // its table from ReferencedTable and its column from
                                    // ReferencedColumn.
                                    newRow[relationships.PkSchemaColumn()] = foreignKey["ReferencedCatalog"];
                                    newRow[relationships.PkTableColumn()] = primaryTableName;
                                    newRow[relationships.PkColumnColumn()] = foreignKeyColumn["ReferencedColumn"];
                                    newRow[relationships.PkCatalogColumn()] = primaryCatalogName;
                                    newRow[relationships.FkSchemaColumn()] = foreignKey["Catalog"];
                                    newRow[relationships.FkTableColumn()] = foreignTableName;
                                    newRow[relationships.FkColumnColumn()] = foreignKeyColumn["Name"];
                                    // The column's zero-based Position plus one gives its place in
                                    // the key, so the second column of a composite key gets 2.
                                    newRow[relationships.OrdinalColumn()] = System.Convert.ToInt32(foreignKeyColumn["Position"]) + 1;
                                    // The relationship is named after the foreign key, so all
                                    // columns of one key share the name.
                                    newRow[relationships.RelationshipNameColumn()] = foreignKeyColumn["ForeignKey"];
                                    newRow[relationships.IsCascadeDeleteColumn()] = false;
                                }
                            }
                        }
                    }
                }

                return relationships;
            }
        }
    }
}
