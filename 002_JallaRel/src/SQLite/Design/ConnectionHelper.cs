using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Data.Common;

using JallaRel.Common.Design;

namespace JallaRel.SQLite.Design
{
	/// <summary>
	/// SQLite connections at design time, for a designer or a site.
	/// </summary>
	internal class ConnectionHelper : ConnectionHelperService
	{
		private readonly IServiceProvider serviceProvider;

		public ConnectionHelper(ComponentDesigner designer)
			: this(designer.Component.Site, null)
		{
		}

		public ConnectionHelper(ISite site, IServiceProvider serviceProvider)
		{
			this.serviceProvider = serviceProvider != null ? serviceProvider : site;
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
