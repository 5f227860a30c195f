<%@ Page Language="C#" AutoEventWireup="false" Inherits="Belronor.WiFiOwl.UI.Common.Error" %>
<!-- view of Belronor.WiFiOwl.UI.Common.Error -->
<html><body>
<form id="Form1" method="post" runat="server">
<h3>An error occurred</h3>
<% Belronor.WiFiOwl.UI.Common.Error.ExceptionInfo ei = CurrentError; if (ei != null) { %>
<p><b><%= Server.HtmlEncode(ei.Type) %></b>: <%= Server.HtmlEncode(ei.Message) %></p>
<pre><%= Server.HtmlEncode(ei.StackTrace == null ? "" : ei.StackTrace) %></pre>
<% } %>
<p>Product version: <%= Server.HtmlEncode("" + _ProductVersion) %> (<%= Server.HtmlEncode("" + _ProductionClass) %>)<br />
OS: <%= Server.HtmlEncode(_OSVersionInfo) %><br />
SQL Server: <%= Server.HtmlEncode("" + _SqlServer) %></p>
<table id="componentTable" runat="server"></table>
<button id="btnSent" runat="server">Send error report to tech support</button>
</form>
</body></html>
