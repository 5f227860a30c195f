<%@ Page Language="C#" AutoEventWireup="false" Inherits="Belronor.WiFiOwl.UI.WizardThunk" %>
<!-- view of Belronor.WiFiOwl.UI.WizardThunk -->
