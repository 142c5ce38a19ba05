/*
 * Checks the pieces the connector shares with the hub: CryptoHelper must decrypt text encrypted
 * with the same scheme on the hub's side, and the shared enums and JSON contracts must read as the
 * hub writes them. Encrypt reproduces that encryption locally, so the first test passes only while
 * both sides derive the same key and IV.
 */
using SelveVik.AD.Shared;
using SelveVik.Extensions;
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using Xunit;

namespace Security.Tests
{
    public class SharedTests
    {
        [Fact]
        public void DecryptsWhatTheHubEncryptedWithTheConnectorsKey()
        {
            var cipherText = Encrypt("ldap-password", "connector-key");

            Assert.Equal("ldap-password", CryptoHelper.Decrypt(cipherText, "connector-key"));
            // ThrowsAny accepts whatever exception type decrypting with the wrong key raises.
            Assert.ThrowsAny<Exception>(() => CryptoHelper.Decrypt(cipherText, "another-key"));
        }

        [Fact]
        public void TheContractsReadAsTheHubWritesThem()
        {
            Assert.Equal("Add User", RequestType.Add_User.GetDisplayName());
            Assert.Equal(51, (int)RequestType.Add_User);

            // JsonSerializerOptions.Web matches property names without regard to case, so
            // camelCase names such as isActive fill IsActive.
            var connector = JsonSerializer.Deserialize<Connector>("{\"name\":\"dc1\",\"isActive\":true,\"appVersion\":\"1.2.0\"}", JsonSerializerOptions.Web);
            Assert.True(connector.IsActive);
            Assert.Equal("1.2.0", connector.AppVersion);
        }

        /// <summary>
        /// The hub's side of CryptoHelper's scheme: AES with the key derived by PasswordDeriveBytes
        /// from the class's salt, hash and iterations, and the IV from SHA1 of its vector.
        /// </summary>
        private static string Encrypt(string plainText, string key)
        {
#pragma warning disable SYSLIB0041
            var deriveBytes = new PasswordDeriveBytes(Encoding.UTF8.GetBytes(key), Encoding.UTF8.GetBytes("SALT_PLACEHOLDER"), "SHA1", 3);
#pragma warning restore SYSLIB0041
            using (var aes = Aes.Create())
            {
                // 32 derived bytes select AES-256; the 20-byte SHA1 hash is cut to the 16 bytes
                // AES takes as an IV.
                aes.Key = deriveBytes.GetBytes(32);
                aes.IV = SHA1.HashData(Encoding.UTF8.GetBytes("VECTOR_PLACEHOLDER")).Take(16).ToArray();
                using (var output = new MemoryStream())
                {
                    // Disposing the CryptoStream writes the final padded block, so the output is
                    // read only after this block closes.
                    using (var crypto = new CryptoStream(output, aes.CreateEncryptor(), CryptoStreamMode.Write))
                    {
                        crypto.Write(Encoding.UTF8.GetBytes(plainText));
                    }
                    return Convert.ToBase64String(output.ToArray());
                }
            }
        }
    }
}
