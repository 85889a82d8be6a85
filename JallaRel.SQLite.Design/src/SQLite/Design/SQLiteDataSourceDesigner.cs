/*
 * Supplies SQLite-specific objects to DataSourceDesignerBase. Each factory returns a new SQLite
 * command, parameter, connection, adapter or editor form per call; the command editors' CreateForm
 * uses GetConnection, GetCommand and GetForm. A nested form edits the data adapter under a given
 * container and adapter name. Parameter derivation and the connection helper are also overridden.
 */
using JallaRel.Common.Design;
using System;
using System.Data.Common;
using System.Windows.Forms;
using System.ComponentModel;
using System.Data.Design;
using System.ComponentModel.Design;
using System.Security.Permissions;
using EnvDTE;
using IComponent = System.ComponentModel.IComponent;
using System.Drawing.Design;
using System.Data.SqlTypes;
using JallaRel.Common;

namespace JallaRel.SQLite.Design
{
  /// <summary>
  /// Demand makes every caller on the stack need unmanaged-code permission under code access
  /// security.
  /// </summary>
  [SecurityPermission(SecurityAction.Demand, Flags = SecurityPermissionFlag.UnmanagedCode)]
  internal class SQLiteDataSourceDesigner : DataSourceDesignerBase
  {
    internal override DbCommand GetCommand()
    {
      return new SQLiteCommand ();
    }

    internal override DbParameter GetParameter()
    {
      return new SQLiteParameter();
    }

    internal override DbConnection GetConnection()
    {
      return new SQLiteConnection ();
    }

    internal override JallaRel.Common.DbDataAdapter GetAdapter()
    {
      return new SQLiteDataAdapter();
    }

    internal override CommandEditorForm GetForm()
    {
      return new SQLiteCommandEditorForm();
    }

    internal override DataAdapterEditorForm GetDataAdapterDesignerForm(IContainer components, string adapterName)
    {
      return new SourceDataAdapterEditorForm(components, adapterName);
    }

    private class SourceDataAdapterEditorForm : DataAdapterEditorFormBase
    {
      public SourceDataAdapterEditorForm(IContainer components, string adapterName): base(true)
      {
        // These are the values GetContainer and InitializeForm read, and they are assigned before
        // InitDataAdapter runs.
        this.components = components;
        this._adapterName = adapterName;
        this.InitDataAdapter();
      }

      protected override IContainer GetContainer()
      {
        return this.components;
      }

      protected override void InitializeForm()
      {
        base.Init();
  
        // Example: an adapter named "adapter1" gives the title "SQLiteDataSource Editor:
        // adapter1".
        this.Text = "SQLiteDataSource Editor: " + this._adapterName;
      }
    }

    /// <summary>
    /// Parameters are derived by the SQLite command builder only for the "JallaRel.SQLite" provider
    /// name; others fall back to the base.
    /// </summary>
    protected override void DeriveParameters(string providerName, DbCommand command)
    {
      if ( providerName == "JallaRel.SQLite" )
        SQLiteCommandBuilder.DeriveParameters ((SQLiteCommand)command);
      else 
        base.DeriveParameters (providerName,command);
    }

    public override JallaRel.Common.Design.ConnectionHelperService ConnectionHelperService
    {
      // Each read builds a new helper from the component's site.
      get { return new ConnectionHelper(this.Component.Site, null); }
    }
  }
}
