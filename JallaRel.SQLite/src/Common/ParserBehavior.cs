using System;

namespace JallaRel.Common
{
	/// <summary>
	/// An enumeration of possible parser behaviors.
	/// </summary>
	[Flags]
	public enum ParserBehavior : int
	{
		/// <summary>
		/// No parse behavior.
		/// </summary>
		None = 0,

		/// <summary>
		/// Parse the list of columns.
		/// </summary>
		Columns = 0x1,

		/// <summary>
		/// Parse the list of tables.
		/// </summary>
		Tables = 0x2,
		
		/// <summary>
		/// Parse the where clause.
		/// </summary>
		Where = 0x4,

		/// <summary>
		/// Parse the group by clause.
		/// </summary>
		GroupBy = 0x8,

		/// <summary>
		/// Parse the having clause.
		/// </summary>
		Having = 0x10,

		/// <summary>
		/// Parse the order by clause.
		/// </summary>
		OrderBy = 0x20,
		
		/// <summary>
		/// Parse the select statement completely.
		/// </summary>
		All = Columns | Tables | Where | GroupBy | Having | OrderBy

	}

}
