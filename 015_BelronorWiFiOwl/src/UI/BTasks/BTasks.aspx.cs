/*
 * Lists background tasks for a chosen time period and status in a paged, sortable grid. Every
 * filter and sort choice travels in the query string: the Show button and column-header sorts
 * redirect back to this page, and the first, non-postback load parses those parameters into
 * ViewState. LoadTable then gathers the actions, flattens them into a DataTable of preformatted
 * HTML strings, and records the distinct task names. The page sorts and name-filters a DataView
 * over that table and binds it to the grid. PreRender rewrites the grid's pager rows, and
 * ItemDataBound colours rows by the status text LoadTable wrote.
 */
using System;

using System.Security.Principal;
using System.Collections;
using System.ComponentModel;
using System.Data;

using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Data.SqlClient;
using System.Globalization;
using System.Text;
using Belronor.WiFiOwl.UI.CommonCtrls;
using System.Web.Security;

using Belronor.WiFiOwl.CommonTools;
using Belronor.WiFiOwl.DataReceiver;
using Belronor.WiFiOwl.RepEngine;
using Belronor.WiFiOwl.Utils;
using Belronor.WiFiOwl.Model;


namespace Belronor.WiFiOwl.UI.BTasks
{
	/// <summary>
	/// Creates Background tasks page.
	/// </summary>

	public class BTasks : GenericPage
	{
		/// <summary>
		/// Grid page size; PreRender's "Page X of Y" and item-range text divide by this same value.
		/// </summary>
		private const int ROWS_IN_PAGE = 50;
		private const int ITEMS_IN_PAGER = 20;
		/// <summary>
		/// Longer task details are cut to one character less than this and get "..." added.
		/// </summary>
		private const int DETAILS_MAXCHAR = 80;
		/// <summary>
		/// Query-string key for the name-prefix filter, shared by the redirects and Page_Load.
		/// </summary>
		public const string P_cont = "namecontain";
		protected System.Web.UI.WebControls.DropDownList sltFrom;
		protected System.Web.UI.WebControls.DropDownList sltTo;
		protected System.Web.UI.WebControls.DropDownList sltStatus;
		protected System.Web.UI.WebControls.Label lblErrMsg;
		protected System.Web.UI.WebControls.Label lblTitle;
		protected System.Web.UI.WebControls.Button btnShow;
		protected System.Web.UI.HtmlControls.HtmlInputHidden txtContaning;
		protected System.Web.UI.WebControls.DataGrid dgridInner;
		protected System.Web.UI.WebControls.Table tblOuter;
		protected System.Web.UI.WebControls.TableCell cellOuter;
		protected Belronor.WiFiOwl.UI.CommonCtrls.envelopeHeader hdr;

		#region properties
		/// <summary>
		/// Dates are written into the query string and parsed back with this same culture, so an
		/// "e"-prefixed date survives the round trip.
		/// </summary>
		protected System.IFormatProvider format = CultureInfo.InstalledUICulture;
		protected DateTimeFormatInfo dtformat = CultureInfo.InstalledUICulture.DateTimeFormat;
		/// <summary>
		/// The getter unboxes straight from ViewState, so it may only be read after Page_Load has
		/// parsed a "from" value.
		/// </summary>
		protected DateTime dtFrom
		{
			get { return (DateTime)ViewState["curFrom"]; }
			set { ViewState["curFrom"] = value; }
		}
		protected DateTime dtTo
		{
			get { return (DateTime)ViewState["curTo"]; }
			set { ViewState["curTo"] = value; }
		}

		protected string sort
		{
			get
			{
				if (ViewState["sort"] == null)
				{
					ViewState["sort"] = "dtStr";
				}
				return (string)ViewState["sort"];
			}
			set { ViewState["sort"] = value; }
		}

		/// <summary>
		/// Defaults to true, but a first load without desc=yes in the query string sets it to
		/// false.
		/// </summary>
		protected bool isDesc
		{
			get
			{
				if (ViewState["isDesc"] == null)
				{
					ViewState["isDesc"] = true;
				}
				return (bool)ViewState["isDesc"];
			}
			set { ViewState["isDesc"] = value; }
		}

		protected string s = "";
		protected bool isGen = true;

		protected ActionStatus filter
		{
			get
			{
				if (ViewState["filter"] == null)
				{
					ViewState["filter"] = ActionStatus.All;
				}
				return (ActionStatus)ViewState["filter"];
			}
			set { ViewState["filter"] = value; }
		}

		/// <summary>
		/// Second status whose actions are added to the list. Interrupted is its default and means
		/// no extra query.
		/// </summary>
		protected ActionStatus f2
		{
			get
			{
				if (ViewState["f2"] == null)
				{
					ViewState["f2"] = ActionStatus.Interrupted;
				}
				return (ActionStatus)ViewState["f2"];
			}
			set { ViewState["f2"] = value; }
		}

		protected int totalRows
		{
			get
			{
				if (ViewState["totalRows"] == null)
				{
					ViewState["totalRows"] = 0;
				}
				return (int)ViewState["totalRows"];
			}
			set { ViewState["totalRows"] = value; }
		}

		protected string nameContain
		{
			get
			{
				if (ViewState["nameContain"] == null)
				{
					ViewState["nameContain"] = 0;
				}
				return (string)ViewState["nameContain"];
			}
			set { ViewState["nameContain"] = value; }
		}
		#endregion
		/// <summary>
		/// On the first load, rebuilds the whole view from the query string; on postbacks it only
		/// sets up controls and leaves binding to the grid event handlers.
		/// </summary>
		private void Page_Load(object sender, System.EventArgs e)
		{
			int id = 0;
			Log.writeStart(out id, LogLevel.Debug, "Start Page loading...");
			DateTimeControl from1 = this.FindControl("dtControlFrom") as DateTimeControl;
			DateTimeControl to1 = this.FindControl("dtControlTo") as DateTimeControl;
			// Picking a date in either picker switches its dropdown to the custom-date entry via
			// client script.
			from1.OnChange = "window.f.sltFrom.value = 'fromctrl';";
			to1.OnChange = "window.f.sltTo.value = 'fromctrl';";

			//set Page properties
			dgridInner.PageSize = ROWS_IN_PAGE;
			dgridInner.PagerStyle.PageButtonCount = ITEMS_IN_PAGER;
			dgridInner.PagerStyle.Position = PagerPosition.TopAndBottom;
			dgridInner.PagerStyle.Mode = PagerMode.NumericPages;
			dgridInner.PagerStyle.PrevPageText = "<<";
			dgridInner.PagerStyle.NextPageText = ">>";
			hdr.addVictorControlToHide("selectcmbContain");

			lblErrMsg.Text = "";
			lblTitle.Visible = false;

			if (!IsPostBack)
			{
				if (Request.QueryString["desc"] == null || Request.QueryString["desc"] == "no")
				{
					isDesc = false;
				}
				else
					isDesc = true;

				// A "from"/"to" value starting with "e" is an absolute date; otherwise it is an
				// hour offset from now, so "-24" gives 24 hours ago. A parse failure is logged and
				// clears isGen, so no grid is built.
				if (Request.QueryString["generate"] != null && Request.QueryString["generate"] == "yes")
				{
					//FROM
					try
					{
						s = Request.QueryString["from"];
						if (s.IndexOf("e") == 0)
						{
							s = s.Remove(0, 1);
							dtFrom = DateTime.Parse(s, format);
							sltFrom.SelectedValue = "fromctrl";
							DateTimeControl dt = this.FindControl("dtControlFrom") as DateTimeControl;
							dt.Value = dtFrom;
						}
						else
						{
							dtFrom = DateTime.Now.AddHours(double.Parse(s));
							sltFrom.SelectedValue = s;
						}
					}
					catch (Exception ex)
					{
						Log.writeFailed(LogLevel.Error, "Page raised exception : " + ex.ToString());
						isGen = false;
					}
					//TO
					try
					{
						s = Request.QueryString["to"];
						if (s.IndexOf("e") == 0)
						{
							s = s.Remove(0, 1);
							dtTo = DateTime.Parse(s, format);
							sltTo.SelectedValue = "fromctrl";
							DateTimeControl dt = this.FindControl("dtControlTo") as DateTimeControl;
							dt.Value = dtTo;
						}
						else
						{
							dtTo = DateTime.Now.AddHours(double.Parse(s));
							sltTo.SelectedValue = s;
						}
					}
					catch (Exception ex)
					{
						Log.writeFailed(LogLevel.Error, "Page raised exception : " + ex.ToString());
						isGen = false;
					}
					if (isGen && dtTo < dtFrom)
					{
						isGen = false;
						lblErrMsg.Text += "Incorrect period. Value of 'from' field must be lower than 'to'.";
					}
				}
				// Status names map to a primary filter plus f2. "Completed" gives filter Failed
				// and f2 Completed, so LoadTable returns Failed, Completed and Interrupted
				// actions; "Successful" returns Completed and Interrupted.
				if (Request.QueryString["status"] != null)
				{
					switch (Request.QueryString["status"])
					{
						case "All":
							filter = ActionStatus.All;
							break;
						case "Executing":
							filter = ActionStatus.Executing;
							break;
						case "Completed":
							filter = ActionStatus.Failed;
							f2 = ActionStatus.Completed;
							break;
						case "Failed":
							filter = ActionStatus.Failed;
							break;
						case "Successful":
							filter = ActionStatus.Completed;
							break;
						case "Canceled":
							filter = ActionStatus.Canceled;
							break;
					}
					sltStatus.SelectedValue = Request.QueryString["status"];
				}

				if (Request.QueryString[P_cont] != null)
				{
					txtContaning.Value = Request.QueryString[P_cont];
					nameContain = txtContaning.Value;
				}
				else
					nameContain = "";

				if (Request.QueryString["sort"] != null)
				{
					sort = Request.QueryString["sort"];
				}

				// curFrom is in ViewState only if the "from" value parsed, so an absent or
				// unparsable period binds nothing.
				if (isGen && !IsPostBack && ViewState["curFrom"] != null)
				{
					DataTable dt;
					LoadTable(out dt, isDesc);

					DataView dv = dt.DefaultView;
					dv.Sort = sort + (isDesc ? " DESC" : "");

					if (nameContain != "")
					{
						// The Name column holds "<nobr>" plus the HTML-encoded name, so the
						// pattern starts with "<nobr>" and matches names beginning with the typed
						// text. Encoding first lets the pattern match the stored form.
						dv.RowFilter = String.Format("Name LIKE '<nobr>{0}%'", EscapeFilterValue(HttpUtility.HtmlEncode(txtContaning.Value)));
					}

					dgridInner.DataSource = dv;
					dgridInner.DataBind();
					// The row count after filtering is kept for PreRender, which runs on postbacks
					// when the DataSource is no longer set.
					totalRows = (dgridInner.DataSource as DataView).Count;
				}
			}
			Log.writeOk(id, LogLevel.Debug, "End Page loading.");
		}

		/// <summary>
		/// Edits the table the grid renders as its first control. Row 0 is the top pager, row 1 the
		/// header and the last row the bottom pager.
		/// </summary>
		private void Page_PreRender(object sender, EventArgs e)
		{
			int id;
			Log.writeStart(out id, LogLevel.Debug, "Start Page prerender...");
			if (dgridInner.Controls.Count <= 0)
			{
				tblOuter.Visible = false;
				return;
			}
			Table t = dgridInner.Controls[0] as Table;
			TableRow row = null;
			row = t.Rows[0];
			int total = totalRows;
			// With 120 rows on page index 1, from is 51 and to is min(100, 120) = 100, giving
			// "Page 2 of 3" and "51-100 of 120 items shown".
			int from = dgridInner.CurrentPageIndex * ROWS_IN_PAGE + 1;
			int to = Math.Min((dgridInner.CurrentPageIndex + 1) * ROWS_IN_PAGE, total);
			if (total > ROWS_IN_PAGE)
			{
				row.Cells[0].Controls.AddAt(0, new LiteralControl(String.Format("<div class='bold0' style='float:left'>Page {0} of {1} [",
					dgridInner.CurrentPageIndex + 1, Convert.ToInt32(Math.Ceiling(total * 1d / ROWS_IN_PAGE)))));
				row.Cells[0].Controls.Add(new LiteralControl(String.Format("]</div><div class='bold0' align='center'>{0}-{1} of {2} items shown</div>", from, to, total)));
			}
			else
				row.Cells.Clear();

			row = t.Rows[1];
			row.CssClass = "header";
			row.BorderWidth = Unit.Pixel(1);

			row = t.Rows[t.Rows.Count - 1];
			// The bottom pager is hidden, leaving only the rewritten top pager visible.
			row.Style.Add("display", "none");

			Log.writeOk(id, LogLevel.Debug, "End Page prerender");
		}

		/// <summary>
		/// Checks the inputs and redirects with generate=yes and desc=yes, so each new query starts
		/// in descending order. Errors from CheckParams end up as the visible error text.
		/// </summary>
		private void btnShow_Click(object sender, System.EventArgs e)
		{
			Log.write(LogLevel.Debug, "Button 'btnShow' was pressed.");
			try
			{
				string dtFrom, dtTo;
				if (CheckParams(out dtFrom, out dtTo))
				{
					Response.Redirect(String.Format("BTasks.aspx?from={0}&to={1}&namecontain={2}&status={3}&generate=yes&desc=yes",
						HttpUtility.UrlEncode(dtFrom), HttpUtility.UrlEncode(dtTo), HttpUtility.UrlEncode(txtContaning.Value),
						sltStatus.SelectedValue), true);
				}
			}
			catch (Exception ex)
			{
				Log.writeFailed(LogLevel.Error, "Page failed with the exception : " + ex.ToString());
				lblErrMsg.Text = ex.Message;
				lblErrMsg.Visible = true;
			}
		}

		/// <summary>
		/// The grid is not bound on postbacks, so changing page reloads the same period and filter
		/// from ViewState and rebinds before the new page index takes effect on render.
		/// </summary>
		private void dgridInner_PageIndexChanged(object source, System.Web.UI.WebControls.DataGridPageChangedEventArgs e)
		{
			dgridInner.CurrentPageIndex = e.NewPageIndex;
			DataTable dt;
			LoadTable(out dt, isDesc);

			DataView dv = dt.DefaultView;
			dv.Sort = sort + (isDesc ? " DESC" : "");
			if (nameContain != "")
			{
				dv.RowFilter = String.Format("Name LIKE '<nobr>{0}%'", EscapeFilterValue(HttpUtility.HtmlEncode(txtContaning.Value)));
			}

			dgridInner.DataSource = dv;
			dgridInner.DataBind();
			totalRows = (dgridInner.DataSource as DataView).Count;
		}
		/// <summary>
		/// Starts from the sort and direction in the query string. Clicking the current column
		/// flips the direction. A new column sorts descending only if its expression starts with
		/// "dt", so date columns open newest first.
		/// </summary>
		private void dgridInner_SortCommand(object sender, System.Web.UI.WebControls.DataGridSortCommandEventArgs e)
		{
			if (Request.QueryString["sort"] != null)
			{
				sort = Request.QueryString["sort"];
			}

			if (Request.QueryString["desc"] == null || Request.QueryString["desc"] == "no")
			{
				isDesc = false;
			}
			else
			{
				isDesc = true;
			}

			if (sort == e.SortExpression.ToString())
			{
				isDesc = !isDesc;
			}
			else
			{
				isDesc = (e.SortExpression.ToString().IndexOf("dt") == 0);
				sort = e.SortExpression.ToString();
			}

			// Redirects with the new sort so Page_Load rebuilds the grid from the query string
			// like any other request.
			Url url = new Url(SiteLayout.BTasks);
			url["from"] = HttpUtility.HtmlEncode(Request.QueryString["from"]);
			url["to"] = HttpUtility.HtmlEncode(Request.QueryString["to"]);
			url["status"] = HttpUtility.HtmlEncode(Request.QueryString["status"]);
			url["generate"] = "yes";
			url["desc"] = isDesc ? "yes" : "no";
			url["sort"] = sort;
			url[P_cont] = nameContain;

			Response.Redirect(url.build(), true);
		}

		/// <summary>
		/// Distinct task names from the last LoadTable, held in ViewState so they persist across
		/// postbacks.
		/// </summary>
		public ArrayList NameList
		{
			get
			{
				if (ViewState["names"] == null)
				{
					ViewState["names"] = new ArrayList();
				}
				return (ArrayList)ViewState["names"];
			}
		}

		/// <summary>
		/// Builds one HTML-encoded OPTION element per stored name, each using the name as both
		/// value and text.
		/// </summary>
		public string Names()
		{
			string list = "";
			foreach (string name in NameList)
			{
				list += string.Format("<OPTION value=\"{0}\">{0}</OPTION>", HttpUtility.HtmlEncode(name));
			}
			return list;
		}

		/// <summary>
		/// Escapes text for a DataView LIKE pattern: "*", "%", "[" and "]" are put in brackets so
		/// they match literally, and a single quote is doubled so it cannot end the string. For
		/// example, "a%b'" becomes "a[%]b''".
		/// </summary>
		private static string EscapeFilterValue(string value)
		{
			if (value == null)
				return "";
			StringBuilder sb = new StringBuilder();
			foreach (char ch in value)
			{
				if (ch == '*' || ch == '%' || ch == '[' || ch == ']')
					sb.Append('[').Append(ch).Append(']');
				else if (ch == '\'')
					sb.Append("''");
				else
					sb.Append(ch);
			}
			return sb.ToString();
		}

		private void LoadTable(out DataTable dt, bool reverse)
		{
			dt = new DataTable();
			// Merges several status queries into one list; see the status mapping in Page_Load for
			// which combinations occur.
			ArrayList list = this.BTasks.enumActions(null, dtFrom, dtTo, filter);
			if (filter == ActionStatus.Completed)
			{
				ArrayList list2 = this.BTasks.enumActions(null, dtFrom, dtTo, ActionStatus.Interrupted);
				list.AddRange(list2);
			}
			if (f2 != ActionStatus.Interrupted)
			{
				ArrayList list3 = this.BTasks.enumActions(null, dtFrom, dtTo, f2);
				list.AddRange(list3);
			}
			if (f2 == ActionStatus.Completed)
			{
				ArrayList list2 = this.BTasks.enumActions(null, dtFrom, dtTo, ActionStatus.Interrupted);
				list.AddRange(list2);
			}
			lblTitle.Text = "Background tasks list for period from <font color=navy>{0}</font> to <font color=navy>{1}</font>";
			lblTitle.Text = string.Format(lblTitle.Text, dtFrom.ToString(dtformat), dtTo.ToString(dtformat));
			lblTitle.Visible = true;

			int id = 0;
			string d = "";
			dt.Clear();
			// The display columns hold ready-made HTML. dtStr and dtFin keep the raw times so the
			// view can sort dates chronologically rather than as text.
			dt.Columns.AddRange(new DataColumn[8]{
				new DataColumn("Id", id.GetType()),
				new DataColumn("Name", d.GetType()),
				new DataColumn("Desc", d.GetType()),
				new DataColumn("Started", d.GetType()),
				new DataColumn("Finished", d.GetType()),
				new DataColumn("Status", d.GetType()),
				new DataColumn("dtStr", dtFrom.GetType()),
				new DataColumn("dtFin", dtTo.GetType()),
			});
			// Reversing the list only sets the order rows are added; the DataView sort set by the
			// callers decides the final order.
			if (reverse)
				list.Reverse();
			// Cleared first so the names reflect only the current load; IndexOf keeps each name
			// once.
			NameList.Clear();
			foreach (LogAction a in list)
			{
				if (NameList.IndexOf(a.Name) < 0)
				{
					NameList.Add(a.Name);
				}
				// A 100-character detail becomes its first 79 characters plus "...". Angle
				// brackets are then escaped because the grid shows the text as HTML.
				string details = a.Details.Length <= DETAILS_MAXCHAR ? a.Details : a.Details.Substring(0, DETAILS_MAXCHAR - 1) + "...";
				details = details.Replace("<", "&lt;").Replace(">", "&gt;");
				// Status text is "successful" for Completed; ItemDataBound compares against this
				// text to colour rows.
				dt.Rows.Add(new object[]{
					a.Id, "<nobr>" + HttpUtility.HtmlEncode(a.Name) + "</nobr>", details,
					"<nobr>&nbsp;" + DateTime2Str(a.StartTime) + "&nbsp; </nobr>",
					"<nobr>&nbsp;" + (a.Status == ActionStatus.Executing ? "&lt;not yet&gt;" : DateTime2Str(a.FinishTime)) + "&nbsp; </nobr>",
					a.Status == ActionStatus.Completed ? "successful" : Types.enum2string(a.Status),
					a.StartTime, a.FinishTime
				});
			}
		}

		/// <summary>
		/// Long date plus short time, both in the installed UI culture.
		/// </summary>
		private string DateTime2Str(DateTime d)
		{
			return d.ToString(dtformat.LongDatePattern, dtformat) + " " + d.ToString(dtformat.ShortTimePattern, dtformat);
		}

		/// <summary>
		/// Builds the from/to query values. Dropdown index 5 is read as the custom-date choice: the
		/// picker's date is sent with an "e" prefix, which Page_Load strips before parsing. An
		/// invalid date, or a quote in the name filter, throws, and the caller shows the message.
		/// </summary>
		private bool CheckParams(out string strdtFrom, out string strdtTo)
		{
			strdtFrom = "";
			strdtTo = "";
			bool errParams = false;
			DateTimeControl c;
			// start
			c = this.FindControl("dtControlFrom") as DateTimeControl;
			if (sltFrom.SelectedIndex == 5)
			{
				if (c.IsValid)
				{
					strdtFrom = "e" + c.Value.ToString(format);
				}
				else
				{
					errParams = true;
					throw new System.Exception("invalid datetime format");
				}
			}
			else
			{
				strdtFrom = sltFrom.SelectedValue;
			}
			//end
			c = this.FindControl("dtControlTo") as DateTimeControl;
			if (sltTo.SelectedIndex == 5)
			{
				if (c.IsValid)
				{
					strdtTo = "e" + c.Value.ToString(format);
				}
				else
				{
					errParams = true;
					throw new System.Exception("invalid datetime format");
				}
			}
			else
			{
				strdtTo = sltTo.SelectedValue;
			}
			if (txtContaning.Value.IndexOf("'") >= 0)
			{
				errParams = true;
				throw new System.Exception("Field 'containing' contains illegal characters.");
			}

			if (errParams)
			{
				lblErrMsg.Visible = true;
				return false;
			}
			return true;
		}

		private void getMultiPagePagerHtml(int total, int page, string href, out string pager, out string state)
		{
			state = null;
			pager = null;
			int pages = Convert.ToInt32(Math.Ceiling(total * 1d / ROWS_IN_PAGE));

			if (pages > 1)
			{
				string c = string.Format("Page {0} of {1}", page + 1, pages);
				int pagesOfPages = pages / ITEMS_IN_PAGER + 1;
				int numOfPage = page / ITEMS_IN_PAGER;
				int cPages = Math.Min(ITEMS_IN_PAGER, pages);
				int current =
					  numOfPage == pagesOfPages - 1 ? cPages - (pages - page)
					: (page % cPages) + 1;

				string r = null;
				for (int i = 1; i < cPages + 1; i++)
				{
					string link = "<a";
					if (i != current)
						link += " href=\"" + string.Format(href, i - 1) + "\"";
					int pnum = i + (page - current + 1);
					if (numOfPage > 0)
						pnum += 2;
					link += ">" + pnum.ToString() + "</a>";

					Str.concat(ref r, link, "&nbsp");
				}

				string p = " [ ";
				if (page > 1)
					p += "<a href=\"" + string.Format(href, current - 1) + "\">&lt;</a>&nbsp;";
				p += r;
				if (page < pages)
				{
					int pnum = current;
					if (numOfPage > 0)
						pnum += 2;
					p += "&nbsp;<a href=\"" + string.Format(href, pnum) + "\">></a>";

				}
				p += " ]";

				pager = c + p;
				int from = page * ITEMS_IN_PAGER + 1;
				int to = page == pages - 1 ? total : (page + 1) * ITEMS_IN_PAGER + 1;
				state = string.Format("{0}-{1} of {2} items shown", from, to, total);


			}
		}

		#region Web Form Designer generated code
		/// <summary>
		/// IsAutoDisconnect is set before the handlers are wired and before base initialisation
		/// runs.
		/// </summary>
		protected override void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			IsAutoDisconnect = true;
			InitializeComponent();
			base.OnInit(e);
		}

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.btnShow.Click += new System.EventHandler(this.btnShow_Click);
			this.dgridInner.PageIndexChanged += new System.Web.UI.WebControls.DataGridPageChangedEventHandler(this.dgridInner_PageIndexChanged);
			this.dgridInner.SortCommand += new System.Web.UI.WebControls.DataGridSortCommandEventHandler(this.dgridInner_SortCommand);
			this.dgridInner.ItemDataBound += new System.Web.UI.WebControls.DataGridItemEventHandler(this.dgridInner_ItemDataBound);
			this.Load += new System.EventHandler(this.Page_Load);
			this.PreRender += new System.EventHandler(this.Page_PreRender);
		}
		#endregion


		/// <summary>
		/// Colours Executing rows amber and Failed or Canceled rows red. The first cell's first
		/// control is cast to a hyperlink to take the class.
		/// </summary>
		private void dgridInner_ItemDataBound(object sender, System.Web.UI.WebControls.DataGridItemEventArgs e)
		{
			if (e.Item.DataItem is System.Data.DataRowView)
			{
				if ((e.Item.DataItem as System.Data.DataRowView).Row["Status"].ToString() == Types.enum2string(ActionStatus.Executing))
				{
					(((TableRow)e.Item).Cells[0].Controls[0] as HyperLink).Attributes.Add("class", "bTaskYellow");
					e.Item.Style.Add("color", "#C09000");
				}
				if ((e.Item.DataItem as System.Data.DataRowView).Row["Status"].ToString() == Types.enum2string(ActionStatus.Failed)
					|| (e.Item.DataItem as System.Data.DataRowView).Row["Status"].ToString() == Types.enum2string(ActionStatus.Canceled))
				{
					(((TableRow)e.Item).Cells[0].Controls[0] as HyperLink).Attributes.Add("class", "bTaskRed");
					e.Item.Style.Add("color", "#FF0000");
				}
			}
		}
	}
}
