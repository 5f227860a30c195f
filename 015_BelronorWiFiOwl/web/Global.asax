<%@ Application Language="C#" Inherits="Belronor.WiFiOwl.UI.Global" %>
