<%@ Page Language="C#" AutoEventWireup="false" Inherits="Belronor.WiFiOwl.UI.Reports.RepGenerator" %>
<%@ Register TagPrefix="uc" TagName="ReportPath" Src="ReportPath.ascx" %>
<%@ Register TagPrefix="uc" TagName="pageIdentify" Src="pageIdentify.ascx" %>
<!-- view of Belronor.WiFiOwl.UI.Reports.RepGenerator (report output with save / schedule / print / try-again actions) -->
<html><head><script type="text/javascript">
var pending = false;
function $i(id) { return document.getElementById(id); }
function TryAgain() { $i('tdFrame').style.display = ''; var f = $i('iRepPar'); if (!f.getAttribute('src')) f.src = $i('hUrlRepPar').value; }
function RunOnClick() { var b = $i('iRepPar').contentWindow.document.getElementById('_applyParam'); if (b) { pending = true; b.click(); } return false; }
function OnLoadFrame() { if (pending) { pending = false; __doPostBack('ButtonGenerateEx', ''); } }
function Print() { window.print(); }
function go(u, q) { location.href = decodeURIComponent(u.replace(/\+/g, ' ')) + q; }
function OnNewResults(n, u) { n = prompt('Name of the saved results:', n); if (n) go(u, '&name=' + encodeURIComponent(n)); }
var OnNewResultsCsv = OnNewResults, OnNewResultsDoc = OnNewResults;
function OnNewResultsEmail(n, u) { go(u, '&name=' + encodeURIComponent(n)); }
function saveAsReport(t, u) { t = prompt('Name of the new report:', t); if (t) go(u, '&_name=' + encodeURIComponent(t)); }
</script></head><body>
<form id="Form1" method="post" runat="server">
<uc:pageIdentify id="pId" runat="server" />
<uc:ReportPath id="ReportPath" runat="server" />
<asp:Panel id="pnlException" runat="server" Visible="false"><asp:TextBox id="txtException" runat="server" TextMode="MultiLine" ReadOnly="true" /></asp:Panel>
<input type="hidden" id="hParamStyle" runat="server" />
<input type="hidden" id="hUrlRepPar" runat="server" />
<div>
<a id="btnActionFacilitySaveResults" runat="server">Save results</a> |
<a id="btnActionFacilitySaveResultsCsv" runat="server">Save as CSV</a> |
<a id="btnActionFacilitySaveResultsDoc" runat="server">Save as document</a> |
<a id="btnActionFacilitySaveResultsEmail" runat="server">E-mail</a> |
<a id="btnActionFacilityAddToTheSchedule" runat="server">Add to the schedule</a> |
<a id="btnActionFacilitySave" runat="server">Save as report</a> |
<a id="btnActionFacilityPrint" runat="server">Print</a> |
<a id="btnActionFacilityTryAgain" runat="server">Try again</a>
</div>
<table><tr><td id="tdFrame" runat="server" style="display:none">
<iframe id="iRepPar" runat="server" frameborder="0" width="100%" height="400"></iframe><br />
<input type="button" id="ButtonGenerateEx" runat="server" value="Generate" />
</td></tr></table>
<span id="spanReport" runat="server"></span>
</form>
</body></html>
