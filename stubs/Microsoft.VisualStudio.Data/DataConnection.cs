// Stand-in for Microsoft.VisualStudio.Data.DataConnection (Visual Studio's data designers, not
// served by NuGet): the connection that Visual Studio hands to a provider's DDEX objects, which
// they keep and do not read.
namespace Microsoft.VisualStudio.Data
{
	public class DataConnection
	{
	}
}
