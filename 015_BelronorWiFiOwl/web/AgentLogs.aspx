<%@ Page Language="C#" AutoEventWireup="false" Inherits="Belronor.WiFiOwl.UI.Cfg.AgentLogs" %>
<!-- view of Belronor.WiFiOwl.UI.Cfg.AgentLogs (agent log files: send to tech support or delete) -->
<html><body>
<form id="Form1" method="post" runat="server">
<asp:HyperLink id="HyperLink1" runat="server" NavigateUrl="CfgExplorer.aspx">Configuration</asp:HyperLink>
Logs of agent <asp:Label id="lblAgentDisplayAs" runat="server" />
<asp:CheckBox id="CheckBox1" runat="server" Visible="false" />
<asp:Table id="tblLogs" runat="server" />
<asp:Button id="btnSelectAll" runat="server" Text="Select all" />
<asp:Button id="btnUnselectAll" runat="server" Text="Unselect all" />
<asp:Button id="btnSend" runat="server" Text="Send to tech support" />
<asp:Button id="btnDelete" runat="server" Text="Delete" />
</form>
</body></html>
