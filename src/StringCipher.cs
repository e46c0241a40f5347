/*
 * Encrypts and decrypts strings with AES, using a key and IV that SetPassword derives from a
 * password; SetPassword must run before Encrypt or Decrypt. Text travels as UTF-16 bytes and
 * ciphertext as Base64.
 */
using System;
using System.IO;
using System.Security.Cryptography;

namespace SyreVel
{
    public static class StringCipher
    {
        private static Rfc2898DeriveBytes _pdb;
        private static Aes encryptor;

        public static void SetPassword(string password)
        {
            // Rfc2898DeriveBytes returns consecutive bytes, so the key is the first 32 and the IV
            // the next 16, and reading them in another order changes both. Key and IV stay fixed,
            // so equal texts always encrypt to equal strings.
            _pdb = new Rfc2898DeriveBytes(password,
                new byte[] { /* salt placeholder */ 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 });
            encryptor = Aes.Create();
            encryptor.Key = _pdb.GetBytes(32);
            encryptor.IV = _pdb.GetBytes(16);
        }

        public static string Encrypt(string clearText)
        {
            byte[] clearBytes = System.Text.Encoding.Unicode.GetBytes(clearText);

            using (MemoryStream ms = new MemoryStream())
            {
                using (CryptoStream cs = new CryptoStream(ms, encryptor.CreateEncryptor(),
                    CryptoStreamMode.Write))
                {
                    cs.Write(clearBytes, 0, clearBytes.Length);
                    cs.Close();
                }
                clearText = Convert.ToBase64String(ms.ToArray());

            }

            return clearText;
        }

        public static string Decrypt(string cipherText)
        {
            // Base64 has no spaces, so each space is turned back into '+', a character some
            // transports turn into a space.
            cipherText = cipherText.Replace(" ", "+");
            byte[] cipherBytes;
            try
            {
                cipherBytes = Convert.FromBase64String(cipherText);
            } catch (Exception e)
            {
                // Only Base64 errors are caught. They are logged and the input comes back with its
                // spaces already replaced, while a failure in decryption itself still throws.
                GameCore.LogErr("Unable to decrypt text: '{0}'. {1}",cipherText, e.ToString());
                return cipherText;
            }
            

            using (MemoryStream ms = new MemoryStream())
            {
                using (CryptoStream cs = new CryptoStream(ms, encryptor.CreateDecryptor(),
                    CryptoStreamMode.Write))
                {
                    cs.Write(cipherBytes, 0, cipherBytes.Length);
                    cs.Close();
                }
                cipherText = System.Text.Encoding.Unicode.GetString(ms.ToArray());
            }

            return cipherText;
        }
    }
}
