using JallaRel.Common;

namespace JallaRel.SQLite
{
	/// <summary>
	/// Codes of the tokens the script looks for, as SqlTokens and SQLiteKeywords give them.
	/// </summary>
	internal enum Tokens
	{
		SCOLON = SqlTokens.Semicolon,
		CREATE = SqlTokens.Create,
		BEGIN = SQLiteKeywords.BeginCode,
		CASE = 17,
		END = 33
	}
}
