<%@ Page Language="C#" AutoEventWireup="false" Inherits="Belronor.WiFiOwl.UI.SchTasks.SchTasksExplorer" %>
<!-- view of Belronor.WiFiOwl.UI.SchTasks.SchTasksExplorer (the last grid column is removed in code for rescan tasks) -->
<html><body>
<form id="Form1" method="post" runat="server">
<asp:Panel id="pnlException" runat="server" Visible="false"><asp:TextBox id="txtException" runat="server" TextMode="MultiLine" ReadOnly="true" /></asp:Panel>
<ul id="ulCats" runat="server"></ul>
<h3>Scheduled tasks: <asp:Label id="lblCategory" runat="server" /></h3>
<a id="hrefAddNew" runat="server">Add new task</a>
<asp:DataGrid id="dgridTasks" runat="server" AutoGenerateColumns="false" AllowSorting="true">
<Columns>
<asp:HyperLinkColumn HeaderText="Name" DataTextField="Name" DataNavigateUrlField="CatName" DataNavigateUrlFormatString="SchTaskProp.aspx?catname={0}" SortExpression="Name" />
<asp:BoundColumn HeaderText="Schedule" DataField="Schedule" SortExpression="Schedule" />
<asp:BoundColumn HeaderText="Next run" DataField="NextRunTime" SortExpression="dtNext" />
<asp:BoundColumn HeaderText="Last run" DataField="LastRunTime" SortExpression="dtLast" />
<asp:BoundColumn HeaderText="Status" DataField="taskStatus" />
<asp:HyperLinkColumn HeaderText="Results" DataTextField="status" DataNavigateUrlField="results_url" />
</Columns>
</asp:DataGrid>
</form>
</body></html>
