<%@ Page Language="C#" AutoEventWireup="false" Inherits="Belronor.WiFiOwl.UI.Reports.RepSavedResults" %>
<%@ Register TagPrefix="iewc" Namespace="Microsoft.Web.UI.WebControls" Assembly="Microsoft.Web.UI.WebControls" %>
<!-- view of Belronor.WiFiOwl.UI.Reports.RepSavedResults (saved report results: open, rename, delete; stores new results) -->
<html><head><script type="text/javascript">
function openReport(u) { window.open(u); }
function OnRename(n, u) { n = prompt('New name of the results:', n); if (n) location.href = u + '&name=' + encodeURIComponent(n); }
</script></head><body>
<form id="Form1" method="post" runat="server">
<a id="LinkButtonReports" runat="server">Reports</a> |
<a id="LinkButtonReportsResults" runat="server">Saved results</a> |
<a id="LinkButtonResentlyRun" runat="server">Recently run</a>
<asp:Panel id="pnlException" runat="server" Visible="false"><asp:TextBox id="txtException" runat="server" TextMode="MultiLine" ReadOnly="true" /></asp:Panel>
<table><tr>
<td valign="top"><iewc:TreeView id="tvwCfg" runat="server" /></td>
<td valign="top"><asp:Panel id="dvOutput" runat="server"><asp:Table id="tblExplorer" runat="server" /></asp:Panel></td>
</tr></table>
</form>
</body></html>
