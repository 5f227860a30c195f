<%@ Page Language="C#" AutoEventWireup="false" Inherits="Belronor.WiFiOwl.UI.StatusAgent" %>
<!-- view of Belronor.WiFiOwl.UI.StatusAgent (agent status icon frame) -->
<html><head><script type="text/javascript">var t = window.top; if (!t.navigate) t.navigate = function (u) { t.location.href = u; };</script></head><body>
<form id="Form1" method="post" runat="server">
<img id="imgAgent" runat="server" alt="Agent" />
</form>
</body></html>
