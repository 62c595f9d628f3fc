using Microsoft.Practices.EnterpriseLibrary.Data;
using Newtonsoft.Json.Linq;
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Xml.Linq;

namespace FT.GenericBL
{
    public static class GenericMethods
    {
        /// <summary>The brokers' eDIS settings for the manager, and those of the default manager ''.</summary>
        public static DataSet GetEDISDetails(string managerIP)
        {
            // managerIP is the procedure's only parameter. The page tests send it empty.
            Database database = DatabaseFactory.CreateDatabase(GenericConfigManager.WEBADMIN_CONN_STRING, true);
            return database.ExecuteDataSet("stp_WAGetEDISDetails", managerIP);
        }

        /// <summary>The scrips as &lt;Scrips&gt;&lt;Scrip&gt;&lt;ISIN&gt;…&lt;/ISIN&gt;…&lt;/Scrip&gt;&lt;/Scrips&gt;, one element per field.</summary>
        public static string CreateScripDetailsXML(JArray scrips)
        {
            // A scrip that is not a JSON object, or a field holding an object or array, throws.
            // Field names become element names, e.g. {"Quantity":90} gives
            // <Quantity>90</Quantity>.
            return new XElement("Scrips", scrips.Select(scrip => new XElement("Scrip",
                ((JObject)scrip).Properties().Select(field => new XElement(field.Name, (string)field.Value)))))
                .ToString(SaveOptions.DisableFormatting);
        }

        /// <summary>The requestor id, today's date and the running number, e.g. NSDLBR01 261211 00002.</summary>
        public static string GenarateEDISUniqueRefNo(string requestorId, string count)
        {
            // PadLeft never truncates, so a count beyond five digits lengthens the reference. The
            // date is local time.
            return requestorId + DateTime.Now.ToString("yyMMdd") + count.PadLeft(5, '0');
        }

        /// <summary>Base64 RSA SHA-256 signature of text with the key of the PKCS#12 file (relative to the site).</summary>
        public static string DigitalSign(string certName, string certPwd, string text)
        {
            // The certificate is loaded from disk on every call. A rooted certName is used as is,
            // because Path.Combine drops the base directory.
            X509Certificate2 certificate = new X509Certificate2(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, certName), certPwd);
            // GetRSAPrivateKey gives null for a certificate without an RSA private key, which then
            // fails here.
            using (RSA rsa = certificate.GetRSAPrivateKey())
                return Convert.ToBase64String(rsa.SignData(Encoding.UTF8.GetBytes(text), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1));
        }

        public static string AESEncryptData(string text, string key)
        {
            // This encrypts only and gives "" on failure, as AESEncodeDecode does.
            return ConfigManager.AESEncodeDecode(text, 'E', key);
        }
    }
}
