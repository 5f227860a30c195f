<%@ Page Language="C#" AutoEventWireup="false" Inherits="Belronor.WiFiOwl.UI.Cfg.InstanceEditForm" %>
<!-- view of Belronor.WiFiOwl.UI.Cfg.InstanceEditForm (add or edit an instance with its embedded members) -->
<html><body>
<form id="Form1" method="post" runat="server">
<asp:Label id="LabelBackPage" runat="server" Visible="false" />
<asp:Label id="LabelIdOwner" runat="server" Visible="false" />
<asp:Label id="LabelMemberName" runat="server" Visible="false" />
<asp:Label id="LabelIdSelf" runat="server" Visible="false" />
<asp:Panel id="pnlException" runat="server" Visible="false"><asp:TextBox id="txtException" runat="server" TextMode="MultiLine" ReadOnly="true" /></asp:Panel>
<asp:Panel id="Panel1" runat="server">
<asp:Label id="Label1" runat="server">Object properties</asp:Label>
<asp:Panel id="PanelMain" runat="server" />
</asp:Panel>
<asp:Panel id="pnlReturnToTop" runat="server">
<asp:Button id="ButtonBack" runat="server" Text="Back" />
<asp:Button id="btnRefresh" runat="server" Text="Refresh" />
<asp:Button id="btnSave" runat="server" Text="Apply" />
</asp:Panel>
</form>
</body></html>
