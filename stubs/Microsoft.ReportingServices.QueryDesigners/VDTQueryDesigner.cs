// Stand-in: the report designer's VDTQueryDesigner (Microsoft.ReportingServices.QueryDesigners), the
// base of a query designer that the report designer shows for a dataset's command. The report
// designer and its visual query tools are not here: the text designer is a text box holding the
// query, the stored-procedure designer a box holding the name of the table or procedure.
using System.Windows.Forms;
using Microsoft.ReportingServices.DataProcessing;

namespace Microsoft.ReportingServices.QueryDesigners
{
	public abstract class VDTQueryDesigner : UserControl
	{
		protected IDbCommand m_command;

		/// <summary>
		/// The dataset's command, handed in by the report designer before InitializeQueryDesigner.
		/// </summary>
		public IDbCommand Command
		{
			get { return m_command; }
			set { m_command = value; }
		}

		/// <summary>
		/// Starts the designer that fits the command; false when none does.
		/// </summary>
		public abstract bool InitializeQueryDesigner();

		protected bool InitQueryDesigner()
		{
			return Start(new TextBox { Multiline = true });
		}

		protected bool InitializeStoredProcQueryDesigner()
		{
			return Start(new ComboBox());
		}

		private bool Start(Control editor)
		{
			Controls.Clear();
			editor.Dock = DockStyle.Fill;
			editor.Text = m_command.CommandText;
			Controls.Add(editor);
			return true;
		}
	}
}
