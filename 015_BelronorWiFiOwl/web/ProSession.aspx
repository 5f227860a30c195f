<%@ Page Language="C#" AutoEventWireup="false" Inherits="Belronor.WiFiOwl.UI.ProSession" %>
<!-- view of Belronor.WiFiOwl.UI.ProSession (keep-alive ping) -->
