<%@ Page Language="C#" AutoEventWireup="false" Inherits="Belronor.WiFiOwl.UI.BTasks.BTask" %>
<!-- view of Belronor.WiFiOwl.UI.BTasks.BTask (one background task; reloads while it runs) -->
<html><body>
<form id="Form1" method="post" runat="server">
<table>
<tr><td>Task:</td><td><input type="text" id="lblName" runat="server" readonly="readonly" size="60" /></td></tr>
<tr><td>Status:</td><td><input type="text" id="lblStatus" runat="server" readonly="readonly" /></td></tr>
<tr><td>Started:</td><td><input type="text" id="lblStarted" runat="server" readonly="readonly" /></td></tr>
<tr><td>Finished:</td><td><input type="text" id="lblFinished" runat="server" readonly="readonly" /></td></tr>
</table>
<asp:Label id="txtDesc" runat="server" /><br />
<asp:Button id="btnViewCustomReport" runat="server" Text="View report" />
<input type="hidden" id="refresh_time" runat="server" />
<asp:DataGrid id="DataGrid1" runat="server" AutoGenerateColumns="false" AllowSorting="true">
<Columns>
<asp:BoundColumn HeaderText="Event" DataField="Name" SortExpression="Name" />
<asp:BoundColumn HeaderText="Type" DataField="Type" SortExpression="Type" />
<asp:BoundColumn HeaderText="Time" DataField="Time" SortExpression="dtTime" />
<asp:HyperLinkColumn HeaderText="Details" DataTextField="Desc" DataNavigateUrlField="id" DataNavigateUrlFormatString="BTask.aspx?eid={0}" Target="_blank" />
</Columns>
</asp:DataGrid>
</form>
<script type="text/javascript">var r = document.getElementById('refresh_time').value; if (r) setTimeout(function () { location.href = location.href; }, r * 1000);</script>
</body></html>
