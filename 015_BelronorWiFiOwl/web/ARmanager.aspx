<%@ Page Language="C#" AutoEventWireup="false" Inherits="Belronor.WiFiOwl.UI.Cfg.ARmanager" %>
<!-- view of Belronor.WiFiOwl.UI.Cfg.ARmanager (rules that notify an alert receiver; each tick is saved at once) -->
<html><body>
<form id="Form1" method="post" runat="server">
<div id="divHeader" runat="server">
<asp:Label id="Label1" runat="server">Alert receiver:</asp:Label>
<asp:DropDownList id="DropDownListAR" runat="server" AutoPostBack="true" />
<asp:Label id="LabelARname" runat="server" />
</div>
<asp:Panel id="pnlException" runat="server" Visible="false"><asp:TextBox id="txtException" runat="server" TextMode="MultiLine" ReadOnly="true" /></asp:Panel>
<input type="hidden" id="ARID" runat="server" />
<input type="hidden" id="hARname" runat="server" />
<input type="hidden" id="hSMTP" runat="server" />
<input type="hidden" id="hSNMP" runat="server" />
<input type="hidden" id="hTAP" runat="server" />
<input type="hidden" id="hScrollPos" runat="server" />
<div id="divTable" runat="server">
<asp:Table id="tbl_report" runat="server"><asp:TableRow><asp:TableHeaderCell>Category</asp:TableHeaderCell><asp:TableHeaderCell>Rule</asp:TableHeaderCell><asp:TableHeaderCell>Notify</asp:TableHeaderCell></asp:TableRow></asp:Table>
</div>
<div id="divBtn" runat="server">
<input type="button" id="ButtonBack" runat="server" value="Back" />
<input type="button" id="ButtonSelectAll" runat="server" value="Select all" />
<input type="button" id="ButtonUnSelectAll" runat="server" value="Unselect all" />
</div>
</form>
</body></html>
