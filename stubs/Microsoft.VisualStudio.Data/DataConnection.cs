// Stand-in for Microsoft.VisualStudio.Data.DataConnection (Visual Studio's data designers, not
// served by NuGet): the connection that Visual Studio hands to a provider's DDEX objects. It holds
// only the connection string that the host gives it.
namespace Microsoft.VisualStudio.Data
{
	public class DataConnection
	{
		public DataConnection(string connectionString)
		{
			ConnectionString = connectionString;
		}

		public string ConnectionString { get; private set; }
	}
}
