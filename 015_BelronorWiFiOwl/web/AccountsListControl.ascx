<%@ Control Language="C#" AutoEventWireup="false" Inherits="Belronor.WiFiOwl.UI.CommonCtrls.AccountsListControl" %>
<!-- view of Belronor.WiFiOwl.UI.CommonCtrls.AccountsListControl (account/password list edited in the browser, kept in hidden fields) -->
<table>
<tr><td><asp:ListBox id="ListBoxAccounts" runat="server" Rows="5" /></td>
<td><table id="tblButtons" runat="server">
<tr><td><input type="button" id="btnAdd" runat="server" value="Add" /></td></tr>
<tr><td><input type="button" id="btnU" runat="server" value="Update" /></td></tr>
<tr><td><input type="button" id="btnD" runat="server" value="Delete" /></td></tr>
</table></td></tr>
<tr id="trLogin" runat="server"><td>Account:</td><td><input type="text" id="txtAcc" runat="server" /></td></tr>
<tr id="trPass" runat="server"><td>Password:</td><td><input type="password" id="txtPass" runat="server" /></td></tr>
<tr><td id="PanelConfirm" runat="server" colspan="2"><div id="divConfirm" runat="server" style="display:none">
<span id="confirmHeader" runat="server">Confirm the password</span>
<asp:Label id="Label1" runat="server">Password:</asp:Label> <input type="password" id="txtConfirm" runat="server" />
<input type="button" id="btnOKAdd" runat="server" value="OK" /><input type="button" id="btnOKUpdate" runat="server" value="OK" />
<input type="button" id="btnCancel" runat="server" value="Cancel" />
</div></td></tr>
</table>
<input type="hidden" id="hLastId" runat="server" />
<input type="hidden" id="hAcc" runat="server" /><input type="hidden" id="hAccLen" runat="server" /><input type="hidden" id="hAccId" runat="server" />
<input type="hidden" id="hPass" runat="server" /><input type="hidden" id="hPassLen" runat="server" /><input type="hidden" id="hPassId" runat="server" />
<script type="text/javascript">
function alc$(p, n) { return document.getElementById(p + '_' + n); }
function alcGet(p, v, l, d) { var s = alc$(p, v).value, L = alc$(p, l).value, I = alc$(p, d).value, r = { a: [], ids: [] }, o = 0; if (L === '') return r; L = L.split(';'); I = I.split(';'); for (var i = 0; i < L.length; i++) { r.a.push(s.substr(o, +L[i])); r.ids.push(I[i]); o += +L[i]; } return r; }
function alcPut(p, v, l, d, m) { alc$(p, v).value = m.a.join(''); alc$(p, l).value = m.a.map(function (x) { return x.length; }).join(';'); alc$(p, d).value = m.ids.join(';'); }
function alcList(p) { var m = alcGet(p, 'hAcc', 'hAccLen', 'hAccId'), x = alc$(p, 'ListBoxAccounts'); x.options.length = 0; for (var i = 0; i < m.a.length; i++) x.options.add(new Option(m.a[i], m.ids[i])); alc$(p, 'btnU').disabled = alc$(p, 'btnD').disabled = true; }
function alcSetPass(p, id, pw) { var m = alcGet(p, 'hPass', 'hPassLen', 'hPassId'), k = m.ids.indexOf(id); if (k >= 0) { m.a.splice(k, 1); m.ids.splice(k, 1); } if (pw !== null) { m.a.push(pw); m.ids.push(id); } alcPut(p, 'hPass', 'hPassLen', 'hPassId', m); }
function alcName(p) { var v = alc$(p, 'txtAcc').value; return v == '<Insert text to add value>' ? '' : v; }
function alcAsk(p, mode) { if (!alcName(p)) { alert('Enter the account name.'); return; } if (mode != 'add' && alc$(p, 'txtPass').value === '') { alc$(p, 'txtConfirm').value = ''; alcOK(p, mode); return; } alc$(p, 'btnOKAdd').style.display = mode == 'add' ? '' : 'none'; alc$(p, 'btnOKUpdate').style.display = mode == 'add' ? 'none' : ''; alc$(p, 'txtConfirm').value = ''; alc$(p, 'divConfirm').style.display = ''; }
function alcOK(p, mode) {
 if (alc$(p, 'txtConfirm').value != alc$(p, 'txtPass').value) { alert('The password does not match its confirmation.'); return; }
 var m = alcGet(p, 'hAcc', 'hAccLen', 'hAccId'), x = alc$(p, 'ListBoxAccounts'), id;
 if (mode == 'add') { id = '' + (+alc$(p, 'hLastId').value || 0); alc$(p, 'hLastId').value = +id + 1; m.a.push(alcName(p)); m.ids.push(id); }
 else { if (x.selectedIndex < 0) return; id = x.options[x.selectedIndex].value; m.a[m.ids.indexOf(id)] = alcName(p); }
 alcPut(p, 'hAcc', 'hAccLen', 'hAccId', m); if (mode == 'add' || alc$(p, 'txtPass').value !== '') alcSetPass(p, id, alc$(p, 'txtPass').value); alc$(p, 'divConfirm').style.display = 'none'; alcList(p);
}
function alcDelete(p) { var x = alc$(p, 'ListBoxAccounts'), m, k; if (x.selectedIndex < 0) return; m = alcGet(p, 'hAcc', 'hAccLen', 'hAccId'); k = m.ids.indexOf(x.options[x.selectedIndex].value); alcSetPass(p, m.ids[k], null); m.a.splice(k, 1); m.ids.splice(k, 1); alcPut(p, 'hAcc', 'hAccLen', 'hAccId', m); alcList(p); }
function alcChange(p) { var x = alc$(p, 'ListBoxAccounts'); if (x.selectedIndex < 0) return; alc$(p, 'txtAcc').value = x.options[x.selectedIndex].text; alc$(p, 'txtPass').value = ''; alc$(p, 'btnU').disabled = alc$(p, 'btnD').disabled = false; }
(function (p) {
 window[p + '_onchange'] = function () { alcChange(p); };
 window[p + '_add'] = function () { alcAsk(p, 'add'); };
 window[p + '_update'] = function () { alcAsk(p, 'update'); };
 window[p + '_delete'] = function () { alcDelete(p); };
 window[p + '_textDelete'] = function () { if (alcName(p) === '') alc$(p, 'txtAcc').value = ''; };
 window[p + '_loseFocus'] = function () { if (alc$(p, 'txtAcc').value === '') alc$(p, 'txtAcc').value = '<Insert text to add value>'; };
 window[p + '_textChange'] = window[p + '_passChange'] = function () { };
 alc$(p, 'btnOKAdd').onclick = function () { alcOK(p, 'add'); };
 alc$(p, 'btnOKUpdate').onclick = function () { alcOK(p, 'update'); };
 alc$(p, 'btnCancel').onclick = function () { alc$(p, 'divConfirm').style.display = 'none'; };
 alcList(p);
})('<%= ClientID %>');
</script>
