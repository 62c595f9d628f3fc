/*
 * Handles one page request that builds, records and sends a revocation request for demat scrip
 * instructions, reading inputs from posted form fields or else the query string. Page_Load finds
 * the broker row for the depository and manager IP and turns the scrip JSON into XML. It then
 * branches by depository. For NSDL it records the request with stp_WAInsertAndUpdateEDISReq, signs
 * a URL-style string and POSTs a JSON body to the revoke service. For CDSL it reads earlier
 * transactions through stp_WAEDISRevokeDetails, AES-encrypts the cancellation JSON and loads it
 * into hidden fields so form1 posts to the CancelTransaction endpoint. Any exception is logged and
 * switches the page to divMessage with text in strMessage.
 */
using FT;
using FT.GenericBL;
using Microsoft.Practices.EnterpriseLibrary.Data;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Specialized;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Web.UI.WebControls;
using Constant = FT.Constant;

public partial class EDISRevokeRequest : System.Web.UI.Page
{
    /// <summary>
    /// Sent as the action argument to stp_WAInsertAndUpdateEDISReq in both the NSDL and CDSL
    /// branches.
    /// </summary>
    public const string CANCEL_TEXT = "Cancel";
    /// <summary>
    /// This and the retry interval below are read from configuration only in the NSDL branch; on
    /// every other path they stay 0.
    /// </summary>
    public int nNSDLMultiISIN_Tries;
    public int nNSDLMultiRetry_Interval;
    /// <summary>
    /// Replaced by Request.Form or Request.QueryString; when neither has entries it stays empty, so
    /// every lookup below returns null.
    /// </summary>
    private NameValueCollection nvQS = new NameValueCollection();
    public string strPath = string.Empty;
    public string strChannel = string.Empty;
    public string strReqRef = string.Empty;
    public string strRequestor = string.Empty;
    public string strRequestorID = string.Empty;
    public string strRequestTime = string.Empty;
    public string strOrdrDtls = string.Empty;
    public string strDigSign = string.Empty;
    public string strUserId = string.Empty;
    public string strGroupId = string.Empty;
    public string strReqId = string.Empty;
    public string strBrokerDpId = string.Empty;
    public string strBrokerClientId = string.Empty;
    public string strUniqueRefNo = string.Empty;
    /// <summary>
    /// Compared against the NSDL and CDSL constants to choose the branch; any other value only
    /// shows an error message.
    /// </summary>
    public string strDepository = "";
    public string strUserCode = "";
    public string strBrokerOrdrNo = "";
    public string strDPId = "";
    public string strClientId = "";
    public string strReturnURL = "";
    public string strScripDetails = "";
    public string strRandmRefNo = "";
    public string strExchangeCd = "";
    public string strManagerIP = "";
    public string strProductCode = "";
    public string strMessage = string.Empty;
    private string xmldata = "";
    private string strXmlForRevoke = "";
    /// <summary>
    /// Holds the broker-specific key decrypted from the sEncryptionKey column; when it is empty,
    /// the CDSL branch falls back to the configured key.
    /// </summary>
    private string strCDSLEncryptionKey = "";
    /// <summary>
    /// Six-digit DP id followed by GetTime seconds; stored with the CDSL request and posted as
    /// RevocReqId.
    /// </summary>
    private string strCDSLBrokerOrdrNo = "";
    public string strRequestUrl = "";
    /// <summary>
    /// Seeded from a new Guid hash rather than the clock, so page instances created in the same
    /// tick draw different nonces and reference digits.
    /// </summary>
    private Random objRndm = new Random(Guid.NewGuid().GetHashCode());
    public string strTransactionType = "";
    /// <summary>
    /// Posted as the Version hidden field in the CDSL form.
    /// </summary>
    public string strVersion = "1.0";
    public string strReqparams = string.Empty;
    public string strNSDLRequestPath = string.Empty;
    public string strNSDLResponsePath = string.Empty;
    public string sBrokerOrdrNo = string.Empty;
    /// <summary>
    /// Set to the string "True" or "False" from the NSDL response.
    /// </summary>
    public string strRevokeReqStatus = string.Empty;
    public string strJSONResponse = string.Empty;
    public string sTransactionRefNo = string.Empty;
    public string strTheme = string.Empty;

    protected void Page_Load(object sender, EventArgs e)
    {
        try
        {
            DataSet spRes = null;
            Database WADataBase = DatabaseFactory.CreateDatabase(GenericConfigManager.WEBADMIN_CONN_STRING, true);
            DataSet responseData = null;

            // Posted form values take precedence over the query string whenever the form has at
            // least one key.
            if (Request.Form != null && Request.Form.Keys.Count > 0)
                nvQS = Request.Form;
            else if (Request.QueryString.Count > 0)
                nvQS = Request.QueryString;

            // Logs the incoming collection before any field is read from it.
            ErrorLog.WriteLog("EDISRevokeRequest.aspx", "Page_Load", "EDIS Revoke Form Request data: " + string.Join("|", nvQS));

            strDepository = nvQS["depository"];
            // Only an exact NSDL match gets the NSDL URL; any other value, including null, gets
            // the CDSL URL.
            strPath = (strDepository == Constant.Constants.C_S_NSDL) ? ConfigManager.EDIS_NSDL_SERVICE_URL : ConfigManager.EDIS_CDSL_SERVICE_URL;
            strUserCode = nvQS["userCode"];
            strManagerIP = nvQS["managerIP"];
            // User code followed by the whole-second count from GetTime; for example, user code
            // ABC gives ABC followed by that count.
            strBrokerOrdrNo = strUserCode + GetTime();
            strReqRef = string.Empty;
            strDPId = nvQS["dpId"];
            strClientId = nvQS["clientId"];
            strRequestor = string.Empty;
            strRequestorID = string.Empty;
            // NSDL gets an ISO-style local time with a fixed +0530 suffix, and CDSL gets
            // ddMMyyyyHHmmss; the broker lookup below recomputes both values.
            strRequestTime = (strDepository == Constant.Constants.C_S_NSDL) ? DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + "+0530"
                : DateTime.Now.ToString("ddMMyyyyHHmmss");
            strChannel = nvQS["channel"];
            strOrdrDtls = string.Empty;
            strProductCode = nvQS["productCode"];
            strDigSign = "";
            strScripDetails = nvQS["scripDetails"];
            strUserId = nvQS["userId"];
            strGroupId = nvQS["groupId"];
            strReqId = nvQS["reqId"];

            strTheme = nvQS["theme"];
            // WAVE selects the wave stylesheets and every other product the aero ones; a theme of
            // D in any case picks the dark variant, otherwise light.
            if (strProductCode.ToUpper() == "WAVE")
            {
                if (!string.IsNullOrEmpty(strTheme) && strTheme.ToUpper() == "D")
                    stylePerProduct.Attributes.Add("href", "CSS/style_dark_wave_vars.css");
                else
                    stylePerProduct.Attributes.Add("href", "CSS/style_light_wave_vars.css");
            }
            else
            {
                if (!string.IsNullOrEmpty(strTheme) && strTheme.ToUpper() == "D")
                    stylePerProduct.Attributes.Add("href", "CSS/style_dark_aero_vars.css");
                else
                    stylePerProduct.Attributes.Add("href", "CSS/style_light_aero_vars.css");
            }

            JArray scripArr = new JArray();
            JArray recordDtls = new JArray();
            JObject scripDtls = null;
            string sUserIP = string.Empty;

            #region For IPAddress
            try
            {
                // Only the first address of a comma-separated X-Forwarded-For list is kept, so "a,
                // b" gives "a". REMOTE_ADDR is used only when the header is absent, not when it is
                // present but empty.
                sUserIP = Request.ServerVariables["HTTP_X_FORWARDED_FOR"]; // Returns the IP if the web server is behind a proxy server
                if (sUserIP != null)
                    sUserIP = sUserIP.Split(new char[] { ',' })[0].Trim();
                if (sUserIP == null) sUserIP = Request.ServerVariables["REMOTE_ADDR"]; // Returns the IP of the client
            }
            catch (Exception ex)
            {
                sUserIP = string.Empty;
                LogWriter.WriteLog("EDISRevokeRequest.aspx.cs", "Page_Load", "IP Address:" + ex.Message);
            }
            #endregion

            // Returns broker settings rows for the manager IP; the row is then narrowed by
            // depository.
            DataSet dsEDISDtls = GenericMethods.GetEDISDetails(strManagerIP);
            if (dsEDISDtls != null && dsEDISDtls.Tables.Count > 0 && dsEDISDtls.Tables[0].Rows.Count > 0)
            {
                DataTable dtEdisDetails = dsEDISDtls.Tables[0];
                // Single quotes are doubled because both values go inside quoted literals in a
                // DataTable.Select filter; for example, O'X becomes O''X.
                string sFilterDepository = (strDepository ?? "").Replace("'", "''");
                string sFilterManagerIP = (strManagerIP ?? "").Replace("'", "''");
                var r = dtEdisDetails.Select("sDepository = '" + sFilterDepository + "' and sManagerId = '" + sFilterManagerIP + "'");

                // When no row matches the manager IP, a row with an empty sManagerId for the same
                // depository serves as the default.
                if (r.Length == 0)
                    r = dtEdisDetails.Select("sManagerId = '" + string.Empty + "' and sDepository = '" + sFilterDepository + "'");

                if (r.Length > 0)
                {
                    // Requestor, requestor id and return URL are read by column position (1, 0 and
                    // 4), so they depend on the column order of the result.
                    strRequestor = Convert.ToString(r[0].ItemArray[1]);
                    strRequestorID = Convert.ToString(r[0].ItemArray[0]);
                    strReturnURL = Convert.ToString(r[0].ItemArray[4]);
                    strExchangeCd = Convert.ToString(r[0]["sPrefExchange"]);
                    if (strDepository == Constant.Constants.C_S_NSDL && dtEdisDetails.Columns.Contains("sPrefExchange"))
                        strExchangeCd = string.IsNullOrWhiteSpace(r[0]["sPrefExchange"].ToString()) || Convert.ToString(r[0]["sPrefExchange"]) == "0" ? strExchangeCd : Convert.ToString(r[0]["sPrefExchange"]);
                    strBrokerDpId = Convert.ToString(r[0]["sDPId"]);
                    strBrokerOrdrNo = strUserCode + GetTime();
                    strRequestTime = (strDepository.ToUpper() == Constant.Constants.C_S_NSDL) ? DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + "+0530"
                : DateTime.Now.ToString("ddMMyyyyHHmmss");
                    // A user id missing from the request falls back to the session value.
                    strUserId = !string.IsNullOrEmpty(strUserId) ? strUserId : Convert.ToString(Session["UserId"]);
                    // The reference is built from the first six characters of the user id and of
                    // the broker DP id plus the seconds; user ABCDEFGH with DP IN300123 gives
                    // ABCDEF, IN3001 and then the seconds.
                    strUniqueRefNo += strUserId.Length > 6 ? strUserId.Substring(0, 6) : strUserId;
                    strUniqueRefNo += strBrokerDpId.Length > 6 ? strBrokerDpId.Substring(0, 6) : strBrokerDpId;
                    strUniqueRefNo += GetTime();
                    // The key is decoded only when the column exists; otherwise
                    // strCDSLEncryptionKey stays empty.
                    if (dtEdisDetails.Columns.Contains("sEncryptionKey"))
                        strCDSLEncryptionKey = ConfigManager.AESEncodeDecode(Convert.ToString(r[0]["sEncryptionKey"]), 'D', "<ENCRYPTION_KEY>");
                }
            }

            StringBuilder sbOrdrDtls = new StringBuilder();
            // The XML built here is passed to both stored procedures. When scrip details are empty
            // the message is shown but processing continues, and each branch then checks the scrip
            // details again before doing its work.
            if (strScripDetails.Length > 0)
            {
                scripArr = JArray.Parse(strScripDetails);
                xmldata = GenericMethods.CreateScripDetailsXML(scripArr);
            }
            else
            {
                ErrorLog.WriteLog("EDISRevokeRequest.aspx", "Page_Load", "Scrip details not found");
                strMessage = "Scrip details not found.";
                divedis.Visible = false;
                divMessage.Visible = true;
            }

            #region NSDL
            // A missing or unknown depository stops here with a message and sends no request.
            if (strDepository != Constant.Constants.C_S_NSDL && strDepository != Constant.Constants.C_S_CDSL)
            {
                strMessage = "Depository should be either NSDL or CDSL. Kindly contact the Administrator";
                divedis.Visible = false;
                divMessage.Visible = true;
            }
            else if (strDepository == Constant.Constants.C_S_NSDL)
            {
                // The NSDL request is built only when the order number, scrip details and service
                // URL are all non-empty; otherwise no message is set.
                if (!string.IsNullOrWhiteSpace(strBrokerOrdrNo) && !string.IsNullOrWhiteSpace(strScripDetails) && strPath.Length > 0)
                {
                    // Stored with the request and sent both as a header and inside the signed
                    // string.
                    strTransactionType = "CDM";

                    var configUrl = ConfigManager.EDIS_NEWNETNET_EDIS_URL;
                    // Drops the last path segment of the configured URL so that sibling pages can
                    // be addressed; x/y/Page.aspx becomes x/y.
                    configUrl = configUrl.Substring(0, configUrl.LastIndexOf("/"));

                    strNSDLRequestPath = configUrl + "/EDISNSDLRequest.aspx";
                    strNSDLResponsePath = configUrl + "/EDISNSDLResponse.aspx";

                    // Convert.ToInt32 throws on non-numeric configuration, which lands in the
                    // outer catch.
                    nNSDLMultiISIN_Tries = Convert.ToInt32(ConfigManager.EDIS_MULTI_ISIN_RESP_RETRY_TRIES);
                    nNSDLMultiRetry_Interval = Convert.ToInt32(ConfigManager.EDIS_MULTI_ISIN_RESP_RETRY_INTERVAL_MS);

                    EDISNSDLRevokeRequest edisObj = new EDISNSDLRevokeRequest();

                    edisObj.orderDtls = new NSDLRevokeRequest();
                    edisObj.dmatBlkDtls = new NSDLRevokeBrkRequest();
                    edisObj.orderDtls.secDtls = new JArray();

                    string getUtcTime = GetTime();

                    // Cancel reference is the generated reference for the requestor and scrip
                    // count plus the last three digits of the current seconds.
                    string sBrokerCancelOrdrNo = GenericMethods.GenarateEDISUniqueRefNo(strRequestorID, Convert.ToString(scripArr.Count)) + getUtcTime.Substring(getUtcTime.Length - 3);

                    // Sixteen random digits, any of which may be 0.
                    sTransactionRefNo = RandomString(16);
                    edisObj.transactionRefNo = sTransactionRefNo;
                    edisObj.brokerCancelRefNo = sBrokerCancelOrdrNo;

                    // Records the revocation as InProgress with a scrip count of 0 before the
                    // service is called; this branch passes null for the date and sURI arguments,
                    // where the CDSL branch passes the current time.
                    spRes = WADataBase.ExecuteDataSet(
                        "stp_WAInsertAndUpdateEDISReq",
                        strDepository,
                        strDPId,
                        strClientId,
                        "",//nStrUDInitCompany)
                        strTransactionType,
                        CANCEL_TEXT,
                        strRequestor,
                        strRequestorID,
                        strBrokerOrdrNo,
                        0,//nScripCount,
                        strChannel,
                        strRequestTime,
                        strOrdrDtls,
                        strDigSign,
                        "InProgress",//nStrInitiateStatus,
                        strProductCode,
                        strUserCode,
                        xmldata,
                        sUserIP,
                        strUserId,
                        strGroupId,
                        "",//strBrRefOrdNo,
                        strExchangeCd,
                        null,
                        "",//sqlConnection
                        strReqId,
                        "",//strCallBackUrl
                        null,//sURI
                        "",//sResponseDtTm
                        ""//nBankId
                        );

                    // Rows in the first table confirm the insert. A BrkrOrdrno in the second table
                    // replaces the local order number in the body.
                    if (spRes != null && spRes.Tables[0].Rows.Count > 0)
                    {
                        if (spRes != null && spRes.Tables[1].Rows.Count > 0)
                            strReqRef = Convert.ToString(spRes.Tables[1].Rows[0]["BrkrOrdrno"]);
                        else
                            strReqRef = strBrokerOrdrNo.Trim();

                        edisObj.orderDtls.brokerOrdrNo = strReqRef;

                        // Each scrip gets a zero-based secId, so two scrips produce secId 0 and 1,
                        // with ISIN and Quantity carried as strings.
                        edisObj.orderDtls.numOfSecurities = scripArr.Count;
                        for (int i = 0; i < scripArr.Count; i++)
                        {
                            scripDtls = JObject.FromObject(new { secId = i, secCode = Convert.ToString(scripArr[i]["ISIN"]), qty = Convert.ToString(scripArr[i]["Quantity"]) });
                            edisObj.orderDtls.secDtls.Add(scripDtls);
                            scripDtls = null;
                        }

                        edisObj.dmatBlkDtls.dpId = strDPId;
                        edisObj.dmatBlkDtls.clientId = strClientId;

                        // The serialized object is both the POST body and part of the signed
                        // string below.
                        strOrdrDtls = JsonConvert.SerializeObject(edisObj);

                        // The {requestReference} placeholder is filled with the local
                        // strBrokerOrdrNo, not with strReqRef taken from the database.
                        strPath = ConfigManager.EDIS_NSDL_REVOKE_SERVICE_URL;
                        if (strPath != "")
                        {
                            strPath = strPath.Replace("{BrokerID}", strRequestorID);
                            strPath = strPath.Replace("{requestReference}", strBrokerOrdrNo);
                        }

                        // The signed text is a query-string style join of the URL, transaction
                        // type, requestor id, reference, raw JSON and request time with no URL
                        // encoding; only the signature travels, in a header.
                        sbOrdrDtls.Append(strPath + "?");
                        sbOrdrDtls.Append("transactionType=" + strTransactionType + "&requestorId="
                            + strRequestorID + "&");
                        sbOrdrDtls.Append("requestReference=" + strBrokerOrdrNo + "&");
                        sbOrdrDtls.Append("orderReqDtls=" + strOrdrDtls + "&");
                        sbOrdrDtls.Append("requestTime=" + strRequestTime);

                        ErrorLog.WriteLog("EDISRevokeRequest.aspx", "PageLoad", "EDIS Revocation request URL (NSDL) : " + sbOrdrDtls.ToString()
                            + " Request body : " + strOrdrDtls);

                        // Signed with the certificate named in configuration and its password.
                        strDigSign = GenericMethods.DigitalSign(ConfigManager.SSL_CERT_NAME, ConfigManager.SSL_CERT_PWD, sbOrdrDtls.ToString());

                        string respBody = "";

                        HttpWebRequest httpConStatus = null;
                        // These ServicePointManager settings are process-wide, so they also apply
                        // to every later outgoing request in the application; TLS 1.2 is forced.
                        ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(customCertificateValidation);
                        ServicePointManager.Expect100Continue = true;
                        ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                        ServicePointManager.DefaultConnectionLimit = 9999;
                        httpConStatus = (HttpWebRequest)WebRequest.Create(strPath);
                        httpConStatus.Method = "POST";
                        httpConStatus.ContentType = "application/json";
                        httpConStatus.Headers.Add("transactionType", strTransactionType);
                        httpConStatus.Headers.Add("requestTime", strRequestTime);
                        httpConStatus.Headers.Add("digitalSignature", strDigSign);
                        // Random nonce in the range 10000000 to 999999998, since the upper bound
                        // of Random.Next is exclusive.
                        httpConStatus.Headers.Add("nonce", Convert.ToString(objRndm.Next(10000000, 999999999)));
                        // A null proxy sends the request directly rather than through the default
                        // system proxy.
                        httpConStatus.Proxy = null;
                        // The writer is closed before GetResponse so that the body is fully sent;
                        // the Dispose call after Close has no further effect.
                        StreamWriter streamWriter = new StreamWriter(httpConStatus.GetRequestStream());
                        try
                        {
                            streamWriter.Write(strOrdrDtls);
                            streamWriter.Close();
                        }
                        finally
                        {
                            if (streamWriter != null)
                                streamWriter.Dispose();
                        }

                        // HttpWebRequest throws a WebException on non-success status codes, and
                        // the outer catch handles it.
                        HttpWebResponse httpResponse = (HttpWebResponse)httpConStatus.GetResponse();
                        StreamReader streamReader = new StreamReader(httpResponse.GetResponseStream());
                        try
                        {
                            respBody = streamReader.ReadToEnd();
                            // Cuts everything after the last closing brace and adds the brace
                            // back, so trailing text is dropped: {"a":1} followed by a newline
                            // becomes {"a":1}. A body with no brace makes Substring throw.
                            strJSONResponse = respBody.Substring(0, respBody.LastIndexOf("}"));
                            strJSONResponse = strJSONResponse + "}";

                            dynamic revokeRes = JsonConvert.DeserializeObject(strJSONResponse);
                            try
                            {
                                // A missing resStatus property reads as null on the dynamic
                                // JObject and gives "False"; binder errors, such as a JSON array
                                // response, are caught below.
                                strRevokeReqStatus = revokeRes.resStatus != "" && revokeRes.resStatus != null ? "True" : "False";
                            }
                            catch (Exception ex)
                            {
                                strRevokeReqStatus = "False";
                                ErrorLog.WriteLog("EDISRevokeRequest.aspx.cs", "Page_Load", "EDIS NSDL Revok Request Exception: " + ex.Message);
                            }
                        }
                        finally
                        {
                            if (streamReader != null)
                                streamReader.Dispose();
                        }
                    }
                    else
                        strMessage = "Broker details or Certificate not found. Kindly contact the Administrator";
                }
            }
            #endregion
            #region For CDSL
            else if (strDepository == Constant.Constants.C_S_CDSL)
            {
                // CDSL requests use transaction type D.
                strTransactionType = "D";

                // Keeps the last six characters of the DP id; shorter ids are padded with leading
                // zeros, so IN12345678 gives 345678 and 1234 gives 001234.
                strDPId = strDPId.Length > 6 ? strDPId.Substring(strDPId.Length - 6) : strDPId;
                strCDSLBrokerOrdrNo = (strDPId.Length == 6 ? strDPId : strDPId.PadLeft(6, '0')) + GetTime();

                // Only scheme, host and port of the configured URL are kept; the path is replaced
                // with /eDISService/CancelTransaction. An empty or relative URL makes the Uri
                // constructor throw.
                Uri uri = new Uri(strPath);
                string host = uri.GetLeftPart(UriPartial.Authority);
                string requestUrl = host + "/eDISService/CancelTransaction";

                // Returns the earlier transactions to cancel for this user, group and scrip XML,
                // with a running count in a second table.
                responseData = WADataBase.ExecuteDataSet("stp_WAEDISRevokeDetails", strUserId, strGroupId, strDepository, xmldata);
                if (!string.IsNullOrWhiteSpace(strScripDetails) && strPath.Length > 0 && responseData != null &&
                    responseData.Tables.Count > 0 && responseData.Tables[0].Rows.Count > 0)
                {
                    // The stored count is incremented before each reference is generated, so a
                    // count of 5 with two rows yields references from 6 and 7.
                    int nRecordCount = Convert.ToInt32(responseData.Tables[1].Rows[0]["nRecordCount"]);

                    EDISCDSLRevokeRequest cdslRevoke = new EDISCDSLRevokeRequest();
                    cdslRevoke.DPId = strDPId;
                    cdslRevoke.ReqType = strTransactionType;
                    cdslRevoke.ReturnURL = strReturnURL;
                    cdslRevoke.RevocReqTime = strRequestTime;
                    cdslRevoke.BOID = strClientId;

                    for (int i = 0; i < responseData.Tables[0].Rows.Count; i++)
                    {
                        nRecordCount++;
                        strReqRef = GenericMethods.GenarateEDISUniqueRefNo(strRequestorID, Convert.ToString(nRecordCount));
                        // Each record carries the stored transaction reference as CxlTxnId along
                        // with the depository transaction number and ISIN; Qty is always empty.
                        scripDtls = JObject.FromObject(new { RequestRefNo = strReqRef, CxlTxnId = Convert.ToString(responseData.Tables[0].Rows[i]["sTransactionRefNo"]), TxnNo = Convert.ToString(responseData.Tables[0].Rows[i]["sEDISTxnNo"]), ISIN = Convert.ToString(responseData.Tables[0].Rows[i]["sISIN"]), Qty = "" });
                        recordDtls.Add(scripDtls);
                        scripDtls = null;
                    }

                    cdslRevoke.RecordDtls = recordDtls;

                    strOrdrDtls = JsonConvert.SerializeObject(cdslRevoke);

                    ErrorLog.WriteLog("EDISRevokeRequest.aspx", "Page_Load", "EDIS Cancellation Request Data for CDSL: User Id:"
                       + strUserId + " RevokDetails: " + strOrdrDtls);

                    // The AES output, not a signature, is stored in strDigSign and posted as
                    // RevokDtls; the configured key is used only when no broker key was found.
                    if (string.IsNullOrWhiteSpace(strCDSLEncryptionKey))
                        strDigSign = GenericMethods.AESEncryptData(strOrdrDtls, ConfigManager.EDIS_CDSL_ENCRDECR_KEY);
                    else
                        strDigSign = GenericMethods.AESEncryptData(strOrdrDtls, strCDSLEncryptionKey);

                    // The client id is sent from index 8 onward, so a 16-character BOID is stored
                    // as its last 8 characters.
                    spRes = WADataBase.ExecuteDataSet(
                       "stp_WAInsertAndUpdateEDISReq",
                       strDepository,
                       strDPId,
                       strClientId.Substring(8),
                       "",//nStrUDInitCompany)
                       strTransactionType,
                       CANCEL_TEXT,
                       strRequestor,
                       strRequestorID,
                       strCDSLBrokerOrdrNo,
                       0,//nScripCount,
                       strChannel,
                       strRequestTime,
                       strOrdrDtls,
                       strDigSign,
                       "InProgress",//nStrInitiateStatus,
                       strProductCode,
                       strUserCode,
                       xmldata,
                       sUserIP,
                       strUserId,
                       strGroupId,
                       "",//strBrRefOrdNo,
                       strExchangeCd,
                       DateTime.Now,
                       "",//sqlConnection
                       strReqId,
                       "",//strCallBackUrl
                       DateTime.Now.ToString(),//sURI
                       "",//sResponseDtTm
                       ""//nBankId
                       );

                    // An empty encryption result is treated as a bad or missing key.
                    if (!string.IsNullOrWhiteSpace(strDigSign))
                    {
                        // Each hidden field's ID is the name posted with form1; the four fields
                        // carry DP id, version, request id and the encrypted details.
                        HiddenField DPIdField = new HiddenField();
                        DPIdField.ID = "DPId";
                        DPIdField.Value = strDPId;
                        form1.Controls.Add(DPIdField);

                        HiddenField VersionField = new HiddenField();
                        VersionField.ID = "Version";
                        VersionField.Value = strVersion;
                        form1.Controls.Add(VersionField);

                        HiddenField RevocReqIdField = new HiddenField();
                        RevocReqIdField.ID = "RevocReqId";
                        RevocReqIdField.Value = strCDSLBrokerOrdrNo;
                        form1.Controls.Add(RevocReqIdField);

                        HiddenField RevokDtlsField = new HiddenField();
                        RevokDtlsField.ID = "RevokDtls";
                        RevokDtlsField.Value = strDigSign;
                        form1.Controls.Add(RevokDtlsField);

                        // Redirects the page's own form to the CDSL service and hides it;
                        // strReqparams is set to "true" only on this path.
                        form1.Action = requestUrl;
                        form1.Style.Add("display", "none");
                        strReqparams = "true";

                        ErrorLog.WriteLog("EDISRevokeRequest.aspx", "Page_Load", "EDIS Revoke Request Form Data for CDSL: User Id:"
                            + strUserId + " ** RequestUrl: " + requestUrl + " ** DPId: " + strDPId + " ** Version: " + strVersion
                            + " ** RevocReqId: " + strCDSLBrokerOrdrNo + " **  RevokDtls: " + strDigSign);
                    }
                    else
                    {
                        strMessage = "Encryption Key is Invalid or not found. Kindly contact the Administrator";
                        divedis.Visible = false;
                        divMessage.Visible = true;
                    }
                }
                else
                {
                    strMessage = "Kindly check configuration or Records not found for Revokation";
                    divedis.Visible = false;
                    divMessage.Visible = true;
                }
            }
            #endregion
        }
        catch (Exception ex)
        {
            // Any exception from the steps above ends here with a generic message; the request
            // status already stored stays as it was written.
            divedis.Visible = false;
            strMessage = "Something went wrong. Kindly contact the Administrator";
            divMessage.Visible = true;
            ErrorLog.WriteLog("EDISRevokRequest.aspx", "Page_Load", "EDIS Revok Request Exception: " + ex.Message);
        }
    }

    /// <summary>
    /// Returns whole seconds since 1970-01-01 as a string. The local clock is used, not UTC, so the
    /// count includes the local offset. Fractions are dropped, so the string has no decimal point,
    /// and two calls in the same second return the same value.
    /// </summary>
    private string GetTime()
    {
        int sd = DateTime.Now.Day;
        int sm = DateTime.Now.Month;
        int sy = DateTime.Now.Year;
        int sh = DateTime.Now.Hour;
        int smin = DateTime.Now.Minute;
        int ss = DateTime.Now.Second;

        DateTime dc = new DateTime(sy, sm, sd, sh, smin, ss);
        DateTime dOrigin = new DateTime(1970, 1, 1, 0, 0, 0);
        TimeSpan elapsedTime = dc - dOrigin;
        string orderId = Convert.ToString(elapsedTime.TotalSeconds);
        return orderId;
    }

    /// <summary>
    /// Accepts the server certificate only when SSL policy reports no errors.
    /// </summary>
    private bool customCertificateValidation(Object sender, X509Certificate cert, X509Chain chain, SslPolicyErrors error)
    {
        return error == SslPolicyErrors.None;
    }
    /// <summary>
    /// Builds a string of the requested length from random decimal digits; a length of 16 gives 16
    /// digits, possibly with leading zeros.
    /// </summary>
    private string RandomString(int length)
    {
        return new string(Enumerable.Repeat("0123456789", length)
            .Select(s => s[objRndm.Next(s.Length)]).ToArray());
    }
}
