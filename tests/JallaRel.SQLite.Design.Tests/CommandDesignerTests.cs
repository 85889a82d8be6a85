using System.Collections;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Windows.Forms;
using JallaRel.Common.Design;
using JallaRel.SQLite.Tests;
using Xunit;

namespace JallaRel.SQLite.Design.Tests
{
	public class CommandDesignerTests
	{
		[Fact]
		public void EditorSetsTextAndDerivesTheParametersTheProviderReads()
		{
			// One parameter of each prefix style. :a appears twice but yields one parameter. ':x'
			// is inside a string and :y is inside a comment, so neither counts.
			const string text = "SELECT :a, ?1, @c, $d, ':x' FROM t WHERE e = :a -- :y";
			using (Surface surface = new Surface())
			{
				SQLiteCommand command = surface.Add(new SQLiteCommand(), "command1");
				ComponentDesigner designer = (ComponentDesigner)surface.Host.GetDesigner(command);
				Assert.IsType<SQLiteCommandDesigner>(designer);
				// Answers the editor dialog that the first verb shows.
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
				// Names are kept without their prefixes, in order of first appearance.
				Assert.Equal(new[] { "a", "1", "c", "d" }, Names(command.Parameters));
			}
		}

		[Fact]
		public void EditorKeepsAPlainQuestionMarkParameterSoTheCommandRuns()
		{
			using (Surface surface = new Surface())
			{
				SQLiteCommand command = surface.Add(new SQLiteCommand("SELECT name FROM planet WHERE moons > ?",
					TestConnections.OpenNew("CREATE TABLE planet (name TEXT, moons INT)", "INSERT INTO planet VALUES ('Earth', 1), ('Mars', 2)")), "command1");
				surface.Answer = form =>
				{
					SQLiteCommandEditorForm editor = (SQLiteCommandEditorForm)form;
					editor.OnDerive(null, null);
					editor.parametersGrid.Rows[0].Cells[1].Value = 1;
					editor.OnOk(null, null);
					return DialogResult.OK;
				};
				((ComponentDesigner)surface.Host.GetDesigner(command)).Verbs[0].Invoke();

				// A plain ? yields one parameter with an empty name. Its value 1 leaves only Mars,
				// which has 2 moons.
				Assert.Equal("", Assert.Single(Names(command.Parameters)));
				Assert.Equal("Mars", command.ExecuteScalar());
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
				// The adapter is named after the command, with Adapter appended.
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
