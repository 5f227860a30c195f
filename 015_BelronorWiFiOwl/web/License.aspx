<%@ Page Language="C#" AutoEventWireup="false" ValidateRequest="false" Inherits="Belronor.WiFiOwl.UI.Common.LicensePage" %>
<%@ Register TagPrefix="uc" TagName="envelopeHeader" Src="envelopeHeader.ascx" %>
<!-- view of Belronor.WiFiOwl.UI.Common.LicensePage (served as License.aspx) -->
<html><body>
<form id="Form1" method="post" runat="server">
<uc:envelopeHeader id="hdr" runat="server" />
<h3><span id="spanTitle" runat="server">License</span></h3>
<input type="hidden" id="txtError" runat="server" />
Installation ID: <span id="spanInstallationID" runat="server"></span><br />
<a id="lnkPurchase" runat="server" target="_blank">Purchase a license</a><br />
License key:<br />
<asp:TextBox id="txtLicense" runat="server" TextMode="MultiLine" Rows="8" Columns="60" /><br />
<input type="button" id="btnUpgrade" runat="server" value="Apply license" />
<asp:Panel id="pnlTrial" runat="server">
<asp:RadioButtonList id="rbgrpTrialLicenseType" runat="server">
<asp:ListItem Value="1" Selected="True">Free license for 3 access points</asp:ListItem>
<asp:ListItem Value="0">30-day trial license, no limit on access points</asp:ListItem>
</asp:RadioButtonList>
<input type="button" id="btnSetTrail" runat="server" value="Set trial license" />
</asp:Panel>
<asp:Panel id="pnlDevicesReport" runat="server">
<span id="spanReportError" runat="server"></span>
<asp:Table id="tbl_report" runat="server"><asp:TableRow><asp:TableHeaderCell>Site</asp:TableHeaderCell><asp:TableHeaderCell>Access point</asp:TableHeaderCell><asp:TableHeaderCell>Monitored</asp:TableHeaderCell></asp:TableRow></asp:Table>
</asp:Panel>
</form>
<script type="text/javascript">var e = document.getElementById('txtError'); if (e && e.value) alert(e.value);</script>
</body></html>
