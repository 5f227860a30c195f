/*
 * Lists the scheduled tasks of one category in a sortable grid, with links to switch category and
 * to add a task. Page_Load reads the category from the query string, adds a link for each category
 * with its task count, and fills the grid from _getTasks on the first request. _getTasks turns
 * each task into display strings and caches the table in view state, so a sort postback re-sorts
 * that cached table instead of reading the tasks again. Report-generation tasks are checked for
 * their report link and referenced ids, and a failure marks only that row invalid.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Globalization;

using Belronor.WiFiOwl.Config;
using Belronor.WiFiOwl.CommonTools;
using Belronor.WiFiOwl.ScheduledTasks;
using Belronor.WiFiOwl.Utils;

namespace Belronor.WiFiOwl.UI.SchTasks
{
	public class SchTasksExplorer : RegularPage
	{
		#region Declarations

		/// <summary>
		/// Joins the category number and the encoded task name in the CatName column, giving the
		/// category number, then '!', then the encoded name.
		/// </summary>
		const char chSplitter = '!'; //keep it unique
		const string VS_tasks = "VS_tasks"; //view state for each dynamic page instance

		const string P_cat = "cat";

		/// <summary>
		/// Used when the query string has no "cat" value; Page_Load overwrites it otherwise.
		/// </summary>
		ScheduledTaskCategory m_cat = ScheduledTaskCategory.ReportGeneration;

		protected System.Web.UI.WebControls.Panel pnlException;
		protected System.Web.UI.WebControls.TextBox txtException;
		protected System.Web.UI.HtmlControls.HtmlGenericControl ulCats;
		protected System.Web.UI.WebControls.DataGrid dgridTasks;
		protected System.Web.UI.HtmlControls.HtmlAnchor hrefAddNew;
		protected System.Web.UI.WebControls.Label lblCategory;

		#endregion

		#region Own members

		/// <summary>
		/// Counts the tasks in cat by opening and disposing a collection, then appends a list item
		/// that links back to this page with cat in the query string; the current category is shown
		/// bold.
		/// </summary>
		private void _addCategoryToList(ScheduledTaskCategory cat)
		{
			ScheduledTaskCollection stasks = new ScheduledTaskCollection(cat);
			int nStasks = stasks.Count;
			stasks.Dispose();

			Url url = new Url(SiteLayout.SchTasksExplorer);
			url[P_cat] = (int)cat;

			HtmlGenericControl li = new HtmlGenericControl("li");
			HtmlAnchor a = new HtmlAnchor();
			a.HRef = url.build();
			a.InnerHtml = "<nobr>" + ScheduledTask.getCategoryTitle(cat) + String.Format(" ({0}) </nobr>", nStasks.ToString());

			if (cat == m_cat)
				a.Style.Add("font-weight", "bold");

			li.Controls.Add(a);
			ulCats.Controls.Add(li);
		}

		/// <summary>
		/// If view state already holds a table, that first snapshot is returned, so sorting on
		/// postback sees the same rows; otherwise one row is built per task of m_cat.
		/// </summary>
		private DataTable _getTasks()
		{
			if (ViewState[VS_tasks] != null)
				return ViewState[VS_tasks] as DataTable;

			DataTable dt = new DataTable();
			DataColumnCollection dcs = dt.Columns;
			// The string columns hold display text, while dtNext and dtLast keep the raw times, so
			// a sort expression naming them orders rows by time rather than by text.
			dcs.AddRange(new DataColumn[] {
							  new DataColumn("Name", typeof(string)),
							  new DataColumn("CatName", typeof(string)),
							  new DataColumn("Schedule", typeof(string)),
							  new DataColumn("NextRunTime", typeof(string)),
							  new DataColumn("LastRunTime", typeof(string)),
							  
							  new DataColumn("dtNext", typeof(DateTime)), //keep these 3 out of rest
							  new DataColumn("dtLast", typeof(DateTime)),
							  
							  new DataColumn("results_url", typeof(string)), //to report template
							  new DataColumn("status", typeof(string)),
							  new DataColumn("taskStatus", typeof(string))
						  });

			//--
			ScheduledTaskCollection stasksRep = new ScheduledTaskCollection(m_cat);
			foreach (ScheduledTask stask in stasksRep)
			{
				bool bOk = true;

				DataRow dr = dt.NewRow();
				// The name is URL-encoded, then HTML-encoded, for use as a value, while Name holds
				// the decoded form; for example "a b" becomes "a+b" here.
				dr["CatName"] = m_cat.GetHashCode().ToString() + chSplitter + HttpUtility.HtmlEncode(HttpUtility.UrlEncode(stask.Name));
				dr["Name"] = HttpUtility.HtmlEncode(HttpUtility.UrlDecode(stask.Name));

				DateTime dtNext = stask.Task.NextRunTime;
				dr["dtNext"] = dtNext;
				// DateTime.MinValue means no run time and shows as an encoded "<never>"; other
				// times use the invariant culture, so every user sees the same format.
				dr["NextRunTime"] = dtNext == DateTime.MinValue ? HttpUtility.HtmlEncode("<never>") : dtNext.ToString(CultureInfo.InvariantCulture);

				DateTime dtLast = stask.Task.LastRunTime;
				dr["dtLast"] = dtLast;
				dr["LastRunTime"] = dtLast == DateTime.MinValue ? HttpUtility.HtmlEncode("<never>") : dtLast.ToString(CultureInfo.InvariantCulture);

				// Only the first trigger's text is shown, even when a task has several.
				if (stask.Task.Triggers.Count > 0)
					dr["Schedule"] = stask.Task.Triggers[0].Text;
				else
					dr["Schedule"] = HttpUtility.HtmlEncode("<not defined>");

				//-- percheck
				if (m_cat == ScheduledTaskCategory.ReportGeneration)
				{
					// If the cast gives null, the next call throws and the row is marked invalid
					// like any other failure here.
					try
					{
						ReportGenerationScheduledTask repst = stask as ReportGenerationScheduledTask;

						repst.bind(this);
						Url url = new Url(SiteLayout.RepSavedResults);
						url["_rt"] = repst.ReportTemplate.Id;
						url["_cat"] = repst.RTCategory.Path;

						// These are set before the id checks, so on failure the catch replaces
						// status, but results_url stays set.
						dr["status"] = "view";
						dr["results_url"] = url.build();

						//verify that referential values do exist
						if (repst.ParameterValues.Scope != null)
						{ //check owners
							// Each owner and item id must be other than -1 and must resolve
							// through Cfg.getInstance; the first that fails throws
							// IncorrectIdException, which the catch turns into an invalid row.
							if (repst.ParameterValues.Scope.Owners != null)
								foreach (int ownerId in repst.ParameterValues.Scope.Owners)
									if ((ownerId == -1) || Cfg.getInstance(this, ownerId) == null)
										throw new Belronor.WiFiOwl.ClassesMethods.IncorrectIdException(ownerId);

							if (repst.ParameterValues.Scope.Items != null)
								foreach (int itemId in repst.ParameterValues.Scope.Items)
									if ((itemId == -1) || Cfg.getInstance(this, itemId) == null)
										throw new Belronor.WiFiOwl.ClassesMethods.IncorrectIdException(itemId);
						}
					}
					catch (Exception ex)
					{
						// The error is logged and the row is still added, so one bad task does not
						// stop the others from listing.
						Log.writeFailed(LogLevel.ERROR, "Page has raised the exception : " + ex.ToString());
						bOk = false;
						dr["status"] = HttpUtility.HtmlEncode("<invalid>");
						dr["taskStatus"] = "<span style='color:red'><b> " + HttpUtility.HtmlEncode("Action definition is invalid") + "</b></span>";
					}
				}

				// Rows already marked invalid keep their message; for the rest, any exception from
				// reading ExitCode or the state is shown in red in the row.
				if (bOk)
				{
					try
					{
						var exitCode = stask.Task.ExitCode;

						dr["taskStatus"] = _getTaskStateText(stask);

					}
					catch (Exception ex)
					{
						dr["taskStatus"] = "<span style='color:red'><b>Error:</b> " + HttpUtility.HtmlEncode(ex.Message) + "</span>";
					}
				}
				//--
				dt.Rows.Add(dr);
			}
			// Cached before returning, so sort postbacks reuse this table.
			ViewState[VS_tasks] = dt;

			stasksRep.Dispose();

			return dt;
		}

		/// <summary>
		/// Ready, Disabled and Unknown show the enum name as is, the named states get wording, and
		/// any other value gives "Unknown".
		/// </summary>
		private string _getTaskStateText(ScheduledTask stask)
		{
			switch (stask.Task.State)
			{
				case Task.Status.Ready:
				case Task.Status.Disabled:
				case Task.Status.Unknown:
					return stask.Task.State.ToString();

				case Task.Status.Running:
					return "Running now";

				case Task.Status.Queued:
					return "Queued";

				case Task.Status.NoMoreRuns:
					return "No more runs scheduled";

				case Task.Status.NotScheduled:
					return "Not scheduled";

				case Task.Status.HasntRunYet:
					return "Has not run yet";

				case Task.Status.EventTrigger: 
					return "Event trigger";

				default: //ignore
					return "Unknown";
			}
		}

		#endregion

		#region Event Handlers

		private void Page_Load(object sender, System.EventArgs e)
		{
			try
			{
				// A non-numeric value makes Convert.ToInt32 throw a FormatException, which is not
				// a SoftException, so onException logs it and rethrows.
				if (Request.QueryString[P_cat] != null)
					m_cat = (ScheduledTaskCategory)(Convert.ToInt32(Request.QueryString[P_cat]));

				// Category links are added on every request, postbacks included, because controls
				// added in code are not rebuilt from view state.
				_addCategoryToList(ScheduledTaskCategory.ReportGeneration);
				_addCategoryToList(ScheduledTaskCategory.UpdateSiteContent);

				if (!IsPostBack)
				{
					lblCategory.Text = ScheduledTask.getCategoryTitle(m_cat);

					Url url = new Url(SiteLayout.SchTaskProp);
					url[P_cat] = m_cat.GetHashCode();
					hrefAddNew.HRef = url.build();

					dgridTasks.DataSource = _getTasks();
					// For UpdateSiteContent the grid's last column is removed before binding; the
					// sort handler does the same before its own bind.
					if (m_cat == ScheduledTaskCategory.UpdateSiteContent)
						dgridTasks.Columns.RemoveAt(dgridTasks.Columns.Count - 1);

					dgridTasks.DataBind();

					// Without write access the add link loses its target and is disabled.
					if (AccessLevel != AccessLevelWrite)
					{
						hrefAddNew.HRef = null;
						hrefAddNew.Disabled = true;
					}
				}
			}
			catch (Exception ex)
			{
				onException(ex);
			}
		}

		private void Page_Unload(object sender, System.EventArgs e)
		{
		}

		/// <summary>
		/// SoftException messages are shown in the page's exception panel; any other exception is
		/// logged and rethrown.
		/// </summary>
		private void onException(Exception ex)
		{
			if (ex is SoftException)
			{
				pnlException.Visible = true;
				txtException.Text = ex.Message;
			}
			else
			{
				Log.writeFailed(LogLevel.ERROR, "Page failed with the exception : " + ex.ToString());
				throw ex;
			}
		}

		/// <summary>
		/// Sorts the cached table through its DefaultView using the clicked column's sort
		/// expression, then rebinds.
		/// </summary>
		private void dgridTasks_SortCommand(object source, System.Web.UI.WebControls.DataGridSortCommandEventArgs e)
		{
			DataTable dt = _getTasks();
			dt.DefaultView.Sort = e.SortExpression.ToString();

			dgridTasks.DataSource = dt;
			if (m_cat == ScheduledTaskCategory.UpdateSiteContent)
				dgridTasks.Columns.RemoveAt(dgridTasks.Columns.Count - 1);

			dgridTasks.DataBind();
		}

		#endregion

		#region Web Form Designer generated code

		/// <summary>
		/// InitializeComponent wires the sort, load and unload handlers here, before the page's
		/// Load event is raised.
		/// </summary>
		protected override void OnInit(EventArgs e)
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
			this.dgridTasks.SortCommand += new System.Web.UI.WebControls.DataGridSortCommandEventHandler(this.dgridTasks_SortCommand);
			this.Unload += new System.EventHandler(this.Page_Unload);
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion
	}
}
