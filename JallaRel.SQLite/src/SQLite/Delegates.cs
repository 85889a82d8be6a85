using System;

namespace JallaRel.SQLite
{
	/// <summary>
	/// Represents a method that handles the <see cref="SQLiteRowUpdatingEventArgs">RowUpdate</see> event.
	/// </summary>
	public delegate void SQLiteRowUpdatedEventHandler(Object sender, SQLiteRowUpdatedEventArgs e);

	/// <summary>
	/// Represents a method that handles the <see cref="SQLiteRowUpdatingEventArgs">RowUpdating</see> event.
	/// </summary>
	public delegate void SQLiteRowUpdatingEventHandler(Object sender, SQLiteRowUpdatingEventArgs e);

	///<summary>
	/// Represents a method that handles the <see cref="SQLiteErrorEventArgs">SQLiteErrorCallback</see> event.
	/// </summary>
	public delegate void SQLiteErrorEventHandler(Object sender, SQLiteErrorEventArgs e);
}
