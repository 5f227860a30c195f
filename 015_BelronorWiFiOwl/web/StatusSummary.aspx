<%@ Page Language="C#" AutoEventWireup="false" Inherits="Belronor.WiFiOwl.UI.Status.StatusSummary" %>
<!-- view of Belronor.WiFiOwl.UI.Status.StatusSummary (one dashboard summary line, ?item=user|monitoring|wifinet|background|schedule) -->
<html><body>
<form id="Form1" method="post" runat="server">
<span id="spanResult" runat="server"></span>
<asp:LinkButton id="aLogoffPage" runat="server" Visible="false" /><% ClientScript.GetPostBackEventReference(aLogoffPage, ""); %>
</form>
</body></html>
