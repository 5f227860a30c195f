<%@ Page Language="C#" AutoEventWireup="false" Inherits="Belronor.WiFiOwl.UI.Common.Authenticate" %>
<%@ Register TagPrefix="uc" TagName="envelopeHeader" Src="envelopeHeader.ascx" %>
<!-- view of Belronor.WiFiOwl.UI.Common.Authenticate (log in / log out / change password / access denied) -->
<html><body>
<form id="Form1" method="post" runat="server">
<uc:envelopeHeader id="hdr" runat="server" />
<%= HeaderHtml %>
<h3><asp:Label id="lblTitle" runat="server" /></h3>
<asp:Label id="lblExpl" runat="server" Visible="false" />
<asp:Panel id="pnlLogin" runat="server">
Login: <asp:TextBox id="txtLogin" runat="server" />
<asp:RequiredFieldValidator id="vldRequireLogin" runat="server" ControlToValidate="txtLogin" ErrorMessage="Login is required." Display="None" />
<asp:RegularExpressionValidator id="vldLogin" runat="server" ControlToValidate="txtLogin" ValidationExpression="[\w.\-]+" ErrorMessage="Login may contain letters, digits, '.', '-' and '_' only." Display="None" /><br />
Password: <asp:TextBox id="txtPassword" runat="server" TextMode="Password" />
<asp:RegularExpressionValidator id="vldPassword" runat="server" ControlToValidate="txtPassword" ValidationExpression=".{0,15}" ErrorMessage="Password is too long." Display="None" /><br />
<asp:Button id="btnLogin" runat="server" Text="Log in" />
<asp:LinkButton id="btnWindowsLogin" runat="server" CausesValidation="false">Log in with Windows account</asp:LinkButton>
<asp:Label id="lblRemError" runat="server" /> <asp:Label id="lblWinError" runat="server" />
</asp:Panel>
<asp:Panel id="pnlLogout" runat="server">
Login: <asp:Label id="lblLogin" runat="server" /><br />
Name: <asp:Label id="lblName" runat="server" /><br />
Role: <asp:Label id="lblStatus" runat="server" /><br />
Account: <asp:Label id="lblAuth" runat="server" /><br />
<asp:HyperLink id="lnkUsers" runat="server" NavigateUrl="Users.aspx">Manage users</asp:HyperLink>
<asp:Button id="btnStatus" runat="server" Text="Status page" CausesValidation="false" OnClientClick="window.top.location.href='wiFiDefault.aspx'; return false;" />
<asp:LinkButton id="btnLogout" runat="server" CausesValidation="false">Log out</asp:LinkButton>
</asp:Panel>
<asp:Panel id="pnlChgPassword" runat="server">
Old password: <asp:TextBox id="txtOldPassword" runat="server" TextMode="Password" />
<asp:RegularExpressionValidator id="vldOldPassword" runat="server" ControlToValidate="txtOldPassword" ValidationExpression=".{0,15}" ErrorMessage="Old password is too long." Display="None" /><br />
New password: <asp:TextBox id="txtNewPassword" runat="server" TextMode="Password" />
<asp:RegularExpressionValidator id="vldNewPassword" runat="server" ControlToValidate="txtNewPassword" ValidationExpression=".{0,15}" ErrorMessage="New password is too long (15 characters at most)." Display="None" /><br />
Confirm password: <asp:TextBox id="txtConfirmPassword" runat="server" TextMode="Password" />
<asp:CompareValidator id="vldConfirmPassword" runat="server" ControlToValidate="txtConfirmPassword" ControlToCompare="txtNewPassword" ErrorMessage="Password doesn't match its confirmation." Display="None" /><br />
<asp:Button id="btnChgPassword" runat="server" Text="Change password" />
</asp:Panel>
<asp:ValidationSummary id="vldSummary" runat="server" />
</form>
</body></html>
