<%@ Page Language="C#" AutoEventWireup="false" Inherits="Belronor.WiFiOwl.UI.UpdatePage" %>
<!-- view of Belronor.WiFiOwl.UI.UpdatePage (writes the whole response in code) -->
