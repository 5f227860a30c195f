/*
 * Renders a configuration page that lists access-point fingerprints and lets the user enable,
 * disable, delete or mail selected custom entries, or queue an inspect task. On every request
 * Page_Load rebuilds the table from the configuration store, with custom entries first, and stores
 * how many custom rows got checkboxes in the hidden field _custom_count. The click handlers then
 * walk checkbox numbers 1.._custom_count, read each checkbox's value as an instance id and act on
 * the store. The numbered control ids (_checkBox_k, _enabled_k) are the shared state linking the
 * table build to those handlers.
 */
namespace Belronor.WiFiOwl.UI.Cfg {
	using System;
	using System.IO;
	using System.Drawing;
	using System.Xml;
	using System.Web;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
	using System.Collections;
	using Utils;
	using Config;
	using CommonTools;
	using UI.Common;
	using DataReceiver;
	using DbApi;
	using RepEngine;

	public class APFingerprints : GenericPage {
		public const string P_error = "error";
		private const string VS_error = "VS_error";
		
		protected System.Web.UI.WebControls.TextBox txtException;
		protected System.Web.UI.WebControls.Panel pnlException;
		protected System.Web.UI.WebControls.Label Label2;
		protected System.Web.UI.WebControls.Label Label3;
		protected System.Web.UI.HtmlControls.HtmlGenericControl divTable;
		protected System.Web.UI.HtmlControls.HtmlTable tblAPFingers;
		protected System.Web.UI.HtmlControls.HtmlGenericControl divBtnLeft;
		protected System.Web.UI.HtmlControls.HtmlInputButton btnEnable;
		protected System.Web.UI.HtmlControls.HtmlInputButton btnDisable;
		protected System.Web.UI.HtmlControls.HtmlInputButton btnDelete;
		protected System.Web.UI.HtmlControls.HtmlInputButton btnSendToTech;
		protected System.Web.UI.HtmlControls.HtmlGenericControl divBtnRight;
		protected System.Web.UI.HtmlControls.HtmlInputButton btnSelectAll;
		protected System.Web.UI.HtmlControls.HtmlInputButton btnUnSelectAll;
		protected System.Web.UI.WebControls.Label Label4;
		protected System.Web.UI.HtmlControls.HtmlGenericControl divIPAdress;
		protected System.Web.UI.HtmlControls.HtmlGenericControl divModel;
		protected System.Web.UI.HtmlControls.HtmlGenericControl divManufacturer;
		protected System.Web.UI.HtmlControls.HtmlGenericControl Div1;
		protected System.Web.UI.HtmlControls.HtmlInputButton btnRunInspect;
		protected System.Web.UI.WebControls.Label Label1;
		protected System.Web.UI.HtmlControls.HtmlGenericControl divHidden;
		protected System.Web.UI.HtmlControls.HtmlInputHidden _custom_count;
		protected System.Web.UI.HtmlControls.HtmlInputText txtIPAdress;
		protected System.Web.UI.HtmlControls.HtmlInputText txtModel;
		protected System.Web.UI.HtmlControls.HtmlInputText txtManufacturer;
		protected System.Web.UI.WebControls.Label LabelStoreId;
		protected System.Web.UI.WebControls.Label LabelStoreClsName;
		protected System.Web.UI.HtmlControls.HtmlTable tdlHeader;
		protected System.Web.UI.HtmlControls.HtmlGenericControl _div;
		protected System.Web.UI.HtmlControls.HtmlTable tblHeader;
		protected System.Web.UI.HtmlControls.HtmlInputHidden _td_count;

		/// <summary>
		/// Number of custom rows given a checkbox during this request's table build. The k-th
		/// custom row's controls end in _k, and the final value is copied to _custom_count.
		/// </summary>
		private int checkBoxCount = 0;

		/// <summary>
		/// Reorders in place so that every entry whose Custom attribute is "1" comes before those
		/// with "0", by swapping each standard entry with the next custom one after it. The order
		/// is not stable: [S1, S2, C1] becomes [C1, S2, S1] after the first swap. When a standard
		/// entry finds no custom one after it, all remaining entries are standard and the method
		/// returns.
		/// </summary>
		private void Sorted(Instance[] masInst) {
			int n = masInst.Length;
			for (int i = 0; i < n; i++) {
				Attributes attr = this.Cfg.getAttributes(this, masInst[i]);
				if (attr.getValue("Custom").Equals("0")) {
					Instance tmp = masInst[i];
					int j = i + 1;
					for (; j < n; j++) {
						attr = this.Cfg.getAttributes(this, masInst[j]);
						if (attr.getValue("Custom").Equals("1")) {
							masInst[i] = masInst[j];
							masInst[j] = tmp;
							break;
						}
					}
					if (j == n) {
						return;
					}
				}
			}
		}

		/// <summary>
		/// Fetches the fingerprint instances, sorts them with custom ones first and adds one row
		/// per instance. Because custom rows come first, their checkbox numbers 1..n run in table
		/// order. deleteRows depends on this ordering.
		/// </summary>
		private void fingerInfo (HtmlTable fingerTable) {
			Instance fp = FingerprintsHelper.getFingerprintsInstance(this);
			Instance[] fingers = this.Cfg.getMemberInstances(this, fp, fp.Class.AllMembers["Fingerprints"]);
			Sorted(fingers);
			foreach(Instance inst in fingers) {
				Attributes attr =  this.Cfg.getAttributes(this, inst);
				string col1 = attr.getValue("Model");
				string col2 = attr.getValue("Manufacturer");
				// Any Custom value other than "0" is shown as Custom. The same holds for Enabled,
				// where only "0" gives NO.
				string col3 = "Custom";
				if (attr.getValue("Custom").Equals("0")) {
					col3 = "Standard";
				}
				string col4 = attr.getValue("IP");
				string col5 = "YES";
				if (attr.getValue("Enabled").Equals("0")) {
					col5 = "NO";
				}
				string id = inst.Id.ToString();
				fingerRow(fingerTable, col1, col2, col3, col4, col5, id, "td");
			}
		}

		/// <summary>
		/// Builds one six-cell row. The Enabled text goes in a read-only, borderless input sized to
		/// its text (3 for YES, 2 for NO), so setAction can read it on postback and overwrite it.
		/// </summary>
		private void fingerRow (HtmlTable fingerTable, string col1, string col2, string col3, string col4, string col5, string id, string tag) {
			HtmlTableRow tr = new HtmlTableRow ();
			HtmlTableCell td1 = new HtmlTableCell (tag);
			td1.Attributes.Add ("align" ,"left");
			td1.InnerText = col1;
			HtmlTableCell td2 = new HtmlTableCell (tag);
			td2.Attributes.Add ("align", "left");
			td2.InnerText = col2;
			HtmlTableCell td3 = new HtmlTableCell (tag);
			td3.Attributes.Add ("align" ,"left");
			td3.InnerText = col3;
			HtmlTableCell td4 = new HtmlTableCell (tag);
			td4.Attributes.Add ("align", "left");
			td4.InnerText = col4;
			HtmlTableCell td5 = new HtmlTableCell (tag);
			td5.Attributes.Add ("align", "left");
			HtmlInputText text = new HtmlInputText();
			text.Style.Add("border", "none");
			text.Style.Add(HtmlTextWriterStyle.Cursor, "default");
			text.Attributes["readonly"] = " ";
			text.MaxLength = col5.Length;
			text.Size = text.MaxLength;
			text.Value = col5;
			HtmlTableCell td6 = new HtmlTableCell (tag);
			td6.Attributes.Add ("align" ,"center");
			td6.NoWrap = true;
			// Only custom rows get ids and a checkbox, so standard fingerprints can never be
			// selected, enabled, disabled or deleted from this page.
			if (col3.Equals("Custom")) {
				checkBoxCount++;
				td1.Attributes.Add("value",col1);
				td1.ID = "_td_1_" + checkBoxCount.ToString();
				td2.Attributes.Add("value", col2);
				td2.ID = "_td_2_" + checkBoxCount.ToString();
				td3.Attributes.Add("value", col3);
				td3.ID = "_td_3_" + checkBoxCount.ToString();
				td4.Attributes.Add("value", col4);
				td4.ID = "_td_4_" + checkBoxCount.ToString();
				text.ID = "_enabled_" + checkBoxCount.ToString();
				HtmlInputCheckBox chk = new HtmlInputCheckBox ();
				chk.ID = "_checkBox_" + checkBoxCount.ToString();
				// The checkbox value carries the instance id. Every server-side action parses it
				// back with int.Parse.
				chk.Value = id;
				chk.Checked = false;
				chk.Attributes.Add("onclick",string.Format("_checkSelection('{0}')", chk.ID));
				td6.Controls.Add(chk);
			}
			tr.Cells.Add(td1);
			tr.Cells.Add(td2);
			tr.Cells.Add(td3);
			tr.Cells.Add(td4);
			td5.Controls.Add(text);
			tr.Cells.Add(td5);
			tr.Cells.Add(td6);
			fingerTable.Rows.Add(tr);
		}

		private void setStartValues () {
			// The id and class from the request are HTML-encoded into labels. runInspect decodes
			// them again to build the task and redirect URL.
			this.Label2.Text = "Fingerprints (FP) are some signatures, which allow Wifi-Owl to detect Access Points without SNMP support over the network during 'Rescan Network' tasks. Each fingerprint is a set of some essential for the IP-address of the device characteristics, by which software can try to distinguish such kind of devices over the network and treat them as Access Points.";
			this.LabelStoreId.Text = HttpUtility.HtmlEncode(Request.Params["id"]);
			this.LabelStoreClsName.Text = HttpUtility.HtmlEncode(Request.Params["class"]);
		}

		private void setProcessValues () {
			// Must run after fingerInfo has finished counting rows. Otherwise the hidden count
			// would be zero and every handler loop would do nothing.
			setValueToHidden("_custom_count", this.checkBoxCount.ToString());
		}
		
		private void Page_Load(object sender, System.EventArgs e) {
			int logId;

			Log.writeStart(out logId, LogLevel.DEBUG, "Start Page loading...");

			// The client-side guards are attached only on the first load and rely on view state to
			// survive postbacks.
			if (!IsPostBack) {
				btnDelete.Attributes.Add("onclick","javascript:if(!_delete()) return;");
				btnEnable.Attributes.Add("onclick","javascript:if(!_isChecked()) return;");
				btnDisable.Attributes.Add("onclick","javascript:if(!_isChecked()) return;");
				btnSendToTech.Attributes.Add("onclick","javascript:if(!_isChecked()) return;");
				btnRunInspect.Attributes.Add("onclick","javascript:if(!_isFill()) return;");
				btnSelectAll.Attributes.Add("onclick","_setCheckBox(true)");
				btnUnSelectAll.Attributes.Add("onclick","_setCheckBox(false)");
			}
			// The table is rebuilt on postbacks too. Recreating the checkboxes with the same ids
			// during Load lets ASP.NET match their posted checked state before the ServerClick
			// handlers run.
			setStartValues();
			fingerInfo(this.tblAPFingers);
			setProcessValues();
			
			Log.writeOk(logId, LogLevel.DEBUG, "End Page loading.");
		}

		/// <summary>
		/// Throws if the named control is absent. A control of another type makes the cast throw
		/// instead.
		/// </summary>
		private void setValueToHidden (string control, string _value) {
			HtmlInputHidden testControl = (HtmlInputHidden)FindControl(control);
			if (testControl == null) {
				throw new Exception("Control '" + control + "' was not found on the page.");
			}
			testControl.Value = _value;
		}

		/// <summary>
		/// int.Parse throws when the hidden value is empty or not numeric, so callers fail before
		/// touching the store.
		/// </summary>
		private int getCount (string hiddenName) {
			int counter = 0;
			HtmlInputHidden hidden = (HtmlInputHidden)FindControl(hiddenName);
			if (hidden == null) {
				throw new Exception("Control '" + hiddenName + "' was not found on the page.");
			}
			counter = int.Parse(hidden.Value);
			return counter;
		}
		
		/// <summary>
		/// Handlers are wired before base.OnInit so they are in place for the rest of the page life
		/// cycle.
		/// </summary>
		override protected void OnInit(EventArgs e) {
			InitializeComponent();
			base.OnInit(e);
		}
		
		private void InitializeComponent() {    
			this.btnEnable.ServerClick += new System.EventHandler(this.btnEnable_ServerClick);
			this.btnDisable.ServerClick += new System.EventHandler(this.btnDisable_ServerClick);
			this.btnDelete.ServerClick += new System.EventHandler (this.btnDelete_ServerClick);
			this.btnSendToTech.ServerClick += new System.EventHandler(this.btnSendToTech_ServerClick);
			this.btnRunInspect.ServerClick += new System.EventHandler(this.btnRunInspect_ServerClick);
			this.Load += new System.EventHandler(this.Page_Load);
		}

		/// <summary>
		/// Writes an HTML table of the selected fingerprints and an XML export into a fresh temp
		/// directory, attaches both and redirects to the mail page. Any failure is logged and shown
		/// to the user, and no redirect happens.
		/// </summary>
		private void _doSend () {
			try {
				string tempFilesDir = TechSupport.createTempFilesDir();

				// Create email attachment:
				string AP_fingerprintFile = tempFilesDir + string.Format("FingerprintsReport{0}.html", DateTime.UtcNow.ToFileTime());
				StreamWriter sw = File.CreateText(AP_fingerprintFile);
				writeToFile(sw);
				sw.Close();

				// Creat XML file for Nmap:
				string nmapXmlFile = _createNmapListXml(tempFilesDir);

				addAttachment("AP Fingerprints description HTML page", AP_fingerprintFile, true);
				addAttachment("AP Fingerprints data XML file", nmapXmlFile, true);

				redirectToSendMail("AP Fingerprints report");
			}
			catch (Exception exc) {
				Log.writeFailed(LogLevel.CRITICAL, "Page failed with the exception : " + exc.ToString());
				alertUser(exc.Message);
			}
		}

		/// <summary>
		/// Writes a header row, then one row per checked checkbox, reloading the data from the
		/// store rather than from the table cells. Missing checkboxes and ids with no instance are
		/// skipped rather than reported.
		/// </summary>
		private void writeToFile (StreamWriter sw) {
			int count = getCount("_custom_count");
			sw.WriteLine("<table width=\"100%\" border=\"1\" cellpadding=\"0\" cellspacing=\"0\">");
			writeString(sw, "Model or pride of devices", "Manufacturer", "FP type", "Obtained From", "Enabled", "th");
			for (int i = 1; i <= count; i++) {
				HtmlInputCheckBox chkBox = (HtmlInputCheckBox)FindControl("_checkBox_" + i.ToString());
				if (chkBox != null) {
					if (chkBox.Checked) {
						Instance inst = this.Cfg.getInstance(this, int.Parse(chkBox.Value));
						if (inst != null) {
							Attributes attr = this.Cfg.getAttributes(this, inst);
							string col1 = attr.getValue("Model");
							string col2 = attr.getValue("Manufacturer");
							string col3 = "Custom";
							if (attr.getValue("Custom").Equals("0")) {
								col3 = "Standard";
							}
							string col4 = attr.getValue("IP");
							string col5 = "YES";
							if (attr.getValue("Enabled").Equals("0")) {
								col5 = "NO";
							}
							writeString(sw, col1, col2, col3, col4, col5, "td");
						}
					}
				}
			}
			sw.WriteLine ("</table>");
		}

		/// <summary>
		/// Collects the instance ids of checked checkboxes and writes
		/// FingerprintsHelper.exportExact's output for them to nmaplist.xml in the given directory.
		/// An existing file of that name is overwritten by File.CreateText.
		/// </summary>
		private string _createNmapListXml (string path) {
			// Get selected ids
			ArrayList listIndex = new ArrayList();
			int count = getCount("_custom_count");
			for (int i = 1; i <= count; i++) {
				HtmlInputCheckBox chkBox = (HtmlInputCheckBox)FindControl("_checkBox_" + i.ToString());
				if (chkBox != null) {
					if (chkBox.Checked) {
						listIndex.Add (int.Parse (chkBox.Value));
					}
				}
			}

			string fileName = path + "nmaplist.xml";
			StreamWriter sw = File.CreateText (fileName);
			sw.Write (FingerprintsHelper.exportExact (this, listIndex));
			sw.Close ();
			return fileName;
		}

		/// <summary>
		/// The tag argument selects the cell element: "th" for the header row and "td" for data
		/// rows.
		/// </summary>
		private void writeString (StreamWriter sw, string model, string manufacturer, string type, string ip, string enabled, string tag) {
			sw.WriteLine("<tr align=left><{0}>{1}</{0}><{0}>{2}</{0}><{0}>{3}</{0}><{0}>{4}</{0}><{0}>{5}</{0}></tr>", tag, model, manufacturer, type, ip, enabled);
		}

		private void btnSendToTech_ServerClick (object sender, System.EventArgs e) {
			Log.write(LogLevel.DEBUG, "Button 'btnSendToTech' was pressed.");
			_doSend();
		}
		
		/// <summary>
		/// Stores Enabled as "1" or "0" for the given instance id.
		/// </summary>
		private void doAction (int id, bool active) {
			Instance inst = this.Cfg.getInstance(this, id);
			Attributes attr = this.Cfg.getAttributes(this, inst);

			attr.setValue("Enabled", active ? "1" : "0");
			bool res;
			this.Cfg.updateAttributes(this, inst, attr, out res);
		}

		/// <summary>
		/// isActive is the display text "YES" or "NO", compared with each selected row's Enabled
		/// box so rows already in that state are skipped. For example, with row 3 showing NO and
		/// Enable pressed, doAction(id, true) runs and box 3 becomes YES with size 3, so the page
		/// shows the change without a rebuild. A missing checkbox or Enabled box throws, and rows
		/// handled before it keep their new state.
		/// </summary>
		private void setAction (string isActive) {
			int count = getCount ("_custom_count");
			for (int i = 1; i <= count; i++) {
				HtmlInputCheckBox chkBox = (HtmlInputCheckBox)FindControl("_checkBox_" + i.ToString());
				if (chkBox == null) {
					throw new Exception("Control '_checkbox_" + i.ToString() + "' was not found on the page.");
				}
				if(chkBox.Checked) {
					HtmlInputText textBox  =(HtmlInputText)FindControl ("_enabled_" + i.ToString());
					if (textBox == null) {
						throw new Exception("Control '_enabled_" + i.ToString()+ "' was not found on the page.");
					}
					if (! textBox.Value.Equals (isActive)) {
						// store the new state for the given instance
						bool active = false;
						if (isActive.Equals("YES")) {
							active = true;
						}
						doAction (int.Parse (chkBox.Value), active);
						textBox.MaxLength = isActive.Length;
						textBox.Size =  textBox.MaxLength;
						textBox.Value = isActive;
					}
				}
			}
		}

		private void btnDisable_ServerClick (object sender, System.EventArgs e) {
			Log.write(LogLevel.DEBUG, "Button 'btnDisable' was pressed.");
			try {
				setAction ("NO");
			}
			catch (Exception exc) {
				Log.writeFailed(LogLevel.CRITICAL, "Page failed with the exception : " + exc.ToString());
				txtException.CssClass = "errorsmsg";
				txtException.Text = exc.Message;
				pnlException.Visible = true;
			}
		}
		
		private void btnEnable_ServerClick (object sender, System.EventArgs e) {
			Log.write(LogLevel.DEBUG, "Button 'btnEnable' was pressed.");
			try {
				setAction ("YES");
			}
			catch (Exception exc) {
				Log.writeFailed(LogLevel.CRITICAL, "Page failed with the exception : " + exc.ToString());
				txtException.CssClass = "errorsmsg";
				txtException.Text = exc.Message;
				pnlException.Visible = true;
			}
		}

		/// <summary>
		/// Removes each checked fingerprint from the store at once and records its checkbox number,
		/// then drops the matching table rows. An exception midway leaves the earlier deletions in
		/// place.
		/// </summary>
		private void deleteFingers () {
			int count = getCount ("_custom_count");
			ArrayList lstIx = new ArrayList();
			for (int i = 1; i <= count; i++) {
				HtmlInputCheckBox chkBox = (HtmlInputCheckBox)FindControl("_checkBox_" + i.ToString());
				if (chkBox == null) {
					throw new Exception("Control '_checkbox_" + i.ToString() + "' was not found on the page.");
				}
				if(chkBox.Checked) {
					lstIx.Add (i);
					deleteFromDB (int.Parse (chkBox.Value));
				}
			}
			deleteRows (tblAPFingers, lstIx);
		}

		private void deleteFromDB (int id) {
			this.Cfg.removeInstance(this, id);
		}

		/// <summary>
		/// Treats checkbox number k as row index k and removes from the highest index down. For
		/// checked 2 and 4, row 4 goes first so row 2's index is still valid.
		/// </summary>
		private void deleteRows (HtmlTable table, ArrayList index) {
			for (int i = index.Count - 1; i > -1; i--) {
				table.Rows.RemoveAt ((int)index[i]);
			}
			RenameCheckBoxes (index.Count);
		}

		/// <summary>
		/// Renumbers the surviving checkboxes to 1..count-deletedCount by skipping numbers whose
		/// controls are gone. For count 4 with 2 and 4 deleted: i=1 keeps _checkBox_1; at i=2,
		/// _checkBox_2 is missing, so the search finds 3 and renames it _checkBox_2. The hidden
		/// count is then set to 2.
		/// </summary>
		private void RenameCheckBoxes (int deletedCount) {
			int count = getCount ("_custom_count");
			int j = 0;
			for (int i = 1; i <= count - deletedCount; i++) {
				j++;
				HtmlInputCheckBox chkBox = (HtmlInputCheckBox)FindControl("_checkBox_" + j.ToString());
				if (chkBox == null) {
					for (int k = j + 1; k <= count; k++) {
						chkBox = (HtmlInputCheckBox)FindControl ("_checkBox_" + k.ToString());
						if (chkBox != null) {
							j = k;
							chkBox.ID = "_checkBox_" + i.ToString();
							break;
						}
					}
				}
				else {
					chkBox.ID = "_checkBox_" + i.ToString();
				}
			}
			setValueToHidden ("_custom_count", (count - deletedCount).ToString());
		}

		private void btnDelete_ServerClick(object sender, System.EventArgs e) {
			Log.write(LogLevel.DEBUG, "Button 'btnDelete' was pressed.");
			deleteFingers();
		}

		/// <summary>
		/// Fills the first three slots in order: IP address, model, manufacturer. The array must
		/// hold at least three elements.
		/// </summary>
		private void getInspectParams (string[] values) {
			values[0] = txtIPAdress.Value;
			values[1] = txtModel.Value;
			values[2] = txtManufacturer.Value;
		}

		private void Inspect(out string urlRedirect) {
			// get inspect parameters
			string[] values = new string[3];
			getInspectParams(values);

			runInspect(out urlRedirect, values);
		}
		
		private void runInspect(out string urlRedirect, string[] values) {
			// Convert.ToInt32 throws on a non-numeric id. btnRunInspect_ServerClick catches that
			// and shows it.
			int id = Convert.ToInt32(HttpUtility.HtmlDecode(this.LabelStoreId.Text));
			// Builds <task command="inspect"><parameters><param name="Subnetwork"> with item,
			// model and manufacturer children, and passes it as the InspectTask argument.
			XmlDocument doc = new XmlDocument();
			doc.LoadXml("<task></task>");
			XmlNode task = doc.DocumentElement;
			XmlAttribute attr = doc.CreateAttribute("command");
			attr.Value = "inspect";
			doc.DocumentElement.Attributes.SetNamedItem(attr);
			XmlElement param = doc.CreateElement("parameters");
			task.AppendChild(param);

			XmlElement item = doc.CreateElement("param");
			param.AppendChild(item);

			XmlAttribute attr_name = doc.CreateAttribute("name");
			attr_name.Value = "Subnetwork";
			item.Attributes.SetNamedItem(attr_name);

			XmlElement sub = doc.CreateElement("item");
			sub.InnerText = Utils.Model.string2ip(values[0]);
			item.AppendChild(sub);

			sub = doc.CreateElement("model");
			sub.InnerText = values[1];
			item.AppendChild(sub);

			sub = doc.CreateElement("manufacturer");
			sub.InnerText = values[2];
			item.AppendChild(sub);

			string arg = doc.InnerXml;
			// Queues the task against the configuration instance named by the page id. The
			// returned action's Id is carried to the discovery page as idTask.
			LogAction la = DataReceiver.addAgentTask(this, "Inspect Access Points", "Task has been assigned by Web UI user", DateTime.Now, this.Cfg.getInstance(this, id), new InspectTask(arg));
			urlRedirect = "SiteDiscovery.aspx?type=inspect&idConf="+ HttpUtility.UrlEncode(HttpUtility.HtmlDecode(this.LabelStoreId.Text)) + 
				"&class=" + HttpUtility.UrlEncode(HttpUtility.HtmlDecode(this.LabelStoreClsName.Text)) +
				"&idTask=" + la.Id;
		}		

		private void btnRunInspect_ServerClick (object sender, System.EventArgs e) {
			Log.write(LogLevel.DEBUG, "Button 'btnRunInspect' was pressed.");
			string url = null;
			try {
				Inspect(out url);
			}
			catch (Exception exc) {
				Log.writeFailed(LogLevel.CRITICAL, "Page failed with the exception : " + exc.ToString());
				txtException.CssClass = "errorsmsg";
				txtException.Text = exc.Message;
				pnlException.Visible = true;
				return;
			}
			// The redirect sits outside the try, so the ThreadAbortException that
			// Response.Redirect raises to end the response is not caught and logged as a page
			// failure.
			Response.Redirect(url);
		}
	}
}
