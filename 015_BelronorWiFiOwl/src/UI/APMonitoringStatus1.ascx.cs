/*
 * Asks whether to start or stop monitoring the access point whose instance id is in the "id" query
 * string, then applies the toggle when the user confirms. On the first request it copies the
 * current license text into the root instance's "License" attribute. It then reads the access
 * point's MonitoringStatus and sets the prompt text. When a quota applies, it compares the number
 * of monitored BasicAccessPoint instances with that quota to word the prompt and decide whether to
 * disable the button. The click handler repeats the access and quota checks, writes
 * MonitoringStatus as "0" or "1", and returns to the configuration explorer.
 */
namespace Belronor.WiFiOwl.UI
{
	using System;
	using System.Web;
	using System.Web.UI;
	using System.Web.UI.HtmlControls;
	using System.Web.UI.WebControls;
	using Belronor.WiFiOwl.Config;
	using Belronor.WiFiOwl.Model;
	using Belronor.WiFiOwl.CommonTools;
	using Attribute = Belronor.WiFiOwl.Config.Attribute;


	public class APMonitoringStatus1 : UserControl
	{
		protected HtmlGenericControl spanText;
		protected HtmlAnchor lnkMoreInformation;
		protected HtmlInputButton btn;
		protected HtmlInputButton btnBack;

		/// <summary>
		/// The cast throws InvalidCastException unless the hosting page derives from GenericPage.
		/// </summary>
		private GenericPage GenPage
		{
			get { return (GenericPage)Page; }
		}

		private void Page_Load(object sender, System.EventArgs e)
		{
			// Runs only on the first request, so the license sync and prompt text are not
			// recomputed when either button posts back.
			if (!IsPostBack)
			{
				writeLicenseIntoDB();

				// Int32.Parse throws if "id" is missing or not numeric.
				int _id = Int32.Parse(Request.QueryString["id"]);
				Instance _ap = GenPage.Cfg.getInstance(GenPage, _id);
				Attributes _apAttrs = _ap.getAttributes(GenPage);

				// Any positive value counts as monitored, not just 1.
				bool _monitoingStatus = Int32.Parse(_apAttrs["MonitoringStatus"].Value) > 0;

				if (_monitoingStatus)
				{
					spanText.InnerText = "Stop monitoring this access point?";
					lnkMoreInformation.Visible = false;
				}
				else
				{
					// A quote of -1 skips the quota check entirely.
					if (Utils.TechSupport.LicenseInf.Quote != -1)
					{
						int _monitoriedAPannotes = getCountOfMonitoriedAP();
						// Example: quote 5 with 3 monitored shows "You have 3 from 5" and leaves
						// the button enabled; with 5 monitored the button is disabled.
						if (Utils.TechSupport.LicenseInf.Quote > _monitoriedAPannotes)
						{
							lnkMoreInformation.Visible = true;
							spanText.InnerText = String.Format("You have {0} from {1} available for monitoring devices. Start monitoring this access point?",_monitoriedAPannotes,Utils.TechSupport.LicenseInf.Quote);
						}
						else
						{
							spanText.InnerText = "You want to monitor more APs than license allows. Either remove monitoring from some AP or increase your license.";
							btn.Disabled = true;
							lnkMoreInformation.Visible = true;
						}
					}
					else
					{
						spanText.InnerText = "Start monitoring this access point?";
						lnkMoreInformation.Visible = false;
					}
				}
				// Users without write access always get a disabled button, whatever the monitoring
				// state.
				if (GenPage.AccessLevel != GenericPage.AccessLevelWrite)
				{
					btn.Disabled = true;
				}
			}
		}

		#region Web Form Designer generated code
		override protected void OnInit(EventArgs e)
		{
			InitializeComponent();
			base.OnInit(e);
		}
		
		private void InitializeComponent()
		{    
			this.btn.ServerClick += new System.EventHandler(this.btn_ServerClick);
			this.btnBack.ServerClick += new System.EventHandler(this.btnBack_ServerClick);
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion

		/// <summary>
		/// Disabling the button only affects the browser, so access is checked again on the server
		/// before any write.
		/// </summary>
		private void btn_ServerClick(object sender, System.EventArgs e)
		{
			if (GenPage.AccessLevel != GenericPage.AccessLevelWrite)
			{
				return;
			}

			int _id = Int32.Parse(Request.QueryString["id"]);
			Instance _ap = GenPage.Cfg.getInstance(GenPage, _id);
			Attributes _apAttrs = _ap.getAttributes(GenPage);

			bool _monitoingStatus = Int32.Parse(_apAttrs["MonitoringStatus"].Value) > 0;
			// The new attribute set carries only MonitoringStatus, the one value being changed.
			Attributes _apAttrsNew = new Attributes(GenPage.Model.ModelClasses["BasicAccessPoint"]);

			if (_monitoingStatus)
			{
				_apAttrsNew.Add(new Attribute(_apAttrsNew.Class.AllMembers["MonitoringStatus"], "0"));
			}
			else
			{
				if (Utils.TechSupport.LicenseInf.Quote != -1)
				{
					int _monitoriedAPannotes = getCountOfMonitoriedAP();
					// The quota may have filled since the prompt was shown. Redirecting with
					// endResponse true ends the request here, skipping the update and redisplaying
					// the prompt.
					if (Utils.TechSupport.LicenseInf.Quote <= _monitoriedAPannotes)
					{
						Response.Redirect(Request.RawUrl, true);
					}
				}

				_apAttrsNew.Add(new Attribute(_apAttrsNew.Class.AllMembers["MonitoringStatus"], "1"));
			}

			bool _isProblemFromModifiableEntity;
			GenPage.Cfg.updateAttributes(GenPage, _ap, _apAttrsNew, out _isProblemFromModifiableEntity);

			Response.Redirect(String.Format("{0}?id={1}",SiteLayout.CfgExplorer,_ap.Id.ToString()), true);
		}

		private void btnBack_ServerClick(object sender, System.EventArgs e)
		{
			int _id = Int32.Parse(Request.QueryString["id"]);
			Response.Redirect(String.Format("{0}?id={1}", SiteLayout.CfgExplorer, _id), true);
		}
		
		/// <summary>
		/// Reads the attributes of every BasicAccessPoint instance on each call and counts those
		/// whose MonitoringStatus is positive.
		/// </summary>
		private int getCountOfMonitoriedAP()
		{
			int _monitoriedAPannotes = 0;
			Instance[] _bapArray = GenPage.Cfg.getClassInstances(GenPage, GenPage.Model.ModelClasses["BasicAccessPoint"], false);
			foreach (Instance _bap in _bapArray)
			{
				Attributes _bapAttrs = _bap.getAttributes(GenPage);
				bool _monitoingStatus = Int32.Parse(_bapAttrs["MonitoringStatus"].Value) > 0;
				if (_monitoingStatus)
				{
					_monitoriedAPannotes++;
				}
			}
			return _monitoriedAPannotes;
		}

		/// <summary>
		/// Failures are logged and swallowed so a license problem never stops the prompt from
		/// rendering.
		/// </summary>
		private void writeLicenseIntoDB()
		{
			try
			{
				Instance _root = GenPage.Cfg.getRootInstance(GenPage);
				Attributes _rootAttrs = _root.getAttributes(GenPage);
				// An invalid license compares as an empty string, so the stored value is rewritten
				// whenever it is not empty.
				string _license = Utils.TechSupport.LicenseValid ? Utils.TechSupport.LicenseText : String.Empty;

				if (_rootAttrs["License"].Value != _license)
				{
					Log.writeStart(LogLevel.Debug, "Updating license in DB");

					if (_license == String.Empty)
					{
						Log.write(LogLevel.Warning, "License is invalid.");
					}

					_rootAttrs = new Attributes(GenPage.Model.RootObject.Class);
					_rootAttrs.setValue("License", Utils.TechSupport.LicenseText);
					bool isProblemFromModifiableEntity = false;
					GenPage.Cfg.updateAttributes(GenPage, _root, _rootAttrs, out isProblemFromModifiableEntity);
					Log.writeOk(LogLevel.Debug, "Updating license in DB");
				}
			}
			catch (Exception ex)
			{
				Log.writeException(LogLevel.Error, ex);
			}
		}
	}
}
