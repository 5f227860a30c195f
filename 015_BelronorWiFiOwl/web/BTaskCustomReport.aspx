<%@ Page Language="C#" AutoEventWireup="false" Inherits="Belronor.WiFiOwl.UI.BTasks.BTaskCustomReport" %>
<!-- view of Belronor.WiFiOwl.UI.BTasks.BTaskCustomReport (the mail fields are unused by the code and stay hidden) -->
<html><body>
<form id="Form1" method="post" runat="server">
<asp:Button id="btnSendToTechSupport" runat="server" Text="Send to tech support" />
<div id="divCustomReport" runat="server"></div>
<asp:TextBox id="txtFrom" runat="server" Visible="false" /><asp:TextBox id="txtSubject" runat="server" Visible="false" />
<asp:TextBox id="txtBody" runat="server" Visible="false" /><asp:ListBox id="lboxAttachments" runat="server" Visible="false" />
<asp:Button id="btnSend" runat="server" Visible="false" />
</form>
</body></html>
