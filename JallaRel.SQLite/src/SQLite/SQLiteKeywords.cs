/*
 * Static token tables for SQLite SQL text. The static constructor copies the shared SqlTokens
 * keyword and symbol maps and adds SQLite-only entries: twelve keywords with named codes 3001 to
 * 3012, seventy more with literal codes 1 to 77, and the double quote as a symbol. Both
 * quote-character arrays hold only the double quote. The class has no instance state; each table
 * is built once, before first use, and the fields are readonly only as references.
 */
using System.Collections;

namespace JallaRel.SQLite
{
  /// <summary>
  /// Provides keyword and quote token mappings.
  /// </summary>
  internal class SQLiteKeywords
  {
    #region Fields

    /// <summary>
    /// BEGIN keyword.
    /// </summary>
    public const int BeginCode = 3001;

    /// <summary>
    /// TRIGGER keyword.
    /// </summary>
    public const int TriggerCode = 3002;

    /// <summary>
    /// Cascade foreign key action.
    /// </summary>
    public const int CascadeCode = 3003;

    /// <summary>
    /// Foreign key constraint definition.
    /// </summary>
    public const int ConstraintCode = 3004;

    /// <summary>
    /// Foreign key keyword.
    /// </summary>
    public const int ForeignCode = 3005;

    /// <summary>
    /// Key keyword.
    /// </summary>
    public const int KeyCode = 3006;

    /// <summary>
    /// REFERENCES clause token.
    /// </summary>
    public const int ReferencesCode = 3007;

    /// <summary>
    /// Limit offset token.
    /// </summary>
    public const int OffsetCode = 3008;

    /// <summary>
    /// FOR keyword.
    /// </summary>
    public const int ForCode = 3009;

    /// <summary>
    /// LIMIT keyword.
    /// </summary>
    public const int LimitCode = 3010;

    /// <summary>
    /// INTERSECT keyword.
    /// </summary>
    public const int IntersectCode = 3011;

    /// <summary>
    /// EXCEPT keyword.
    /// </summary>
    public const int ExceptCode = 3012;

    /// <summary>
    /// Mapping of quote string to numeric token.
    /// </summary>
    public static readonly Hashtable symbolCodes;

    /// <summary>
    /// Mapping of token strings to numeric tokens.
    /// </summary>
    public static readonly Hashtable keywordNames;

    /// <summary>
    /// Quote characters.
    /// </summary>
    public static readonly char[] quoteTrimChars;

    /// <summary>
    /// Quote characters.
    /// </summary>
    public static readonly char[] quoteSplitChars;

    #endregion Fields

    #region Constructors (1)

    /// <summary>
    /// Static initializes the token mappings.
    /// </summary>
    static SQLiteKeywords()
    {
      // Copying into new Hashtables means the additions below go only into SQLite's tables, not
      // into the shared SqlTokens maps.
      keywordNames = new Hashtable(JallaRel.Common.SqlTokens.KeywordCodes);
      symbolCodes = new Hashtable(JallaRel.Common.SqlTokens.SymbolCodes);
      // SQLite identifiers are quoted with the double quote alone, for both trimming and
      // splitting.
      quoteTrimChars = new char[] { '"' };
      quoteSplitChars = new char[] { '"' };

      // Hashtable.Add throws ArgumentException on a duplicate key, so none of these names may
      // already be in the copied SqlTokens table. A failure here surfaces as
      // TypeInitializationException on first use of the class.
      keywordNames.Add("BEGIN", BeginCode);
      keywordNames.Add("TRIGGER", TriggerCode);
      keywordNames.Add("CASCADE", CascadeCode);
      keywordNames.Add("CONSTRAINT", ConstraintCode);
      keywordNames.Add("FOREIGN", ForeignCode);
      keywordNames.Add("KEY", KeyCode);
      keywordNames.Add("REFERENCES", ReferencesCode);
      keywordNames.Add("OFFSET", OffsetCode);
      keywordNames.Add("FOR", ForCode);
      keywordNames.Add("LIMIT", LimitCode);
      keywordNames.Add("INTERSECT", IntersectCode);
      keywordNames.Add("EXCEPT", ExceptCode);

      // These codes are literals without named constants, so code that tests for them must use the
      // same numbers. Keys are upper case, and string keys match with case-sensitive equality, so
      // lookups must pass upper-case text.
      keywordNames.Add("_ROWID_", 1);
      keywordNames.Add("MAIN", 2);
      keywordNames.Add("OID", 3);
      keywordNames.Add("ROWID", 4);
      keywordNames.Add("SQLITE_MASTER", 5);
      keywordNames.Add("SQLITE_SEQUENCE", 6);
      keywordNames.Add("SQLITE_TEMP_MASTER", 7);

      keywordNames.Add("ABORT", 8);
      keywordNames.Add("ADD", 9);
      keywordNames.Add("AFTER", 10);
      keywordNames.Add("ANALYZE", 11);
      keywordNames.Add("ASC", 12);
      keywordNames.Add("ATTACH", 13);
      keywordNames.Add("AUTOINCREMENT", 14);
      keywordNames.Add("BEFORE", 15);
      keywordNames.Add("BETWEEN", 16);
      keywordNames.Add("CASE", 17);
      keywordNames.Add("CAST", 18);
      keywordNames.Add("CHECK", 19);
      keywordNames.Add("COLLATE", 20);
      keywordNames.Add("CONFLICT", 21);
      keywordNames.Add("CURRENT_DATE", 22);
      keywordNames.Add("CURRENT_TIME", 23);
      keywordNames.Add("CURRENT_TIMESTAMP", 24);
      keywordNames.Add("DATABASE", 25);
      keywordNames.Add("DEFAULT", 26);
      keywordNames.Add("DEFERRABLE", 27);
      keywordNames.Add("DEFERRED", 28);
      keywordNames.Add("DESC", 29);
      keywordNames.Add("DETACH", 30);
      keywordNames.Add("EACH", 31);
      keywordNames.Add("ELSE", 32);
      keywordNames.Add("END", 33);
      keywordNames.Add("ESCAPE", 34);
      keywordNames.Add("EXCLUSIVE", 35);
      keywordNames.Add("EXISTS", 36);
      keywordNames.Add("EXPLAIN", 37);
      keywordNames.Add("FAIL", 38);
      keywordNames.Add("FALSE", 39);
      keywordNames.Add("GLOB", 40);
      keywordNames.Add("IF", 41);
      keywordNames.Add("IGNORE", 42);
      keywordNames.Add("IMMEDIATE", 43);
      keywordNames.Add("IN", 44);
      keywordNames.Add("INDEX", 45);
      keywordNames.Add("INITIALLY", 46);
      keywordNames.Add("INSTEAD", 47);
      keywordNames.Add("IS", 48);
      keywordNames.Add("ISNULL", 49);
      keywordNames.Add("LIKE", 50);
      keywordNames.Add("MATCH", 51);
      keywordNames.Add("NATURAL", 52);
      keywordNames.Add("NOT", 53);
      keywordNames.Add("NOTNULL", 54);
      keywordNames.Add("OF", 55);
      keywordNames.Add("PLAN", 56);
      keywordNames.Add("PRAGMA", 57);
      keywordNames.Add("PRIMARY", 58);
      keywordNames.Add("QUERY", 59);
      keywordNames.Add("RAISE", 60);
      keywordNames.Add("REINDEX", 61);
      keywordNames.Add("RENAME", 62);
      keywordNames.Add("REPLACE", 63);
      keywordNames.Add("RESTRICT", 64);
      keywordNames.Add("ROW", 65);
      keywordNames.Add("SET", 66);
      keywordNames.Add("TABLE", 67);
      keywordNames.Add("TEMP", 68);
      keywordNames.Add("TEMPORARY", 69);
      keywordNames.Add("THEN", 70);
      keywordNames.Add("TO", 71);
      keywordNames.Add("TRANSACTION", 72);
      keywordNames.Add("VACUUM", 73);
      keywordNames.Add("VALUES", 74);
      keywordNames.Add("VIEW", 75);
      keywordNames.Add("VIRTUAL", 76);
      keywordNames.Add("WHEN", 77);

      // Adds the double quote to the copied symbol map, matching quoteTrimChars and
      // quoteSplitChars.
      symbolCodes.Add("\"", 10002);
    }

    #endregion Constructors
  }
}
