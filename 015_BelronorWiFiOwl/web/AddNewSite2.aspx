<%@ Page Language="C#" AutoEventWireup="false" Inherits="Belronor.WiFiOwl.UI.AddNewSite2" %>
<!-- view of Belronor.WiFiOwl.UI.AddNewSite2 -->
<html><body>
<form id="Form1" method="post" runat="server">
<asp:Label id="Label1" runat="server">Add new site: step 2 - discovery</asp:Label><br />
<asp:RadioButton id="RadioButtonAutomatic" runat="server" GroupName="discovery" Checked="true" />
<asp:Label id="Label2" runat="server">Automatic discovery</asp:Label> <asp:HyperLink id="HyperLink1" runat="server">?</asp:HyperLink><br />
<asp:RadioButton id="RadioButtonManual" runat="server" GroupName="discovery" />
<asp:Label id="Label3" runat="server">Manual</asp:Label> <asp:HyperLink id="Hyperlink2" runat="server">?</asp:HyperLink><br />
<asp:Label id="Label4" runat="server" />
<input type="hidden" id="hIdSite" runat="server" />
<input type="button" id="www" runat="server" value="www" />
<asp:Button id="ButtonPrev" runat="server" Text="&lt; Back" />
<asp:Button id="ButtonNext" runat="server" Text="Next &gt;" />
</form>
</body></html>
