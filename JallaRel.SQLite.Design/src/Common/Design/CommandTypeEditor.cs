/*
 * Design-time modal editors for the select, insert, update and delete commands of a
 * DbSqlDataSource. EditValue maps the edited property's display name to a StatementType held in
 * ActiveStatementType. Every helper reads that field to choose which command text, command type
 * and parameter collection to read or write. CreateForm builds a provider command through the data
 * source's designer, loads it with the stored values and hosts it in a command editor form. The
 * two concrete editors open that form on different tabs, and in GetValue they copy the edited
 * command back into the data source.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Data;
using System.Data.Common;
using System.Web.UI.WebControls;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.Data.SqlTypes;
using System.Globalization;
using JallaRel.Common.Design;
using JallaRel.Common;
using JallaRel.Common.Web;
using System.Web.UI;

namespace JallaRel.Common.Design
{
  /// <summary>
  /// Edits a statement's parameter collection. The form opens on the parameters tab, and the editor
  /// returns the data source's parameter collection for the active statement.
  /// </summary>
  internal class DbSqlDataSourceCommandParametersEditor : SqlDataSourceCommandEditor
  {
    protected override Form CreateForm(object instance)
    {
      // The cast assumes the designer's GetForm, called by the base CreateForm, returns a
      // CommandEditorForm; any other form type throws InvalidCastException.
      CommandEditorForm form = (CommandEditorForm)base.CreateForm(instance);
      form.SelectParametersTab();
      return form;
    }
    
    /// <summary>
    /// Copies parameters, command type and command text back together, so edits made on the other
    /// tab of the same form are kept. The returned collection is the one just written to.
    /// </summary>
    protected override object GetValue()
    {
      DataSourceDesignerBase designer = DataSourceDesignerBase.FromComponent(dataSource);
      IDbCommand command = (IDbCommand)((CommandEditorForm)form).Component;
      designer.CopyToParameterCollection(command.Parameters, GetParameters());
      // Converts the command's CommandType back to the data source's SqlDataSourceCommandType
      // before storing it.
      SetCommandType(DataSourceDesignerBase.GetCommandType(command.CommandType));
      SetCommandText(command.CommandText);
      return GetParameters();
    }
  }

  /// <summary>
  /// Edits a statement's command text, storing parameters and type as well. It also reports the
  /// data source as changed before returning the new text.
  /// </summary>
  internal class DbSqlDataSourceCommandTextEditor : SqlDataSourceCommandEditor
  {
    protected override Form CreateForm(object instance)
    {
      CommandEditorForm form = (CommandEditorForm)base.CreateForm(instance);
      form.SelectTextTab();
      return form;
    }
    
    protected override object GetValue()
    {
      DataSourceDesignerBase designer = DataSourceDesignerBase.FromComponent(dataSource);
      IDbCommand command = (IDbCommand)((CommandEditorForm)form).Component;
      designer.CopyToParameterCollection(command.Parameters, GetParameters());
      SetCommandType(DataSourceDesignerBase.GetCommandType(command.CommandType));
      SetCommandText(command.CommandText);
      // Passing null for member and values to OnComponentChanged reports a change to the component
      // as a whole rather than to one property.
      IComponentChangeService changeService = (IComponentChangeService)dataSource.Site.GetService(typeof(IComponentChangeService));
      if (changeService != null)
      {
        changeService.OnComponentChanged(dataSource, null, null, null);
      }
      // Reads the text back through the active statement, so the value returned is the one
      // SetCommandText just stored.
      return GetCommandText();
    }
  }
  
  internal abstract class SqlDataSourceCommandEditor : ModalEditor
  {    
    /// <summary>
    /// {0} receives the ActiveStatementType value.
    /// </summary>
    private const string StatementTypeNotSupported = "Statement type {0} not supported.";

    protected DbSqlDataSource dataSource;
    
    /// <summary>
    /// Set by EditValue and read by each Get/Set helper. Until EditValue assigns it, it holds
    /// Select, the zero value of StatementType.
    /// </summary>
    private StatementType ActiveStatementType;

    /// <summary>
    /// Each call builds a new connection and command from the data source's designer. The
    /// connection string, current text, parameters and command type of the active statement are
    /// loaded into the command before the form receives it as its Component.
    /// </summary>
    protected override Form CreateForm(object instance)
    {
      dataSource = (DbSqlDataSource)instance;

      DataSourceDesignerBase designer = DataSourceDesignerBase.FromComponent(dataSource);
      DbConnection connection = designer.GetConnection();
      connection.ConnectionString = dataSource.ConnectionString;
      DbCommand command = designer.GetCommand();
      
      command.CommandText = GetCommandText();
      command.Connection = connection;
      // Converts the web ParameterCollection entries into provider DbParameters on the command.
      designer.CopyToDbParameterCollection(GetParameters(), command.Parameters);

      command.CommandType = DataSourceDesignerBase.GetCommandType(GetCommandType());
      // Gives the command the data source's site, so it has the same design-time services.
      command.Site = dataSource.Site;

      CommandEditorForm form = designer.GetForm();
      form.InitializeForWebEnvironment();
      form.Component = command;
      return form;
    }
    
    /// <summary>
    /// Example: editing "UpdateParameters" or "UpdateQuery" both set Update, so either editor works
    /// on the update text, type and parameters. Any other display name throws
    /// InvalidOperationException before the base editor runs. A null context throws
    /// ArgumentNullException.
    /// </summary>
    public override object EditValue (ITypeDescriptorContext context, IServiceProvider provider, object value)
    {
      if (context == null)
      {
        throw new ArgumentNullException("context");
      }
      
      switch (context.PropertyDescriptor.DisplayName)
      {
        case "SelectParameters" :
        case "SelectQuery" :
          ActiveStatementType = System.Data.StatementType.Select;
          break;
        case "InsertParameters" :
        case "InsertQuery" :
          ActiveStatementType = System.Data.StatementType.Insert;
          break;
        case "UpdateParameters" :
        case "UpdateQuery" :
          ActiveStatementType = System.Data.StatementType.Update;
          break;
        case "DeleteParameters" :
        case "DeleteQuery" :
          ActiveStatementType = System.Data.StatementType.Delete;
          break;
        default:
          throw new InvalidOperationException("Invalid property name.");
      }

      return base.EditValue (context, provider, value);
    }
    
    protected string GetCommandText()
    {
      switch (this.ActiveStatementType)
      {
        case System.Data.StatementType.Select:
          return dataSource.SelectCommand;
        case System.Data.StatementType.Insert:
          return dataSource.InsertCommand;
        case System.Data.StatementType.Update:
          return dataSource.UpdateCommand;
        case System.Data.StatementType.Delete:
          return dataSource.DeleteCommand;
      }
      // Reached only for StatementType values outside the four handled, such as Batch.
      throw new NotSupportedException(string.Format(CultureInfo.InvariantCulture, StatementTypeNotSupported, this.ActiveStatementType));
    }

    protected void SetCommandText(string value)
    {
      switch (this.ActiveStatementType)
      {
        case System.Data.StatementType.Select:
          dataSource.SelectCommand = value;
          // Only the select case asks the designer to refresh its schema; the other three cases
          // just store the text.
          DataSourceDesignerBase.FromComponent(dataSource).RefreshSchema(true);
          return;
        case System.Data.StatementType.Insert:
          dataSource.InsertCommand = value;
          return;
        case System.Data.StatementType.Update:
          dataSource.UpdateCommand = value;
          return;
        case System.Data.StatementType.Delete:
          dataSource.DeleteCommand = value;
          return;
        default:
          throw new NotSupportedException(string.Format(CultureInfo.InvariantCulture, StatementTypeNotSupported, this.ActiveStatementType));
      }
    }

    protected SqlDataSourceCommandType GetCommandType()
    {
      switch (this.ActiveStatementType)
      {
        case System.Data.StatementType.Select:
          return dataSource.SelectCommandType;
        case System.Data.StatementType.Insert:
          return dataSource.InsertCommandType;
        case System.Data.StatementType.Update:
          return dataSource.UpdateCommandType;
        case System.Data.StatementType.Delete:
          return dataSource.DeleteCommandType;
        default:
          throw new NotSupportedException(string.Format(CultureInfo.InvariantCulture, StatementTypeNotSupported, this.ActiveStatementType));
      }
    }

    protected void SetCommandType(SqlDataSourceCommandType value)
    {
      switch (this.ActiveStatementType)
      {
        case System.Data.StatementType.Select:
          dataSource.SelectCommandType = value;
          return;
        case System.Data.StatementType.Insert:
          dataSource.InsertCommandType = value;
          return;
        case System.Data.StatementType.Update:
          dataSource.UpdateCommandType = value;
          return;
        case System.Data.StatementType.Delete:
          dataSource.DeleteCommandType = value;
          return;
        default:
          throw new NotSupportedException(string.Format(CultureInfo.InvariantCulture, StatementTypeNotSupported, this.ActiveStatementType));
      }
    }

    protected ParameterCollection GetParameters()
    {
      switch (this.ActiveStatementType)
      {
        case System.Data.StatementType.Select:
          return dataSource.SelectParameters;
        case System.Data.StatementType.Update:
          return dataSource.UpdateParameters;
        case System.Data.StatementType.Insert:
          return dataSource.InsertParameters;
        case System.Data.StatementType.Delete:
          return dataSource.DeleteParameters;
        default:
          throw new NotSupportedException(string.Format(CultureInfo.InvariantCulture, StatementTypeNotSupported, this.ActiveStatementType));
      }
    }
  }
}
