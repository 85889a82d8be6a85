// Stand-in for Microsoft.VisualStudio.Data.AdoDotNet.AdoDotNetProviderObjectFactory (Visual
// Studio's data designers, not served by NuGet): the service through which Visual Studio asks a
// provider for its DDEX objects. The base creates nothing of its own.
using System;

namespace Microsoft.VisualStudio.Data.AdoDotNet
{
	public class AdoDotNetProviderObjectFactory
	{
		public virtual object CreateObject(Type objType)
		{
			return null;
		}
	}
}
