/*
 * Request shapes for revoking eDIS instructions at NSDL and CDSL, serialised with their property
 * names as the JSON field names. The NSDL revoke handler in this document rejects a body that
 * lacks brokerCancelRefNo, entries in orderDtls.secDtls or dmatBlkDtls.clientId.
 */
using Newtonsoft.Json.Linq;

namespace FT
{
    /// <summary>Body of NSDL's eDIS revoke request.</summary>
    public class EDISNSDLRevokeRequest
    {
        public string transactionRefNo { get; set; }
        public string brokerCancelRefNo { get; set; }
        public NSDLRevokeRequest orderDtls { get; set; }
        public NSDLRevokeBrkRequest dmatBlkDtls { get; set; }
    }

    public class NSDLRevokeRequest
    {
        public string brokerOrdrNo { get; set; }
        public int numOfSecurities { get; set; }
        public JArray secDtls { get; set; }
    }

    public class NSDLRevokeBrkRequest
    {
        public string dpId { get; set; }
        public string clientId { get; set; }
    }

    /// <summary>CDSL's cancel request, sent encrypted as RevokDtls.</summary>
    public class EDISCDSLRevokeRequest
    {
        public string DPId { get; set; }
        public string ReqType { get; set; }
        public string ReturnURL { get; set; }
        public string RevocReqTime { get; set; }
        public string BOID { get; set; }
        /// <summary>
        /// CancelTransaction reads ISIN and TxnNo from each record, and requires DPId to equal the
        /// posted form's DPId.
        /// </summary>
        public JArray RecordDtls { get; set; }
    }
}
