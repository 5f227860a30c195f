<%@ Page Language="C#" AutoEventWireup="false" Inherits="Belronor.WiFiOwl.UI.CommonCtrls.Calendar" %>
<!-- view of Belronor.WiFiOwl.UI.CommonCtrls.Calendar (date picker popup; hands the picked date to its opener) -->
<html><head><script type="text/javascript">
function returnDateTime(v) { window.returnValue = v; window.close(); }
</script></head><body>
<form id="Form1" method="post" runat="server">
<asp:Calendar id="Calendar1" runat="server" />
<div id="retScript" runat="server"></div>
</form>
</body></html>
