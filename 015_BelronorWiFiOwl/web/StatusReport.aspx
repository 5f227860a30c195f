<%@ Page Language="C#" AutoEventWireup="false" Inherits="Belronor.WiFiOwl.UI.StatusReport" %>
<!-- view of Belronor.WiFiOwl.UI.StatusReport (dashboard availability frame) -->
<html><head><script type="text/javascript">var t = window.top; if (!t.navigate) t.navigate = function (u) { t.location.href = u; };</script></head><body>
<form id="Form1" method="post" runat="server">
<table><tr><td id="tdMain" runat="server"><span id="spanReport" runat="server"></span></td></tr></table>
<input type="hidden" id="_rep_key" runat="server" />
<input type="hidden" id="_rep_value" runat="server" />
<input type="hidden" id="hReportType" runat="server" />
<input type="hidden" id="hIsLoadOK" runat="server" />
<input type="button" id="_rep_event_holder" runat="server" style="display:none" />
</form>
</body></html>
