using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.Windows.Forms;

namespace JallaRel.Common.Design
{
	/// <summary>
	/// Shows the rows that a table fills with its select command.
	/// </summary>
	public class DataPreviewForm : Form
	{
		internal readonly DataGridView grid = new DataGridView();
		private readonly DbDataTable table;

		public DataPreviewForm(DbDataTable table, ComponentDesigner designer)
		{
			this.table = table;
			Text = "Data Preview: " + table.TableName;
			ClientSize = new Size(520, 340);
			StartPosition = FormStartPosition.CenterParent;
			grid.ReadOnly = true;
			grid.SetBounds(8, 8, 504, 294);
			grid.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			Button refresh = new Button();
			refresh.Text = "Refresh";
			refresh.SetBounds(8, 308, 75, 24);
			refresh.Click += new EventHandler(OnRefresh);
			Button close = new Button();
			close.Text = "Close";
			close.DialogResult = DialogResult.Cancel;
			close.SetBounds(437, 308, 75, 24);
			close.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			Controls.AddRange(new Control[] { grid, refresh, close });
			CancelButton = close;
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			OnRefresh(this, e);
		}

		internal void OnRefresh(object sender, EventArgs e)
		{
			try
			{
				grid.DataSource = null;
				table.Fill();
				grid.DataSource = table;
			}
			catch (Exception ex)
			{
				MessageBox.Show(this, ex.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}
	}
}
