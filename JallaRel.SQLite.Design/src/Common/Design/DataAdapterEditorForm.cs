using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;

namespace JallaRel.Common.Design
{
	/// <summary>
	/// Edits the texts of a data adapter's four commands.
	/// </summary>
	public class DataAdapterEditorForm : Form
	{
		internal readonly TextBox[] commandBoxes = new TextBox[4];
		protected IDbDataAdapter adapter;

		protected IDbCommand[] Commands
		{
			get { return new IDbCommand[] { adapter.SelectCommand, adapter.InsertCommand, adapter.UpdateCommand, adapter.DeleteCommand }; }
		}

		internal void OnOk(object sender, EventArgs e)
		{
			IDbCommand[] commands = Commands;
			for (int i = 0; i < commands.Length; i++)
				if (commands[i] != null)
					commands[i].CommandText = commandBoxes[i].Text;
		}
	}

	/// <summary>
	/// The data adapter editor on an adapter found by name in a container.
	/// </summary>
	public abstract class DataAdapterEditorFormBase : DataAdapterEditorForm
	{
		/// <summary>
		/// The IDE edition for which the data set designer offers its own Edit verb.
		/// </summary>
		public const string ExpressEdition = "Express";

		protected IContainer components;
		protected string _adapterName;
		private readonly bool web;

		protected DataAdapterEditorFormBase(bool web)
		{
			this.web = web;
		}

		protected abstract IContainer GetContainer();

		protected abstract void InitializeForm();

		/// <summary>
		/// Finds the adapter, lays the form out and shows the commands' texts.
		/// </summary>
		protected void InitDataAdapter()
		{
			adapter = (IDbDataAdapter)GetContainer().Components[_adapterName];
			InitializeForm();
			IDbCommand[] commands = Commands;
			for (int i = 0; i < commands.Length; i++)
			{
				commandBoxes[i].Text = commands[i] == null ? "" : commands[i].CommandText;
				commandBoxes[i].Enabled = commands[i] != null;
			}
		}

		protected void Init()
		{
			string[] names = { "Select", "Insert", "Update", "Delete" };
			ClientSize = new Size(480, 340);
			StartPosition = FormStartPosition.CenterParent;
			for (int i = 0; i < names.Length; i++)
			{
				Label label = new Label();
				label.Text = names[i] + (web ? " query:" : " command:");
				label.SetBounds(8, 8 + i * 76, 460, 16);
				commandBoxes[i] = new TextBox();
				commandBoxes[i].Multiline = true;
				commandBoxes[i].SetBounds(8, 26 + i * 76, 464, 52);
				Controls.Add(label);
				Controls.Add(commandBoxes[i]);
			}
			Button ok = new Button();
			ok.Text = "OK";
			ok.DialogResult = DialogResult.OK;
			ok.SetBounds(316, 310, 75, 24);
			ok.Click += new EventHandler(OnOk);
			Button cancel = new Button();
			cancel.Text = "Cancel";
			cancel.DialogResult = DialogResult.Cancel;
			cancel.SetBounds(397, 310, 75, 24);
			Controls.Add(ok);
			Controls.Add(cancel);
			AcceptButton = ok;
			CancelButton = cancel;
		}
	}
}
