/*
 * Renders the details page of one background task, picked by the id query parameter, with a
 * sortable grid of its logged events. Page_Load reads the id, sort and desc query parameters. It
 * hides the custom-report button when the task has no report type, and sets a refresh interval
 * only while the task is running. On a first request LoadView fills the name, status, time and
 * description fields and builds a DataTable of events, which is sorted through a DataView and
 * bound to DataGrid1. With an eid parameter the page instead writes a bare HTML page holding one
 * event's details, and sorting a column redirects back with new query parameters, so the sort
 * state lives in the URL.
 */
using System;
using System.Collections;
using System.Data;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Globalization;

using Belronor.WiFiOwl.CommonTools;
using Belronor.WiFiOwl.DataReceiver;
using Belronor.WiFiOwl.Utils;

namespace Belronor.WiFiOwl.UI.BTasks
{
	public class BTask : Belronor.WiFiOwl.UI.GenericPage
	{
        /// <summary>
        /// Longest event detail text shown in a grid cell; _shrinkDetails cuts longer text to 49
        /// characters plus an ellipsis.
        /// </summary>
        private const int		DETAILS_MAXCHAR = 50;

		protected System.Web.UI.HtmlControls.HtmlInputText lblName;
		protected System.Web.UI.HtmlControls.HtmlInputText lblStatus;
		protected System.Web.UI.HtmlControls.HtmlInputText lblStarted;
        protected System.Web.UI.HtmlControls.HtmlInputText lblFinished;

        /// <summary>
        /// Kept in ViewState so it survives postbacks; it must be assigned before it is read, since
        /// an unset entry cannot be cast to bool.
        /// </summary>
        protected bool isDescDataTime
        {
            get
            { return (bool)ViewState["isDescDataTime"]; }
            set
            { ViewState["isDescDataTime"] = value; }
        }

        /// <summary>
        /// Kept in ViewState; reads as null until assigned.
        /// </summary>
        protected string curSort
        {
            get { return (string)ViewState["curSort"]; }
            set { ViewState["curSort"] = value; }
        }

        protected System.Web.UI.WebControls.DataGrid DataGrid1;

        /// <summary>
        /// Sort column and direction for the event grid; Page_Load overwrites them from the query
        /// string on each request, and the default dtTime sorts on the raw event time.
        /// </summary>
        protected string sort	= "dtTime";
        protected bool isDesc	= true;


        protected System.Web.UI.WebControls.Label			txtDesc;
        protected System.Web.UI.WebControls.Button			btnViewCustomReport;
        protected System.Web.UI.HtmlControls.HtmlInputHidden refresh_time;

	private void Page_Load(object sender, System.EventArgs e)
	{
        // The id returned here is passed to writeOk at the end; paths that call Response.End leave
        // before reaching it.
        Log.writeStart( out int id, LogLevel.DETAIL, "Start Page loading...");

        // The custom report button is shown only when the task exists and has a report type.
        if( Request.QueryString["id"] != null )
        {
	        LogAction action = BTasks.getAction(Convert.ToInt32(Request.QueryString["id"]));
	        btnViewCustomReport.Visible = (action != null && action.ReportType != null);
	    }

        if(Request.QueryString["id"] != null)
        {
            int id2	= Convert.ToInt32(Request.Params["id"]);
            LogAction action	= BTasks.getAction(id2);
            // An id that matches no task ends the response with an encoded error heading, so
            // nothing after this runs.
            if(action == null)
            {
                Response.Write("<HTML><H1>Can't get task by id -'" + HttpUtility.HtmlEncode(Request.Params["id"]) + "'</H1></HMTL>");
                Response.End();
                return;
            }

            // Only a running task gets a refresh value: the refresh parameter if given, else 15;
            // any other status gets an empty value.
            if( action.Status == ActionStatus.RUNNING )
            {
                if( Request.Params["refresh"] != null )
                    refresh_time.Value	= Request.Params["refresh"];
                else
                    refresh_time.Value	= "15";
            }
            else
                refresh_time.Value	= "";
        }
        if(Request.QueryString["sort"] != null)
            sort					= Request.QueryString["sort"];
        // desc=no means ascending and any other desc value descending; without desc, a column
        // whose name starts with dt sorts descending, e.g. sort=dtTime gives descending and
        // sort=Name ascending.
        if(Request.QueryString["desc"] != null)
        {
            if(Request.QueryString["desc"] == "no")
                isDesc				= false;
            else
                isDesc				= true;                            
        }
        else
            isDesc = (sort.IndexOf("dt") == 0) ? true : false;
	        


        // The grid is built only on the first request; a postback does not rebuild it here.
        if(!IsPostBack)
        {
            if(Request.QueryString["eid"] == null)
            {
                // LoadView returns false only after writing an error page and ending the response,
                // so nothing is bound then.
                if(LoadView( out DataTable dt, isDesc ) == true)
                {
                    DataView dv	= dt.DefaultView;
                    // E.g. sort dtTime with isDesc true gives "dtTime DESC", which orders by the
                    // DateTime column rather than the formatted Time text.
                    dv.Sort		= sort+(isDesc ? " DESC" : " ASC");
                    DataGrid1.DataSource = dv;
                    DataGrid1.DataBind();
                }
            }
            else
            {
                // An eid asks for a stand-alone details page for one event instead of the grid; if
                // getEvent throws, or Convert.ToInt32 throws on a non-numeric eid, the Wrong id
                // page is written instead.
                LogEvent evt;
                try
                {
                    evt = BTasks.getEvent(Convert.ToInt32(Request.QueryString["eid"]));
                }
                catch(Exception exc)
                {
                    Log.writeFailed( LogLevel.ERROR, "Page failed with the exception : " + exc.ToString() );
                    Response.Write("<HTML><H1>Wrong id</H1></HMTL>");
                    Response.End();
                    return;
                }
                Response.Write("<HTML><head>\r\n" +
                               "                                        <LINK href='style2.css' rel='stylesheet'>\r\n" +
                               "                                        <TITLE>Details of " + evt.Name + " event</TITLE></head>");
                Response.Write("<body><P><B>Details of " + evt.Name + " event:</b><br>");
                // Details pass through _encodeDetails, so plain text is escaped while stored table
                // markup is written as is.
                Response.Write(_encodeDetails(evt.Details));
                Response.Write("</body></html>");
                Response.End();
            }
        }

        Log.writeOk( id, LogLevel.DETAIL, "End Page loading." );

	}
    /// <summary>
    /// Empty or table-markup details come back unchanged; other text has &lt; and &gt; escaped and
    /// is wrapped in a pre block, which keeps its line breaks.
    /// </summary>
    string _encodeDetails(string details)
    {
        if(Str.isEmpty(details))
            return details;
        if(details.StartsWith("<table"))
            return details;
        return "<pre><font size='2' face='Arial'>"+details.Replace(
            "<", "&lt;").Replace(">", "&gt;")+"</font></pre></P>";
    }
    /// <summary>
    /// Grid-cell form of the details: empty gives an empty string and table markup gives a fixed
    /// prompt. Longer text is cut, e.g. 80 characters become the first 49 plus "...", 52 in total,
    /// before &lt; and &gt; are escaped, while exactly 50 characters stay whole.
    /// </summary>
    string _shrinkDetails(string details)
    {
        if(Str.isEmpty(details))
            return "";
        if(details.StartsWith("<table"))
            return "Click to see detailed log...";
        string history = (details.Length <= DETAILS_MAXCHAR) ? details : (details.Substring(0,DETAILS_MAXCHAR-1)+"...");
        return history.Replace("<", "&lt;").Replace(">", "&gt;");
    }
    /// <summary>
    /// Formats with the installed UI culture's long date and short time patterns joined by a space,
    /// whatever the request's culture is.
    /// </summary>
    string DateTime2Str(DateTime d)
    {
        return d.ToString(CultureInfo.InstalledUICulture.DateTimeFormat.LongDatePattern,CultureInfo.InstalledUICulture.DateTimeFormat)+" "
            +d.ToString(CultureInfo.InstalledUICulture.DateTimeFormat.ShortTimePattern,CultureInfo.InstalledUICulture.DateTimeFormat);
    }
    /// <summary>
    /// Fills the header fields from the task and builds one row per event; reverse flips the event
    /// order before rows are added.
    /// </summary>
    bool LoadView(out DataTable dt, bool reverse)
    {
        dt	= new DataTable();
        if(Request.QueryString["id"] == null)
        {
            Response.Write("<HTML><H1>Id of task is not set</H1></HMTL>");
            Response.End();
            return false;
        }

        LogAction action;
        try
        {
            action				= BTasks.getAction(Convert.ToInt32(Request.QueryString["id"]));
        }
        catch(Exception exc)
        {
            Log.writeFailed( LogLevel.ERROR, "Page failed with the exception : " + exc.ToString() );
            Response.Write("<HTML><H1>Wrong id</H1></HMTL>");
            Response.End();
            return false;
        }
        lblName.Value		= action.Name;
        lblStatus.Value		= Types.enum2string(action.Status);
        // Start and finish times use the invariant culture, unlike the grid's Time column, which
        // uses DateTime2Str.
        lblStarted.Value	= action.StartTime.ToString(CultureInfo.InvariantCulture);

        lblFinished.Value	= (action.Status == ActionStatus.RUNNING) ?
            "not yet" : action.FinishTime.ToString(CultureInfo.InvariantCulture);
        // The description is escaped before it is put inside a raw TEXTAREA tag set as the Label's
        // text.
        txtDesc.Text		= "<TEXTAREA class=\"textbox\" style=\"WIDTH: 504px; HEIGHT: 72px\" rows=\"4\" readOnly cols=\"60\">";
        txtDesc.Text		+= action.Details.Replace("<", "&lt;").Replace(">", "&gt;");
        txtDesc.Text		+= "</TEXTAREA>";

        ArrayList	vec			= BTasks.enumEvents(action);
        dt						= new DataTable();
        string	emptyString		= "";
        int		emptyInt		= 0;
        dt.Clear();
        DateTime dempty			= DateTime.Now;
        // Name, Type, Time and Desc hold ready-made HTML for display, while dtTime keeps the raw
        // DateTime so sorting on it is chronological; sort expressions refer to these column
        // names.
        dt.Columns.AddRange(new DataColumn[]{   new DataColumn("id", emptyInt.GetType()),
                                                new DataColumn("Name", emptyString.GetType()),
                                                new DataColumn("Type", emptyString.GetType()),
                                                new DataColumn("Time", emptyString.GetType()),
                                                new DataColumn("Desc", emptyString.GetType()),
                                                new DataColumn("dtTime", dempty.GetType())
                                                });
        // Reversing changes only the insertion order; the DataView sort applied by the caller
        // decides the order shown.
        if(reverse)
            vec.Reverse();
        foreach( LogEvent evt in vec )
            dt.Rows.Add(new object[]{    evt.Id,
                                        "<nobr>"+evt.Name+"</nobr>",
                                        "<nobr>&nbsp; " + Types.enum2string(evt.Type) + " &nbsp;</nobr>",
                                        "<nobr>&nbsp; " + DateTime2Str(evt.Time) + " &nbsp;</nobr>",
                                        _shrinkDetails(evt.Details),
                                        evt.Time
                                        }
                );
        return true;
    }
    /// <summary>
    /// Clicking the current sort column flips its direction; a new column starts descending if its
    /// name begins with dt, else ascending. The state goes into a redirect, and Page_Load rebuilds
    /// the grid from the query string.
    /// </summary>
    private void DataGrid1_SortCommand(object source, System.Web.UI.WebControls.DataGridSortCommandEventArgs e) {
        if(sort == e.SortExpression.ToString())
            isDesc = !isDesc;
        else
        {
            isDesc	= (e.SortExpression.ToString().IndexOf("dt") == 0) ? true : false;
                
            sort	= e.SortExpression.ToString();
        }

        // The true argument ends the current response after the redirect.
        Response.Redirect(string.Format("BTask.aspx?id={0}&desc={1}&sort={2}",
            HttpUtility.HtmlEncode(Request.QueryString["id"]),
            (isDesc ? "yes" : "no"),
            sort),
            true
            );
    }
    /// <summary>
    /// Rebuilds the grid with the current sort; with no direction suffix the DataView sorts
    /// ascending.
    /// </summary>
    void btnRefresh_Click(object sender, System.EventArgs e)
    {
        Log.write( LogLevel.DETAIL, "Button 'btnRefresh' was pressed." );

        if(LoadView(out DataTable dt, isDesc) != true)
            return;

        DataView dv				= dt.DefaultView;
        dv.Sort					= sort+(isDesc ? " DESC" : "");
        DataGrid1.DataSource	= dv;
        DataGrid1.DataBind();
    }

    void btnViewCustomReport_Click( object sender, EventArgs e )
    {
        Log.write( LogLevel.DETAIL, "Button 'btnViewCustomReport' was pressed." );
        // Passes the same task id on to the custom report page.
        Response.Redirect(string.Format("{0}?id={1}",SiteLayout.BTaskCustomReport,Request.QueryString["id"]));
    }


    #region Web Form Designer generated code
    override protected void OnInit(EventArgs e)
    {
        //
        // CODEGEN: This call is required by the ASP.NET Web Form Designer.
        //
        IsAutoDisconnect	= true;

        InitializeComponent();
        base.OnInit(e);
    }
		
	/// <summary>
	///		Required method for Designer support - do not modify
	///		the contents of this method with the code editor.
	/// </summary>
	private void InitializeComponent()
	{
        this.DataGrid1.SortCommand +=new System.Web.UI.WebControls.DataGridSortCommandEventHandler(this.DataGrid1_SortCommand);
        this.btnViewCustomReport.Click +=new System.EventHandler(this.btnViewCustomReport_Click);
        
		this.Load += new System.EventHandler(this.Page_Load);
	}
	#endregion
	}
}
