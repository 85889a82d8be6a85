using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.Entity.Design;
using System.Data.EntityClient;
using System.Data.Metadata.Edm;
using System.Globalization;
using System.Xml;
using JallaRel.Data.Entity.Design.Common;
using JallaRel.Data.Entity.Design.SsdlGenerator;

namespace JallaRel.Data.Entity.Design
{
	/// <summary>
	/// Builds the storage model (SSDL) of a database: a provider's schema loader reads the tables,
	/// views and foreign keys that the filters allow into rows, and these become the store entity
	/// types, associations and their container.
	/// </summary>
	public abstract class EntityStoreSchemaGenerator
	{
		private const string SsdlNamespace = "http://schemas.microsoft.com/ado/2006/04/edm/ssdl";
		private const string StoreNamespace = "http://schemas.microsoft.com/ado/2007/12/edm/EntityStoreSchemaGenerator";
		private const string StoreGeneratedPattern = "StoreGeneratedPattern";

		private readonly string providerInvariantName;
		private readonly string namespaceName;
		internal readonly StoreSchemaGeneratorBase schemaGenerator;
		private string providerManifestToken;
		private EntityContainer entityContainer;
		private List<GlobalItem> storeItems;

		protected EntityStoreSchemaGenerator(string providerInvariantName, string connectionString, string namespaceName)
		{
			ExceptionFactory.ValidateNonEmptyArgument(providerInvariantName, "providerInvariantName");
			ExceptionFactory.ValidateNonEmptyArgument(connectionString, "connectionString");
			ExceptionFactory.ValidateNonEmptyArgument(namespaceName, "namespaceName");
			if (namespaceName == "System" || namespaceName == "Edm" || namespaceName == "Transient")
				throw ExceptionFactory.CreateSystemNamespaceException(namespaceName);
			this.providerInvariantName = providerInvariantName;
			this.namespaceName = namespaceName;
			this.schemaGenerator = CreateSchemaGenerator(providerInvariantName, connectionString);
		}

		internal abstract StoreSchemaGeneratorBase CreateSchemaGenerator(string providerInvariantName, string connectionString);

		/// <summary>
		/// An entity connection on the provider's connection. Its metadata (the models embedded in
		/// the loaded assemblies) is loaded only if the entity connection itself opens; the schema
		/// loaders open the store connection alone.
		/// </summary>
		internal static EntityConnection CreateStoreSchemaConnection(string providerInvariantName, string connectionString)
		{
			EntityConnectionStringBuilder builder = new EntityConnectionStringBuilder();
			builder.Provider = providerInvariantName;
			builder.ProviderConnectionString = connectionString;
			builder.Metadata = "res://*/";
			return new EntityConnection(builder.ConnectionString);
		}

		/// <summary>
		/// Reads the tables and views the filters allow, and their foreign keys, into the store
		/// metadata. A table or view without a key, a column of a type the provider does not list
		/// and a foreign key that does not join two read objects by the referenced key are left
		/// out, each with a warning in the returned list.
		/// </summary>
		public IList<EdmSchemaError> GenerateStoreMetadata(IEnumerable<EntityStoreSchemaFilterEntry> filters)
		{
			ExceptionFactory.CheckArgumentNull(filters, "filters");
			List<EdmSchemaError> errors = new List<EdmSchemaError>();
			EntityContainer container = ReflectionHelper.Create<EntityContainer>(namespaceName.Replace(".", string.Empty) + "Container", DataSpace.SSpace);
			List<GlobalItem> items = new List<GlobalItem>();
			try
			{
				SsdlSchema tables = schemaGenerator.LoadTableDetails(filters);
				SsdlSchema views = schemaGenerator.LoadViewDetails(filters);
				SsdlDocument relationships = schemaGenerator.LoadRelationshipDetails(filters);
				DbConnection connection = schemaGenerator.GetStoreConnection();
				providerManifestToken = connection.ServerVersion;
				Dictionary<string, PrimitiveType> types = CreateStoreTypes(connection.GetSchema(DbMetaDataCollectionNames.DataTypes));

				Dictionary<string, EntitySet> sets = new Dictionary<string, EntitySet>(StringComparer.Ordinal);
				foreach (SsdlSchema columns in new SsdlSchema[] { tables, views })
					CreateEntitySets(columns, types, container, sets, items, errors);
				CreateAssociationSets(relationships, container, sets, items, errors);
				foreach (StoreSchemaItem item in schemaGenerator.GetStoreItems(filters))
					items.Add(item.Item);
			}
			finally
			{
				schemaGenerator.CloseConnection();
			}
			entityContainer = container;
			storeItems = items;
			return errors;
		}

		/// <summary>
		/// One store primitive type for each type the provider lists (its DataTypes collection),
		/// named as listed and based on the EDM type of the same CLR type.
		/// </summary>
		private Dictionary<string, PrimitiveType> CreateStoreTypes(DataTable dataTypes)
		{
			Dictionary<string, PrimitiveType> types = new Dictionary<string, PrimitiveType>(StringComparer.OrdinalIgnoreCase);
			foreach (DataRow row in dataTypes.Rows)
			{
				string name = (string)row["TypeName"];
				Type clrType = Type.GetType(row["DataType"] as string ?? string.Empty, false);
				foreach (PrimitiveType edmType in PrimitiveType.GetEdmPrimitiveTypes())
				{
					if (edmType.ClrEquivalentType == clrType && !types.ContainsKey(name))
					{
						DbProviderManifest manifest = ReflectionHelper.GetPropertyValue<DbProviderManifest>(edmType, "ProviderManifest");
						types.Add(name, ReflectionHelper.Create<PrimitiveType>(
							new Type[] { typeof(string), typeof(string), typeof(DataSpace), typeof(PrimitiveType), typeof(DbProviderManifest) },
							name, providerInvariantName, DataSpace.SSpace, edmType, manifest));
					}
				}
			}
			return types;
		}

		/// <summary>
		/// An entity type and set for each table named in the rows, with the rows' columns in their
		/// order as its properties and the columns with a key ordinal, in that order, as its key (in
		/// column order where ordinals repeat, as in a view over a join). Key members are not nullable.
		/// </summary>
		private void CreateEntitySets(SsdlSchema columns, Dictionary<string, PrimitiveType> types, EntityContainer container, Dictionary<string, EntitySet> sets, List<GlobalItem> items, List<EdmSchemaError> errors)
		{
			List<string> tableNames = new List<string>();
			foreach (DataRow row in columns.Rows)
				if (!tableNames.Contains((string)row[columns.TableNameColumn()]))
					tableNames.Add((string)row[columns.TableNameColumn()]);

			foreach (string tableName in tableNames)
			{
				List<EdmMember> members = new List<EdmMember>();
				SortedList<int, string> keys = new SortedList<int, string>();
				List<string> keyColumns = new List<string>();
				string schema = null;
				foreach (DataRow row in columns.Select(string.Format(CultureInfo.InvariantCulture, "TableName = '{0}'", tableName.Replace("'", "''"))))
				{
					schema = row[columns.SchemaNameColumn()] as string;
					string columnName = (string)row[columns.ColumnNameColumn()];
					PrimitiveType type;
					if (!types.TryGetValue(row[columns.DataTypeColumn()] as string ?? string.Empty, out type))
					{
						errors.Add(CreateWarning(6005, string.Format(CultureInfo.CurrentCulture, "The data type '{0}' of column '{1}' in table '{2}' is not supported; the column has been excluded.", row[columns.DataTypeColumn()], columnName, tableName)));
						continue;
					}
					bool isKey = row[columns.KeyOrdinalColumn()] != DBNull.Value;
					List<Facet> facets = new List<Facet>();
					facets.Add(CreateFacet("Nullable", PrimitiveTypeKind.Boolean, true, isKey ? false : row[columns.IsNullableColumn()]));
					if ((bool)row["IsIdentity"])
						facets.Add(CreateFacet(StoreGeneratedPattern, PrimitiveTypeKind.String, null, System.Data.Metadata.Edm.StoreGeneratedPattern.Identity));
					TypeUsage typeUsage = ReflectionHelper.Create<TypeUsage>(new Type[] { typeof(EdmType), typeof(IEnumerable<Facet>) }, type, facets);
					members.Add(ReflectionHelper.Create<EdmProperty>(columnName, typeUsage));
					if (isKey)
					{
						keys[(int)row[columns.KeyOrdinalColumn()]] = columnName;
						keyColumns.Add(columnName);
					}
				}
				if (keys.Count == 0)
				{
					errors.Add(CreateWarning(6013, string.Format(CultureInfo.CurrentCulture, "The table or view '{0}' has no primary key; it has been excluded.", tableName)));
					continue;
				}
				EntityType entityType = ReflectionHelper.Create<EntityType>(
					new Type[] { typeof(string), typeof(string), typeof(DataSpace), typeof(IEnumerable<string>), typeof(IEnumerable<EdmMember>) },
					tableName, namespaceName, DataSpace.SSpace, keys.Count == keyColumns.Count ? keys.Values : keyColumns, members);
				EntitySet set = ReflectionHelper.Create<EntitySet>(
					new Type[] { typeof(string), typeof(string), typeof(string), typeof(string), typeof(EntityType) },
					tableName, schema, tableName, null, entityType);
				ReflectionHelper.Invoke(container, "AddEntitySetBase", set);
				sets.Add(tableName, set);
				items.Add(entityType);
			}
		}

		/// <summary>
		/// An association and its set for each relationship whose two tables are read and whose
		/// referenced columns are the referenced table's key. The referenced end is one (zero or
		/// one when every foreign column is nullable), the referencing end many.
		/// </summary>
		private void CreateAssociationSets(SsdlDocument relationships, EntityContainer container, Dictionary<string, EntitySet> sets, List<GlobalItem> items, List<EdmSchemaError> errors)
		{
			List<string> names = new List<string>();
			foreach (DataRow row in relationships.Rows)
				if (!names.Contains((string)row[relationships.RelationshipNameColumn()]))
					names.Add((string)row[relationships.RelationshipNameColumn()]);

			foreach (string name in names)
			{
				DataRow[] rows = relationships.Select(string.Format(CultureInfo.InvariantCulture, "RelationshipName = '{0}'", name.Replace("'", "''")), "Ordinal");
				EntitySet pkSet, fkSet;
				if (!sets.TryGetValue((string)rows[0][relationships.PkTableColumn()], out pkSet) || !sets.TryGetValue((string)rows[0][relationships.FkTableColumn()], out fkSet))
				{
					errors.Add(CreateWarning(6035, string.Format(CultureInfo.CurrentCulture, "The relationship '{0}' joins a table that has been excluded; it has been excluded.", name)));
					continue;
				}
				List<EdmProperty> pkColumns = new List<EdmProperty>();
				List<EdmProperty> fkColumns = new List<EdmProperty>();
				bool nullable = true;
				foreach (DataRow row in rows)
				{
					EdmMember pkColumn, fkColumn;
					// A foreign key declared without the referenced columns references the key.
					string pkName = row[relationships.PkColumnColumn()] as string ?? (rows.Length == pkSet.ElementType.KeyMembers.Count ? pkSet.ElementType.KeyMembers[(int)row[relationships.OrdinalColumn()] - 1].Name : string.Empty);
					if (pkSet.ElementType.KeyMembers.TryGetValue(pkName, false, out pkColumn) && fkSet.ElementType.Members.TryGetValue((string)row[relationships.FkColumnColumn()], false, out fkColumn))
					{
						pkColumns.Add((EdmProperty)pkColumn);
						fkColumns.Add((EdmProperty)fkColumn);
						nullable &= ((EdmProperty)fkColumn).Nullable;
					}
				}
				if (pkColumns.Count != rows.Length || pkColumns.Count != pkSet.ElementType.KeyMembers.Count)
				{
					errors.Add(CreateWarning(6035, string.Format(CultureInfo.CurrentCulture, "The relationship '{0}' does not reference the key of table '{1}'; it has been excluded.", name, pkSet.Name)));
					continue;
				}

				AssociationType association = ReflectionHelper.Create<AssociationType>(name, namespaceName, false, DataSpace.SSpace);
				string fkRole = fkSet.Name == pkSet.Name ? fkSet.Name + "1" : fkSet.Name;
				AssociationEndMember pkEnd = ReflectionHelper.Create<AssociationEndMember>(pkSet.Name, ReflectionHelper.Create<RefType>(pkSet.ElementType), nullable ? RelationshipMultiplicity.ZeroOrOne : RelationshipMultiplicity.One);
				AssociationEndMember fkEnd = ReflectionHelper.Create<AssociationEndMember>(fkRole, ReflectionHelper.Create<RefType>(fkSet.ElementType), RelationshipMultiplicity.Many);
				ReflectionHelper.Invoke(association, "AddMember", pkEnd);
				ReflectionHelper.Invoke(association, "AddMember", fkEnd);
				ReflectionHelper.Invoke(association, "AddReferentialConstraint", ReflectionHelper.Create<ReferentialConstraint>(
					new Type[] { typeof(RelationshipEndMember), typeof(RelationshipEndMember), typeof(IEnumerable<EdmProperty>), typeof(IEnumerable<EdmProperty>) },
					pkEnd, fkEnd, pkColumns, fkColumns));

				AssociationSet set = ReflectionHelper.Create<AssociationSet>(name, association);
				ReflectionHelper.Invoke(set, "AddAssociationSetEnd", ReflectionHelper.Create<AssociationSetEnd>(pkSet, set, pkEnd));
				ReflectionHelper.Invoke(set, "AddAssociationSetEnd", ReflectionHelper.Create<AssociationSetEnd>(fkSet, set, fkEnd));
				ReflectionHelper.Invoke(container, "AddEntitySetBase", set);
				items.Add(association);
			}
		}

		private static Facet CreateFacet(string name, PrimitiveTypeKind kind, object defaultValue, object value)
		{
			FacetDescription description = ReflectionHelper.Create<FacetDescription>(
				new Type[] { typeof(string), typeof(EdmType), typeof(int?), typeof(int?), typeof(object) },
				name, PrimitiveType.GetEdmPrimitiveType(kind), null, null, defaultValue);
			return ReflectionHelper.Create<Facet>(description, value);
		}

		private static EdmSchemaError CreateWarning(int code, string message)
		{
			return ReflectionHelper.Create<EdmSchemaError>(message, code, EdmSchemaErrorSeverity.Warning);
		}

		public void WriteStoreSchema(string outputFileName)
		{
			ExceptionFactory.ValidateNonEmptyArgument(outputFileName, "outputFileName");
			XmlWriterSettings settings = new XmlWriterSettings();
			settings.Indent = true;
			using (XmlWriter writer = XmlWriter.Create(outputFileName, settings))
				WriteStoreSchema(writer);
		}

		/// <summary>
		/// Writes the generated store metadata as an SSDL Schema element: the container with its
		/// entity and association sets, then the entity types and associations.
		/// </summary>
		public void WriteStoreSchema(XmlWriter writer)
		{
			ExceptionFactory.CheckArgumentNull(writer, "writer");
			if (entityContainer == null)
				throw ExceptionFactory.CreateInvalidOperationException("The store metadata has not been generated yet, please call GenerateStoreMetadata() first.");

			writer.WriteStartElement("Schema", SsdlNamespace);
			writer.WriteAttributeString("Namespace", namespaceName);
			writer.WriteAttributeString("Alias", "Self");
			writer.WriteAttributeString("Provider", providerInvariantName);
			writer.WriteAttributeString("ProviderManifestToken", providerManifestToken);
			writer.WriteAttributeString("xmlns", "store", null, StoreNamespace);

			writer.WriteStartElement("EntityContainer", SsdlNamespace);
			writer.WriteAttributeString("Name", entityContainer.Name);
			foreach (EntitySetBase set in entityContainer.BaseEntitySets)
			{
				AssociationSet associationSet = set as AssociationSet;
				writer.WriteStartElement(associationSet == null ? "EntitySet" : "AssociationSet", SsdlNamespace);
				writer.WriteAttributeString("Name", set.Name);
				if (associationSet == null)
				{
					writer.WriteAttributeString("EntityType", namespaceName + "." + set.ElementType.Name);
					writer.WriteAttributeString("Schema", ReflectionHelper.GetPropertyValue<string>(set, "Schema"));
					writer.WriteAttributeString("Table", ReflectionHelper.GetPropertyValue<string>(set, "Table"));
				}
				else
				{
					writer.WriteAttributeString("Association", namespaceName + "." + set.ElementType.Name);
					foreach (AssociationSetEnd end in associationSet.AssociationSetEnds)
					{
						writer.WriteStartElement("End", SsdlNamespace);
						writer.WriteAttributeString("Role", end.Name);
						writer.WriteAttributeString("EntitySet", end.EntitySet.Name);
						writer.WriteEndElement();
					}
				}
				writer.WriteEndElement();
			}
			writer.WriteEndElement();

			foreach (GlobalItem item in storeItems)
			{
				if (!DataSpaceChecker.IsStoreItem(item))
					continue;
				if (item.BuiltInTypeKind == BuiltInTypeKind.EntityType)
					WriteEntityType(writer, (EntityType)item);
				else if (item.BuiltInTypeKind == BuiltInTypeKind.AssociationType)
					WriteAssociation(writer, (AssociationType)item);
				else
					throw ExceptionFactory.CreateNotSerializableTypeException(item.BuiltInTypeKind);
			}
			writer.WriteEndElement();
			writer.Flush();
		}

		private static void WriteEntityType(XmlWriter writer, EntityType entityType)
		{
			writer.WriteStartElement("EntityType", SsdlNamespace);
			writer.WriteAttributeString("Name", entityType.Name);
			writer.WriteStartElement("Key", SsdlNamespace);
			foreach (EdmMember key in entityType.KeyMembers)
				WritePropertyRef(writer, key);
			writer.WriteEndElement();
			foreach (EdmProperty property in entityType.Properties)
			{
				writer.WriteStartElement("Property", SsdlNamespace);
				writer.WriteAttributeString("Name", property.Name);
				writer.WriteAttributeString("Type", property.TypeUsage.EdmType.Name);
				writer.WriteAttributeString("Nullable", property.Nullable ? "true" : "false");
				Facet pattern;
				if (property.TypeUsage.Facets.TryGetValue(StoreGeneratedPattern, false, out pattern))
					writer.WriteAttributeString(StoreGeneratedPattern, pattern.Value.ToString());
				writer.WriteEndElement();
			}
			writer.WriteEndElement();
		}

		private void WriteAssociation(XmlWriter writer, AssociationType association)
		{
			writer.WriteStartElement("Association", SsdlNamespace);
			writer.WriteAttributeString("Name", association.Name);
			foreach (AssociationEndMember end in association.AssociationEndMembers)
			{
				writer.WriteStartElement("End", SsdlNamespace);
				writer.WriteAttributeString("Role", end.Name);
				writer.WriteAttributeString("Type", namespaceName + "." + ((RefType)end.TypeUsage.EdmType).ElementType.Name);
				writer.WriteAttributeString("Multiplicity", end.RelationshipMultiplicity == RelationshipMultiplicity.One ? "1" : end.RelationshipMultiplicity == RelationshipMultiplicity.ZeroOrOne ? "0..1" : "*");
				writer.WriteEndElement();
			}
			foreach (ReferentialConstraint constraint in association.ReferentialConstraints)
			{
				writer.WriteStartElement("ReferentialConstraint", SsdlNamespace);
				writer.WriteStartElement("Principal", SsdlNamespace);
				writer.WriteAttributeString("Role", constraint.FromRole.Name);
				foreach (EdmProperty property in constraint.FromProperties)
					WritePropertyRef(writer, property);
				writer.WriteEndElement();
				writer.WriteStartElement("Dependent", SsdlNamespace);
				writer.WriteAttributeString("Role", constraint.ToRole.Name);
				foreach (EdmProperty property in constraint.ToProperties)
					WritePropertyRef(writer, property);
				writer.WriteEndElement();
				writer.WriteEndElement();
			}
			writer.WriteEndElement();
		}

		private static void WritePropertyRef(XmlWriter writer, EdmMember member)
		{
			writer.WriteStartElement("PropertyRef", SsdlNamespace);
			writer.WriteAttributeString("Name", member.Name);
			writer.WriteEndElement();
		}
	}
}
