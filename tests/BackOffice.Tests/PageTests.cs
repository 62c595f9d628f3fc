using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xunit;

namespace BackOffice.Tests
{
    /// <summary>The page's revocations, look and refusals through the running site (./start.sh), as a trading front end opens it.</summary>
    public class PageTests
    {
        private const string Site = "http://127.0.0.1:8080/";
        private const string TwoScrips = "[{\"ISIN\":\"INE012A01025\",\"Quantity\":90},{\"ISIN\":\"INE836A01035\",\"Quantity\":5}]";
        private static readonly HttpClient client = new HttpClient();

        private static Task<string> Open(string depository, string scripDetails, string productCode = "WAVE", string theme = "", string reqId = "T1", string userId = "U1")
        {
            bool cdsl = depository == "CDSL";
            // A null userId leaves the parameter out entirely rather than sending it empty.
            string query = "depository=" + depository + "&userCode=U1&managerIP=&dpId=" + (cdsl ? "12081600" : "IN300214")
                + "&clientId=" + (cdsl ? "1208160000012345" : "10000001") + "&channel=WEB&productCode=" + productCode
                + "&theme=" + theme + (userId == null ? "" : "&userId=" + userId) + "&groupId=HO&reqId=" + reqId + "&scripDetails=" + Uri.EscapeDataString(scripDetails);
            return client.GetStringAsync(Site + "EDISRevokeRequest.aspx?" + query);
        }

        [Theory]
        [InlineData("BSE", TwoScrips, "Depository should be either NSDL or CDSL. Kindly contact the Administrator")]
        [InlineData("NSDL", "", "Scrip details not found.")]
        [InlineData("CDSL", "[{\"ISIN\":\"INE999Z01019\",\"Quantity\":1}]", "Kindly check configuration or Records not found for Revokation")]
        [InlineData("NSDL", "[{\"ISIN\"", "Something went wrong. Kindly contact the Administrator")]
        public async Task RefusalsShowTheirMessage(string depository, string scripDetails, string message)
        {
            string page = await Open(depository, scripDetails);

            // Each refusal must show only its message, without the eDIS block divedis.
            Assert.Contains("<div id=\"divMessage\" class=\"message\">" + message + "</div>", page);
            Assert.DoesNotContain("id=\"divedis\"", page);
        }

        [Theory]
        [InlineData("WAVE", "D", "CSS/style_dark_wave_vars.css")]
        [InlineData("AERO", "", "CSS/style_light_aero_vars.css")]
        public async Task LookFollowsProductAndThemeAndRequestIsLogged(string productCode, string theme, string stylesheet)
        {
            // A fresh GUID lets the log check match this run's request alone.
            string reqId = Guid.NewGuid().ToString("N");

            // BSE is refused, yet the page is still styled and the request logged.
            string page = await Open("BSE", TwoScrips, productCode, theme, reqId);

            // Per the cases, WAVE with theme D picks the dark wave sheet, and AERO with no theme
            // picks the light aero one.
            Assert.Contains("id=\"stylePerProduct\" rel=\"stylesheet\" type=\"text/css\" href=\"" + stylesheet + "\"", page);
            Assert.Contains("--background", await client.GetStringAsync(Site + stylesheet));
            Assert.Contains("reqId=" + reqId, File.ReadAllText("../../../../../src/BackOffice/Logs/ErrorLog.log"));
        }

        [Theory]
        [InlineData("U1")]
        [InlineData(null)] // no userId: the session's is taken
        public async Task NsdlRevocationShowsStatusAndStandInAnswer(string userId)
        {
            string page = await Open("NSDL", TwoScrips, userId: userId);

            Assert.Contains("<span id=\"revokeStatus\">True</span>", page);
            // The depository's JSON answer appears HTML-encoded on the page; 2 is the number of
            // entries in TwoScrips.
            Assert.Contains("&quot;numOfSecurities&quot;: 2", page);
        }

        [Fact]
        public async Task CdslRevocationPostsEncryptedFormThatTheStandInReads()
        {
            string page = await Open("CDSL", TwoScrips, "AERO");

            // The page submits form1 by script, which HttpClient doesn't run, so the test pulls
            // out the form's action and fields and posts them itself.
            Assert.Contains("document.getElementById(\"form1\").submit()", page);
            string action = Regex.Match(page, "<form [^>]*action=\"([^\"]+)\"").Groups[1].Value;
            Assert.Equal("http://127.0.0.1:9100/eDISService/CancelTransaction", action);
            var fields = new Dictionary<string, string>();
            foreach (string name in new[] { "DPId", "Version", "RevocReqId", "RevokDtls" })
                fields[name] = Regex.Match(page, "name=\"" + name + "\" value=\"([^\"]*)\"").Groups[1].Value;

            HttpResponseMessage answer = await client.PostAsync(action, new FormUrlEncodedContent(fields));
            string cancelled = await answer.Content.ReadAsStringAsync();

            // The CDSL handler answers 400 when it can't decrypt or read RevokDtls; the answer's
            // text is shown as the failure message.
            Assert.True(answer.IsSuccessStatusCode, cancelled);
            Assert.Contains("RevocReqId: " + fields["RevocReqId"], cancelled);
            // Each ISIN must come back with its transaction number, which the site put into the
            // encrypted RecordDtls; the test does not send it.
            Assert.Contains("<td>INE012A01025</td><td>CDSLTXN0000101</td>", cancelled);
            Assert.Contains("<td>INE836A01035</td><td>CDSLTXN0000102</td>", cancelled);
        }
    }
}
