/*
 * Groups named string constants on a ResourceStrings subclass. Six of them hold the same text as
 * their own name, and eight hold lowercase type words.
 */
using JallaRel.Common;

namespace JallaRel.SQLite
{
	internal class SqlConstants : ResourceStrings
	{
		internal const string InvalidAutoVacuum = "InvalidAutoVacuum";
		internal const string InvalidLocking = "InvalidLocking";
		internal const string InvalidSynchronous = "InvalidSynchronous";
		internal const string InvalidTempStore = "InvalidTempStore";
		internal const string InvalidDateTimeFormat = "InvalidDateTimeFormat";
		/// <summary>
		/// These values are lowercase type words, unlike the name-valued constants before and after
		/// them.
		/// </summary>
		internal const string Int16Type = "int16";
		internal const string IntType = "int";
		internal const string Int64Type = "int64";
		internal const string BlobType = "blob";
		internal const string DateTimeType = "datetime";
		internal const string DoubleType = "double";
		internal const string NullType = "null";
		internal const string TextType = "text";
		internal const string ParameterMissing = "ParameterMissing";

		public SqlConstants() { }
	}
}
