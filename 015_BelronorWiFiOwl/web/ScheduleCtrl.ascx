<%@ Control Language="C#" AutoEventWireup="false" Inherits="Belronor.WiFiOwl.UI.SchTasks.ScheduleCtrl" %>
<%@ Register TagPrefix="uc" TagName="DateTimeControl" Src="DateTimeControl.ascx" %>
<!-- view of Belronor.WiFiOwl.UI.SchTasks.ScheduleCtrl (trigger editor: fill the part of the chosen period) -->
<asp:Panel id="pnlStartTime" runat="server">Start time: <uc:DateTimeControl id="dtStartTime" runat="server" /></asp:Panel>
Run: <asp:DropDownList id="ddlPeriod" runat="server"><asp:ListItem Value="0">Daily</asp:ListItem><asp:ListItem Value="1">Weekly</asp:ListItem><asp:ListItem Value="2">Monthly</asp:ListItem></asp:DropDownList>
<asp:Panel id="divDaily" runat="server">Daily: every <asp:TextBox id="txtDays" runat="server" Text="1" Columns="3" /> day(s)</asp:Panel>
<asp:Panel id="divWeekly" runat="server">Weekly: every <asp:TextBox id="txtWeeks" runat="server" Text="1" Columns="3" /> week(s) on
<asp:CheckBox id="cbxMon" runat="server" Text="Mon" Checked="true" />
<asp:CheckBox id="cbxTue" runat="server" Text="Tue" />
<asp:CheckBox id="cbxWed" runat="server" Text="Wed" />
<asp:CheckBox id="cbxThu" runat="server" Text="Thu" />
<asp:CheckBox id="cbxFri" runat="server" Text="Fri" />
<asp:CheckBox id="cbxSat" runat="server" Text="Sat" />
<asp:CheckBox id="cbxSun" runat="server" Text="Sun" />
</asp:Panel>
<asp:Panel id="divMonthly" runat="server">Monthly:
<asp:RadioButton id="rbtExactDay" runat="server" GroupName="monthly" Checked="true" Text="day" /> <asp:TextBox id="txtExactDayOfMonth" runat="server" Text="1" Columns="3" />
<asp:RadioButton id="rbtDayOfWeek" runat="server" GroupName="monthly" Text="the" />
<asp:DropDownList id="ddlWhichWeek" runat="server"><asp:ListItem Value="0">first</asp:ListItem><asp:ListItem Value="1">second</asp:ListItem><asp:ListItem Value="2">third</asp:ListItem><asp:ListItem Value="3">fourth</asp:ListItem><asp:ListItem Value="4">last</asp:ListItem></asp:DropDownList>
<asp:DropDownList id="ddlMonthlyDOW" runat="server"><asp:ListItem Value="0">Monday</asp:ListItem><asp:ListItem Value="1">Tuesday</asp:ListItem><asp:ListItem Value="2">Wednesday</asp:ListItem><asp:ListItem Value="3">Thursday</asp:ListItem><asp:ListItem Value="4">Friday</asp:ListItem><asp:ListItem Value="5">Saturday</asp:ListItem><asp:ListItem Value="6">Sunday</asp:ListItem></asp:DropDownList>
<br />of
<asp:CheckBox id="cbxJan" runat="server" Text="Jan" Checked="true" />
<asp:CheckBox id="cbxFeb" runat="server" Text="Feb" Checked="true" />
<asp:CheckBox id="cbxMar" runat="server" Text="Mar" Checked="true" />
<asp:CheckBox id="cbxApr" runat="server" Text="Apr" Checked="true" />
<asp:CheckBox id="cbxMay" runat="server" Text="May" Checked="true" />
<asp:CheckBox id="cbxJun" runat="server" Text="Jun" Checked="true" />
<asp:CheckBox id="cbxJul" runat="server" Text="Jul" Checked="true" />
<asp:CheckBox id="cbxAug" runat="server" Text="Aug" Checked="true" />
<asp:CheckBox id="cbxSep" runat="server" Text="Sep" Checked="true" />
<asp:CheckBox id="cbxOct" runat="server" Text="Oct" Checked="true" />
<asp:CheckBox id="cbxNov" runat="server" Text="Nov" Checked="true" />
<asp:CheckBox id="cbxDec" runat="server" Text="Dec" Checked="true" />
</asp:Panel>
