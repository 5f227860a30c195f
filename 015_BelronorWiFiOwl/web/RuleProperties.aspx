<%@ Page Language="C#" AutoEventWireup="false" Inherits="Belronor.WiFiOwl.UI.Alerts.RuleProperties" %>
<%@ Register TagPrefix="iewc" Namespace="Microsoft.Web.UI.WebControls" Assembly="Microsoft.Web.UI.WebControls" %>
<%@ Register TagPrefix="uc" TagName="envelopeHeader" Src="envelopeHeader.ascx" %>
<%@ Register TagPrefix="uc" TagName="ControlCondition" Src="ControlCondition.ascx" %>
<%@ Register TagPrefix="uc" TagName="ControlActions" Src="ControlActions.ascx" %>
<%@ Register TagPrefix="uc" TagName="ControlAffects" Src="ControlAffects.ascx" %>
<!-- view of Belronor.WiFiOwl.UI.Alerts.RuleProperties (create / edit / delete an alert rule) -->
<html><head><script type="text/javascript">
function $i(id) { return document.getElementById(id); }
function enableCustomAlertTemplate() { $i('TextBoxAlertMessage').readOnly = false; $i('CheckAlertTemplate').disabled = false; }
function onExit() { return true; }
function onDelete() { return confirm('Delete this rule?'); }
function disableCustomAlertTemplate() { var t = $i('TextBoxAlertMessage'); t.value = $i('DefaultAlertTemplate').value; t.readOnly = true; $i('CheckAlertTemplate').disabled = true; }
</script></head><body>
<form id="Form1" method="post" runat="server">
<uc:envelopeHeader id="hdr" runat="server" />
<asp:Label id="LabelTitle" runat="server">Rule properties</asp:Label>
<asp:Panel id="pnlException" runat="server" Visible="false"><asp:TextBox id="txtException" runat="server" TextMode="MultiLine" ReadOnly="true" /></asp:Panel>
<input type="hidden" id="PatternActivity" runat="server" />
<input type="hidden" id="PatternRuleName" runat="server" />
<input type="hidden" id="PatternCategory" runat="server" />
<input type="hidden" id="PatternDescr" runat="server" />
<input type="hidden" id="PatternSeverity" runat="server" />
<input type="hidden" id="PatternEvalPeriod" runat="server" />
<input type="hidden" id="FlagIsChange" runat="server" />
<input type="hidden" id="IsNewCategory" runat="server" />
<input type="hidden" id="hObjects" runat="server" />
<input type="hidden" id="hActivateErrMsg" runat="server" />
<input type="hidden" id="hTabSelect" runat="server" />
<input type="hidden" id="hBackPage" runat="server" />
<input type="hidden" id="hARname" runat="server" />
<input type="hidden" id="DefaultAlertTemplate" runat="server" />
<input type="hidden" id="hPatternCheckAlert" runat="server" />
<input type="hidden" id="hPatternAlertMessage" runat="server" />
<table>
<tr><td><asp:Label id="LabelAct" runat="server">Activity:</asp:Label></td><td><asp:DropDownList id="DropDownListRuleAct" runat="server"><asp:ListItem>Off</asp:ListItem><asp:ListItem>On</asp:ListItem></asp:DropDownList> <asp:Label id="LabelSince" runat="server" /></td></tr>
<tr><td><asp:Label id="LabelNm" runat="server">Name:</asp:Label></td><td><asp:TextBox id="TextBoxRuleName" runat="server" /></td></tr>
<tr><td><asp:Label id="LabelCat" runat="server">Category:</asp:Label></td><td><asp:DropDownList id="DropDownListRulesCat" runat="server" />
<input type="button" id="ButtonNewCat" runat="server" value="New..." onclick="document.getElementById('IsNewCategory').value = 'true';" /> <asp:TextBox id="TextBoxAddCat" runat="server" /></td></tr>
<tr><td><asp:Label id="LabelDescr" runat="server">Description:</asp:Label></td><td><asp:TextBox id="TextBoxRuleDescr" runat="server" TextMode="MultiLine" /></td></tr>
<tr><td><asp:Label id="LabelSev" runat="server">Severity:</asp:Label></td><td><asp:DropDownList id="DropDownListSeverity" runat="server"><asp:ListItem>Alarm</asp:ListItem><asp:ListItem>Warning</asp:ListItem><asp:ListItem>Information</asp:ListItem></asp:DropDownList></td></tr>
<tr><td><asp:Label id="LabelEvP" runat="server">Evaluation period:</asp:Label></td><td><asp:TextBox id="TextBoxEvalPeriod" runat="server" /> <asp:Button id="ButtonEstimate" runat="server" Text="Estimate" /></td></tr>
</table>
<a id="linkToAffects" runat="server"></a><asp:Label id="LabelToAffects" runat="server" />
<a id="linkToActions" runat="server"></a><asp:Label id="LabelToActions" runat="server" />
<iewc:TabStrip id="TabStrip1" runat="server" TargetID="MultiPage1">
<iewc:Tab Text="Condition" />
<iewc:Tab Text="Actions" />
<iewc:Tab Text="Affects" />
</iewc:TabStrip>
<iewc:MultiPage id="MultiPage1" runat="server">
<iewc:PageView><uc:ControlCondition id="CondControl" runat="server" /></iewc:PageView>
<iewc:PageView><uc:ControlActions id="ActControl" runat="server" /></iewc:PageView>
<iewc:PageView><uc:ControlAffects id="AffControl" runat="server" /></iewc:PageView>
</iewc:MultiPage>
<asp:RadioButton id="AlertDefault" runat="server" GroupName="AlertTemplate" Text="Default alert message" />
<asp:RadioButton id="AlertCustom" runat="server" GroupName="AlertTemplate" Text="Custom alert message" />
<asp:Button id="CheckAlertTemplate" runat="server" Text="Check" /><br />
<asp:TextBox id="TextBoxAlertMessage" runat="server" TextMode="MultiLine" EnableViewState="false" />
<asp:DropDownList id="DropDownList1" runat="server" Visible="false" />
<asp:Button id="ButtonBack" runat="server" Text="Back" />
<asp:Button id="ButtonRefresh" runat="server" Text="Refresh" />
<asp:Button id="ButtonDelete" runat="server" Text="Delete" />
<asp:Button id="ButtonSave" runat="server" Text="Save" />
<asp:Button id="ButtonSaveAsNew" runat="server" Text="Save as new" />
</form>
</body></html>
