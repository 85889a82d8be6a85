using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Diagnostics;
using System.Text;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace JallaRel.Common.Design
{
	/// <summary>
	/// Visual Studio version codes of GetIDEType: Data for none or one before 2005, Computed for
	/// 2005 (8.0), Identity for 2008 (9.0).
	/// </summary>
	public enum ColumnKind
	{
		Data,
		Computed,
		Identity
	}

	/// <summary>
	/// Design-time helpers: the hosting Visual Studio, component names, containers.
	/// </summary>
	public static class DesignTimeHelper
	{
		/// <summary>
		/// The edition of the Visual Studio this process runs in, as its setup key in the registry
		/// names it; null outside Visual Studio.
		/// </summary>
		public static string GetIDEEdition()
		{
			string version = GetIDEType() == ColumnKind.Identity ? "9.0" : GetIDEType() == ColumnKind.Computed ? "8.0" : null;
			if (version == null)
				return null;
			using (Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(
				"SOFTWARE\\Microsoft\\VisualStudio\\" + version + "\\Setup\\VS"))
			{
				return key == null ? null : key.GetValue("Edition") as string;
			}
		}

		/// <summary>
		/// The Visual Studio version of this process, from its main module (devenv.exe).
		/// </summary>
		public static ColumnKind GetIDEType()
		{
			try
			{
				ProcessModule module = Process.GetCurrentProcess().MainModule;
				if (module == null || !module.ModuleName.Equals("devenv.exe", StringComparison.OrdinalIgnoreCase))
					return ColumnKind.Data;
				int major = module.FileVersionInfo.FileMajorPart;
				return major >= 9 ? ColumnKind.Identity : major == 8 ? ColumnKind.Computed : ColumnKind.Data;
			}
			catch (Exception)
			{
				return ColumnKind.Data;
			}
		}

		public static bool ContainsReference(ComponentCollection components, object value)
		{
			if (components == null)
				return false;
			foreach (IComponent component in components)
				if (component == value)
					return true;
			return false;
		}

		public static bool IsOnSameContainer(ComponentCollection components, object value)
		{
			return ContainsReference(components, value);
		}

		/// <summary>
		/// A component nested in another one's container (a table of a data set) has no member of
		/// its own in the designed class.
		/// </summary>
		public static bool IsInSandbox(IComponent component)
		{
			return component != null && component.Site is INestedSite;
		}

		/// <summary>
		/// The hint, when it is free in the host's container and useHint is set, else the hint
		/// with the first number that makes it free.
		/// </summary>
		public static string CreateObjectName(IDesignerHost host, string hint, bool useHint)
		{
			ComponentCollection components = host.Container.Components;
			if (useHint && components[hint] == null)
				return hint;
			int suffix = 1;
			while (components[hint + suffix] != null)
				suffix++;
			return hint + suffix;
		}

		/// <summary>
		/// Letters, digits and underscores are kept, other characters become underscores; a
		/// leading digit gets an underscore before it.
		/// </summary>
		public static string MakeValidIdentifier(string name)
		{
			StringBuilder result = new StringBuilder();
			foreach (char c in name)
				result.Append(Char.IsLetterOrDigit(c) || c == '_' ? c : '_');
			if (result.Length == 0 || Char.IsDigit(result[0]))
				result.Insert(0, '_');
			return result.ToString();
		}

		/// <summary>
		/// Shows the form through the host's UI service, where there is one.
		/// </summary>
		internal static DialogResult ShowDialog(IServiceProvider provider, Form form)
		{
			IUIService ui = provider == null ? null : (IUIService)provider.GetService(typeof(IUIService));
			return ui != null ? ui.ShowDialog(form) : form.ShowDialog();
		}
	}
}
