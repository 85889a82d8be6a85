/*
 * Builds two static lookup tables that map SQLite words and quote characters to integer token
 * codes. The static constructor copies shared tables from CommonTables first and then adds
 * SQLite-specific entries, so the shared entries stay in both maps and the new ones extend them.
 * Words with named constants get codes from 3001 to 3012, and the remaining keywords get plain
 * numbers from 1 to 77. Both maps are filled before either is first read, because a static
 * constructor runs before any static field is accessed.
 */
using System.Collections;

using JallaRel.Common;

namespace JallaRel.SQLite
{
	class SqliteKeywords
	{
        /// <summary>
        /// Named codes let callers compare a looked-up token against a constant rather than a bare
        /// number; being const, reading them does not by itself run the static constructor.
        /// </summary>
        public const int TokenBegin = 3001;
        public const int TokenTrigger = 3002;
        public const int TokenCascade = 3003;
        public const int TokenConstraint = 3004;
        public const int TokenForeign = 3005;
        public const int TokenKey = 3006;
        public const int TokenReferences = 3007;
        public const int TokenOffset = 3008;
        public const int TokenFor = 3009;
        public const int TokenLimit = 3010;
        public const int TokenIntersect = 3011;
        public const int TokenExcept = 3012;

        /// <summary>
        /// Keys are strings and values are boxed ints, so a reader casts the result, and an absent
        /// key gives null instead of an exception.
        /// </summary>
        public static Hashtable QuoteMap;
        public static Hashtable KeywordMap;

        /// <summary>
        /// Hashtable.Add throws on a duplicate key, so a word already present in the copied shared
        /// table would make this constructor fail and the type unusable.
        /// </summary>
        static SqliteKeywords()
        {
            // The Hashtable(IDictionary) constructor copies the entries into new tables with the
            // default comparer, so additions here leave CommonTables unchanged and lookups are
            // case-sensitive: "LIMIT" is found, but "limit" returns null.
            QuoteMap = new Hashtable(CommonTables.@as);
            KeywordMap = new Hashtable(CommonTables.at);

            // The double quote is the only quote key added here, matching the characters in the
            // two arrays below.
            QuoteMap.Add("\"", 10002);

            KeywordMap.Add("BEGIN", TokenBegin);
            KeywordMap.Add("TRIGGER", TokenTrigger);
            KeywordMap.Add("CASCADE", TokenCascade);
            KeywordMap.Add("CONSTRAINT", TokenConstraint);
            KeywordMap.Add("FOREIGN", TokenForeign);
            KeywordMap.Add("KEY", TokenKey);
            KeywordMap.Add("REFERENCES", TokenReferences);
            KeywordMap.Add("OFFSET", TokenOffset);
            KeywordMap.Add("FOR", TokenFor);
            KeywordMap.Add("LIMIT", TokenLimit);
            KeywordMap.Add("INTERSECT", TokenIntersect);
            KeywordMap.Add("EXCEPT", TokenExcept);
            // From here on, keywords get literal codes from 1 to 77 with no named constant, so
            // callers can only compare against the number.
            KeywordMap.Add("_ROWID_", 1);
            KeywordMap.Add("MAIN", 2);
            KeywordMap.Add("OID", 3);
            KeywordMap.Add("ROWID", 4);
            KeywordMap.Add("SQLITE_MASTER", 5);
            KeywordMap.Add("SQLITE_SEQUENCE", 6);
            KeywordMap.Add("SQLITE_TEMP_MASTER", 7);
            KeywordMap.Add("ABORT", 8);
            KeywordMap.Add("ADD", 9);
            KeywordMap.Add("AFTER", 10);
            KeywordMap.Add("ANALYZE", 11);
            KeywordMap.Add("ASC", 12);
            KeywordMap.Add("ATTACH", 13);
            KeywordMap.Add("AUTOINCREMENT", 14);
            KeywordMap.Add("BEFORE", 15);
            KeywordMap.Add("BETWEEN", 16);
            KeywordMap.Add("CASE", 17);
            KeywordMap.Add("CAST", 18);
            KeywordMap.Add("CHECK", 19);
            KeywordMap.Add("COLLATE", 20);
            KeywordMap.Add("CONFLICT", 21);
            KeywordMap.Add("CURRENT_DATE", 22);
            KeywordMap.Add("CURRENT_TIME", 23);
            KeywordMap.Add("CURRENT_TIMESTAMP", 24);
            KeywordMap.Add("DATABASE", 25);
            KeywordMap.Add("DEFAULT", 26);
            KeywordMap.Add("DEFERRABLE", 27);
            KeywordMap.Add("DEFERRED", 28);
            KeywordMap.Add("DESC", 29);
            KeywordMap.Add("DETACH", 30);
            KeywordMap.Add("EACH", 31);
            KeywordMap.Add("ELSE", 32);
            KeywordMap.Add("END", 33);
            KeywordMap.Add("ESCAPE", 34);
            KeywordMap.Add("EXCLUSIVE", 35);
            KeywordMap.Add("EXISTS", 36);
            KeywordMap.Add("EXPLAIN", 37);
            KeywordMap.Add("FAIL", 38);
            KeywordMap.Add("FALSE", 39);
            KeywordMap.Add("GLOB", 40);
            KeywordMap.Add("IF", 41);
            KeywordMap.Add("IGNORE", 42);
            KeywordMap.Add("IMMEDIATE", 43);
            KeywordMap.Add("IN", 44);
            KeywordMap.Add("INDEX", 45);
            KeywordMap.Add("INITIALLY", 46);
            KeywordMap.Add("INSTEAD", 47);
            KeywordMap.Add("IS", 48);
            KeywordMap.Add("ISNULL", 49);
            KeywordMap.Add("LIKE", 50);
            KeywordMap.Add("MATCH", 51);
            KeywordMap.Add("NATURAL", 52);
            KeywordMap.Add("NOT", 53);
            KeywordMap.Add("NOTNULL", 54);
            KeywordMap.Add("OF", 55);
            KeywordMap.Add("PLAN", 56);
            KeywordMap.Add("PRAGMA", 57);
            KeywordMap.Add("PRIMARY", 58);
            KeywordMap.Add("QUERY", 59);
            KeywordMap.Add("RAISE", 60);
            KeywordMap.Add("REINDEX", 61);
            KeywordMap.Add("RENAME", 62);
            KeywordMap.Add("REPLACE", 63);
            KeywordMap.Add("RESTRICT", 64);
            KeywordMap.Add("ROW", 65);
            KeywordMap.Add("SET", 66);
            KeywordMap.Add("TABLE", 67);
            KeywordMap.Add("TEMP", 68);
            KeywordMap.Add("TEMPORARY", 69);
            KeywordMap.Add("THEN", 70);
            KeywordMap.Add("TO", 71);
            KeywordMap.Add("TRANSACTION", 72);
            KeywordMap.Add("VACUUM", 73);
            KeywordMap.Add("VALUES", 74);
            KeywordMap.Add("VIEW", 75);
            KeywordMap.Add("VIRTUAL", 76);
            KeywordMap.Add("WHEN", 77);
        }

        /// <summary>
        /// Both arrays hold only the double quote; these field initializers run before the static
        /// constructor body.
        /// </summary>
        public static char[] TrimQuoteChars = new char[] { '"' };
        public static char[] QuoteChars = new char[] { '"' };
    }
}
