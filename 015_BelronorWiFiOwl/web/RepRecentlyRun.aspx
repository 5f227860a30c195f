<%@ Page Language="C#" AutoEventWireup="false" Inherits="Belronor.WiFiOwl.UI.Reports.RepRecentlyRun" %>
<%@ Register TagPrefix="iewc" Namespace="Microsoft.Web.UI.WebControls" Assembly="Microsoft.Web.UI.WebControls" %>
<%@ Register TagPrefix="uc" TagName="RepParametersCtrl" Src="RepParametersCtrl.ascx" %>
<!-- view of Belronor.WiFiOwl.UI.Reports.RepRecentlyRun (recently run reports: re-run, history size) -->
<html><body>
<form id="Form1" method="post" runat="server">
<a id="LinkButtonReports" runat="server">Reports</a> |
<a id="LinkButtonReportsResults" runat="server">Saved results</a> |
<a id="LinkButtonResentlyRun" runat="server">Recently run</a>
<asp:Panel id="pnlException" runat="server" Visible="false"><asp:TextBox id="txtException" runat="server" TextMode="MultiLine" ReadOnly="true" /></asp:Panel>
<input type="hidden" id="hBackUrl" runat="server" />
<input type="hidden" id="hEntriesValue" runat="server" />
Keep <input type="text" id="textSaveEntries" runat="server" size="3" /> recently run reports
<button id="btnSetEntries" runat="server" type="button" onclick="location.href='RepRecentlyRun.aspx?setEntries=' + encodeURIComponent(document.getElementById('textSaveEntries').value)">Set</button>
<table id="tblAll" runat="server"><tr>
<td valign="top"><iewc:TreeView id="tvwRept" runat="server" /></td>
<td valign="top">
<asp:Panel id="pnlReportsList" runat="server" />
<asp:Panel id="pnlParameters" runat="server">
<asp:Label id="LabelReportTitle" runat="server" /><br />
<asp:Label id="LabelReportExpl" runat="server" />
<uc:RepParametersCtrl id="ctrlParameters" runat="server" />
</asp:Panel>
<input type="button" id="btnRun" runat="server" value="Run" />
</td>
</tr></table>
</form>
</body></html>
