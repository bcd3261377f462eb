/*
 * Encrypts strings with AES, taking both key and IV from one passphrase. The constructor hashes
 * the passphrase with SHA-256 and keeps all 32 bytes as the key. Encrypt writes the text through a
 * CryptoStream and returns it as Base64, or an empty string if anything throws.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Serialization;

namespace MELVOTIX.Models
{
    class AesEncryption
    {
        private readonly byte[] key;
        private readonly byte[] iv;

        public AesEncryption(string key)
        {
            using (SHA256 sha256 = SHA256.Create())
            {
                this.key = sha256.ComputeHash(Encoding.UTF8.GetBytes(key));
            }

            using (SHA256 sha256 = SHA256.Create())
            {
                // This repeats the key hash, so the IV always equals the key's first 16 bytes, and
                // the same passphrase and text always give the same output.
                this.iv = sha256.ComputeHash(Encoding.UTF8.GetBytes(key)).Take(16).ToArray();
            }

        }

        public string Encrypt(string plainText)
        {
            try
            {
                using (var aesAlg = Aes.Create())
                {
                    aesAlg.Key = key;
                    aesAlg.IV = iv;

                    var encryptor = aesAlg.CreateEncryptor(aesAlg.Key, aesAlg.IV);
                    using (var ms = new MemoryStream())
                    {
                        using (var cs = new CryptoStream(ms, encryptor, CryptoStreamMode.Write))
                        using (var sw = new StreamWriter(cs))
                        {
                            sw.Write(plainText);
                        }
                        // ms.ToArray runs only after the writer and CryptoStream are disposed,
                        // because disposal flushes the final padded block; reading it earlier
                        // would drop that block.
                        return Convert.ToBase64String(ms.ToArray());
                    }
                }
            }
            catch
            {
                return "";
            }

        }
    }
}
