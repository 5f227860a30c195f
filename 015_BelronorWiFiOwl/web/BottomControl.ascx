<%@ Control Language="C#" AutoEventWireup="false" Inherits="Belronor.WiFiOwl.UI.CommonCtrls.BottomControl" %>
<!-- view of Belronor.WiFiOwl.UI.CommonCtrls.BottomControl -->
