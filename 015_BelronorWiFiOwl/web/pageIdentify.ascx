<%@ Control Language="C#" AutoEventWireup="false" Inherits="Belronor.WiFiOwl.UI.CommonCtrls.pageIdentify" %>
<!-- view of Belronor.WiFiOwl.UI.CommonCtrls.pageIdentify -->
