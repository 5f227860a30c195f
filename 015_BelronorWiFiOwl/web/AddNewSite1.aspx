<%@ Page Language="C#" AutoEventWireup="false" Inherits="Belronor.WiFiOwl.UI.AddNewSite1" %>
<%@ Register TagPrefix="uc" TagName="VectorEditListBox" Src="VectorEditListBox.ascx" %>
<!-- view of Belronor.WiFiOwl.UI.AddNewSite1 -->
<html><body>
<form id="Form1" method="post" runat="server">
<asp:Label id="Label1" runat="server">Add new site: step 1</asp:Label>
<asp:HyperLink id="HyperLink1" runat="server">Help</asp:HyperLink><br />
<asp:Label id="Label2" runat="server">Site name:</asp:Label> <asp:TextBox id="TextBoxSiteName" runat="server" /><br />
<asp:Label id="Label3" runat="server">Description:</asp:Label> <asp:TextBox id="TextBoxDescription" runat="server" /><br />
<asp:Label id="Label4" runat="server">Location:</asp:Label> <asp:TextBox id="TextBoxLocation" runat="server" /><br />
<asp:Label id="Label5" runat="server">IP addresses:</asp:Label> <uc:VectorEditListBox id="vlebIP" runat="server" /><br />
<asp:Label id="Label6" runat="server">SNMP communities:</asp:Label> <uc:VectorEditListBox id="vlebSNMP" runat="server" /><br />
<asp:Label id="Label7" runat="server" /> <asp:Label id="Label8" runat="server" />
<input type="hidden" id="hOwnerId" runat="server" />
<asp:Button id="Button1" runat="server" Text="Next &gt;" />
</form>
</body></html>
