using System.Data.Common;

namespace JallaRel.SQLite
{
	/// <summary>
	/// Stand-in that lets SQLiteScript compile until SQLiteConnection.cs comes into the build with
	/// its base classes; remove this file and its Compile line then.
	/// </summary>
	public abstract class SQLiteConnection : DbConnection
	{
	}
}
