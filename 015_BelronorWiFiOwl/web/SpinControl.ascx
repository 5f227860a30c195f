<%@ Control Language="C#" AutoEventWireup="false" Inherits="Belronor.WiFiOwl.UI.SpinControl" %>
<!-- view of Belronor.WiFiOwl.UI.SpinControl (numeric spin box) -->
<table id="Table1" runat="server"><tr>
<td><input type="text" id="nd" runat="server" size="4" /></td>
<td><img id="nup" runat="server" alt="+" /><img id="ndown" runat="server" alt="-" /></td>
</tr></table>
<script type="text/javascript">
function <%= ClientID %>_spin(d) { var e = document.getElementById('<%= nd.ClientID %>'); e.value = (parseInt(e.value, 10) || 0) + (d == 'up' ? 1 : -1); if (e.onchange) e.onchange(); }
</script>
