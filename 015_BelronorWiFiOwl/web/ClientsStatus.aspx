<%@ Page Language="C#" AutoEventWireup="false" Inherits="Belronor.WiFiOwl.UI.ClientsStatus" %>
<!-- view of Belronor.WiFiOwl.UI.ClientsStatus -->
<html><body>
<form id="Form1" method="post" runat="server">
<asp:Panel id="pnlException" runat="server" Visible="false"><asp:TextBox id="txtException" runat="server" TextMode="MultiLine" ReadOnly="true" /></asp:Panel>
<table id="tblMain" runat="server">
<tr><td><asp:Label id="lbl0" runat="server">Wi-Fi clients status</asp:Label></td></tr>
<tr><td><span id="spanReport" runat="server"></span></td></tr>
<tr><td><asp:Button id="btnOK" runat="server" Text="OK" /></td></tr>
</table>
</form>
</body></html>
