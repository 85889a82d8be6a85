// Stand-in for Visual Studio's automation objects (EnvDTE's DTE, Solution, Project, ProjectItem,
// Properties, configurations and VSLangProj's references, interfaces from NuGet), over a solution
// that is a folder of project folders: each sub-folder with a *.csproj is a C# project (its
// properties, embedded resources and references read from the csproj), and one with a web.config
// and no csproj is a web site. Project items are the files and folders on disk (obj left out, and
// bin for C# projects). Setting an item's BuildAction to 3 (Embedded Resource) writes an
// EmbeddedResource item into the csproj. Only the members that the add-in calls are answered.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace DteStandIn
{
	public class FolderDte : DteBase
	{
		private readonly FolderSolution solution;
		private bool gone;

		public FolderDte(string solutionFolder)
		{
			solution = new FolderSolution(this, Path.GetFullPath(solutionFolder));
		}

		private void CheckLive()
		{
			if (gone)
				throw new ObjectDisposedException("DTE", "The IDE has closed.");
		}

		public override string Version
		{
			// A fixed text in this stub; Visual Studio gives its own version number here.
			get { CheckLive(); return "stand-in"; }
		}

		public override EnvDTE.Solution Solution
		{
			get { CheckLive(); return solution; }
		}

		/// <summary>
		/// No IDE objects (such as "Help") are here.
		/// </summary>
		public override object GetObject(string Name)
		{
			CheckLive();
			return null;
		}

		/// <summary>
		/// Closes the IDE: every later call on this DTE throws, as on a stale one.
		/// </summary>
		public override void Quit()
		{
			gone = true;
		}
	}

	public class FolderSolution : SolutionBase
	{
		private readonly FolderDte dte;
		private readonly string folder;

		public FolderSolution(FolderDte dte, string folder)
		{
			this.dte = dte;
			this.folder = folder;
		}

		public override EnvDTE.Projects Projects
		{
			get
			{
				List<EnvDTE.Project> projects = new List<EnvDTE.Project>();
				foreach (string dir in Directory.GetDirectories(folder).OrderBy(d => d, StringComparer.Ordinal))
				{
					string[] csproj = Directory.GetFiles(dir, "*.csproj");
					if (csproj.Length > 0)
						projects.Add(new FolderProject(dte, dir, csproj[0]));
					else if (File.Exists(Path.Combine(dir, "web.config")) || File.Exists(Path.Combine(dir, "Web.config")))
						projects.Add(new FolderProject(dte, dir, null));
				}
				return new FolderProjects(projects);
			}
		}
	}

	public class FolderProjects : ProjectsBase
	{
		private readonly List<EnvDTE.Project> projects;

		public FolderProjects(List<EnvDTE.Project> projects)
		{
			this.projects = projects;
		}

		public override int Count
		{
			get { return projects.Count; }
		}

		public override EnvDTE.Project Item(object index)
		{
			return projects[(int)index - 1];
		}
	}

	public class FolderProject : ProjectBase
	{
		private const string CSharpKind = "{FAE04EC0-301F-11D3-BF4B-00C04F79EFBC}";
		private const string WebSiteKind = "{E24C65DC-7377-472B-9ABA-BC803B73C61A}";
		private readonly FolderDte dte;
		internal readonly string Folder;
		internal readonly string ProjectFile;

		public FolderProject(FolderDte dte, string folder, string projectFile)
		{
			this.dte = dte;
			Folder = folder;
			ProjectFile = projectFile;
		}

		internal XDocument Load()
		{
			return XDocument.Load(ProjectFile);
		}

		/// <summary>
		/// The csproj's value of an MSBuild property, or null.
		/// </summary>
		internal string GetProperty(string name)
		{
			XElement element = Load().Descendants().FirstOrDefault(e => e.Name.LocalName == name);
			return element == null ? null : element.Value.Trim();
		}

		public override string Name
		{
			get { return Path.GetFileName(Folder); }
		}

		public override string Kind
		{
			get { return ProjectFile != null ? CSharpKind : WebSiteKind; }
		}

		public override string FileName
		{
			get { return ProjectFile ?? Folder; }
		}

		public override EnvDTE.DTE DTE
		{
			get { return dte; }
		}

		public override object Object
		{
			// Null for a web site in this stub; Visual Studio gives a VsWebSite object there.
			get { return ProjectFile != null ? new FolderVSProject(this) : null; }
		}

		public override EnvDTE.ConfigurationManager ConfigurationManager
		{
			get
			{
				string outputPath = ProjectFile != null ? GetProperty("OutputPath") ?? "bin" + Path.DirectorySeparatorChar + "Debug" + Path.DirectorySeparatorChar : "bin";
				return new FolderConfigurationManager(new FolderProperties(new FolderProperty("OutputPath", () => outputPath, null)));
			}
		}

		public override EnvDTE.Properties Properties
		{
			get
			{
				List<FolderProperty> properties = new List<FolderProperty>();
				properties.Add(new FolderProperty("FullPath", () => Folder + Path.DirectorySeparatorChar, null));
				if (ProjectFile == null)
				{
					properties.Add(new FolderProperty("WebSiteType", () => 0, null));
					return new FolderProperties(properties.ToArray());
				}
				string outputType = GetProperty("OutputType") ?? "Library";
				string assemblyName = GetProperty("AssemblyName") ?? Path.GetFileNameWithoutExtension(ProjectFile);
				int type = outputType == "WinExe" ? 0 : outputType == "Exe" ? 1 : 2;
				properties.Add(new FolderProperty("OutputType", () => type, null));
				properties.Add(new FolderProperty("AssemblyName", () => assemblyName, null));
				properties.Add(new FolderProperty("OutputFileName", () => assemblyName + (type == 2 ? ".dll" : ".exe"), null));
				return new FolderProperties(properties.ToArray());
			}
		}

		public override EnvDTE.ProjectItems ProjectItems
		{
			get { return new FolderProjectItems(this, Folder); }
		}
	}

	public class FolderConfigurationManager : ConfigurationManagerBase
	{
		private readonly FolderConfiguration active;

		public FolderConfigurationManager(FolderProperties properties)
		{
			active = new FolderConfiguration(properties);
		}

		public override EnvDTE.Configuration ActiveConfiguration
		{
			get { return active; }
		}
	}

	public class FolderConfiguration : ConfigurationBase
	{
		private readonly FolderProperties properties;

		public FolderConfiguration(FolderProperties properties)
		{
			this.properties = properties;
		}

		public override EnvDTE.Properties Properties
		{
			get { return properties; }
		}
	}

	public class FolderProperties : PropertiesBase
	{
		private readonly FolderProperty[] properties;

		public FolderProperties(params FolderProperty[] properties)
		{
			this.properties = properties;
		}

		public override int Count
		{
			get { return properties.Length; }
		}

		public override EnvDTE.Property Item(object index)
		{
			if (index is int)
				return properties[(int)index - 1];
			FolderProperty property = properties.FirstOrDefault(p => p.Name == (string)index);
			if (property == null)
				throw new ArgumentException("No property " + index);
			return property;
		}
	}

	public class FolderProperty : PropertyBase
	{
		private readonly string name;
		private readonly Func<object> get;
		private readonly Action<object> set;

		public FolderProperty(string name, Func<object> get, Action<object> set)
		{
			this.name = name;
			this.get = get;
			this.set = set;
		}

		public override string Name
		{
			get { return name; }
		}

		public override object Value
		{
			get { return get(); }
			set
			{
				if (set == null)
					throw new InvalidOperationException("Property " + name + " is read-only.");
				set(value);
			}
		}
	}

	public class FolderProjectItems : ProjectItemsBase
	{
		private readonly FolderProject project;
		private readonly string folder;

		public FolderProjectItems(FolderProject project, string folder)
		{
			this.project = project;
			this.folder = folder;
		}

		private List<EnvDTE.ProjectItem> List()
		{
			List<EnvDTE.ProjectItem> items = new List<EnvDTE.ProjectItem>();
			bool top = folder == project.Folder;
			foreach (string dir in Directory.GetDirectories(folder).OrderBy(d => d, StringComparer.Ordinal))
			{
				string name = Path.GetFileName(dir).ToLowerInvariant();
				if (!(top && (name == "obj" || name == "bin" && project.ProjectFile != null)))
					items.Add(new FolderProjectItem(project, dir));
			}
			foreach (string file in Directory.GetFiles(folder).OrderBy(f => f, StringComparer.Ordinal))
			{
				if (file != project.ProjectFile)
					items.Add(new FolderProjectItem(project, file));
			}
			return items;
		}

		public override int Count
		{
			get { return List().Count; }
		}

		public override EnvDTE.ProjectItem Item(object index)
		{
			// A name as index throws InvalidCastException in this stub, unlike Visual Studio,
			// which also finds items by name.
			return List()[(int)index - 1];
		}

		/// <summary>
		/// The file, which is in the project's folder already, becomes an item as it is on disk.
		/// </summary>
		public override EnvDTE.ProjectItem AddFromFile(string FileName)
		{
			if (!File.Exists(FileName) || !Path.GetFullPath(FileName).StartsWith(project.Folder))
				throw new ArgumentException("Not a file in the project's folder: " + FileName);
			return new FolderProjectItem(project, Path.GetFullPath(FileName));
		}
	}

	public class FolderProjectItem : ProjectItemBase
	{
		private readonly FolderProject project;
		private readonly string path;

		public FolderProjectItem(FolderProject project, string path)
		{
			this.project = project;
			this.path = path;
		}

		public override string Name
		{
			get { return Path.GetFileName(path); }
		}

		public override bool IsDirty
		{
			// Always false, and Save does nothing, in this stub; in Visual Studio an open item
			// with unsaved edits is dirty and Save writes it.
			get { return false; }
		}

		public override void Save(string FileName)
		{
		}

		public override EnvDTE.ProjectItems ProjectItems
		{
			get { return Directory.Exists(path) ? new FolderProjectItems(project, path) : null; }
		}

		public override EnvDTE.Properties Properties
		{
			get
			{
				FolderProperty fullPath = new FolderProperty("FullPath", () => path, null);
				if (project.ProjectFile == null || Directory.Exists(path))
					return new FolderProperties(fullPath);
				return new FolderProperties(fullPath, new FolderProperty("BuildAction", () => GetBuildAction(), value => SetBuildAction((int)value)));
			}
		}

		private string Include
		{
			get { return path.Substring(project.Folder.Length + 1).Replace('/', '\\'); }
		}

		private XElement FindEmbedded(XDocument document)
		{
			return document.Descendants().FirstOrDefault(e => e.Name.LocalName == "EmbeddedResource"
				&& string.Equals(((string)e.Attribute("Include") ?? "").Replace('/', '\\'), Include, StringComparison.OrdinalIgnoreCase));
		}

		/// <summary>
		/// 3 (Embedded Resource) when the csproj embeds the file, 1 (Compile) for a .cs file,
		/// else 0 (None).
		/// </summary>
		private int GetBuildAction()
		{
			if (FindEmbedded(project.Load()) != null)
				return 3;
			// Compile comes from the .cs extension alone and Content (2) never appears here;
			// Visual Studio takes the build action from the item in the csproj.
			return path.EndsWith(".cs", StringComparison.OrdinalIgnoreCase) ? 1 : 0;
		}

		private void SetBuildAction(int value)
		{
			XDocument document = project.Load();
			XElement embedded = FindEmbedded(document);
			if (value == 3 && embedded == null)
			{
				XNamespace ns = document.Root.Name.Namespace;
				document.Root.Add(new XElement(ns + "ItemGroup", new XElement(ns + "EmbeddedResource", new XAttribute("Include", Include))));
			}
			else if (value != 3 && embedded != null)
			{
				embedded.Remove();
			}
			document.Save(project.ProjectFile);
		}
	}

	public class FolderVSProject : VSProjectBase
	{
		private readonly FolderProject project;

		public FolderVSProject(FolderProject project)
		{
			this.project = project;
		}

		public override VSLangProj.References References
		{
			get
			{
				List<FolderReference> references = new List<FolderReference>();
				foreach (XElement element in project.Load().Descendants())
				{
					string include = (string)element.Attribute("Include");
					if (element.Name.LocalName == "Reference" && include != null)
					{
						string[] parts = include.Split(',');
						string version = parts.Select(p => p.Trim()).FirstOrDefault(p => p.StartsWith("Version="));
						references.Add(new FolderReference(parts[0].Trim(), version == null ? "0.0.0.0" : version.Substring(8)));
					}
					else if (element.Name.LocalName == "ProjectReference" && include != null)
					{
						string file = Path.Combine(project.Folder, include.Replace('\\', Path.DirectorySeparatorChar));
						XElement name = File.Exists(file) ? XDocument.Load(file).Descendants().FirstOrDefault(e => e.Name.LocalName == "AssemblyName") : null;
						references.Add(new FolderReference(name != null ? name.Value.Trim() : Path.GetFileNameWithoutExtension(file), "0.0.0.0"));
					}
				}
				return new FolderReferences(references);
			}
		}
	}

	public class FolderReferences : ReferencesBase
	{
		private readonly List<FolderReference> references;

		public FolderReferences(List<FolderReference> references)
		{
			this.references = references;
		}

		public override VSLangProj.Reference Find(string bstrIdentity)
		{
			return references.FirstOrDefault(r => string.Equals(r.Name, bstrIdentity, StringComparison.OrdinalIgnoreCase));
		}
	}

	public class FolderReference : ReferenceBase
	{
		private readonly string name;
		private readonly string version;

		public FolderReference(string name, string version)
		{
			this.name = name;
			this.version = version;
		}

		public override string Name
		{
			get { return name; }
		}

		public override string Version
		{
			get { return version; }
		}
	}
}
