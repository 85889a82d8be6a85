/*
 * Decrypts byte buffers with one lazily created, shared cipher and unpacks a length-prefixed
 * payload from the plaintext. Each decrypt method runs CBC decryption over the whole input with a
 * fresh 8-byte IV buffer, reads a 16-bit length from the first two plaintext bytes, and returns
 * that many bytes from offset 2 as a string or byte array.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using JallaRel.Common;

namespace JallaRel.Common
{
    internal class ConnectionFactories
    {
        /// <summary>
        /// Returns a new key array on each call, since an array initializer allocates a fresh array
        /// every time.
        /// </summary>
        private static byte[] Salt()
        {
            byte[] salt = {
              0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
              0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00
            };
            return salt;
        }

        public static string DecryptString(byte[] obfocator)
        {
            JallaRel.Cryptography.SymmetricCipher td = ConnectionFactories.TripleDesProvider;
            byte[] TDESPlainText = new byte[obfocator.Length];
            td.DecryptCbc(obfocator, 0, obfocator.Length, TDESPlainText, 0, new byte[8]);
            // Length prefix is little-endian: plaintext starting 0x05, 0x00 gives 5, so bytes 2
            // through 6 are decoded; a prefix above the plaintext length minus two makes GetString
            // throw.
            int len = (((int)TDESPlainText[1]) << 8) | ((int)TDESPlainText[0]);
            return System.Text.Encoding.Default.GetString(TDESPlainText, 2, len);
        }

        public static byte[] DecryptBytes(byte[] obfocator)
        {
            JallaRel.Cryptography.SymmetricCipher td = ConnectionFactories.TripleDesProvider;
            byte[] TDESPlainText = new byte[obfocator.Length];

            td.DecryptCbc(obfocator, 0, obfocator.Length, TDESPlainText, 0, new byte[8]);
            int len = (((int)TDESPlainText[1]) << 8) | ((int)TDESPlainText[0]);
            byte[] fuzz = new byte[len];
            System.Buffer.BlockCopy(TDESPlainText, 2, fuzz, 0, len);

            return fuzz;
        }

        public static byte[] DecryptBuffer(byte[] obfocator, byte[] output, byte[] reserved)
        {
            // Plaintext goes into the caller's output array, which must hold at least
            // obfocator.Length bytes; the returned payload is a separate copy.
            ConnectionFactories.TripleDesProvider.DecryptCbc(obfocator, 0, obfocator.Length, output, 0, new byte[8]);
            int len = (((int)output[1]) << 8) | ((int)output[0]);
            byte[] fuzz = new byte[len];
            System.Buffer.BlockCopy(output, 2, fuzz, 0, len);

            return fuzz;
        }

        private static JallaRel.Cryptography.SymmetricCipher _tripleDesProvider;

        private static JallaRel.Cryptography.SymmetricCipher TripleDesProvider
        {
            get
            {
                // The lock makes concurrent first calls create and key only one instance, which
                // later calls reuse.
                lock (typeof(ConnectionFactories))
                {
                    if (_tripleDesProvider != null)
                    {
                        return _tripleDesProvider;
                    }
                    _tripleDesProvider = new JallaRel.Cryptography.SymmetricCipher();
                    _tripleDesProvider.SetKey(Salt());

                    return _tripleDesProvider;
                }
            }
        }

    }
}
