namespace JallaRel.Common
{
	/// <summary>
	/// Kinds of statements a script tells apart.
	/// </summary>
	public enum SqlStatementType
	{
		/// <summary>
		/// Any statement.
		/// </summary>
		Any = 0
	}

	/// <summary>
	/// One statement of a script: its text and where it stands in the script. Offset and Length
	/// count characters; Line and Column start at 1.
	/// </summary>
	public sealed class SqlStatement
	{
		internal SqlStatement(int offset, int length, int line, int column, string text, SqlStatementType type)
		{
			Offset = offset;
			Length = length;
			Line = line;
			Column = column;
			Text = text;
			Type = type;
		}

		public int Offset { get; private set; }

		public int Length { get; private set; }

		public int Line { get; private set; }

		public int Column { get; private set; }

		public string Text { get; private set; }

		public SqlStatementType Type { get; private set; }
	}
}
