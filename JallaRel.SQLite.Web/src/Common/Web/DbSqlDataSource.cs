/*
 * Extends the ASP.NET SqlDataSource with a DataPagingMode setting that shows in the designer's
 * Data category. The setting is stored on the control's default view rather than on the control
 * itself, so the view's select logic can read it.
 */
using System;
using System.ComponentModel;
using System.Data.Common;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace JallaRel.Common.Web
{
    public class DbSqlDataSource : SqlDataSource
    {
        public DbSqlDataSource()
        {
        }

        public DbSqlDataSource(string connectionString, string selectCommand) : base(connectionString, selectCommand)
        {
        }

        public DbSqlDataSource(string providerName, string connectionString, string selectCommand) : base(providerName, connectionString, selectCommand)
        {
        }

        [Category("Data")]
        [Description("Determines how query data is paged on the database server.")]
        [DefaultValue(DataPagingMode.Disabled)]
        [Browsable(true)]
        [Bindable(false)]
        [PersistenceMode(PersistenceMode.Attribute)]
        public DataPagingMode DataPagingMode
        {
            // The value lives only in the view's Paging field. The default view is fetched by
            // empty name and must be a DbSqlDataSourceView, or the cast throws.
            get { return ((DbSqlDataSourceView) GetView(string.Empty)).Paging; }

            set { ((DbSqlDataSourceView) GetView(string.Empty)).Paging = value; }
        }
    }

    public enum DataPagingMode
    {
        Disabled,
        Auto,
        Manual
    }
}
