/*
 * Reports whether a metadata item belongs to the store (SSpace) data space by reading its
 * DataSpace property through reflection.
 */
using System.Data.Metadata.Edm;

namespace JallaRel.Data.Entity.Design.Common
{
	internal static class DataSpaceChecker
	{
		internal static bool IsStoreItem(GlobalItem globalItem)
		{
			return DataSpace.SSpace == ReflectionHelper.GetPropertyValue<DataSpace>(globalItem, "DataSpace");
		}
	}
}
