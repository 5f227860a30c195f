<%@ Page Language="C#" AutoEventWireup="false" Inherits="Belronor.WiFiOwl.UI.Status.APStatusPage" %>
<!-- view of Belronor.WiFiOwl.UI.Status.APStatusPage (access points by site: monitoring on/off and poll period) -->
<html><head><script type="text/javascript">var p = window.parent; if (!p.navigate) p.navigate = function (u) { p.location.href = u; };</script></head><body>
<form id="Form1" method="post" runat="server">
<asp:Panel id="pnlException" runat="server" Visible="false"><asp:TextBox id="txtException" runat="server" TextMode="MultiLine" ReadOnly="true" /></asp:Panel>
<div id="divTable" runat="server"><asp:Table id="tbl_report" runat="server" /></div>
<asp:Button id="ButtonBack" runat="server" Text="Back" />
</form>
</body></html>
