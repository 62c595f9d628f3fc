/*
 * Reads the back office's eDIS and certificate settings from appSettings, and encrypts or decrypts
 * text with AES for them. Each property looks up its key on every access, so a missing key yields
 * null and a changed value is seen at once. The retry settings come back as text for the caller to
 * parse. AESEncodeDecode stores its IV inside its own output, so the same method and key serve
 * both directions.
 */
using System;
using System.Configuration;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace FT
{
    public static class ConfigManager
    {
        public static string EDIS_NSDL_SERVICE_URL => ConfigurationManager.AppSettings["EDIS_NSDL_SERVICE_URL"];
        public static string EDIS_CDSL_SERVICE_URL => ConfigurationManager.AppSettings["EDIS_CDSL_SERVICE_URL"];
        public static string EDIS_NSDL_REVOKE_SERVICE_URL => ConfigurationManager.AppSettings["EDIS_NSDL_REVOKE_SERVICE_URL"];
        public static string EDIS_NEWNETNET_EDIS_URL => ConfigurationManager.AppSettings["EDIS_NEWNETNET_EDIS_URL"];
        public static string EDIS_MULTI_ISIN_RESP_RETRY_TRIES => ConfigurationManager.AppSettings["EDIS_MULTI_ISIN_RESP_RETRY_TRIES"];
        public static string EDIS_MULTI_ISIN_RESP_RETRY_INTERVAL_MS => ConfigurationManager.AppSettings["EDIS_MULTI_ISIN_RESP_RETRY_INTERVAL_MS"];
        public static string EDIS_CDSL_ENCRDECR_KEY => ConfigurationManager.AppSettings["EDIS_CDSL_ENCRDECR_KEY"];
        public static string SSL_CERT_NAME => ConfigurationManager.AppSettings["SSL_CERT_NAME"];
        public static string SSL_CERT_PWD => ConfigurationManager.AppSettings["SSL_CERT_PWD"];

        /// <summary>AES (CBC, PKCS7) of value with the key text's UTF-8 bytes: 'E' gives Base64 of a fresh IV and the
        /// cipher text, 'D' reverses it. "" when the key or the value can't be used.</summary>
        public static string AESEncodeDecode(string value, char mode, string key)
        {
            try
            {
                using (Aes aes = Aes.Create())
                {
                    // The key text's UTF-8 bytes must number 16, 24 or 32, else this setter throws
                    // and the catch returns ""; e.g. "CdslBrokerKey#16" gives 16 bytes and
                    // AES-128, while "short key" gives 9 and fails.
                    aes.Key = Encoding.UTF8.GetBytes(key);
                    // Any mode other than 'E' decrypts.
                    if (mode == 'E')
                    {
                        aes.GenerateIV();
                        byte[] plain = Encoding.UTF8.GetBytes(value);
                        using (MemoryStream output = new MemoryStream())
                        {
                            // The 16-byte IV goes first so decryption can read it back from the
                            // same Base64 string.
                            output.Write(aes.IV, 0, aes.IV.Length);
                            byte[] cipher = aes.CreateEncryptor().TransformFinalBlock(plain, 0, plain.Length);
                            output.Write(cipher, 0, cipher.Length);
                            return Convert.ToBase64String(output.ToArray());
                        }
                    }
                    byte[] data = Convert.FromBase64String(value);
                    byte[] iv = new byte[16];
                    // Input shorter than 16 bytes makes this copy throw, which also ends in "".
                    Array.Copy(data, iv, 16);
                    aes.IV = iv;
                    return Encoding.UTF8.GetString(aes.CreateDecryptor().TransformFinalBlock(data, 16, data.Length - 16));
                }
            }
            catch (Exception)
            {
                return "";
            }
        }
    }
}
