/*
 * An ASP.NET data source control for SQLite that republishes the provider name, connection string,
 * four command texts and four parameter collections of DbSqlDataSource with SQLite design-time
 * editors and defaults, and creates its own view. When paging is Auto and the select is plain
 * text, that view's OnSelecting registers a row count query over the unpaged text. It then
 * reparses the select to swap in the requested sort and add a LIMIT for the requested page, all
 * before the base handler runs. Auto paging on any other command type throws instead.
 */
using System;
using System.Drawing;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.ComponentModel;
using JallaRel.Common;
using JallaRel.Common.Web;
using JallaRel.SQLite;

namespace JallaRel.SQLite.Web
{
    [ToolboxBitmap(typeof(SQLiteDataSource))]
    [Description("Connect to SQLite database")]
    [Designer("JallaRel.SQLite.Design.SQLiteDataSourceDesigner, JallaRel.SQLite.Design")]
    public class SQLiteDataSource : DbSqlDataSource
    {
        /// <summary>
        /// Sets the same provider name that the ProviderName property declares as its DefaultValue,
        /// so the designer treats it as the default and does not write it to markup.
        /// </summary>
        public SQLiteDataSource() : base()
        {
            ProviderName = "JallaRel.SQLite";
        }

        public SQLiteDataSource(string connectionString, string selectCommand)
            : base(connectionString, selectCommand)
        {
            ProviderName = "JallaRel.SQLite";
        }

        /// <summary>
        /// Unlike the other two constructors, this one keeps whatever provider name the caller
        /// passes.
        /// </summary>
        public SQLiteDataSource(string providerName, string connectionString, string selectCommand)
            : base(providerName, connectionString, selectCommand)
        {
        }

        /// <summary>
        /// Overridden only to attach designer attributes; the getter and setter go straight to the
        /// base property.
        /// </summary>
        [Bindable(false)]
        [Browsable(true)]
        [Category("Data")]
        [DefaultValue("JallaRel.SQLite")]
        [PersistenceMode(PersistenceMode.Attribute)]
        public override string ProviderName
        {
            get { return base.ProviderName; }
            set { base.ProviderName = value; }
        }

        /// <summary>
        /// Same pass-through pattern as ProviderName, with a SQLite-specific editor for the cache
        /// dependency string.
        /// </summary>
        [Editor("JallaRel.SQLite.Design.SQLiteDataSourceSqlCacheDependencyEditor, " + 
            "JallaRel.SQLite.Design", "System.Drawing.Design.UITypeEditor, System.Drawing")]
        [DefaultValue("")]
        public override string SqlCacheDependency
        {
            get { return base.SqlCacheDependency; }
            set { base.SqlCacheDependency = value; }
        }

        /// <summary>
        /// Redeclared to give the command text a shared command editor and an empty default. The
        /// four command properties hold no state here and read and write the base values.
        /// </summary>
        [DefaultValue("")]
        [Editor("JallaRel.Common.Design.DbSqlDataSourceCommandTextEditor, JallaRel.SQLite.Design", 
          "System.Drawing.Design.UITypeEditor, System.Drawing")]
        public string SelectCommand
        {
            get { return base.SelectCommand; }
            set { base.SelectCommand = value; }
        }

        [DefaultValue("")]
        [Editor("JallaRel.Common.Design.DbSqlDataSourceCommandTextEditor, JallaRel.SQLite.Design",
          "System.Drawing.Design.UITypeEditor, System.Drawing")]
        public string UpdateCommand
        {
            get { return base.UpdateCommand; }
            set { base.UpdateCommand = value; }
        }

        [DefaultValue("")]
        [Editor("JallaRel.Common.Design.DbSqlDataSourceCommandTextEditor, JallaRel.SQLite.Design",
          "System.Drawing.Design.UITypeEditor, System.Drawing")]
        public string InsertCommand
        {
            get { return base.InsertCommand; }
            set { base.InsertCommand = value; }
        }

        [DefaultValue("")]
        [Editor("JallaRel.Common.Design.DbSqlDataSourceCommandTextEditor, JallaRel.SQLite.Design",
          "System.Drawing.Design.UITypeEditor, System.Drawing")]
        public string DeleteCommand
        {
            get { return base.DeleteCommand; }
            set { base.DeleteCommand = value; }
        }

        /// <summary>
        /// Get-only: markup fills the existing base collection as inner elements rather than
        /// replacing it.
        /// </summary>
        [Editor("JallaRel.Common.Design.DbSqlDataSourceCommandParametersEditor, JallaRel.SQLite.Design", 
          "System.Drawing.Design.UITypeEditor, System.Drawing")]
        [MergableProperty(false)]
        [PersistenceMode(PersistenceMode.InnerProperty)]
        public ParameterCollection SelectParameters
        {
            get { return base.SelectParameters; }
        }

        /// <summary>
        /// Follows the ShouldSerialize naming pattern of component serialization: an empty
        /// collection returns false, so no empty element is written. The three methods below do the
        /// same for their collections.
        /// </summary>
        private bool ShouldSerializeSelectParameters()
        {
            return SelectParameters.Count > 0;
        }

        [Editor("JallaRel.Common.Design.DbSqlDataSourceCommandParametersEditor, JallaRel.SQLite.Design",
          "System.Drawing.Design.UITypeEditor, System.Drawing")]
        [MergableProperty(false)]
        [PersistenceMode(PersistenceMode.InnerProperty)]
        public ParameterCollection UpdateParameters
        {
            get { return base.UpdateParameters; }
        }

        private bool ShouldSerializeUpdateParameters()
        {
            return UpdateParameters.Count > 0;
        }

        [Editor("JallaRel.Common.Design.DbSqlDataSourceCommandParametersEditor, JallaRel.SQLite.Design",
          "System.Drawing.Design.UITypeEditor, System.Drawing")]
        [MergableProperty(false)]
        [PersistenceMode(PersistenceMode.InnerProperty)]
        public ParameterCollection InsertParameters
        {
            get { return base.InsertParameters; }
        }

        private bool ShouldSerializeInsertParameters()
        {
            return InsertParameters.Count > 0;
        }

        [Editor("JallaRel.Common.Design.DbSqlDataSourceCommandParametersEditor, JallaRel.SQLite.Design",
          "System.Drawing.Design.UITypeEditor, System.Drawing")]
        [MergableProperty(false)]
        [PersistenceMode(PersistenceMode.InnerProperty)]
        public ParameterCollection DeleteParameters
        {
            get { return base.DeleteParameters; }
        }

        private bool ShouldSerializeDeleteParameters()
        {
            return DeleteParameters.Count > 0;
        }

        /// <summary>
        /// Pass-through to the base connection string, adding a connection string editor and an
        /// empty default.
        /// </summary>
        [DefaultValue("")]
        [Editor("JallaRel.Common.Design.DbSqlDataSourceConnectionStringEditor, JallaRel.SQLite.Design",
          "System.Drawing.Design.UITypeEditor, System.Drawing")]
        public override string ConnectionString
        {
            get { return base.ConnectionString; }
            set { base.ConnectionString = value; }
        }

        /// <summary>
        /// Returns the SQLite view so that every select goes through the paging and sort rewrite
        /// below; Context is the current request's HttpContext.
        /// </summary>
        protected override SqlDataSourceView CreateDataSourceView(string viewName)
        {
            return new SQLiteDataSourceView(this, viewName, Context);
        }

        #region SQLiteDataSourceView

        private class SQLiteDataSourceView : DbSqlDataSourceView
        {
            public SQLiteDataSourceView(DbSqlDataSource owner, string name, HttpContext context)
                : base(owner, name, context)
            {
            }

            /// <summary>
            /// Runs before the select command executes, so changes to args.Command here decide what
            /// SQL is sent.
            /// </summary>
            protected override void OnSelecting(SqlDataSourceSelectingEventArgs args)
            {
                if (Paging == DataPagingMode.Auto)
                {
                    if (SelectCommandType == SqlDataSourceCommandType.Text)
                    {
                        // The count query wraps the original, unpaged command text, so it must be
                        // built before that text is rewritten below. It then counts every matching
                        // row, not just the current page. It reuses the select command's
                        // connection and copies of its parameters.
                        SQLiteCommand countCommand = new SQLiteCommand(
                          "select count(*) from (" + args.Command.CommandText + ") a",
                          (SQLiteConnection)args.Command.Connection);
                        foreach (SQLiteParameter parameter in args.Command.Parameters)
                            countCommand.Parameters.Add((SQLiteParameter)parameter.Clone());
                        // Gives the count command to the base view, which can use it for the total
                        // row count needed for paging.
                        SetRecordCountCommand(countCommand);

                        // Parsed only after the count command has copied the original text, so the
                        // rewrite below does not change that count.
                        SQLiteSelectStatement selectStmt = SQLiteSelectStatement.Parse(args.Command.CommandText, ParserBehavior.All);

                        // A non-empty sort expression replaces the whole existing ORDER BY; an
                        // empty one leaves the command's own ordering in place.
                        if (!string.IsNullOrEmpty(args.Arguments.SortExpression))
                        {
                            selectStmt.OrderBy.Clear();
                            selectStmt.OrderBy.Add(args.Arguments.SortExpression, false);
                        }

                        // These values come from the bound control's page. For the third page of
                        // 10 rows it passes StartRowIndex 20 and MaximumRows 10; MaximumRows 0
                        // asks for no page, and the command keeps its own LIMIT.
                        if (args.Arguments.MaximumRows > 0)
                            selectStmt.Limit = new SQLiteSelectLimit(
                                args.Arguments.StartRowIndex,
                                args.Arguments.MaximumRows);

                        // Writes back the regenerated SQL, which may differ in form from the
                        // original text even when neither sort nor limit changed.
                        args.Command.CommandText = selectStmt.ToString();
                    }
                    else
                    {
                        // Only text can be parsed and rewritten, so other command types with auto
                        // paging fail here, and the base handler is not reached.
                        throw new NotSupportedException("Automatic server-side paging and " +
                            "sorting supported only for SqlDataSourceCommandType.Text.");
                    }
                }

                // Reached in every case except the throw above, and after the rewrite, so the base
                // handler sees the final command text.
                base.OnSelecting(args);
            }
        }

        #endregion
    }
}
