<%@ Page Language="C#" AutoEventWireup="false" Inherits="Belronor.WiFiOwl.UI.AddSite" %>
<!-- view of Belronor.WiFiOwl.UI.AddSite -->
<html><body>
<form id="Form1" method="post" runat="server">
<asp:Panel id="pnlException" runat="server" Visible="false"><asp:TextBox id="txtException" runat="server" TextMode="MultiLine" ReadOnly="true" /></asp:Panel>
<asp:Label id="Label1" runat="server">Site</asp:Label> <asp:HyperLink id="HyperLink1" runat="server">?</asp:HyperLink><br />
<asp:Label id="Label2" runat="server" />
<asp:Label id="Label3" runat="server">Site name:</asp:Label> <asp:TextBox id="TextBoxSiteName" runat="server" /><br />
<asp:Label id="Label4" runat="server">Description:</asp:Label> <asp:TextBox id="TextBoxDescription" runat="server" /><br />
<asp:Label id="Label5" runat="server">Location:</asp:Label> <asp:TextBox id="TextBoxLocation" runat="server" /><br />
<asp:Label id="Label6" runat="server" />
<table id="overall" runat="server">
<tr><td>
<asp:Label id="Label7" runat="server">Agent deployment:</asp:Label><br />
<asp:RadioButton id="RadioButtonBrAndDeploy" runat="server" GroupName="deploy" Checked="true" />
<asp:Label id="Label8" runat="server">Browse and deploy</asp:Label> <asp:HyperLink id="Hyperlink3" runat="server">?</asp:HyperLink><br />
<asp:RadioButton id="RadioButtonDirectDeploy" runat="server" GroupName="deploy" />
<asp:Label id="Label9" runat="server">Deploy directly</asp:Label> <asp:HyperLink id="Hyperlink2" runat="server">?</asp:HyperLink><br />
<asp:Label id="Label13" runat="server">IP:</asp:Label> <asp:TextBox id="TextBoxIP" runat="server" />
<asp:Label id="Label14" runat="server">Login:</asp:Label> <asp:TextBox id="TextboxLogin" runat="server" />
<asp:Label id="Label15" runat="server">Password:</asp:Label> <asp:TextBox id="TextboxPsw" runat="server" TextMode="Password" /><br />
<asp:RadioButton id="RadioButtonManual" runat="server" GroupName="deploy" />
<asp:Label id="Label10" runat="server">Manual</asp:Label> <asp:HyperLink id="Hyperlink4" runat="server">?</asp:HyperLink><br />
<asp:Label id="Label11" runat="server" /> <asp:Label id="Label12" runat="server" />
</td></tr>
</table>
<input type="hidden" id="hIdOwner" runat="server" />
<input type="hidden" id="hIdSite" runat="server" />
<asp:Button id="ButtonNext" runat="server" Text="Save" />
</form>
</body></html>
