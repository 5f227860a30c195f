<%@ Page Language="C#" AutoEventWireup="false" Inherits="Belronor.WiFiOwl.UI.BTasks.BTasks" %>
<%@ Register TagPrefix="uc" TagName="envelopeHeader" Src="envelopeHeader.ascx" %>
<%@ Register TagPrefix="uc" TagName="DateTimeControl" Src="DateTimeControl.ascx" %>
<!-- view of Belronor.WiFiOwl.UI.BTasks.BTasks (activity log). The form is "f": the time controls' OnChange set window.f.sltFrom/sltTo -->
<html><body>
<form id="f" method="post" runat="server">
<uc:envelopeHeader id="hdr" runat="server" />
<table>
<tr><td>From:</td><td><asp:DropDownList id="sltFrom" runat="server">
<asp:ListItem Value="-1">1 hour ago</asp:ListItem><asp:ListItem Value="-24" Selected="True">24 hours ago</asp:ListItem><asp:ListItem Value="-168">1 week ago</asp:ListItem>
<asp:ListItem Value="-720">30 days ago</asp:ListItem><asp:ListItem Value="-8760">1 year ago</asp:ListItem><asp:ListItem Value="fromctrl">today at:</asp:ListItem>
</asp:DropDownList> <uc:DateTimeControl id="dtControlFrom" runat="server" /></td></tr>
<tr><td>To:</td><td><asp:DropDownList id="sltTo" runat="server">
<asp:ListItem Value="0" Selected="True">now</asp:ListItem><asp:ListItem Value="-1">1 hour ago</asp:ListItem><asp:ListItem Value="-24">24 hours ago</asp:ListItem>
<asp:ListItem Value="-168">1 week ago</asp:ListItem><asp:ListItem Value="-720">30 days ago</asp:ListItem><asp:ListItem Value="fromctrl">today at:</asp:ListItem>
</asp:DropDownList> <uc:DateTimeControl id="dtControlTo" runat="server" /></td></tr>
<tr><td>Status:</td><td><asp:DropDownList id="sltStatus" runat="server">
<asp:ListItem Value="All">All</asp:ListItem><asp:ListItem Value="Executing">Executing</asp:ListItem><asp:ListItem Value="Completed">Completed</asp:ListItem>
<asp:ListItem Value="Successful">Successful</asp:ListItem><asp:ListItem Value="Failed">Failed</asp:ListItem><asp:ListItem Value="Canceled">Canceled</asp:ListItem>
</asp:DropDownList></td></tr>
<tr><td>Name starts with:</td><td><input type="text" id="selectcmbContain" list="btNames" value="<%= Server.HtmlEncode(txtContaning.Value) %>" oninput="document.getElementById('txtContaning').value = this.value" />
<datalist id="btNames"><%= Names() %></datalist><input type="hidden" id="txtContaning" runat="server" /></td></tr>
</table>
<asp:Button id="btnShow" runat="server" Text="Show" /> <asp:Label id="lblErrMsg" runat="server" /><br />
<asp:Label id="lblTitle" runat="server" />
<asp:Table id="tblOuter" runat="server"><asp:TableRow><asp:TableCell id="cellOuter" runat="server">
<asp:DataGrid id="dgridInner" runat="server" AutoGenerateColumns="false" AllowPaging="true" AllowSorting="true">
<Columns>
<asp:HyperLinkColumn HeaderText="Task" DataTextField="Name" DataNavigateUrlField="Id" DataNavigateUrlFormatString="BTask.aspx?id={0}" SortExpression="Name" />
<asp:BoundColumn HeaderText="Details" DataField="Desc" />
<asp:BoundColumn HeaderText="Started" DataField="Started" SortExpression="dtStr" />
<asp:BoundColumn HeaderText="Finished" DataField="Finished" SortExpression="dtFin" />
<asp:BoundColumn HeaderText="Status" DataField="Status" SortExpression="Status" />
</Columns>
</asp:DataGrid>
</asp:TableCell></asp:TableRow></asp:Table>
</form>
</body></html>
