using System;
using System.IO;
using System.Data;
using System.Globalization;
using System.Runtime.InteropServices;
using JallaRel.Common;

namespace JallaRel.SQLite
{
	/// <summary>
	/// A set of utilities
	/// </summary>
	internal class SQLiteConvert
	{
		#region DbType/System.Type Utilities

		/// <summary>
		/// Indexed by the numeric DbType value, so entries must stay in that enum's order. Date
		/// (5), DateTime (6), Time (17), DateTime2 (26) and DateTimeOffset (27) all map to DateTime,
		/// and the Currency (4) and Decimal (7) slots both hold Decimal.
		/// </summary>
		private static Type[] m_TypeList = { typeof( String ), typeof( Byte[] ), typeof( Byte ),
			typeof( Boolean ), typeof( Decimal ), typeof( DateTime ), typeof( DateTime ),
			typeof( Decimal ), typeof( Double ), typeof( Guid ), typeof( Int16 ),
			typeof( Int32), typeof( Int64 ), typeof( Object ), typeof( SByte ),
			typeof( Single ), typeof( string ), typeof( DateTime ), typeof( UInt16 ),
			typeof( UInt32 ), typeof( UInt64 ), typeof( Double ), typeof( String ), 
			typeof( String ), typeof( String ), typeof( String ), typeof( DateTime ), typeof( DateTime ) };

		/// <summary>
		/// Indexed by the numeric TypeCode value, so the order must follow that enum: 0 Empty, 1
		/// Object, 2 DBNull, 3 Boolean, 4 Char, and on to 16 DateTime, then an unused slot at 17
		/// and String at 18. For example, Char (4) maps to Int64 and Decimal (15) maps to Double.
		/// </summary>
		private static SQLiteType[] m_SQLiteTypeList = {
			SQLiteType.Null, SQLiteType.Blob, SQLiteType.Null, SQLiteType.Int64, SQLiteType.Int64,
			SQLiteType.Int64, SQLiteType.Int64, SQLiteType.Int16, SQLiteType.Int16, SQLiteType.Int32,
			SQLiteType.Int32, SQLiteType.Int64, SQLiteType.Int64, SQLiteType.Double,
			SQLiteType.Double, SQLiteType.Double, SQLiteType.DateTime, SQLiteType.Null,
			SQLiteType.Text};

		internal struct TypeMapping
		{
			internal string Name;
			internal DbType TargetDbType;

			internal TypeMapping( string type, DbType dbType )
			{
				this.Name = type;
				this.TargetDbType = dbType;
			}
		}

		private static TypeMapping[] s_TypeData =
		{
			new TypeMapping( "COUNTER", DbType.Int64 ),
			new TypeMapping( "AUTOINCREMENT", DbType.Int64 ),
			new TypeMapping( "IDENTITY", DbType.Int64 ), 
			new TypeMapping( "LONGTEXT", DbType.String ),
			new TypeMapping( "LONGCHAR", DbType.String ),
			new TypeMapping( "LONGVARCHAR", DbType.String ),
			new TypeMapping( "LONG", DbType.Int64 ),
			new TypeMapping( "TINYINT", DbType.Byte ),
			new TypeMapping( "INTEGER", DbType.Int64 ),
			new TypeMapping( "INT64", DbType.Int64 ),
			new TypeMapping( "INT16", DbType.Int16 ),
			new TypeMapping( "INT", DbType.Int32 ),
			new TypeMapping( "VARCHAR", DbType.String ),
			new TypeMapping( "NVARCHAR", DbType.String ),
			new TypeMapping( "CHAR", DbType.String ),
			new TypeMapping( "NCHAR", DbType.String ),
			new TypeMapping( "TEXT", DbType.String ), 
			new TypeMapping( "NTEXT", DbType.String ),
			new TypeMapping( "STRING", DbType.String ),
			new TypeMapping( "DOUBLE", DbType.Double ),
			new TypeMapping( "FLOAT", DbType.Double ),
			new TypeMapping( "REAL", DbType.Double ),
			new TypeMapping( "BIT", DbType.Boolean ),
			new TypeMapping( "YESNO", DbType.Boolean ),
			new TypeMapping( "LOGICAL", DbType.Boolean ),
			new TypeMapping( "BOOL", DbType.Boolean ),
			new TypeMapping( "NUMERIC", DbType.Double),
			new TypeMapping( "DECIMAL", DbType.Double ),
			new TypeMapping( "MONEY", DbType.Decimal ),
			new TypeMapping( "CURRENCY", DbType.Decimal ),
			new TypeMapping( "TIME", DbType.DateTime ),
			new TypeMapping( "DATE", DbType.DateTime ),
			new TypeMapping( "SMALLDATE", DbType.DateTime ),
			new TypeMapping( "BLOB", DbType.Binary ),
			new TypeMapping( "BINARY", DbType.Binary ),
			new TypeMapping( "VARBINARY", DbType.Binary ),
			new TypeMapping( "IMAGE", DbType.Binary ),
			new TypeMapping( "GENERAL", DbType.Binary ),
			new TypeMapping( "OLEOBJECT", DbType.Binary ),
			new TypeMapping( "GUID", DbType.Guid ),
			new TypeMapping( "UNIQUEIDENTIFIER", DbType.Guid ),
			new TypeMapping( "MEMO", DbType.String ),
			new TypeMapping( "NOTE", DbType.String ),
			new TypeMapping( "SMALLINT", DbType.Int16 ),
			new TypeMapping( "BIGINT", DbType.Int64 ),
		};

		static internal SQLiteType DbTypeToSqliteType( DbType dbType )
		{
			// Goes through the CLR type, so Currency becomes Decimal and then Double storage.
			return TypeToSqliteType( DbTypeToClrType( dbType ) );
		}

		static internal SQLiteType TypeToSqliteType( Type typ )
		{
			TypeCode tc = Type.GetTypeCode( typ );
			if ( tc == TypeCode.Object )
			{
				if ( typ == typeof( byte[] ) || typ == typeof( Guid ) )
					return SQLiteType.Blob;
				else // All other types are not mapped by column affinity
					return SQLiteType.Text;
			}

			// Example: typeof(int) has TypeCode Int32 (9) and yields SQLiteType.Int32.
			return m_SQLiteTypeList[ (int)tc ];
		}

		static internal Type DbTypeToClrType( DbType type )
		{
			return m_TypeList[ (int)type ];
		}

		/// <summary>
		/// Resolve a string identifier into a DbType
		/// </summary>
		/// <param name="name"></param>
		/// <returns></returns>
		static internal DbType ParseDbTypeName( string name )
		{
			if ( IsEmpty( name ) )
				return DbType.Object;

			// Names match by case-insensitive prefix and the first hit wins, so longer names must
			// come before their prefixes: LONGTEXT before LONG, and INTEGER, INT64 and INT16
			// before INT. "VARCHAR(50)" matches VARCHAR and yields String; "TIMESTAMP" matches
			// TIME and yields DateTime.
			int x = s_TypeData.Length;
			for ( int n = 0; n < x; n++ )
			{
				if ( String.Compare( name, 0, s_TypeData[ n ].Name, 0, s_TypeData[ n ].Name.Length, true,
					CultureInfo.InvariantCulture ) == 0 )
					return s_TypeData[ n ].TargetDbType;
			}
			// Unknown or empty names fall back to Object rather than throwing.
			return DbType.Object;
		}

		#endregion

		#region Misc helper methods/utilities

		public static bool IsEmpty( string strValue )
		{
			return ( strValue == null || strValue.Length == 0 );
		}

		/// <summary>
		/// Determines if the string needs to be quoted
		/// </summary>
		/// <param name="name"></param>
		/// <returns></returns>
		public static bool NeedsQuoting( string name )
		{
			if ( name == null )
				throw new ArgumentNullException( "name" );

			int len = name.Length;

			// Already quoted
			if ( IsAlreadyQuoted( name ) )
				return false;
			const char BACK = '`';
			const char DQUOTE = '"';
			char ch1;

			// Leading or trailing blanks and keywords need quoting
			string s = name.Trim();
			if ( !( s == name ) )
				return true;
			// Checked on the trimmed name in upper case, so keyword matching ignores case.
			if ( SQLiteKeywords.keywordNames[ s.ToUpper() ] != null )
				return true;

			len = s.Length;
			if ( len > 0 )
			{
				// Names already wrapped in backticks, double quotes or brackets skip the character
				// check.
				if ( s[ 0 ] != BACK || s[ len - 1 ] != BACK )
				{
					if ( s[ 0 ] != DQUOTE || s[ len - 1 ] != DQUOTE )
					{
						if ( s[ 0 ] != '[' || s[ len - 1 ] != ']' )
						{
							bool allDigits = true; // Set while every character is a digit
							for ( int x = 0; x < len; x++ )
							{
								ch1 = s[ x ];
								if ( allDigits && !( Char.IsDigit( ch1 ) ) )
									allDigits = false; // There is at least one non-digit
								// Aside from letter, digits and underlines all quoted
								if ( !Char.IsLetterOrDigit( ch1 ) && ch1 != '_' && ch1 != '$' )
									return true;
							}
							// A name made of digits only, or starting with one, is quoted
							if ( allDigits || Char.IsDigit( s[ 0 ] ) )
								return true;
						}
					}
				}
			}
			return false;
		}

		public static bool IsAlreadyQuoted( string name )
		{
			if ( name == null )
				return false;

			int len = name.Length;
			// At least one character must sit between the delimiters, so "[]" or a lone pair of
			// quotes does not count as quoted.
			if ( len > 2 )
			{
				if ( ( ( name[ 0 ] == '`' && name[ len - 1 ] == '`' ) ||
					( name[ 0 ] == '\"' && name[ len - 1 ] == '\"' ) ) ||
					( name[ 0 ] == '[' && name[ len - 1 ] == ']' ) )
				{
					return true;
				}
			}
			return false;
		}
		/// <summary>
		/// Properly quote a column, table or database identifier
		/// </summary>
		/// <param name="name"></param>
		/// <returns></returns>
		public static string QuoteWhenRequired( string name )
		{
			if ( NeedsQuoting( name ) )
				return ( "\"" + name.Replace( "\"", "\"\"" ) + "\"" );
			return name;
		}

		/// <summary>
		/// Converts a SQLite formatted version number into .Net format
		/// </summary>
		/// <param name="version"></param>
		/// <returns></returns>
		public static string NormalizeVersion( string version )
		{
			if ( version == null )
				throw new ArgumentNullException( "version" );

			// The three dot-separated parts; a missing part reads as 0.
			int Start = 0;

			int major = Utils.TryParseInt( version, ref Start );
			Start++;
			int minor = Utils.TryParseInt( version, ref Start );
			Start++;
			int build = Utils.TryParseInt( version, ref Start );
			// Each part is padded to at least two digits, so 7 becomes "07".
			return major.ToString( "00" ) + "." + minor.ToString( "00" ) + "." + build.ToString( "00" );
		}

        /// <summary>
        /// We need to be able to resolve quoted column identifiers to really support columns named
        /// like SQL keywords.
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public static string QuoteIfRequired( string name )
        {
            if ( NeedsQuoting( name ) )
                return ( "\"" + name.Replace( "\"", "\"\"" ) + "\"" );
            return name;
        }

		/// <summary>
		/// Remove quotes around a quoted string
		/// </summary>
		/// <param name="name"></param>
		/// <returns></returns>
		public static string Unquote( string name )
		{
			if ( name == null || name.Length == 0 )
				return name;
			int x = name.Length - 1;
			if ( name[ 0 ] == '`' && name[ x ] == '`' )
			{
				// The trailing character is removed first so index x stays valid; removing index 0
				// first would shift x past the end.
				name = name.Remove( x, 1 );
				name = name.Remove( 0, 1 );
				return name;
			}
			else if ( name[ 0 ] == '"' && name[ x ] == '"' )
			{
				name = name.Remove( x, 1 );
				name = name.Remove( 0, 1 );
				return name;
			}
			else if ( name[ 0 ] == '[' && name[ x ] == ']' )
			{
				name = name.Remove( x, 1 );
				name = name.Remove( 0, 1 );
				return name;
			}
			return name;
		}

		/// <summary>
		/// Expands the |DataDirectory| prefix and returns the full path of the file
		/// </summary>
        public static string ExpandDataDirectory( string sFile )
		{
			if ( IsEmpty( sFile ) )
				return sFile;

            // The prefix match ignores case.
            if (sFile.ToLower().StartsWith("|datadirectory|"))
            {
                string rootpath = AppDomain.CurrentDomain.GetData("DataDirectory") as string;
                // Without an AppDomain DataDirectory value, the application base directory is
                // used.
                if (IsEmpty(rootpath))
                    rootpath = AppDomain.CurrentDomain.BaseDirectory;
                if (sFile.Length > "|DataDirectory|".Length)
                {
                    // A separator right after the prefix is dropped because Path.Combine returns a
                    // rooted second path unchanged, which would discard rootpath. For example,
                    // "|DataDirectory|\db.sqlite" with DataDirectory set to C:\Data gives
                    // C:\Data\db.sqlite.
                    if (sFile["|DataDirectory|".Length] == Path.DirectorySeparatorChar ||
                        sFile["|DataDirectory|".Length] == Path.AltDirectorySeparatorChar)
                        sFile = sFile.Remove("|DataDirectory|".Length, 1);
                }
                sFile = Path.Combine(rootpath, sFile.Substring("|DataDirectory|".Length));
            }
			// Every non-empty path, with or without the prefix, is made absolute; relative paths
			// resolve against the current directory.
			return Path.GetFullPath( sFile );
		}

		public SQLiteConvert()
		{
		}
		#endregion
	}
}
