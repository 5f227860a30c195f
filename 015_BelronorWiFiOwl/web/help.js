// Opens the context help (ContextHelp.aspx) for the help id in the global pageID, rendered by
// pageIdentify, in this window or else in the top window or one of its frames. No id: P_1.
function findPageID(w) {
	try { if (w.pageID) return w.pageID; } catch (e) { return ""; }
	for (var i = 0; i < w.frames.length; i++) {
		var id = findPageID(w.frames[i]);
		if (id) return id;
	}
	return "";
}
function showHelpWindow() {
	var id = window.pageID || findPageID(window.top);
	window.open("ContextHelp.aspx" + (id ? "?id=" + encodeURIComponent(id) : ""), "help");
}
