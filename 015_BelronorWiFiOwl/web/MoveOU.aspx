<%@ Page Language="C#" AutoEventWireup="false" Inherits="Belronor.WiFiOwl.UI.Cfg.MoveOU" %>
<%@ Register TagPrefix="iewc" Namespace="Microsoft.Web.UI.WebControls" Assembly="Microsoft.Web.UI.WebControls" %>
<!-- view of Belronor.WiFiOwl.UI.Cfg.MoveOU (move an organizational unit or site to another owner) -->
<html><body>
<form id="Form1" method="post" runat="server">
<asp:Label id="Label1" runat="server">Move</asp:Label> <asp:HyperLink id="HyperLink1" runat="server" />
<asp:Label id="Label2" runat="server">Choose the new owner:</asp:Label>
<iewc:TreeView id="tvwCfg" runat="server" />
<asp:Panel id="pnlException" runat="server" Visible="false"><asp:TextBox id="txtException" runat="server" TextMode="MultiLine" ReadOnly="true" /></asp:Panel>
</form>
</body></html>
