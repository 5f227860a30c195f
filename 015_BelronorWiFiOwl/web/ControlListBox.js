// Client side of ControlListBox (loaded by ControlListBox.ascx.cs) and of the rule editor's lists
// (ControlCondition, ControlActions, RuleProperties). A list <id> keeps column c in the hidden fields
// <id>_CellData_c (its cells' text joined) and <id>_CellLen_c (their lengths joined by ';'), its row
// count in <id>_hRowCount and the selected row's id (<id>_row_N) in <id>_hSelItem; the server reads
// them back on the post and draws the rows again.

function $e(id) { return document.getElementById(id); }

// The list whose id ends with name, e.g. 'CondControl_ConditionListBoxEx' for 'ConditionListBoxEx'.
function clbFind(name) { var h = document.querySelector('[id$="' + name + '_hColCount"]'); return h ? h.id.slice(0, -10) : null; }

function clbRows(id) {
	var cols = +$e(id + '_hColCount').value || 0, n = Math.max(+$e(id + '_hRowCount').value || 0, 0), rows = [];
	for (var r = 0; r < n; r++) rows.push([]);
	for (var c = 0; c < cols; c++) {
		var data = $e(id + '_CellData_' + c).value, lens = $e(id + '_CellLen_' + c).value, at = 0;
		lens = lens == '' ? [] : lens.split(';');
		for (var r = 0; r < n; r++) { var l = +lens[r] || 0; rows[r].push(data.substr(at, l)); at += l; }
	}
	return rows;
}

function clbSelected(id) { var m = /_row_(\d+)$/.exec($e(id + '_hSelItem').value); return m ? +m[1] : -1; }

function clbSelect(id, i) {
	var t = $e(id + '_TableControl');
	for (var r = 0; r < t.rows.length; r++) t.rows[r].className = r == i ? 'ListItemSelected' : 'ListItem';
	$e(id + '_hSelItem').value = i >= 0 && i < t.rows.length ? t.rows[i].id : '';
}

// Writes the rows back into the hidden fields and the table, and selects row sel.
function clbStore(id, rows, sel) {
	var cols = +$e(id + '_hColCount').value || 0;
	for (var c = 0; c < cols; c++) {
		var data = '', lens = [];
		for (var r = 0; r < rows.length; r++) { var s = rows[r][c] == null ? '' : String(rows[r][c]); data += s; lens.push(s.length); }
		$e(id + '_CellData_' + c).value = data;
		$e(id + '_CellLen_' + c).value = lens.join(';');
	}
	$e(id + '_hRowCount').value = rows.length;
	var t = $e(id + '_TableControl');
	while (t.rows.length) t.deleteRow(0);
	for (var r = 0; r < rows.length; r++) {
		var tr = t.insertRow(-1), td = tr.insertCell(-1);
		tr.id = id + '_row_' + r;
		tr.onclick = OnSelectItemChange;
		td.id = tr.id + '_cell';
		td.textContent = rows[r][0];
	}
	clbSelect(id, Math.min(sel, rows.length - 1));
}

// ---- condition (ControlCondition): rows are [text, kind]; the last row is the "(Empty)" end

var condKinds = ['grouping', 'arithmetical', 'logical', 'comparing', 'member', 'constant'];

function condPrefix() { return clbFind('ConditionListBoxEx').replace(/ConditionListBoxEx$/, ''); }

function SetRadioButton(kind) { $e(condPrefix() + 'RadioButton' + kind.charAt(0).toUpperCase() + kind.slice(1)).checked = true; }

// The item the element and operation controls give: [text, kind], or null when none is chosen.
function condItem() {
	var p = condPrefix();
	for (var i = 0; i < condKinds.length; i++) {
		var k = condKinds[i], name = k.charAt(0).toUpperCase() + k.slice(1);
		if (!$e(p + 'RadioButton' + name).checked) continue;
		var v = k == 'constant' ? $e(p + 'TextBoxConstant').value : $e(p + 'DropDownList' + name).value;
		if (v.replace(/\s+/g, '') == '') { alert('Enter the value of the item.'); return null; }
		return [v, k];
	}
	alert('Choose the kind of the item.');
	return null;
}

function condEdit(f) {
	var p = condPrefix(), id = clbFind('ConditionListBoxEx');
	if ($e(p + 'hIsReadOnly').value == 'true') return;
	var rows = clbRows(id), sel = clbSelected(id);
	if (sel < 0) sel = rows.length - 1;
	sel = f(rows, sel);
	if (sel == null) return;
	clbStore(id, rows, sel);
	var text = [];
	for (var r = 0; r < rows.length - 1; r++) text.push(rows[r][0]);
	$e(p + 'TextBoxCurrentRule').value = text.join(' ');
}

// Inserts the item before the selected one, which stays selected.
function InsertConditionItem() { condEdit(function (rows, sel) { var it = condItem(); if (!it) return null; rows.splice(sel, 0, it); return sel + 1; }); }
function ReplaceConditionItem() { condEdit(function (rows, sel) { var it = condItem(); if (!it || sel >= rows.length - 1) return null; rows[sel] = it; return sel; }); }
function DeleteConditionItem() { condEdit(function (rows, sel) { if (sel >= rows.length - 1) return null; rows.splice(sel, 1); return sel; }); }

function ChangeConditionDescription() {
	var p = condPrefix(), i = $e(p + 'DropDownListMember').selectedIndex, d = $e(p + 'descr_' + i), u = $e(p + 'mesUnit_' + i);
	$e(p + 'TextboxDescription').value = d ? d.value : '';
	if (u && $e(p + 'LabelMesUnit')) $e(p + 'LabelMesUnit').textContent = u.value;
	SetRadioButton('member');
}

// ---- other actions (ControlActions): rows are [text, member, operation, value]; the last is "(Empty)"

function actPrefix() { return clbFind('ConditionListBoxExActions').replace(/ConditionListBoxExActions$/, ''); }

function actItem() {
	var p = actPrefix(), ops = ['Set', 'Reset', 'Increase', 'Decrease'];
	for (var i = 0; i < ops.length; i++) {
		if (!$e(p + 'RadioButton' + ops[i]).checked) continue;
		var m = $e(p + 'DropDownListMembers').value, v = $e(p + 'TextBoxValue').value;
		var text = m + ' ' + ops[i] + ' ' + (i > 1 ? 'by ' : '') + v;
		return [text.replace(/\s+$/, ''), m, ops[i], v];
	}
	alert('Choose the operation.');
	return null;
}

function actEdit(f) {
	var id = clbFind('ConditionListBoxExActions');
	if ($e(actPrefix() + 'hIsReadOnly').value == 'true') return;
	var rows = clbRows(id), sel = clbSelected(id);
	if (sel < 0) sel = rows.length - 1;
	sel = f(rows, sel);
	if (sel != null) clbStore(id, rows, sel);
}

function InsertItemAction() { actEdit(function (rows, sel) { var it = actItem(); if (!it) return null; rows.splice(sel, 0, it); return sel + 1; }); }
function replaceItemAction() { actEdit(function (rows, sel) { var it = actItem(); if (!it || sel >= rows.length - 1) return null; rows[sel] = it; return sel; }); }
function deleteItemAction() { actEdit(function (rows, sel) { if (sel >= rows.length - 1) return null; rows.splice(sel, 1); return sel; }); }

function ChangeDescriptionAction() {
	var p = actPrefix(), d = $e(p + 'descr_' + $e(p + 'DropDownListMembers').selectedIndex);
	$e(p + 'TextboxDescription').value = d ? d.value : '';
}

// ---- alert receivers (ControlActions): rows are [name, smtp, snmp, tap, rowversion, guid, smtp
// possible, snmp possible, tap possible]; the receiver list's values are "id_smtp_snmp_tap" possible.

function addItemRcv() {
	var p = actPrefix(), id = clbFind('ConditionListBoxExReceivers'), dd = $e(p + 'DropDownListReceivers');
	if (dd.selectedIndex < 0) return;
	var name = dd.options[dd.selectedIndex].text, can = dd.value.split('_'), rows = clbRows(id);
	for (var r = 0; r < rows.length; r++) if (rows[r][0] == name) { clbSelect(id, r); return; }
	var on = function (box, i) { return $e(p + box).checked && can[i] == '1' ? '1' : '0'; };
	rows.push([name, on('CheckBoxSMTP', 1), on('CheckBoxSNMPTrap', 2), on('CheckBoxTAP', 3), 'null', 'null', can[1], can[2], can[3]]);
	clbStore(id, rows, rows.length - 1);
}

function deleteItemRcv() {
	var id = clbFind('ConditionListBoxExReceivers'), rows = clbRows(id), sel = clbSelected(id);
	if (sel < 0 || sel >= rows.length) return;
	rows.splice(sel, 1);
	clbStore(id, rows, 0);
}

// ---- rule properties: a rule that affects no object cannot be switched on

function OnActChange() {
	var act = $e('DropDownListRuleAct');
	if (act.selectedIndex == 1 && $e('hObjects').value == '0') { alert($e('hActivateErrMsg').value); act.selectedIndex = 0; }
}
