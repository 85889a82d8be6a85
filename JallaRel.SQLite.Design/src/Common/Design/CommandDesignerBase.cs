using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Data;
using System.Windows.Forms;

namespace JallaRel.Common.Design
{
	/// <summary>
	/// Designer of a provider's command: its verbs edit the command in the provider's editor form
	/// and make a data adapter that selects with it.
	/// </summary>
	public abstract class CommandDesignerBase : CRComponentDesigner
	{
		protected int eventsId = -1;

		protected abstract Form CreateEditorForm();

		protected abstract IDbDataAdapter CreateDataAdapter();

		/// <summary>
		/// Fills a stored procedure command's parameters.
		/// </summary>
		public virtual void DescribeStoredProc(IDbCommand command)
		{
		}

		/// <summary>
		/// The characters that begin a parameter name in the command text.
		/// </summary>
		protected virtual char[] ParameterPrefixes
		{
			get { return new char[] { ':' }; }
		}

		protected override void CreateVerbs(DesignerVerbCollection verbs)
		{
			verbs.Add(new DesignerVerb("Command Editor...", new EventHandler(OnEditCommand)));
			verbs.Add(new DesignerVerb("Create Data Adapter", new EventHandler(CreateDataAdapterVerb)));
		}

		internal void OnEditCommand(object sender, EventArgs e)
		{
			IDbCommand command = (IDbCommand)Component;
			using (Form form = CreateEditorForm())
			{
				CommandEditorForm editor = form as CommandEditorForm;
				if (editor != null)
				{
					editor.ParameterPrefixes = ParameterPrefixes;
					if (command.CommandType == CommandType.StoredProcedure)
						DescribeStoredProc(command);
					editor.Component = command;
				}
				if (DesignTimeHelper.ShowDialog(Component.Site, form) == DialogResult.OK)
					ComponentChanged();
			}
		}

		/// <summary>
		/// Adds to the container a data adapter whose select command is this command.
		/// </summary>
		private void CreateDataAdapterVerb(object sender, EventArgs e)
		{
			OnCreateDataAdapter();
		}

		internal IDbDataAdapter OnCreateDataAdapter()
		{
			IDesignerHost host = (IDesignerHost)GetService(typeof(IDesignerHost));
			IDbDataAdapter adapter = CreateDataAdapter();
			adapter.SelectCommand = (IDbCommand)Component;
			if (host != null)
			{
				string hint = DesignTimeHelper.MakeValidIdentifier(Component.Site.Name + "Adapter");
				host.Container.Add((IComponent)adapter, DesignTimeHelper.CreateObjectName(host, hint, true));
			}
			return adapter;
		}
	}
}
