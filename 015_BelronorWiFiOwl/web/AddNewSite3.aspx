<%@ Page Language="C#" AutoEventWireup="false" Inherits="Belronor.WiFiOwl.UI.AddNewSite3" %>
<!-- view of Belronor.WiFiOwl.UI.AddNewSite3 -->
<html><body>
<form id="Form1" method="post" runat="server">
<asp:Label id="Label1" runat="server">Add new site: step 3 - deployment</asp:Label><br />
<asp:RadioButton id="RadioButtonBrAndDeploy" runat="server" GroupName="deploy" Checked="true" />
<asp:Label id="Label2" runat="server">Browse and deploy</asp:Label> <asp:HyperLink id="HyperLink1" runat="server">?</asp:HyperLink><br />
<asp:RadioButton id="RadioButtonDirectDeploy" runat="server" GroupName="deploy" />
<asp:Label id="Label3" runat="server">Deploy directly to IP:</asp:Label> <asp:TextBox id="TextBoxIP" runat="server" /> <asp:HyperLink id="Hyperlink2" runat="server">?</asp:HyperLink><br />
<asp:Label id="Label4" runat="server" />
<input type="hidden" id="hIdSite" runat="server" />
<asp:Button id="ButtonPrev" runat="server" Text="&lt; Back" />
<asp:Button id="ButtonNext" runat="server" Text="Next &gt;" />
</form>
</body></html>
