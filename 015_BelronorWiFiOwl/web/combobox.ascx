<%@ Control Language="C#" AutoEventWireup="false" Inherits="Belronor.WiFiOwl.UI.combobox" %>
<!-- view of Belronor.WiFiOwl.UI.combobox (editable combo over the sibling DropDownList named by listID) -->
<input type="text" id="<%= ClientID %>_cmb" list="<%= ClientID %>_dl" size="<%= Size %>" value="<%= Server.HtmlEncode(Value) %>" onchange="<%= Server.HtmlEncode(OnChange) %>" <%= Enabled ? "" : "disabled=\"disabled\"" %> />
<datalist id="<%= ClientID %>_dl"><%= html_options %></datalist>
<input type="hidden" id="txt" runat="server" />
<input type="hidden" id="hType" runat="server" />
<script type="text/javascript">
(function (e) { e.disable = e.disabled ? 'true' : 'false'; e.refershdisable = function () { e.disabled = e.disable == 'true'; }; })(document.getElementById('<%= ClientID %>_cmb'));
</script>
