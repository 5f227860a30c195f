<%@ Page Language="C#" AutoEventWireup="false" Inherits="Belronor.WiFiOwl.UI.CfgTips" %>
<!-- view of Belronor.WiFiOwl.UI.CfgTips -->
<html><body>
<form id="Form1" method="post" runat="server">
<div id="divErrorMessage" runat="server"></div>
<% writeContent(); %>
</form>
</body></html>
