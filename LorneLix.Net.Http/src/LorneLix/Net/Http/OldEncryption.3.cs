using System;
using System.Text;
using System.Security.Cryptography;
using System.IO;

namespace lornelix.Net.Http
{
   /// <summary>
   /// Provides symmetric encryption/desycrption ussing the the rijndeal algoritm. 
   /// </summary>
   public static class OldEncryption
   {
      private const string key1Str = "ENCRYPTION_KEY_PLACEHOLDER";

      public static string Encrypt(string  Source)
      {
         RijndaelManaged Algo = new RijndaelManaged();

         if(Source==null || Source.Length==0) 
            return "";
               		
         // Characters outside ASCII become '?', so they do not survive the round trip.
         byte[] inputbb = System.Text.Encoding.ASCII.GetBytes(Source);
         MemoryStream ms = new MemoryStream();
            
         Algo.Key = GetLegalKey(key1Str);
         Algo.IV =  GetLegalIV(key1Str,Algo.IV.Length);

         CryptoStream encStream = new CryptoStream(ms, Algo.CreateEncryptor(), CryptoStreamMode.Write);
         encStream.Write (inputbb,0,inputbb.Length);
         // Writes the padded last block. Without it the output is cut short and Decrypt fails.
         encStream.FlushFinalBlock();
         // GetBuffer can return more bytes than were written, so only ms.Length bytes go into the
         // Base64 text.
         return Convert.ToBase64String(ms.GetBuffer(), 0, (int)ms.Length);    
      }

      public static string Decrypt(string Source)
      {
         RijndaelManaged Algo = new RijndaelManaged();

         if(Source==null || Source.Length==0) 
            return "";

         // Input that is not valid Base64 throws here.
         byte[] inputbb = Convert.FromBase64String(Source);
         MemoryStream ms = new MemoryStream(inputbb,0,inputbb.Length);

         Algo.Key = GetLegalKey(key1Str);
         Algo.IV =  GetLegalIV(key1Str,Algo.IV.Length);

         CryptoStream decStream = new CryptoStream(ms, Algo.CreateDecryptor(), CryptoStreamMode.Read);
       
         StreamReader tr = new StreamReader(decStream);
         return tr.ReadToEnd();
      }

      /// <summary>
      /// The key may have to be formatted in a legal way so that the method always makes sure that the key is accepted by the algorithm
      /// in the past this has crashed the system
      /// </summary>
      private static byte[] GetLegalIV(string Vector,int ivLength)
      {
         // Takes the first ivLength characters of the key string as the IV, so the key must be at
         // least that long or Substring throws.
         return  System.Text.Encoding.ASCII.GetBytes(Vector.Substring(0,ivLength));
      }
   
      /// <summary>
      /// The key may have to be formatted in a legal way so that the method always makes sure that the key is accepted by the algorithm
      /// in the past this has crashed the system
      /// </summary>
      private static byte[] GetLegalKey(string Key)
      {
         RijndaelManaged Algo = new RijndaelManaged();
         if(Algo.LegalKeySizes.Length>0)
         {
            int keySize = Algo.LegalKeySizes[0].MinSize;
            // Rounds the key's bit count up to a legal size. A 20-character key gives 160 bits, so
            // 128 becomes 192, which means 24 bytes with 4 spaces of padding.
            while(Key.Length*8 > keySize && Algo.LegalKeySizes[0].SkipSize>0 && keySize < Algo.LegalKeySizes[0].MaxSize)
            {
               keySize+=Algo.LegalKeySizes[0].SkipSize;
            }
            if(Key.Length > keySize/8)
            {
               return  System.Text.Encoding.ASCII.GetBytes(Key.Substring(0,keySize/8));
            }
            else
               return  System.Text.Encoding.ASCII.GetBytes(Key.PadRight(keySize/8,' '));
         }
         else
            return  System.Text.Encoding.ASCII.GetBytes(Key);
      }
   }
}
