using JallaRel.Common.Design;

namespace JallaRel.SQLite.Design
{
	/// <summary>
	/// The command editor for SQLite commands, whose parameter names begin with : ? @ or $.
	/// </summary>
	internal class SQLiteCommandEditorForm : CommandEditorForm
	{
		public SQLiteCommandEditorForm()
		{
			Text = "SQLiteCommand Editor";
			ParameterPrefixes = new char[] { ':', '?', '@', '$' };
		}
	}
}
