<%@ Page Language="C#" AutoEventWireup="false" Inherits="Belronor.WiFiOwl.UI.Cfg.Ap2WcAssoc" %>
<!-- view of Belronor.WiFiOwl.UI.Cfg.Ap2WcAssoc (access point / Wi-Fi client association map; a cleared box excludes the pair) -->
<html><body>
<form id="Form1" method="post" runat="server">
<asp:Label id="lblCaption" runat="server" />
<asp:Panel id="pnlException" runat="server" Visible="false"><asp:TextBox id="txtException" runat="server" TextMode="MultiLine" ReadOnly="true" /></asp:Panel>
<input type="hidden" id="hScroll" runat="server" />
<input type="hidden" id="hToInstsCount" runat="server" />
<input type="hidden" id="hFromInstsCount" runat="server" />
<input type="hidden" id="hActiveFromRowIndex" runat="server" />
<div id="divTable" runat="server">
<asp:Label id="lblFromTitle" runat="server" /> / <asp:Label id="lblToTitle" runat="server" /> <asp:Label id="Label1" runat="server" />
<table id="tblData" runat="server"></table>
</div>
<div id="divBtn" runat="server">
<input type="button" id="ButtonBack" runat="server" value="Back" />
<input type="button" id="ButtonSelectAll" runat="server" value="Select all" />
<input type="button" id="ButtonUnSelectAll" runat="server" value="Unselect all" />
</div>
</form>
</body></html>
