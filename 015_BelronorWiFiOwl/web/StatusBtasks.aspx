<%@ Page Language="C#" AutoEventWireup="false" Inherits="Belronor.WiFiOwl.UI.Status.StatusBtasks" %>
<!-- view of Belronor.WiFiOwl.UI.Status.StatusBtasks (dashboard background-task box; code in Status/StatusBtasks.ascx.cs) -->
<html><head><script type="text/javascript">
var t = window.top; if (!t.navigate) t.navigate = function (u) { t.location.href = u; };
function showToolTip() { document.getElementById('divToolTip').innerHTML = document.getElementById('hToolTip').value; }
function setUPTTTimeOut() { }
</script></head><body>
<form id="Form1" method="post" runat="server">
<input type="hidden" id="hTaskCount" runat="server" />
<input type="hidden" id="hToolTip" runat="server" />
<img id="imgBTasks" runat="server" alt="Background tasks" />
<div id="divToolTip"></div>
</form>
</body></html>
