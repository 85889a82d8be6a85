namespace JallaRel.Common
{
	/// <summary>
	/// Whether a command builder or a table reads a row back after writing it. The SQLite classes
	/// pin it to None.
	/// </summary>
	public enum RefreshRowMode
	{
		None = 0
	}
}
