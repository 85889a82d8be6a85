using System;
using System.ComponentModel;
using System.Data;
using System.Data.Common;
using System.Text;

namespace JallaRel.Common
{
	/// <summary>
	/// The base of the provider's command builders. It narrows the schema the base builder works
	/// from: KeyFields chooses the key columns, UpdatingTable the one table written when the query
	/// joins several, and UpdatingFields the columns that are written. Field lists are separated by
	/// ';' and may quote a name.
	/// </summary>
	public abstract class DbCommandBuilder : System.Data.Common.DbCommandBuilder
	{
		private string keyFields = "";
		private string updatingTable = "";
		private string refreshingFields = "";
		private bool quoted = true;

		/// <summary>
		/// The columns written by INSERT and UPDATE; null writes every column the base allows.
		/// </summary>
		protected string[] updatingFieldsList;

		protected RefreshRowMode refreshRowMode = RefreshRowMode.None;

		protected DbCommandBuilder()
		{
		}

		/// <summary>
		/// Whether QuoteIdentifier and UnquoteIdentifier add and strip the quote strings.
		/// </summary>
		[DefaultValue(true)]
		public bool Quoted
		{
			get { return quoted; }
			set { quoted = value; }
		}

		/// <summary>
		/// Names the key columns of the WHERE clauses instead of the keys in the schema.
		/// </summary>
		[DefaultValue("")]
		public string KeyFields
		{
			get { return keyFields; }
			set
			{
				keyFields = value == null ? "" : value;
				RefreshSchema();
			}
		}

		/// <summary>
		/// The base table that the commands write; columns of other tables are left out.
		/// </summary>
		[DefaultValue("")]
		public string UpdatingTable
		{
			get { return updatingTable; }
			set
			{
				updatingTable = value == null ? "" : value;
				RefreshSchema();
			}
		}

		public abstract string UpdatingFields { get; set; }

		public RefreshRowMode RefreshMode
		{
			get { return refreshRowMode; }
			set { refreshRowMode = value; }
		}

		/// <summary>
		/// The columns GetRefreshCommand reads back; empty reads every column.
		/// </summary>
		[DefaultValue("")]
		public virtual string RefreshingFields
		{
			get { return refreshingFields; }
			set { refreshingFields = value == null ? "" : value; }
		}

		/// <summary>
		/// The characters that quote a name inside a field list.
		/// </summary>
		protected abstract char[] QuoteSymbols { get; }

		/// <summary>
		/// Whether input is a quote string of this builder: the opening one when quoted is set,
		/// else the closing one.
		/// </summary>
		protected abstract bool IsQuoteChar(string input, bool quoted);

		protected abstract void AddRefreshSql(IDbCommand command, string[] fields,
			bool useColumnsForParameterNames, StatementType statementType);

		protected abstract void AddRefreshSql(IDbCommand command, bool useColumnsForParameterNames,
			StatementType statementType);

		protected abstract void AddRefreshSql(IDbCommand command, StatementType statementType);

		/// <summary>
		/// The base schema with the builder's choices applied: IsKey follows KeyFields, rows of
		/// another table than UpdatingTable lose their base table (so the base builder skips them),
		/// and columns outside the updating fields become read-only.
		/// </summary>
		protected override DataTable GetSchemaTable(DbCommand sourceCommand)
		{
			DataTable schemaTable = base.GetSchemaTable(sourceCommand);
			if (schemaTable == null)
				return null;

			string[] keys = Utils.IsEmpty(keyFields) ? null : Utils.SplitItems(keyFields, QuoteSymbols);
			foreach (DataRow row in schemaTable.Rows)
			{
				string columnName = row[SchemaTableColumn.ColumnName] as string;
				if (!Utils.IsEmpty(updatingTable) &&
					!ContainsField(new string[] { updatingTable }, row[SchemaTableColumn.BaseTableName] as string))
				{
					row[SchemaTableColumn.BaseTableName] = DBNull.Value;
				}
				if (keys != null)
				{
					row[SchemaTableColumn.IsKey] = ContainsField(keys, columnName);
					row[SchemaTableColumn.IsUnique] = false;
				}
				if (updatingFieldsList != null && !ContainsField(updatingFieldsList, columnName))
					row[SchemaTableOptionalColumn.IsReadOnly] = true;
			}
			return schemaTable;
		}

		/// <summary>
		/// Whether a field list names the column, ignoring case; a quoted item is compared without
		/// its quotes.
		/// </summary>
		private bool ContainsField(string[] fields, string name)
		{
			if (name == null)
				return false;
			foreach (string field in fields)
			{
				string item = field;
				if (item.Length > 1 && IsQuoteChar(item.Substring(0, 1), true) &&
					IsQuoteChar(item.Substring(item.Length - 1), false))
				{
					item = item.Substring(1, item.Length - 2);
				}
				if (Utils.Compare(item, name, true))
					return true;
			}
			return false;
		}

		/// <summary>
		/// An INSERT that writes only the given fields (all when null).
		/// </summary>
		public DbCommand GetInsertCommand(string[] fields, bool useColumnsForParameterNames)
		{
			return GetCommandForFields(fields, useColumnsForParameterNames, StatementType.Insert);
		}

		/// <summary>
		/// An UPDATE that sets only the given fields (all when null).
		/// </summary>
		public DbCommand GetUpdateCommand(string[] fields, bool useColumnsForParameterNames)
		{
			return GetCommandForFields(fields, useColumnsForParameterNames, StatementType.Update);
		}

		/// <summary>
		/// The fields stand in for the updating fields while the command is built. The schema is
		/// read again before and after, so other commands keep the builder's own fields.
		/// </summary>
		private DbCommand GetCommandForFields(string[] fields, bool useColumnsForParameterNames,
			StatementType statementType)
		{
			string[] saved = updatingFieldsList;
			updatingFieldsList = fields;
			RefreshSchema();
			try
			{
				DbCommand command = statementType == StatementType.Insert ?
					GetInsertCommand(useColumnsForParameterNames) : GetUpdateCommand(useColumnsForParameterNames);
				AddRefreshSql(command, fields, useColumnsForParameterNames, statementType);
				return command;
			}
			finally
			{
				updatingFieldsList = saved;
				RefreshSchema();
			}
		}

		public DbCommand GetRefreshCommand()
		{
			return GetRefreshCommand(false);
		}

		public DbCommand GetRefreshCommand(bool useColumnsForParameterNames)
		{
			return GetRefreshCommand(Utils.IsEmpty(RefreshingFields) ? null :
				Utils.SplitItems(RefreshingFields, QuoteSymbols), useColumnsForParameterNames);
		}

		/// <summary>
		/// A SELECT that reads one row back by its key: the given fields (all when null) of the
		/// updating table, with one parameter for each key column.
		/// </summary>
		public DbCommand GetRefreshCommand(string[] fields, bool useColumnsForParameterNames)
		{
			DataTable schemaTable = GetSchemaTable(DataAdapter.SelectCommand);
			StringBuilder columns = new StringBuilder();
			StringBuilder where = new StringBuilder();
			string tableName = null;
			DbCommand command = InitializeCommand(null);
			foreach (DataRow row in schemaTable.Rows)
			{
				string baseTable = row[SchemaTableColumn.BaseTableName] as string;
				string baseColumn = row[SchemaTableColumn.BaseColumnName] as string;
				string columnName = row[SchemaTableColumn.ColumnName] as string;
				if (Utils.IsEmpty(baseTable) || Utils.IsEmpty(baseColumn))
					continue;
				if (tableName == null)
					tableName = baseTable;
				if (fields == null || ContainsField(fields, columnName))
				{
					columns.Append(columns.Length == 0 ? "" : ", ");
					columns.Append(QuoteIdentifier(baseColumn));
				}
				if (row[SchemaTableColumn.IsKey] is bool && (bool)row[SchemaTableColumn.IsKey])
				{
					int ordinal = command.Parameters.Count + 1;
					DbParameter parameter = command.CreateParameter();
					parameter.ParameterName = useColumnsForParameterNames ?
						GetParameterName(columnName) : GetParameterName(ordinal);
					parameter.SourceColumn = columnName;
					ApplyParameterInfo(parameter, row, StatementType.Select, true);
					command.Parameters.Add(parameter);
					where.Append(where.Length == 0 ? "" : " AND ");
					where.Append(QuoteIdentifier(baseColumn) + " = " + (useColumnsForParameterNames ?
						parameter.ParameterName : GetParameterPlaceholder(ordinal)));
				}
			}
			command.CommandText = "SELECT " + columns + " FROM " + QuoteIdentifier(tableName) +
				" WHERE " + where;
			return command;
		}
	}
}
