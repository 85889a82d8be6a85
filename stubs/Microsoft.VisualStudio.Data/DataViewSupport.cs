// Stand-in for Microsoft.VisualStudio.Data.DataViewSupport (Server Explorer, not served by
// NuGet): reads the view XML that a provider embeds as a resource of the given name.
using System;
using System.IO;
using System.Reflection;
using System.Xml;

namespace Microsoft.VisualStudio.Data
{
	public class DataViewSupport
	{
		public DataViewSupport(string resourceName, Assembly assembly)
		{
			using (Stream stream = assembly.GetManifestResourceStream(resourceName))
			{
				if (stream == null)
					throw new ArgumentException("No resource " + resourceName + " in " + assembly.GetName().Name);
				Document = new XmlDocument();
				Document.Load(stream);
			}
		}

		public XmlDocument Document { get; private set; }
	}
}
