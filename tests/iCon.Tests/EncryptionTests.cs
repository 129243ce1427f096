/*
 * Round-trips a string through Encryption and checks that a password differing only in letter case
 * does not recover it.
 */
using System.Security.Cryptography;
using Xunit;

namespace iCon.Tests
{
    public class EncryptionTests
    {
        [Fact]
        public void TextComesBackOnlyWithTheSamePassword()
        {
            string sCipher = Encryption.EncryptString("nico@example.org", "secret");

            Assert.NotEqual("nico@example.org", sCipher);
            Assert.Equal("nico@example.org", Encryption.DecryptString(sCipher, "secret"));
            string sOther = null;
            try
            {
                sOther = Encryption.DecryptString(sCipher, "Secret");
            }
            catch (CryptographicException)
            {
                // A wrong key usually breaks the padding.
            }
            // sOther stays null if decryption threw, so this assert holds both when the wrong key
            // fails and when it yields other text.
            Assert.NotEqual("nico@example.org", sOther);
        }
    }
}
