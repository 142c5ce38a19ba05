/*
 * Decrypt turns Base64 text back into a string using a Rijndael cipher. The key is derived from
 * the caller's passphrase, and the IV comes from a fixed string. Nothing random is involved, so
 * the same passphrase always gives the same key and IV. Text from any encrypting side decrypts
 * only if it used the same salt, hash, iteration count and vector.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace SelveVik.AD.Shared
{
    public class CryptoHelper
    {
        /// <summary>
        /// These four settings feed the key and IV derivation in Decrypt, and changing any of them
        /// changes the key or IV it produces.
        /// </summary>
        private static int _iterations = 3;
        private static string _hash = "SHA1";
        private static string _salt = "SALT_PLACEHOLDER";
        private static string _vector = "VECTOR_PLACEHOLDER";

        public static string Decrypt(string cipherText, string key)
        {
            try
            {  
                using (var csp = new RijndaelManaged())
                {
                    var cipherBytes = Convert.FromBase64String(cipherText);
                    var pass = Encoding.UTF8.GetBytes(key);
                    var salt = Encoding.UTF8.GetBytes(_salt);

                    var deriveBytes = new PasswordDeriveBytes(pass, salt, _hash, _iterations);

                    // 256 / 8 asks for 32 bytes, which gives a 256-bit key.
                    csp.Key = deriveBytes.GetBytes(256 / 8);

                    var sha1 = new SHA1Managed();
                    // SHA1 returns 20 bytes, but the IV must match the cipher's block size, which
                    // defaults to 16 bytes (128 bits), so only the first 16 are kept.
                    csp.IV = sha1.ComputeHash(Encoding.UTF8.GetBytes(_vector)).Take(16).ToArray();

                    var dec = csp.CreateDecryptor();

                    var ms = new MemoryStream(cipherBytes);
                    var cs = new CryptoStream(ms, dec, CryptoStreamMode.Read);
                    var sr = new StreamReader(cs);
                    // The StreamReader decodes the decrypted bytes as UTF-8 by default.
                    string plainText = sr.ReadToEnd();

                    sr.Close();
                    cs.Close();
                    ms.Close();

                    csp.Clear();
                    return plainText;
                }

            }
            catch (Exception ex)
            {
                // Any failure, including bad Base64 from FromBase64String, reaches the caller as a
                // plain Exception carrying only the original message.
                throw new Exception(ex.Message);
            }
        }
    }
}
