<%@ Page Language="C#" AutoEventWireup="false" Inherits="Belronor.WiFiOwl.UI.Cfg.APFingerprints" %>
<!-- view of Belronor.WiFiOwl.UI.Cfg.APFingerprints (AP fingerprints of a site; code in Cfg/AP_Fingerprints.aspx.cs) -->
<html><head><script type="text/javascript">
function _cb(i) { return document.getElementById('_checkBox_' + i); }
function _count() { return +document.getElementById('_custom_count').value || 0; }
function _setCheckBox(b) { for (var i = 1; i <= _count(); i++) if (_cb(i)) _cb(i).checked = b; }
function _checkSelection(id) { }
function _isChecked() { for (var i = 1; i <= _count(); i++) if (_cb(i) && _cb(i).checked) return true; alert('Select at least one custom fingerprint.'); return false; }
function _delete() { return _isChecked() && confirm('Delete the selected fingerprints?'); }
function _isFill() { if (document.getElementById('txtIPAdress').value) return true; alert('Enter the IP address of the device.'); return false; }
</script></head><body>
<form id="Form1" method="post" runat="server">
<asp:Label id="LabelStoreId" runat="server" Visible="false" />
<asp:Label id="LabelStoreClsName" runat="server" Visible="false" />
<table id="tblHeader" runat="server"><tr><td><asp:Label id="Label1" runat="server">AP Fingerprints</asp:Label></td></tr></table>
<asp:Label id="Label2" runat="server" />
<asp:Panel id="pnlException" runat="server" Visible="false"><asp:TextBox id="txtException" runat="server" TextMode="MultiLine" ReadOnly="true" /></asp:Panel>
<div id="_div" runat="server">
<div id="divTable" runat="server">
<table id="tblAPFingers" runat="server"><tr><th>Model</th><th>Manufacturer</th><th>FP type</th><th>Obtained from</th><th>Enabled</th><th></th></tr></table>
</div>
<div id="divBtnLeft" runat="server">
<input type="button" id="btnEnable" runat="server" value="Enable" />
<input type="button" id="btnDisable" runat="server" value="Disable" />
<input type="button" id="btnDelete" runat="server" value="Delete" />
<input type="button" id="btnSendToTech" runat="server" value="Send to tech support" />
</div>
<div id="divBtnRight" runat="server">
<input type="button" id="btnSelectAll" runat="server" value="Select all" />
<input type="button" id="btnUnSelectAll" runat="server" value="Unselect all" />
</div>
</div>
<table id="tdlHeader" runat="server"><tr><td><asp:Label id="Label3" runat="server">Inspect a device to create a fingerprint</asp:Label></td></tr></table>
<div id="Div1" runat="server">
<asp:Label id="Label4" runat="server">Device:</asp:Label>
<div id="divIPAdress" runat="server">IP address: <input type="text" id="txtIPAdress" runat="server" /></div>
<div id="divModel" runat="server">Model: <input type="text" id="txtModel" runat="server" /></div>
<div id="divManufacturer" runat="server">Manufacturer: <input type="text" id="txtManufacturer" runat="server" /></div>
<input type="button" id="btnRunInspect" runat="server" value="Run Inspect" />
</div>
<div id="divHidden" runat="server">
<input type="hidden" id="_custom_count" runat="server" />
<input type="hidden" id="_td_count" runat="server" />
</div>
</form>
</body></html>
