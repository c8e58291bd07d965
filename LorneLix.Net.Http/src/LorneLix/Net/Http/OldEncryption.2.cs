using System;
using System.Text;
using System.IO;
using System.Security.Cryptography;

namespace LorneLix.Net.Http
{
	public static class OldEncryption
	{
        private const string key1Str = "ENCRYPTION_KEY_PLACEHOLDER_VALUE_0123456789";

		/// <summary>
		/// Encrypts the specified string using the Rijndael algorithm and a hardcoded key.
		/// </summary>
		/// <param name="Source">The string to encrypt.</param>
		/// <returns>The encrypted string.</returns>
		public static string Encrypt(string Source)
		{
			RijndaelManaged rijndaelManaged = new RijndaelManaged();

			//Check arguments.
			if ( Source == null || Source.Length <= 0 )
			{
				return "";
			}

			byte[] sourceBytes = Encoding.ASCII.GetBytes(Source);

			MemoryStream ms = new MemoryStream();
			rijndaelManaged.Key = GetLegalKey(key1Str );
			// Set the initialisation vector to the key itself
			rijndaelManaged.IV = GetLegalIV(key1Str, rijndaelManaged.IV.Length);

			CryptoStream cs = new CryptoStream(ms, rijndaelManaged.CreateEncryptor(), CryptoStreamMode.Write);
			cs.Write(sourceBytes, 0, sourceBytes.Length);
			// Writes the final padded block so that ms holds the whole ciphertext before it is
			// read.
			cs.FlushFinalBlock();

			//Return the encrypted buffer.
			return Convert.ToBase64String(ms.GetBuffer(), 0, (int) ms.Length);
		}

		public static string Decrypt(String Source)
		{
			RijndaelManaged rijndaelManaged = new RijndaelManaged();

			//Check arguments.
			if ( Source == null || Source.Length <= 0 )
			{
				return "";
			}

			// Input that is not valid Base64 throws a FormatException here.
			byte[] sourceBytes = Convert.FromBase64String(Source);

			MemoryStream ms = new MemoryStream(sourceBytes, 0, sourceBytes.Length);
			rijndaelManaged.Key = GetLegalKey(key1Str);
			// Set the initialisation vector to the key itself
			rijndaelManaged.IV = GetLegalIV(key1Str, rijndaelManaged.IV.Length);

			CryptoStream cs = new CryptoStream(ms, rijndaelManaged.CreateDecryptor(), CryptoStreamMode.Read);
			StreamReader sr = new StreamReader(cs);

			//Return the decrypted string.
			return sr.ReadToEnd();
		}

		/// <summary>
		/// The string must be at least ivLength characters long, or Substring throws.
		/// </summary>
		private static byte[] GetLegalIV(String Vector, int ivLength)
		{
			return Encoding.ASCII.GetBytes(Vector.Substring(0, ivLength));
		}

		private static byte[] GetLegalKey(String Key)
		{
			RijndaelManaged rijndaelManaged = new RijndaelManaged();

			// With no legal sizes reported, the key's ASCII bytes are used unchanged.
			if (rijndaelManaged.LegalKeySizes.Length > 0)
			{
				// With Rijndael's 128 to 256 bit range in 64-bit steps, a 20-character key (160
				// bits) grows 128 to 192 bits and is padded to 24 bytes.
				int desiredSize = rijndaelManaged.LegalKeySizes[0].MinSize;
				// Grow from the smallest legal size in SkipSize steps until the key fits or
				// MaxSize is reached.
				while (Key.Length * 8 > desiredSize &&                 // too long
					rijndaelManaged.LegalKeySizes[0].SkipSize > 0 &&    // has steps
					desiredSize < rijndaelManaged.LegalKeySizes[0].MaxSize)
				{ // auto-cut
					desiredSize += rijndaelManaged.LegalKeySizes[0].SkipSize;
				}

				if (Key.Length > desiredSize / 8)
				{
					// if too long, chop
					return Encoding.ASCII.GetBytes(Key.Substring(0, desiredSize / 8));
				}

				// if too short, pad
				return Encoding.ASCII.GetBytes(Key.PadRight(desiredSize / 8, ' '));
			}
			return Encoding.ASCII.GetBytes(Key);
		}
	}
}
