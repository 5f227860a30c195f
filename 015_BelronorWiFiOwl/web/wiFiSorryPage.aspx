<%@ Page Language="C#" AutoEventWireup="false" Inherits="Belronor.WiFiOwl.UI.Common.wiFiSorryPage" %>
<!-- view of Belronor.WiFiOwl.UI.Common.wiFiSorryPage -->
<html><body>
<form id="Form1" method="post" runat="server">
<asp:Image id="Image1" runat="server" AlternateText="Sorry" />
<asp:Label id="lblSorry" runat="server" /> not available yet.<br />
<asp:Label id="lblPrevPage" runat="server" Visible="false" />
<asp:Button id="btnPrevPage" runat="server" Text="Back" />
<asp:Button id="btnHomePage" runat="server" Text="Home" />
</form>
</body></html>
