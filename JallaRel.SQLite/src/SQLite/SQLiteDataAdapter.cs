/*
 * Serves as a SQLite data adapter that holds four typed commands for select, insert, update and
 * delete. When the reader is a SQLiteDataReader, a fill first builds or matches the table's
 * columns. Duplicate reader names get numeric suffixes, table and column mappings are applied,
 * columns are added with managed or provider wrapper types, and the reader-to-table ordinals are
 * recorded in a SQLiteDataTable's ReaderMappings. The base Fill then loads the rows. Updates raise
 * typed RowUpdating and RowUpdated events from the component's Events list, and the insert ID is
 * written back into the identity column. Batched updates clone each command into a list that is
 * run one command at a time.
 */
using System;
using System.Collections;
using System.Drawing.Design;
using System.Data;
using System.Data.Common;
using System.ComponentModel;
using System.ComponentModel.Design.Serialization;
using JallaRel.Common;

namespace JallaRel.SQLite
{
    [Designer("JallaRel.SQLite.Design.SQLiteDataAdapterDesigner, JallaRel.SQLite.Design")]
    [ResourceDescription("DbDataAdapter_Description")]
    [DesignTimeVisible(true)]
    [DefaultEvent("RowUpdated")]
    [DesignerSerializer("JallaRel.SQLite.Design.SQLiteDataAdapterSerializer, JallaRel.SQLite.Design",
     "System.ComponentModel.Design.Serialization.CodeDomSerializer, System.Design")]
    [ToolboxItem(true)]
    public class SQLiteDataAdapter : JallaRel.Common.DbDataAdapter, IDbDataAdapter, ICloneable
    {
        /// <summary>
        /// UpdateBatchSize starts at 1 and stores any later value without a range check.
        /// </summary>
        private const int DEFAULT_BATCH_COUNT = 1;
        private int _batchCount = DEFAULT_BATCH_COUNT;

        private SQLiteCommand selectCommand;
        private SQLiteCommand insertCommand;
        private SQLiteCommand updateCommand;
        private SQLiteCommand deleteCommand;
        /// <summary>
        /// The list is created by InitializeBatching and set to null by TerminateBatching. While it
        /// is null, AddToBatch, ExecuteBatch and GetBatchedParameter throw ArgumentNullException.
        /// </summary>
        private ArrayList _batch;

        /// <summary>
        /// OnRowUpdated writes the command's InsertID into this column whenever the updated row's
        /// table contains it.
        /// </summary>
        private DataColumn _identityColumn;

        /// <summary>
        /// Each flag is read only by its matching ShouldSerialize method, which also returns true
        /// whenever the command is non-null.
        /// </summary>
        private bool shouldSerializeSelectCommand;
        private bool shouldSerializeUpdateCommand;
        private bool shouldSerializeInsertCommand;
        private bool shouldSerializeDeleteCommand;

        public SQLiteDataAdapter() : base()
        {
            shouldSerializeSelectCommand = false;
            shouldSerializeUpdateCommand = false;
            shouldSerializeInsertCommand = false;
            shouldSerializeDeleteCommand = false;
        }

        /// <summary>
        /// These private methods follow the component model's ShouldSerialize&lt;Property&gt;
        /// naming. The designer finds them by reflection to decide whether a command property is
        /// written out.
        /// </summary>
        private bool ShouldSerializeSelectCommand()
        {
            return shouldSerializeSelectCommand || SelectCommand != null;
        }

        private bool ShouldSerializeUpdateCommand()
        {
            return shouldSerializeUpdateCommand || UpdateCommand != null;
        }

        private bool ShouldSerializeInsertCommand()
        {
            return shouldSerializeInsertCommand || InsertCommand != null;
        }

        private bool ShouldSerializeDeleteCommand()
        {
            return shouldSerializeDeleteCommand || DeleteCommand != null;
        }

        #region Constructor

        public SQLiteDataAdapter(SQLiteCommand selectCommand) : this()
        {
            SelectCommand = selectCommand;
        }

        /// <summary>
        /// A new SQLiteConnection is built from the connection string for this adapter's select
        /// command.
        /// </summary>
        public SQLiteDataAdapter(string selectCommandText, string selectConnectionString) : this()
        {
            SelectCommand = new SQLiteCommand(selectCommandText, new SQLiteConnection(selectConnectionString));
        }

        public SQLiteDataAdapter(string selectCommandText, SQLiteConnection selectConnection) : this()
        {
            SelectCommand = new SQLiteCommand(selectCommandText, selectConnection);
        }

        #endregion

        /// <summary>
        /// Only when disposing explicitly are the references to the four commands dropped, and the
        /// base disposal then runs.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                selectCommand = null;
                insertCommand = null;
                updateCommand = null;
                deleteCommand = null;
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// This entry point goes through FillTableBase to base.Fill. That skips the overridden
        /// Fill, so no column pre-mapping is done for this table.
        /// </summary>
        internal int FillTable(DataTable dataTable, IDataReader dataReader)
        {
            return FillTableBase(dataTable, dataReader);
        }

        /// <summary>
        /// Typed arguments are created here so that the type checks in OnRowUpdating and
        /// OnRowUpdated pass.
        /// </summary>
        protected override RowUpdatingEventArgs CreateRowUpdatingEvent(DataRow dataRow,
            IDbCommand command, StatementType statementType, System.Data.Common.DataTableMapping tableMapping)
        {
            return new SQLiteRowUpdatingEventArgs(dataRow, command, statementType, tableMapping);
        }

        protected override RowUpdatedEventArgs CreateRowUpdatedEvent(DataRow dataRow,
            IDbCommand command, StatementType statementType, System.Data.Common.DataTableMapping tableMapping)
        {
            return new SQLiteRowUpdatedEventArgs(dataRow, command, statementType, tableMapping);
        }

        /// <summary>
        /// A mapped name returns the DataSet column. The name comes back unchanged when either the
        /// table mapping or the column mapping is missing.
        /// </summary>
        internal string GetDataSetColumnName(string name, string srcTable)
        {
            if (TableMappings.Contains(srcTable))
            {
                DataTableMapping tableMapping = TableMappings[srcTable];
                if (tableMapping.ColumnMappings.Contains(name))
                {
                    return tableMapping.ColumnMappings[name].DataSetColumn;
                }
            }
            return name;
        }

        /// <summary>
        /// Handlers run only when the arguments are SQLiteRowUpdatingEventArgs. The base
        /// OnRowUpdating is not called.
        /// </summary>
        protected override void OnRowUpdating(RowUpdatingEventArgs value)
        {
            SQLiteRowUpdatingEventHandler handler = (SQLiteRowUpdatingEventHandler)Events[eventRowUpdating];
            if (handler != null && value is SQLiteRowUpdatingEventArgs)
            {
                handler(this, (SQLiteRowUpdatingEventArgs)value);
            }
        }

        /// <summary>
        /// Handlers run first. After them, a row that is not deleted and whose table contains the
        /// identity column gets the command's InsertID, and AcceptChanges marks that row Unchanged.
        /// value.Command must be a SQLiteCommand, or the cast throws.
        /// </summary>
        protected override void OnRowUpdated(RowUpdatedEventArgs value)
        {
            SQLiteRowUpdatedEventHandler handler = (SQLiteRowUpdatedEventHandler)Events[eventRowUpdated];
            if (handler != null && value is SQLiteRowUpdatedEventArgs)
            {
                handler(this, (SQLiteRowUpdatedEventArgs)value);
            }

            DataRow dataRow = value.Row;
            if (dataRow != null && dataRow.RowState != DataRowState.Deleted &&
                dataRow.Table.Columns.IndexOf(_identityColumn) >= 0)
            {
                dataRow[_identityColumn] = ((SQLiteCommand)value.Command).InsertID;
                dataRow.AcceptChanges();
            }
        }

        /// <summary>
        /// The base. call binds statically, so the Fill(DataTable, IDataReader) override below is
        /// not re-entered.
        /// </summary>
        internal int FillTableBase(DataTable dataTable, IDataReader dataReader)
        {
            return base.Fill(dataTable, dataReader);
        }

        protected override int Fill(DataSet dataSet, string srcTable, IDataReader dataReader, int startRecord, int maxRecords)
        {
            return FillFromReader(dataSet, srcTable, dataReader, startRecord, maxRecords);
        }

        /// <summary>
        /// For a SQLiteDataReader, the table name is resolved through the mappings. For example, a
        /// srcTable of "Table" mapped to "Orders" looks up "Orders". A missing table is created as
        /// a SQLiteDataTable when the DataSet is a SQLiteDataSet, so that ReaderMappings can be
        /// filled. Other readers fall back to the base Fill.
        /// </summary>
        private int FillFromReader(DataSet dataSet, string srcTable, IDataReader dataReader,
            int startRecord, int maxRecords)
        {
            if (dataReader is SQLiteDataReader)
            {
                string resultTable = srcTable;
                if (TableMappings.Contains(srcTable))
                {
                    resultTable = TableMappings[srcTable].DataSetTable;
                }

                DataTable dataTable;
                dataTable = dataSet.Tables[resultTable];
                if (dataTable == null)
                {
                    if (dataSet is SQLiteDataSet)
                    {
                        dataTable = new SQLiteDataTable(resultTable);
                        dataSet.Tables.Add(dataTable);
                    }
                    else
                    {
                        dataTable = dataSet.Tables.Add(resultTable);
                    }
                }

                return FillTable(dataTable, (SQLiteDataReader)dataReader, dataSet, srcTable, startRecord, maxRecords);
            }
            return base.Fill(dataSet, srcTable, dataReader, startRecord, maxRecords);
        }

        protected override int Fill(DataTable table, IDataReader dataReader)
        {
            return FillFromReader(table, dataReader);
        }

        /// <summary>
        /// Filling a single table passes a null DataSet and srcTable with zero start and max
        /// records, so FillTable takes the table overload of base.Fill.
        /// </summary>
        private int FillFromReader(DataTable dataTable, IDataReader dataReader)
        {
            if (dataReader is SQLiteDataReader)
            {
                return FillTable(dataTable, (SQLiteDataReader)dataReader, null, null, 0, 0);
            }

            return base.Fill(dataTable, dataReader);
        }

        /// <summary>
        /// Columns are created or matched first, and the base Fill then loads rows into them.
        /// </summary>
        private int FillTable(DataTable dataTable, SQLiteDataReader dataReader, DataSet dataSet,
            string srcTable, int startRecord, int maxRecords)
        {
            int result = 0;

            SQLiteDataTable sqliteDataTable = null;
            DataTableMapping tableMapping = null;

            // get DataTableMapping
            if (srcTable == null && TableMappings.Count > 0)
            {
                tableMapping = TableMappings[0];
            }
            if (tableMapping == null && TableMappings.Contains(srcTable))
            {
                tableMapping = TableMappings[srcTable];
            }

            sqliteDataTable = dataTable as SQLiteDataTable;
            Hashtable mappings = null;

            if (sqliteDataTable != null)
            {
                mappings = sqliteDataTable.ReaderMappings;
            }

            MapAndCreateColumns(dataTable, dataReader, tableMapping,
                ReturnProviderSpecificTypes, mappings);

            // A DataSet selects the paging overload of base.Fill, which keeps startRecord and
            // maxRecords. Otherwise the single-table overload is used.
            if (dataSet != null)
            {
                result = base.Fill(dataSet, srcTable, dataReader, startRecord, maxRecords);
            }
            else
            {
                result = base.Fill(dataTable, dataReader);
            }

            return result;
        }

        /// <summary>
        /// The mappings table is keyed by reader ordinal and holds the ordinal of the column in the
        /// DataTable. It is cleared first, so entries from an earlier fill do not remain.
        /// </summary>
        static internal void MapAndCreateColumns(DataTable dataTable, SQLiteDataReader dataReader,
            DataTableMapping tableMapping, bool returnProviderSpecificTypes, Hashtable mappings)
        {
            if (mappings != null)
            {
                mappings.Clear();
            }

            int numfields = dataReader.FieldCount;

            ArrayList readerColumnNames = new ArrayList();

            // Collect reader column names
            // Make column name unique if there are duplicated names
            for (int i = 0; i < numfields; i++)
            {
                // Only repeats of a name are renamed. The suffix starts at 1 and rises until the
                // name is free in the table, in the names already taken and in the raw reader
                // names. For reader columns id, name, id, id1, the third becomes id2 because id1
                // exists in the reader, and the fourth stays id1.
                string columnName = dataReader.GetName(i);
                int index = readerColumnNames.IndexOf(columnName);
                if (index >= 0)
                {
                    int suffix = 1;

                    while (true)
                    {
                        string uniqueName = columnName + suffix.ToString();

                        // check existance in datatable and reader
                        bool found = false;
                        if (dataTable.Columns[uniqueName] != null || readerColumnNames.IndexOf(uniqueName) >= 0)
                        {
                            found = true;
                        }
                        else
                        {
                            for (int j = 0; j < numfields; j++)
                            {
                                if (dataReader.GetName(j) == uniqueName)
                                {
                                    found = true;
                                    break;
                                }
                            }
                        }

                        if (!found)
                        {
                            break;
                        }
                        suffix++;
                    }

                    columnName += suffix.ToString();
                }

                readerColumnNames.Add(columnName);
            }

            // The second pass names the column through the column mapping and reuses a table
            // column of that name. Otherwise it adds one, typed as a managed or provider wrapper
            // type.
            for (int i = 0; i < numfields; i++)
            {
                SQLiteType sqliteType = dataReader.GetSQLiteType(i);
                string columnName = (string)readerColumnNames[i];

                bool columnExists = false;

                if (tableMapping != null && tableMapping.ColumnMappings.Contains(columnName))
                {
                    columnName = tableMapping.ColumnMappings[columnName].DataSetColumn;
                }

                // An existing column, whether from a schema or from an earlier fill, is reused as
                // it stands and its type is not changed. A new column takes the last ordinal, so
                // with four columns already present, reader ordinal 2 added as a column maps to 4.
                int schemaInfoColumnOrder = dataTable.Columns.IndexOf(columnName);
                if (schemaInfoColumnOrder >= 0)
                {
                    columnExists = true;

                    if (mappings != null)
                    {
                        mappings[i] = schemaInfoColumnOrder;
                    }
                }

                if (!columnExists)
                {
                    // ReturnProviderSpecificTypes decides whether a new column gets the managed
                    // CLR type or the provider's wrapper type for the reader's SQLiteType.
                    if (!returnProviderSpecificTypes)
                    {
                        dataTable.Columns.Add(columnName, SQLiteTypeConverter.ToManagedType(sqliteType));
                    }
                    else
                    {
                        dataTable.Columns.Add(columnName, SQLiteTypeConverter.ToWrapperType(sqliteType));
                    }

                    if (mappings != null)
                    {
                        mappings[i] = dataTable.Columns.Count - 1;
                    }
                }
            }
        }

        #region Batching

        /// <summary>
        /// The command is stored as a clone, and the index returned by ArrayList.Add is the
        /// commandIdentifier that GetBatchedParameter later receives. A command that does not
        /// implement ICloneable makes the cast throw InvalidCastException.
        /// </summary>
        protected override int AddToBatch(IDbCommand command)
        {
            if (_batch == null)
            {
                throw new ArgumentNullException("batch");
            }

            return _batch.Add(((System.ICloneable)command).Clone());
        }

        protected override void ClearBatch()
        {
            if (_batch != null)
            {
                _batch.Clear();
            }
        }

        /// <summary>
        /// An empty batch returns 0. Otherwise the row counts of all commands are summed. For
        /// example, three commands affecting 1, 1 and 0 rows return 2.
        /// </summary>
        protected override int ExecuteBatch()
        {
            if (_batch == null)
            {
                throw new ArgumentNullException("batch");
            }

            if (_batch.Count == 0)
            {
                return 0;
            }

            int result = 0;

            foreach (IDbCommand command in _batch)
            {
                try
                {
                    result += command.ExecuteNonQuery();
                }
                catch (Exception exception)
                {
                    SQLiteInnerConnection handle = selectCommand.Connection.GetInnerConnection();
                    handle.AbortError(exception);

                    SQLiteMonitor.TraceException(exception, handle);

                    throw exception;
                }
            }

            return result;
        }

        /// <summary>
        /// commandIdentifier is the index that AddToBatch returned, and parameterIndex selects
        /// within that cloned command.
        /// </summary>
        protected override IDataParameter GetBatchedParameter(int commandIdentifier, int parameterIndex)
        {
            if (_batch == null)
            {
                throw new ArgumentNullException("batch");
            }

            IDbCommand command = (IDbCommand)_batch[commandIdentifier];

            return (IDataParameter)command.Parameters[parameterIndex];
        }

        protected override void TerminateBatching()
        {
            _batch = null;
        }

        /// <summary>
        /// Each batching session starts with a new empty list.
        /// </summary>
        protected override void InitializeBatching()
        {
            _batch = new ArrayList();
        }

        [Browsable(true)]
        public override int UpdateBatchSize
        {
            get
            {
                return _batchCount;
            }
            set
            {
                this._batchCount = value;
            }
        }

        /// <summary>
        /// The interface setter casts to SQLiteCommand, so assigning any other command type throws
        /// InvalidCastException.
        /// </summary>
        IDbCommand IDbDataAdapter.SelectCommand
        {
            get { return SelectCommand; }
            set { SelectCommand = (SQLiteCommand)value; }
        }

        /// <summary>
        /// The setter only stores the field and leaves the serialization flags unchanged.
        /// </summary>
        [RefreshProperties(RefreshProperties.Repaint)]
        [MergableProperty(false)]
        [ResourceDescription("DbDataAdapter_SelectCommand")]
        [Editor("JallaRel.SQLite.Design.SQLiteCommandEditor, JallaRel.SQLite.Design", "System.Drawing.Design.UITypeEditor, System.Drawing")]
        [TypeConverter("JallaRel.Common.Design.ParentTypeConverter, JallaRel.Data.Design")]
        [Category("Fill")]
        public new SQLiteCommand SelectCommand
        {
            get
            {
                return selectCommand;
            }
            set
            {
                selectCommand = value;
            }
        }

        /// <summary>
        /// TableMappings is redeclared only to attach designer attributes, and it returns the base
        /// collection.
        /// </summary>
        [Editor("JallaRel.Common.Design.DataTableMappingCollectionEditor, JallaRel.Data.Design", "System.Drawing.Design.UITypeEditor, System.Drawing")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        [MergableProperty(false)]
        public new DataTableMappingCollection TableMappings
        {
            get
            {
                return base.TableMappings;
            }
        }

        /// <summary>
        /// The mappings are written out only when at least one table mapping exists.
        /// </summary>
        bool ShouldSerializeTableMappings()
        {
            return TableMappings != null && TableMappings.Count > 0;
        }

        IDbCommand IDbDataAdapter.InsertCommand
        {
            get { return InsertCommand; }
            set { InsertCommand = (SQLiteCommand)value; }
        }

        [RefreshProperties(RefreshProperties.Repaint)]
        [MergableProperty(false)]
        [Editor("JallaRel.SQLite.Design.SQLiteCommandEditor, JallaRel.SQLite.Design",
         "System.Drawing.Design.UITypeEditor, System.Drawing")]
        [ResourceDescription("DbDataAdapter_InsertCommand")]
        [Category("Update")]
        [TypeConverter("JallaRel.Common.Design.ParentTypeConverter, JallaRel.Data.Design")]
        public new SQLiteCommand InsertCommand
        {
            get
            {
                return insertCommand;
            }
            set
            {
                insertCommand = value;
            }
        }

        IDbCommand IDbDataAdapter.UpdateCommand
        {
            get { return UpdateCommand; }
            set { UpdateCommand = (SQLiteCommand)value; }
        }

        [RefreshProperties(RefreshProperties.Repaint)]
        [MergableProperty(false)]
        [Category("Update")]
        [TypeConverter("JallaRel.Common.Design.ParentTypeConverter, JallaRel.Data.Design")]
        [ResourceDescription("DbDataAdapter_UpdateCommand")]
        [Editor("JallaRel.SQLite.Design.SQLiteCommandEditor, JallaRel.SQLite.Design", "System.Drawing.Design.UITypeEditor, System.Drawing")]
        public new SQLiteCommand UpdateCommand
        {
            get
            {
                return updateCommand;
            }
            set
            {
                updateCommand = value;
            }
        }

        IDbCommand IDbDataAdapter.DeleteCommand
        {
            get { return DeleteCommand; }
            set { DeleteCommand = (SQLiteCommand)value; }
        }

        [RefreshProperties(RefreshProperties.Repaint)]
        [MergableProperty(false)]
        [ResourceDescription("DbDataAdapter_DeleteCommand")]
        [TypeConverter("JallaRel.Common.Design.ParentTypeConverter, JallaRel.Data.Design")]
        [Category("Update")]
        [Editor("JallaRel.SQLite.Design.SQLiteCommandEditor, JallaRel.SQLite.Design", "System.Drawing.Design.UITypeEditor, System.Drawing")]
        public new SQLiteCommand DeleteCommand
        {
            get
            {
                return deleteCommand;
            }
            set
            {
                deleteCommand = value;
            }
        }

        /// <summary>
        /// The key objects are static and shared by all instances. Handlers still live in each
        /// adapter's own Events list.
        /// </summary>
        private static readonly object eventRowUpdated = new object();
        private static readonly object eventRowUpdating = new object();

        /// <summary>
        /// The stored delegates are read back in OnRowUpdating, which casts them to
        /// SQLiteRowUpdatingEventHandler.
        /// </summary>
        [ResourceDescription("DbDataAdapter_RowUpdating")]
        public event SQLiteRowUpdatingEventHandler RowUpdating
        {
            add
            {
                this.Events.AddHandler(eventRowUpdating, value);
            }
            remove
            {
                this.Events.RemoveHandler(eventRowUpdating, value);
            }
        }

        [ResourceDescription("DbDataAdapter_RowUpdated")]
        public event SQLiteRowUpdatedEventHandler RowUpdated
        {
            add
            {
                this.Events.AddHandler(eventRowUpdated, value);
            }
            remove
            {
                this.Events.RemoveHandler(eventRowUpdated, value);
            }
        }
        #endregion
    }

    /// <summary>
    /// This subclass exposes Command as a SQLiteCommand. The getter casts the base command, so it
    /// throws InvalidCastException if a command of another type was set through the base property.
    /// </summary>
    public class SQLiteRowUpdatingEventArgs : RowUpdatingEventArgs
    {
        public SQLiteRowUpdatingEventArgs(DataRow row, IDbCommand command,
            StatementType statementType, DataTableMapping tableMapping)
            : base(row, command, statementType, tableMapping) { }

        new public SQLiteCommand Command
        {
            get { return (SQLiteCommand)base.Command; }
            set { base.Command = value; }
        }
    }
}
