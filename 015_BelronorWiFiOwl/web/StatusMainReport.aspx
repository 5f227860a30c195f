<%@ Page Language="C#" AutoEventWireup="false" Inherits="Belronor.WiFiOwl.UI.Status.StatusMainReport" %>
<!-- view of Belronor.WiFiOwl.UI.Status.StatusMainReport (dashboard main report frame) -->
<html><head><script type="text/javascript">var t = window.top; if (!t.navigate) t.navigate = function (u) { t.location.href = u; };</script></head><body>
<form id="Form1" method="post" runat="server">
<input type="hidden" id="hReportType" runat="server" />
<table><tr><td id="tdMain" runat="server"><span id="spanReport" runat="server"></span></td><td id="tdMainMR" runat="server"></td></tr></table>
</form>
</body></html>
