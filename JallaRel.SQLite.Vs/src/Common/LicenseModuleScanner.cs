using System;
using System.Collections;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace JallaRel.Common
{
    /// <summary>
    /// Reads a compiled .licenses resource: the assembly name it was compiled for and its table
    /// of licensed type names and their saved keys.
    /// </summary>
    internal class LicenseModuleScanner
    {
        private static readonly LicenseModuleScanner instance = new LicenseModuleScanner();

        public static LicenseModuleScanner GetInstance()
        {
            return instance;
        }

        /// <summary>
        /// 0 with the saved key of the type, 1 when the resource holds no entry for the type, 2
        /// when the resource is unreadable or was compiled for another assembly.
        /// </summary>
        public int ReadLicense(Stream stream, string assemblyName, string typeName, out string key)
        {
            key = null;
            object[] content;
            try
            {
                content = new BinaryFormatter().Deserialize(stream) as object[];
            }
            catch (Exception)
            {
                return 2;
            }
            if (content == null || content.Length < 2 || !(content[0] is string) || !(content[1] is Hashtable))
                return 2;
            if (string.Compare((string)content[0], assemblyName, StringComparison.OrdinalIgnoreCase) != 0)
                return 2;
            string typeFullName = typeName.Split(',')[0].Trim();
            foreach (DictionaryEntry entry in (Hashtable)content[1])
            {
                if (entry.Key is string && ((string)entry.Key).Split(',')[0].Trim() == typeFullName)
                {
                    key = entry.Value as string;
                    return 0;
                }
            }
            return 1;
        }
    }
}
