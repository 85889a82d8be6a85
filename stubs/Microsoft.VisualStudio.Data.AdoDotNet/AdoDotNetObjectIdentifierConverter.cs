// Stand-in for Microsoft.VisualStudio.Data.AdoDotNet.AdoDotNetObjectIdentifierConverter (Visual
// Studio's data designers, not served by NuGet): converts an identifier's text into its parts and
// back through the provider's SplitIntoParts, UnformatPart and FormatPart.
using System.Text;

namespace Microsoft.VisualStudio.Data.AdoDotNet
{
	public class AdoDotNetObjectIdentifierConverter : DataObjectIdentifierConverter
	{
		public AdoDotNetObjectIdentifierConverter(DataConnection connection)
		{
		}

		public override object[] ConvertToArray(string typeName, string identifier)
		{
			string[] parts = SplitIntoParts(typeName, identifier);
			object[] result = new object[parts.Length];
			for (int i = 0; i < parts.Length; i++)
				result[i] = UnformatPart(typeName, parts[i]);
			return result;
		}

		/// <summary>
		/// Joins the formatted parts with dots; empty leading parts are left out.
		/// </summary>
		public override string ConvertToString(string typeName, object[] identifier)
		{
			StringBuilder text = new StringBuilder();
			foreach (object part in identifier)
			{
				string formatted = FormatPart(typeName, part, true);
				if (formatted.Length == 0 && text.Length == 0)
					continue;
				if (text.Length > 0)
					text.Append('.');
				text.Append(formatted);
			}
			return text.ToString();
		}

		protected virtual string[] SplitIntoParts(string typeName, string identifier)
		{
			return identifier.Split('.');
		}

		protected virtual object UnformatPart(string typeName, string identifierPart)
		{
			return identifierPart;
		}

		protected virtual string FormatPart(string typeName, object identifierPart, bool withQuotes)
		{
			return identifierPart == null ? string.Empty : identifierPart.ToString();
		}
	}
}
