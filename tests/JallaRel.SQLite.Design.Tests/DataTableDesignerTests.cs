using System.ComponentModel;
using System.ComponentModel.Design;
using System.Linq;
using System.Windows.Forms;
using JallaRel.Common.Design;
using JallaRel.SQLite.Tests;
using Xunit;

namespace JallaRel.SQLite.Design.Tests
{
	public class DataTableDesignerTests
	{
		/// <summary>
		/// A sited table with a connection and a select over a two-row dept table. Nothing fills it
		/// here, so its Rows stay empty.
		/// </summary>
		static SQLiteDataTable NewTable(Surface surface)
		{
			SQLiteConnection connection = TestConnections.OpenNew(
				"CREATE TABLE dept (id INTEGER PRIMARY KEY, name TEXT)",
				"INSERT INTO dept VALUES (1, 'Sales')", "INSERT INTO dept VALUES (2, 'Research')");
			SQLiteDataTable table = surface.Add(new SQLiteDataTable(), "table1");
			table.Connection = connection;
			table.SelectCommand = new SQLiteCommand("SELECT * FROM dept", connection);
			return table;
		}

		static DesignerVerb Verb(IDesigner designer, string text)
		{
			// Single throws when no verb, or more than one verb, has this text, so a renamed or
			// duplicated verb fails the test here.
			return designer.Verbs.Cast<DesignerVerb>().Single(v => v.Text == text);
		}

		[Fact]
		public void VerbsAndSmartTagList()
		{
			using (Surface surface = new Surface())
			{
				SQLiteDataTable table = surface.Add(new SQLiteDataTable(), "table1");
				ComponentDesigner designer = (ComponentDesigner)surface.Host.GetDesigner(table);
				Assert.IsType<SQLiteDataTableDesigner>(designer);
				Assert.Equal(new[] { "Configure Data Table...", "Preview Data...", "Create columns" },
					designer.Verbs.Cast<DesignerVerb>().Select(v => v.Text));
				DesignerActionItemCollection items = designer.ActionLists[0].GetSortedActionItems();
				Assert.Equal(new[] { "Connection", "Active", "Configure Data Table...", "Preview Data...", "Create columns" },
					items.Cast<DesignerActionItem>().Select(i => i.DisplayName));
				// Once the table is hidden at design time, its designer offers no verbs at all.
				table.DesignTimeVisible = false;
				Assert.Empty(designer.Verbs);
			}
		}

		[Fact]
		public void PreviewShowsTheRowsTheTableFills()
		{
			using (Surface surface = new Surface())
			{
				SQLiteDataTable table = NewTable(surface);
				int rows = -1;
				// The answer is set up before the verb runs, because the preview shows its form
				// modally and blocks until the timer answers it.
				Surface.AnswerModal<DataPreviewForm>(form =>
				{
					rows = ((System.Data.DataTable)form.grid.DataSource).Rows.Count;
					return DialogResult.Cancel;
				});
				Verb(surface.Host.GetDesigner(table), "Preview Data...").Invoke();
				Assert.Equal(2, rows);
				// The preview fills a DataTable of its own. The designed table keeps none of the
				// two rows.
				Assert.Equal(0, table.Rows.Count);
			}
		}

		[Fact]
		public void CreateColumnsMakesSitedColumnsFromTheSelect()
		{
			using (Surface surface = new Surface())
			{
				SQLiteDataTable table = NewTable(surface);
				Verb(surface.Host.GetDesigner(table), "Create columns").Invoke();
				Assert.Equal(new[] { "id", "name" }, table.Columns.Cast<System.Data.DataColumn>().Select(c => c.ColumnName));
				// Each created column is sited under the table's name, an underscore and the
				// column name, e.g. table1_name.
				Assert.Same(table.Columns["name"], surface.ComponentContainer.Components["table1_name"]);
			}
		}

		[Fact]
		public void ConfigureGivesTheTableAHiddenSelectCommandThatRemovalDestroys()
		{
			using (Surface surface = new Surface())
			{
				SQLiteDataTable table = surface.Add(new SQLiteDataTable(), "table1");
				Surface.AnswerModal<SQLiteCommandEditorForm>(form =>
				{
					form.textBox.Text = "SELECT * FROM dept";
					form.OnOk(null, null);
					return DialogResult.OK;
				});
				Verb(surface.Host.GetDesigner(table), "Configure Data Table...").Invoke();
				SQLiteCommand command = table.SelectCommand;
				Assert.Equal("SELECT * FROM dept", command.CommandText);
				Assert.False(command.DesignTimeVisible);
				Assert.Same(command, surface.ComponentContainer.Components["table1_SelectCommand"]);

				// Destroying the table must also unsite and remove the hidden command it owns.
				surface.Host.DestroyComponent(table);
				Assert.Null(command.Site);
				Assert.Empty(surface.ComponentContainer.Components.Cast<IComponent>().OfType<SQLiteCommand>());
			}
		}
	}
}
