// Stand-in for the depositories' eDIS services, which can't be had here: NSDL's revoke API and CDSL's
// /eDISService/CancelTransaction, served on this machine where the back office's settings point.
// NSDL: checks the headers and the broker's RSA SHA-256 signature of the request (with the broker's certificate),
// reads the JSON body and answers JSON with resStatus and what it registered; what it can't read or verify gets
// an answer without resStatus. CDSL: decrypts the posted RevokDtls with its own copy of the broker's CDSL key
// (AES-CBC, IV before the cipher text, Base64), reads the JSON and answers a page listing the records it would
// cancel; what it can't decrypt or read it refuses with a message.
// Usage: mono Depository.exe http://127.0.0.1:9100/ <CDSL key> <broker certificate file>
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;

class Program
{
    static void Main(string[] args)
    {
        HttpListener listener = new HttpListener();
        listener.Prefixes.Add(args[0]);
        listener.Start();
        X509Certificate2 brokerCertificate = new X509Certificate2(args[2]);
        Console.WriteLine("Depository stand-in listening on " + args[0]);
        while (true)
        {
            HttpListenerContext context = listener.GetContext();
            HttpListenerRequest request = context.Request;
            string body = new StreamReader(request.InputStream).ReadToEnd();
            bool cdsl = request.Url.AbsolutePath == "/eDISService/CancelTransaction";
            string answer;
            try
            {
                answer = cdsl ? CancelTransaction(body, args[1]) : NsdlRevoke(request, body, brokerCertificate);
            }
            catch (Exception ex)
            {
                context.Response.StatusCode = cdsl ? 400 : 200;
                answer = cdsl ? "<html><body><p>Revocation request refused: " + WebUtility.HtmlEncode(ex.Message) + "</p></body></html>"
                    : new JObject { ["errorCode"] = "EDIS-ERR", ["errorMsg"] = ex.Message }.ToString();
            }
            context.Response.ContentType = cdsl ? "text/html" : "application/json";
            byte[] bytes = Encoding.UTF8.GetBytes(answer);
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }
    }

    static string NsdlRevoke(HttpListenerRequest request, string body, X509Certificate2 brokerCertificate)
    {
        Match path = Regex.Match(request.Url.AbsolutePath, "^/v1/eDIS/([^/]+)/revoke/([^/]+)$");
        string[] headers = { "transactionType", "requestTime", "digitalSignature", "nonce" };
        if (!path.Success || request.HttpMethod != "POST" || headers.Any(h => string.IsNullOrEmpty(request.Headers[h])))
            throw new InvalidDataException("Not a revoke request: POST /v1/eDIS/{BrokerID}/revoke/{requestReference} with headers " + string.Join(", ", headers));
        string signedText = request.Url.GetLeftPart(UriPartial.Path) + "?transactionType=" + request.Headers["transactionType"]
            + "&requestorId=" + path.Groups[1].Value + "&requestReference=" + path.Groups[2].Value
            + "&orderReqDtls=" + body + "&requestTime=" + request.Headers["requestTime"];
        using (RSA rsa = brokerCertificate.GetRSAPublicKey())
            if (!rsa.VerifyData(Encoding.UTF8.GetBytes(signedText), Convert.FromBase64String(request.Headers["digitalSignature"]), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1))
                throw new InvalidDataException("Digital signature does not verify");
        JObject revoke = JObject.Parse(body);
        JArray securities = (JArray)revoke["orderDtls"]["secDtls"];
        if (string.IsNullOrEmpty((string)revoke["brokerCancelRefNo"]) || securities.Count == 0 || revoke["dmatBlkDtls"]["clientId"] == null)
            throw new InvalidDataException("brokerCancelRefNo, secDtls and dmatBlkDtls are required");
        return new JObject
        {
            ["resStatus"] = "0",
            ["reqStatus"] = "Revoked",
            ["transactionRefNo"] = revoke["transactionRefNo"],
            ["brokerCancelRefNo"] = revoke["brokerCancelRefNo"],
            ["brokerOrdrNo"] = revoke["orderDtls"]["brokerOrdrNo"],
            ["numOfSecurities"] = securities.Count,
            ["secDtls"] = securities
        }.ToString();
    }

    static string CancelTransaction(string body, string key)
    {
        var form = HttpUtility.ParseQueryString(body);
        byte[] data = Convert.FromBase64String(form["RevokDtls"] ?? "");
        string json;
        using (Aes aes = Aes.Create())
        {
            aes.Key = Encoding.UTF8.GetBytes(key);
            aes.IV = data.Take(16).ToArray();
            json = Encoding.UTF8.GetString(aes.CreateDecryptor().TransformFinalBlock(data, 16, data.Length - 16));
        }
        JObject revoke = JObject.Parse(json);
        if ((string)revoke["DPId"] != form["DPId"] || string.IsNullOrEmpty((string)revoke["BOID"]) || string.IsNullOrEmpty((string)revoke["RevocReqTime"]))
            throw new InvalidDataException("RevokDtls does not match DPId or lacks BOID or RevocReqTime");
        StringBuilder page = new StringBuilder("<html><body><h1>CDSL eDIS revocation</h1><p>RevocReqId: ");
        page.Append(WebUtility.HtmlEncode(form["RevocReqId"]) + "</p><p>BOID: " + WebUtility.HtmlEncode((string)revoke["BOID"])
            + " ReqType: " + WebUtility.HtmlEncode((string)revoke["ReqType"]) + "</p><table><tr><th>ISIN</th><th>TxnNo</th></tr>");
        foreach (JToken record in (JArray)revoke["RecordDtls"])
            page.Append("<tr><td>" + WebUtility.HtmlEncode((string)record["ISIN"]) + "</td><td>" + WebUtility.HtmlEncode((string)record["TxnNo"]) + "</td></tr>");
        return page.Append("</table></body></html>").ToString();
    }
}
