<%@ Control Language="C#" AutoEventWireup="false" Inherits="Belronor.WiFiOwl.UI.APMonitoringStatus1" %>
<!-- view of Belronor.WiFiOwl.UI.APMonitoringStatus1 (loaded by CfgExplorer as innerPage=APMonitoringStatus) -->
<span id="spanText" runat="server"></span>
<a id="lnkMoreInformation" runat="server" href="License.aspx">License</a><br />
<input type="button" id="btn" runat="server" value="OK" />
<input type="button" id="btnBack" runat="server" value="Back" />
