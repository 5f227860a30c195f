<%@ Page Language="C#" AutoEventWireup="false" Inherits="Belronor.WiFiOwl.UI.Status.wiFiDefault" %>
<!-- view of Belronor.WiFiOwl.UI.Status.wiFiDefault (start page: summary, availability, main report, tasks and agent frames) -->
<html><body>
<form id="Form1" method="post" runat="server">
<div id="HeaderForPage" runat="server">Wifi-Owl status <asp:LinkButton id="aLogoffPage" runat="server">Log off</asp:LinkButton></div>
<asp:Panel id="pnlException" runat="server" Visible="false"><asp:TextBox id="txtException" runat="server" TextMode="MultiLine" ReadOnly="true" /></asp:Panel>
<input type="hidden" id="hMainReport" runat="server" />
<input type="hidden" id="hAvalReport" runat="server" />
<input type="hidden" id="hSummary" runat="server" />
<input type="hidden" id="hBtask" runat="server" />
<input type="hidden" id="hAgent" runat="server" />
<input type="hidden" id="urlUpDate" runat="server" />
<img id="iUpdate" runat="server" alt="" /><span id="fUpdate" runat="server"></span>
<asp:Label id="Label1" runat="server">Summary</asp:Label>
<div id="IfSummaryText" runat="server"><iframe id="iframeSummary" runat="server" frameborder="0" width="100%"></iframe></div>
<a id="aMonitoring" runat="server" href="MonitoringRuleCat.aspx">Monitoring</a> <asp:Label id="LabelRules" runat="server" />
<a id="aAgents" runat="server" href="CfgExplorer.aspx">Agents</a> <asp:Label id="lblAgentsCount" runat="server" />
<iframe id="summary_monitoring" frameborder="0" width="100%"></iframe>
<asp:Label id="Label3" runat="server">Wi-Fi network</asp:Label>
<a id="aAP" runat="server" href="APStatusPage.aspx">Access points</a> <asp:Label id="LabelAPandSites1" runat="server" />
<a id="aWiFiClients" runat="server">Wi-Fi clients</a> <asp:Label id="LabelAPandSites2" runat="server" />
<a id="aSites" runat="server" href="SiteStatusPage.aspx">Sites</a> <asp:Label id="LabelAPandSites3" runat="server" />
<a id="aConfig" runat="server" href="CfgExplorer.aspx">Configuration</a> <asp:Label id="Label6" runat="server" />
<iframe id="summary_wifinet" frameborder="0" width="100%"></iframe>
<asp:Label id="Label4" runat="server">Background tasks</asp:Label>
<a id="aBTasks" runat="server" href="BTasks.aspx">Activity log</a> <span id="bTaskCount" runat="server"></span>
<asp:Label id="LabelTasks1" runat="server" /> <asp:Label id="LabelTasks2" runat="server" />
<iframe id="summary_background" frameborder="0" width="100%"></iframe>
<asp:Label id="Label5" runat="server">Scheduled tasks</asp:Label>
<table id="tblShTasks" runat="server"><tr><td><div id="divShTasks" runat="server"><a id="aShTasks" runat="server" href="SchTasksExplorer.aspx">Scheduled tasks</a> <asp:Label id="LabelShTasks" runat="server" /></div></td></tr></table>
<iframe id="summary_schedule" frameborder="0" width="100%"></iframe>
<table><tr>
<td id="tdBtask" runat="server"><iframe id="iframeBTasks" runat="server" frameborder="0"></iframe></td><td id="iframeBTasksError" runat="server"></td>
<td><iframe id="iframeAgent" runat="server" frameborder="0"></iframe></td><td id="iframeAgentError" runat="server"></td>
</tr></table>
<asp:Label id="Label2" runat="server">Availability</asp:Label>
<iframe id="iframeAvailability" runat="server" frameborder="0" width="100%" height="300"></iframe>
<iframe id="iframeMainReport" runat="server" frameborder="0" width="100%" height="600"></iframe>
<script type="text/javascript">
function setSrc(id, u) { if (u) document.getElementById(id).src = u; }
var s = '<%= sUrlSummary %>';
if (s) { setSrc('iframeSummary', s + '?item=user'); setSrc('summary_monitoring', s + '?item=monitoring'); setSrc('summary_wifinet', s + '?item=wifinet'); setSrc('summary_background', s + '?item=background'); setSrc('summary_schedule', s + '?item=schedule'); }
setSrc('iframeAvailability', '<%= sUrlAvailability %>');
setSrc('iframeMainReport', '<%= sUrlMainReport %>');
setSrc('iframeBTasks', '<%= sUrlBTasks %>');
setSrc('iframeAgent', '<%= sUrlAgent %>');
</script>
</form>
</body></html>
