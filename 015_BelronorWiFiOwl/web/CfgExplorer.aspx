<%@ Page Language="C#" AutoEventWireup="false" Inherits="Belronor.WiFiOwl.UI.Cfg.CfgExplorer" %>
<%@ Register TagPrefix="iewc" Namespace="Microsoft.Web.UI.WebControls" Assembly="Microsoft.Web.UI.WebControls" %>
<%@ Register TagPrefix="uc" TagName="InstanceEditor" Src="InstanceEditor.ascx" %>
<!-- view of Belronor.WiFiOwl.UI.Cfg.CfgExplorer (configuration tree, instance editor, commands, built-in reports) -->
<html><head><script type="text/javascript">
if (!window.navigate) window.navigate = function (u) { window.location.href = u; };
function $i(id) { return document.getElementById(id); }
function actionCount() { return +$i('hCountTableAction').value || 0; }
function OnActionClick(n) {
 var td = $i('tdForIframe' + n), u = $i('hLabelUrl_' + n).value, open = td.style.display == 'none';
 td.style.display = open ? '' : 'none';
 $i('ImgPick_' + n).src = open ? 'images/PickUp.gif' : 'images/PickOut.gif';
 $i('Frame_' + n).src = open ? u : u + '&report=closed';
}
function OnLoadFrame() {
 for (var n = 0; n < actionCount(); n++) {
  var f = $i('Frame_' + n);
  try { var b = f.contentWindow.document.body; if (!b || !b.innerHTML) continue;
   f.style.display = ''; f.style.height = (b.scrollHeight + 20) + 'px'; $i('lblCalc' + n).style.display = 'none'; } catch (e) { }
 }
}
window.addEventListener('load', function () {
 for (var n = 0; n < actionCount(); n++) { var f = $i('Frame_' + n); if ($i('tdForIframe' + n).style.display != 'none' && !f.src) f.src = $i('hLabelUrl_' + n).value; }
});
</script></head><body>
<form id="Form1" method="post" runat="server">
<asp:Panel id="pnlException" runat="server" Visible="false"><asp:TextBox id="txtException" runat="server" TextMode="MultiLine" ReadOnly="true" /></asp:Panel>
<asp:Label id="LabelBackPage" runat="server" Visible="false" />
<input type="hidden" id="hCountTableAction" runat="server" />
<table><tr>
<td valign="top"><asp:Label id="Label1" runat="server">Configuration</asp:Label><br /><iewc:TreeView id="tvwCfg" runat="server" /></td>
<td valign="top">
<asp:Panel id="pnlCommands" runat="server"><table><tr id="trForCommand" runat="server"></tr></table></asp:Panel>
<asp:Panel id="pnlActions" runat="server"><table><tr id="trForAction" runat="server"></tr></table></asp:Panel>
<asp:Panel id="pnlActionBuiltIn" runat="server" />
<asp:Panel id="pnlInnerAction" runat="server"><div id="frmInnerAction" runat="server"></div></asp:Panel>
<asp:Panel id="pnlVectorMember" runat="server"><asp:Table id="tblForVector" runat="server" /></asp:Panel>
<iframe id="frmTipsVector" runat="server" frameborder="0" width="100%"></iframe>
<asp:Label id="Label3" runat="server">Properties</asp:Label>
<uc:InstanceEditor id="instanceEditor" runat="server" />
<asp:Button id="btnSave" runat="server" Text="Apply" />
<asp:Button id="btnRefresh" runat="server" Text="Refresh" />
<asp:Button id="Button1" runat="server" Visible="false" />
<asp:TextBox id="Textbox1" runat="server" Visible="false" />
</td>
</tr></table>
</form>
</body></html>
