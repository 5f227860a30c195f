<%@ Control Language="C#" AutoEventWireup="false" Inherits="Belronor.WiFiOwl.UI.CommonCtrls.DateTimeControl" %>
<!-- view of Belronor.WiFiOwl.UI.CommonCtrls.DateTimeControl (time input with hour/minute spin) -->
<table id="Table1" runat="server"><tr>
<td><input type="text" id="dt" runat="server" size="5" /></td>
<td><table id="Table2" runat="server">
<tr><td id="hLetter" runat="server">h</td><td><img id="hup" runat="server" alt="+" /></td><td><img id="hdown" runat="server" alt="-" /></td></tr>
<tr><td id="mLetter" runat="server">m</td><td><img id="mup" runat="server" alt="+" /></td><td><img id="mdown" runat="server" alt="-" /></td></tr>
</table></td>
</tr></table>
<input type="hidden" id="Date" runat="server" />
<script type="text/javascript">
function <%= ClientID %>_spin(f, d) {
 var e = document.getElementById('<%= dt.ClientID %>'), p = e.value.split(':'), h = +p[0] || 0, m = +p[1] || 0, k = d == 'up' ? 1 : -1;
 if (f == 'hour') h = (h + k + 24) % 24; else m = (m + k + 60) % 60;
 e.value = (h < 10 ? '0' : '') + h + ':' + (m < 10 ? '0' : '') + m;
 if (e.onchange) e.onchange();
}
</script>
