<%@ Page Language="C#" AutoEventWireup="false" Inherits="Belronor.WiFiOwl.UI.UpdateSite" %>
<!-- view of Belronor.WiFiOwl.UI.UpdateSite (Rescan Network) -->
<html><body>
<form id="Form1" method="post" runat="server">
<asp:Panel id="pnlException" runat="server" Visible="false"><asp:TextBox id="txtException" runat="server" TextMode="MultiLine" ReadOnly="true" /></asp:Panel>
<asp:Label id="Label1" runat="server">Rescan network:</asp:Label> <asp:Label id="LabelStoreClsName" runat="server" /> <asp:Label id="LabelStoreId" runat="server" /><br />
<asp:CheckBox id="CheckBox1" runat="server" Text="Slow connection" /><br />
<%= sToolTip %>
<asp:RadioButtonList id="RadioButtonList1" runat="server">
<asp:ListItem Value="high" Selected="True">High</asp:ListItem>
<asp:ListItem Value="low">Low</asp:ListItem>
</asp:RadioButtonList>
<asp:Button id="ButtonRun" runat="server" Text="Run" />
</form>
</body></html>
