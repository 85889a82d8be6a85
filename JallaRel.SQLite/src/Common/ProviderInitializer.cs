using System;
using System.ComponentModel;
using System.Security.Cryptography;
using System.Text;

namespace JallaRel.Common
{
	/// <summary>
	/// Holds the product's key material and messages and checks licence signatures with them.
	/// The subclass stored in instance supplies the material.
	/// </summary>
	internal abstract class ProviderInitializer
	{
		protected static ProviderInitializer instance;

		internal static ProviderInitializer GetLicense()
		{
			return instance;
		}

		protected abstract byte[] GetKeyMaterial();

		protected abstract byte[] GetIvMaterial();

		protected abstract byte[] GetSignatureBytes();

		internal abstract string GetMessage(int code, string argument);

		/// <summary>
		/// Checks the signature of a product version against the key material. Returns null when
		/// it holds, else the refusal text.
		/// </summary>
		internal string GetSignature(int version, string product)
		{
			byte[] signature = GetSignatureBytes();
			byte[] data = Encoding.UTF8.GetBytes(version.ToString(System.Globalization.CultureInfo.InvariantCulture) + ":" + product);
			byte[] iv = GetIvMaterial();
			byte[] message = new byte[iv.Length + data.Length];
			Buffer.BlockCopy(iv, 0, message, 0, iv.Length);
			Buffer.BlockCopy(data, 0, message, iv.Length, data.Length);
			byte[] expected;
			using (HMACSHA384 hmac = new HMACSHA384(GetKeyMaterial()))
				expected = hmac.ComputeHash(message);

			bool valid = signature.Length == expected.Length;
			for (int i = 0; valid && i < expected.Length; i++)
				valid = signature[i] == expected[i];
			return valid ? null : (GetMessage(1, product) ?? "");
		}
	}

	/// <summary>
	/// Finds the licence key saved for the component and makes a ProductLicense of it; without a
	/// key there is no licence.
	/// </summary>
	internal sealed class ConnectionLicenseProvider : LicenseProvider
	{
		private static readonly ConnectionLicenseProvider provider = new ConnectionLicenseProvider();

		internal static ConnectionLicenseProvider GetProvider()
		{
			return provider;
		}

		public override License GetLicense(LicenseContext context, Type type, object instance, bool allowExceptions)
		{
			string key = context == null ? null : context.GetSavedLicenseKey(type, null);
			if (key == null)
			{
				if (allowExceptions)
					throw new LicenseException(type, instance);
				return null;
			}
			return new ProductLicense(key, null, false, 1, JallaRel.SQLite.ProductInfo.Version);
		}
	}
}
