<%@ Control Language="C#" AutoEventWireup="false" Inherits="Belronor.WiFiOwl.UI.CommonCtrls.TimePeriodControlEx" %>
<%@ Register TagPrefix="uc" TagName="DateTimeControl" Src="DateTimeControl.ascx" %>
<%@ Register TagPrefix="uc" TagName="combobox" Src="combobox.ascx" %>
<!-- view of Belronor.WiFiOwl.UI.CommonCtrls.TimePeriodControlEx (relative period, or exact from/to after "custom interval") -->
<asp:DropDownList id="DropDownListValueFor" runat="server" Visible="false">
<asp:ListItem>1</asp:ListItem><asp:ListItem>2</asp:ListItem><asp:ListItem>3</asp:ListItem><asp:ListItem>4</asp:ListItem><asp:ListItem>5</asp:ListItem><asp:ListItem>6</asp:ListItem><asp:ListItem>7</asp:ListItem><asp:ListItem>12</asp:ListItem><asp:ListItem>24</asp:ListItem><asp:ListItem>30</asp:ListItem>
</asp:DropDownList>
<asp:DropDownList id="DropDownListValueShift" runat="server" Visible="false">
<asp:ListItem>0</asp:ListItem><asp:ListItem>1</asp:ListItem><asp:ListItem>2</asp:ListItem><asp:ListItem>3</asp:ListItem><asp:ListItem>4</asp:ListItem><asp:ListItem>5</asp:ListItem><asp:ListItem>6</asp:ListItem><asp:ListItem>7</asp:ListItem><asp:ListItem>12</asp:ListItem><asp:ListItem>24</asp:ListItem><asp:ListItem>30</asp:ListItem>
</asp:DropDownList>
<input type="hidden" id="LabelOnOff" runat="server" />
<input type="hidden" id="hPeriodType" runat="server" />
<table>
<tr><td id="tdTitle" runat="server" colspan="2"></td></tr>
<tr><td><asp:Label id="LabelFor" runat="server">For</asp:Label></td><td><uc:combobox id="ComboboxFor" runat="server" listID="DropDownListValueFor" Enabled="true" Size="4" />
<asp:DropDownList id="DropdownlistPeriodFor" runat="server">
<asp:ListItem Value="hour">hour(s)</asp:ListItem><asp:ListItem Value="day">day(s)</asp:ListItem><asp:ListItem Value="week">week(s)</asp:ListItem><asp:ListItem Value="month">month(s)</asp:ListItem><asp:ListItem Value="quarter">quarter(s)</asp:ListItem><asp:ListItem Value="year">year(s)</asp:ListItem>
</asp:DropDownList></td></tr>
<tr><td><asp:Label id="LabelShift" runat="server">Ending</asp:Label></td><td><uc:combobox id="ComboboxShift" runat="server" listID="DropDownListValueShift" Enabled="true" Size="4" />
<asp:DropDownList id="DropDownListPeriodShift" runat="server">
<asp:ListItem Value="hour">hour(s)</asp:ListItem><asp:ListItem Value="day">day(s)</asp:ListItem><asp:ListItem Value="week">week(s)</asp:ListItem><asp:ListItem Value="month">month(s)</asp:ListItem><asp:ListItem Value="quarter">quarter(s)</asp:ListItem><asp:ListItem Value="year">year(s)</asp:ListItem>
</asp:DropDownList> <asp:Label id="LabelFromNow" runat="server">ago</asp:Label></td></tr>
<tr><td id="tdLink" runat="server">Custom interval:</td><td><img id="ImgPick" runat="server" alt="pick" /></td></tr>
<tr><td id="trCustomInterval" runat="server" colspan="2"><asp:Label id="LabelFrom" runat="server">From</asp:Label> <uc:DateTimeControl id="dtFromTime" runat="server" />
<asp:Label id="LabelTo" runat="server">To</asp:Label> <uc:DateTimeControl id="dtToTime" runat="server" /></td></tr>
</table>
<script type="text/javascript">
function <%= ClientID %>_SetCustomInterval() { document.getElementById('<%= hPeriodType.ClientID %>').value = 'exact'; }
function <%= ClientID %>_OnChange() { document.getElementById('<%= hPeriodType.ClientID %>').value = 'relative'; }
</script>
