<%@ Control Language="C#" AutoEventWireup="false" Inherits="Belronor.WiFiOwl.UI.CommonCtrls.pageIdentify" %>
<!-- view of Belronor.WiFiOwl.UI.CommonCtrls.pageIdentify: the page's help id (PageID) for showHelpWindow (help.js) -->
<script type="text/javascript" src="help.js"></script>
<script type="text/javascript">var pageID = '<%= HttpUtility.JavaScriptStringEncode(PageID) %>';</script>
<a href="javascript:showHelpWindow()">Help</a>
