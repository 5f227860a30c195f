<%@ Control Language="C#" AutoEventWireup="false" Inherits="Belronor.WiFiOwl.UI.Cfg.InstanceEditorEx" %>
<%@ Register TagPrefix="uc" TagName="pageIdentify" Src="pageIdentify.ascx" %>
<!-- view of Belronor.WiFiOwl.UI.Cfg.InstanceEditorEx (attribute editor used by InstanceEditForm; code in Cfg/ConfigurationTree.aspx.cs) -->
<uc:pageIdentify id="pId" runat="server" />
<input type="hidden" id="rowversion" runat="server" />
<asp:Label id="lblClass" runat="server">Class:</asp:Label>
<asp:DropDownList id="ddlClass" runat="server" AutoPostBack="true" />
<asp:Label id="lblClassName" runat="server" />
<span id="spanClassChange" runat="server"></span>
<asp:Table id="tblMembers" runat="server" />
