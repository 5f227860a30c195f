<%@ Page Language="C#" AutoEventWireup="false" Inherits="Belronor.WiFiOwl.UI.MonitoringRuleCat" %>
<%@ Register TagPrefix="iewc" Namespace="Microsoft.Web.UI.WebControls" Assembly="Microsoft.Web.UI.WebControls" %>
<!-- view of Belronor.WiFiOwl.UI.MonitoringRuleCat (rule categories tree; one rule panel per category, shown by SelectCat) -->
<html><head><script type="text/javascript">
function SelectCat(i, n) { document.getElementById('iSelCat').value = i; for (var k = 0; k < n; k++) { var p = document.getElementById('Panel' + k); if (p) p.style.display = k == i ? '' : 'none'; } }
function OnClickChBx() { return true; }
window.onload = function () { SelectCat(+document.getElementById('iSelCat').value || 0, +document.getElementById('iAllCat').value || 0); };
</script></head><body>
<form id="Form1" method="post" runat="server">
<asp:Panel id="pnlException" runat="server" Visible="false"><asp:TextBox id="txtException" runat="server" TextMode="MultiLine" ReadOnly="true" /></asp:Panel>
<asp:Label id="Label1" runat="server">Monitoring rules</asp:Label>
<input type="hidden" id="iSelCat" runat="server" />
<input type="hidden" id="iAllCat" runat="server" />
<table>
<tr><td><asp:Label id="Label2" runat="server">Categories</asp:Label></td><td><asp:Label id="Label3" runat="server">Rules (tick = active)</asp:Label></td></tr>
<tr><td id="tdRuleCat" runat="server"><iewc:TreeView id="tvwCats" runat="server" /></td>
<td><div id="divRuleList" runat="server"></div></td></tr>
</table>
<asp:Button id="Button1" runat="server" Text="New rule" />
</form>
</body></html>
