namespace JallaRel.SQLite
{
    using System;
    using System.Collections;
    using System.Data;
    using System.Data.Common;
    using System.Globalization;
    using System.Text;
    using JallaRel.Common;
    using SchemaTableColumn = JallaRel.Common.SchemaTableColumn;
    using SchemaTableOptionalColumn = JallaRel.Common.SchemaTableOptionalColumn;

    /// <summary>
    /// Feed entries from a SQL data base row into data entries.
    /// </summary>
    public class SQLiteDataReader : DbDataReaderBase, IDataReader, IEnumerable
    {
        #region Fields

        /// <summary>
        /// Null when the reader was built from an inner connection alone; then errors never reach
        /// OnError and Close closes the inner connection instead of the reader list.
        /// </summary>
        private SQLiteConnection Conn;
        /// <summary>
        /// Receives the trace and AbortError call for every exception caught in ExecuteStatement
        /// and ReadRow, so it must be set in both constructors.
        /// </summary>
        private SQLiteInnerConnection FInnerConnection;
        /// <summary>
        /// The current statement, replaced by NextResult and disposed and set to null by Close;
        /// when null, VerifyColumnIndex throws IndexOutOfRangeException and FieldCount reports 0.
        /// </summary>
        private SQLiteStatement Stmt;
        private ArrayList FResults;
        private string FCommandText;
        private CommandType FCommandType;
        private SQLiteCommand FCommandRef;
        /// <summary>
        /// Taken from the statement's ChangeCount after each ExecuteStatement, so after NextResult
        /// it holds the count of the latest statement only.
        /// </summary>
        private int FRecordsAffected;

        /// <summary>
        ///  -1:Initial, 0:LoadData, 1:EOF
        /// </summary>
        private int FLoadState = -1;

        /// <summary>
        /// Per-column cache for GetSQLiteType; a slot equal to default(SQLiteType) counts as not
        /// yet computed. NextResult sets it to null because the next statement has its own columns.
        /// </summary>
        private SQLiteType[] FSQLiteTypes;

        /// <summary>
        /// The rows Read may still return, -1 for all of them. SetPage sets it.
        /// </summary>
        private int FRowsLeft = -1;

        #endregion

        #region Create and dispose

        /// <summary>
        /// The statement is not stepped here; ExecuteStatement has to run before Read can return
        /// anything.
        /// </summary>
        internal SQLiteDataReader(SQLiteCommand cmd, SQLiteStatement stmt, CommandBehavior behavior)
            : base(behavior)
        {
            this.FCommandText = cmd.CommandText;
            this.Stmt = stmt;
            this.FCommandType = cmd.CommandType;
            Conn = cmd.Connection;
            // Taken now so the error paths have an inner connection to report to.
            FInnerConnection = Conn.GetInnerConnection();
            this.FResults = new ArrayList();
            // The reader holds its command while it is open, for the command's next statement.
            this.FCommandRef = cmd;
            // -1 means the row loaded by the step in ExecuteStatement has not yet been handed out,
            // so the first Read returns it without stepping.
            this.FLoadState = -1;
        }

        /// <summary>
        /// FCommandRef stays null here, so NextResult on such a reader always returns false.
        /// </summary>
        internal SQLiteDataReader(SQLiteInnerConnection innerConnection, SQLiteStatement stmt)
            : base(CommandBehavior.Default)
        {
            this.Stmt = stmt;
            Conn = null;
            FInnerConnection = innerConnection;
            this.FResults = new ArrayList();
            this.FLoadState = -1;
        }

        /// <summary>
        /// Runs the first step of the statement. If it yields a row the state stays -1 and the
        /// first Read reports that row; if not, or under SchemaOnly where no step is taken, the
        /// state becomes 1 and Read returns false.
        /// </summary>
        internal void ExecuteStatement()
        {
            try
            {
                // Needed when NextResult calls this again after the previous statement left the
                // state at 1.
                this.FLoadState = -1;

                if (Stmt != null)
                {
                    // A schema-only reader does not step, so the statement has no effect and no rows.
                    bool flag = !IsCommandBehavior(CommandBehavior.SchemaOnly) && Stmt.StepAndCount();
                    // Read even when no step was taken, so a schema-only reader reports whatever
                    // count the statement gives unexecuted.
                    FRecordsAffected = Stmt.ChangeCount;
                    if (!flag)
                    {
                        this.FLoadState = 1;
                    }
                }
            }
            catch (Exception exp)
            {
                // Errors are logged and reported to the connection's inner handle before the
                // exception is rethrown unchanged. Only SQLiteException instances are also passed
                // to the connection's OnError, when the reader has a connection.
                SQLiteInnerConnection rs = this.FInnerConnection;
                SQLiteMonitor.TraceException(exp, rs);

                SQLiteException we = exp as SQLiteException;
                rs.AbortError(exp);

                if (we != null && this.Conn != null)
                {
                    this.Conn.OnError(this, we);
                }

                throw;
            }
            // Cleared only after the step succeeds; an exception leaves the closed flag as it was.
            closed = false;
        }

        /// <summary>
        /// Dispose(false) signals the base that the call comes from finalization rather than from
        /// user code.
        /// </summary>
        ~SQLiteDataReader()
        {
            // The finalizer thread leaves the statement and the connection's reader list alone.
            Dispose(false);
        }

        #endregion

        #region Dispose methods

        void IDisposable.Dispose()
        {
            Dispose(true);
        }

        #endregion

        #region Public properties

        internal SQLiteConnection Connection
        {
            get { return Conn; }
        }

        internal SQLiteStatement Statement
        {
            get { return Stmt; }
        }

        #endregion

        #region Close methods

        /// <summary>
        /// The statement is disposed before the reader leaves the connection's list and before any
        /// connection close, and a second Close does nothing beyond resetting the state.
        /// </summary>
        public override void Close()
        {
            // With the reader closed, -1 makes HasRows false, since HasRows also requires the
            // reader to be open.
            this.FLoadState = -1;

            if (!closed)
            {
                closed = true;
                // Drops the command that NextResult would ask for its next statement.
                FCommandRef = null;

                if (Stmt != null)
                {
                    Stmt.Dispose();
                    Stmt = null;
                }

                if (Conn != null)
                {
                    this.Conn.RemoveReader(this);
                    // CommandBehavior.CloseConnection ties the connection's lifetime to this
                    // reader.
                    if ((this.IsCommandBehavior(CommandBehavior.CloseConnection)))
                    {
                        Conn.Close();
                    }
                }
                else if (FInnerConnection != null)
                {
                    // A reader made from an inner connection closes that connection itself, as no
                    // outer connection owns it.
                    this.FInnerConnection.Close();
                }
            }
        }

        #endregion

        #region Read methods

        /// <summary>
        /// Skips startRecord rows, then lets Read return at most pageSize rows (all when 0).
        /// </summary>
        internal void SetPage(int startRecord, int pageSize)
        {
            // Each skipped row costs one ReadRow, and the first one only consumes the row
            // ExecuteStatement already loaded. With startRecord 3 and two rows in the result, the
            // loop stops after the third call returns false, leaving the reader at the end.
            for (int i = 0; i < startRecord && ReadRow(); i++)
            {
            }
            // A pageSize of 0 or below means no limit; for example pageSize 10 lets Read return
            // ten more rows.
            FRowsLeft = pageSize > 0 ? pageSize : -1;
        }

        public override bool Read()
        {
            // A spent page ends reading without stepping the statement or changing FLoadState.
            if (FRowsLeft == 0)
            {
                return false;
            }
            bool read = ReadRow();
            // Only a positive budget counts down, so -1 never reaches 0. With pageSize 2 the
            // budget goes 2, 1, 0 and the third Read returns false.
            if (read && FRowsLeft > 0)
            {
                FRowsLeft--;
            }
            return read;
        }

        /// <summary>
        /// Go to be row
        /// </summary>
        private bool ReadRow()
        {
            bool r = false;

            try
            {
                base.Read();

                // First call after ExecuteStatement: the row is already loaded, so only the state
                // moves to 0.
                if (FLoadState == -1)
                {
                    FLoadState = 0;
                    return true;
                }
                else if (FLoadState == 0)
                {
                    // Later calls advance the statement one row each.
                    if (Stmt.Step())
                    {
                        return true;
                    }
                    else
                    {
                        // State 1 makes every later call fall through to return false without
                        // stepping again.
                        FLoadState = 1;
                    }
                }
            }
            catch (Exception exp)
            {
                // Same handling as in ExecuteStatement: trace, abort on the inner connection,
                // OnError for SQLiteException when a connection exists, then rethrow unchanged.
                SQLiteInnerConnection rs = this.FInnerConnection;
                SQLiteMonitor.TraceException(exp, rs);

                SQLiteException we = exp as SQLiteException;

                rs.AbortError(exp);

                if (we != null && this.Conn != null)
                {
                    this.Conn.OnError(this, we);
                }

                throw;
            }
            // Reached only in state 1, so the result here is false.
            return r;
        }

        /// <summary>
        /// Moves to the result of the command's next statement; false when there is none.
        /// </summary>
        public override bool NextResult()
        {
            AssertReaderIsOpen("NextResult");
            // A reader with no command, or a closed one whose command was dropped, has no next
            // statement.
            SQLiteStatement next = FCommandRef == null ? null : FCommandRef.GetNextStatement();
            if (next == null)
            {
                // Marks the end so EndOfData is true and Read returns false for the current
                // statement too.
                this.FLoadState = 1;
                return false;
            }
            // The old statement is disposed before the next one becomes current, so its rows can
            // no longer be read.
            if (Stmt != null)
                Stmt.Dispose();
            Stmt = next;
            // The cached types describe the old statement's columns and would be wrong for the new
            // one.
            FSQLiteTypes = null;
            // Steps the new statement and resets FLoadState and RecordsAffected for it.
            ExecuteStatement();
            return true;
        }

        #endregion

        #region GetSchemaTable methods

        /// <summary>
        /// Returns metadata about each column for the current query.
        /// </summary>
        /// <returns>DataTable containing column metadata.</returns>
        public override DataTable GetSchemaTable()
        {
            return BuildSchemaTable(true);
        }

        /// <summary>
        /// Builds a DataTable that describes the resultsets this reader
        /// will return. This information is based on the full schema
        /// metadata for each column.
        /// </summary>
        /// <param name="primaryKey">
        ///   Whether to query the data base indexes to find out which columns are unique.
        /// </param>
        /// <returns>
        /// A DataTable that describes the column metadata.
        /// </returns>
        internal DataTable BuildSchemaTable(bool primaryKey)
        {
            // Each row of the table describes one result column; catalog, table and key details
            // are filled only when the statement can name the column's source table.
            AssertReaderIsOpen("GetSchemaTable");

            DataTable m = new DataTable("SchemaTable");
            DataTable indexes = null;

            // Invariant culture keeps sorting and comparisons in the table independent of the
            // current thread culture.
            m.Locale = CultureInfo.InvariantCulture;

            m.Columns.Add(SchemaTableColumn.ColumnName, typeof(string));
            m.Columns.Add(SchemaTableColumn.ColumnOrdinal, typeof(int));
            m.Columns.Add(SchemaTableColumn.ColumnSize, typeof(int));
            m.Columns.Add(SchemaTableColumn.NumericPrecision, typeof(short));
            m.Columns.Add(SchemaTableColumn.NumericScale, typeof(short));
            m.Columns.Add(SchemaTableColumn.IsUnique, typeof(bool));
            m.Columns.Add(SchemaTableColumn.IsKey, typeof(bool));
            m.Columns.Add(SchemaTableOptionalColumn.BaseServerName, typeof(string));
            m.Columns.Add(SchemaTableOptionalColumn.BaseCatalogName, typeof(string));
            m.Columns.Add(SchemaTableColumn.BaseColumnName, typeof(string));
            m.Columns.Add(SchemaTableColumn.BaseSchemaName, typeof(string));
            m.Columns.Add(SchemaTableColumn.BaseTableName, typeof(string));
            m.Columns.Add(SchemaTableColumn.DataType, typeof(Type));
            m.Columns.Add(SchemaTableColumn.AllowDBNull, typeof(bool));
            m.Columns.Add(SchemaTableColumn.ProviderType, typeof(int));
            m.Columns.Add(SchemaTableColumn.IsAliased, typeof(bool));
            m.Columns.Add(SchemaTableColumn.IsExpression, typeof(bool));
            m.Columns.Add(SchemaTableOptionalColumn.IsAutoIncrement, typeof(bool));
            m.Columns.Add(SchemaTableOptionalColumn.IsRowVersion, typeof(bool));
            m.Columns.Add(SchemaTableOptionalColumn.IsHidden, typeof(bool));
            m.Columns.Add(SchemaTableColumn.IsLong, typeof(bool));
            m.Columns.Add(SchemaTableOptionalColumn.IsReadOnly, typeof(bool));
            m.Columns.Add(SchemaTableOptionalColumn.ProviderSpecificDataType, typeof(Type));
            m.Columns.Add(SchemaTableOptionalColumn.DefaultValue, typeof(object));
            m.Columns.Add("DataTypeName", typeof(string));

            // Suspends notifications and constraint checks while rows are added; EndLoadData below
            // turns them back on.
            m.BeginLoadData();

            for (int i = 0; i < this.FieldCount; i++)
            {
                DataRow r = m.NewRow();
                SQLiteType s = this.GetSQLiteType(i);
                DbType t = GetDbType(i);
                string fn = this.GetName(i);

                r[SchemaTableColumn.ColumnName] = fn;

                r[SchemaTableColumn.ColumnOrdinal] = i;
                // Size, precision and scale start from defaults for the DbType; a size given in
                // the declared type, parsed further down, replaces them.
                r[SchemaTableColumn.ColumnSize] = SQLiteTypeConverter.GetDbTypeSize(t);
                r[SchemaTableColumn.NumericPrecision] = SQLiteTypeConverter.GetDbTypePrecision(t);
                r[SchemaTableColumn.NumericScale] = SQLiteTypeConverter.GetDbTypeScale(t);
                r[SchemaTableColumn.ProviderType] = s;
                r[SchemaTableColumn.IsLong] = s == SQLiteType.Blob;
                // Defaults for a column of unknown origin; the TABLE_INFO lookup below can set
                // AllowDBNull, IsKey and IsUnique.
                r[SchemaTableColumn.AllowDBNull] = true;
                r[SchemaTableOptionalColumn.IsReadOnly] = false;
                r[SchemaTableOptionalColumn.IsRowVersion] = false;
                r[SchemaTableColumn.IsUnique] = false;
                r[SchemaTableColumn.IsKey] = false;
                r[SchemaTableOptionalColumn.IsAutoIncrement] = false;
                r[SchemaTableOptionalColumn.IsReadOnly] = false;
                r[SchemaTableColumn.DataType] = this.GetFieldType(i);
                r[SchemaTableOptionalColumn.IsHidden] = false;
                r[SchemaTableOptionalColumn.ProviderSpecificDataType] = this.GetProviderSpecificFieldType(i);

                string catalogName = null;
                string tableName = null;
                string originName = null;

                // Gives the database, table and original column a result column comes from; these
                // stay empty for expressions and constants.
                this.Stmt.GetColumnMetaData(i, out catalogName, out tableName, out originName);

                if (SQLiteConvert.IsEmpty(catalogName))
                {
                    catalogName = "main";
                }

                if (!SQLiteConvert.IsEmpty(originName))
                {
                    r[SchemaTableColumn.BaseColumnName] = originName;
                }

                // A column with no original column, such as count(*), is counted as an expression.
                r[SchemaTableColumn.IsExpression] = SQLiteConvert.IsEmpty(originName);
                // The result name is compared case-insensitively with the original column; an
                // expression, whose origin is empty, compares unequal and is marked aliased as
                // well.
                r[SchemaTableColumn.IsAliased] = !(String.Compare(this.GetName(i), originName, true, CultureInfo.InvariantCulture) == 0);

                if (!SQLiteConvert.IsEmpty(tableName))
                {
                    r[SchemaTableColumn.BaseTableName] = tableName;
                }

                if (!SQLiteConvert.IsEmpty(catalogName))
                {
                    r[SchemaTableOptionalColumn.BaseCatalogName] = catalogName;
                }

                string format = null;

                SQLiteType storageType;

                if (!SQLiteConvert.IsEmpty(originName) && !SQLiteConvert.IsEmpty(tableName))
                {
                    bool notNull = false;
                    bool isKey = false;
                    int keyColumns = 0;
                    string[] typeParts = new string[] { };

                    // Names are wrapped in brackets with every ] doubled, so a table named a]b is
                    // written as [a]]b]. The command runs on this reader's own connection.
                    using (SQLiteCommand Comm = new SQLiteCommand(
                        String.Format(CultureInfo.InvariantCulture, "PRAGMA [{0}].TABLE_INFO([{1}])",
                          Convert.ToString(r[SchemaTableOptionalColumn.BaseCatalogName], CultureInfo.InvariantCulture).Replace("]", "]]"),
                          Convert.ToString(r[SchemaTableColumn.BaseTableName], CultureInfo.InvariantCulture).Replace("]", "]]")), this.Conn))
                    {
                        using (SQLiteDataReader dr = Comm.ExecuteReader())
                        {
                            while (dr.Read())
                            {
                                // TABLE_INFO rows are matched by column name, case-insensitively.
                                // Columns used are 1 for the name, 2 for the declared type, 3 and
                                // 5 for the flags and 4 for the default. Every row is read to count
                                // the columns of the primary key.
                                if (!dr.IsDBNull(5) && dr.GetInt32(5) > 0)
                                {
                                    // Counted over every TABLE_INFO row, not just the matching
                                    // one, so the key size of the whole table is known after the
                                    // loop.
                                    keyColumns++;
                                }

                                if (String.Compare((string)r[SchemaTableColumn.BaseColumnName], dr.GetString(1), true, CultureInfo.InvariantCulture) == 0)
                                {
                                    if (!dr.IsDBNull(2))
                                    {
                                        format = dr.GetString(2);
                                    }

                                    if (!dr.IsDBNull(3))
                                    {
                                        notNull = dr.GetBoolean(3);
                                    }

                                    if (!dr.IsDBNull(5))
                                    {
                                        isKey = dr.GetBoolean(5);
                                    }

                                    if (!dr.IsDBNull(4))
                                    {
                                        // The default is stored exactly as TABLE_INFO reports it,
                                        // without converting it to the column's type.
                                        r[SchemaTableOptionalColumn.DefaultValue] = dr[4];
                                    }
                                }
                            }
                        }
                    }

                    // Either flag makes the column non-nullable. IsKey follows the flag read from
                    // column 5, IsUnique too when the key has that one column.
                    if (notNull || isKey)
                    {
                        r[SchemaTableColumn.AllowDBNull] = false;
                    }
                    r[SchemaTableColumn.IsKey] = isKey;

                    // A column of a two-column key such as (a, b) gets IsKey true but keeps
                    // IsUnique false, since neither column alone is unique.
                    if (isKey && keyColumns == 1)
                    {
                        r[SchemaTableColumn.IsUnique] = isKey;
                    }

                    if (!String.IsNullOrEmpty(format))
                    {
                        // Splits a declared type with a size, as in VARCHAR(50) giving "VARCHAR"
                        // and "50)".
                        typeParts = format.Split('(');
                    }

                    if (typeParts.Length > 1)
                    {
                        // DataTypeName keeps only the part before the parenthesis, "VARCHAR" in
                        // that example.
                        format = typeParts[0];
                        string[] sizeParts = typeParts[1].Split(')');

                        if (sizeParts.Length > 1)
                        {
                            // "50)" splits on ')' into "50" and "", and then on ',' or '.';
                            // DECIMAL(10,2) and DECIMAL(10.2) both give "10" and "2".
                            sizeParts = sizeParts[0].Split(',', '.');

                            if (this.GetDbType(i) == DbType.String ||
                              this.GetDbType(i) == DbType.Binary)
                            {
                                // For string and binary columns the number is a length:
                                // VARCHAR(50) gives ColumnSize 50.
                                r[SchemaTableColumn.ColumnSize] = Convert.ToInt32(sizeParts[0], CultureInfo.InvariantCulture);
                            }
                            else
                            {
                                // For other types the numbers are precision and scale:
                                // DECIMAL(10,2) gives precision 10 and scale 2.
                                r[SchemaTableColumn.NumericPrecision] = Convert.ToInt32(sizeParts[0], CultureInfo.InvariantCulture);
                                if (sizeParts.Length > 1)
                                {
                                    r[SchemaTableColumn.NumericScale] = Convert.ToInt32(sizeParts[1], CultureInfo.InvariantCulture);
                                }
                            }
                        }
                    }

                    // Index lookup runs only when the caller asks for it, GetSchemaTable always
                    // does; it can only change IsUnique.
                    if (primaryKey)
                    {
                        if (!SQLiteConvert.IsEmpty((string)r[SchemaTableOptionalColumn.BaseCatalogName]) ||
                          !SQLiteConvert.IsEmpty((string)r[SchemaTableOptionalColumn.BaseCatalogName]))
                        {
                            // Fetches the indexes of the column's table in its database through
                            // the connection's schema collections.
                            indexes = Connection.GetSchema("Indexes",
                              new string[] { (string)r[SchemaTableOptionalColumn.BaseCatalogName], (string)r[SchemaTableColumn.BaseTableName] });
                        }

                        foreach (DataRow row in indexes.Rows)
                        {
                            // For each index, its columns are fetched to see whether this column
                            // belongs to it.
                            DataTable indexColumns = Connection.GetSchema("IndexColumns",
                              new string[]
                {
                  (string)r[SchemaTableOptionalColumn.BaseCatalogName],
                  (string)r[SchemaTableColumn.BaseTableName],
                  (string)row["Name"]
                });

                            foreach (DataRow col in indexColumns.Rows)
                            {
                                if (String.Compare((string)col["Name"], originName, true, CultureInfo.InvariantCulture) == 0)
                                {
                                    // Only a single-column index makes its column unique by
                                    // itself.
                                    if (indexColumns.Rows.Count == 1)
                                    {
                                        // Only a column already known to be non-nullable takes the
                                        // index's Unique flag, and a later matching index
                                        // overwrites what an earlier one set.
                                        if (!(bool)r[SchemaTableColumn.AllowDBNull])
                                        {
                                            r[SchemaTableColumn.IsUnique] = row["Unique"];
                                        }
                                    }
                                    // A column appears at most once in an index, so the search of
                                    // that index stops at the match.
                                    break;
                                }
                            }
                        }
                    }
                }

                // Expressions, and table columns with no declared type in TABLE_INFO, fall back to
                // the declared type the statement reports.
                if (SQLiteConvert.IsEmpty(format))
                {
                    format = this.Stmt.GetStringAndType(i, out storageType);
                }

                if (!SQLiteConvert.IsEmpty(format))
                {
                    r["DataTypeName"] = format;
                }

                // The schema name mirrors the catalog, so it is "main" for columns with no
                // database name.
                r[SchemaTableColumn.BaseSchemaName] = r[SchemaTableOptionalColumn.BaseCatalogName];

                m.Rows.Add(r);
            }
            // Marks all added rows unchanged, so the table has no pending changes when returned.
            m.AcceptChanges();
            m.EndLoadData();

            return m;
        }

        #endregion

        #region IDataRecord methods

        /// <summary>
        /// Needs an open reader and a valid index but no current row, so names are available before
        /// the first Read.
        /// </summary>
        public override string GetName(int i)
        {
            VerifyColumnIndex(i);

            return this.Stmt.GetColumnName(i);
        }

        /// <summary>
        /// The lookup is done by the statement; behaviour for an unknown name is the statement's.
        /// </summary>
        public override int GetOrdinal(string name)
        {
            AssertReaderIsOpen("GetValues");

            return Stmt.GetColumnIndex(name);
        }

        /// <summary>
        /// The type is computed from the row current at the first call for the column and then
        /// cached, so later rows whose values have other storage types still report the first one.
        /// </summary>
        public SQLiteType GetSQLiteType(int i)
        {
            VerifyColumnIndex(i);

            if (FSQLiteTypes == null)
            {
                // Sized once by VisibleFieldCount from the base class and kept until NextResult
                // clears it.
                FSQLiteTypes = new SQLiteType[this.VisibleFieldCount];
            }

            // A computed type equal to default(SQLiteType) is not told apart from an empty slot
            // and is computed again on the next call.
            if (FSQLiteTypes[i] == default(SQLiteType))
            {
                // The storage type of the value in the current row, not the declared type.
                SQLiteType r = Stmt.GetColumnType(i);

                // The value's storage type is refined by the declared type. A NULL value takes its
                // type entirely from the declaration. An integer declared as INT/BOOL/DOUBLE
                // narrows to Int32, Int16 or Double. Text or an integer (Ticks format) declared as
                // a date or time becomes DateTime, and text declared as binary becomes Blob.
                if (r == SQLiteType.Null)
                {
                    // A NULL value carries no storage type, so the column's DbType alone chooses
                    // the type.
                    r = SQLiteConvert.DbTypeToSqliteType(this.GetDbType(i));
                }
                else if (r == SQLiteType.Int64) // Adjust subtype
                {
                    // Each check compares against one DbType and the DbType is a single value, so
                    // at most one of the following branches changes the type. A value of 5 in a
                    // column whose DbType is Int32 becomes SQLiteType.Int32.
                    DbType dt = this.GetDbType(i);

                    if (dt == DbType.Int32 ||
                        dt == DbType.UInt32)
                    {
                        r = SQLiteType.Int32;
                    }
                    if (dt == DbType.Int16 ||
                        dt == DbType.UInt16 ||
                        dt == DbType.Boolean)
                    {
                        r = SQLiteType.Int16;
                    }
                    if (dt == DbType.Double)
                    {
                        r = SQLiteType.Double;
                    }
                    // An integer counts as a date only when the interop stores dates as ticks; in
                    // other formats it stays Int64.
                    if ((dt == DbType.Date ||
                        dt == DbType.DateTime ||
                        dt == DbType.Time) && Stmt.Interop.DateTimeFormat == SQLiteDateFormats.Ticks)
                    {
                        r = SQLiteType.DateTime;
                    }
                }
                else if (r == SQLiteType.Text)
                {
                    DbType dt = this.GetDbType(i);

                    if (dt == DbType.Date ||
                        dt == DbType.DateTime ||
                        dt == DbType.Time)
                    {
                        // Text declared as a date or time is read as DateTime, so DateTime
                        // requests such as GetDateTime accept the column.
                        r = SQLiteType.DateTime;
                    }
                    else if (dt == DbType.Binary)
                    {
                        r = SQLiteType.Blob;
                    }
                }
                FSQLiteTypes[i] = r;
            }

            return FSQLiteTypes[i];
        }

        /// <summary>
        /// Declared types come first: a column declared as a date yields the date DbType even when
        /// it holds text.
        /// </summary>
        internal DbType GetDbType(int i)
        {
            VerifyColumnIndex(i);

            SQLiteType storageType;
            // A non-empty declared type takes priority. Otherwise the type comes from the value's
            // storage type.
            string declaredType = this.Stmt.GetStringAndType(i, out storageType);

            // An expression column has no declared type, so its DbType can change from row to row
            // with the stored value.
            if (!SQLiteConvert.IsEmpty(declaredType))
            {
                return SQLiteConvert.ParseDbTypeName(declaredType);
            }
            else
            {
                // The storage type of the value, not GetSQLiteType, which would ask back here.
                return SQLiteTypeConverter.GetDbTypeFromSQLiteType(this.Stmt.GetColumnType(i));
            }
        }

        /// <summary>
        /// Used by members that describe a column, which need no current row; the index is checked
        /// only against the statement's column count.
        /// </summary>
        private void VerifyColumnIndex(int i)
        {
            if (this.closed)
            {
                throw new InvalidOperationException(string.Format(ResourceStrings.GetString("DataReaderClosed"), "access column"));
            }
            else if (Stmt == null || i >= Stmt.GetColumnCount())
            {
                throw new IndexOutOfRangeException();
            }
        }

        /// <summary>
        /// Adds a current-row check: IsValidRow is true only in state 0, so data getters throw
        /// before the first Read even though ExecuteStatement has already loaded a row.
        /// </summary>
        private void VerifyColumnIndex(int i, string method)
        {
            if (this.closed)
            {
                throw new InvalidOperationException(string.Format(ResourceStrings.GetString("DataReaderClosed"), method));
            }
            else if (Stmt == null || i >= Stmt.GetColumnCount())
            {
                throw new IndexOutOfRangeException();
            }
            else
            {
                if (Stmt == null || !IsValidRow)
                {
                    throw new InvalidOperationException(ResourceStrings.GetString("DataReaderNoData"));
                }
            }
        }

        /// <summary>
        /// Casting
        /// </summary>
        /// <exception cref="InvalidCastException" />
        private SQLiteType VerifyCastType(int i, DbType dbType)
        {
            // Checks against the cached refined type, so a column typed Text rejects GetInt32 with
            // InvalidCastException even if it is declared as an integer. The three integer types
            // accept the same requests, and any type without a case here, Null included, throws
            // for every request.
            SQLiteType st = this.GetSQLiteType(i);

            switch (st)
            {
                case SQLiteType.Int64:
                    if (dbType == DbType.Int16) return st;
                    if (dbType == DbType.Int32) return st;
                    if (dbType == DbType.Int64) return st;
                    if (dbType == DbType.Boolean) return st;
                    if (dbType == DbType.Byte) return st;
                    if (dbType == DbType.DateTime) return st;

                    if (dbType == DbType.Single) return st;
                    if (dbType == DbType.Double) return st;
                    if (dbType == DbType.Decimal) return st;

                    // The type is returned so that callers such as GetGuid can choose how to read
                    // the value.
                    break;

                case SQLiteType.Int32:
                    if (dbType == DbType.Int16) return st;
                    if (dbType == DbType.Int32) return st;
                    if (dbType == DbType.Int64) return st;
                    if (dbType == DbType.Boolean) return st;
                    if (dbType == DbType.Byte) return st;
                    if (dbType == DbType.DateTime) return st;

                    if (dbType == DbType.Single) return st;
                    if (dbType == DbType.Double) return st;
                    if (dbType == DbType.Decimal) return st;
                    break;

                case SQLiteType.Int16:
                    if (dbType == DbType.Int16) return st;
                    if (dbType == DbType.Int32) return st;
                    if (dbType == DbType.Int64) return st;
                    if (dbType == DbType.Boolean) return st;
                    if (dbType == DbType.Byte) return st;
                    if (dbType == DbType.DateTime) return st;

                    if (dbType == DbType.Single) return st;
                    if (dbType == DbType.Double) return st;
                    if (dbType == DbType.Decimal) return st;

                    break;

                case SQLiteType.Double:
                    if (dbType == DbType.Single) return st;
                    if (dbType == DbType.Double) return st;
                    if (dbType == DbType.Decimal) return st;
                    break;

                case SQLiteType.Text:
                    // SByte is the request GetChar uses, so GetChar passes only for Text columns.
                    if (dbType == DbType.SByte) return st;
                    if (dbType == DbType.String) return st;
                    if (dbType == DbType.Guid) return st;
                    if (dbType == DbType.DateTime) return st;
                    break;

                // Dates accept String as well, so GetChars and GetSQLiteText work on date columns.
                case SQLiteType.DateTime:
                    if (dbType == DbType.Date) return st;
                    if (dbType == DbType.DateTime) return st;
                    if (dbType == DbType.String)return st;
                    if (dbType == DbType.Time)return st;
                    break;

                // Blob accepts Guid for GetGuid, which reads 16 raw bytes from it.
                case SQLiteType.Blob:
                    if (dbType == DbType.Guid) return st;
                    if (dbType == DbType.String) return st;
                    if (dbType == DbType.Binary) return st;
                    break;
            }

            throw new InvalidCastException();
        }

        #endregion

        #region IDataReader methods

        public override bool GetBoolean(int i)
        {
            VerifyColumnIndex(i, "GetBoolean");
            VerifyCastType(i, DbType.Boolean);

            // Reads through GetValue, so the value is already converted by the column's refined
            // type.
            object s = this.GetValue(i);
            int x;

            // A string that parses as an integer is converted first, so "1" gives true and "0"
            // gives false; Convert.ToBoolean treats any nonzero integer as true.
            if (s is string && int.TryParse(s as string, out x))
            {
                s = x;
            }

            return Convert.ToBoolean(s, CultureInfo.CurrentCulture);
        }

        public override object GetValue(int i)
        {
            VerifyColumnIndex(i, "GetValue");

            // The refined type decides the CLR type of the value the statement builds.
            SQLiteType t = GetSQLiteType(i);

            return Stmt.GetObjectValue(i, t);
        }

        public override int GetValues(object[] values)
        {
            AssertReaderIsOpen("GetValues");
            AssertReaderHasData();

            // Fills the smaller of FieldCount and the array length; with five columns and an array
            // of three, three values are copied and 3 is returned.
            int i = this.FieldCount;

            if (values.Length < i)
                i = values.Length;

            for (int j = 0; j < i; j++)
            {
                values[j] = this.GetValue(j);
            }

            return i;
        }

        public override byte GetByte(int i)
        {
            VerifyColumnIndex(i, "GetByte");
            VerifyCastType(i, DbType.Byte);
            // Convert.ToByte throws OverflowException for values outside 0 to 255, such as 300.
            return Convert.ToByte(Stmt.GetIntValue(i));
        }

        /// <summary>
        ///   <para>Reads bytes from a field into a buffer.</para>
        /// </summary>
        /// <param name="i">A field index.</param>
        /// <param name="fieldOffset">An offset in the field.</param>
        /// <param name="buffer">A target buffer.</param>
        /// <param name="bufferoffset">A offset of target buffer.</param>
        /// <param name="length">A count of bytes.</param>
        /// <returns>Returns the number of bytes gotten.</returns>
        public override long GetBytes(int i, long fieldOffset, byte[] buffer, int bufferoffset, int length)
        {
            VerifyColumnIndex(i, "GetBytes");
            VerifyCastType(i, DbType.Binary);

            // Copying is done by the statement; the offset into the field is narrowed to int
            // first.
            return this.Stmt.GetBytes(i, (int)fieldOffset, buffer, bufferoffset, length);
        }

        public override char GetChar(int i)
        {
            VerifyColumnIndex(i, "GetChar");
            VerifyCastType(i, DbType.SByte);
            // The character is the column's integer value passed to Convert.ToChar, which throws
            // OverflowException outside 0 to 65535.
            return Convert.ToChar(Stmt.GetIntValue(i));
        }

        public override long GetChars(int i, long fieldoffset, char[] buffer,
         int bufferoffset, int length)
        {
            VerifyColumnIndex(i, "GetChars");
            // The String request passes Text, DateTime and Blob columns.
            VerifyCastType(i, DbType.String);

            return this.Stmt.GetChars(i, (int)fieldoffset, buffer, bufferoffset, length);
        }

        public override string GetDataTypeName(int i)
        {
            VerifyColumnIndex(i);

            SQLiteType type = GetSQLiteType(i);
            // Returns the declared type text the statement reports for the column.
            return Stmt.GetStringAndType(i, out type);
        }

        public override DateTime GetDateTime(int i)
        {
            VerifyColumnIndex(i, "GetDateTime");
            // The DateTime request passes the integer types, Text and DateTime, but not Double.
            VerifyCastType(i, DbType.DateTime);

            return Stmt.GetDateTime(i);
        }

        public override decimal GetDecimal(int i)
        {
            VerifyColumnIndex(i, "GetDecimal");
            VerifyCastType(i, DbType.Decimal);

            // The value goes through a double, and Convert.ToDecimal keeps at most 15 significant
            // digits of it.
            return Convert.ToDecimal(Stmt.GetDouble(i));
        }

        public override double GetDouble(int i)
        {
            VerifyColumnIndex(i, "GetDouble");
            VerifyCastType(i, DbType.Double);
            return Stmt.GetDouble(i);
        }

        public override IEnumerator GetEnumerator()
        {
            // DbEnumerator walks the rows by calling Read, so enumeration moves this reader
            // forward.
            return new DbEnumerator(this);
        }

        public override Type GetFieldType(int i)
        {
            VerifyColumnIndex(i);
            // The CLR type follows GetDbType, so it comes from the declared type when there is
            // one.
            return SQLiteConvert.DbTypeToClrType(this.GetDbType(i));
        }

        public override float GetFloat(int i)
        {
            VerifyColumnIndex(i, "GetFloat");
            VerifyCastType(i, DbType.Single);

            // Narrowing from double to float loses precision and turns values beyond the float
            // range into infinity.
            return Convert.ToSingle(Stmt.GetDouble(i));
        }

        public override Guid GetGuid(int i)
        {
            VerifyColumnIndex(i, "GetGuid");

            SQLiteType t = VerifyCastType(i, DbType.Guid);

            // A Blob supplies its first 16 bytes in the byte order of the Guid(byte[])
            // constructor; text is parsed by the Guid(string) constructor, which throws
            // FormatException on bad input.
            if (t == SQLiteType.Blob)
            {
                byte[] _blob = new byte[16];
                Stmt.GetBytes(i, 0, _blob, 0, 16);
                return new Guid(_blob);
            }
            else
            {
                return new Guid(Stmt.GetString(i));
            }
        }

        public override Int16 GetInt16(int i)
        {
            VerifyColumnIndex(i, "GetInt16");
            VerifyCastType(i, DbType.Int16);

            // Convert.ToInt16 throws OverflowException for values outside the Int16 range, such as
            // 40000.
            return Convert.ToInt16(Stmt.GetIntValue(i));
        }

        public override int GetInt32(int i)
        {
            VerifyColumnIndex(i, "GetInt32");
            VerifyCastType(i, DbType.Int32);

            return Stmt.GetIntValue(i);
        }

        public override long GetInt64(int i)
        {
            VerifyColumnIndex(i, "GetInt64");
            VerifyCastType(i, DbType.Int64);

            return Stmt.GetInt64Value(i);
        }

        public override string GetString(int i)
        {
            // No type check: every storage type is read as text by the statement.
            VerifyColumnIndex(i, "GetString");
            return Stmt.GetString(i);
        }

        public TimeSpan GetTimeSpan(int i)
        {
            VerifyColumnIndex(i, "GetTimeSpan");
            // Accepts the same column types as GetDateTime, since it checks the DateTime request.
            VerifyCastType(i, DbType.DateTime);

            return Stmt.GetTimeSpan(i);
        }

        public override Type GetProviderSpecificFieldType(int i)
        {
            VerifyColumnIndex(i);

            Type r = this.GetFieldType(i);

            // Dates, strings and byte arrays map to the provider's own wrapper types; every other
            // type is returned unchanged.
            if (r == typeof(DateTime))
            {
                return typeof(SQLiteDateTime);
            }
            else if (r == typeof(String))
            {
                return typeof(SQLiteText);
            }
            else if (r == typeof(Byte[]))
            {
                return typeof(SQLiteBlob);
            }
            else
            {
                return r;
            }
        }

        public override object GetProviderSpecificValue(int i)
        {
            VerifyColumnIndex(i, "GetProviderSpecificValue");

            SQLiteType t = GetSQLiteType(i);

            // Unlike GetValue, the statement builds the provider-specific value for the refined
            // type.
            return Stmt.GetValue(i, t);
        }

        public override int GetProviderSpecificValues(object[] values)
        {
            AssertReaderIsOpen("GetProviderSpecificValues");
            AssertReaderHasData();

            // Same bounds as GetValues: the smaller of FieldCount and the array length is filled
            // and returned.
            int i = this.FieldCount;

            if (values.Length < i)
                i = values.Length;

            for (int j = 0; j < i; j++)
            {
                values[j] = GetProviderSpecificValue(j);
            }
            return i;
        }

        public SQLiteBlob GetSQLiteBlob(int i)
        {
            VerifyColumnIndex(i, "GetSQLiteBlob");
            VerifyCastType(i, DbType.Binary);
            return Stmt.GetBlob(i);
        }

        public SQLiteText GetSQLiteText(int i)
        {
            VerifyColumnIndex(i, "GetSQLiteText");
            VerifyCastType(i, DbType.String);
            return Stmt.GetText(i);
        }

        public SQLiteDateTime GetSQLiteDateTime(int i)
        {
            VerifyColumnIndex(i, "GetSQLiteDateTime");
            VerifyCastType(i, DbType.DateTime);
            return Stmt.GetDateTimeValue(i);
        }

        public override bool IsDBNull(int i)
        {
            // Needs no current row, only a valid column index.
            VerifyColumnIndex(i);

            return Stmt.IsNull(i);
        }

        protected override bool IsValidRow
        {
            get
            {
                // State 0 is entered on the first Read after ExecuteStatement found a row, and
                // remains after a Read that stops at the page limit, since that path leaves the
                // state alone.
                if (this.FLoadState != 0) return false;
                return true;
            }
        }

        #endregion

        #region Public properties

        public override int RecordsAffected
        {
            get { return FRecordsAffected; }
        }

        public override bool HasRows
        {
            get
            {
                // State -1 on an open reader arises when the first step found a row, because
                // otherwise ExecuteStatement sets 1; a schema-only reader therefore reports no
                // rows.
                if (FLoadState == 0 || (FLoadState == -1 && !this.IsClosed))
                {
                    return true;
                }
                return false;
            }
        }

        public override bool EndOfData
        {
            get
            {
                // True once the reader is closed or has moved past its last row.
                return this.IsClosed || this.FLoadState > 0;
            }
        }

        public override int FieldCount
        {
            get
            {
                AssertReaderIsOpen("FieldCount");

                // Counts the columns of the current statement, so the count changes after
                // NextResult.
                if (Stmt != null)
                {
                    return Stmt.GetColumnCount();
                }

                return 0;
            }
        }

        #endregion
    }
}
