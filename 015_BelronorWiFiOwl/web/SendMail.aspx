<%@ Page Language="C#" AutoEventWireup="false" Inherits="Belronor.WiFiOwl.UI.Common.SendMail" %>
<%@ Register TagPrefix="uc" TagName="envelopeHeader" Src="envelopeHeader.ascx" %>
<%@ Register TagPrefix="uc" TagName="BottomControl" Src="BottomControl.ascx" %>
<%@ Register TagPrefix="uc" TagName="InstanceEditor" Src="InstanceEditor.ascx" %>
<!-- view of Belronor.WiFiOwl.UI.Common.SendMail -->
<html><head><title><%= Title %></title></head><body>
<form id="Form1" method="post" runat="server">
<uc:envelopeHeader id="hdr" runat="server" />
<div id="divToolBar" runat="server"><asp:Button id="btnSend" runat="server" Text="Send" /></div>
<asp:Panel id="divPrepare" runat="server">
From: <asp:TextBox id="txtFrom" runat="server" /><br />
To: <asp:TextBox id="txtTo" runat="server" /><br />
Subject: <asp:TextBox id="txtSubject" runat="server" Columns="60" /><br />
<asp:TextBox id="txtBody" runat="server" TextMode="MultiLine" Rows="10" Columns="60" /><br />
<asp:Label id="lblAttachments" runat="server" Visible="false">Attachments:</asp:Label><br />
<asp:ListBox id="lboxAttachments" runat="server" Visible="false" /><br />
<asp:CheckBox id="cbxSendLogs" runat="server" Text="Attach log files" /><br />
Pack attachments as:
<select id="ddlExt" runat="server"><option value="zip">zip</option><option value="zippy" selected="selected">zippy</option><option value="other">other:</option></select>
<input type="text" id="txtExt" runat="server" /><br />
<asp:CheckBox id="chkLimitSize" runat="server" Text="Split into messages of at most (bytes):" /> <asp:TextBox id="txtSizeLimit" runat="server" /><br />
SMTP server:
<uc:InstanceEditor id="ieSmtpServer" runat="server" />
</asp:Panel>
<asp:Panel id="divSent" runat="server" Visible="false">
The message has been sent. <a id="aPrior" runat="server" href="wiFiDefault.aspx">Back</a>
</asp:Panel>
<uc:BottomControl id="BottomControl" runat="server" />
</form>
</body></html>
