using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Data;
using System.Data.Common;
using System.Windows.Forms;

using JallaRel.Common;
using JallaRel.Common.Design;

namespace JallaRel.SQLite.Design
{
	/// <summary>
	/// Designer of SQLiteDataSet; a table of it is edited through its select command.
	/// </summary>
	internal class SQLiteDataSetDesigner : DbDataSetDesigner
	{
		protected override Type DataSetType
		{
			get { return typeof(SQLiteDataSet); }
		}

		protected override string ProviderPrefix
		{
			get { return "SQLite"; }
		}

		protected override Form CreateTableForm(DbDataTable table)
		{
			return CreateSelectCommandForm(table, (IDesignerHost)GetService(typeof(IDesignerHost)), new SQLiteCommand());
		}

		/// <summary>
		/// The command editor on the table's select command; a table without one gets the new
		/// command, hidden, on the table's connection and sited in the host.
		/// </summary>
		internal static Form CreateSelectCommandForm(DbDataTable table, IDesignerHost host, IDbCommand newCommand)
		{
			if (table.SelectCommand == null)
			{
				DbCommand command = (DbCommand)newCommand;
				command.DesignTimeVisible = false;
				command.Connection = table.Connection;
				if (host != null && table.Site != null)
					host.Container.Add(command, DesignTimeHelper.CreateObjectName(host,
						DesignTimeHelper.MakeValidIdentifier(table.Site.Name + "_SelectCommand"), true));
				table.SelectCommand = command;
			}
			SQLiteCommandEditorForm form = new SQLiteCommandEditorForm();
			form.Component = table.SelectCommand;
			return form;
		}
	}
}
