/*
 * Supplies the byte buffers that ProviderInitializer asks for through its overrides, keeps one
 * shared instance in the base's static field, and turns integer codes into message text.
 * GetMessage picks a byte array for the code and passes it to ConnectionFactories.DecryptString.
 * For some codes it then fills format placeholders with the caller's argument, ProductName or the
 * fixed word "SQLite". An unknown code yields null rather than an exception.
 */
using JallaRel.Common;

namespace JallaRel.SQLite
{
	internal class ErrorMessageProvider : ProviderInitializer
	{
		/// <summary>
		/// Used only as a string.Format argument: {1} for codes 2 and 7 and 8, and {0} for codes 5,
		/// 6 and 9.
		/// </summary>
		private const string ProductName = "dotConnect for SQLite";

		public ErrorMessageProvider()
		{
		}

		/// <summary>
		/// Builds a 40-byte buffer and returns whatever ConnectionFactories.DecryptBytes produces
		/// from it, rather than the buffer itself.
		/// </summary>
		protected override byte[] GetKeyMaterial()
		{
			// Key material placeholder.
			byte[] data = new byte[40];
			return ConnectionFactories.DecryptBytes(data);
		}

		/// <summary>
		/// Same pattern as GetKeyMaterial, with a 16-byte buffer passed through DecryptBytes.
		/// </summary>
		protected override byte[] GetIvMaterial()
		{
			// IV material placeholder.
			byte[] data = new byte[16];
			return ConnectionFactories.DecryptBytes(data);
		}

		/// <summary>
		/// Unlike the key and IV hooks, the 48-byte buffer is returned directly, without going
		/// through DecryptBytes.
		/// </summary>
		protected override byte[] GetSignatureBytes()
		{
			// Signature placeholder.
			byte[] data = new byte[48];
			return data;
		}

		/// <summary>
		/// Lazily fills the base's single static slot and returns it typed as the base class.
		/// </summary>
		public static ProviderInitializer Instance()
		{
			// The slot is replaced when it is empty or holds another ProviderInitializer subtype.
			// If another subtype was stored first, the first call here swaps it out, and later
			// calls reuse this instance.
			if (ProviderInitializer.instance == null || !(ProviderInitializer.instance is ErrorMessageProvider))
				ProviderInitializer.instance = new ErrorMessageProvider();
			return ProviderInitializer.instance;
		}

		/// <summary>
		/// The argument is used only by codes 2, 6, 7 and 8, and code 2 uses it only when it is not
		/// null. Codes 1, 3, 4, 5 and 9 ignore it.
		/// </summary>
		internal override string GetMessage(int code, string argument)
		{
			string message;
			byte[] data;
			switch (code)
			{
				case 1:
					// Code 1 returns the decoded text unchanged, with no formatting step.
					data = new byte[] { 63, 152, 137, 47, 211, 252, 148, 148, 125, 111, 43, 219, 108, 188, 200, 87, 27, 197, 143, 32, 219, 4, 237, 229, 226, 103, 67, 49, 209, 16, 200, 238, 66, 139, 61, 42, 164, 220, 125, 39, 32, 234, 81, 77, 124, 36, 17, 213, 99, 64, 26, 25, 248, 106, 218, 81, 143, 207, 138, 160, 76, 110, 133, 111, 22, 247, 136, 208, 41, 174, 35, 80, 9, 36, 84, 248, 202, 195, 63, 110, 190, 41, 190, 13, 210, 53, 4, 208, 47, 14, 125, 104, 209, 100, 120, 125, 63, 178, 210, 209, 209, 51, 16, 191, 229, 65, 108, 233, 123, 147, 1, 114, 154, 116, 55, 174, 208, 212, 103, 161, 55, 66, 184, 245, 75, 203, 28, 56, 57, 15, 237, 241, 89, 157, 194, 178, 204, 195, 221, 39, 225, 37, 23, 129 };
					message = ConnectionFactories.DecryptString(data);
					break;
				case 2:
					// A null argument selects a different byte array whose text is returned
					// unformatted, so nothing is inserted into it.
					if (argument != null)
					{
						data = new byte[] { 37, 100, 86, 118, 75, 224, 168, 251, 42, 238, 229, 181, 213, 75, 245, 239, 92, 75, 133, 1, 45, 9, 177, 68, 174, 13, 133, 19, 62, 184, 148, 196, 54, 88, 252, 26, 229, 154, 33, 214, 173, 231, 110, 215, 227, 144, 189, 255, 18, 210, 175, 116, 219, 107, 198, 231, 107, 53, 233, 226, 59, 134, 103, 216, 147, 99, 181, 177, 15, 87, 221, 227, 136, 189, 89, 218, 175, 243, 15, 178, 164, 178, 62, 113, 234, 46, 139, 146, 103, 11, 212, 115, 93, 67, 89, 74, 55, 242, 250, 141, 167, 4, 208, 27, 201, 95, 31, 254, 141, 129, 118, 126, 89, 245, 209, 91, 110, 166, 40, 131, 24, 70, 5, 40, 139, 177, 38, 168, 80, 113, 221, 241, 54, 137, 148, 106 };
						message = ConnectionFactories.DecryptString(data);
						// The argument fills {0} and ProductName fills {1}. string.Format throws
						// FormatException if the decoded text refers to index 2 or higher.
						message = string.Format(message, argument, ProductName);
					}
					else
					{
						data = new byte[] { 63, 152, 137, 47, 211, 252, 148, 148, 246, 184, 6, 52, 143, 180, 29, 121, 157, 30, 63, 186, 27, 196, 251, 109, 46, 93, 198, 67, 212, 19, 42, 192, 67, 185, 144, 161, 164, 128, 232, 181, 14, 171, 110, 1, 89, 171, 211, 216, 11, 85, 25, 42, 11, 182, 11, 13, 85, 13, 82, 26, 235, 34, 250, 7, 0, 119, 136, 63, 220, 110, 46, 127, 237, 108, 188, 147, 233, 222, 83, 215, 103, 252, 145, 194, 138, 205, 9, 116, 23, 64, 137, 17, 161, 235, 202, 152, 216, 169, 171, 97, 15, 198, 22, 96, 132, 166, 221, 212, 99, 74, 187, 244, 84, 46, 18, 171, 237, 57, 234, 189, 106, 118, 222, 58, 92, 255, 252, 50, 132, 131, 52, 199, 118, 150, 21, 40, 30, 84, 255, 215, 117, 181, 78, 163 };
						message = ConnectionFactories.DecryptString(data);
					}
					break;
				case 3:
					// Like code 1, this returns the decoded text with no formatting.
					data = new byte[] { 85, 7, 153, 130, 65, 212, 251, 231, 251, 113, 35, 199, 110, 66, 191, 101, 7, 10, 217, 88, 17, 225, 117, 209, 109, 204, 204, 232, 109, 125, 245, 155, 56, 115, 132, 212, 109, 120, 219, 105, 132, 163, 219, 1, 82, 232, 25, 121, 196, 52, 127, 156, 229, 62, 49, 37, 85, 143, 140, 154, 141, 77, 38, 166, 226, 138, 219, 34, 202, 90, 134, 228, 198, 151, 198, 178, 65, 243, 15, 186, 141, 57, 146, 37, 160, 34, 21, 182, 169, 184, 13, 199, 190, 206, 197, 26, 54, 178, 200, 155, 93, 72, 19, 174, 115, 136, 110, 2, 58, 213, 195, 30, 28, 59, 170, 126, 237, 244, 228, 176, 86, 141, 196, 83, 59, 207, 143, 49, 129, 97, 32, 175, 243, 235, 3, 185, 25, 231, 63, 181, 174, 40, 112, 161, 73, 217, 81, 20, 95, 7, 91, 182 };
					message = ConnectionFactories.DecryptString(data);
					break;
				case 4:
					data = new byte[] { 165, 206, 212, 58, 204, 199, 87, 91, 109, 176, 182, 21, 135, 247, 132, 182, 62, 223, 93, 89, 147, 149, 79, 134, 251, 212, 212, 54, 53, 91, 240, 89, 53, 45, 117, 123, 32, 182, 250, 176, 157, 187, 99, 107, 155, 145, 73, 190, 191, 131, 54, 172, 10, 37, 64, 116, 185, 97, 194, 145, 62, 242, 208, 191, 1, 18, 160, 84, 185, 19, 43, 229, 184, 36, 152, 124, 246, 156, 79, 38 };
					message = ConnectionFactories.DecryptString(data);
					break;
				case 5:
					data = new byte[] { 65, 62, 196, 231, 199, 117, 107, 33, 81, 39, 247, 169, 5, 149, 110, 96, 43, 193, 120, 193, 61, 161, 150, 232, 32, 178, 54, 9, 106, 12, 129, 241, 45, 153, 202, 64, 145, 84, 2, 162, 108, 35, 212, 151, 219, 46, 3, 48, 110, 124, 176, 177, 88, 79, 127, 199, 142, 237, 162, 107, 207, 29, 18, 198, 121, 171, 69, 190, 124, 11, 245, 228, 247, 209, 155, 246, 64, 31, 171, 252, 202, 11, 63, 175, 88, 121, 11, 91, 113, 239, 65, 8, 214, 1, 247, 219, 215, 34, 36, 110, 159, 196, 51, 145 };
					message = ConnectionFactories.DecryptString(data);
					// Both format values are fixed, so the result does not depend on the argument.
					message = string.Format(message, ProductName, "SQLite");
					break;
				case 6:
					data = new byte[] { 136, 95, 53, 189, 177, 177, 211, 206, 208, 234, 12, 226, 158, 17, 104, 58, 143, 87, 130, 197, 133, 115, 132, 78, 158, 122, 232, 80, 4, 178, 84, 185, 17, 225, 21, 29, 170, 58, 159, 132, 151, 65, 153, 142, 139, 228, 79, 192, 191, 92, 57, 174, 200, 27, 55, 194, 155, 40, 182, 187, 249, 202, 33, 215, 222, 133, 107, 83, 237, 229, 82, 128, 117, 100, 42, 151, 95, 18, 124, 36, 231, 20, 121, 156, 52, 190, 232, 131, 55, 177, 68, 193, 199, 88, 252, 121, 64, 56, 255, 220, 23, 188, 51, 155, 25, 79, 128, 122, 179, 208, 31, 35, 198, 246, 90, 185, 58, 227, 61, 119, 74, 171, 92, 77, 212, 203, 69, 243 };
					message = ConnectionFactories.DecryptString(data);
					// The order is reversed from codes 2, 7 and 8: ProductName is {0} and the
					// argument is {1}. A null argument is formatted as an empty string.
					message = string.Format(message, ProductName, argument);
					break;
				case 7:
					data = new byte[] { 35, 246, 91, 105, 0, 203, 161, 36, 174, 63, 40, 179, 230, 57, 196, 138, 245, 144, 216, 25, 129, 104, 131, 78, 4, 18, 209, 26, 103, 248, 244, 55, 13, 46, 187, 135, 212, 208, 11, 66, 92, 165, 226, 56, 92, 208, 24, 67, 187, 128, 173, 120, 90, 23, 98, 68, 0, 85, 11, 219, 73, 99, 64, 132, 37, 46, 223, 74, 234, 107, 59, 66, 45, 16, 71, 231, 1, 0, 142, 116, 2, 134, 113, 14, 180, 247, 180, 248 };
					message = ConnectionFactories.DecryptString(data);
					// The argument is {0} and ProductName is {1}, as in the non-null branch of
					// code 2.
					message = string.Format(message, argument, ProductName);
					break;
				case 8:
					data = new byte[] { 93, 17, 100, 138, 202, 245, 226, 186, 92, 31, 15, 114, 206, 86, 82, 158, 253, 201, 132, 214, 20, 146, 147, 132, 171, 76, 207, 121, 23, 82, 93, 195, 136, 76, 195, 245, 209, 84, 108, 208, 73, 105, 187, 47, 93, 14, 106, 126, 215, 139, 44, 247, 115, 170, 248, 241, 222, 26, 20, 246, 161, 105, 50, 184, 235, 67, 77, 204, 96, 116, 89, 83, 1, 63, 48, 68, 175, 215, 112, 193, 15, 96, 81, 15, 137, 140, 71, 67, 91, 131, 136, 67, 36, 127, 54, 150, 16, 182, 41, 137, 168, 94, 58, 205, 155, 191, 231, 180, 80, 146, 229, 185, 226, 244, 242, 194, 103, 115, 168, 39, 221, 1, 23, 208, 14, 127, 204, 12 };
					message = ConnectionFactories.DecryptString(data);
					message = string.Format(message, argument, ProductName);
					break;
				case 9:
					data = new byte[] { 31, 202, 82, 100, 41, 193, 88, 64, 88, 165, 22, 170, 244, 230, 35, 177, 173, 159, 157, 244, 186, 90, 200, 213, 173, 154, 19, 209, 146, 144, 37, 145, 82, 90, 76, 48, 142, 54, 30, 184, 23, 90, 71, 80, 17, 228, 230, 216, 135, 191, 200, 49, 99, 58, 188, 226, 60, 87, 202, 85, 115, 25, 181, 45 };
					message = ConnectionFactories.DecryptString(data);
					// Only ProductName is supplied, so the decoded text may use index 0 alone.
					message = string.Format(message, ProductName);
					break;
				default:
					// Codes outside 1..9, including zero and negative values, fall through to
					// here, so callers must handle a null message.
					message = null;
					break;
			}
			return message;
		}
	}
}
