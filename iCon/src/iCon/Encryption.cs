/*
 * Encrypts and decrypts strings with a password-derived Rijndael key and IV, and carries the
 * ciphertext as Base64 text. The public string methods derive the key material, then hand off to
 * the private byte-array overloads, which stream the data through a CryptoStream. Both directions
 * derive with the same fixed salt and take key and IV in the same order, so a string decrypts only
 * with the password it was encrypted with.
 */
namespace iCon
{
    using System;
    using System.IO;
    using System.Text;
    using System.Security.Cryptography;

    public class Encryption
    {
        /// <summary>
        /// Writes through the encryptor into a memory buffer, so the output is the full ciphertext,
        /// padding included.
        /// </summary>
        private static byte[] EncryptString(byte[] clearText, byte[] Key, byte[] IV)
        {
            MemoryStream msEncrypt = new MemoryStream();
            Rijndael alg = Rijndael.Create();
            alg.Key = Key;
            alg.IV = IV;
            CryptoStream csEncrypt = new CryptoStream(msEncrypt, alg.CreateEncryptor(), CryptoStreamMode.Write);
            csEncrypt.Write(clearText, 0, clearText.Length);
            // Closing flushes the final padded block into the buffer, so ToArray must come after
            // it or the last block is lost.
            csEncrypt.Close();
            return msEncrypt.ToArray();
        }

        public static String EncryptString(String clearText, String Password)
        {
            byte[] clearBytes =
                 System.Text.Encoding.Unicode.GetBytes(clearText);
            PasswordDeriveBytes pdb = new PasswordDeriveBytes(Password,
                new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
                        0x00, 0x00, 0x00, 0x00, 0x00, 0x00 });
            // Successive GetBytes calls continue one derived stream, so the key and IV come out
            // different; DecryptString must request them in the same 32-then-16 order.
            byte[] encryptedData = Encryption.EncryptString(clearBytes,
                     pdb.GetBytes(32), pdb.GetBytes(16));
            return Convert.ToBase64String(encryptedData);
        }

        private static byte[] DecryptString(byte[] cipherData, byte[] Key, byte[] IV)
        {
            MemoryStream msDecrypt = new MemoryStream();
            Rijndael alg = Rijndael.Create();
            alg.Key = Key;
            alg.IV = IV;
            CryptoStream csDecrypt = new CryptoStream(msDecrypt, alg.CreateDecryptor(), CryptoStreamMode.Write);
            csDecrypt.Write(cipherData, 0, cipherData.Length);
            csDecrypt.Close();
            return msDecrypt.ToArray();
        }

        public static String DecryptString(string cipherText, String Password)
        {
            // Invalid Base64 throws here, before any key derivation.
            byte[] cipherBytes = Convert.FromBase64String(cipherText);
            PasswordDeriveBytes pdb = new PasswordDeriveBytes(Password,
                new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
                        0x00, 0x00, 0x00, 0x00, 0x00, 0x00 });
            byte[] decryptedData = Encryption.DecryptString(cipherBytes,
                pdb.GetBytes(32), pdb.GetBytes(16));
            // Must match the UTF-16 encoding used on encryption to give back the original text.
            return System.Text.Encoding.Unicode.GetString(decryptedData);
        }
    }
}
