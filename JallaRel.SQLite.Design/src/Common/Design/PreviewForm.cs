using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;

namespace JallaRel.Common.Design
{
	/// <summary>
	/// Shows a data set's tables; a provider table is filled by its select command when it is
	/// picked.
	/// </summary>
	public class PreviewForm : Form
	{
		internal readonly ComboBox tablesBox = new ComboBox();
		internal readonly DataGridView grid = new DataGridView();
		private readonly DataSet dataSet;

		public PreviewForm(IListSource source)
		{
			dataSet = (DataSet)source;
			Text = "Data Preview";
			ClientSize = new Size(520, 340);
			StartPosition = FormStartPosition.CenterParent;
			tablesBox.DropDownStyle = ComboBoxStyle.DropDownList;
			tablesBox.SetBounds(8, 8, 250, 20);
			tablesBox.SelectedIndexChanged += new EventHandler(OnTableSelected);
			grid.ReadOnly = true;
			grid.SetBounds(8, 36, 504, 266);
			grid.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			Button close = new Button();
			close.Text = "Close";
			close.DialogResult = DialogResult.Cancel;
			close.SetBounds(437, 308, 75, 24);
			close.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			Controls.AddRange(new Control[] { tablesBox, grid, close });
			CancelButton = close;
			foreach (DataTable table in dataSet.Tables)
				tablesBox.Items.Add(table.TableName);
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			if (tablesBox.Items.Count > 0)
				tablesBox.SelectedIndex = 0;
		}

		internal void OnTableSelected(object sender, EventArgs e)
		{
			DataTable table = dataSet.Tables[(string)tablesBox.SelectedItem];
			try
			{
				DbDataTable dbTable = table as DbDataTable;
				if (dbTable != null && dbTable.SelectCommand != null && dbTable.Rows.Count == 0)
					dbTable.Fill();
			}
			catch (Exception ex)
			{
				MessageBox.Show(this, ex.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
			grid.DataSource = table;
		}
	}
}
