/*
 * Lets the property grid open a modal editor for a DbDataSet by passing the edit to the
 * DbDataSetDesigner that the data set's site designer host returns; the property value itself
 * always comes back unchanged.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Design;

using JallaRel.Common;
using JallaRel.Design;

namespace JallaRel.Common.Design
{
// Represents a ui type editor for DbDataSet tables
public class DbDataSetTablesEditor : UITypeEditor
{
	public DbDataSetTablesEditor() : base()
	{
	}

    public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context) 
	{
		// The modal style is used only when there is an instance to edit; otherwise the base style
		// applies.
		if (context != null && context.Instance != null)
			return UITypeEditorEditStyle.Modal;
		return base.GetEditStyle(context);
	}

    public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value) 
	{
		if (context != null && context.Instance != null && provider != null &&
			 context.Instance is DbDataSet)
		{
			DbDataSet  dbDataSet = (DbDataSet)context.Instance;
			// An unsited data set has no designer host, so no editor is opened.
			IDesignerHost host = dbDataSet.Site == null ? null : 
				(IDesignerHost)dbDataSet.Site.GetService(typeof(IDesignerHost));

			if (host != null)
			{
				DbDataSetDesigner designer = host.GetDesigner(dbDataSet) as DbDataSetDesigner;
				if (designer != null)
					designer.OnEditData(this, null);
			}
		}

		return value;
	}

	public override bool IsDropDownResizable
	{
		get
		{
			return true;
		}
	}
}
}
