using System;
using System.Collections;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Data.Common;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;

using JallaRel.Common.Design;

namespace JallaRel.Design
{
	/// <summary>
	/// Drop-down of connections: "(none)", the connections of the parent component type in the
	/// container, and "New...".
	/// </summary>
	public class DbConnectionEditor : UITypeEditor
	{
		protected Type parentComponentType;
		protected IServiceProvider serviceProvider;

		public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
		{
			return UITypeEditorEditStyle.DropDown;
		}

		public virtual ConnectionHelperService ConnectionHelperService
		{
			get { return null; }
		}

		protected virtual ArrayList GetValues(object instance)
		{
			ArrayList values = new ArrayList();
			values.Add("(none)");
			IDesignerHost host = serviceProvider == null ? null : (IDesignerHost)serviceProvider.GetService(typeof(IDesignerHost));
			if (host != null && parentComponentType != null)
			{
				foreach (IComponent component in host.Container.Components)
				{
					if (!parentComponentType.IsInstanceOfType(component))
						continue;
					DesignConnection connection = new DesignConnection();
					connection.ConnectionComponent = component;
					connection.Name = component.Site.Name;
					connection.SourceType = parentComponentType.FullName;
					DbConnection dbConnection = component as DbConnection;
					if (dbConnection != null)
						connection.ConnectionString = dbConnection.ConnectionString;
					values.Add(connection);
				}
			}
			values.Add("New...");
			return values;
		}

		/// <summary>
		/// Applies the picked item to the value; the data source's editor handles each item it lists.
		/// </summary>
		protected virtual void SetValue(ITypeDescriptorContext context, object listItem, ref object value)
		{
		}

		protected virtual string GetDisplayText(object value)
		{
			return value == null ? "" : value.ToString();
		}

		public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
		{
			serviceProvider = provider;
			IWindowsFormsEditorService service = provider == null ? null :
				(IWindowsFormsEditorService)provider.GetService(typeof(IWindowsFormsEditorService));
			if (service == null)
				return value;
			// A smart-tag list's property edits the list's component.
			object instance = context == null ? null : context.Instance;
			if (instance is DesignerActionList)
				instance = ((DesignerActionList)instance).Component;
			ArrayList values = GetValues(instance);
			ListBox list = new ListBox();
			list.Format += delegate(object sender, ListControlConvertEventArgs e) { e.Value = GetDisplayText(e.ListItem); };
			list.FormattingEnabled = true;
			list.Items.AddRange(values.ToArray());
			list.Click += delegate { service.CloseDropDown(); };
			service.DropDownControl(list);
			if (list.SelectedItem != null)
				SetValue(context, list.SelectedItem, ref value);
			return value;
		}
	}
}
