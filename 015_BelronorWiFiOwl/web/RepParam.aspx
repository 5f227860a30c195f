<%@ Page Language="C#" AutoEventWireup="false" Inherits="Belronor.WiFiOwl.UI.Reports.RepParam" %>
<%@ Register TagPrefix="uc" TagName="RepParametersCtrl" Src="RepParametersCtrl.ascx" %>
<!-- view of Belronor.WiFiOwl.UI.Reports.RepParam (report parameter editor inside RepGenerator's frame; code in Reports/RepParam.ascx.cs) -->
<html><body>
<form id="Form1" method="post" runat="server">
<asp:Panel id="pnlParameters" runat="server">
<uc:RepParametersCtrl id="ctrlParameters" runat="server" />
</asp:Panel>
<input type="button" id="_applyParam" runat="server" value="Apply" />
</form>
</body></html>
