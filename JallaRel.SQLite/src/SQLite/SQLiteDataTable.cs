using System;
using System.Collections;
using System.ComponentModel;
using System.ComponentModel.Design.Serialization;
using System.Data;
using System.Data.Common;
using System.Reflection;
using System.Runtime.Serialization;
using JallaRel.Common;
using SchemaTableColumn = JallaRel.Common.SchemaTableColumn;
using SchemaTableOptionalColumn = JallaRel.Common.SchemaTableOptionalColumn;

namespace JallaRel.SQLite
{
	/// <summary>
	/// Represents a SQLiteDataTable object.
	/// </summary>
	[
	Serializable,
	ToolboxItem(true),
	DesignTimeVisible(true),
	Designer("JallaRel.SQLite.Design.SQLiteDataTableDesigner, JallaRel.SQLite.Design"),
	DesignerSerializer("JallaRel.SQLite.Design.SQLiteDataTableSerializer, JallaRel.SQLite.Design",
	"System.ComponentModel.Design.Serialization.CodeDomSerializer, System.Design")
	]
	public class SQLiteDataTable : DbDataTable, ISupportInitialize
	{
		#region Private members

		private SQLiteRowUpdatedEventHandler onRowUpdated;
		private SQLiteRowUpdatingEventHandler onRowUpdating;

		private bool shouldSerializeConnection;
		private bool shouldSerializeSelectCommand;
		private bool shouldSerializeUpdateCommand;
		private bool shouldSerializeInsertCommand;
		private bool shouldSerializeDeleteCommand;

		#endregion Private members

		#region Constructors

		/// <summary>
		/// Initializes a new instance of SQLiteDataTable.
		/// </summary>
		public SQLiteDataTable()
		{
			shouldSerializeConnection = false;
			shouldSerializeSelectCommand = false;
			shouldSerializeUpdateCommand = false;
			shouldSerializeInsertCommand = false;
			shouldSerializeDeleteCommand = false;

			// Row refresh after update is always off. The RefreshMode property below pins it to
			// None.
			base.RefreshMode = RefreshRowMode.None;
		}

		#endregion Constructors

		#region Serialize methods

		/// <summary>
		/// Serialization also happens for a non-null value, so the flags only force extra output.
		/// </summary>
		private bool ShouldSerializeConnection()
		{
			return shouldSerializeConnection || Connection != null;
		}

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

		/// <summary>
		/// Any non-default mapping part is written out. An empty DataSetTable with no column
		/// mappings and an empty SourceTable is skipped.
		/// </summary>
		private bool ShouldSerializeTableMapping()
		{
			return TableMapping != null && (TableMapping.ColumnMappings.Count != 0 ||
				TableMapping.DataSetTable != "" || TableMapping.SourceTable != "");
		}
		#endregion Serialize methods

		#region New constructors

		/// <summary>
		/// Initializes a new instance of SQLiteDataTable.
		/// </summary>
		/// <param name="tableName">The name of table.</param>
		public SQLiteDataTable(string tableName) : this()
		{
			TableName = tableName;
		}

		/// <summary>
		/// Initializes a new instance of SQLiteDataTable.
		/// </summary>
		/// <param name="selectCommand">The SELECT command.</param>
		public SQLiteDataTable(SQLiteCommand selectCommand) : this()
		{
			SelectCommand = selectCommand;
		}

		/// <summary>
		/// Initializes a new instance of SQLiteDataTable.
		/// </summary>
		/// <param name="selectCommand">The SELECT command.</param>
		/// <param name="connection">The connection.</param>
		public SQLiteDataTable(SQLiteCommand selectCommand, SQLiteConnection connection) : this()
		{
			SelectCommand = selectCommand;
			Connection = connection;
		}

		/// <summary>
		/// Initializes a new instance of SQLiteDataTable.
		/// </summary>
		/// <param name="selectCommandText">The text of the SELECT command.</param>
		/// <param name="connection">The connection.</param>
		public SQLiteDataTable(string selectCommandText, SQLiteConnection connection) : this()
		{
			// The same connection is set on the command and on the table.
			SelectCommand = new SQLiteCommand(selectCommandText, connection);
			Connection = connection;
		}

		/// <summary>
		/// Initializes a new instance of SQLiteDataTable.
		/// </summary>
		/// <param name="selectCommandText">The text of the SELECT command.</param>
		/// <param name="connectionString">The connection string.</param>
		public SQLiteDataTable(string selectCommandText, string connectionString) : this()
		{
			// The connection is created first so that the command binds to it.
			Connection = new SQLiteConnection(connectionString);
			SelectCommand = new SQLiteCommand(selectCommandText, Connection);
		}

		#endregion New constructors

		#region Deserialization constructors

		/// <summary>
		/// Initializes a new instance of SQLiteDataTable.
		/// </summary>
		protected SQLiteDataTable(SerializationInfo info, StreamingContext context) : 
			base(info, context)
		{
			// The deserialization path sets the same default flags as the default constructor, but
			// it leaves RefreshMode to the base.
			shouldSerializeConnection = false;
			shouldSerializeSelectCommand = false;
			shouldSerializeUpdateCommand = false;
			shouldSerializeInsertCommand = false;
			shouldSerializeDeleteCommand = false;
		}

		#endregion Deserialization constructors

		#region Methods

		/// <summary>
		/// Creates a DataAdapter for a SQLiteDataTable object.
		/// </summary>
		protected override void InitializeDataAdapter()
		{
            // The old adapter's table mappings are cleared before it is replaced. Its event
            // handlers are not detached here.
            if (dataAdapter != null)
            {
                dataAdapter.TableMappings.Clear();
            }

			// The adapter, the command builder and the row events are wired before the base setup
			// runs, so the base sees a complete adapter.
			dataAdapter = new SQLiteDataAdapter();
			dataAdapter.SelectCommand = currenSelectCommand;
			commandBuilder = new SQLiteCommandBuilder((SQLiteDataAdapter)dataAdapter);

			((SQLiteDataAdapter)dataAdapter).RowUpdated += new SQLiteRowUpdatedEventHandler(OnRowUpdated);
			((SQLiteDataAdapter)dataAdapter).RowUpdating += new SQLiteRowUpdatingEventHandler(OnRowUpdating);

			base.InitializeDataAdapter();

		}

		/// <summary>
		/// Forwards the adapter's event to handlers attached to this table. Nothing runs when there
		/// are none.
		/// </summary>
		private void OnRowUpdating(object sender, SQLiteRowUpdatingEventArgs e)
		{
			if (onRowUpdating != null)
				onRowUpdating(sender, e);
		}

		private void OnRowUpdated(object sender, SQLiteRowUpdatedEventArgs e)
		{
			if (onRowUpdated != null)
				onRowUpdated(sender, e);
		}

		/// <summary>
		/// Sets the owner control.
		/// </summary>
		/// <param name="control">The owner control.</param>
		protected override void SetOwner(object control)
		{
			base.SetOwner(control);
		}

		/// <summary>
		/// Retrieves information about the columns that would create that table.
		/// </summary>
		protected override void ConfigureSchema(bool throwDbException)
		{
			// A missing schema is an error only when the caller asks for one. Otherwise the table
			// is left unchanged and no columns, key or constraints are built.
			DataTable schemaTable = GetSchemaTable();
			SQLiteDataReader SQLiteReader = reader as SQLiteDataReader;
			if (schemaTable == null)
			{
				if (throwDbException)
					throw new ArgumentNullException("schemaTable");
				return;
			}
			// With a live SQLite reader, columns and key data come from the reader's schema rows.
			// Without one, the adapter's FillSchema is used instead.
			if (SQLiteReader != null)
			{
				// A fresh table is built on every call, so mappings from an earlier query never
				// leak into this one. FillRow relies on it being filled here before any row is
				// read.
				readerMappings = new Hashtable();
				SQLiteDataAdapter.MapAndCreateColumns(this, SQLiteReader, TableMapping,
                    ReturnProviderSpecificTypes, readerMappings);

						
				if (schemaTable != null)
				{
					//find and create the PK
					int count = schemaTable.Rows.Count;
					ArrayList keyColumns = new ArrayList();
					ArrayList uniqueColumns = new ArrayList();
					string tableName = null;
					for (int i = 0; i < count; i++)
					{
						// Each entry maps a reader ordinal to a table column index. A negative
						// index means the reader column has no table column, so it is skipped.
						int readerMapping = (int)readerMappings[i];

						if (readerMapping >= 0)
						{
							DataRow row = schemaTable.Rows[i];
							DataColumn column = Columns[readerMapping];
							string baseTableName = row[SchemaTableColumn.BaseTableName] as string;
							// The first mapped column fixes the table name. A null base table
							// marks a computed column. A query with one computed column, or with
							// columns from two base tables, gets an empty table name and no
							// primary key.
							if (tableName == null)
							{
								if (baseTableName == null)
								{
									// Expression
									tableName = "";
									// Once this is null it stays null for the rest of the loop, so
									// no later column can restore a primary key.
									keyColumns = null;
								}
								else
								{
									tableName = baseTableName;
								}
							}
							else if (baseTableName != null && tableName != baseTableName)
							{
								tableName = "";
								keyColumns = null;
							}
							if (keyColumns != null)
							{
								// Only a boolean true counts. DBNull or any other value leaves the
								// column out.
								object isKey = row[SchemaTableColumn.IsKey];
								if (isKey is Boolean && (bool)isKey)
									keyColumns.Add(column);
							}
							object isUnique = row[SchemaTableColumn.IsUnique];
							if (isUnique is Boolean && (bool)isUnique)
								uniqueColumns.Add(column);

							// These casts assume both schema cells hold booleans. A DBNull in
							// either cell throws InvalidCastException.
							column.ReadOnly = (bool)row[SchemaTableOptionalColumn.IsReadOnly] == true;
							column.AllowDBNull = (bool)row[SchemaTableColumn.AllowDBNull] == true;
						}
					}
					// With no flagged columns the existing PrimaryKey is kept rather than cleared.
					if (keyColumns != null && keyColumns.Count > 0)
					{
						this.PrimaryKey = (DataColumn[])keyColumns.ToArray(typeof(DataColumn));
					}

					// Unique constraints are added only while key detection is still active, that
					// is, for a single-base-table query.
					if (uniqueColumns != null && keyColumns != null && uniqueColumns.Count > 0)
					{
						UniqueConstraint uc = new UniqueConstraint((DataColumn[])uniqueColumns.ToArray(typeof(DataColumn)));
						bool found = false;
						// Equals is checked against each existing constraint so that repeated
						// schema loads do not add a duplicate. A duplicate would make
						// Constraints.Add throw.
						foreach (Constraint c in Constraints)
						{
							if (c.Equals(uc))
							{
								found = true;
								break;
							}
						}
						if (!found)
							Constraints.Add(uc);
					}
				}
				return;
			}
			((SQLiteDataAdapter)DataAdapter).FillSchema(this, SchemaType.Mapped);
		}

		/// <summary>
		/// Creates the where clause for a select command.
		/// </summary>
		/// <param name="selectCommand">The select command text.</param>
		/// <param name="where">The condition.</param>
		/// <returns>The select command text with the where clause.</returns>
		protected override string AddWhereClause(string selectCommand, string where)
		{
			// The condition is appended verbatim. This only works when selectCommand has no WHERE,
			// ORDER BY or similar trailing clause.
			return selectCommand + " WHERE " + where;
		}

		/// <summary>
		/// Gets the field value.
		/// </summary>
		/// <param name="row">The row.</param>
		/// <param name="rowIndex">Index of the row.</param>
		/// <param name="reader">The reader.</param>
		/// <param name="readerIndex">Index of the reader.</param>
		protected override void GetField(DataRow row, int rowIndex, System.Data.IDataReader reader, int readerIndex)
		{
			SQLiteDataReader SQLiteReader = (SQLiteDataReader)reader;
			object value;

            // Provider-specific values keep SQLite types such as SQLiteText. Otherwise the plain
            // CLR value is stored.
            if (returnProviderSpecificTypesInternal)
                value = SQLiteReader.GetProviderSpecificValue(readerIndex);
            else
                value = SQLiteReader.GetValue(readerIndex);

            // A reader column with no table column (-1) is skipped.
            if (rowIndex >= 0)
                row[rowIndex] = value;
		}

		/// <summary>
		/// Gets the field values.
		/// </summary>
		/// <param name="row">The row.</param>
		protected override void FillRow(DataRow row)
		{
			int count = reader.FieldCount;
			for (int i = 0; i < count; i++)
			{
				// A reader ordinal with no mapping entry is passed on as -1.
				object mapping = readerMappings[i];
				int columnIndex = -1;
				if (mapping != null)
					columnIndex = (int)mapping;
				GetField(row, columnIndex, reader, i);
			}
		}

		protected override void OnRowLoaded(DataRow row)
		{
		}

		protected override void OnRowFilling(DataRow row)
		{
		}

		/// <summary>
		/// Creates and returns an exact copy of this DataTable object.
		/// </summary>
		public override DataTable Clone()
		{
			// The cast requires the base Clone to produce a SQLiteDataTable.
			return (SQLiteDataTable)base.Clone();
		}

		protected override PropertyDescriptorCollection GetFilteredProperties(PropertyDescriptor[] listProperties)
		{
			if (listProperties == null || listProperties.Length == 0 || Columns.IndexOf(listProperties[0].Name) < 0)
				return base.GetFilteredProperties(listProperties);

			PropertyDescriptorCollection list = new PropertyDescriptorCollection(null);
			PropertyDescriptor prop = listProperties[0];
			DataRow row = null;
			for (int i = 0; i < Rows.Count; i++)
			{
				DataRow temp = Rows[i];
				if (temp.RowState != DataRowState.Deleted)
				{
					row = temp;
					break;
				}
			}

			if (row == null)
				return list;
			list.Clear();
			return list;
		}


		protected override object ReadPropertyValue(object owner, Type valueType, IEditableObject valueOwner, PropertyDescriptor prop)
		{
			return base.ReadPropertyValue(owner, valueType, valueOwner, prop);
		}


		protected override Type MapType(Type type)
		{
			return type;
		}

		protected override void OnInitNewRow(DataRow row)
		{
			base.OnInitNewRow(row);
		}


		protected override int FillPage(DbCommand command, int startRecord, int pageSize)
		{
			// The connection is opened only when it is closed. CloseConnection hands it back to
			// the reader, so closing the reader in finally returns the connection to its closed
			// state. A connection that was already open stays open.
			CommandBehavior behavior = CommandBehavior.Default;
			if (command.Connection != null && command.Connection.State == ConnectionState.Closed)
			{
				command.Connection.Open();
				behavior = CommandBehavior.CloseConnection;
			}
			// startRecord and pageSize are passed to the command so that only one page of rows is
			// read.
			// When no reader opens, the connection opened above is closed here.
			SQLiteDataReader reader = null;
			try
			{
				reader = ((SQLiteCommand)command).ExecutePageReader(behavior, startRecord, pageSize);
				return ((SQLiteDataAdapter)DataAdapter).FillTable(this, reader);
			}
			finally
			{
				if (reader != null)
					reader.Close();
				else if (behavior == CommandBehavior.CloseConnection)
					command.Connection.Close();
			}
		}

		protected override void AddColumnDescriptor(PropertyDescriptorCollection list, DataColumn column)
		{
			base.AddColumnDescriptor(list, column);
		}

		#endregion Methods

		#region Properties

		/// <summary>
		/// Provides access to the internal DataAdapter object.
		/// </summary>
		internal JallaRel.Common.DbDataAdapter DataAdapter
		{
			get
			{
				// Makes sure the adapter exists before it is returned, so callers never see null.
				CheckDataAdapterCreated();
				return this.dataAdapter;
			}
		}

		private void ResetTableMapping()
		{
			// Source and data set names become empty strings, the mapping's defaults, so
			// ShouldSerializeTableMapping skips the reset mapping.
			TableMapping.DataSetTable = "";
			TableMapping.SourceTable = "";
			TableMapping.ColumnMappings.Clear();
		}

		/// <summary>
		/// Gets or sets the connection.
		/// </summary>
		[TypeConverter("JallaRel.Common.Design.ParentTypeConverter, JallaRel.Data.Design")]
		[MergableProperty(false)]
		[Editor("JallaRel.SQLite.Design.SQLiteConnectionEditor, JallaRel.SQLite.Design", "System.Drawing.Design.UITypeEditor, System.Drawing")]
		[ResourceDescription("DbTable_Connection"), Category("Behavior"), RefreshProperties(RefreshProperties.Repaint)]
		public SQLiteConnection Connection
		{
			get
			{
				return (SQLiteConnection)base.Connection;
			}
			set
			{
				base.Connection = value;
			}
		}

		/// <summary>
		/// Gets or sets an SQL statement that's executed when you call the Fill method to retrieve the data.
		/// </summary>
		[MergableProperty(false)]
		[Editor("JallaRel.SQLite.Design.SQLiteDataTableSQLiteCommandEditor, JallaRel.SQLite.Design", "System.Drawing.Design.UITypeEditor, System.Drawing")]
		[TypeConverter("JallaRel.Common.Design.ParentTypeConverter, JallaRel.Data.Design")]
		[ResourceDescription("DbTable_SelectCommand"), Category("Fill"), RefreshProperties(RefreshProperties.Repaint)]
		public SQLiteCommand SelectCommand
		{
			get
			{
				return (SQLiteCommand)(base.SelectCommand);
			}
			set
			{
				base.SelectCommand = value;
			}
		}

		/// <summary>
		/// Gets or sets an SQL statement for SQLiteDataTable to insert new records in the database.
		/// <para/>
		/// The SQL statement can be automatically generated using the CommandBuilder or optionally, 
		/// set to <see langword="null"/> reference.
		/// </summary>
		[MergableProperty(false)]
		[Editor("JallaRel.SQLite.Design.SQLiteDataTableSQLiteCommandEditor, JallaRel.SQLite.Design", "System.Drawing.Design.UITypeEditor, System.Drawing")]
		[TypeConverter("JallaRel.Common.Design.ParentTypeConverter, JallaRel.Data.Design")]
		[ResourceDescription("DbTable_InsertCommand"), Category("Update"), RefreshProperties(RefreshProperties.Repaint)]
		public SQLiteCommand InsertCommand
		{
			get
			{
				return (SQLiteCommand)(base.InsertCommand);
			}
			set
			{
				base.InsertCommand = value;
			}
		}

		/// <summary>
		/// Gets or sets an SQL statement used by the Update method of SQLiteDataTable to update 
		/// a single data record in the database.
		/// <para/>
		/// The SQL statement can be automatically generated using the CommandBuilder or optionally, 
		/// set to <see langword="null"/> reference.
		/// </summary>
		/// <seealso cref="UpdateCommand"/>
		/// <seealso cref="SelectCommand"/>
		/// <seealso cref="DeleteCommand"/>
		[MergableProperty(false)]
		[TypeConverter("JallaRel.Common.Design.ParentTypeConverter, JallaRel.Data.Design")]
		[Editor("JallaRel.SQLite.Design.SQLiteDataTableSQLiteCommandEditor, JallaRel.SQLite.Design", "System.Drawing.Design.UITypeEditor, System.Drawing")]
		[ResourceDescription("DbTable_UpdateCommand"), Category("Update"), RefreshProperties(RefreshProperties.Repaint)]
		public SQLiteCommand UpdateCommand
		{
			get
			{
				return (SQLiteCommand)(base.UpdateCommand);
			}
			set
			{
				base.UpdateCommand = value;
			}
		}

		/// <summary>
		/// Specifies the SQLiteCommand used by the Update method of SQLiteDataTable to delete records 
		/// in the database that correspond to deleted rows in the DataSet.
		/// <para/>
		/// The Delete method is executed during the Update when a row is missing in the table.
		/// </summary>
		/// <seealso cref="UpdateCommand"/>
		/// <seealso cref="SelectCommand"/>
		/// <seealso cref="InsertCommand"/>
		[MergableProperty(false)]
		[TypeConverter("JallaRel.Common.Design.ParentTypeConverter, JallaRel.Data.Design")]
		[Editor("JallaRel.SQLite.Design.SQLiteDataTableSQLiteCommandEditor, JallaRel.SQLite.Design", "System.Drawing.Design.UITypeEditor, System.Drawing")]
		[ResourceDescription("DbTable_DeleteCommand"), Category("Update"), RefreshProperties(RefreshProperties.Repaint)]
		public SQLiteCommand DeleteCommand
		{
			get
			{
				return (SQLiteCommand)(base.DeleteCommand);
			}
			set
			{
				base.DeleteCommand = value;
			}
		}

		/// <summary>
		/// Provides a mapping between a source table and a DataTable.
		/// </summary>
		/// <remarks>
		/// This property is not used in the design mode.<para/>
		/// Using distinct mapping settings to each table can give incorrect results.<para/>
		/// Please use SQLiteTable component mapping settings instead.
		/// </remarks>
		[MergableProperty(false)]
		[Editor("JallaRel.SQLite.Design.SQLiteDataTableMappingEditor, JallaRel.SQLite.Design", "System.Drawing.Design.UITypeEditor, System.Drawing")]
		[TypeConverter("JallaRel.Common.Design.DataTableMappingConverter, JallaRel.Data.Design")]
		[ResourceDescription("DbTable_TableMapping"), Category("Mapping"),
		DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public DataTableMapping TableMapping
		{
			get
			{
				return base.TableMapping;
			}
		}
		#endregion Properties

		#region Events

		/// <summary>
		/// Adds and removes event handler for the RowUpdating event.
		/// </summary>
		/// <seealso cref="OnRowUpdating"/>
		[ResourceDescription("DbDataAdapter_RowUpdating")]
		public event SQLiteRowUpdatingEventHandler RowUpdating
		{
			add
			{
				onRowUpdating += value;
			}
			remove
			{
				onRowUpdating -= value;
			}
		}

		/// <summary>
		/// Adds and removes event handler for the RowUpdated event.
		/// </summary>
		/// <seealso cref="OnRowUpdated"/>
		[ResourceDescription("DbDataAdapter_RowUpdated")]
		public event SQLiteRowUpdatedEventHandler RowUpdated
		{
			add
			{
				onRowUpdated += value;
			}
			remove
			{
				onRowUpdated -= value;
			}
		}

		internal bool HasComplexFields
		{
			set
			{
				hasComplexFields = value;
			}
		}

		internal Hashtable ReaderMappings
		{
			get
			{
				return readerMappings;
			}
		}

        [ResourceDescription("DbDataTable_UpdatingTable")]
        [Category("Update")]
        [DefaultValue("")]
        [Editor("JallaRel.Common.Design.DbDataTableUpdatingTableEditor, JallaRel.Data.Design", "System.Drawing.Design.UITypeEditor, System.Drawing")]
        public string UpdatingTable
        {
            get
            {
                return base.UpdatingTable;
            }
            set
            {
                base.UpdatingTable = value;
            }
        }

        [ResourceDescription("DbDataTable_KeyFields")]
        [Category("Update")]
        [MergableProperty(false)]
        [Editor("JallaRel.SQLite.Design.SQLiteDataTableKeyFieldsEditor, JallaRel.SQLite.Design", "System.Drawing.Design.UITypeEditor, System.Drawing")]
        public string UpdatingKeyFields
        {
            get
            {
                return base.UpdatingKeyFields;
            }
            set
            {
                base.UpdatingKeyFields = value;
            }
        }

        [ResourceDescription("DbDataTable_UpdatingFields")]
        [Category("Update")]
        [Editor("JallaRel.SQLite.Design.SQLiteDataTableUpdatingFieldsEditor, JallaRel.SQLite.Design", "System.Drawing.Design.UITypeEditor, System.Drawing")]
        public string UpdatingFields
        {
            get
            {
                return base.UpdatingFields;
            }
            set
            {
                base.UpdatingFields = value;
            }
        }

        /// <summary>
        /// Hidden from designers and editors. Every read returns None and every write stores None,
        /// whatever value is assigned.
        /// </summary>
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public new RefreshRowMode RefreshMode
        {
            get
            {
                return RefreshRowMode.None;
            }
            set
            {
                base.RefreshMode = RefreshRowMode.None;
            }
        }

        /// <summary>
        /// Always empty. Any value written is replaced with an empty string.
        /// </summary>
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public new string RefreshingFields
        {
            get
            {
                return String.Empty;
            }
            set
            {
                base.RefreshingFields = String.Empty;
            }
        }

		#endregion
	}
}
