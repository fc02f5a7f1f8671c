/*
 * Stateless helpers for opening layout packages. They derive an AES key from a public key and a
 * salt, decrypt AES-CBC data, compute Base64 SHA-256 hashes and check RSA SHA-256 signatures.
 * Callers combine these steps themselves.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace DisplayBoardServer.Render.LayoutPackages
{
    internal static class LayoutPackageCrypto
    {
        /// <summary>
        /// The key is the SHA-256 hash of a fixed prefix, the public-key XML and the Base64 salt,
        /// joined by "|". That yields 32 bytes, the size DecryptAes needs for AES-256.
        /// </summary>
        public static byte[] DerivePackageKey(string publicKeyXml, byte[] salt)
        {
            var keySource = Encoding.UTF8.GetBytes("DisplayBoard.LayoutPackage.v1|" + publicKeyXml + "|" + Convert.ToBase64String(salt));
            using (var sha256 = SHA256.Create())
            {
                return sha256.ComputeHash(keySource);
            }
        }

        /// <summary>
        /// Expects a 32-byte key and a 16-byte IV. A wrong key or damaged data usually fails the
        /// PKCS7 padding check and throws while the stream is copied.
        /// </summary>
        public static byte[] DecryptAes(byte[] encryptedBytes, byte[] key, byte[] iv)
        {
            using (var aes = new AesCryptoServiceProvider())
            {
                aes.KeySize = 256;
                aes.BlockSize = 128;
                aes.Mode = CipherMode.CBC;
                aes.Padding = PaddingMode.PKCS7;
                aes.Key = key;
                aes.IV = iv;

                using (var input = new MemoryStream(encryptedBytes))
                using (var crypto = new CryptoStream(input, aes.CreateDecryptor(), CryptoStreamMode.Read))
                using (var output = new MemoryStream())
                {
                    crypto.CopyTo(output);
                    return output.ToArray();
                }
            }
        }

        public static string ComputeSha256Base64(byte[] bytes)
        {
            using (var sha256 = SHA256.Create())
            {
                return Convert.ToBase64String(sha256.ComputeHash(bytes));
            }
        }

        public static bool VerifyData(RSACryptoServiceProvider rsa, byte[] data, string signatureBase64)
        {
            // A blank signature returns false instead of reaching Convert.FromBase64String. A
            // malformed signature that is not blank still throws FormatException.
            if (string.IsNullOrWhiteSpace(signatureBase64))
            {
                return false;
            }

            return rsa.VerifyData(data, CryptoConfig.MapNameToOID("SHA256"), Convert.FromBase64String(signatureBase64));
        }
    }
}
