<%@ Page Language="C#" AutoEventWireup="false" Inherits="Belronor.WiFiOwl.UI.Setup.SetupWizard" %>
<%@ Register TagPrefix="uc" TagName="VectorEditListBox" Src="VectorEditListBox.ascx" %>
<%@ Register TagPrefix="uc" TagName="ScheduleCtrl" Src="ScheduleCtrl.ascx" %>
<%@ Register TagPrefix="uc" TagName="AccountsListControl" Src="AccountsListControl.ascx" %>
<!-- view of Belronor.WiFiOwl.UI.Setup.SetupWizard: posts to itself; on a post Install() streams progress after the form "Wizard" and resubmits it per stage -->
<html><head><script type="text/javascript">
var t = window.top; if (!t.navigate) t.navigate = function (u) { t.location.href = u; };
var AfterLoad = '';
function SavedOnLoad() { if (AfterLoad) eval(AfterLoad); }
function setWaitReload(w, v) { }
function setInstallFinished(w) { }
function showCrushPanel(n, url, sendUrl, upd) { var a = document.getElementById('step' + n + '_errorhref'); if (a) { a.href = url; a.style.display = ''; } }
</script></head><body>
<form id="Wizard" method="post" runat="server">
<h3><%= isUpdate ? "Wifi-Owl update" : (isSetting ? "Wifi-Owl settings" : "Wifi-Owl setup") %></h3>
<input type="hidden" id="stage" runat="server" value="connectToDb" />
<input type="hidden" id="stageData" runat="server" />
<input type="hidden" id="globalData" runat="server" />
<input type="hidden" id="hidSuppressUpdate" runat="server" />
<input type="hidden" id="hWasBaseChanged" runat="server" />
<p>Database<br />
SQL Server: <input type="text" id="txtServer" runat="server" list="sqlServers" /><datalist id="sqlServers"><%= SqlServers %></datalist>
Database: <input type="text" id="txtBase" runat="server" /> <asp:TextBox id="txtDataBase" runat="server" Visible="false" /><br />
<asp:RadioButton id="dbNew" runat="server" GroupName="db" Checked="true" Text="Create a new database" />
<asp:RadioButton id="dbExist" runat="server" GroupName="db" Text="Use an existing database" /></p>
<p>Organization: <asp:TextBox id="txtOrganization" runat="server" Text="[Organization]" />
<asp:TextBox id="Textbox1" runat="server" Visible="false" /><asp:TextBox id="Textbox2" runat="server" Visible="false" /><asp:TextBox id="Textbox3" runat="server" Visible="false" /></p>
<p><input type="checkbox" id="chkMonitoring" runat="server" /> Send alerts by e-mail to <asp:TextBox id="txtEmail" runat="server" />
from <asp:TextBox id="txtFromEmail" runat="server" /> via SMTP server <asp:TextBox id="txtSmtpServer" runat="server" /><br />
<input type="checkbox" id="chkSmtpAuth" runat="server" /> SMTP server needs a login:
<asp:TextBox id="txtLogin" runat="server" /> password <asp:TextBox id="txtPassword" runat="server" TextMode="Password" /> confirm <asp:TextBox id="txtConfirm" runat="server" TextMode="Password" /></p>
<p><input type="checkbox" id="chkDiscover" runat="server" /> Discover the network; security level
<asp:DropDownList id="ddlSecurityLevel" runat="server"><asp:ListItem Value="high" Selected="True">high</asp:ListItem><asp:ListItem Value="low">low</asp:ListItem></asp:DropDownList><br />
<input type="checkbox" id="chkWireDiscover" runat="server" /> Scan these subnetworks: <uc:VectorEditListBox id="vSubnetworks" runat="server" /><br />
<input type="checkbox" id="chkSnmpComunity" runat="server" /> with these SNMP communities: <uc:VectorEditListBox id="vSnmpCommunity" runat="server" /><br />
Web accounts: <uc:AccountsListControl id="acountCtrl" runat="server" /></p>
<p><input type="checkbox" id="Checkbox1" runat="server" /> Rescan the network on a schedule: <uc:ScheduleCtrl id="scheduleCtrl" runat="server" /></p>
<input type="button" id="btnSubmit" runat="server" value="Install" onclick="if (this.form.chkSmtpAuth.checked && this.form.txtConfirm.value != this.form.txtPassword.value) { alert('The password does not match its confirmation.'); return; } this.form.stage.value = 'connectToDb'; this.form.submit();" />
</form>
<script type="text/javascript">document.getElementById('Wizard').name = 'Wizard';</script>
<%
if (IsPostBack) Install();
if (!IsPostBack) { %><script type="text/javascript">
(function (f) { if (!f.txtServer.value) f.txtServer.value = '<%= HttpUtility.JavaScriptStringEncode(defServer) %>'; if (!f.txtBase.value) f.txtBase.value = '<%= HttpUtility.JavaScriptStringEncode(defDbName) %>'; })(document.getElementById('Wizard'));
</script><% } %>
</body></html>
