/*
 * Connection picker for a DbSqlDataSource's action list that keeps the designer's DesignConnection
 * and the data source's ConnectionString property in step. EditValue stores the data source in
 * _dataSource and hands the designer's DesignConnection to the base editor. GetValues, SetValue,
 * GetDisplayText and ConnectionHelperService all read that field, so EditValue or GetValues has to
 * run before them. SetValue handles the "(none)" and "New..." entries and picked DesignConnection
 * items itself, refreshing the connection, property values and schema after each, and passes any
 * other item to the base editor.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Diagnostics;
using System.Design;
using System.Windows.Forms;

using JallaRel.Design;

using SqlDataSource = System.Web.UI.WebControls.SqlDataSource;
using Debug = System.Diagnostics.Debug;

using JallaRel.Common.Web;

namespace JallaRel.Common.Design
{
    internal class DbSqlDataSourceConnectionActionListEditor : DbConnectionEditor
    {
        /// <summary>
        /// Set by EditValue and GetValues; ConnectionHelperService returns null while it is unset.
        /// </summary>
        DbSqlDataSource _dataSource;

        protected override ArrayList GetValues(object instance)
        {
            _dataSource = (DbSqlDataSource)instance;

            DataSourceDesignerBase designer = DataSourceDesignerBase.FromComponent(_dataSource);

            ArrayList values = base.GetValues(instance);

            // The current design connection is offered as an extra list item only when it holds a
            // literal connection string rather than a property reference.
            if (designer.DesignConnection.PropertyReference == null && 
                !string.IsNullOrEmpty(designer.DesignConnection.ConnectionString))
                values.Add(designer.DesignConnection);

            return values;
        }

        protected override void SetValue(ITypeDescriptorContext context, object listItem, ref object value)
        {
            // Replaces the connection type that EditValue set before calling the base editor.
            parentComponentType = typeof(DbSqlDataSource);

            DataSourceDesignerBase designer = DataSourceDesignerBase.FromComponent(_dataSource);
            DesignConnection designConnection = designer.DesignConnection;

            if (listItem is string && (string)listItem == "(none)")
            {
                // Store connection string to data source, clear other connection values.
                _dataSource.ConnectionString = "";

                // UpdateDesignConnection runs before the fields are cleared, and the refreshes run
                // after, so they see the emptied connection and a null stored connection string
                // name.
                designer.UpdateDesignConnection();
                designConnection.ConnectionString = "";
                designConnection.PropertyReference = null;
                designConnection.Name = "";
                designConnection.StoredConnectionStringName = null;
                DataSourceDesignerBase.RefreshDesignConnection(designConnection);
                DataSourceDesignerBase.RefreshPropertyValues((DbSqlDataSource)designer.Component, null);
                DataSourceDesignerBase.RefreshSchema(_dataSource);
            }
            else if (listItem is string && (string)listItem == "New...")
            {
                // The form is bound to the shared designConnection itself rather than a copy, and
                // it is disposed whether the dialog is accepted or not.
                ConnectionEditorForm form = ConnectionHelperService.CreateConnectionEditorForm(serviceProvider);
                form.SetConnectionHelper(this.ConnectionHelperService);
                form.DesignConnection = designConnection;

                if (form.ShowDialog() == DialogResult.OK)
                {
                    // Store connection string to data source.
                    _dataSource.ConnectionString = designConnection.ConnectionString;

                    DataSourceDesignerBase.RefreshPropertyValues((DbSqlDataSource)designer.Component, designConnection.StoredConnectionStringName);
                    DataSourceDesignerBase.RefreshDesignConnection(designConnection);
                    DataSourceDesignerBase.RefreshSchema(_dataSource);
                }
                form.Dispose();
            }
            else if (listItem is DesignConnection)
            {
                DesignConnection connection = listItem as DesignConnection;

                // ConnectionComponent is copied before UpdateDesignConnection and the other fields
                // after it, so those fields end up holding the picked item's values.
                designConnection.ConnectionComponent = connection.ConnectionComponent;

                designer.UpdateDesignConnection();

                designConnection.ConnectionString = connection.ConnectionString;
                designConnection.PropertyReference = connection.PropertyReference;
                designConnection.SourceType = connection.SourceType;
                designConnection.Name = connection.Name;
                designConnection.StoredConnectionStringName = connection.StoredConnectionStringName;

                DataSourceDesignerBase.RefreshDesignConnection(designConnection);
                DataSourceDesignerBase.RefreshPropertyValues((DbSqlDataSource)designer.Component, designConnection.StoredConnectionStringName);

                // Store connection string to data source.
                if (designConnection.PropertyReference == null)
                    _dataSource.ConnectionString = designConnection.ConnectionString;

                DataSourceDesignerBase.RefreshSchema(_dataSource);

                // The caller receives the connection component, not the DesignConnection wrapper.
                value = designConnection.ConnectionComponent;
            }
            else
            {
                // Other list items are handled by the base editor.
                base.SetValue(context, listItem, ref value);
            }
        }

        // Displayed text for connection component reference.
        protected override string GetDisplayText(object value)
        {
            DataSourceDesignerBase designer = DataSourceDesignerBase.FromComponent(_dataSource);

            // This is a reference comparison: only the designer's own DesignConnection instance is
            // shown with its ToString text.
            if (value == designer.DesignConnection)
                return designer.DesignConnection.ToString();

            return base.GetDisplayText(value);
        }

        // Invoke popup editor and select appropriate item to store. 
        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            // Any failure, including a null context or a wrong instance type, is reported in a
            // message box and gives the value back unchanged.
            try
            {
                if (context == null)
                    throw new ArgumentNullException("context");

                // _dataSource must be set before the next line, because ConnectionHelperService
                // returns null without it.
                _dataSource = (DbSqlDataSource)((DbSqlDataSourceActionList)context.Instance).Component;
                this.parentComponentType = this.ConnectionHelperService.CreateConnection().GetType();

                DesignConnection designConnection = DataSourceDesignerBase.FromComponent(
                    ((DbSqlDataSourceActionList)context.Instance).Component).DesignConnection;

                // The base editor starts from the designer's DesignConnection instead of the
                // incoming value; a DesignConnection result is unwrapped to its
                // ConnectionComponent, and other results pass through as they are.
                value = base.EditValue(context, provider, designConnection);

                if (value is DesignConnection)
                    return ((DesignConnection)value).ConnectionComponent;
                else
                    return value;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), "JallaRel", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return value;
            }
        }

        public override ConnectionHelperService ConnectionHelperService
        {
            get
            {
                if (_dataSource == null)
                    return null;

                // The designer is looked up again from the stored data source on every call.
                return DataSourceDesignerBase.FromComponent(this._dataSource).ConnectionHelperService;
            }
        }
    }
}
