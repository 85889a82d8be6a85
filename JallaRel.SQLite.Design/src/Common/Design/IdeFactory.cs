using System;
using System.Collections;
using System.Reflection;

namespace JallaRel.Common.Design
{
	/// <summary>
	/// The project that a designed component belongs to, as the IDE knows it.
	/// </summary>
	public interface IIdeProject
	{
		string[] GetReferencedAssembliesPaths();
	}

	/// <summary>
	/// Gives the IDE project of the active document through Visual Studio's DTE service; null in
	/// a host without one.
	/// </summary>
	public static class IdeFactory
	{
		public static IIdeProject CreateIde(IServiceProvider provider)
		{
			EnvDTE._DTE dte = provider == null ? null : provider.GetService(typeof(EnvDTE._DTE)) as EnvDTE._DTE;
			if (dte == null || dte.ActiveDocument == null || dte.ActiveDocument.ProjectItem == null)
				return null;
			EnvDTE.Project project = dte.ActiveDocument.ProjectItem.ContainingProject;
			return project == null ? null : new DteProject(project);
		}

		private class DteProject : IIdeProject
		{
			private readonly EnvDTE.Project project;

			public DteProject(EnvDTE.Project project)
			{
				this.project = project;
			}

			public string[] GetReferencedAssembliesPaths()
			{
				ArrayList paths = new ArrayList();
				VSLangProj.VSProject vsProject = project.Object as VSLangProj.VSProject;
				if (vsProject != null)
					foreach (VSLangProj.Reference reference in vsProject.References)
						if (!String.IsNullOrEmpty(reference.Path))
							paths.Add(reference.Path);
				return (string[])paths.ToArray(typeof(string));
			}
		}
	}

	public static class TypeHelpers
	{
		/// <summary>
		/// The full names of the typed data sets (subclasses of the provider's data set) in the
		/// project's referenced assemblies; typeNames gets each one's assembly-qualified name.
		/// </summary>
		public static string[] GetTypedDataSetInfo(IIdeProject project, Type providerDataSetType, Hashtable typeNames)
		{
			ArrayList result = new ArrayList();
			foreach (string path in project.GetReferencedAssembliesPaths())
			{
				try
				{
					foreach (Type type in Assembly.LoadFrom(path).GetTypes())
					{
						if (type.IsSubclassOf(providerDataSetType) && !type.IsAbstract)
						{
							result.Add(type.FullName);
							typeNames[type.FullName] = type.AssemblyQualifiedName;
						}
					}
				}
				catch (Exception)
				{
				}
			}
			return (string[])result.ToArray(typeof(string));
		}
	}
}
