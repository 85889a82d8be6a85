using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Data.Common;

using JallaRel.Common.Design;

namespace JallaRel.SQLite.Design
{
	/// <summary>
	/// SQLite connections at design time, for a designer or a site: new SQLite connections and
	/// the connection editor.
	/// </summary>
	internal class ConnectionHelper : ConnectionHelperService
	{
		public ConnectionHelper(ComponentDesigner designer)
			: this(designer.Component.Site, null)
		{
		}

		public ConnectionHelper(ISite site, IServiceProvider serviceProvider)
		{
		}

		public override ConnectionEditorForm CreateConnectionEditorForm(IServiceProvider provider)
		{
			ConnectionEditorForm form = new ConnectionEditorForm();
			form.SetConnectionHelper(this);
			return form;
		}

		public override DbConnection CreateConnection()
		{
			return new SQLiteConnection();
		}
	}
}
