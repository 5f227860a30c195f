/*
 * Shows a map of Wi-Fi clients against access points, where each checkbox says whether one access
 * point is measured for one client, and writes changes straight back to the model. The mode
 * parameter picks which side forms the outer rows; each outer row is followed by one row per
 * instance of the other side, each with its checkbox. A checked box means the access point is
 * absent from the client's ExcludedFromBandwidthMeasurementAccessPoints references. Rows are
 * rebuilt in Page_Load on every request so the checkbox and select-all handlers that fire later
 * can find the controls. Failures in loading, toggling and select-all are shown in pnlException.
 */
namespace Belronor.WiFiOwl.UI.Cfg
{
	using System;
	using System.Collections;
	using System.Data;
	using System.Web;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
	using Belronor.WiFiOwl.CommonTools;
	using Belronor.WiFiOwl.Utils;
	using Belronor.WiFiOwl.Config;
	using Belronor.WiFiOwl.Model;
	using Controller;
	
	/// <summary>
	/// Summary description for Ap2WcAssoc.
	/// </summary>
	public class Ap2WcAssoc : GenericPage
	{
		protected Label Label1;
		protected TextBox txtException;
		protected Panel pnlException;
		protected HtmlGenericControl divBtn;
		protected HtmlInputButton ButtonBack;
		protected HtmlInputButton ButtonSelectAll;
		protected HtmlInputButton ButtonUnSelectAll;
		protected HtmlGenericControl divTable;
		protected HtmlTable tblData;
		protected HtmlInputHidden hScroll;
		protected Label lblCaption;
		protected HtmlInputHidden hToInstsCount;
		protected HtmlInputHidden hFromInstsCount;
		protected HtmlInputHidden hActiveFromRowIndex;
		protected Label lblFromTitle;
		protected Label lblToTitle;

		/// <summary>
		/// activeFromId is the page's id. The index of the from row with that id goes to
		/// hActiveFromRowIndex on first load and is cleared on postback; the field is left
		/// unchanged if no from instance matches.
		/// </summary>
		private void _fillTable(Instance[] from, int activeFromId, Instance[] to)
		{
			for(int i = 0; i < from.Length; i++) {
				if (from[i].Id == activeFromId) {
					if (!IsPostBack) {
						hActiveFromRowIndex.Value = i.ToString();
					}
					else {
						hActiveFromRowIndex.Value = "";
					}
				}

				#region table row with From info and place for picking To instances displaying
				HtmlTableRow _rowFrom = new HtmlTableRow();
				tblData.Rows.Add(_rowFrom);
				HtmlTableCell _cellFrom = new HtmlTableCell();
				_rowFrom.Cells.Add(_cellFrom);
				_cellFrom.Attributes.Add("width", "40%");
				Attributes _lFromAttributes = Cfg.getAttributes(this, from[i]);
				_cellFrom.InnerText = _lFromAttributes.DisplayAs; 

				HtmlTableCell _cellPick = new HtmlTableCell();
				_rowFrom.Cells.Add(_cellPick);
				Image _imgPick = new Image();
				_cellPick.Controls.Add(_imgPick);
				_imgPick.ID = "ImgPick_" + i.ToString();
				// The pick image passes its row index and the to count to the ShowAP script; for
				// example, row 2 with 5 to instances renders ShowAP(2, 5);.
				_imgPick.Attributes.Add("onclick", String.Format("ShowAP({0}, {1});", i, to.Length));
				_imgPick.Style.Add("cursor", "hand");
				
				HtmlTableCell _cellCaption = new HtmlTableCell();
				_rowFrom.Cells.Add(_cellCaption);
				_cellCaption.InnerHtml = "&nbsp;";
				_cellCaption.Attributes.Add("width", "40%");
				HtmlTableCell _cellButton = new HtmlTableCell();
				_rowFrom.Cells.Add(_cellButton);
				_cellButton.InnerHtml = "&nbsp;";
				_cellButton.Attributes.Add("width", "20%");
				HtmlInputHidden hStatus = new HtmlInputHidden();
				_cellCaption.Controls.Add(hStatus);
				// DoWithAllReferences reads Status_i back. Its default of "false" is set only on
				// first load, so a value posted back is not overwritten.
				hStatus.ID = "Status_" + i;
				if (!IsPostBack)
					hStatus.Value = "false";
				#endregion
				#region table rows with To instances and 'excluded' checkboxxes
				for(int j = 0; j < to.Length; j++) {
					HtmlTableRow _rowTo = new HtmlTableRow();
					tblData.Rows.Add(_rowTo);
					HtmlTableCell _cellFromShift = new HtmlTableCell();
					_rowTo.Cells.Add(_cellFromShift);
					_cellFromShift.InnerHtml = "&nbsp;";
					_cellFromShift.ColSpan = 2;

					//column with To instances
					HtmlTableCell _cellTo = new HtmlTableCell();
					_rowTo.Cells.Add(_cellTo);
					//column with 'exclude' checkbox
					HtmlTableCell _cellCheck = new HtmlTableCell();
					_rowTo.Cells.Add(_cellCheck);
					Attributes _attrs = Cfg.getAttributes(this, to[j]);
					HtmlAnchor a = new HtmlAnchor();
					_cellTo.Controls.Add(a);
					a.HRef = SiteLayout.CfgExplorer + "?id=" + to[j].Id.ToString();
					a.InnerText = _attrs.DisplayAs;
					CheckBox _cb = new CheckBox();
					_cellCheck.Controls.Add(_cb);

					// In ap2wc mode the to side holds clients and the from side holds access
					// points; in wc2ap it is the reverse, so these two lines yield one client and
					// one access point.
					Instance _wc = m_mode == Mode.ap2wc ? to[j] : from[i];
					Instance _ap = m_mode == Mode.wc2ap ? to[j] : from[i];

					// The ID puts the client id first and the access point id second in either
					// mode; for example, client 12 and access point 7 give checkbox_12_7.
					// ch_CheckedChanged and DoWithAllReferences depend on that order.
					_cb.ID = "checkbox_" + _wc.Id.ToString() + "_" + _ap.Id.ToString();
					// The initial state comes from the model only on first load; on postbacks the
					// posted checkbox state is kept.
					if (!IsPostBack) {
						Instance[] apExcluded = Cfg.getMemberInstances(this, _wc, ExcludedMember);
						bool isExcluded = false;
						// The scan stops at the first excluded access point that matches.
						for(int k = 0; !isExcluded && k < apExcluded.Length; k ++) {
							if (_ap.Id == apExcluded[k].Id) {
								isExcluded = true;
							}
						}
						_cb.Checked = !isExcluded;
					}
					_cb.Text = "";
					// Each toggle posts back at once and is saved by ch_CheckedChanged. The
					// handler is attached on every build because the controls are created anew on
					// each request.
					_cb.AutoPostBack = true;
					_cb.CssClass = "checkbox";
					_cb.CheckedChanged += new EventHandler(ch_CheckedChanged);
					_cb.Enabled = IsRightsOKforWrite();
				}
				#endregion
			}
			HtmlTableRow _space = new HtmlTableRow();
			tblData.Rows.Add(_space);
		}
		#region Mode member, ExcludedMember property, and SWITCH constants

		/// <summary>
		/// Used when the request carries no mode parameter.
		/// </summary>
		private Mode m_mode = Mode.wc2ap;

		private ModelMember ExcludedMember
		{
			get
			{
				// Looked up once per page object and then reused from m_excludedMember.
				if ( m_excludedMember == null) {
					m_excludedMember = Model.ModelClasses["WiFiClient"].AllMembersEx["ExcludedFromBandwidthMeasurementAccessPoints"];
				}

				return m_excludedMember;
			}
		}

		private ModelMember m_excludedMember = null;
		#endregion

		public const string P_id = "id";
		public const string P_mode = "mode";

		private const string ACCESSPOINT = "Access Point";
		private const string WIFICLIENT = "Wi-Fi Client";

		/// <summary>
		/// These values equal the Mode enum names, which lets Page_Load turn the mode parameter
		/// into a Mode with Enum.Parse. They must match in case.
		/// </summary>
		public const string P_mode_ap2wc = "ap2wc";
		public const string P_mode_wc2ap = "wc2ap";

		private enum Mode {ap2wc, wc2ap}

		private void Page_Load(object sender, System.EventArgs e)
		{
			int nTraceLevel;
			Log.writeStart(out nTraceLevel, LogLevel.Events, "Start Page loading...");

			try {
				// Request.Params includes both query string and form values. A missing id stops
				// loading and is reported through the exception panel.
				if (Request.Params[P_id] == null) {
					throw new PageParameterMissingException("id of the instance", P_id);
				}
				if (Request.Params[P_mode] != null) {
					// An unknown mode value makes Enum.Parse throw, and the catch below handles
					// it.
					m_mode = (Mode)Enum.Parse(typeof(Mode), Request.Params[P_mode]);
				}

				if (m_mode == Mode.wc2ap) {
					lblCaption.Text = String.Format("{0}s - {1}s Associations MAP", WIFICLIENT, ACCESSPOINT);
				}
				else {
					lblCaption.Text = String.Format("{0}s - {1}s Associations MAP", ACCESSPOINT, WIFICLIENT);
				}
				int nInstanceId = Convert.ToInt32(Request.Params[P_id]);
				Instance instance = Cfg.getInstance(this, nInstanceId);
				Instance owner = instance.getOwner(this);
				// Access points come from the owner of the requested instance, while clients are
				// the instances getClassInstances returns for the WiFiClient class.
				Instance[] displayAps = _getAps(owner);
				Instance[] displayWC = _getClients();
				// The from and to counts are placed in hidden fields next to the table.
				hFromInstsCount.Value = ((m_mode == Mode.ap2wc) ? displayAps : displayWC).Length.ToString();
				hToInstsCount.Value = ((m_mode == Mode.ap2wc) ? displayWC : displayAps).Length.ToString();

				if (m_mode == Mode.ap2wc) {
					_fillTable(displayAps, nInstanceId, displayWC);
				}
				else {
					_fillTable(displayWC, nInstanceId, displayAps);
				}

				lblFromTitle.Text = (m_mode == Mode.ap2wc) ? ACCESSPOINT  : WIFICLIENT;
				lblToTitle.Text = (m_mode == Mode.wc2ap) ? ACCESSPOINT : WIFICLIENT;
			}
			catch( Exception ex ) {
				Log.writeFailed(LogLevel.Error, "Page failed with the exception : " + ex.ToString());
				txtException.CssClass = "errorsmsg";
				txtException.Text = ex.Message;
				pnlException.Visible = true;
				// Returning here skips the closing log entry, so a failed load logs only the
				// failure line.
				return;
			}

			Log.writeOk(nTraceLevel, LogLevel.Events, "End Page loading.");
		}

		private bool IsRightsOKforWrite()
		{
			if (AccessLevel == AccessLevelWrite) {
				return true;
			}
			return false;
		}
	
		private void ch_CheckedChanged(object sender, System.EventArgs e)
		{
			Log.write(LogLevel.Events, "'" + "ch_CheckedChanged" + "' event was occurred (sender.id = " + ((CheckBox)sender).ID + ").");
			try {
				CheckBox cb = (CheckBox) sender;
				if (cb == null) {
					return;
				}
				// Without write rights the box is flipped back, so the page keeps showing the
				// stored state and nothing is saved.
				if (!IsRightsOKforWrite()) {
					cb.Checked = !cb.Checked;
					return;
				}

				string that = cb.ID;
				// For an ID such as checkbox_12_7, part 1 is the client id and part 2 is the
				// access point id.
				string[] sIds = that.Split('_');
				int nWCId = Convert.ToInt32(sIds[1]);
				int nAPId = Convert.ToInt32(sIds[2]);
				DoWithReference(nWCId, nAPId, cb.Checked);
			}
			catch( Exception ex ) {
				Log.writeFailed(LogLevel.Error, "Page failed with the exception : " + ex.ToString());
				txtException.CssClass = "errorsmsg";
				txtException.Text = ex.Message;
				pnlException.Visible = true;
			}
		}

		/// <summary>
		/// isSet false means the box was cleared, so the access point is added to the client's
		/// exclusions; true removes it from them.
		/// </summary>
		private void DoWithReference(int wcId, int apId, bool isSet)
		{
			Instance _wc = Cfg.getInstance(this, wcId);
			Instance _ap = Cfg.getInstance(this, apId);

			if (isSet == false )
				Cfg.addReference(this, _wc, ExcludedMember, _ap);
			else
				Cfg.removeReferences(this, _wc, ExcludedMember, new Instance[] { _ap });
		}

		/// <summary>
		/// Rebuilds both lists the same way Page_Load does, so index i lines up with the Status_i
		/// field and with the checkbox names made in _fillTable. From rows whose status field holds
		/// "true" are skipped. In the rest, only boxes whose state differs from isSet are written
		/// to the model and then updated, so pairs already in the wanted state cause no model
		/// calls.
		/// </summary>
		private void DoWithAllReferences(bool isSet)
		{
			int nInstanceId = Convert.ToInt32(Request.Params[P_id]);
			Instance instance = Cfg.getInstance(this, nInstanceId);
			Instance owner = instance.getOwner(this);
			Instance[] _aps = _getAps(owner);
			Instance[] _wc = _getClients();
			Instance[] displayFromInsts = (m_mode == Mode.ap2wc) ? _aps : _wc;
			Instance[] displayToInsts = (m_mode == Mode.wc2ap) ? _aps : _wc;
			for(int i = 0; i < displayFromInsts.Length; i ++) {
				HtmlInputHidden _status = FindControl("Status_" + i.ToString()) as HtmlInputHidden;
				if ( _status.Value != "true" ) {
					for(int j = 0; j < displayToInsts.Length; j ++) {
						Instance _wc1 = (m_mode == Mode.ap2wc) ? displayToInsts[j] : displayFromInsts[i];
						Instance _ap1 = (m_mode == Mode.wc2ap) ? displayToInsts[j] : displayFromInsts[i];
						string name = "checkbox_" + _wc1.Id.ToString() + "_" + _ap1.Id.ToString();
						CheckBox _cb = (CheckBox)FindControl(name);
						if (_cb != null && _cb.Checked != isSet) {
							DoWithReference(_wc1.Id, _ap1.Id, isSet);
							_cb.Checked = isSet;
						}
					}
				}
			}
		}

		private void ButtonSelectAll_ServerClick(object sender, System.EventArgs e)
		{
			Log.write(LogLevel.Events, "Button 'ButtonSelectAll' was pressed.");
			try {
				DoWithAllReferences( true );
			}
			catch(Exception ex) {
				Log.writeFailed(LogLevel.Error, "Page failed with the exception : " + ex.ToString());
				txtException.CssClass = "errorsmsg";
				txtException.Text = ex.Message;
				pnlException.Visible = true;
			}
		}

		private void ButtonUnSelectAll_ServerClick(object sender, System.EventArgs e)
		{
			Log.write(LogLevel.Events, "Button 'ButtonUnSelectAll' was pressed.");
			try {
				DoWithAllReferences( false );
			}
			catch(Exception ex) {
				Log.writeFailed(LogLevel.Error, "Page failed with the exception : " + ex.ToString());
				txtException.CssClass = "errorsmsg";
				txtException.Text = ex.Message;
				pnlException.Visible = true;
			}
		}

		private void ButtonBack_ServerClick(object sender, System.EventArgs e)
		{
			Log.write(LogLevel.Events, "Button 'ButtonBack' was pressed.");
			Log.write(LogLevel.Events, "Redirect -> " + SiteLayout.CfgExplorer + "?id=" + Request.QueryString[P_id]);
			// Returns to the explorer for the same id taken from the query string.
			Response.Redirect(SiteLayout.CfgExplorer + "?id=" + Request.QueryString[P_id]);
		}

		private Instance[] _getClients()
		{
			return Cfg.getClassInstances(this, Model.ModelClasses["WiFiClient"], true);
		}

		/// <summary>
		/// Asks ModelMethods.value for a table of access points under the owner, using the type and
		/// id entries. Each idAp value becomes an Instance in row order, and an empty table gives
		/// an empty array.
		/// </summary>
		private Instance[] _getAps(Instance instOwner)
		{
			Hashtable htbResAttrs = new Hashtable();
			htbResAttrs["type"] = "accessPointsListToBuildBings";
			htbResAttrs[P_id] = instOwner.Id; 

			DataTable dtAps = (DataTable)ModelMethods.value(this, htbResAttrs);

			Instance[] arrRetVal = new Instance[dtAps.Rows.Count];

			for (int i = 0;i < dtAps.Rows.Count;++i) {
				int nInstanceId = (int)dtAps.Rows[i]["idAp"];
				Instance instance = Cfg.getInstance(this, nInstanceId);
				arrRetVal[i] = instance;
			}
			return arrRetVal;
		}

		#region Web Form Designer generated code
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.ButtonBack.ServerClick += new EventHandler(this.ButtonBack_ServerClick);
			this.ButtonSelectAll.ServerClick += new EventHandler(this.ButtonSelectAll_ServerClick);
			this.ButtonUnSelectAll.ServerClick += new EventHandler(this.ButtonUnSelectAll_ServerClick);
			this.Load += new EventHandler(this.Page_Load);
		}
		#endregion
	}
}
