using System;
using System.Collections;
using EnvDTE;

namespace JallaRel.Common.Design
{
    /// <summary>
    /// Look-ups in Visual Studio's automation model for the licence checks.
    /// </summary>
    internal static class DteUtils
    {
        /// <summary>
        /// The value of the named property, or null when there is no such property.
        /// </summary>
        public static object GetPropertyValue(Properties properties, string name)
        {
            if (properties == null)
                return null;
            try
            {
                return properties.Item(name).Value;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// The project's reference to the named assembly, or null.
        /// </summary>
        public static VSLangProj.Reference FindReference(Project project, string name)
        {
            VSLangProj.VSProject vsProject = project.Object as VSLangProj.VSProject;
            if (vsProject == null)
                return null;
            return vsProject.References.Find(name);
        }

        public static ProjectItem[] FindProjectItems(Project project, string name)
        {
            return FindProjectItems(project.ProjectItems, name, false);
        }

        /// <summary>
        /// The items of that name in the project, at any depth; ignoreCase compares the names
        /// case-insensitively. Null when there is none.
        /// </summary>
        public static ProjectItem[] FindProjectItems(Project project, string name, bool ignoreCase)
        {
            return FindProjectItems(project.ProjectItems, name, ignoreCase);
        }

        public static ProjectItem[] FindProjectItems(ProjectItem parent, string name)
        {
            return FindProjectItems(parent.ProjectItems, name, false);
        }

        private static ProjectItem[] FindProjectItems(ProjectItems items, string name, bool ignoreCase)
        {
            ArrayList found = new ArrayList();
            AddProjectItems(items, name, ignoreCase, found);
            return found.Count == 0 ? null : (ProjectItem[])found.ToArray(typeof(ProjectItem));
        }

        private static void AddProjectItems(ProjectItems items, string name, bool ignoreCase, ArrayList found)
        {
            if (items == null)
                return;
            for (int i = 1; i <= items.Count; i++)
            {
                ProjectItem item = items.Item(i);
                if (string.Compare(item.Name, name, ignoreCase) == 0)
                    found.Add(item);
                AddProjectItems(item.ProjectItems, name, ignoreCase, found);
            }
        }

        /// <summary>
        /// Adds to the list the projects of the solution that reference the project's assembly.
        /// </summary>
        public static void FindReferencingProjects(Solution solution, Project project, ArrayList list)
        {
            string assemblyName = GetPropertyValue(project.Properties, "AssemblyName") as string;
            if (assemblyName == null)
                return;
            for (int i = 1; i <= solution.Projects.Count; i++)
            {
                Project other = solution.Projects.Item(i);
                if (other.Name != project.Name && FindReference(other, assemblyName) != null)
                    list.Add(other);
            }
        }
    }
}
