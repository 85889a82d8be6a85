using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing.Design;
using JallaRel.SQLite;

namespace JallaRel.Design.Example
{
	/// <summary>
	/// Does the designer host's part: puts the provider's components on a design surface, where
	/// each gets the designer its Designer attribute names, and lists what the designers offer.
	/// </summary>
	internal static class Program
	{
		private static int Main()
		{
			using (DesignSurface surface = new DesignSurface())
			{
				surface.BeginLoad(typeof(Root));
				IDesignerHost host = (IDesignerHost)surface.GetService(typeof(IDesignerHost));

				SQLiteCommand command = (SQLiteCommand)host.CreateComponent(typeof(SQLiteCommand), "command1");
				command.CommandText = "SELECT * FROM dept WHERE id = :id";
				Show(host, command);
				host.GetDesigner(command).Verbs[1].Invoke();
				Console.WriteLine("  'Create Data Adapter' added: " + host.Container.Components["command1Adapter"].GetType().Name);

				SQLiteDataTable table = (SQLiteDataTable)host.CreateComponent(typeof(SQLiteDataTable), "table1");
				Show(host, table);
				foreach (DesignerActionList list in ((ComponentDesigner)host.GetDesigner(table)).ActionLists)
					foreach (DesignerActionItem item in list.GetSortedActionItems())
						Console.WriteLine("  smart tag: " + item.DisplayName);

				ToolboxItem toolboxItem = (ToolboxItem)Activator.CreateInstance(
					typeof(SQLiteDataSet).Assembly.GetType("JallaRel.SQLite.SQLiteDataSetToolboxItem"));
				Show(host, toolboxItem.CreateComponents(host)[0]);

				// Preview Data and Create columns open the table's connection.
				table.Connection = new SQLiteConnection("Data Source=example.db");
				try
				{
					table.Connection.Open();
				}
				catch (SQLiteException e)
				{
					Console.WriteLine("Opening the table's connection: " + e.Message);
					Console.WriteLine("The licence check refuses here (no licence key exists), so Preview Data and Create columns stop there.");
					return 0;
				}
				return 1;
			}
		}

		private static void Show(IDesignerHost host, IComponent component)
		{
			IDesigner designer = host.GetDesigner(component);
			Console.WriteLine(component.Site.Name + " (" + component.GetType().Name + "): " + designer.GetType().FullName);
			foreach (DesignerVerb verb in designer.Verbs)
				Console.WriteLine("  verb: " + verb.Text);
		}
	}

	/// <summary>
	/// The designed root: a plain component with a root designer that has no view.
	/// </summary>
	[Designer(typeof(RootDesigner), typeof(IRootDesigner))]
	internal class Root : Component
	{
	}

	internal class RootDesigner : ComponentDesigner, IRootDesigner
	{
		ViewTechnology[] IRootDesigner.SupportedTechnologies
		{
			get { return new ViewTechnology[] { ViewTechnology.Default }; }
		}

		object IRootDesigner.GetView(ViewTechnology technology)
		{
			return null;
		}
	}
}
