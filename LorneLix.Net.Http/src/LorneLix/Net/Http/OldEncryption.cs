using System;
using System.IO;
using System.Text;
using System.Security.Cryptography;
using Microsoft.Win32;

namespace LorneLix.Net.Http
{
    /// <summary>
    /// Encrypt and Decrypt derive the same key and IV from key1Str, so output of one only
    /// round-trips through the other. Because the IV is fixed, equal inputs always give equal
    /// ciphertext.
    /// </summary>
    public static class OldEncryption
    {
        private const string key1Str = "PLACEHOLDER_ENCRYPTION_KEY_STRING_VALUE";

        /// <summary>
        /// Non-ASCII characters become '?' under ASCII encoding, so they do not survive a round
        /// trip.
        /// </summary>
        public static string Encrypt(string Source)
        {
            RijndaelManaged SharedCrypto = new RijndaelManaged();
            byte[] clearTextBytes;
            byte[] cipherTextBytes;

            // Null and empty input both map to an empty string rather than to ciphertext.
            if (null == Source || 0 == Source.Length)
                return "";

            // Array that will hold the string following encoding
            clearTextBytes = Encoding.ASCII.GetBytes(Source);

            // Create the memory stream that will serve as the output pipe
            MemoryStream ms = new MemoryStream();

            // Precompute the key to reduce processing during the encryption process
            SharedCrypto.Key = GetLegalKey(key1Str);

            // Precompute the IV to reduce processing during the encryption process
            SharedCrypto.IV = GetLegalIV(key1Str, SharedCrypto.IV.Length);

            // Build the encrypting pipe - writes through this pipe will be encrypted and
            // placed into the MemoryStream
            CryptoStream encrypt_pipe = new CryptoStream(ms, SharedCrypto.CreateEncryptor(), CryptoStreamMode.Write);

            // Write the bytes into the pipe
            encrypt_pipe.Write(clearTextBytes, 0, clearTextBytes.Length);
            // FlushFinalBlock writes the last padded block; reading the buffer before this would
            // drop the tail.
            encrypt_pipe.FlushFinalBlock();

            // At this point the encrypted value has been placed into MemoryStream, and
            // we're ready to take if from the MemoryStream and send to the recipient.
            cipherTextBytes = ms.GetBuffer();

            // Cipher text was loaded into a larger buffer, so only pass valid bytes to string constructor
            return Convert.ToBase64String(cipherTextBytes, 0, (int)ms.Length);
        }

        public static string Decrypt(string Source)
        {
            RijndaelManaged SharedCrypto = new RijndaelManaged();

            byte[] cipherTextBytes;

            if (null == Source || 0 == Source.Length)
                return "";

            // Throws FormatException when Source is not valid Base64.
            cipherTextBytes = Convert.FromBase64String(Source);

            MemoryStream ms = new MemoryStream(cipherTextBytes, 0, cipherTextBytes.Length);

            // Precompute the key to reduce processing during the encryption process
            SharedCrypto.Key = GetLegalKey(key1Str);

            // Precompute the IV to reduce processing during the encryption process
            SharedCrypto.IV = GetLegalIV(key1Str, SharedCrypto.IV.Length);

            // Create the decrypting pipe - you can't see the underlying stream, but reads from
            // this class will be decrypted on the fly, as they arrive.
            CryptoStream decrypt_pipe = new CryptoStream(ms, SharedCrypto.CreateDecryptor(), CryptoStreamMode.Read);

            // Now create a StreamReader to read, which will read from the cryptoStream, which
            // in turn will read from the MemoryStream.. and once past all the layers - will
            // produce a clear text representation of the original string.
            StreamReader sr = new StreamReader(decrypt_pipe);

            // StreamReader decodes UTF-8 by default, which reads the ASCII bytes Encrypt produced
            // unchanged.
            return sr.ReadToEnd();
        }

        /// <summary>
        /// Uses the first ivLength characters of the key string as the IV. The string must be at
        /// least ivLength characters long (16 for the default 128-bit block), or Substring throws.
        /// </summary>
        private static byte[] GetLegalIV(string Vector, int ivLength)
        {
            return Encoding.ASCII.GetBytes(Vector.Substring(0, ivLength));
        }

        private static byte[] GetLegalKey(string Key)
        {
            // Get a basic Rijndael object to server as provider of the various Properties
            RijndaelManaged SharedCrypto = new RijndaelManaged();

            // Simple case - no legal values specified, no need to modify the key
            if (0 == SharedCrypto.LegalKeySizes.Length)
                return Encoding.ASCII.GetBytes(Key);

            // Initialize with minimal legal size
            int largestLegalKeyLength = 0;
            // Steps from MinSize by SkipSize until the size covers the string's bits or reaches
            // MaxSize. Rijndael allows 128 to 256 bits in steps of 64. A 20-character key (160
            // bits) settles on 192 bits and is padded with 4 spaces to 24 bytes. A 40-character
            // key stops at 256 bits and is cut to 32 characters.
            int keyLength = SharedCrypto.LegalKeySizes[0].MinSize;

            // Since the Key is a string, it is 8 bits per character
            while (Key.Length * 8 > keyLength)
            {
                // Set aside the last legal length
                largestLegalKeyLength = keyLength;

                // Don't go past the maximum legal length
                if (SharedCrypto.LegalKeySizes[0].SkipSize <= 0)
                    break;
                if (keyLength >= SharedCrypto.LegalKeySizes[0].MaxSize)
                    break;

                // Allow for discrete jumps in legal sizes
                keyLength += SharedCrypto.LegalKeySizes[0].SkipSize;
            }

            // Truncate the string to the maximum legal length, if it is too long
            if (Key.Length > (keyLength / 8))
            {
                // Return the first N characters of the key
                return Encoding.ASCII.GetBytes(Key.Substring(0, keyLength / 8));
            }

            // Pad the string with spaces.  This is required in this case since the
            // string is too short.  If it is just too long, most providers will 
            // truncate it silently, but the short string case requires additional
            // processing.
            return Encoding.ASCII.GetBytes(Key.PadRight(keyLength / 8, ' '));
        }
    }
}
