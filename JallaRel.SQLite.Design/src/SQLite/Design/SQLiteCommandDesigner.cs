/*
 * Design-time designer for SQLite commands. It supplies the SQLite editor form, data adapter,
 * connection helper and parameter prefixes to CommandDesignerBase, and on Initialize registers
 * change monitoring for SQLiteCommand's Connection property.
 */
using System;
using System.Reflection;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Windows.Forms;
using System.Data;
using System.Data.Common;

using JallaRel.Common.Design;

namespace JallaRel.SQLite.Design
{
  internal class SQLiteCommandDesigner : CommandDesignerBase
  {
    public SQLiteCommandDesigner() 
			: base()
    {
    }

    protected override object GetService(Type serviceType)
    {
      if (serviceType == typeof(JallaRel.Common.Design.ConnectionHelperService)) 
      {
        return new ConnectionHelper(this);
      }

      return base.GetService (serviceType);
    }

    protected override Form CreateEditorForm()
    {
      return new SQLiteCommandEditorForm();
    }

    protected override IDbDataAdapter CreateDataAdapter()
    {
      return new SQLiteDataAdapter();
    }

    public override void DescribeStoredProc(IDbCommand command)
    {
    }

		protected override char[] ParameterPrefixes
		{
			get
			{ 
				// A parameter name may begin with any of these four characters.
				return new char[] { ':', '?', '@', '$' };
			}
		}

    public override void Initialize (IComponent component)
    {
      base.Initialize (component);

      // DeclaredOnly limits the lookup to the Connection property declared on SQLiteCommand
      // itself.
      eventsId = ComponentEventMonitor.RegisterEvent (ccs, typeof(SQLiteCommand), true, new PropertyInfo[] { typeof(SQLiteCommand).GetProperty("Connection", BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public) });
      Common.Utils.DesignMode = true;
    }
  }
}
