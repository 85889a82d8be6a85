namespace JallaRel.SQLite
{
  /// <summary>
  /// Special constant value encodings.
  /// </summary>
  class SQLiteConstants : JallaRel.Common.ResourceStrings
  {
    /// <summary>
    /// Invalid automatic vacuum setting.
    /// </summary>
    internal const string InvalidAutoVacuumKey = "InvalidAutoVacuum";

    /// <summary>
    /// Invalid locking mode.
    /// </summary>
    internal const string InvalidLockingKey = "InvalidLocking";

    /// <summary>
    /// Invalid synchronous setting.
    /// </summary>
    internal const string InvalidSynchronousKey = "InvalidSynchronous";

    /// <summary>
    /// Invalid temp store setting.
    /// </summary>
    internal const string InvalidTempStoreKey = "InvalidTempStore";

    /// <summary>
    /// Invalid DateTime conversion setting.
    /// </summary>
    internal const string InvalidDateTimeFormatKey = "InvalidDateTimeFormat";

    /// <summary>
    /// Type name "int16"
    /// </summary>
    internal const string Int16TypeName = "int16";

    /// <summary>
    /// Type name "int"
    /// </summary>
    internal const string IntTypeName = "int";

	/// <summary>
	/// Type name "int64"
	/// </summary>
	internal const string Int64TypeName = "int64";

    /// <summary>
    /// Type name "blob"
    /// </summary>
    internal const string BlobTypeName = "blob";

    /// <summary>
    /// Type name "datetime"
    /// </summary>
    internal const string DateTimeTypeName = "datetime";

    /// <summary>
    /// Type name "double"
    /// </summary>
    internal const string DoubleTypeName = "double";

    /// <summary>
    /// Type name "null"
    /// </summary>
    internal const string NullTypeName = "null";

    /// <summary>
    /// Type name "text"
    /// </summary>
    internal const string TextTypeName = "text";

    /// <summary>
    /// The parameter could not be found in the collection.
    /// </summary>
    internal const string ParameterMissingKey = "ParameterMissing";
  }
}
