<%@ Control Language="C#" AutoEventWireup="false" Inherits="Belronor.WiFiOwl.UI.UserInfo" %>
<!-- view of Belronor.WiFiOwl.UI.UserInfo -->
<asp:Label id="lblUserName" runat="server" /> <asp:Label id="lblStatus" runat="server" />
<asp:HyperLink id="lnkAuth" runat="server" NavigateUrl="Authenticate.aspx" />
<asp:LinkButton id="btnLogout" runat="server" CausesValidation="false">log out</asp:LinkButton>
