<%@ Control Language="C#" AutoEventWireup="false" Inherits="Belronor.WiFiOwl.UI.Cfg.InstanceEditor" %>
<%@ Register TagPrefix="uc" TagName="pageIdentify" Src="pageIdentify.ascx" %>
<!-- view of Belronor.WiFiOwl.UI.Cfg.InstanceEditor (attribute editor of one configuration instance) -->
<uc:pageIdentify id="pId" runat="server" />
<asp:Label id="rowversion" runat="server" Visible="false" />
<asp:Label id="lblClass" runat="server">Class:</asp:Label>
<asp:DropDownList id="ddlClass" runat="server" AutoPostBack="true" />
<asp:Label id="lblClassName" runat="server" />
<span id="spanClassChange" runat="server"></span>
<asp:Table id="tblMembers" runat="server" />
<asp:Panel id="pnlReturnToTop" runat="server" />
<iframe id="frmTips" runat="server" frameborder="0" width="100%"></iframe>
<script type="text/javascript">
function onChangeClassInCombobox(i, s) { if (confirm('Change the class of this object?')) return true; s.selectedIndex = i; return false; }
</script>
