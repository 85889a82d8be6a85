// Stand-in for Microsoft.VisualStudio.Data.AdoDotNet.AdoDotNetConnectionProperties (Visual
// Studio's data designers, not served by NuGet): connection properties kept in the provider's
// connection string builder.
using System.Data.Common;

namespace Microsoft.VisualStudio.Data.AdoDotNet
{
	public class AdoDotNetConnectionProperties : DataConnectionProperties
	{
		public AdoDotNetConnectionProperties(DbConnectionStringBuilder connectionStringBuilder)
		{
			ConnectionStringBuilder = connectionStringBuilder;
		}

		protected DbConnectionStringBuilder ConnectionStringBuilder { get; private set; }

		public override object this[string propertyName]
		{
			get { return ConnectionStringBuilder[propertyName]; }
			set { ConnectionStringBuilder[propertyName] = value; }
		}

		public override bool Remove(string propertyName)
		{
			return ConnectionStringBuilder.Remove(propertyName);
		}

		public override void Parse(string connectionString)
		{
			ConnectionStringBuilder.ConnectionString = connectionString;
		}

		public override string ToString()
		{
			return ConnectionStringBuilder.ConnectionString;
		}
	}
}
