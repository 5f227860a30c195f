<%@ Page Language="C#" AutoEventWireup="false" Inherits="Belronor.WiFiOwl.UI.Users" %>
<%@ Register TagPrefix="uc" TagName="pageIdentify" Src="pageIdentify.ascx" %>
<!-- view of Belronor.WiFiOwl.UI.Users (security: users and roles) -->
<html><body>
<form id="Form1" method="post" runat="server">
<uc:pageIdentify id="Pageidentify1" runat="server" />
<a id="LinkButtonReports" runat="server" href="Users.aspx">Users</a> | <a id="LinkButtonReportsResults" runat="server" href="Pages.aspx">Page access</a>
<asp:Panel id="pnlUsers" runat="server">
<asp:RadioButtonList id="sltUserMode" runat="server" AutoPostBack="true" RepeatDirection="Horizontal">
<asp:ListItem Value="1" Selected="True">Wifi-Owl accounts</asp:ListItem>
<asp:ListItem Value="0">Windows accounts</asp:ListItem>
</asp:RadioButtonList>
<asp:ListBox id="sltUser" runat="server" AutoPostBack="true" Rows="10" />
<asp:RegularExpressionValidator id="vldUserSlt" runat="server" ControlToValidate="sltUser" ValidationExpression="[\w.\-]+" ErrorMessage="Invalid user name selected." Display="None" />
<asp:Label id="lblErrs" runat="server" />
<asp:Panel id="tblEdit" runat="server">
Login: <asp:TextBox id="txtUserName" runat="server" />
<asp:RequiredFieldValidator id="vldLoginRequire" runat="server" ControlToValidate="txtUserName" ErrorMessage="Login is required." Display="None" />
<asp:RegularExpressionValidator id="vldLogin" runat="server" ControlToValidate="txtUserName" ValidationExpression="[\w.\-]+" ErrorMessage="Login may contain letters, digits, '.', '-' and '_' only." Display="None" /><br />
Full name: <asp:TextBox id="txtUserLongName" runat="server" />
<asp:RegularExpressionValidator id="vldUserLongName" runat="server" ControlToValidate="txtUserLongName" ValidationExpression=".{0,100}" ErrorMessage="Full name is too long." Display="None" /><br />
Role: <asp:DropDownList id="sltUserStatus" runat="server"><asp:ListItem Value="0">Administrator</asp:ListItem><asp:ListItem Value="1">Manager</asp:ListItem><asp:ListItem Value="2">Guest</asp:ListItem></asp:DropDownList>
<asp:RangeValidator id="vldStatus" runat="server" ControlToValidate="sltUserStatus" Type="Integer" MinimumValue="0" MaximumValue="2" ErrorMessage="Invalid role." Display="None" /><br />
<asp:Panel id="pnlRemoteSpec" runat="server">
<asp:CheckBox id="chkChgPassword" runat="server" Text="Change password" /><br />
Password: <asp:TextBox id="txtPassword" runat="server" TextMode="Password" /><br />
Confirm password: <asp:TextBox id="txtConfirmPassword" runat="server" TextMode="Password" />
<asp:Label id="lblPassErr" runat="server">Password doesn't match its confirmation or is too long.</asp:Label><br />
<asp:CheckBox id="chkAllowChgPassword" runat="server" Text="User may change the password" />
</asp:Panel>
<asp:Button id="btnAdd" runat="server" Text="Add" />
<asp:Button id="btnUpdate" runat="server" Text="Update" />
<asp:Button id="btnDelete" runat="server" Text="Delete" CausesValidation="false" />
<asp:Button id="btnReset" runat="server" Text="Reset" CausesValidation="false" />
</asp:Panel>
<asp:ValidationSummary id="vldSummary" runat="server" />
</asp:Panel>
</form>
</body></html>
