<%@ Control Language="C#" AutoEventWireup="false" Inherits="Belronor.WiFiOwl.UI.Reports.RepParametersCtrl" %>
<%@ Register TagPrefix="uc" TagName="TimePeriodControlEx" Src="TimePeriodControlEx.ascx" %>
<%@ Register TagPrefix="uc" TagName="combobox" Src="combobox.ascx" %>
<!-- view of Belronor.WiFiOwl.UI.Reports.RepParametersCtrl (report parameters: objects, period, details, representation, accuracy) -->
<asp:Label id="Label1" runat="server">Objects</asp:Label>
<table id="tblRepObj" runat="server"></table>
<table id="tblPickUpTbl" runat="server">
<tr><td><img id="ImgPick" runat="server" alt="+" /> <div id="divPnlSelected" runat="server"></div></td></tr>
<tr id="tdUnknown" runat="server" visible="false"><td><div id="divPnlUnknown" runat="server"></div></td></tr>
<tr><td><asp:Panel id="pnlSelected" runat="server">
<asp:Label id="LabelSelected" runat="server" />
<div id="divSelected" runat="server"><asp:Panel id="pnlItems" runat="server" /></div>
<input type="button" id="ButtonAll" runat="server" value="All" />
<input type="button" id="ButtonNone" runat="server" value="None" />
<input type="button" id="ButtonInvert" runat="server" value="Invert" />
</asp:Panel></td></tr>
</table>
<asp:Panel id="PnlTimePeriod" runat="server">
<asp:Label id="Label2" runat="server">Time period</asp:Label>
<table><tr>
<td id="tdPeriod1" runat="server"><uc:TimePeriodControlEx id="tpcPeriod1" runat="server" /></td>
<td id="tdPeriod2" runat="server"><uc:TimePeriodControlEx id="tpcPeriod2" runat="server" /></td>
</tr></table>
<asp:CheckBox id="CheckBoxShortForm" runat="server" Text="Short form" />
</asp:Panel>
<asp:Panel id="pnlDetails" runat="server">
<asp:Label id="Label3" runat="server">Details:</asp:Label>
<asp:RadioButton id="RadioButtonAll" runat="server" GroupName="Gr1" Text="All" />
<asp:RadioButton id="RadioButtonOnlyTotals" runat="server" GroupName="Gr1" Text="Only totals" />
</asp:Panel>
<asp:Panel id="pnlRepresentation" runat="server">
<asp:Label id="Label4" runat="server">Representation:</asp:Label>
<asp:RadioButton id="RadioButtonData" runat="server" GroupName="Gr2" Text="Data" />
<asp:RadioButton id="RadioButtonChart" runat="server" GroupName="Gr2" Text="Chart" />
<asp:RadioButton id="RadioButtonBoth" runat="server" GroupName="Gr2" Text="Data and chart" />
<asp:Panel id="pnlChartParam" runat="server">
<asp:Label id="Label5" runat="server">Chart type:</asp:Label> <asp:Label id="Label7" runat="server" />
<table><tr><td id="tdRadioBtn" runat="server"></td></tr></table>
<asp:Panel id="pnlPieType" runat="server">
<asp:Label id="Label9" runat="server">Pie:</asp:Label>
<asp:RadioButton id="Radiobutton2D" runat="server" GroupName="Gr4" Text="2D" />
<asp:RadioButton id="Radiobutton3D" runat="server" GroupName="Gr4" Text="3D" />
</asp:Panel>
<asp:Label id="Label6" runat="server">Show:</asp:Label>
<asp:CheckBox id="CheckBoxLegend" runat="server" Text="Legend" />
<asp:CheckBox id="CheckBoxActualData" runat="server" Text="Actual data" />
<asp:CheckBox id="CheckBoxPersentage" runat="server" Text="Percentage" />
<asp:CheckBox id="CheckboxReliability" runat="server" Text="Reliability" />
<asp:Label id="Label8" runat="server" />
</asp:Panel>
</asp:Panel>
<asp:Panel id="pnlAcuracy" runat="server">
<asp:CheckBox id="chkAcuracy" runat="server" Text="Accuracy (%):" />
<uc:combobox id="cmbAcuracy" runat="server" listID="lstAcuracyValues" Size="4" />
<asp:DropDownList id="lstAcuracyValues" runat="server" Visible="false">
<asp:ListItem>0</asp:ListItem><asp:ListItem>50</asp:ListItem><asp:ListItem>75</asp:ListItem><asp:ListItem>90</asp:ListItem><asp:ListItem>100</asp:ListItem>
</asp:DropDownList>
</asp:Panel>
<input type="hidden" id="cmdAcuracyVal" runat="server" />
<input type="hidden" id="hMbrName" runat="server" />
<input type="hidden" id="hClassName" runat="server" />
<input type="hidden" id="hTitle" runat="server" />
<input type="hidden" id="hMrtTitle" runat="server" />
<input type="hidden" id="hReliability" runat="server" />
<input type="hidden" id="hActualDataPie" runat="server" />
<input type="hidden" id="hPersentagePie" runat="server" />
<input type="hidden" id="hActualDataNonPie" runat="server" />
<input type="hidden" id="hPersentageNonPie" runat="server" />
<script type="text/javascript">
// Keeps a choice's client id in the cookie ServerControlsState, "key|id" entries joined by '@', as SetCookie writes it.
function SetControlState(key, id) {
 var m = document.cookie.match(/(?:^|; )ServerControlsState=([^;]*)/), e = m && m[1] ? m[1].split('@') : [], found = false;
 for (var i = 0; i < e.length; i++) if (e[i].split('|')[0] == key) { e[i] = key + '|' + id; found = true; }
 if (!found) e.push(key + '|' + id);
 document.cookie = 'ServerControlsState=' + e.join('@') + '; path=/';
}
function CheckedOf(a, b) { return document.getElementById(a).checked ? a : b; }
function OnClickDetails() { SetControlState('DetailsLevel', CheckedOf('<%= RadioButtonAll.ClientID %>', '<%= RadioButtonOnlyTotals.ClientID %>')); }
function OnClickPieType() { SetControlState('PieType', CheckedOf('<%= Radiobutton2D.ClientID %>', '<%= Radiobutton3D.ClientID %>')); }
// The two ticks are kept apart for the pie chart and for the other charts.
function DoWithActData() {
 var pie = document.getElementById('<%= ClientID + ClientIDSeparator %>RadiobuttonPie'), isPie = pie && pie.checked;
 document.getElementById(isPie ? '<%= hActualDataPie.ClientID %>' : '<%= hActualDataNonPie.ClientID %>').value = document.getElementById('<%= CheckBoxActualData.ClientID %>').checked;
 document.getElementById(isPie ? '<%= hPersentagePie.ClientID %>' : '<%= hPersentageNonPie.ClientID %>').value = document.getElementById('<%= CheckBoxPersentage.ClientID %>').checked;
}
function ShowPanel(show, id) { var p = document.getElementById(id); if (p) p.style.display = show ? '' : 'none'; }
function ExpandEx() { var id = '<%= pnlSelected.ClientID %>'; ShowPanel(document.getElementById(id).style.display == 'none', id); }
function SetCheckBox(m) {
 var c = document.getElementById('<%= pnlItems.ClientID %>').getElementsByTagName('input');
 for (var i = 0; i < c.length; i++) if (c[i].type == 'checkbox' && !c[i].disabled) c[i].checked = m == 'all' ? true : m == 'none' ? false : !c[i].checked;
 CheckButtonOnOff();
}
// As ButtonOnOff("Run"): a ticked item of the pick-up list, or else a chosen object in the last list.
function CheckButtonOnOff() {
 var p = document.getElementById('<%= pnlItems.ClientID %>'), c = p ? p.getElementsByTagName('input') : [], on = false;
 for (var i = 0; i < c.length; i++) if (c[i].checked) on = true;
 if (!c.length) { var t = document.getElementById('<%= tblRepObj.ClientID %>'), r = t && t.rows[t.rows.length - 1], s = r && r.getElementsByTagName('select')[0]; on = !!s && s.options.length > 0 && s.value != '-1'; }
 var b = ['btnRun', 'btnChoose', '_applyParam'];
 for (var i = 0; i < b.length; i++) { var e = document.getElementById(b[i]); if (e) e.disabled = !on; }
}
</script>
