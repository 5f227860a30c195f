<%@ Control Language="C#" AutoEventWireup="false" Inherits="Belronor.WiFiOwl.UI.Alerts.ControlCondition" %>
<%@ Register TagPrefix="uc" TagName="ControlListBoxEx" Src="ControlListBoxEx.ascx" %>
<!-- view of Belronor.WiFiOwl.UI.Alerts.ControlCondition (rule editor tab: condition expression) -->
<input type="hidden" id="hIsReadOnly" runat="server" />
<asp:Label id="LabelCurrRuleCond" runat="server">Current rule condition:</asp:Label><br />
<textarea id="TextBoxCurrentRule" runat="server" readonly="readonly" cols="80" rows="3"></textarea><br />
<asp:Label id="LabelCond" runat="server">Condition items:</asp:Label>
<uc:ControlListBoxEx id="ConditionListBoxEx" runat="server" />
<input type="button" id="ButtonInsert" runat="server" value="Insert" />
<input type="button" id="ButtonReplace" runat="server" value="Replace" />
<input type="button" id="ButtonDelete" runat="server" value="Delete" />
<asp:Button id="ButtonCheck" runat="server" Text="Check" />
<table>
<tr><td><asp:Label id="LabelElem" runat="server">Element</asp:Label></td><td><asp:Label id="LabelOperation" runat="server">Operation</asp:Label></td></tr>
<tr><td><asp:RadioButton id="RadioButtonGrouping" runat="server" GroupName="Element" Text="Grouping" /></td><td><asp:DropDownList id="DropDownListGrouping" runat="server"><asp:ListItem>(</asp:ListItem><asp:ListItem>)</asp:ListItem></asp:DropDownList></td></tr>
<tr><td><asp:RadioButton id="RadioButtonArithmetical" runat="server" GroupName="Element" Text="Arithmetical" /></td><td><asp:DropDownList id="DropDownListArithmetical" runat="server"><asp:ListItem>+</asp:ListItem><asp:ListItem>-</asp:ListItem><asp:ListItem>*</asp:ListItem><asp:ListItem>/</asp:ListItem></asp:DropDownList></td></tr>
<tr><td><asp:RadioButton id="RadioButtonLogical" runat="server" GroupName="Element" Text="Logical" /></td><td><asp:DropDownList id="DropDownListLogical" runat="server"><asp:ListItem>and</asp:ListItem><asp:ListItem>or</asp:ListItem><asp:ListItem>not</asp:ListItem></asp:DropDownList></td></tr>
<tr><td><asp:RadioButton id="RadioButtonComparing" runat="server" GroupName="Element" Text="Comparing" /></td><td><asp:DropDownList id="DropDownListComparing" runat="server"><asp:ListItem>=</asp:ListItem><asp:ListItem Text="<>" /><asp:ListItem Text="<" /><asp:ListItem Text=">" /><asp:ListItem Text="<=" /><asp:ListItem Text=">=" /><asp:ListItem>in</asp:ListItem><asp:ListItem>between</asp:ListItem></asp:DropDownList></td></tr>
<tr><td><asp:Label id="LabelOperand" runat="server">Operand</asp:Label></td><td></td></tr>
<tr><td><asp:RadioButton id="RadioButtonMember" runat="server" GroupName="Element" Text="Member" /></td><td><asp:DropDownList id="DropDownListMember" runat="server" /> <asp:Label id="LabelMesUnit" runat="server" /> <input type="text" id="iMesUnit" runat="server" readonly="readonly" /></td></tr>
<tr><td><asp:RadioButton id="RadioButtonConstant" runat="server" GroupName="Element" Text="Constant" /></td><td><asp:TextBox id="TextBoxConstant" runat="server" /></td></tr>
</table>
<asp:Label id="LabelDescr" runat="server">Description:</asp:Label><br />
<asp:TextBox id="TextboxDescription" runat="server" TextMode="MultiLine" ReadOnly="true" />
<div id="divForDescr" runat="server"></div>
<div id="divForMU" runat="server"></div>
<asp:Button id="ButtonInsert1" runat="server" Visible="false" />
<asp:Button id="ButtonReplace1" runat="server" Visible="false" />
<asp:Button id="ButtonDelete1" runat="server" Visible="false" />
