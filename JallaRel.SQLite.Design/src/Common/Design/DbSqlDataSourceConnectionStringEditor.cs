/*
 * Modal editor for a DbSqlDataSource's connection string. CreateForm binds a connection editor
 * form to the designer's shared DesignConnection, and GetValue then writes that connection back to
 * the data source and returns its ConnectionString. GetValue reads the _dataSource field that
 * CreateForm stores, so the two must be called in that order.
 */
using System.ComponentModel.Design;
using System.Windows.Forms;

using JallaRel.Design;
using JallaRel.Common.Web;

using SqlDataSource = System.Web.UI.WebControls.SqlDataSource;

namespace JallaRel.Common.Design
{
	internal class DbSqlDataSourceConnectionStringEditor : ModalEditor
	{
		DbSqlDataSource _dataSource;

        /// <summary>
        /// Expects a sited DbSqlDataSource. The cast and the Site lookup fail on anything else. The
        /// form edits the designer's shared design connection.
        /// </summary>
        protected override Form CreateForm(object instance)
		{
			_dataSource = (DbSqlDataSource)instance;

            IDesignerHost host = (IDesignerHost)_dataSource.Site.GetService(typeof(IDesignerHost));
            DataSourceDesignerBase designer = DataSourceDesignerBase.FromComponent(_dataSource);
            // The designer host is passed as the form's service provider.
            ConnectionEditorForm form = designer.ConnectionHelperService.CreateConnectionEditorForm(host);
            form.DesignConnection = designer.DesignConnection;

            return form;
		}

        protected override object GetValue()
		{
			DataSourceDesignerBase designer = DataSourceDesignerBase.FromComponent(_dataSource);

			designer.UpdateDesignConnection();
            DataSourceDesignerBase.RefreshDesignConnection(designer.DesignConnection);
            DataSourceDesignerBase.RefreshPropertyValues(_dataSource, designer.DesignConnection.StoredConnectionStringName);
			
			// Store connection string to data source.
			if (designer.DesignConnection.PropertyReference == null)
				_dataSource.ConnectionString = designer.DesignConnection.ConnectionString;

            DataSourceDesignerBase.RefreshSchema(_dataSource);

            // When the design connection uses a property reference, the data source's
            // ConnectionString is not reassigned, so the earlier value is returned.
            return _dataSource.ConnectionString;
		}
	}
}
