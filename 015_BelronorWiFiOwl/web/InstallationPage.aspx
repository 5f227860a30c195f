<%@ Page Language="C#" AutoEventWireup="false" Inherits="Belronor.WiFiOwl.UI.Setup.InstallationPage" %>
<!-- view of Belronor.WiFiOwl.UI.Setup.InstallationPage (base page of SetupWizard/AddSite/AddNewSite1; no UI of its own) -->
