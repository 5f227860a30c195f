<%@ Control Language="C#" AutoEventWireup="false" Inherits="Belronor.WiFiOwl.UI.CommonCtrls.ReportPath" %>
<!-- view of Belronor.WiFiOwl.UI.CommonCtrls.ReportPath (breadcrumb cells are added in code) -->
<table><tr id="trLink" runat="server"></tr></table>
