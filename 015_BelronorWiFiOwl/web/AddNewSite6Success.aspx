<%@ Page Language="C#" AutoEventWireup="false" Inherits="Belronor.WiFiOwl.UI.AddNewSite6Success" %>
<!-- view of Belronor.WiFiOwl.UI.AddNewSite6Success -->
<html><body>
<form id="Form1" method="post" runat="server">
<asp:Label id="Label1" runat="server">Add new site: finished</asp:Label><br />
<asp:Panel id="Panel1" runat="server">
<asp:Label id="Label2" runat="server">Hosts:</asp:Label> <asp:ListBox id="ListBoxHostsList" runat="server" /><br />
<asp:Label id="Label3" runat="server">Login / password:</asp:Label>
<asp:TextBox id="TextBoxLogin" runat="server" /> <asp:TextBox id="TextBoxPsw" runat="server" TextMode="Password" />
</asp:Panel>
<input type="hidden" id="hIdSite" runat="server" />
<asp:Button id="ButtonPrev" runat="server" Text="&lt; Back" />
<asp:Button id="ButtonNext" runat="server" Text="Finish" />
</form>
</body></html>
