// Stand-in: the filter types of System.Data.Entity.Design, which the .NET Framework has and Mono
// lacks. They only carry the values the store-schema generator reads: which objects (by name and
// type) a generation allows or excludes.
using System;

namespace System.Data.Entity.Design
{
	[Flags]
	public enum EntityStoreSchemaFilterObjectTypes
	{
		Table = 1,
		View = 2,
	}

	public enum EntityStoreSchemaFilterEffect
	{
		Allow = 0,
		Exclude = 1,
	}

	public class EntityStoreSchemaFilterEntry
	{
		public EntityStoreSchemaFilterEntry(string catalog, string schema, string name, EntityStoreSchemaFilterObjectTypes types, EntityStoreSchemaFilterEffect effect)
		{
			Name = name;
			Types = types;
			Effect = effect;
		}

		public string Name { get; private set; }
		public EntityStoreSchemaFilterObjectTypes Types { get; private set; }
		public EntityStoreSchemaFilterEffect Effect { get; private set; }
	}
}
