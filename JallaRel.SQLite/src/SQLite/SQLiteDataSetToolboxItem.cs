using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Runtime.Serialization;
using JallaRel.Common;


namespace JallaRel.SQLite
{
	/// <summary>
	/// Represents a SQLiteDataSetToolboxItem object.
	/// </summary>
	[Serializable]
	[ToolboxItem(typeof(SQLiteDataSetToolboxItem))]
	[ToolboxItemFilter("JallaRel.SQLite.SQLiteDataSet", ToolboxItemFilterType.Allow)]
	internal class SQLiteDataSetToolboxItem : DataSetToolboxItem
	{
		#region Constructors

		/// <summary>
		/// Creates an empty SQLiteDataSetToolboxItem.
		/// </summary>
		public SQLiteDataSetToolboxItem() : base(typeof(SQLiteDataSet))
		{
		}

		#endregion

		#region Deserialization Constructors

		/// <summary>
		/// Creates an instance of SQLiteDataSetToolboxItem.
		/// </summary>
		/// <param name="info">The serialization info.</param>
		/// <param name="context">The streaming context.</param>
		private SQLiteDataSetToolboxItem(SerializationInfo info, StreamingContext context)
		{
			// The deserialization path rebuilds the item from serialized state, not from a
			// component type.
			Deserialize(info, context);
		}

		#endregion

		#region Constructors

		/// <summary>
		/// Creates an instance of SQLiteDataSetToolboxItem.
		/// </summary>
		/// <param name="type">The type of the component.</param>
		/// <param name="bitmap">The toolbox bitmap.</param>
		public SQLiteDataSetToolboxItem(Type type, Bitmap bitmap) : base(type)
		{
			// The display name is fixed; the item is for the given type.
			DisplayName = "SQLiteDataSet";
			Bitmap = bitmap;
		}

		#endregion Constructors

		#region Methods

		/// <summary>
		/// Retrieves name of the product.
		/// </summary>
		protected override string ProductName
		{
			get
			{
				return "SQLite";
			}
		}

		/// <summary>
		/// Retrieves full name of the product.
		/// </summary>
		protected override string Description
		{
			get
			{
				return "dotConnect for SQLite";
			}
		}

		/// <summary>
		/// Retrieves registry path to component.
		/// </summary>
		protected override string RegistryKeyPath
		{
			get 
			{
				// Relative registry path under which the design-time component is looked up.
				return "Software\\JallaRel\\dotConnect\\SQLite";
			}
		}

		/// <summary>
		/// Creates new SQLiteDataSet instance.
		/// </summary>
		/// <returns>A new SQLiteDataSet.</returns>
		protected override DataSet CreateDataSet()
		{
			// Designers get the SQLite-specific data set, not a plain DataSet.
			return new SQLiteDataSet();
		}

		#endregion Methods
	}
}
