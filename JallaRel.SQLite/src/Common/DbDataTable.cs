using System;
using System.Collections;
using System.ComponentModel;
using System.Data;
using System.Data.Common;
using System.Runtime.Serialization;

namespace JallaRel.Common
{
	/// <summary>
	/// A table that fills itself from its SelectCommand and writes its changes back with Update.
	/// The provider's table creates the data adapter and the command builder that do the work.
	/// Without a connection of its own it uses the connection of its DbDataSet.
	/// </summary>
	[Serializable]
	public abstract class DbDataTable : DataTable
	{
		#region Fields

		protected JallaRel.Common.DbDataAdapter dataAdapter;
		protected DbCommandBuilder commandBuilder;
		protected DbCommand currenSelectCommand;

		/// <summary>
		/// The reader of the running Fill, null outside it.
		/// </summary>
		protected DbDataReader reader;

		/// <summary>
		/// Reader ordinals to table column ordinals for the running Fill; ConfigureSchema builds it.
		/// </summary>
		protected Hashtable readerMappings;

		/// <summary>
		/// ReturnProviderSpecificTypes as it was when the running Fill started.
		/// </summary>
		protected bool returnProviderSpecificTypesInternal;
		protected bool hasComplexFields;

		private DbConnection connection;
		private DbCommand insertCommand;
		private DbCommand updateCommand;
		private DbCommand deleteCommand;
		private DataTableMapping tableMapping = new DataTableMapping();
		private string updatingTable = "";
		private string updatingKeyFields = "";
		private string updatingFields = "";
		private string refreshingFields = "";
		private RefreshRowMode refreshMode = RefreshRowMode.None;
		private bool returnProviderSpecificTypes;
		private bool designTimeVisible = true;
		private bool active;
		private bool initializing;
		private bool activeOnEndInit;
		private object owner;

		#endregion Fields

		protected DbDataTable()
		{
		}

		protected DbDataTable(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}

		#region Overridables

		/// <summary>
		/// Runs after the override has created dataAdapter and commandBuilder: the adapter takes
		/// the table's mapping, so it is the first (and only) one the adapter knows.
		/// </summary>
		protected virtual void InitializeDataAdapter()
		{
			dataAdapter.TableMappings.Add(tableMapping);
		}

		/// <summary>
		/// Creates the columns of the running Fill, fills readerMappings and sets the key and the
		/// column rules from the result schema.
		/// </summary>
		protected abstract void ConfigureSchema(bool throwDbException);

		protected abstract string AddWhereClause(string selectCommand, string where);

		/// <summary>
		/// Stores the value of reader column readerIndex in row column rowIndex.
		/// </summary>
		protected abstract void GetField(DataRow row, int rowIndex, IDataReader reader, int readerIndex);

		/// <summary>
		/// Stores the values of the reader's current row in row.
		/// </summary>
		protected abstract void FillRow(DataRow row);

		protected abstract void OnRowFilling(DataRow row);

		protected abstract void OnRowLoaded(DataRow row);

		protected abstract Type MapType(Type type);

		/// <summary>
		/// Adds the rows pageSize rows from startRecord on of the command's result.
		/// </summary>
		protected abstract int FillPage(DbCommand command, int startRecord, int pageSize);

		/// <summary>
		/// Keeps the control that owns the table.
		/// </summary>
		protected virtual void SetOwner(object control)
		{
			owner = control;
		}

		/// <summary>
		/// The properties that a bound control sees for the rows, as the default view gives them.
		/// </summary>
		protected virtual PropertyDescriptorCollection GetFilteredProperties(PropertyDescriptor[] listProperties)
		{
			return ((ITypedList)DefaultView).GetItemProperties(listProperties);
		}

		protected virtual object ReadPropertyValue(object owner, Type valueType, IEditableObject valueOwner,
			PropertyDescriptor prop)
		{
			return prop.GetValue(owner);
		}

		protected virtual void OnInitNewRow(DataRow row)
		{
		}

		protected virtual void AddColumnDescriptor(PropertyDescriptorCollection list, DataColumn column)
		{
			list.Add(((ITypedList)DefaultView).GetItemProperties(null)[column.ColumnName]);
		}

		#endregion Overridables

		#region Methods

		protected void CheckDataAdapterCreated()
		{
			if (dataAdapter == null)
			{
				InitializeDataAdapter();
			}
		}

		/// <summary>
		/// The schema of the running Fill's reader. Outside a Fill the select command is run for its
		/// schema only; null when there is no select command.
		/// </summary>
		protected DataTable GetSchemaTable()
		{
			if (reader != null)
			{
				return reader.GetSchemaTable();
			}
			if (currenSelectCommand == null)
			{
				return null;
			}
			using (DbDataReader schemaReader = currenSelectCommand.ExecuteReader(
				CommandBehavior.SchemaOnly | CommandBehavior.KeyInfo))
			{
				return schemaReader.GetSchemaTable();
			}
		}

		/// <summary>
		/// Builds the columns, key and column rules from the select command's schema without reading
		/// rows. The designers reach it by reflection.
		/// </summary>
		protected void CreateColumns()
		{
			CheckDataAdapterCreated();
			DbConnection[] connections = SetConnections();
			try
			{
				ConfigureSchema(true);
			}
			finally
			{
				ResetConnections(connections);
			}
		}

		/// <summary>
		/// Replaces the rows with those of the select command. A closed connection is opened for the
		/// fill and closed again with the reader.
		/// </summary>
		public virtual int Fill()
		{
			Utils.CheckArgumentNull(currenSelectCommand, "SelectCommand");
			CheckDataAdapterCreated();
			DbConnection[] connections = SetConnections();
			try
			{
				CommandBehavior behavior = CommandBehavior.Default;
				if (currenSelectCommand.Connection != null &&
					currenSelectCommand.Connection.State == ConnectionState.Closed)
				{
					currenSelectCommand.Connection.Open();
					behavior = CommandBehavior.CloseConnection;
				}
				Clear();
				returnProviderSpecificTypesInternal = returnProviderSpecificTypes;
				int count = 0;
				try
				{
					reader = currenSelectCommand.ExecuteReader(behavior);
					ConfigureSchema(true);
					BeginLoadData();
					try
					{
						while (reader.Read())
						{
							DataRow row = NewRow();
							OnRowFilling(row);
							FillRow(row);
							Rows.Add(row);
							OnRowLoaded(row);
							count++;
						}
					}
					finally
					{
						EndLoadData();
					}
				}
				finally
				{
					// When no reader opens, the connection opened above is closed here.
					if (reader != null)
						reader.Close();
					else if (behavior == CommandBehavior.CloseConnection)
						currenSelectCommand.Connection.Close();
					reader = null;
				}
				AcceptChanges();
				return count;
			}
			finally
			{
				ResetConnections(connections);
			}
		}

		/// <summary>
		/// Writes the added, changed and deleted rows through the Insert, Update and Delete
		/// commands. A missing command is generated by the command builder from the select command,
		/// the updating table and the updating and key fields.
		/// </summary>
		public virtual int Update()
		{
			CheckDataAdapterCreated();
			commandBuilder.UpdatingTable = updatingTable;
			commandBuilder.KeyFields = updatingKeyFields;
			commandBuilder.UpdatingFields = updatingFields;
			commandBuilder.RefreshMode = refreshMode;
			commandBuilder.RefreshingFields = refreshingFields;
			dataAdapter.InsertCommand = insertCommand;
			dataAdapter.UpdateCommand = updateCommand;
			dataAdapter.DeleteCommand = deleteCommand;

			// The adapter finds the mapping by the table's name.
			string dataSetTable = tableMapping.DataSetTable;
			if (Utils.IsEmpty(dataSetTable))
			{
				tableMapping.DataSetTable = TableName;
			}
			DbConnection[] connections = SetConnections();
			try
			{
				return dataAdapter.Update(this);
			}
			finally
			{
				ResetConnections(connections);
				tableMapping.DataSetTable = dataSetTable;
			}
		}

		/// <summary>
		/// Gives the table's connection (or its data set's) to the commands that have none, and
		/// returns what they had.
		/// </summary>
		private DbConnection[] SetConnections()
		{
			DbConnection tableConnection = connection;
			if (tableConnection == null && DataSet is DbDataSet)
			{
				tableConnection = ((DbDataSet)DataSet).Connection;
			}
			DbCommand[] commands = Commands;
			DbConnection[] connections = new DbConnection[commands.Length];
			for (int i = 0; i < commands.Length; i++)
			{
				if (commands[i] != null)
				{
					connections[i] = commands[i].Connection;
					if (connections[i] == null)
					{
						commands[i].Connection = tableConnection;
					}
				}
			}
			return connections;
		}

		private void ResetConnections(DbConnection[] connections)
		{
			DbCommand[] commands = Commands;
			for (int i = 0; i < commands.Length; i++)
			{
				if (commands[i] != null && connections[i] == null)
				{
					commands[i].Connection = null;
				}
			}
		}

		private DbCommand[] Commands
		{
			get { return new DbCommand[] { currenSelectCommand, insertCommand, updateCommand, deleteCommand }; }
		}

		/// <summary>
		/// The copy has the columns (no rows) and the same connection, commands and settings.
		/// </summary>
		public override DataTable Clone()
		{
			DbDataTable clone = (DbDataTable)base.Clone();
			CopySettingsTo(clone);
			return clone;
		}

		/// <summary>
		/// Gives the table the connection, commands and settings of this one (a data set's Clone
		/// makes its tables without the table's Clone).
		/// </summary>
		internal void CopySettingsTo(DbDataTable clone)
		{
			clone.connection = connection;
			clone.currenSelectCommand = currenSelectCommand;
			clone.insertCommand = insertCommand;
			clone.updateCommand = updateCommand;
			clone.deleteCommand = deleteCommand;
			clone.updatingTable = updatingTable;
			clone.updatingKeyFields = updatingKeyFields;
			clone.updatingFields = updatingFields;
			clone.returnProviderSpecificTypes = returnProviderSpecificTypes;
		}

		/// <summary>
		/// Active set between BeginInit and EndInit takes effect at EndInit, when the other
		/// properties are in place.
		/// </summary>
		public override void BeginInit()
		{
			base.BeginInit();
			initializing = true;
			activeOnEndInit = active;
		}

		public override void EndInit()
		{
			base.EndInit();
			initializing = false;
			Active = activeOnEndInit;
		}

		#endregion Methods

		#region Properties

		public DbConnection Connection
		{
			get { return connection; }
			set { connection = value; }
		}

		public DbCommand SelectCommand
		{
			get { return currenSelectCommand; }
			set
			{
				currenSelectCommand = value;
				if (dataAdapter != null)
				{
					dataAdapter.SelectCommand = value;
				}
			}
		}

		public DbCommand InsertCommand
		{
			get { return insertCommand; }
			set { insertCommand = value; }
		}

		public DbCommand UpdateCommand
		{
			get { return updateCommand; }
			set { updateCommand = value; }
		}

		public DbCommand DeleteCommand
		{
			get { return deleteCommand; }
			set { deleteCommand = value; }
		}

		public DataTableMapping TableMapping
		{
			get { return tableMapping; }
		}

		public string UpdatingTable
		{
			get { return updatingTable; }
			set { updatingTable = value == null ? "" : value; }
		}

		public string UpdatingKeyFields
		{
			get { return updatingKeyFields; }
			set { updatingKeyFields = value == null ? "" : value; }
		}

		public string UpdatingFields
		{
			get { return updatingFields; }
			set { updatingFields = value == null ? "" : value; }
		}

		public RefreshRowMode RefreshMode
		{
			get { return refreshMode; }
			set { refreshMode = value; }
		}

		public string RefreshingFields
		{
			get { return refreshingFields; }
			set { refreshingFields = value == null ? "" : value; }
		}

		[DefaultValue(false)]
		public bool ReturnProviderSpecificTypes
		{
			get { return returnProviderSpecificTypes; }
			set { returnProviderSpecificTypes = value; }
		}

		/// <summary>
		/// Setting it fills the table; clearing it removes the rows.
		/// </summary>
		[DefaultValue(false)]
		public bool Active
		{
			get { return active; }
			set
			{
				if (initializing)
				{
					activeOnEndInit = value;
					return;
				}
				if (value && !active)
				{
					Fill();
				}
				else if (!value && active)
				{
					Clear();
				}
				active = value;
			}
		}

		[Browsable(false)]
		[DefaultValue(true)]
		public bool DesignTimeVisible
		{
			get { return designTimeVisible; }
			set { designTimeVisible = value; }
		}

		#endregion Properties
	}
}
