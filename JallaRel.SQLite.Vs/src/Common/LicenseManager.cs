using System;
using System.IO;
using System.Reflection;

namespace JallaRel.Common
{
    /// <summary>
    /// The add-in's licence checks. No licence key exists for this product here and none is made:
    /// ValidateLicense refuses every key it is given.
    /// </summary>
    internal class LicenseManager
    {
        private static readonly LicenseManager instance = new LicenseManager();

        public static LicenseManager GetInstance()
        {
            return instance;
        }

        /// <summary>
        /// Looks for the provider assembly on this machine: 0 when it loads, 1 (description: why)
        /// when it is not installed.
        /// </summary>
        public int CheckInstallation(out string edition, out string description)
        {
            edition = "";
            description = "";
            try
            {
                Assembly.Load("JallaRel.SQLite");
            }
            catch (Exception exception)
            {
                description = exception.Message;
                return 1;
            }
            return 0;
        }

        public string GetErrorMessage(int code, string argument)
        {
            switch (code)
            {
                case 1:
                    return "No license found" + (string.IsNullOrEmpty(argument) ? "." : " for " + argument + ".");
            }
            return "License check failed with code " + code + (string.IsNullOrEmpty(argument) ? "." : ": " + argument);
        }

        /// <summary>
        /// The assemblies that a licensed library may be used by: the lines of the licenses.config
        /// file beside the given file, or null when there is none.
        /// </summary>
        public string[] GetLicensedAssemblies(string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
                return null;
            string config = Path.Combine(Path.GetDirectoryName(fileName), "licenses.config");
            if (!File.Exists(config))
                return null;
            return Array.FindAll(File.ReadAllLines(config), delegate(string line) { return line.Trim().Length > 0; });
        }

        /// <summary>
        /// 1 when no key is given; every key given is refused as not valid (2).
        /// </summary>
        public int ValidateLicense(string key, string baseName, bool designTime, out string error)
        {
            if (string.IsNullOrEmpty(key))
            {
                error = baseName;
                return 1;
            }
            error = "no licence key is accepted for " + baseName;
            return 2;
        }
    }
}
