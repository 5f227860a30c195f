<%@ Control Language="C#" AutoEventWireup="false" Inherits="Belronor.WiFiOwl.UI.CommonCtrls.envelopeHeader" %>
<!-- view of Belronor.WiFiOwl.UI.CommonCtrls.envelopeHeader (page header with the main menu) -->
<table><tr>
<td><a id="lnkHome" runat="server" target="_blank">Wifi-Owl</a> <span id="ProductVersion" runat="server"></span> <span id="TimeLeft" runat="server"></span></td>
<td><asp:Label id="lblLogin" runat="server" /> <asp:Label id="lblRole" runat="server" /></td>
<td id="LinkLogOff" runat="server"><input type="button" id="hClickMe" runat="server" value="Log off" CausesValidation="false" /></td>
<td><asp:LinkButton id="lnkTechsupport" runat="server" CausesValidation="false">Send this page to tech support</asp:LinkButton> <a id="lnkHelp" runat="server" href="javascript:showHelpWindow()">Help</a></td>
</tr><tr>
<td id="tdAdm" runat="server" colspan="4">
<a href="wiFiDefault.aspx">Status</a> | <a href="CfgExplorer.aspx">Configuration</a> | <a href="MonitoringRuleCat.aspx">Monitoring rules</a> |
<a href="RepIndex.aspx">Reports</a> | <a href="SchTasksExplorer.aspx">Scheduled tasks</a> | <a href="BTasks.aspx">Activity log</a> |
<a id="lnkRescanNetwork" runat="server">Rescan network</a> | <a href="Users.aspx">Security</a>
<% if (IsAgentExists) { %>| <a id="lnkAgent" runat="server"><%= AgentMenuItemTitle %></a><% } %>
<iframe id="iframeMainMenu" runat="server" src="about:blank" frameborder="0" style="display:none"></iframe>
<select id="hVictorSelectControls" runat="server" style="display:none"></select>
</td></tr></table>
<script type="text/javascript" src="help.js"></script>
<script type="text/javascript">function mopenEx(id) { }</script>
