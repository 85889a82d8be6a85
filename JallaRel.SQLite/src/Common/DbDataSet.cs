using System;
using System.Data;
using System.Data.Common;
using System.Runtime.Serialization;

namespace JallaRel.Common
{
	/// <summary>
	/// The base of the provider's data sets. Its tables that have no connection of their own use
	/// the data set's Connection.
	/// </summary>
	public abstract class DbDataSet : DataSet
	{
		private DbConnection connection;

		protected DbDataSet() : base()
		{
		}

		protected DbDataSet(SerializationInfo info, StreamingContext context, bool constructSchema)
			: base(info, context, constructSchema)
		{
		}

		/// <summary>
		/// A new empty table of the provider's type.
		/// </summary>
		public abstract DbDataTable CreateDataTable();

		public DbConnection Connection
		{
			get { return connection; }
			set { connection = value; }
		}

		/// <summary>
		/// The copy and its tables keep the connections, commands and settings of these.
		/// </summary>
		public override DataSet Clone()
		{
			DbDataSet clone = (DbDataSet)base.Clone();
			clone.connection = connection;
			for (int i = 0; i < Tables.Count; i++)
			{
				DbDataTable table = Tables[i] as DbDataTable;
				if (table != null)
					table.CopySettingsTo((DbDataTable)clone.Tables[i]);
			}
			return clone;
		}
	}
}
