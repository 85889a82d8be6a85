using System;
using System.Data;
using System.Data.SqlTypes;
using System.Collections;
using System.Runtime.InteropServices;
using System.Globalization;


namespace JallaRel.SQLite
{
	#region SQLiteStatement class

	/// <summary>
	/// SQLiteStatement is a wrapper around a compiled SQLite query.
	/// </summary>
	internal class SQLiteStatement : IDisposable
	{
		/// <summary>
		/// BindValue writes SQLiteDateTime values with entry 3, so reordering this list changes the
		/// text bound for dates. ParseDateTime tries every entry.
		/// </summary>
		static public string[] DateFormats =
		{
			"YYYY-MM-DD",
			"YYYY-MM-DD HH:MM",
			"YYYY-MM-DD HH:MM:SS",
			"YYYY-MM-DD HH:MM:SS.SSS",
			"YYYY-MM-DDTHH:MM",
			"YYYY-MM-DDTHH:MM:SS",
			"YYYY-MM-DDTHH:MM:SS.SSS",
			"HH:MM",
			"HH:MM:SS",
			"HH:MM:SS.SSS",
			"now",
			"DDDD.DDDD",
		};
		IntPtr m_pStmt;
		int m_nVisitCount;
		int m_nAffectedRows = 0;
		int m_nStepReturn;
		string[] m_ReturnTypes;

		private string m_Query;
		private ArrayList m_parameters;

		private SQLiteInnerConnection m_connection;

		private bool m_bKeepAlive;

		private bool m_bOwnsHandle;

		/// <summary>
		/// The text after the statement that Prepare compiled.
		/// </summary>
		internal string Tail;

		public SQLiteStatement( SQLiteInnerConnection internalConnection ) :
			this( internalConnection, null )
		{
		}

		public SQLiteStatement( SQLiteInnerConnection internalConnection, string strQuery )
		{
			m_pStmt = IntPtr.Zero;
			// -1 marks that StepAndCount has not run yet.
			m_nStepReturn = -1;
			m_bOwnsHandle = true;

			if ( internalConnection == null )
				throw new ArgumentNullException( "internalConnection" );

			m_connection = internalConnection;

			m_Query = strQuery;
		}

		/// <summary>
		/// Releases SQLite resources
		/// </summary>
		public void Dispose()
		{
			Dispose( true );
		}

		public void Dispose( bool disposing )
		{
			// A statement marked by MarkKeepAlive survives one Dispose. That call only clears the
			// mark, and the next Dispose finalizes the handle.
			if ( m_bKeepAlive )
			{
				m_bKeepAlive = false;
				return;
			}

			// Handle and text are cleared after finalizing so a repeated Dispose does nothing.
			if ( m_pStmt != IntPtr.Zero )
				SQLite3.sqlite3_finalize( m_pStmt );

			m_pStmt = IntPtr.Zero;
			m_Query = null;
		}

		public void MarkKeepAlive()
		{
			m_bKeepAlive = true;
		}

		public SQLiteDataReader ExecuteReader()
		{
			// Binding needs the compiled handle, so Prepare runs first, and values must be bound
			// before ExecuteStatement steps the statement.
			Prepare();
			SQLiteDataReader res = new SQLiteDataReader( m_connection, this );
			BindParameters();
			res.ExecuteStatement();
			return res;
		}

		/// <summary>
		/// Compiles the statement text
		/// </summary>
		public void Prepare()
		{
			// A handle compiled before is finalized first, so it does not leak.
			if ( m_pStmt != IntPtr.Zero )
				SQLite3.sqlite3_finalize( m_pStmt );
			m_pStmt = m_connection.NativeDatabase.sqlite3_prepare( m_Query, null, out Tail );
		}

		/// <summary>
		/// Binds all parameters to the compiled statement
		/// </summary>
		internal void BindParameters()
		{
			if ( m_parameters == null )
				return;
			int n = m_parameters.Count;
			// SQLite parameter positions are 1-based, so list entry x binds to position x + 1.
			for ( int x = 0; x < n; x++ )
				BindValue( x + 1, (SQLiteParameter)m_parameters[ x ] );
		}

		/// <summary>
		/// Binds an individual parameter to the compiled statement
		/// </summary>
		/// <param name="index">Parameter to bind</param>
		/// <param name="param">Value to give the parameter</param>
		private void BindValue( int index, SQLiteParameter param )
		{
			// A null slot in the list means a positional parameter has no value.
			if ( param == null )
				throw new SQLiteException( (int)SQLiteErrorCode.Error, "Insufficient parameters supplied to the command" );

			object parameter = param.Value;
			DbType dbType = param.DbType;

			// Handle nulls and dbnull's
			if ( Convert.IsDBNull( parameter ) || parameter == null
				|| ( parameter is INullable && ( (INullable)parameter ).IsNull ) )
			{
				m_connection.NativeDatabase.Bind_Null( this, index );
				return;
			}

			// Handle every other supported database type
			if ( dbType == DbType.Object )
				dbType = SQLiteTypeConverter.ToDbType( parameter.GetType() );

			switch ( dbType )
			{
				case DbType.Date:
				case DbType.DateTime:
				case DbType.Time:
				case DbType.DateTime2:
					// SQLiteDateTime values are bound as text in the form of DateFormats[3]. Other
					// values are converted to DateTime with the current culture, so string input
					// follows that culture.
					if ( parameter is SQLiteDateTime )
						m_connection.NativeDatabase.Bind_Text( this, index,
							( (SQLiteDateTime)parameter ).ToString( DateFormats[ 3 ] ) );
					else
						m_connection.NativeDatabase.Bind_DateTime( this, index,
							Convert.ToDateTime( parameter, CultureInfo.CurrentCulture ) );
					return;
				case DbType.Int64:
				// UInt64 values above Int64.MaxValue make Convert.ToInt64 throw OverflowException.
				case DbType.UInt64:
					m_connection.NativeDatabase.Bind_Int64( this, index, Convert.ToInt64( parameter, CultureInfo.CurrentCulture ) );
					return;
				case DbType.Byte:
				// Booleans bind as 0 or 1; UInt32 values above Int32.MaxValue, such as 3000000000,
				// throw OverflowException.
				case DbType.Boolean:
				case DbType.Int16:
				case DbType.Int32:
				case DbType.SByte:
				case DbType.UInt16:
				case DbType.UInt32:
					m_connection.NativeDatabase.Bind_Int32( this, index, Convert.ToInt32( parameter, CultureInfo.CurrentCulture ) );
					return;
				// Currency and Decimal are narrowed to double and can lose digits beyond about 15
				// significant digits.
				case DbType.Currency:
				case DbType.Decimal:
				case DbType.Double:
				case DbType.Single:
					m_connection.NativeDatabase.Bind_Double( this, index, Convert.ToDouble( parameter, CultureInfo.CurrentCulture ) );
					return;
				case DbType.Binary:
					// A SQLiteText is also a SQLiteBlob, so it is tested first; it binds its encoded text.
					if ( parameter is SQLiteText )
						m_connection.NativeDatabase.Bind_Blob( this, index, ( (SQLiteText)parameter ).GetMemoryStream().ToArray() );
					else if ( parameter is SQLiteBlob )
						m_connection.NativeDatabase.Bind_Blob( this, index, ( (SQLiteBlob)parameter ).Value );
					else
						m_connection.NativeDatabase.Bind_Blob( this, index, (byte[])parameter );
					break;
				case DbType.Guid:
					// BinaryGUID decides the storage: 16 bytes from ToByteArray, otherwise the
					// hyphenated text from ToString.
					if ( m_connection.BinaryGUID )
						m_connection.NativeDatabase.Bind_Blob( this, index, ( (Guid)parameter ).ToByteArray() );
					else
						m_connection.NativeDatabase.Bind_Text( this, index, parameter.ToString() );
					break;
				default:
					m_connection.NativeDatabase.Bind_Text( this, index, parameter.ToString() );
					break;
			}
		}

		public bool StepAndCount()
		{
			// Unlike Step, this records the step result and refreshes the change count after every
			// step.
			bool b = m_connection.NativeDatabase.Step( this );
			m_nStepReturn = m_connection.NativeDatabase.StepReturn();
			UpdateChangeCount();
			return b;
		}

		public bool Step()
		{
			return m_connection.NativeDatabase.Step( this );
		}

		/// <summary>
		/// Returns the declared type name of a column
		/// </summary>
		internal string GetReturnTypeName( int index )
		{
			return m_connection.NativeDatabase.Step_ColumnType( this, index );
		}

		/// <summary>
		/// Setup a table of return types for this query.
		/// </summary>
		internal void SetDeclaredTypes( string strSql )
		{
			// The keyword is found ignoring case, and the list starts six characters later, past
			// "types" and one separator.
			int index = strSql.ToLower().IndexOf( "types", 0 );
			if ( index == -1 )
				throw new ArgumentOutOfRangeException();

			string types;
			string[] ret;
			int x;

			// Now, analyze the string (a trivial matter of locating the parentheses) to come up with a
			// cached set of return types :)
			types = strSql.Substring( index + 6 ).Replace( " ", "" ).Replace( ";", "" ).Replace( "\"", "" ).Replace( "[", "" ).Replace( "]", "" ).Replace( "`", "" );
			ret = types.Split( new Char[] { ',', '\r', '\n', '\t' } );
			for ( x = 0; x < ret.Length; x++ )
			{
				// Empty entries, as from ",,", become null so that column has no declared type.
				if ( SQLiteConvert.IsEmpty( ret[ x ] ) )
					ret[ x ] = null;
			}
			m_ReturnTypes = ret;
		}

		/// <summary>
		/// Returns a cached set of DbType definitions for the current statement (if loaded)
		/// </summary>
		internal string[] DeclaredTypes
		{
			get
			{
				return m_ReturnTypes;
			}
		}

		internal string GetStringAndType( int index, out SQLiteType nSQLType )
		{
			return m_connection.NativeDatabase.Step_ColumnDeclaredType( this, index, out nSQLType );
		}

		internal int GetColumnCount()
		{
			return m_connection.NativeDatabase.Column_Count( this );
		}

		internal SQLiteType GetColumnType( int index )
		{
			return m_connection.NativeDatabase.Column_Type( this, index );
		}

		internal object GetObjectValue( int index, SQLiteType sqlitetype )
		{
			return m_connection.NativeDatabase.Column_Value( this, index, sqlitetype );
		}

		internal string GetColumnName( int index )
		{
			return m_connection.NativeDatabase.Column_Name( this, index );
		}

		internal void GetColumnMetaData( int index, out string databaseName, out string tableName, out string originName )
		{
			m_connection.NativeDatabase.Column_MetaData( this, index, out databaseName, out tableName, out originName );
		}

		internal int GetIntValue( int index )
		{
			return m_connection.NativeDatabase.Column_Int32( this, index );
		}

		internal long GetInt64Value( int index )
		{
			return m_connection.NativeDatabase.Column_Int64( this, index );
		}

		internal long GetBytes( int index, int nDataOffset, byte[] arValue, int nDataIndex, int nBytes )
		{
			return m_connection.NativeDatabase.Column_Bytes( this, index, nDataOffset, arValue, nDataIndex, nBytes );
		}

		internal long GetChars( int index, int nDataOffset, char[] arValue, int nDataIndex, int nChars )
		{
			int n;

			int nCopied = nChars;
			string v = m_connection.NativeDatabase.Column_Text( this, index );
			n = v.Length;
			// A null buffer asks only for the text length.
			if ( arValue == null )
				return n;

			// The count is clamped to the room left in the buffer, then to the text left after
			// nDataOffset. For text of 10 chars, offset 8 and a request of 5, 2 chars are copied;
			// a negative result copies nothing and returns 0.
			if ( nCopied + nDataIndex > arValue.Length )
				nCopied = arValue.Length - nDataIndex;
			if ( nCopied + nDataOffset > n )
				nCopied = n - nDataOffset;

			if ( nCopied > 0 )
				v.CopyTo( nDataOffset, arValue, nDataIndex, nCopied );
			else
				nCopied = 0;
			return nCopied;
		}
		internal DateTime GetDateTime( int index )
		{
			return m_connection.NativeDatabase.Column_DateTime( this, index );
		}

		internal TimeSpan GetTimeSpan( int index )
		{
			return m_connection.NativeDatabase.Column_TimeSpan( this, index );
		}

		internal double GetDouble( int index )
		{
			return m_connection.NativeDatabase.Column_Double( this, index );
		}

		internal string GetString( int index )
		{
			return m_connection.NativeDatabase.Column_Text( this, index );
		}

		internal int GetColumnIndex( string name )
		{
			return m_connection.NativeDatabase.Step_ColumnIndex( this, name );
		}

		internal bool IsNull( int index )
		{
			return m_connection.NativeDatabase.Column_IsNull( this, index );
		}
		/// <summary>
		/// Returns data from a particular column in the requested format.
		/// </summary>
		/// <param name="index">The column to retrieve data from</param>
		/// <param name="typ">The type of data to return</param>
		internal object GetValue( int index, SQLiteType typ )
		{
			// Only Blob, Text and DateTime are read here; other types go to Column_Value.
			switch ( typ )
			{
				case SQLiteType.Blob: return GetBlob( index );
				case SQLiteType.Text: return GetText( index );
				case SQLiteType.DateTime: return GetDateTimeValue( index );
			}
			return GetObjectValue( index, typ );
		}

		internal SQLiteBlob GetBlob( int index )
		{
			// A NULL column gives SQLiteBlob.Null, not an empty array.
			if ( m_connection.NativeDatabase.Column_IsNull( this, index ) )
				return SQLiteBlob.Null;
			// The first call, with a null buffer, sizes the array before the second call copies.
			int n = (int)GetBytes( index, 0, null, 0, 0 );
			byte[] b = new byte[ n ];
			GetBytes( index, 0, b, 0, n );
			return new SQLiteBlob( b );
		}

		internal SQLiteText GetText( int index )
		{
			if ( m_connection.NativeDatabase.Column_IsNull( this, index ) )
				return SQLiteText.Null;
			return new SQLiteText( GetString( index ) );
		}

		internal SQLiteDateTime GetDateTimeValue( int index )
		{
			if ( m_connection.NativeDatabase.Column_IsNull( this, index ) )
				return SQLiteDateTime.Null;
			return ParseDateTime( GetString( index ) );
		}

		internal SQLiteDateTime ParseDateTime( string str )
		{
			// In Ticks mode the text is parsed with the invariant culture and divided by 10, so
			// "1234567890" becomes 123456789 before the SQLiteDateTime is built.
			if ( m_connection.NativeDatabase.DateTimeFormat == SQLiteDateFormats.Ticks )
				return new SQLiteDateTime( SQLiteDateTime.JulianDayOfMinValue, Convert.ToInt64( str, CultureInfo.InvariantCulture ) / 10 );
			return SQLiteDateTime.ParseExact( str, DateFormats );
		}

		/// <summary>
		/// Result code of the last step
		/// </summary>
		public int StepResult
		{
			get
			{
				return m_nStepReturn;
			}
		}

		/// <summary>
		/// Number of rows affected by a previous step
		/// </summary>
		public int ChangeCount
		{
			get
			{
				return m_nAffectedRows;
			}
		}

		public int CurrentIndex
		{
			get
			{
				return m_nVisitCount;
			}
			set
			{
				m_nVisitCount = value;
			}
		}

		public string Sql
		{
			get
			{
				return m_Query;
			}
			set
			{
				m_Query = value;
			}
		}

		public SQLite3 Interop
		{
			get
			{
				return m_connection.NativeDatabase;
			}
		}

		/// <summary>
		/// Calls SQLite to determine how many rows were affected by the statement
		/// </summary>
		public int UpdateChangeCount()
		{
			m_nAffectedRows = m_connection.NativeDatabase.Rows_AffectCount( this );
			return m_nAffectedRows;
		}

		/// <summary>
		/// There should be very few reasons why someone should need access to the internal database
		/// pointer handle.
		/// </summary>
		public IntPtr Handle
		{
			get
			{
				return m_pStmt;
			}
			set
			{
				m_pStmt = value;
			}
		}

		public ArrayList Parameters
		{
			get
			{
				return m_parameters;
			}
			set
			{
				m_parameters = value;
			}
		}

		public bool OwnsHandle
		{
			get
			{
				return m_bOwnsHandle;
			}
			set
			{
				m_bOwnsHandle = value;
			}
		}
	}
	#endregion
}
