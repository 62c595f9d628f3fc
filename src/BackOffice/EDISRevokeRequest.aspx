<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="EDISRevokeRequest.aspx.cs" Inherits="EDISRevokeRequest" %>

<!DOCTYPE html>
<html>
<head runat="server">
    <title>eDIS Revoke Request</title>
    <link id="stylePerProduct" runat="server" rel="stylesheet" type="text/css" />
</head>
<body>
    <div id="divedis" runat="server" class="edis">
        <% if (strRevokeReqStatus != "") { %>
        <p>Revoke request status: <span id="revokeStatus"><%: strRevokeReqStatus %></span></p>
        <pre id="revokeResponse"><%: strJSONResponse %></pre>
        <% } %>
    </div>
    <div id="divMessage" runat="server" class="message"><%: strMessage %></div>
    <form id="form1" runat="server"></form>
    <% if (strReqparams == "true") { %>
    <script>document.getElementById("form1").submit();</script>
    <% } %>
</body>
</html>
