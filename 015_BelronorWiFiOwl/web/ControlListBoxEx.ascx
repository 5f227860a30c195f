<%@ Control Language="C#" AutoEventWireup="false" Inherits="Belronor.WiFiOwl.UI.ControlListBoxEx" %>
<!-- view of Belronor.WiFiOwl.UI.ControlListBoxEx (list rendered as table rows; row click selects) -->
<div id="divListBox" runat="server"><table id="TableControl" runat="server"></table></div>
<asp:Panel id="PanelColumn" runat="server" />
<input type="hidden" id="hSelItem" runat="server" />
<input type="hidden" id="hRowCount" runat="server" />
<input type="hidden" id="hHidden1" runat="server" />
<input type="hidden" id="hColCount" runat="server" />
<input type="hidden" id="hSelectedRowData" runat="server" />
<input type="hidden" id="hSelectedRowLen" runat="server" />
<script type="text/javascript">
function OnSelectItemChange() { var r = event.currentTarget, h = document.getElementById(r.id.replace(/_row_\d+$/, '') + '_hSelItem'), o = document.getElementById(h.value); if (o) o.className = 'ListItem'; r.className = 'ListItemSelected'; h.value = r.id; }
</script>
