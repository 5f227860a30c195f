<%@ Control Language="C#" AutoEventWireup="false" Inherits="Belronor.WiFiOwl.UI.CommonCtrls.VectorEditListBox" %>
<!-- view of Belronor.WiFiOwl.UI.CommonCtrls.VectorEditListBox -->
<asp:Panel id="pnlMain" runat="server">
<asp:TextBox id="txtEdit" runat="server" />
<input type="button" id="btnAdd" runat="server" value="Add" />
<input type="button" id="btnU" runat="server" value="Update" />
<input type="button" id="btnD" runat="server" value="Delete" /><br />
<asp:ListBox id="lbxElements" runat="server" Rows="5" />
</asp:Panel>
<input type="hidden" id="ListBoxContentSize" runat="server" />
<input type="hidden" id="ListBoxContent" runat="server" />
<input type="hidden" id="EnableHidden" runat="server" />
<input type="hidden" id="isReadOnly" runat="server" />
<input type="hidden" id="iNeedCheckIP" runat="server" />
<script type="text/javascript">
function vel$(i) { return document.getElementById(i); }
function velSync(l, c, s) { var o = vel$(l).options, a = '', b = []; for (var i = 0; i < o.length; i++) { a += o[i].text; b.push(o[i].text.length); } vel$(c).value = a; vel$(s).value = b.join(';'); }
function velText(t) { var v = vel$(t).value; return v == '<Insert text to add value>' ? '' : v; }
function velBad(id, v) { var n = vel$(id + '_iNeedCheckIP'); if (n && n.value == 'true' && !/^[\d.\/\-*]+$/.test(v)) { alert('Invalid IP address: ' + v); return true; } return false; }
function AddItem(t, l, c, s, ba, bu, bd, r, id) { var v = velText(t); if (!v || velBad(id, v)) return; vel$(l).options.add(new Option(v, v)); velSync(l, c, s); }
function UpdateItem(t, l, c, s, ba, bu, bd, r, id) { var x = vel$(l), v = velText(t); if (x.selectedIndex < 0 || !v || velBad(id, v)) return; x.options[x.selectedIndex] = new Option(v, v); velSync(l, c, s); }
function DeleteItem(t, l, c, s, ba, bu, bd, r) { var x = vel$(l); if (x.selectedIndex < 0) return; x.remove(x.selectedIndex); velSync(l, c, s); vel$(bu).disabled = vel$(bd).disabled = true; }
function selectItem(t, l, ba, bu, bd, r) { var x = vel$(l); if (x.selectedIndex < 0 || vel$(r).value == 'true') return; vel$(t).value = x.options[x.selectedIndex].text; vel$(bu).disabled = vel$(bd).disabled = false; }
function textChange() { }
function textDelete(t) { if (vel$(t).value == '<Insert text to add value>') vel$(t).value = ''; }
function LoseFocus(t, c) { if (vel$(t).value == '') vel$(t).value = '<Insert text to add value>'; }
</script>
