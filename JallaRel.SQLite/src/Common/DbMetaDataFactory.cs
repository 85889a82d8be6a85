using System;
using System.Data;
using System.Data.Common;
using System.IO;

namespace JallaRel.Common
{
	/// <summary>
	/// Serves a provider's schema collections from its metadata XML: each table of the XML is one
	/// collection. A provider serves its other collections by overriding GetSchema.
	/// </summary>
	internal class DbMetaDataFactory
	{
		private readonly DataSet metaDataCollectionsDataSet;
		private readonly string serverVersion;
		private readonly string normalizedServerVersion;

		/// <summary>
		/// Reads the collections from xmlStream; the two versions fill the version columns of
		/// DataSourceInformation.
		/// </summary>
		public DbMetaDataFactory(Stream xmlStream, string serverVersion, string normalizedServerVersion)
		{
			Utils.CheckArgumentNull(xmlStream, "xmlStream");
			metaDataCollectionsDataSet = new DataSet();
			metaDataCollectionsDataSet.ReadXml(xmlStream);
			this.serverVersion = serverVersion;
			this.normalizedServerVersion = normalizedServerVersion;
		}

		/// <summary>
		/// A copy of the named collection; a null or empty name gives MetaDataCollections. The
		/// name is matched case-insensitively, an unknown name throws ArgumentException.
		/// </summary>
		public virtual DataTable GetSchema(DbConnection connection, DbConnectionInternal connectionInner, string collectionName, string[] restrictions)
		{
			if (Utils.IsEmpty(collectionName))
				collectionName = DbMetaDataCollectionNames.MetaDataCollections;
			DataTable collection = null;
			foreach (DataTable table in metaDataCollectionsDataSet.Tables)
			{
				if (Utils.Compare(table.TableName, collectionName, true))
					collection = table;
			}
			if (collection == null)
				throw new ArgumentException(ResourceStrings.GetString("RequestedCollectionNotDefined", collectionName));

			DataTable result = collection.Copy();
			if (Utils.Compare(result.TableName, DbMetaDataCollectionNames.DataSourceInformation, false))
			{
				foreach (DataRow row in result.Rows)
				{
					row[DbMetaDataColumnNames.DataSourceProductVersion] = serverVersion;
					row[DbMetaDataColumnNames.DataSourceProductVersionNormalized] = normalizedServerVersion;
				}
				result.AcceptChanges();
			}
			return result;
		}
	}
}
