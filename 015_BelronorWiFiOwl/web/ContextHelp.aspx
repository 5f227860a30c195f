<%@ Page Language="C#" AutoEventWireup="false" Inherits="Belronor.WiFiOwl.UI.ContextHelp" %>
<!-- view of Belronor.WiFiOwl.UI.ContextHelp -->
<html><body>
<form id="Form1" method="post" runat="server">
<asp:HyperLink id="lnkPrevChapter" runat="server">&lt; Previous</asp:HyperLink> <asp:HyperLink id="lnkNextChapter" runat="server">Next &gt;</asp:HyperLink>
<h3><span id="lblTitle" runat="server"></span></h3>
<div id="lblContent" runat="server"></div>
<asp:Panel id="references" runat="server">See also:<br />
<asp:Repeater id="rptRefs" runat="server"><ItemTemplate><a href="ContextHelp.aspx?id=<%# Server.UrlEncode((string)DataBinder.Eval(Container.DataItem, "key")) %>"><%# DataBinder.Eval(Container.DataItem, "title") %></a><br /></ItemTemplate></asp:Repeater>
</asp:Panel>
</form>
</body></html>
