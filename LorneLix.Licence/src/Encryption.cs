using System;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace LorneLix.Licence
{
    /// <summary>
    /// Repeating-key XOR followed by Base64 of the ASCII bytes. Decrypt gives back what Encrypt was
    /// given only while every XORed char stays below 128, because ASCII encoding turns other chars
    /// into '?'.
    /// </summary>
    internal static class Encryption
    {
        public static string Encrypt(string content, string key)
        {
            return EncodeTo64(xor(content, key));
        }


        public static string Decrypt(string content, string key)
        {
            return xor(DecodeFrom64(content), key);
        }



        /// <summary>
        /// The key index wraps back to 0, so key "ab" over "xyz" XORs with a, b, a. Running the
        /// result through again with the same key restores the input. A non-empty input needs a
        /// non-empty key, or Key[0] throws.
        /// </summary>
        public static string xor(string InputString, string Key)
        {
            /*Key--->  key for our Xor algo. 
            InputString--->   can be both string to encrypt or encrypted string. 
            if we pass string to encrypt it will return encrypted string
            if we pass encrypted string it will return actual string */

            int keyLenght, InputStringLenght;
            int k = 0;
            int i = 0;
            string ouputString;
            keyLenght = Key.Length;
            InputStringLenght = InputString.Length;
            char strChar, keyChar, PrintableChar;

            System.Text.StringBuilder sb = new StringBuilder();
            for (i = 0; i < InputStringLenght; i++)
            {// xoring
                if (k >= keyLenght)
                {
                    k = 0;
                }
                strChar = InputString[i];
                keyChar = Key[k];
                PrintableChar = (char)(strChar ^ keyChar);
                
                sb.Append(PrintableChar);//saving for displaying
                k += 1;
            }
            ouputString = sb.ToString();
            return ouputString;

        }//xor Func;

        /// <summary>
        /// Encodes an ASCII string to a base-64 encoded string.
        /// </summary>
        /// <param name="toEncode">The string to encode.</param>
        /// <returns>The base-64 encoded string</returns>
        public static string EncodeTo64(string toEncode)
        {
            byte[] toEncodeAsBytes = System.Text.Encoding.ASCII.GetBytes(toEncode);
            string returnValue = System.Convert.ToBase64String(toEncodeAsBytes);
            return returnValue;
        }

        /// <summary>
        /// Decodes a base-64 encoded string back into an ASCII string (cannot be null).
        /// Trailing characters after the base-64 data are ignored.
        /// </summary>
        /// <param name="encodedData">The string to decode.</param>
        /// <returns>The decoded string.</returns>
        public static string DecodeFrom64(string encodedData)
        {
            try
            {
                byte[] encodedDataAsBytes = System.Convert.FromBase64String(encodedData);

                string returnValue = System.Text.Encoding.ASCII.GetString(encodedDataAsBytes);

                return returnValue;
            }
            catch (System.FormatException fe)
            {
                // On malformed input, retries with the leading run of Base64 chars plus up to two
                // '=' and drops the rest. If that prefix has an invalid length, FromBase64String
                // throws a new FormatException from here; with no match at all, the original
                // exception is rethrown.
                var base64WithJunkMatcher = new Regex("^(?<Base64>[A-Za-z0-9+/]+={0,2})(?<Junk>.*)");
                var base64WithJunkMatch = base64WithJunkMatcher.Match(encodedData);
                if (base64WithJunkMatch.Success)
                {
                    var base64String = base64WithJunkMatch.Groups["Base64"].Value;
                    byte[] encodedDataAsBytes = System.Convert.FromBase64String(base64String);

                    string returnValue = System.Text.Encoding.ASCII.GetString(encodedDataAsBytes);
                    return returnValue;
                }

                throw;
            }

        }//Func DecodeFrom64

    }
}
