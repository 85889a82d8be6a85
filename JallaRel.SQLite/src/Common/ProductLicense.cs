/*
 * Holds the values a license is built from: the key, the oem type, the developer flag, and the
 * version number and string. It also holds a signature, fetched once in the constructor from
 * ProviderInitializer.GetLicense().GetSignature with that version number and string. Dispose does
 * nothing, and each getter only returns a stored field.
 */
using System;
using System.ComponentModel;

namespace JallaRel.Common
{
	internal class ProductLicense : License
	{
        private string m_LicenseKey;
        private string m_OemType;
        private string m_Signature;
        private bool m_Developer;
        internal int Version;
        internal string Product;

        public ProductLicense(string licenseKey, string oemType, bool developer, int versionNumber, string versionString)
        {
            // An empty key is stored as null, so LicenseKey returns null whether "" or null was
            // passed.
            if (licenseKey == "")
                m_LicenseKey = null;
            else
                m_LicenseKey = licenseKey;

            m_OemType = oemType;
            m_Developer = developer;
            Version = versionNumber;
            Product = versionString;

            m_Signature = ProviderInitializer.GetLicense().GetSignature(versionNumber, versionString);
		}

        public override void Dispose()
		{
		}

        public override string LicenseKey
		{
            get { return m_LicenseKey; }
		}

        public string GetLicensee()
        {
            return m_OemType;
        }

        public string GetComputedKey()
        {
            return m_Signature;
        }

        public bool GetIsTrial()
        {
            return m_Developer;
        }
	}
}
