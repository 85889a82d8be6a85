using System;
using System.Collections;
using System.Data;
using System.Drawing;
using System.Windows.Forms;

namespace JallaRel.Common.Design
{
	/// <summary>
	/// Edits a command's text, type and parameters; OK writes them to the command.
	/// </summary>
	public class CommandEditorForm : Form
	{
		internal readonly TabControl tabs = new TabControl();
		internal readonly TabPage textPage = new TabPage("Command text");
		internal readonly TabPage parametersPage = new TabPage("Parameters");
		internal readonly TextBox textBox = new TextBox();
		internal readonly ComboBox typeBox = new ComboBox();
		internal readonly DataGridView parametersGrid = new DataGridView();
		internal readonly Button deriveButton = new Button();
		internal readonly Button okButton = new Button();
		private IDbCommand command;
		private char[] parameterPrefixes = new char[] { ':' };

		public CommandEditorForm()
		{
			Text = "Command Editor";
			ClientSize = new Size(480, 320);
			StartPosition = FormStartPosition.CenterParent;
			tabs.SetBounds(8, 8, 464, 270);
			tabs.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;

			textBox.Multiline = true;
			textBox.ScrollBars = ScrollBars.Both;
			textBox.SetBounds(4, 4, 448, 208);
			typeBox.DropDownStyle = ComboBoxStyle.DropDownList;
			typeBox.Items.AddRange(new object[] { CommandType.Text, CommandType.StoredProcedure, CommandType.TableDirect });
			typeBox.SelectedIndex = 0;
			typeBox.SetBounds(4, 216, 200, 20);
			textPage.Controls.AddRange(new Control[] { textBox, typeBox });

			parametersGrid.Columns.Add("Name", "Name");
			parametersGrid.Columns.Add("Value", "Value");
			parametersGrid.SetBounds(4, 4, 448, 208);
			deriveButton.Text = "Get parameters";
			deriveButton.SetBounds(4, 216, 120, 24);
			deriveButton.Click += new EventHandler(OnDerive);
			parametersPage.Controls.AddRange(new Control[] { parametersGrid, deriveButton });
			tabs.TabPages.AddRange(new TabPage[] { textPage, parametersPage });

			okButton.Text = "OK";
			okButton.DialogResult = DialogResult.OK;
			okButton.SetBounds(316, 288, 75, 24);
			okButton.Click += new EventHandler(OnOk);
			Button cancel = new Button();
			cancel.Text = "Cancel";
			cancel.DialogResult = DialogResult.Cancel;
			cancel.SetBounds(397, 288, 75, 24);
			Controls.AddRange(new Control[] { tabs, okButton, cancel });
			CancelButton = cancel;
		}

		/// <summary>
		/// The command edited (an IDbCommand).
		/// </summary>
		public object Component
		{
			get { return command; }
			set
			{
				command = (IDbCommand)value;
				textBox.Text = command.CommandText;
				typeBox.SelectedItem = command.CommandType;
				parametersGrid.Rows.Clear();
				foreach (IDataParameter parameter in command.Parameters)
					parametersGrid.Rows.Add(parameter.ParameterName, parameter.Value);
			}
		}

		/// <summary>
		/// The characters that begin a parameter name in the command text.
		/// </summary>
		public char[] ParameterPrefixes
		{
			get { return parameterPrefixes; }
			set { parameterPrefixes = value; }
		}

		public void SelectTextTab()
		{
			tabs.SelectedTab = textPage;
		}

		public void SelectParametersTab()
		{
			tabs.SelectedTab = parametersPage;
		}

		/// <summary>
		/// A web data source's commands are text or stored procedures only.
		/// </summary>
		public void InitializeForWebEnvironment()
		{
			typeBox.Items.Remove(CommandType.TableDirect);
		}

		/// <summary>
		/// The names in the text, in order and each once: a prefix and the letters, digits and
		/// underscores after it, outside quotes and comments. The names are given without prefix;
		/// each plain ? is an unnamed parameter, given as an empty name.
		/// </summary>
		public static ArrayList GetParameterNames(string sql, char[] prefixes)
		{
			ArrayList names = new ArrayList();
			for (int i = 0; i < sql.Length; i++)
			{
				char c = sql[i];
				int skipped = Utils.SkipQuoteOrComment(sql, i);
				if (skipped < 0)
					break;
				if (skipped > i)
					i = skipped;
				else if (Array.IndexOf(prefixes, c) >= 0)
				{
					int end = i + 1;
					while (end < sql.Length && (Char.IsLetterOrDigit(sql[end]) || sql[end] == '_'))
						end++;
					string name = sql.Substring(i + 1, end - i - 1);
					if (name.Length > 0 ? !names.Contains(name) : c == '?')
						names.Add(name);
					i = end - 1;
				}
			}
			return names;
		}

		/// <summary>
		/// Adds a row for each parameter of the text that the grid does not hold (one for each
		/// unnamed parameter).
		/// </summary>
		internal void OnDerive(object sender, EventArgs e)
		{
			ArrayList present = new ArrayList();
			foreach (DataGridViewRow row in parametersGrid.Rows)
				if (!row.IsNewRow)
					present.Add(Convert.ToString(row.Cells[0].Value));
			foreach (string name in GetParameterNames(textBox.Text, parameterPrefixes))
				if (present.Contains(name))
					present.Remove(name);
				else
					parametersGrid.Rows.Add(name, null);
		}

		/// <summary>
		/// Writes text, type and parameters to the command; a parameter kept by name keeps its
		/// other settings, an unnamed one is made anew.
		/// </summary>
		internal void OnOk(object sender, EventArgs e)
		{
			if (command == null)
				return;
			command.CommandText = textBox.Text;
			if (typeBox.SelectedItem != null)
				command.CommandType = (CommandType)typeBox.SelectedItem;
			Hashtable old = new Hashtable();
			foreach (IDataParameter parameter in command.Parameters)
				old[parameter.ParameterName] = parameter;
			command.Parameters.Clear();
			foreach (DataGridViewRow row in parametersGrid.Rows)
			{
				if (row.IsNewRow || row.Cells[0].Value == null)
					continue;
				string name = Convert.ToString(row.Cells[0].Value);
				IDataParameter parameter = name.Length > 0 ? (IDataParameter)old[name] : null;
				if (parameter == null)
				{
					parameter = command.CreateParameter();
					parameter.ParameterName = name;
				}
				parameter.Value = row.Cells[1].Value == null ? DBNull.Value : row.Cells[1].Value;
				command.Parameters.Add(parameter);
			}
		}
	}
}
