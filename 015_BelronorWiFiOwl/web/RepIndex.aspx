<%@ Page Language="C#" AutoEventWireup="false" Inherits="Belronor.WiFiOwl.UI.Reports.RepIndex" %>
<%@ Register TagPrefix="iewc" Namespace="Microsoft.Web.UI.WebControls" Assembly="Microsoft.Web.UI.WebControls" %>
<%@ Register TagPrefix="uc" TagName="RepParametersCtrl" Src="RepParametersCtrl.ascx" %>
<!-- view of Belronor.WiFiOwl.UI.Reports.RepIndex (report catalogue: categories, templates, parameters, run / save as / rename / delete) -->
<html><head><script type="text/javascript">
function saveAsReport(t) { t = prompt('Name of the new report:', t); if (!t) return false; document.getElementById('hNewName').value = t; return true; }
function renameUserDefinedReport(t) { t = prompt('New name of the report:', t); if (t) location.href = location.pathname + location.search + '&_mode=changeUserRepName&_name=' + encodeURIComponent(t); }
function deleteUserDefinedReport(ids, n) { if (confirm('Delete this report' + (n > 1 ? ' and the reports based on it (' + ids + ')' : '') + '?')) location.href = location.pathname + location.search + '&_mode=delete'; }
</script></head><body>
<form id="Form1" method="post" runat="server">
<a id="LinkButtonReports" runat="server">Reports</a> |
<a id="LinkButtonReportsResults" runat="server">Saved results</a> |
<a id="LinkButtonResentlyRun" runat="server">Recently run</a>
<asp:Panel id="pnlException" runat="server" Visible="false"><asp:TextBox id="txtException" runat="server" TextMode="MultiLine" ReadOnly="true" /></asp:Panel>
<input type="hidden" id="hBackUrl" runat="server" />
<input type="hidden" id="hNewName" runat="server" />
<table id="tblAll" runat="server"><tr>
<td valign="top"><iewc:TreeView id="tvwRept" runat="server" /></td>
<td valign="top">
<asp:Panel id="pnlReportsList" runat="server" />
<asp:Panel id="pnlParameters" runat="server">
<asp:Label id="LabelReportTitle" runat="server" /><br />
<asp:Label id="LabelReportExpl" runat="server" />
<uc:RepParametersCtrl id="ctrlParameters" runat="server" />
</asp:Panel>
<asp:Panel id="pnlButtons" runat="server" />
</td>
</tr></table>
</form>
</body></html>
