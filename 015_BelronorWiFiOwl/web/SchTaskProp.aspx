<%@ Page Language="C#" AutoEventWireup="false" Inherits="Belronor.WiFiOwl.UI.SchTasks.SchTaskProp" %>
<%@ Register TagPrefix="iewc" Namespace="Microsoft.Web.UI.WebControls" Assembly="Microsoft.Web.UI.WebControls" %>
<%@ Register TagPrefix="uc" TagName="ScheduleCtrl" Src="ScheduleCtrl.ascx" %>
<%@ Register TagPrefix="uc" TagName="InstanceEditor" Src="InstanceEditor.ascx" %>
<!-- view of Belronor.WiFiOwl.UI.SchTasks.SchTaskProp (tab 0: task and schedule, tab 1: action) -->
<html><body>
<form id="Form1" method="post" runat="server">
<asp:Panel id="pnlException" runat="server" Visible="false"><asp:TextBox id="txtException" runat="server" TextMode="MultiLine" ReadOnly="true" /></asp:Panel>
<h3>Scheduled task: <asp:Label id="lblCategory" runat="server" /></h3>
<iewc:TabStrip id="tsMain" runat="server" TargetID="mpMain"><iewc:Tab Text="Task" /><iewc:Tab Text="Action" /></iewc:TabStrip>
<iewc:MultiPage id="mpMain" runat="server">
<iewc:PageView>
Name: <asp:TextBox id="txtTaskName" runat="server" /><br />
Description: <asp:TextBox id="txtTaskDescription" runat="server" TextMode="MultiLine" /><br />
Schedule: <asp:Label id="lblTriggerText" runat="server" /><br />
<uc:ScheduleCtrl id="scheduleCtrl" runat="server" />
</iewc:PageView>
<iewc:PageView>
Action: <asp:Label id="lblActionStatus" runat="server" /><br />
<asp:Panel id="pnlRgActionUndefined" runat="server" Visible="false"><asp:Label id="lblRgActionUndefined" runat="server" /> <asp:Button id="btnRgAddAction" runat="server" Text="Choose report" /></asp:Panel>
<asp:Panel id="pnlRgAction" runat="server" Visible="false">Report: <asp:Label id="lblRgTemplateTitle" runat="server" />
<asp:Table id="tblRgActionView" runat="server" /><asp:Button id="btnRgEditAction" runat="server" Text="Edit report parameters" /></asp:Panel>
<asp:Panel id="pnlUscAction" runat="server" Visible="false">Rescan site: <asp:DropDownList id="ddlUscSite" runat="server" />
Connection: <asp:DropDownList id="ddlUscSpeed" runat="server"><asp:ListItem Value="fast">fast</asp:ListItem><asp:ListItem Value="slow">slow</asp:ListItem></asp:DropDownList>
<%= sToolTip %> <asp:DropDownList id="ddlSecurityLevel" runat="server"><asp:ListItem Value="high">high</asp:ListItem><asp:ListItem Value="low">low</asp:ListItem></asp:DropDownList></asp:Panel>
<input type="checkbox" id="chkSendMail" runat="server" /> Send the results by e-mail
<div id="pnlSendMail" runat="server">
From: <asp:TextBox id="txtFrom" runat="server" /> To: <asp:TextBox id="txtTo" runat="server" /><br />
Subject: <asp:TextBox id="txtSubject" runat="server" Columns="60" /><br />
<asp:TextBox id="txtBody" runat="server" TextMode="MultiLine" Rows="5" Columns="60" /><br />
Pack as: <select id="ddlExt" runat="server"><option value="zip">zip</option><option value="zippy">zippy</option><option value="other">other:</option></select>
<input type="text" id="txtExt" runat="server" /><br />
SMTP server: <uc:InstanceEditor id="ieSmtpServer" runat="server" />
</div>
<asp:Panel id="Panel1" runat="server" Visible="false"><asp:Label id="Label3" runat="server" /><asp:TextBox id="Textbox1" runat="server" /><asp:CheckBox id="CheckBox1" runat="server" /></asp:Panel>
</iewc:PageView>
</iewc:MultiPage>
<asp:Button id="btnBack" runat="server" Text="Back" />
<asp:Button id="btnReset" runat="server" Text="Reset" />
<asp:Button id="btnDelete" runat="server" Text="Delete" />
<asp:Button id="btnSave" runat="server" Text="Save" />
</form>
</body></html>
