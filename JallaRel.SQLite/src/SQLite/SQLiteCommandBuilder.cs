/*
 * Adapts a generic command builder to SQLite. The builder quotes identifiers with double quotes,
 * names positional parameters "p0", "p1"… with a ":" prefix, and types each parameter from
 * schema-table columns. Adapter updates reach the base RowUpdatingHandler through a typed
 * forwarder. Refresh SQL, refreshing fields, refresh mode and a custom schema separator are all
 * disabled. The public Get*Command methods and DataAdapter cast the base builder's results to the
 * SQLite types, so the base must produce SQLiteCommand and SQLiteDataAdapter instances or the cast
 * throws InvalidCastException.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Data.Common;
using System.Text;
using System.Globalization;
using System.Security.Permissions;
using System.Security;
using JallaRel.Common;

namespace JallaRel.SQLite
{
    [Designer("JallaRel.Common.Design.CommandBuilderDesigner, JallaRel.Data.Design")]
    [ResourceDescription("DbCommandBuilder_Description")]
    public class SQLiteCommandBuilder : JallaRel.Common.DbCommandBuilder
    {
        /// <summary>
        /// QuoteIdentifier reads the first character of QuotePrefix and QuoteSuffix, and
        /// UnquoteIdentifier checks the whole prefix and suffix, so both must be set before
        /// identifiers are handled.
        /// </summary>
        public SQLiteCommandBuilder()
        {
            QuotePrefix = "\"";
            QuoteSuffix = "\"";
        }

        /// <summary>
        /// Chaining to this() sets the quote characters before the adapter is assigned.
        /// </summary>
        public SQLiteCommandBuilder(SQLiteDataAdapter adapter) : this()
        {
            DataAdapter = adapter;
        }

        /// <summary>
        /// Passes the adapter's typed event to the base handler.
        /// </summary>
        private void RowUpdatingHandler(object sender, SQLiteRowUpdatingEventArgs e)
        {
            base.RowUpdatingHandler(e);
        }

        /// <summary>
        /// This overload appends nothing. The other two overloads forward here with null fields, so
        /// no statement type gets refresh SQL.
        /// </summary>
        protected override void AddRefreshSql(IDbCommand command, string[] fields,
            bool useColumnsForParameterNames, StatementType statementType)
        {
            // No need to add refresh sql for SQLite
        }

        protected override void AddRefreshSql(IDbCommand command, 
            bool useColumnsForParameterNames, StatementType statementType)
        {
            AddRefreshSql(command, null, useColumnsForParameterNames, statementType);
        }

        protected override void AddRefreshSql(IDbCommand command, StatementType statementType)
        {
            AddRefreshSql(command, null, false, statementType);
        }

        /// <summary>
        /// The handler is removed when the argument is already base.DataAdapter and added
        /// otherwise, so the effect depends on whether the base changes DataAdapter before or after
        /// this call. A null adapter is ignored. Any adapter that is not a SQLiteDataAdapter makes
        /// the cast throw InvalidCastException.
        /// </summary>
        protected override void SetRowUpdatingHandler(System.Data.Common.DbDataAdapter adapter)
        {
            if (adapter != null)
            {
                if (adapter == base.DataAdapter)
                {
                    ((SQLiteDataAdapter)adapter).RowUpdating -= this.RowUpdatingHandler;
                }
                else
                {
                    ((SQLiteDataAdapter)adapter).RowUpdating += this.RowUpdatingHandler;
                }
            }
        }

        /// <summary>
        /// A schema row whose ProviderType holds a boxed int is cast straight to SQLiteType. Any
        /// other value, such as DBNull, falls through to the conversion from the row's DataType.
        /// </summary>
        protected override void ApplyParameterInfo(DbParameter parameter, DataRow datarow,
            StatementType statementType, bool whereClause)
        {
            SQLiteParameter p = (SQLiteParameter)parameter;
            object typeObject = datarow["ProviderType", DataRowVersion.Default];
            if (typeObject is int)
            {
                p.SQLiteType = (SQLiteType)typeObject;
                return;
            }

            // If the DataType lookup, the cast to Type or the conversion throws, the parameter's
            // SQLite type is reset rather than the error being raised.
            try
            {
                typeObject = datarow["DataType", DataRowVersion.Default];
                p.SQLiteType = SQLiteConvert.TypeToSqliteType((Type)typeObject);
            }
            catch
            {
                p.ResetSQLiteType();
            }
        }

        /// <summary>
        /// BaseCatalogName is overwritten with an empty string on every schema row. A null table
        /// from the base is returned as null.
        /// </summary>
        protected override DataTable GetSchemaTable(DbCommand sourceCommand)
        {
            DataTable dataTable = base.GetSchemaTable(sourceCommand);
            if (dataTable != null)
            {
                foreach (DataRow dataRow in dataTable.Rows)
                {
                    dataRow["BaseCatalogName"] = "";
                }
            }
            return dataTable;
        }

        /// <summary>
        /// Parameters are cleared and derived again only when ParameterCheck is false. Otherwise
        /// the existing collection is left as it is.
        /// </summary>
        public static void DeriveParameters(SQLiteCommand command)
        {
            if (command == null)
            {
                throw new ArgumentNullException();
            }

            if (!command.ParameterCheck)
            {
                command.Parameters.Clear();
                command.DeriveParameters();
            }
        }

        /// <summary>
        /// The quoted flag is ignored. Only the exact one-character string made of a double quote
        /// counts.
        /// </summary>
        protected override bool IsQuoteChar(string input, bool quoted)
        {
            return input == "\"";
        }

        /// <summary>
        /// Ordinal 3 gives "p3". GetParameterPlaceholder turns that into ":p3".
        /// </summary>
        protected override string GetParameterName(int parameterOrdinal)
        {
            return "p" + parameterOrdinal.ToString(CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// Named parameters pass through unchanged, with no prefix added or removed.
        /// </summary>
        protected override string GetParameterName(string parameterName)
        {
            return parameterName;
        }

        protected override string GetParameterPlaceholder(int parameterOrdinal)
        {
            return ":" + GetParameterName(parameterOrdinal);
        }

        /// <summary>
        /// Each dot-separated part is quoted on its own, with embedded quotes doubled: main.my"tab
        /// becomes "main"."my""tab". A part already quoted is kept as it is. Every part must be
        /// non-empty, because str[0] throws IndexOutOfRangeException for the empty part in "a..b".
        /// </summary>
        public override string QuoteIdentifier(string unquotedIdentifier)
        {
            Utils.CheckArgumentNull(unquotedIdentifier, "unquotedIdentifier");

            // An empty prefix, suffix or identifier returns the input unchanged, so an empty
            // string yields an empty string.
            if (Utils.IsEmpty(QuotePrefix) || Utils.IsEmpty(QuoteSuffix) || Utils.IsEmpty(unquotedIdentifier))
            {
                return unquotedIdentifier;
            }

            StringBuilder dstBuilder = new StringBuilder();
            string[] strs = unquotedIdentifier.Split('.');
            for (int i = 0; i < strs.Length; i++)
            {
                string str = strs[i];
                if (i > 0)
                {
                    dstBuilder.Append(".");
                }
                // Only the first character of QuotePrefix and QuoteSuffix is compared, so a part
                // counts as quoted when it starts and ends with a double quote.
                if ((str[0] != QuotePrefix[0] || str[str.Length - 1] != QuoteSuffix[0]))
                {
                    // When Quoted is false, parts that are not already quoted are appended bare,
                    // with no quote doubling.
                    if (Quoted)
                    {
                        dstBuilder.Append(QuotePrefix + strs[i].Replace("\"", "\"\"") + QuoteSuffix);
                    }
                    else
                    {
                        dstBuilder.Append(strs[i]);
                    }
                }
                else
                {
                    dstBuilder.Append(str);
                }
            }
            return dstBuilder.ToString();
        }

        /// <summary>
        /// When Quoted is true, the input must be at least two characters long and start and end
        /// with the quote strings. Otherwise ArgumentException is thrown.
        /// </summary>
        public override string UnquoteIdentifier(string quotedIdentifier)
        {
            Utils.CheckArgumentNull(quotedIdentifier, "quotedIdentifier");

            if (Quoted)
            {
                if (quotedIdentifier.Length < 2 || !quotedIdentifier.StartsWith(QuotePrefix) ||
                    !quotedIdentifier.EndsWith(QuoteSuffix))
                {
                    throw new ArgumentException(String.Format(ResourceStrings.GetString("IdentifierIsNotQuoted"), quotedIdentifier));
                }

                // One prefix and one suffix are stripped from the whole string, then doubled
                // quotes are halved. The input "my""tab" gives my"tab. A dotted "main"."t" gives
                // main"."t, because parts are not unquoted one by one.
                return quotedIdentifier.Substring(QuotePrefix.Length,
                    quotedIdentifier.Length - QuotePrefix.Length - QuoteSuffix.Length)
                    .Replace("\"\"", "\"");
            }

            return quotedIdentifier;
        }

        /// <summary>
        /// Each typed getter casts what the base builder generated to SQLiteCommand.
        /// </summary>
        public new SQLiteCommand GetInsertCommand()
        {
            return (SQLiteCommand)base.GetInsertCommand();
        }

        public new SQLiteCommand GetInsertCommand(bool useColumnsForParameterNames)
        {
            return (SQLiteCommand)base.GetInsertCommand(useColumnsForParameterNames);
        }

        public new SQLiteCommand GetInsertCommand(string[] fields,
            bool useColumnsForParameterNames)
        {
            return (SQLiteCommand)base.GetInsertCommand(fields, useColumnsForParameterNames);
        }

        /// <summary>
        /// Refresh commands are hidden from editors. AddRefreshSql adds nothing to them here.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public new SQLiteCommand GetRefreshCommand()
        {
            return (SQLiteCommand)base.GetRefreshCommand();
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public new SQLiteCommand GetRefreshCommand(bool useColumnsForParameterNames)
        {
            return (SQLiteCommand)base.GetRefreshCommand(useColumnsForParameterNames);
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public new SQLiteCommand GetRefreshCommand(string[] fields,
            bool useColumnsForParameterNames)
        {
            return (SQLiteCommand)base.GetRefreshCommand(fields, useColumnsForParameterNames);
        }

        public new SQLiteCommand GetUpdateCommand()
        {
            return (SQLiteCommand)base.GetUpdateCommand();
        }

        public new SQLiteCommand GetUpdateCommand(bool useColumnsForParameterNames)
        {
            return (SQLiteCommand)base.GetUpdateCommand(useColumnsForParameterNames);
        }

        public new SQLiteCommand GetUpdateCommand(string[] fields, bool useColumnsForParameterNames)
        {
            return (SQLiteCommand)base.GetUpdateCommand(fields, useColumnsForParameterNames);
        }

        public new SQLiteCommand GetDeleteCommand()
        {
            return (SQLiteCommand)base.GetDeleteCommand();
        }

        public new SQLiteCommand GetDeleteCommand(bool useColumnsForParameterNames)
        {
            return (SQLiteCommand)base.GetDeleteCommand(useColumnsForParameterNames);
        }

        /// <summary>
        /// The setter goes through base.DataAdapter. The getter casts the stored adapter back to
        /// SQLiteDataAdapter.
        /// </summary>
        [ResourceDescription("DbCommandBuilder_DataAdapter")]
        [DefaultValue(null)]
        public new SQLiteDataAdapter DataAdapter
        {
            get { return (SQLiteDataAdapter)base.DataAdapter; }
            set { base.DataAdapter = value; }
        }

        /// <summary>
        /// This property only adds a design-time editor. Storage stays in the base KeyFields.
        /// </summary>
        [Editor("JallaRel.SQLite.Design.SQLiteCommandBuilderUpdatingFieldsEditor, JallaRel.SQLite.Design",
         "System.Drawing.Design.UITypeEditor, System.Drawing")]
        public new string KeyFields
        {
            get { return base.KeyFields; }
            set { base.KeyFields = value; }
        }

        [Editor("JallaRel.Common.Design.CommandBuilderUpdatingTableEditor, JallaRel.SQLite.Design",
         "System.Drawing.Design.UITypeEditor, System.Drawing")]
        public new string UpdatingTable
        {
            get { return base.UpdatingTable; }
            set { base.UpdatingTable = value; }
        }

        /// <summary>
        /// The getter joins the field list with ";", or returns an empty string when the list is
        /// null.
        /// </summary>
        [Category("Update")]
        [ResourceDescription("DbCommandBuilder_UpdatingFields")]
        [MergableProperty(false)]
        [Editor("JallaRel.SQLite.Design.SQLiteCommandBuilderUpdatingFieldsEditor, JallaRel.SQLite.Design",
         "System.Drawing.Design.UITypeEditor, System.Drawing")]
        public override string UpdatingFields
        {
            get
            {
                if (updatingFieldsList == null)
                {
                    return string.Empty;
                }
                return string.Join(";", updatingFieldsList);
            }
            set
            {
                // Assigning the current joined value does nothing, so RefreshSchema runs only on a
                // real change. An empty value clears the list. Any other value is split with
                // double quote as the quote symbol.
                if (this.UpdatingFields != value)
                {
                    if (Utils.IsEmpty(value))
                    {
                        updatingFieldsList = null;
                    }
                    else
                    {
                        updatingFieldsList = Utils.SplitItems(value, QuoteSymbols);
                    }
                    RefreshSchema();
                }
            }
        }

        /// <summary>
        /// A new array is returned on each call, so callers cannot alter what later calls get.
        /// </summary>
        protected override char[] QuoteSymbols
        {
            get
            {
                return new char[] { '\"' };
            }
        }

        /// <summary>
        /// The separator is fixed at ".", and assigning it throws InvalidOperationException.
        /// </summary>
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public override string SchemaSeparator
        {
            get { return "."; }
            set { throw new InvalidOperationException(ResourceStrings.GetString("SchemaSeparatorNotSupported")); }
        }

        /// <summary>
        /// The getter always reports None. The setter ignores its value and stores None.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        [Browsable(false)]
        public RefreshRowMode RefreshMode
        {
            get { return RefreshRowMode.None; }
            set { refreshRowMode = RefreshRowMode.None; }
        }

        /// <summary>
        /// The getter always returns empty, and the setter stores empty whatever value is assigned.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        [Browsable(false)]
        public override string RefreshingFields
        {
            get { return string.Empty; }
            set { base.RefreshingFields = string.Empty; }
        }
    }
}
