/*
 * Checks the signing and AES helpers against the site's own certificate files and its Web.config
 * password.
 */
using FT;
using FT.GenericBL;
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Xml.Linq;
using Xunit;

namespace BackOffice.Tests
{
    public class GenericMethodsTests
    {
        private const string SiteFolder = "../../../../../src/BackOffice/";

        [Fact]
        public void DigitalSignVerifiesWithTheCertificatesPublicKey()
        {
            // The password comes from the site's SSL_CERT_PWD setting, so the test opens
            // broker.p12 the same way the site would.
            string password = XDocument.Load(SiteFolder + "Web.config").Descendants("add")
                .First(setting => (string)setting.Attribute("key") == "SSL_CERT_PWD").Attribute("value").Value;
            string text = "http://127.0.0.1:9100/v1/eDIS/NSDLBR01/revoke/U1?transactionType=CDM";

            // A full path is passed because Path.Combine with an absolute second part returns that
            // part, so it bypasses the base folder that DigitalSign prepends.
            string signature = GenericMethods.DigitalSign(System.IO.Path.GetFullPath(SiteFolder + "App_Data/broker.p12"), password, text);

            using (RSA rsa = new X509Certificate2(SiteFolder + "App_Data/broker.crt").GetRSAPublicKey())
            {
                Assert.True(rsa.VerifyData(Encoding.UTF8.GetBytes(text), Convert.FromBase64String(signature), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1));
                // Appending "&x" changes the signed text, so the same signature must no longer
                // verify.
                Assert.False(rsa.VerifyData(Encoding.UTF8.GetBytes(text + "&x"), Convert.FromBase64String(signature), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1));
            }
        }

        [Fact]
        public void AesRoundTripsWithAFreshIvAndAnswersEmptyForAKeyThatCannotBeUsed()
        {
            const string key = "CdslBrokerKey#16", text = "{\"DPId\":\"081600\",\"ReqType\":\"D\"}";

            string first = GenericMethods.AESEncryptData(text, key), second = GenericMethods.AESEncryptData(text, key);

            // Each encryption draws a fresh IV, so the same text gives different output, yet both
            // decrypt.
            Assert.NotEqual(first, second);
            Assert.Equal(text, ConfigManager.AESEncodeDecode(first, 'D', key));
            Assert.Equal(text, ConfigManager.AESEncodeDecode(second, 'D', key));
            // "short key" is 9 bytes, not a valid AES key size, so both directions return "".
            Assert.Equal("", GenericMethods.AESEncryptData(text, "short key"));
            Assert.Equal("", ConfigManager.AESEncodeDecode(first, 'D', "short key"));
        }
    }
}
