/*
 * Base for store schema generators: the constructor creates one EntityConnection from a provider
 * invariant name and connection string but does not open it, and subclasses load tables, views,
 * relationships and store items filtered by EntityStoreSchemaFilterEntry. Callers open and close
 * that connection through OpenConnection and CloseConnection, while GetEntityConnection and
 * GetStoreConnection hand out the same connection or the provider connection inside it.
 */
using System.Collections.Generic;
using System.Data.Entity.Design;
using System.Data.EntityClient;
using System.Data.Metadata.Edm;
using JallaRel.Data.Entity.Design.SsdlGenerator;
using System.Data.Common;

namespace JallaRel.Data.Entity.Design
{
	internal abstract class StoreSchemaGeneratorBase
	{
		private EntityConnection connection;

		internal abstract SsdlDocument LoadRelationshipDetails(System.Collections.Generic.IEnumerable<EntityStoreSchemaFilterEntry> filters);
		internal abstract IList<StoreSchemaItem> GetStoreItems(IEnumerable<EntityStoreSchemaFilterEntry> filters);
		internal abstract SsdlSchema LoadTableDetails(IEnumerable<EntityStoreSchemaFilterEntry> filters);
		
		internal abstract SsdlSchema LoadViewDetails(IEnumerable<EntityStoreSchemaFilterEntry> filters);

		protected StoreSchemaGeneratorBase(string providerInvariantName, string connectionString)
		{
			this.connection = EntityStoreSchemaGenerator.CreateStoreSchemaConnection(providerInvariantName, connectionString);
		}

		public void CloseConnection()
		{
			this.connection.Close();
		}

		public void OpenConnection()
		{
			this.connection.Open();
		}

		internal EntityConnection GetEntityConnection()
		{
			return this.connection;
		}

		public DbConnection GetStoreConnection()
		{
			return this.connection.StoreConnection;
		}
	}
}
