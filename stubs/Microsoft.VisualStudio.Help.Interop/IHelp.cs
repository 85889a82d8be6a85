// Stand-in for Visual Studio's help interface Microsoft.VisualStudio.Help.Interop.IHelp (not
// served by NuGet under this name): the one member that the licence information dialog calls.
namespace Microsoft.VisualStudio.Help.Interop
{
	public interface IHelp
	{
		void DisplayTopicFromURL(string url);
	}
}
