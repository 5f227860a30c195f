<%@ Page Language="C#" AutoEventWireup="false" Inherits="Belronor.WiFiOwl.UI.Pages" %>
<!-- view of Belronor.WiFiOwl.UI.Pages (page access levels in Urls.xml; ?frame=yes writes the page tree itself) -->
<html><body>
<form id="Form1" method="post" runat="server">
<a id="LinkButtonReports" runat="server" href="Users.aspx">Users</a> | <a id="LinkButtonReportsResults" runat="server" href="Pages.aspx">Page access</a>
<table><tr><td><asp:Label id="lblFileTree" runat="server" /></td><td>
<table id="tblEdit" runat="server">
<tr><td>Page:</td><td><asp:Label id="lblCurUrl" runat="server" /></td></tr>
<tr><td>Read level:</td><td><asp:DropDownList id="sltRL" runat="server"><asp:ListItem Value="0">Administrator</asp:ListItem><asp:ListItem Value="1">Manager</asp:ListItem><asp:ListItem Value="2">Guest</asp:ListItem></asp:DropDownList></td></tr>
<tr><td>Write level:</td><td><asp:DropDownList id="sltWL" runat="server"><asp:ListItem Value="0">Administrator</asp:ListItem><asp:ListItem Value="1">Manager</asp:ListItem><asp:ListItem Value="2">Guest</asp:ListItem></asp:DropDownList></td></tr>
<tr><td colspan="2"><asp:Button id="btnUpdate" runat="server" Text="Update" /></td></tr>
<tr><td colspan="2">Defaults for pages not listed:</td></tr>
<tr><td>Read level:</td><td><asp:DropDownList id="sltDefRL" runat="server"><asp:ListItem Value="0">Administrator</asp:ListItem><asp:ListItem Value="1">Manager</asp:ListItem><asp:ListItem Value="2">Guest</asp:ListItem></asp:DropDownList></td></tr>
<tr><td>Write level:</td><td><asp:DropDownList id="sltDefWL" runat="server"><asp:ListItem Value="0">Administrator</asp:ListItem><asp:ListItem Value="1">Manager</asp:ListItem><asp:ListItem Value="2">Guest</asp:ListItem></asp:DropDownList></td></tr>
<tr><td colspan="2"><asp:Button id="btnDefUpdate" runat="server" Text="Update defaults" /></td></tr>
</table>
</td></tr></table>
</form>
</body></html>
