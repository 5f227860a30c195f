<%@ Control Language="C#" AutoEventWireup="false" Inherits="Belronor.WiFiOwl.UI.Alerts.ControlAffects" %>
<!-- view of Belronor.WiFiOwl.UI.Alerts.ControlAffects (rule editor tab: objects the rule affects) -->
<asp:Label id="Label1" runat="server">Objects this rule affects:</asp:Label>
<asp:Table id="tbl_report" runat="server" />
