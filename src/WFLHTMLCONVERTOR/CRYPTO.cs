/*
 * Encrypts a text with AES under a key derived from the CryptoPassPhrase setting and returns the
 * ciphertext as Base64; the setting is read again on every call.
 */
using System;
using System.Configuration;
using System.Security.Cryptography;
using System.Text;

namespace Eska.Enterprise.Core.Utilities
{
    /// <summary>
    /// encrypts the values carried by the mail's action links (AES keyed by the CryptoPassPhrase setting, Base64 out)
    /// </summary>
    public static class CRYPTO
    {
        private static string sPassPhrase { get { return ConfigurationManager.AppSettings["CryptoPassPhrase"]; } }

        public static string Encrypt(string sPlainText)
        {
            using (Aes oAes = Aes.Create())
            using (SHA256 oSha = SHA256.Create())
            {
                // SHA-256 always gives 32 bytes, so a pass phrase of any length becomes an AES-256
                // key; a missing setting makes GetBytes throw on null.
                oAes.Key = oSha.ComputeHash(Encoding.UTF8.GetBytes(sPassPhrase));
                // The IV is fixed, so the same text under the same pass phrase always gives the
                // same Base64, which lets the tests rebuild expected link parameters by encrypting
                // again.
                oAes.IV = new byte[16];
                byte[] plain = Encoding.UTF8.GetBytes(sPlainText);
                using (ICryptoTransform oEncryptor = oAes.CreateEncryptor())
                {
                    return Convert.ToBase64String(oEncryptor.TransformFinalBlock(plain, 0, plain.Length));
                }
            }
        }
    }
}
