<%@ Page Language="C#" AutoEventWireup="false" Inherits="Belronor.WiFiOwl.UI.Setup.Uninstall" %>
<!-- view of Belronor.WiFiOwl.UI.Setup.Uninstall -->
<html><body>
<form id="Form1" method="post" runat="server">
<asp:Panel id="pnlCmd" runat="server">
<asp:Label id="Label2" runat="server">Uninstall Wifi-Owl: the agent is undeployed and the product removed.</asp:Label><br />
<asp:CheckBox id="chkDeleteDataBase" runat="server" Text="Also delete the database" /><br />
<asp:Button id="Button1" runat="server" Text="Uninstall" />
<asp:Label id="errMsg" runat="server" />
</asp:Panel>
<asp:Panel id="pnlMessage" runat="server">
Wifi-Owl has been uninstalled. <asp:Label id="wrnMsg" runat="server" /><br />
<a href="<%= AfterUninstallUrl %>">Continue</a>
</asp:Panel>
</form>
</body></html>
