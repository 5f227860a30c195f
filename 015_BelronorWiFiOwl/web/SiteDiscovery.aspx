<%@ Page Language="C#" AutoEventWireup="false" Inherits="Belronor.WiFiOwl.UI.Cfg.SiteDiscovery" %>
<!-- view of Belronor.WiFiOwl.UI.Cfg.SiteDiscovery (progress of a rescan or inspect task; reloads until the task ends) -->
<html><head><meta http-equiv="refresh" content="5" /></head><body>
<form id="Form1" method="post" runat="server">
<asp:Panel id="pnlException" runat="server" Visible="false"><asp:TextBox id="txtException" runat="server" TextMode="MultiLine" ReadOnly="true" /></asp:Panel>
<asp:Label id="LabelUpdate" runat="server">Rescan Network is running.</asp:Label>
<asp:Label id="LabelInspect" runat="server">Inspect Access Points is running.</asp:Label>
<p>Task <%= id %> started at <%= startTime %>.</p>
<table id="tbl" runat="server">
<tr id="trUpdate" runat="server"><td>Progress: <asp:Label id="lblProgress" runat="server" />% <span id="spanProgressLine" runat="server"></span></td></tr>
<tr id="trInstect" runat="server"><td>Please wait...</td></tr>
</table>
</form>
</body></html>
