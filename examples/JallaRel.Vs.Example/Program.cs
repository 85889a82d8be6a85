using System;
using System.ComponentModel.Design;
using System.Data;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using JallaRel.Common.Addin;
using JallaRel.SQLite.Addin;
using JallaRel.SQLite.Vs;
using JallaRel.SQLite.Vs.DDEX;
using Microsoft.VisualStudio.Data;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;

namespace JallaRel.Vs.Example
{
	/// <summary>
	/// Does Visual Studio's part for the package: sites it (or, where the shell package cannot be
	/// sited, hands it the same services and runs Initialize as SetSite does), asks for the object
	/// factory service, creates a DDEX object with it, and runs the add-in's command that shows the
	/// licence information dialog for a solution folder (made as a sample when none is given).
	/// </summary>
	internal static class Program
	{
		[STAThread]
		private static int Main(string[] args)
		{
			string folder = args.Length > 0 ? args[0] : SampleSolution();
			Console.WriteLine("Solution folder: " + folder);
			// The stand-in's solution is the folder: without it the dialog's fill fails, and the
			// dialog shows that in a message box that no one closes here.
			if (!Directory.Exists(folder))
			{
				Console.WriteLine("No such folder.");
				return 1;
			}
			var dte = new DteStandIn.FolderDte(folder);

			// Visual Studio sites the package, and SetSite runs Initialize. The shell package cannot be
			// sited under Mono (see the end), so the example hands the package the services that its
			// site would answer (the DTE; the package makes its menu command service itself) and runs
			// Initialize as SetSite does.
			var package = new SQLiteDataProviderPackage();
			((IServiceContainer)package).AddService(typeof(EnvDTE.DTE), dte);
			typeof(Package).GetMethod("Initialize", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(package, null);

			var factory = (SQLiteProviderObjectFactory)((IServiceProvider)package).GetService(typeof(SQLiteProviderObjectFactory));
			var properties = (DataConnectionProperties)factory.CreateObject(typeof(DataConnectionProperties));
			properties.Parse("Data Source=" + Path.Combine(folder, "sample.db") + ";UTF16=True");
			Console.WriteLine("Factory made " + properties.GetType().Name + ": " + properties + " (utf16: " + properties["utf16"] + ")");

			// The dialog is modal: a timer in its message loop prints its findings and closes it.
			var timer = new Timer { Interval = 500 };
			timer.Tick += delegate
			{
				foreach (Form form in Application.OpenForms)
				{
					var dialog = form as SQLiteLicenseInformationDialog;
					if (dialog == null)
						continue;
					timer.Stop();
					foreach (Control control in dialog.Controls)
					{
						var view = control as LicenseResultsView;
						if (view == null)
							continue;
						Console.WriteLine("Licence information:");
						foreach (DataRow row in view.Table.Rows)
						{
							var project = row["Project"] as EnvDTE.Project;
							Console.WriteLine("  " + (JallaRel.Common.Design.EditorMode)(int)row["Type"] + " " + (project == null ? "" : project.Name + ": ")
								+ row["Description"] + ((int)row["Action"] != 0 ? " [fix: " + (JallaRel.Common.Design.ValidationState)(int)row["Action"] + "]" : ""));
						}
					}
					dialog.Close();
					return;
				}
			};
			timer.Start();
			var menus = (IMenuCommandService)((IServiceProvider)package).GetService(typeof(IMenuCommandService));
			var command = menus.FindCommand(new CommandID(new Guid("D154FC86-4EE6-40ff-9321-6FC37D25E46E"), (int)AddinCommandIds.CommandId256));
			if (command == null)
			{
				Console.WriteLine("The package added no licence information command.");
				return 1;
			}
			command.Invoke();
			Console.WriteLine("No licence key exists here and none is made: every key check refuses.");

			try
			{
				((IVsPackage)new SQLiteDataProviderPackage()).SetSite(new Site(dte));
				Console.WriteLine("SetSite: the package is sited.");
			}
			catch (Exception e)
			{
				Console.WriteLine("SetSite fails here: " + e.GetType().Name + ": " + e.Message);
			}
			return 0;
		}

		/// <summary>
		/// Three projects: one without the provider, one that references it without a licenses.licx
		/// entry, and one with its entry embedded.
		/// </summary>
		private static string SampleSolution()
		{
			string folder = Path.Combine(Path.GetTempPath(), "jallarel-vs-example-" + Guid.NewGuid().ToString("N"));
			WriteProject(folder, "NoProvider", "");
			WriteProject(folder, "MissingEntry", "<Reference Include=\"JallaRel.SQLite\" />");
			WriteProject(folder, "WithEntry", "<Reference Include=\"JallaRel.SQLite\" /><EmbeddedResource Include=\"licenses.licx\" />");
			File.WriteAllText(Path.Combine(folder, "WithEntry", "licenses.licx"), "JallaRel.SQLite.SQLiteConnection, JallaRel.SQLite\n");
			return folder;
		}

		private static void WriteProject(string solution, string name, string items)
		{
			string folder = Path.Combine(solution, name);
			Directory.CreateDirectory(folder);
			File.WriteAllText(Path.Combine(folder, name + ".csproj"), "<Project Sdk=\"Microsoft.NET.Sdk\"><PropertyGroup><OutputType>Exe</OutputType>"
				+ "<TargetFramework>net48</TargetFramework></PropertyGroup><ItemGroup>" + items + "</ItemGroup></Project>");
			File.WriteAllText(Path.Combine(folder, "Program.cs"), "class Program { static void Main() { } }\n");
		}
	}

	/// <summary>
	/// Visual Studio's service provider for the package: it answers the DTE.
	/// </summary>
	internal class Site : Microsoft.VisualStudio.OLE.Interop.IServiceProvider
	{
		private readonly object dte;

		public Site(object dte)
		{
			this.dte = dte;
		}

		public int QueryService(ref Guid guidService, ref Guid riid, out IntPtr ppvObject)
		{
			ppvObject = IntPtr.Zero;
			if (guidService != typeof(EnvDTE.DTE).GUID)
				return unchecked((int)0x80004002);
			IntPtr unknown = Marshal.GetIUnknownForObject(dte);
			int hr = Marshal.QueryInterface(unknown, ref riid, out ppvObject);
			Marshal.Release(unknown);
			return hr;
		}
	}
}
