using System;
using System.Collections;
using System.ComponentModel.Design;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows.Forms;
using DteStandIn;
using JallaRel.Common.Addin;
using JallaRel.Common.Design;
using JallaRel.SQLite.Addin;
using JallaRel.SQLite.Vs.DDEX;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Xunit;

namespace JallaRel.SQLite.Vs.Tests
{
	/// <summary>
	/// The package and the add-in as the example runs them: the shell package cannot be sited under
	/// Mono (its SetSite needs WPF), so the test hands the package the DTE and runs Initialize as
	/// SetSite does.
	/// </summary>
	public class PackageTests
	{
		private static SQLiteDataProviderPackage Initialize(EnvDTE.DTE dte)
		{
			var package = new SQLiteDataProviderPackage();
			((IServiceContainer)package).AddService(typeof(EnvDTE.DTE), dte);
			typeof(Package).GetMethod("Initialize", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(package, null);
			return package;
		}

		private static AddinService AddinHelper(SQLiteDataProviderPackage package)
		{
			return (AddinService)typeof(SQLiteDataProviderPackage).GetProperty("AddinHelper", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(package);
		}

		[Fact]
		public void InitializeRegistersTheFactorySetsTheDteAndRenewsAStaleHelper()
		{
			var dte = new FolderDte(Path.GetTempPath());
			var package = Initialize(dte);
			object factory = ((IServiceProvider)package).GetService(typeof(SQLiteProviderObjectFactory));
			Assert.IsType<SQLiteProviderObjectFactory>(factory);
			Assert.Same(factory, ((IServiceProvider)package).GetService(typeof(SQLiteProviderObjectFactory)));
			Assert.Null(typeof(SQLiteDataProviderPackage).GetMethod("CreateProviderObjectFactoryService", BindingFlags.NonPublic | BindingFlags.Instance)
				.Invoke(package, new object[] { package, typeof(string) }));

			AddinService helper = AddinHelper(package);
			Assert.IsType<SqliteAddinHelper>(helper);
			Assert.Same(dte, helper.GetLiveDte());
			Assert.Same(helper, AddinHelper(package));

			dte.Quit();
			var next = new FolderDte(Path.GetTempPath());
			((IServiceContainer)package).RemoveService(typeof(EnvDTE.DTE));
			((IServiceContainer)package).AddService(typeof(EnvDTE.DTE), next);
			AddinService renewed = AddinHelper(package);
			Assert.NotSame(helper, renewed);
			Assert.Same(next, renewed.GetLiveDte());

			string name, details, id;
			var product = (IVsInstalledProduct)package;
			product.OfficialName(out name);
			product.ProductDetails(out details);
			product.ProductID(out id);
			var loadKey = (ProvideLoadKeyAttribute)Attribute.GetCustomAttribute(typeof(SQLiteDataProviderPackage), typeof(ProvideLoadKeyAttribute));
			Assert.EndsWith(" " + loadKey.ProductName, name);
			Assert.StartsWith(name + "\r\n", details);
			Assert.Equal("1.0.1.0", id);
		}

		private static string Project(string solution, string name, string items, string licx)
		{
			string folder = Path.Combine(solution, name);
			Directory.CreateDirectory(folder);
			File.WriteAllText(Path.Combine(folder, name + ".csproj"), "<Project Sdk=\"Microsoft.NET.Sdk\"><PropertyGroup><OutputType>Exe</OutputType></PropertyGroup><ItemGroup>"
				+ items + "</ItemGroup></Project>");
			if (licx != null)
				File.WriteAllText(Path.Combine(folder, "licenses.licx"), licx);
			return folder;
		}

		private static string[] Rows(Form dialog)
		{
			DataTable table = dialog.Controls.OfType<LicenseResultsView>().Single().Table;
			return table.Rows.Cast<DataRow>().Where(r => r["Project"] is EnvDTE.Project).Select(r => ((EnvDTE.Project)r["Project"]).Name + " "
				+ (EditorMode)(int)r["Type"] + " " + (ValidationState)(int)r["Action"] + ": " + r["Description"]).ToArray();
		}

		private static void Click(Form dialog, string project, string fix)
		{
			dialog.Controls.OfType<LicenseResultsView>().Single().panel.Controls.OfType<Button>()
				.First(b => b.Text == fix && ((EnvDTE.Project)((DataRow)b.Tag)["Project"]).Name == project).PerformClick();
		}

		[Fact]
		public void LicenceDialogListsProjectsAndItsFixesChangeThem()
		{
			string solution = Path.Combine(Path.GetTempPath(), "jallarel-vs-" + Guid.NewGuid().ToString("N"));
			const string reference = "<Reference Include=\"JallaRel.SQLite\" />";
			const string link = "JallaRel.SQLite.SQLiteConnection, JallaRel.SQLite\n";
			Project(solution, "A_NoProvider", "", null);
			Project(solution, "B_Missing", reference, null);
			Project(solution, "C_Embedded", reference + "<EmbeddedResource Include=\"licenses.licx\" />", link);
			string notEmbedded = Project(solution, "D_NotEmbedded", reference, link);
			string compiled = Project(solution, "E_Compiled", reference, null);
			// A compiled licence resource whose key is refused: no key is valid here.
			using (var file = File.Create(Path.Combine(compiled, "E_Compiled.exe.licenses")))
				new BinaryFormatter().Serialize(file, new object[] { "E_COMPILED.EXE", new Hashtable { { typeof(SQLiteConnection).AssemblyQualifiedName, "not-a-key" } } });

			string[] before = null, after = null;
			// The Embed resource fix reports in a message box: a second timer closes it.
			var closer = new Timer { Interval = 200 };
			closer.Tick += delegate
			{
				foreach (Form other in Application.OpenForms.Cast<Form>().Where(f => !(f is SQLiteLicenseInformationDialog)).ToArray())
					other.Close();
			};
			closer.Start();
			var timer = new Timer { Interval = 200 };
			timer.Tick += delegate
			{
				var dialog = Application.OpenForms.OfType<SQLiteLicenseInformationDialog>().FirstOrDefault();
				if (dialog == null)
					return;
				timer.Stop();
				before = Rows(dialog);
				Click(dialog, "B_Missing", "Fix license");
				Click(dialog, "D_NotEmbedded", "Embed resource");
				after = Rows(dialog);
				closer.Stop();
				dialog.Close();
			};
			timer.Start();
			new SqliteAddinHelper(new FolderDte(solution)).ShowLicenseInformation();

			Assert.Equal(new[]
			{
				"A_NoProvider Info None: License is not needed. Application does not have a reference to JallaRel.SQLite.",
				"B_Missing Error FixLicense: The executable has a reference to JallaRel.SQLite. It must have license information inside.",
				"C_Embedded Info None: The project has correct licenses.licx file.",
			}, before.Take(3));
			Assert.Contains("D_NotEmbedded Error EmbedResource: Build Action must be \"Embedded Resource\" for licenses.licx file.", before);
			Assert.Contains("E_Compiled Error None: License is not valid in " + Path.Combine(compiled, "E_Compiled.exe.licenses") + " file.", before);

			Assert.Contains("EmbeddedResource Include=\"licenses.licx\"", File.ReadAllText(Path.Combine(notEmbedded, "D_NotEmbedded.csproj")));
			Assert.DoesNotContain(after, r => r.StartsWith("D_NotEmbedded Error EmbedResource"));
			Assert.Contains("B_Missing Info None: The project has correct licenses.licx file.", after);
		}
	}
}
