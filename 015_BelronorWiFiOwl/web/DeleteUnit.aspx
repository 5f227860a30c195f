<%@ Page Language="C#" AutoEventWireup="false" Inherits="Belronor.WiFiOwl.UI.Cfg.DeleteUnit" %>
<!-- view of Belronor.WiFiOwl.UI.Cfg.DeleteUnit (delete an organizational unit with what it holds) -->
<html><body>
<form id="Form1" method="post" runat="server">
<asp:Panel id="pnlException" runat="server" Visible="false"><asp:TextBox id="txtException" runat="server" TextMode="MultiLine" ReadOnly="true" /></asp:Panel>
</form>
</body></html>
