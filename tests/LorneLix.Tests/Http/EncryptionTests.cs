using System;
using LorneLix.Net.Http;
using Xunit;

namespace LorneLix.Tests.Http
{
    public class EncryptionTests
    {
        [Fact]
        public void TextRoundTripsAndTextOfTheOlderSchemeStillDecrypts()
        {
            const string clear = "Data Source=db;Password=pä$$";
            var encrypted = Encryption.Encrypt(clear);
            Assert.StartsWith("*", encrypted);
            Assert.DoesNotContain("Password", encrypted);
            Assert.Equal(clear, Encryption.Decrypt(encrypted));

            // Values without the marker were written by OldEncryption.
            var old = OldEncryption.Encrypt("Data Source=db;Password=old");
            Assert.NotEqual("Data Source=db;Password=old", old);
            Assert.Equal("Data Source=db;Password=old", Encryption.Decrypt(old));

            // Marked text that does not unprotect here reads as null.
            Assert.Null(Encryption.Decrypt("*" + Convert.ToBase64String(new byte[64])));
        }
    }
}
