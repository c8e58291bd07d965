/*
 * Protects strings with Windows DPAPI at machine scope and prefixes the Base64 result with "*".
 * Decrypt uses that prefix to choose between this scheme and OldEncryption for unmarked input. It
 * returns null when DPAPI rejects the data. With LocalMachine scope, any process on the same
 * machine can decrypt the text, but another machine cannot.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace LorneLix.Net.Http
{
    public static class Encryption
    {
        private const string Marker = "*";

        /// <summary>
        /// Encrypts the specified clear text.
        /// </summary>
        /// <param name="clearText">The clear text.</param>
        /// <returns>encrypted text with a marker</returns>
        public static string Encrypt(string clearText)
        {
            if (clearText == null)
            {
                throw new ArgumentNullException("clearText");
            }

            byte[] dataToProtect = Encoding.UTF8.GetBytes(clearText);
            // Null entropy, so only the scope ties the ciphertext to this machine.
            byte[] encryptedData = ProtectedData.Protect(dataToProtect, null, DataProtectionScope.LocalMachine);

            //  always return text with a marker
            return AddMarker(Convert.ToBase64String(encryptedData));
        }

        /// <summary>
        /// Decrypts the specified encrypted text.
        /// </summary>
        /// <param name="input">The encrypted text.</param>
        /// <returns>clear text</returns>
        public static string Decrypt(string input)
        {
            if (input == null)
            {
                throw new ArgumentNullException("encryptedText");
            }

            // Text without the leading "*" is passed to OldEncryption unchanged.
            if (!HasMarker(input))
            {
                return OldEncryption.Decrypt(input);
            }

			//  remove marker
	        string textToDecrypt = RemoveMarker(input);
	        // This runs outside the try, so malformed Base64 throws FormatException instead of
	        // returning null.
	        byte[] bytesToBeDecrypted = Convert.FromBase64String(textToDecrypt);

	        try
	        {
				byte[] bytesDecrypted = ProtectedData.Unprotect(bytesToBeDecrypted, null, DataProtectionScope.LocalMachine);
				return Encoding.UTF8.GetString(bytesDecrypted);
	        }
			catch (CryptographicException)
			{
				// Null covers data protected on another machine or corrupted bytes.
				return null;
			}
        }

        #region [   Add/Remove '*' from input   ]

        private static string AddMarker(string input)
        {
            return Marker + input;
        }

        private static string RemoveMarker(string input)
        {
            // Strips exactly the one-character marker, e.g. "*QUJD" becomes "QUJD".
            return input.Substring(Marker.Length);
        }

        private static bool HasMarker(string input)
        {
            return input.StartsWith(Marker);
        }
        #endregion
    }
}
