<%@ Control Language="C#" AutoEventWireup="false" Inherits="Belronor.WiFiOwl.UI.Alerts.ControlActions" %>
<%@ Register TagPrefix="uc" TagName="ControlListBoxEx" Src="ControlListBoxEx.ascx" %>
<!-- view of Belronor.WiFiOwl.UI.Alerts.ControlActions (rule editor tab: alert receivers and other actions) -->
<input type="hidden" id="hIsReadOnly" runat="server" />
<input type="hidden" id="PatternRuleName" runat="server" />
<input type="hidden" id="PatternSMTPCheck" runat="server" />
<input type="hidden" id="PatternSNMPCheck" runat="server" />
<input type="hidden" id="PatternTAPCheck" runat="server" />
<input type="hidden" id="LabelSelItemRcvListBox" runat="server" />
<input type="hidden" id="SMTPforPost" runat="server" />
<input type="hidden" id="SNMPforPost" runat="server" />
<input type="hidden" id="TAPforPost" runat="server" />
<asp:Label id="Label1" runat="server">Alert receivers</asp:Label>
<uc:ControlListBoxEx id="ConditionListBoxExReceivers" runat="server" />
<asp:Label id="Label2" runat="server">Receiver:</asp:Label>
<asp:DropDownList id="DropDownListReceivers" runat="server" />
<a id="aGotoCurrentRcv" runat="server">Receiver properties</a>
<input type="button" id="ButtonAddRcv" runat="server" value="Add" />
<input type="button" id="ButtonDeleteRcv" runat="server" value="Delete" />
<asp:Label id="Label3" runat="server">Notify by:</asp:Label>
<input type="checkbox" id="CheckBoxSMTP" runat="server" /> E-mail
<input type="checkbox" id="CheckBoxSNMPTrap" runat="server" /> SNMP trap
<input type="checkbox" id="CheckBoxTAP" runat="server" /> Pager (TAP)
<hr />
<asp:Label id="Label5" runat="server">Other actions</asp:Label>
<uc:ControlListBoxEx id="ConditionListBoxExActions" runat="server" />
<asp:Label id="Label7" runat="server">Member:</asp:Label>
<asp:DropDownList id="DropDownListMembers" runat="server" />
<asp:Label id="Label8" runat="server">Operation:</asp:Label>
<asp:RadioButton id="RadioButtonSet" runat="server" GroupName="Operation" Text="Set" />
<asp:RadioButton id="RadioButtonReset" runat="server" GroupName="Operation" Text="Reset" />
<asp:RadioButton id="RadioButtonIncrease" runat="server" GroupName="Operation" Text="Increase" />
<asp:RadioButton id="RadioButtonDecrease" runat="server" GroupName="Operation" Text="Decrease" />
<asp:Label id="Label9" runat="server">Value:</asp:Label>
<asp:TextBox id="TextBoxValue" runat="server" />
<input type="button" id="ButtonInsert" runat="server" value="Insert" />
<input type="button" id="ButtonReplace" runat="server" value="Replace" />
<input type="button" id="ButtonDelete" runat="server" value="Delete" />
<asp:Button id="ButtonCheck" runat="server" Text="Check" />
<asp:Label id="Label10" runat="server">Description:</asp:Label>
<asp:TextBox id="TextboxDescription" runat="server" TextMode="MultiLine" ReadOnly="true" />
<asp:Label id="Label11" runat="server" />
<div id="divForDescr" runat="server"></div>
<div style="display:none">
<asp:ListBox id="ListBoxSMTP" runat="server" />
<asp:ListBox id="ListBoxSNMP" runat="server" />
<asp:ListBox id="ListBoxTAP" runat="server" />
<asp:ListBox id="ListBoxRecGuid" runat="server" />
<asp:ListBox id="ListBoxRecRow" runat="server" />
<asp:ListBox id="ListBoxMember" runat="server" />
<asp:ListBox id="ListBoxOperation" runat="server" />
<asp:ListBox id="ListBoxValue" runat="server" />
<asp:ListBox id="PatternOtherAction" runat="server" />
<asp:ListBox id="PatternSMTP" runat="server" />
<asp:ListBox id="PatternSNMP" runat="server" />
<asp:ListBox id="PatternTAP" runat="server" />
<asp:ListBox id="PatternReceivers" runat="server" />
</div>
