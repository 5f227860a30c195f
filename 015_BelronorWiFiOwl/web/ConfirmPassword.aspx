<%@ Page Language="C#" AutoEventWireup="false" Inherits="Belronor.WiFiOwl.UI.CommonCtrls.ConfirmPassword" %>
<!-- view of Belronor.WiFiOwl.UI.CommonCtrls.ConfirmPassword -->
<html><body>
<form id="Form1" method="post" runat="server">
<h3 id="confirmHeader" runat="server">Confirm password</h3>
<asp:Label id="Label1" runat="server">Password:</asp:Label>
<input type="text" id="txtConfirm" runat="server" />
</form>
</body></html>
