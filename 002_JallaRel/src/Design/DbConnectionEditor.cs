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
	/// container, and "New...", which makes one in the connection editor.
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
		/// "(none)" gives null, a listed connection its component, "New..." a new connection
		/// component with the connection string made in the editor.
		/// </summary>
		protected virtual void SetValue(ITypeDescriptorContext context, object listItem, ref object value)
		{
			if (listItem is string && (string)listItem == "(none)")
			{
				value = null;
			}
			else if (listItem is DesignConnection)
			{
				value = ((DesignConnection)listItem).ConnectionComponent;
			}
			else if (listItem is string && (string)listItem == "New..." && ConnectionHelperService != null)
			{
				DesignConnection connection = new DesignConnection();
				ConnectionEditorForm form = ConnectionHelperService.CreateConnectionEditorForm(serviceProvider);
				form.SetConnectionHelper(ConnectionHelperService);
				form.DesignConnection = connection;
				if (DesignTimeHelper.ShowDialog(serviceProvider, form) != DialogResult.OK)
					return;
				DbConnection dbConnection = ConnectionHelperService.CreateConnection();
				dbConnection.ConnectionString = connection.ConnectionString;
				IDesignerHost host = (IDesignerHost)serviceProvider.GetService(typeof(IDesignerHost));
				if (host != null)
					host.Container.Add(dbConnection, DesignTimeHelper.CreateObjectName(host, "connection", false));
				value = dbConnection;
			}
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
