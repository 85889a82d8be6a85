using System.ComponentModel.Design;
using System.Data;
using System.Windows.Forms;

using JallaRel.Common;
using JallaRel.Common.Design;

namespace JallaRel.SQLite.Design
{
	/// <summary>
	/// Designer of SQLiteDataTable: configuring edits the table's select command in the SQLite
	/// command editor.
	/// </summary>
	internal class SQLiteDataTableDesigner : DbDataTableDesigner
	{
		protected override IDbCommand CreateCommand()
		{
			return new SQLiteCommand();
		}

		/// <summary>
		/// A table without a select command gets a hidden one on its connection, sited beside it.
		/// </summary>
		protected override Form CreateConfigurationForm(DbDataTable proxy, IDesignerHost host)
		{
			return SQLiteDataSetDesigner.CreateSelectCommandForm(proxy, host, CreateCommand());
		}
	}
}
