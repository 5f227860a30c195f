<%@ Page Language="C#" AutoEventWireup="false" Inherits="Belronor.WiFiOwl.UI.AfterDiscovery" %>
<!-- view of Belronor.WiFiOwl.UI.AfterDiscovery -->
<html><head><script type="text/javascript" src="help.js"></script></head><body>
<form id="Form1" method="post" runat="server">
<asp:Panel id="pnlException" runat="server" Visible="false"><asp:TextBox id="txtException" runat="server" TextMode="MultiLine" ReadOnly="true" /></asp:Panel>
<input type="hidden" id="iNextUrl" runat="server" />
<table id="tblMain" runat="server">
<tr><td colspan="2"><asp:Label id="lbl0" runat="server">Discovery results</asp:Label></td></tr>
<tr><td><asp:Label id="Label6" runat="server">Status:</asp:Label></td><td><asp:Label id="LabelStatus" runat="server" /></td></tr>
<tr><td><asp:Label id="lbl1" runat="server">Processing time:</asp:Label></td><td><asp:Label id="LabelProcTime" runat="server" /></td></tr>
<tr><td><asp:Label id="Label1" runat="server">Hosts processed:</asp:Label></td><td><asp:Label id="LabelHostProc" runat="server" /></td></tr>
<tr><td><asp:Label id="Label2" runat="server">Access points (found / new / updated):</asp:Label></td><td><asp:Label id="LabelAP" runat="server" /></td></tr>
<tr><td><asp:Label id="Label3" runat="server">Wi-Fi clients (found / new):</asp:Label></td><td><asp:Label id="LabelWiFiCl" runat="server" /></td></tr>
<tr><td colspan="2">
<table id="tblErrWarn" runat="server">
<tr><td id="tdErrors" runat="server"><asp:Label id="Label4" runat="server">Errors:</asp:Label></td></tr>
<tr><td id="tdForErrors" runat="server"></td></tr>
<tr><td id="tdWarnings" runat="server"><asp:Label id="Label5" runat="server">Warnings:</asp:Label></td></tr>
<tr><td id="tdForWarnings" runat="server"></td></tr>
</table>
</td></tr>
<tr><td colspan="2">
<div id="div_monitoringStatus" runat="server">New access points. Monitored: <%= MonitoriedAPsCount %> of <%= APsCount %><%= QuoteString %>
<asp:Table id="tbl_report" runat="server"><asp:TableRow><asp:TableHeaderCell>Device</asp:TableHeaderCell><asp:TableHeaderCell>Monitoring</asp:TableHeaderCell><asp:TableHeaderCell>Ownership</asp:TableHeaderCell></asp:TableRow></asp:Table>
</div>
</td></tr>
<tr><td colspan="2"><a id="aFullReport" runat="server">Full report</a> <asp:Button id="btnOK" runat="server" Text="OK" /></td></tr>
</table>
</form>
</body></html>
