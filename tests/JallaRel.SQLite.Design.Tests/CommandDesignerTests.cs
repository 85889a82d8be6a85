using System.Collections;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Windows.Forms;
using JallaRel.Common.Design;
using Xunit;

namespace JallaRel.SQLite.Design.Tests
{
	public class CommandDesignerTests
	{
		[Fact]
		public void EditorSetsTextAndDerivesTheParametersTheProviderReads()
		{
			const string text = "SELECT :a, ?1, @c, $d, ':x' FROM t WHERE e = :a -- :y";
			using (Surface surface = new Surface())
			{
				SQLiteCommand command = surface.Add(new SQLiteCommand(), "command1");
				ComponentDesigner designer = (ComponentDesigner)surface.Host.GetDesigner(command);
				Assert.IsType<SQLiteCommandDesigner>(designer);
				surface.Answer = form =>
				{
					SQLiteCommandEditorForm editor = Assert.IsType<SQLiteCommandEditorForm>(form);
					editor.textBox.Text = text;
					editor.OnDerive(null, null);
					editor.OnOk(null, null);
					return DialogResult.OK;
				};
				designer.Verbs[0].Invoke();

				Assert.Equal(text, command.CommandText);
				SQLiteCommand derived = new SQLiteCommand(text);
				SQLiteCommandBuilder.DeriveParameters(derived);
				Assert.Equal(Names(derived.Parameters), Names(command.Parameters));
				Assert.Equal(new[] { "a", "1", "c", "d" }, Names(command.Parameters));
			}
		}

		[Fact]
		public void CreatesDataAdapterSelectingWithTheCommand()
		{
			using (Surface surface = new Surface())
			{
				SQLiteCommand command = surface.Add(new SQLiteCommand("SELECT 1"), "command1");
				ComponentDesigner designer = (ComponentDesigner)surface.Host.GetDesigner(command);
				designer.Verbs[1].Invoke();
				SQLiteDataAdapter adapter = Assert.IsType<SQLiteDataAdapter>(surface.ComponentContainer.Components["command1Adapter"]);
				Assert.Same(command, adapter.SelectCommand);
			}
		}

		static string[] Names(IList parameters)
		{
			string[] names = new string[parameters.Count];
			for (int i = 0; i < names.Length; i++)
				names[i] = ((System.Data.IDataParameter)parameters[i]).ParameterName;
			return names;
		}
	}
}
