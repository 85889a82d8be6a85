using System;
using System.IO;
using System.Reflection;

namespace JallaRel.Common.Design
{
    /// <summary>
    /// Reads a built assembly's resources in an AppDomain of its own, so that the file is not held
    /// by Visual Studio's domain; the caller unloads the domain when done.
    /// </summary>
    internal class AssemblyLoader : MarshalByRefObject
    {
        private string path;

        public static AppDomain LoadAssembly(string fileName, out AssemblyLoader loader)
        {
            AppDomainSetup setup = new AppDomainSetup();
            setup.ApplicationBase = Path.GetDirectoryName(typeof(AssemblyLoader).Assembly.Location);
            AppDomain domain = AppDomain.CreateDomain("AssemblyLoader", null, setup);
            loader = (AssemblyLoader)domain.CreateInstanceFromAndUnwrap(typeof(AssemblyLoader).Assembly.Location, typeof(AssemblyLoader).FullName);
            loader.Open(fileName);
            return domain;
        }

        private void Open(string fileName)
        {
            path = fileName;
        }

        public string AssemblyFileName
        {
            get { return Path.GetFileName(path); }
        }

        /// <summary>
        /// The bytes of the named manifest resource (the name compared case-insensitively), or null.
        /// </summary>
        public byte[] GetAssemblyLicenseResource(string resourceName)
        {
            Assembly assembly = Assembly.Load(File.ReadAllBytes(path));
            foreach (string name in assembly.GetManifestResourceNames())
            {
                if (string.Compare(name, resourceName, StringComparison.OrdinalIgnoreCase) != 0)
                    continue;
                using (Stream stream = assembly.GetManifestResourceStream(name))
                {
                    byte[] data = new byte[stream.Length];
                    stream.Read(data, 0, data.Length);
                    return data;
                }
            }
            return null;
        }
    }
}
