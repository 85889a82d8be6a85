/*
 * Gives each SQL symbol and keyword listed here a fixed integer code, and fills two lookup tables
 * from text to code once, in the static constructor. Symbols use codes 1001 to 1010 and keywords
 * 2001 to 2034, so the range of a code tells which table it belongs to. SymbolCodes holds
 * single-character punctuation, and KeywordCodes holds upper-case words, among them statement
 * starters such as SELECT, INSERT and DROP and clause or join words such as FROM, WHERE and JOIN.
 */
using System.Collections;

namespace JallaRel.Common
{
	internal class SqlTokens
	{
        public const int Asterisk = 1001;
        public const int EqualSign = 1002;
        public const int Colon = 1003;
        public const int Comma = 1004;
        public const int Minus = 1005;
        public const int Dot = 1006;
        public const int Slash = 1007;
        public const int CloseParen = 1008;
        public const int OpenParen = 1009;
        public const int Semicolon = 1010;

        /// <summary>
        /// Keyword codes run from 2001 to 2034 with no gap or repeat. A new keyword needs a new
        /// constant, an unused number and its own entry in KeywordCodes.
        /// </summary>
        public const int From = 2001;
        public const int Where = 2002;
        public const int Order = 2003;
        public const int By = 2004;
        public const int Group = 2005;
        public const int Union = 2006;
        public const int As = 2007;
        public const int All = 2008;
        public const int Distinct = 2009;
        public const int Unique = 2010;
        public const int On = 2011;
        public const int Inner = 2012;
        public const int Left = 2013;
        public const int Right = 2014;
        public const int Outer = 2015;
        public const int Join = 2016;
        public const int Cross = 2017;
        public const int Null = 2018;
        public const int Or = 2019;
        public const int And = 2020;
        public const int Into = 2021;
        public const int Having = 2022;
        public const int Full = 2023;
        public const int Using = 2024;

        public const int Alter = 2025;
        public const int Create = 2026;
        public const int Drop = 2027;

        public const int Select = 2028;
        public const int Insert = 2029;
        public const int Delete = 2030;
        public const int Update = 2031;
        public const int With = 2032;
        public const int Commit = 2033;
        public const int Rollback = 2034;

        public static Hashtable SymbolCodes;
        public static Hashtable KeywordCodes;

		static SqlTokens()
		{
            // Hashtable.Add throws ArgumentException on a key already present. A repeated entry
            // below would make the static constructor fail, and any later use of the type would
            // throw TypeInitializationException.
            SymbolCodes = Utils.CreateHashtable(true);
            KeywordCodes = Utils.CreateHashtable(true);

            // Each of the ten symbol constants gets exactly one entry, keyed by its one-character
            // text.
            SymbolCodes.Add("*", Asterisk);
            SymbolCodes.Add("=", EqualSign);
            SymbolCodes.Add(":", Colon);
            SymbolCodes.Add(",", Comma);
            SymbolCodes.Add("-", Minus);
            SymbolCodes.Add(".", Dot);
            SymbolCodes.Add("/", Slash);
            SymbolCodes.Add("(", OpenParen);
            SymbolCodes.Add(")", CloseParen);
            SymbolCodes.Add(";", Semicolon);

            // All 34 keyword constants get one entry each, keyed by upper-case text.
            KeywordCodes.Add("SELECT", Select);
            KeywordCodes.Add("INSERT", Insert);
            KeywordCodes.Add("DELETE", Delete);
            KeywordCodes.Add("UPDATE", Update);
            KeywordCodes.Add("WITH", With);
            KeywordCodes.Add("COMMIT", Commit);
            KeywordCodes.Add("ROLLBACK", Rollback);
            KeywordCodes.Add("ALTER", Alter);
            KeywordCodes.Add("CREATE", Create);
            KeywordCodes.Add("DROP", Drop);
            KeywordCodes.Add("FROM", From);
            KeywordCodes.Add("WHERE", Where);
            KeywordCodes.Add("ORDER", Order);
            KeywordCodes.Add("BY", By);
            KeywordCodes.Add("GROUP", Group);
            KeywordCodes.Add("UNION", Union);
            KeywordCodes.Add("AS", As);
            KeywordCodes.Add("ALL", All);
            KeywordCodes.Add("DISTINCT", Distinct);
            KeywordCodes.Add("UNIQUE", Unique);
            KeywordCodes.Add("INNER", Inner);
            KeywordCodes.Add("FULL", Full);
            KeywordCodes.Add("LEFT", Left);
            KeywordCodes.Add("RIGHT", Right);
            KeywordCodes.Add("OUTER", Outer);
            KeywordCodes.Add("CROSS", Cross);
            KeywordCodes.Add("JOIN", Join);
            KeywordCodes.Add("NULL", Null);
            KeywordCodes.Add("OR", Or);
            KeywordCodes.Add("ON", On);
            KeywordCodes.Add("AND", And);
            KeywordCodes.Add("INTO", Into);
            KeywordCodes.Add("HAVING", Having);
            KeywordCodes.Add("USING", Using);
		}
	}
}
