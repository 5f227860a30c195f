<%@ Page Language="C#" AutoEventWireup="false" Inherits="Belronor.WiFiOwl.UI.CheckUpdate" %>
<!-- view of Belronor.WiFiOwl.UI.CheckUpdate -->
<html><body>
<form id="Form1" method="post" runat="server">
<input type="hidden" id="hResponse" runat="server" />
</form>
</body></html>
