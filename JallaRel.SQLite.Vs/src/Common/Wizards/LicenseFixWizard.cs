using System;
using System.Collections;
using System.Data;
using System.IO;
using EnvDTE;
using JallaRel.Common.Design;

namespace JallaRel.Common.Wizards
{
    /// <summary>
    /// Carries out a fix that the licence information dialog offers for a project: writes the
    /// provider's connection link into licenses.licx (adding the file as an embedded resource when
    /// the project has none), and lists the projects that use a library in its licenses.config.
    /// It writes no licence key: the key comes from the product's licence provider when the
    /// project is built.
    /// </summary>
    internal class LicenseFixWizard
    {
        public void Run(DataRow row, Type hostType)
        {
            Project project = row["Project"] as Project;
            if (project == null)
                throw new InvalidOperationException("The fix needs a project.");
            ValidationState action = (ValidationState)(int)row["Action"];
            string licx = row["File"] as string;
            if (licx == null || !licx.EndsWith(".licx", StringComparison.OrdinalIgnoreCase))
                licx = null;

            if (action == ValidationState.FixLicense || action == ValidationState.AddLicenseFile)
                licx = WriteLink(project, licx, hostType);
            if (action == ValidationState.AddReference || action == ValidationState.AddLicenseFile)
                WriteUsers(project, licx);
        }

        private static string WriteLink(Project project, string licx, Type hostType)
        {
            string link = hostType.FullName + ", " + hostType.Assembly.GetName().Name + ", Version=" + hostType.Assembly.GetName().Version
                + ", Culture=neutral, PublicKeyToken=09af7300eec23701";
            ArrayList lines = new ArrayList();
            bool added = licx == null;
            if (added)
                licx = Path.Combine(ProjectFolder(project), "licenses.licx");
            if (File.Exists(licx))
            {
                foreach (string line in File.ReadAllLines(licx))
                {
                    if (line.Split(',')[0].Trim() != hostType.FullName)
                        lines.Add(line);
                }
            }
            lines.Add(link);
            File.WriteAllLines(licx, (string[])lines.ToArray(typeof(string)));

            if (added)
            {
                ProjectItem item = project.ProjectItems.AddFromFile(licx);
                item.Properties.Item("BuildAction").Value = 3;
            }
            return licx;
        }

        private static void WriteUsers(Project project, string licx)
        {
            string folder = licx != null ? Path.GetDirectoryName(licx) : ProjectFolder(project);
            string config = Path.Combine(folder, "licenses.config");
            ArrayList users = new ArrayList();
            if (File.Exists(config))
                users.AddRange(File.ReadAllLines(config));
            ArrayList referencing = new ArrayList();
            DteUtils.FindReferencingProjects(project.DTE.Solution, project, referencing);
            foreach (Project user in referencing)
            {
                string name = DteUtils.GetPropertyValue(user.Properties, "OutputFileName") as string;
                if (name != null && !users.Contains(name))
                    users.Add(name);
            }
            File.WriteAllLines(config, (string[])users.ToArray(typeof(string)));
        }

        private static string ProjectFolder(Project project)
        {
            return DteUtils.GetPropertyValue(project.Properties, "FullPath") as string;
        }
    }
}
