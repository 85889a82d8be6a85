/*
 * Specializes DbDataSet for SQLite: CreateDataTable hands out SQLiteDataTable instances and the
 * Connection property is retyped to SQLiteConnection. The attributes wire in designer, serializer,
 * toolbox and editor support.
 */
using System.Data;
using System.Data.Common;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.ComponentModel.Design.Serialization;
using System.Drawing.Design;
using System.Runtime.Serialization;

using JallaRel.Common;

namespace JallaRel.SQLite
{
	[ResourceDescription("SQLiteDataSet_Description"),
	Designer("JallaRel.SQLite.Design.SQLiteDataSetDesigner, JallaRel.SQLite.Design"),
	DesignTimeVisible(true), 
	DesignerSerializer("JallaRel.SQLite.Design.SQLiteDataSetSerializer, JallaRel.SQLite.Design", "System.ComponentModel.Design.Serialization.CodeDomSerializer, System.Design"),
	ToolboxItem("JallaRel.SQLite.SQLiteDataSetToolboxItem, JallaRel.SQLite")]
	public class SQLiteDataSet : DbDataSet
	{
		public SQLiteDataSet() : base() { }
		
		/// <summary>
		/// Deserialization constructor; the info, context and schema flag pass to the base
		/// unchanged.
		/// </summary>
		public SQLiteDataSet(SerializationInfo info, StreamingContext context, bool ConstructSchema) : base(info, context, ConstructSchema) { }

		public override DbDataTable CreateDataTable()
		{
			// Factory override that returns a SQLiteDataTable in place of the base table type.
			return new SQLiteDataTable();
		}

		bool shouldSerializeConnection;
		/// <summary>
		/// Found by the component model through the ShouldSerialize naming pattern; the designer
		/// writes out Connection when the flag is set or a connection is assigned.
		/// </summary>
		private bool ShouldSerializeConnection()
		{
			return this.shouldSerializeConnection || this.Connection != null;
		}

		#region Public properties

		[MergableProperty(false),
		Editor("JallaRel.Common.Design.DbDataSetTablesEditor, JallaRel.SQLite.Design", "System.Drawing.Design.UITypeEditor, System.Drawing")]
		public new DataTableCollection Tables
		{
			get { return base.Tables; }
		}

		
		[MergableProperty(false),
		Editor("JallaRel.Common.Design.DbDataSetTablesEditor, JallaRel.SQLite.Design", "System.Drawing.Design.UITypeEditor, System.Drawing")]
		public new DataRelationCollection Relations
		{
			get { return base.Relations; }
		}

		[Category("Behavior"),
		RefreshProperties(RefreshProperties.Repaint),
		TypeConverter("JallaRel.Common.Design.ParentTypeConverter, JallaRel.Data.Design"),
		Editor("JallaRel.SQLite.Design.SQLiteConnectionEditor, JallaRel.SQLite.Design", "System.Drawing.Design.UITypeEditor, System.Drawing"),
		MergableProperty(false)]
		public new SQLiteConnection Connection
		{
			// Casts the base connection, so a value of another connection type stored through the
			// base would make this getter throw InvalidCastException.
			get { return (SQLiteConnection)base.Connection; }
			set { base.Connection = value; }
		}

		#endregion
	}
}
