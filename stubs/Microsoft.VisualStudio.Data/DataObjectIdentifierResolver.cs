// Stand-in for Microsoft.VisualStudio.Data.DataObjectIdentifierResolver and
// DataObjectIdentifierConverter (Visual Studio's data designers, not served by NuGet). The resolver
// gives back the identifier that it is given, as a new array; the converter turns an identifier's
// text into its parts and back.
namespace Microsoft.VisualStudio.Data
{
	public abstract class DataObjectIdentifierResolver
	{
		public virtual object[] QuickExpandIdentifier(string typeName, object[] partialIdentifier)
		{
			return partialIdentifier == null ? null : (object[])partialIdentifier.Clone();
		}

		public virtual object[] ExpandIdentifier(string typeName, object[] partialIdentifier, bool refresh)
		{
			return QuickExpandIdentifier(typeName, partialIdentifier);
		}
	}

	public abstract class DataObjectIdentifierConverter
	{
		public abstract object[] ConvertToArray(string typeName, string identifier);

		public abstract string ConvertToString(string typeName, object[] identifier);
	}
}
