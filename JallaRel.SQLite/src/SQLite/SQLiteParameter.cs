using System;
using System.ComponentModel;
using System.Data;
using System.Data.Common;

namespace JallaRel.SQLite
{
	/// <summary>
	/// A parameter of a SQLiteCommand. Its type is the SQLiteType or DbType set on it, else the
	/// type of its value.
	/// </summary>
	[TypeConverter(typeof(SQLiteParameterConverter))]
	public sealed class SQLiteParameter : DbParameter, ICloneable
	{
		private string parameterName = "";
		private string sourceColumn = "";
		private object value;
		private int size;
		private byte precision;
		private byte scale;
		private bool isNullable = true;
		private bool sourceColumnNullMapping;
		private ParameterDirection direction = ParameterDirection.Input;
		private DataRowVersion sourceVersion = DataRowVersion.Current;
		private SQLiteType sqliteType = SQLiteType.Uninitialized;
		private DbType? dbType;
		private SQLiteParameterCollection parent;

		public SQLiteParameter()
		{
		}

		public SQLiteParameter(string parameterName, SQLiteType dbType)
		{
			ParameterName = parameterName;
			SQLiteType = dbType;
		}

		public SQLiteParameter(string parameterName, SQLiteType dbType, int size)
			: this(parameterName, dbType)
		{
			this.size = size;
		}

		public SQLiteParameter(string parameterName, SQLiteType dbType, int size, string sourceColumn)
			: this(parameterName, dbType, size)
		{
			SourceColumn = sourceColumn;
		}

		public SQLiteParameter(string parameterName, object value)
		{
			ParameterName = parameterName;
			this.value = value;
		}

		public SQLiteParameter(string parameterName, SQLiteType dbType, int size, ParameterDirection direction,
			bool isNullable, byte precision, byte scale, string sourceColumn, DataRowVersion sourceVersion, object value)
			: this(parameterName, dbType, size, sourceColumn)
		{
			this.direction = direction;
			this.isNullable = isNullable;
			this.precision = precision;
			this.scale = scale;
			this.sourceVersion = sourceVersion;
			this.value = value;
		}

		public SQLiteParameter(string parameterName, SQLiteType dbType, int size, ParameterDirection direction,
			bool isNullable, byte precision, byte scale, string sourceColumn, DataRowVersion sourceVersion,
			bool sourceColumnNullMapping, object value)
			: this(parameterName, dbType, size, direction, isNullable, precision, scale, sourceColumn, sourceVersion, value)
		{
			this.sourceColumnNullMapping = sourceColumnNullMapping;
		}

		/// <summary>
		/// The collection that holds the parameter.
		/// </summary>
		[Browsable(false)]
		public SQLiteParameterCollection Parent
		{
			get { return parent; }
			set { parent = value; }
		}

		[RefreshProperties(RefreshProperties.All)]
		[Category("Data")]
		public SQLiteType SQLiteType
		{
			get
			{
				if (sqliteType != SQLiteType.Uninitialized)
					return sqliteType;
				if (dbType.HasValue)
					return SQLiteConvert.DbTypeToSqliteType(dbType.Value);
				if (value == null || value is DBNull || value is SQLiteText)
					return SQLiteType.Text;
				if (value is SQLiteBlob)
					return SQLiteType.Blob;
				if (value is SQLiteDateTime)
					return SQLiteType.DateTime;
				return SQLiteConvert.TypeToSqliteType(value.GetType());
			}
			set
			{
				sqliteType = value;
				dbType = null;
			}
		}

		public void ResetSQLiteType()
		{
			sqliteType = SQLiteType.Uninitialized;
			dbType = null;
		}

		[RefreshProperties(RefreshProperties.All)]
		public override DbType DbType
		{
			get
			{
				if (dbType.HasValue)
					return dbType.Value;
				if (sqliteType != SQLiteType.Uninitialized)
					return SQLiteTypeConverter.GetDbTypeFromSQLiteType(sqliteType);
				if (value == null || value is DBNull)
					return DbType.Object;
				return SQLiteTypeConverter.ToDbType(value.GetType());
			}
			set
			{
				dbType = value;
				sqliteType = SQLiteType.Uninitialized;
			}
		}

		public override void ResetDbType()
		{
			ResetSQLiteType();
		}

		public override ParameterDirection Direction
		{
			get { return direction; }
			set { direction = value; }
		}

		public override bool IsNullable
		{
			get { return isNullable; }
			set { isNullable = value; }
		}

		public override string ParameterName
		{
			get { return parameterName; }
			set { parameterName = value ?? ""; }
		}

		public override byte Precision
		{
			get { return precision; }
			set { precision = value; }
		}

		public override byte Scale
		{
			get { return scale; }
			set { scale = value; }
		}

		public override int Size
		{
			get { return size; }
			set { size = value; }
		}

		public override string SourceColumn
		{
			get { return sourceColumn; }
			set { sourceColumn = value ?? ""; }
		}

		public override bool SourceColumnNullMapping
		{
			get { return sourceColumnNullMapping; }
			set { sourceColumnNullMapping = value; }
		}

		public override DataRowVersion SourceVersion
		{
			get { return sourceVersion; }
			set { sourceVersion = value; }
		}

		[TypeConverter(typeof(StringConverter))]
		public override object Value
		{
			get { return value; }
			set { this.value = value; }
		}

		public object Clone()
		{
			SQLiteParameter clone = (SQLiteParameter)MemberwiseClone();
			clone.parent = null;
			return clone;
		}

		public override string ToString()
		{
			return parameterName;
		}
	}
}
