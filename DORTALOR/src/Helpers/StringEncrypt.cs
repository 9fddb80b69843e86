/*
 * Turns a string into Base64 AES ciphertext and back; both methods build the key from the key
 * string's UTF-8 bytes and use the same fixed 16-byte IV, so text only decrypts under the same
 * key.
 */
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace DORTALOR.Helpers
{
    internal class StringEncrypt
    {
        public static string EncryptString(string key, string plainInput)
        {
            byte[] iv = new byte[16];
            byte[] array;

            using (Aes aes = Aes.Create())
            {
                // AES accepts only 16, 24 or 32 byte keys, so the key's UTF-8 length selects
                // AES-128, -192 or -256, and any other length makes this assignment throw.
                aes.Key = Encoding.UTF8.GetBytes(key);
                aes.IV = iv;

                ICryptoTransform encryptor = aes.CreateEncryptor(aes.Key, aes.IV);
                using (MemoryStream ms = new MemoryStream())
                {
                    using (CryptoStream cryptoStream = new CryptoStream(ms, encryptor, CryptoStreamMode.Write))
                    {
                        using (StreamWriter sw = new StreamWriter(cryptoStream))
                        {
                            sw.Write(plainInput);
                        }
                        // Read only after the writer is disposed, which closes the CryptoStream so
                        // it writes the final padded block; ToArray still works on the closed
                        // MemoryStream.
                        array = ms.ToArray();
                    }
                }
            }

            return Convert.ToBase64String(array);
        }

        // Decryption method
        public static string DecryptString(string key, string cipherText)
        {
            byte[] iv = new byte[16];
            // Undoes EncryptString's last step; input that is not valid Base64 throws
            // FormatException here.
            byte[] buffer = Convert.FromBase64String(cipherText);

            using (Aes aes = Aes.Create())
            {
                aes.Key = Encoding.UTF8.GetBytes(key);
                aes.IV = iv;
                ICryptoTransform decryptor = aes.CreateDecryptor(aes.Key, aes.IV);

                using (MemoryStream ms = new MemoryStream(buffer))
                {
                    using (CryptoStream cryptoStream = new CryptoStream(ms, decryptor, CryptoStreamMode.Read))
                    {
                        using (StreamReader sr = new StreamReader(cryptoStream))
                        {
                            return sr.ReadToEnd();
                        }
                    }
                }
            }
        }
    }
}
