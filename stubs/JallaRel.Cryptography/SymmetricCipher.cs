// Stand-in: the product's block cipher for its hidden strings and key material. By this
// project's rules those stay hidden, so this stand-in decodes nothing: the output buffer is left
// as it is (zeros), and every hidden text reads as empty.
using System;

namespace JallaRel.Cryptography
{
	internal sealed class SymmetricCipher
	{
		public void SetKey(byte[] key)
		{
		}

		public void DecryptCbc(byte[] input, int inputOffset, int count, byte[] output, int outputOffset, byte[] iv)
		{
		}
	}
}
