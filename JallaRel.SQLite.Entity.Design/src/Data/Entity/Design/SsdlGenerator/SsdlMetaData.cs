/*
 * Defines base schema readers that hand out a DbConnection and build the empty DataTable shapes
 * for column rows and foreign-key rows. ConnectionSchemaReaderBase keeps the connection it was
 * built with. When asked for the database name while the connection reports none, it opens the
 * connection just long enough to read the name. It then closes the connection again only if it was
 * the one to open it.
 */
namespace JallaRel.Data.Entity.Design.SsdlGenerator {
    using System;
    using System.Data;
    using System.Data.Common;

    internal abstract class SchemaReaderBase {

        public abstract DataTable GetTables();

        public abstract DataTable GetColumns();

        /// <summary>
        /// The foreign-key table is an SsdlDocument and the column table an SsdlSchema, each
        /// returned under its DataTable base type.
        /// </summary>
        protected static DataTable CreateForeignKeyTable() {
            return new SsdlDocument();
        }

        protected static DataTable CreateColumnTable() {
            return new SsdlSchema();
        }

        public abstract string DatabaseName();

        public abstract DbConnection Connection();

    }

    internal abstract class ConnectionSchemaReaderBase : SchemaReaderBase {
        // Fields
        protected DbConnection connection;

        // Methods
        public ConnectionSchemaReaderBase(DbConnection connection) {
            JallaRel.Data.Entity.Design.Common.ExceptionFactory.CheckArgumentNull<DbConnection>(connection, "connection");
            this.connection = connection;
        }

        public override string DatabaseName() {
            ConnectionOpener opener = null;
            try {
                // An empty name is taken to mean the connection must be open before Database can
                // report one.
                if (string.IsNullOrEmpty(connection.Database)) {
                    opener = new ConnectionOpener(connection);
                }
                // The return value is read before the finally block runs, so the name comes from
                // the still-open connection.
                return connection.Database;
            }
            finally {
                if (opener != null) {
                    opener.Dispose();
                }
            }
        }

        public override DbConnection Connection() {
            return connection;
        }

        // Nested Types
        private class ConnectionOpener : IDisposable {
            private DbConnection connection;
            private bool opened;

            public ConnectionOpener(DbConnection connection) {
                this.connection = connection;
                if (connection.State != ConnectionState.Open) {
                    connection.Open();
                    opened = true;
                }
            }

            public void Dispose() {
                // Only a connection this opener opened is closed, so a connection the caller left
                // open stays open.
                if (opened && (connection.State != ConnectionState.Closed)) {
                    connection.Close();
                }
            }
        }
    }
}
