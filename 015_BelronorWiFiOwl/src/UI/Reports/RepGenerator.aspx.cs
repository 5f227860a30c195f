/*
 * Shows a generated report and its action links for the report context held by the base page. On
 * load it sets client script hooks and the breadcrumb, and stores in a hidden field a
 * RepParam.aspx url that repeats every query value. On PreRender, which runs after postback event
 * handlers, it builds the schedule, save-results and save-as-report links, records the run, and
 * renders the report HTML. The generate button reads the parameter values or error left in session
 * under "ReportParameters" and redirects back to this page with those values in the url. Any
 * exception in these handlers goes to OnException, which logs it and shows its message in
 * pnlException.
 */
namespace Belronor.WiFiOwl.UI.Reports
{
	using System;
	using System.Collections.Specialized;
	using System.Drawing.Text;
	using System.Drawing.Drawing2D;
	using System.Web;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
	using System.Web.UI;
	using System.Security.Principal;
	using System.ComponentModel;
	
	using Belronor.WiFiOwl.CommonTools;
	using Belronor.WiFiOwl.UI.CommonCtrls;
	using Belronor.WiFiOwl.Rules;
	using Belronor.WiFiOwl.Utils;
	using Belronor.WiFiOwl.RepEngine;
	using Belronor.WiFiOwl.RepEngine.Templates;
	using Belronor.WiFiOwl.RepEngine.Templates.Parameters;

	/// <summary>
	/// Summary description for RepGenerator.
	/// </summary>
	public class RepGenerator : ReportContextBoundPage
	{
		#region - Web controls -
		/// <summary>
		/// prepareActionsFacility looks these anchors up again with FindControl into locals of the
		/// same names.
		/// </summary>
		protected System.Web.UI.HtmlControls.HtmlAnchor btnActionFacilitySaveResults;
		protected System.Web.UI.HtmlControls.HtmlAnchor btnActionFacilitySaveResultsCsv;
		protected System.Web.UI.HtmlControls.HtmlAnchor btnActionFacilitySaveResultsDoc;
		protected System.Web.UI.HtmlControls.HtmlAnchor btnActionFacilitySaveResultsEmail;
		protected System.Web.UI.HtmlControls.HtmlAnchor btnActionFacilitySave;
		protected System.Web.UI.HtmlControls.HtmlAnchor btnActionFacilityAddToTheSchedule;
		protected System.Web.UI.HtmlControls.HtmlAnchor btnActionFacilityPrint;
		protected System.Web.UI.HtmlControls.HtmlAnchor btnActionFacilityTryAgain;
		/// <summary>
		/// Receives the rendered report HTML during PreRender.
		/// </summary>
		protected System.Web.UI.HtmlControls.HtmlGenericControl spanReport;
		protected System.Web.UI.HtmlControls.HtmlInputButton ButtonGenerateEx;
		protected System.Web.UI.WebControls.TextBox txtException;
		protected System.Web.UI.WebControls.Panel pnlException;
		protected System.Web.UI.HtmlControls.HtmlTableCell tdFrame;
		protected System.Web.UI.HtmlControls.HtmlGenericControl iRepPar;
		protected System.Web.UI.HtmlControls.HtmlInputHidden hParamStyle;
		/// <summary>
		/// Carries the parameter frame url built in Page_Load to client script.
		/// </summary>
		protected System.Web.UI.HtmlControls.HtmlInputHidden hUrlRepPar;
		#endregion
		#region Web Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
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
			this.ButtonGenerateEx.ServerClick += new System.EventHandler(this.ButtonGenerateEx_ServerClick);
			this.Load += new EventHandler(this.Page_Load);
			this.PreRender += new System.EventHandler(this.Page_PreRender);
		}
		#endregion

		#region Events ----
		private void Page_Load(object sender, System.EventArgs e)
		{
			int traceID;
			Log.writeStart(out traceID, LogLevel.Info, "Start Page loading...");

			try
			{
				// The server click posts back only when the client function RunOnClick returns
				// true.
				ButtonGenerateEx.Attributes.Add("onclick", "return RunOnClick();");
				iRepPar.Attributes.Add("OnLoad", "OnLoadFrame()");
				// Reset to "none" on every load, postbacks included.
				hParamStyle.Value="none";
				IRTCategory cat = this.RepCtx.Category;
				ReportPath ctrlReportPath=(ReportPath)FindControl("ReportPath");
				ctrlReportPath.Model=Model;
				ctrlReportPath.Path=cat.Path;

				// Rebuilds the query string with keys and values re-encoded, e.g. "?a=1&b=x y"
				// gives "RepParam.aspx?a=1&b=x+y". An empty query leaves just "RepParam.aspx?".
				string urlparams="?";
				NameValueCollection nvc = this.Request.QueryString;
				for (int i=0; i<nvc.Count;i++)
				{
					string name=nvc.GetKey(i);
					// For a repeated key NameValueCollection returns the values joined by commas,
					// so "id=1&id=2" passes on a single id value with an encoded comma.
					string val=nvc[i];
					if(urlparams!="?")
						urlparams+="&";
					urlparams += HttpUtility.UrlEncode(name) + "=" + HttpUtility.UrlEncode(val);
				}
				hUrlRepPar.Value="RepParam.aspx"+urlparams;
			}
			catch(Exception ex)
			{
				OnException(ex);
			}
			Log.writeOk(traceID, LogLevel.Info, "End Page loading.");
		}

		private void Page_PreRender(object sender, System.EventArgs e)
		{
			int traceID;
			Log.writeStart(out traceID, LogLevel.Info, "Start Page prerender...");
			try
			{
				pageIdentify ctrlPId=(pageIdentify)FindControl("pId");
				// The page identifier is the template id prefixed with "R_".
				ctrlPId.PageID="R_"+RepCtx.ReportTemplate.Id;

				prepareActionsFacility();
				// Records the run under the catId from the query.
				RepCtx.addToRecentlyRunList(Request.QueryString[P_catId]);

				// Rendering happens last, after the action links are prepared.
				spanReport.InnerHtml= renderHtml();
			}
			catch(Exception ex)
			{
				OnException(ex);
			}
			Log.writeOk(traceID, LogLevel.Info, "End Page prerender");
		}

		/// <summary>
		/// Only the message is shown to the user; the full exception text, stack included, goes to
		/// the log.
		/// </summary>
		private void OnException(Exception ex)
		{
			Log.writeFailed(LogLevel.Error, "Page failed with the exception : " + ex.ToString());
			pnlException.Visible=true;
			this.txtException.Text= ex.Message;
		}


		private void prepareActionsFacility()
		{
			HtmlAnchor
				btnActionFacilitySaveResults=(HtmlAnchor)FindControl("btnActionFacilitySaveResults"),
				btnActionFacilitySaveResultsCsv=(HtmlAnchor)FindControl("btnActionFacilitySaveResultsCsv"),
				btnActionFacilitySaveResultsDoc=(HtmlAnchor)FindControl("btnActionFacilitySaveResultsDoc"),
				btnActionFacilitySaveResultsEmail=(HtmlAnchor)FindControl("btnActionFacilitySaveResultsEmail"),
				btnActionFacilityAddToTheSchedule=(HtmlAnchor)FindControl("btnActionFacilityAddToTheSchedule"),
				btnActionFacilitySave=(HtmlAnchor)FindControl("btnActionFacilitySave"),
				btnActionFacilityTryAgain=(HtmlAnchor)FindControl("btnActionFacilityTryAgain"),
				btnActionFacilityPrint=(HtmlAnchor)FindControl("btnActionFacilityPrint");

			// The same catId is reused in the schedule and save-results urls.
			string catId=Request.QueryString[P_catId];

			#region Add report to the schedule
			Url urlAddToTheSchedule=new Url(SiteLayout.SchTaskProp);
			urlAddToTheSchedule["cat"]=ScheduledTasks.ScheduledTaskCategory.ReportGeneration.GetHashCode();
			urlAddToTheSchedule["mode"]="addFromReport";
			urlAddToTheSchedule[P_catId]=catId;
			urlAddToTheSchedule[P_rtId]=RepCtx.ReportTemplate.Id;
			// Each url carries the current parameter values so the target page can reproduce this
			// report.
			RepCtx.ParametersValues.addToUrl(urlAddToTheSchedule);
			btnActionFacilityAddToTheSchedule.HRef=urlAddToTheSchedule.build();
			#endregion
			#region Save results
			Url urlSaveResults=new Url(SiteLayout.RepSavedResults);
			urlSaveResults["act"]="add";
			// Backslashes and single quotes in the id are escaped before it is added to the url.
			urlSaveResults[P_rtId]=RepCtx.ReportTemplate.Id.Replace("\\", "\\\\").Replace("'", "\\'");
			urlSaveResults[P_catId]=catId;
			RepCtx.ParametersValues.addToUrl(urlSaveResults);

			// plain
			urlSaveResults["mode"]="plain";
			// One Url object serves all four links: only "mode" changes before each build. The
			// first argument is the current time in the pattern dd-MM-yyyy_HH-mm-ss, and the url
			// is encoded to stay inside the quoted script argument.
			btnActionFacilitySaveResults.HRef=string.Format(
				"javascript:OnNewResults('{0}', '{1}')", 
				DateTime.Now.ToString("dd-MM-yyyy_HH-mm-ss"),
				HttpUtility.UrlEncode(urlSaveResults.build()));
			// csv
			urlSaveResults["mode"]="csv";
			btnActionFacilitySaveResultsCsv.HRef=string.Format(
				"javascript:OnNewResultsCsv('{0}', '{1}')", 
				DateTime.Now.ToString("dd-MM-yyyy_HH-mm-ss"),
				HttpUtility.UrlEncode(urlSaveResults.build()));
			// doc
			urlSaveResults["mode"]="doc";
			btnActionFacilitySaveResultsDoc.HRef=string.Format(
				"javascript:OnNewResultsDoc('{0}', '{1}')", 
				DateTime.Now.ToString("dd-MM-yyyy_HH-mm-ss"),
				HttpUtility.UrlEncode(urlSaveResults.build()));
			// email
			urlSaveResults["mode"]="email";
			btnActionFacilitySaveResultsEmail.HRef=string.Format(
				"javascript:OnNewResultsEmail('{0}', '{1}')", 
				DateTime.Now.ToString("dd-MM-yyyy_HH-mm-ss"),
				HttpUtility.UrlEncode(urlSaveResults.build()));

			#endregion
			#region Add to Reports
			Url url=new Url(SiteLayout.Reports);
			url["act"]="add";
			url[P_rtId]=RepCtx.ReportTemplate.Id;
			url[P_catId]=Request.QueryString[P_catId];
			RepCtx.ParametersValues.addToUrl(url);
			// The title is escaped for a single-quoted script argument, e.g. It's becomes It\'s.
			btnActionFacilitySave.HRef=string.Format("javascript:saveAsReport('{0}', '{1}');", 
				RepCtx.ReportTemplate.Title.Replace("\\", "\\\\").Replace("'", "\\'"),
				HttpUtility.UrlEncode(url.build()));
			// The save link is shown only when the category considers the template visible.
			if(RepCtx.Category.isReportVisible(RepCtx.ReportTemplate))
			{
				btnActionFacilitySave.Visible=true;
			}
			else
			{
				btnActionFacilitySave.Visible=false;
			}
			#endregion
			btnActionFacilityTryAgain.HRef="javascript:TryAgain()";
			btnActionFacilityPrint.HRef="javascript:Print()";

			// At AccessLevel 0 every save and schedule link is disabled and its target cleared;
			// the try-again and print links stay active.
			if(this.AccessLevel==0) {
				btnActionFacilitySaveResults.Disabled=true;
				btnActionFacilitySaveResults.HRef="";
				btnActionFacilitySaveResultsCsv.Disabled=true;
				btnActionFacilitySaveResultsCsv.HRef="";
				btnActionFacilitySaveResultsDoc.Disabled=true;
				btnActionFacilitySaveResultsDoc.HRef="";
				btnActionFacilitySaveResultsEmail.Disabled=true;
				btnActionFacilitySaveResultsEmail.HRef="";
				btnActionFacilityAddToTheSchedule.Disabled=true;
				btnActionFacilityAddToTheSchedule.HRef="";
				btnActionFacilitySave.Disabled=true;
				btnActionFacilitySave.HRef="";
			}
		}

		private void btnActionFacilitySave_Click(object sender, System.EventArgs e)
		{
			Log.write(LogLevel.Info,"Button 'btnActionFacilitySave' was pressed.");
			try
			{
				// Builds the same save-as-report url as the anchor in prepareActionsFacility and
				// navigates there server-side.
				Url url=new Url(SiteLayout.Reports);
				url["act"]="add";
				url[P_rtId]=RepCtx.ReportTemplate.Id;
				url[P_catId]=Request.QueryString[P_catId];
				RepCtx.ParametersValues.addToUrl(url);
				Log.write(LogLevel.Info,"Redirect -> " + url.build());
				Response.Redirect(url.build());
			}
			catch(Exception ex)
			{
				OnException(ex);
			}
		}


		private void ButtonGenerateEx_ServerClick(object sender, System.EventArgs e)
		{
			Log.write(LogLevel.Info,"Button 'ButtonGenerateEx' was pressed.");
			try
			{
				// Both session keys are cleared on every path, so each stored result is used by
				// one click only.
				ParametersValuesCollection pvc=(ParametersValuesCollection)Session["ReportParameters"];
				if(pvc==null)
				{
					Exception ex=(Exception)Session["ReportParametersException"];
					if(ex!=null)
					{
						Session["ReportParametersException"]=null;
						Session["ReportParameters"]=null;
						// The stored exception is rethrown here and reaches the user through the
						// catch below.
						throw ex;
					}
					else
					{
						Session["ReportParametersException"]=null;
						Session["ReportParameters"]=null;
						throw new Exception("Unknown error.");
					}
				}
				Session["ReportParametersException"]=null;
				Session["ReportParameters"]=null;

				Url url=null;
				url=new Url(SiteLayout.RepGenerator);
				// The target url starts with the parameter values, then the template id, and the
				// catId only when the request has one.
				pvc.addToUrl(url);
				url[P_rtId]=RepCtx.ReportTemplate.Id;
				
				// Request.Params searches query, form, cookies and server variables, so a posted
				// catId is found too.
				string catId=Request.Params[P_catId];
				if(catId!=null)
					url[P_catId]=catId;

				Log.write(LogLevel.Info,"Redirect -> " + url.build());
				Response.Redirect(url.build());
			}
			catch(Exception ex)
			{
				OnException(ex);
			}
		}		
		#endregion
	}
}
