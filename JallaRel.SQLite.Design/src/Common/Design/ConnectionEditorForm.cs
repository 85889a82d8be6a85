using System;
using System.Drawing;
using System.Windows.Forms;

namespace JallaRel.Common.Design
{
	/// <summary>
	/// Edits a design connection's connection string.
	/// </summary>
	public class ConnectionEditorForm : Form
	{
		internal readonly TextBox connectionStringBox = new TextBox();
		private DesignConnection designConnection;
		private ConnectionHelperService helper;

		public ConnectionEditorForm()
		{
			Text = "Connection Editor";
			ClientSize = new Size(420, 90);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterParent;
			Label label = new Label();
			label.Text = "Connection string:";
			label.SetBounds(8, 10, 400, 16);
			connectionStringBox.SetBounds(8, 28, 404, 20);
			Button ok = new Button();
			ok.Text = "OK";
			ok.DialogResult = DialogResult.OK;
			ok.SetBounds(256, 58, 75, 24);
			ok.Click += new EventHandler(OnOk);
			Button cancel = new Button();
			cancel.Text = "Cancel";
			cancel.DialogResult = DialogResult.Cancel;
			cancel.SetBounds(337, 58, 75, 24);
			Controls.AddRange(new Control[] { label, connectionStringBox, ok, cancel });
			AcceptButton = ok;
			CancelButton = cancel;
		}

		public DesignConnection DesignConnection
		{
			get { return designConnection; }
			set
			{
				designConnection = value;
				connectionStringBox.Text = value == null ? "" : value.ConnectionString;
			}
		}

		public void SetConnectionHelper(ConnectionHelperService helper)
		{
			this.helper = helper;
		}

		/// <summary>
		/// The connection string typed here is held inline: a reference to a stored one ends.
		/// </summary>
		internal void OnOk(object sender, EventArgs e)
		{
			if (designConnection == null)
				return;
			designConnection.ConnectionString = connectionStringBox.Text;
			designConnection.PropertyReference = null;
			designConnection.StoredConnectionStringName = null;
			if (helper != null)
				designConnection.SourceType = helper.CreateConnection().GetType().FullName;
		}
	}
}
