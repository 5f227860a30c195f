<%@ Page Language="C#" AutoEventWireup="false" Inherits="Belronor.WiFiOwl.UI.Cfg.BuiltInReport" %>
<!-- view of Belronor.WiFiOwl.UI.Cfg.BuiltInReport (built-in report shown in a CfgExplorer frame) -->
<html><head><script type="text/javascript">if (!window.navigate) window.navigate = function (u) { window.location.href = u; };</script></head><body>
<form id="Form1" method="post" runat="server">
<input type="hidden" id="hIdFrame" runat="server" />
<span id="spanReport" runat="server"></span>
</form>
</body></html>
