/*
 * Lets users with write access view and edit the per-page read and write access levels kept in the
 * Urls.xml data that PagesAccess.ReadUrlData loads. The page serves two roles on first load.
 * Without a "frame" query value it is the outer editor: it fills the default and per-file level
 * selectors and embeds itself in an iframe. With "frame" set, it writes an HTML tree of the
 * application's .aspx files with their stored levels and ends the response. The two buttons write
 * the whole data set back to Urls.xml, preceded by a help comment.
 */
namespace Belronor.WiFiOwl.UI
{
	using System;
	using System.Data;
	using System.IO;
	using System.Web;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
	using System.Web.UI;
	using Belronor.WiFiOwl.CommonTools;
	using Belronor.WiFiOwl.UI.Authentication;

	/// <summary>
	/// Summary description for Pages.
	/// </summary>
	public class Pages : GenericPage
	{
		#region - Html controls -
		protected HtmlTable tblEdit;
		protected System.Web.UI.WebControls.Label lblFileTree;
		/// <summary>
		/// Holds the HTML-encoded relative url being edited; btnUpdate_Click decodes this text to
		/// recover the row key on postback.
		/// </summary>
		protected System.Web.UI.WebControls.Label lblCurUrl;
		/// <summary>
		/// Selected indexes are stored directly as level numbers (0, 1, 2), so item positions in
		/// these lists are the levels themselves.
		/// </summary>
		protected System.Web.UI.WebControls.DropDownList sltRL;
		protected System.Web.UI.WebControls.Button btnUpdate;
		protected System.Web.UI.WebControls.DropDownList sltWL;
		protected System.Web.UI.WebControls.Button btnDefUpdate;
		protected System.Web.UI.WebControls.DropDownList sltDefRL;
		protected System.Web.UI.HtmlControls.HtmlAnchor LinkButtonReports;
		protected System.Web.UI.HtmlControls.HtmlAnchor LinkButtonReportsResults;
		protected System.Web.UI.WebControls.DropDownList sltDefWL;
		#endregion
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
			this.btnUpdate.Click += new EventHandler(this.btnUpdate_Click);
			this.btnDefUpdate.Click += new EventHandler(this.btnDefUpdate_Click);
			this.Load += new EventHandler(this.Page_Load);

		}
		#endregion

		private void Page_Load(object sender, System.EventArgs e)
		{
			// traceID ties writeStart to writeOk; in frame mode Response.End stops the request, so
			// writeOk is not reached there.
			int traceID;

			Log.writeStart(out traceID, LogLevel.Info, "Start Page loading...");

			tblEdit.Visible=true;
			#region Access Level 
			// The edit controls work only at write level; both click handlers check the level
			// again, so disabled controls are not the only guard.
			btnUpdate.Enabled = (AccessLevel == AccessLevelWrite);
			btnDefUpdate.Enabled = (AccessLevel == AccessLevelWrite);
			sltRL.Enabled = (AccessLevel == AccessLevelWrite);
			sltWL.Enabled = (AccessLevel == AccessLevelWrite);
			sltDefRL.Enabled = (AccessLevel == AccessLevelWrite);
			sltDefWL.Enabled = (AccessLevel == AccessLevelWrite);
			#endregion

			// Values are set only on the first request so that a postback keeps the user's
			// selections.
			if(!IsPostBack)
			{
				lblCurUrl.Text="";
				if(Request.QueryString["frame"] == null)
				{
					// The raw "file" value is still used for the lookup and label below; only the
					// iframe link uses the escaped copy.
					string path = Request.QueryString["file"];
					if(path != null)
					{
						path = Uri.EscapeDataString(path);
						// The three extra replacements match the encoding PrintFolder applies to
						// its links, e.g. "sub/a.aspx" ends up as "sub%2Fa%2Easpx".
						path = path.Replace("/", Uri.HexEscape('/'));
						path = path.Replace(" ", Uri.HexEscape(' '));
						path = path.Replace(".", Uri.HexEscape('.'));
					}
					// The "#slct" fragment scrolls the frame to the anchor that PrintFolder places
					// on the selected file.
					lblFileTree.Text += "<iframe src=\"Pages.aspx?frame=yes" + (Request.QueryString["file"]==null ? "" : "&file=" + path) + "#slct\" frameborder=0 height=100% width=100%></iframe>";

					DataSet ds=PagesAccess.ReadUrlData();
					// Rows.Find searches by the table's primary key; when no "default" row exists,
					// the default selectors keep their markup values.
					DataRow dr=ds.Tables["Defaults"].Rows.Find("default");
					if(dr!=null)
					{
						sltDefRL.SelectedIndex=(Int16)dr["rl"];
						sltDefWL.SelectedIndex=(Int16)dr["wl"];
					}

					// Редактирование
					if(Request.QueryString["file"] != null)
					{
						// Looks up the exact relative path from the query; a miss means the page
						// has no entry of its own yet.
						dr=ds.Tables["Urls"].Rows.Find(Request.QueryString["file"]);
						tblEdit.Visible=true;
						if(dr!=null)
						{
							lblCurUrl.Text=HttpUtility.HtmlEncode(Request.QueryString["file"]);
							sltRL.SelectedIndex=(Int16)dr["rl"];
							sltWL.SelectedIndex=(Int16)dr["wl"];
							btnUpdate.Text="Update";
						}
						else
						{
							lblCurUrl.Text=HttpUtility.HtmlEncode(Request.QueryString["file"]);
							// A page with no entry starts at index 2 in both lists, and the button
							// offers "Add".
							sltRL.SelectedIndex=2;
							sltWL.SelectedIndex=2;
							btnUpdate.Text="Add";
						}
					}
				}
				else
				{
					string html="";
					DataSet ds=PagesAccess.ReadUrlData();
					// The walk starts at the physical application root with an empty relative
					// prefix, so urls built there are relative to the virtual directory.
					PrintFolder(ref html, HttpRuntime.AppDomainAppPath, "", "", ds);
					Response.Write( "<body><LINK href=\"style2.css\" rel=\"stylesheet\">" +
						"<style>\n	A {FONT-SIZE:9pt; FONT-WEIGHT: normal; FONT-FAMILY: Arial; TEXT-DECORATION: none}" +
						"</style><table>" + html + "</table></body>");
					Response.End();
				}
			}

			Log.writeOk(traceID, LogLevel.Info, "End Page loading.");
		}

		#region // Печать страницы
		private string NextIndent(string indent)
		{
			// Each nesting level adds four non-breaking spaces.
			return indent + "&nbsp;&nbsp;&nbsp;&nbsp;";
		}

		/// <summary>
		/// Appends rows for one folder to Out and returns true when neither it nor any subfolder
		/// holds an .aspx file. Subfolder rows are gathered into temp before this folder's own
		/// files, so a folder header can be emitted only once its content is known.
		/// </summary>
		private bool PrintFolder(ref string Out, string path, string indent, string sdir, DataSet ds)
		{
			bool empty=true;
			DirectoryInfo dir = new DirectoryInfo(path);
			DirectoryInfo[] info = dir.GetDirectories();
			string temp="";
			foreach (DirectoryInfo f in info) 
			{
				// The non-short-circuit & makes every subfolder recurse even after one has already
				// returned false.
				empty=empty & PrintFolder(ref temp, f.FullName, NextIndent(indent), sdir+f.Name+"/", ds);
			}
			FileInfo[] fileinfo = dir.GetFiles("*.aspx");
			foreach (FileInfo f in fileinfo) 
			{
				empty=false;
				string url=sdir + f.Name, style;
				DataRow dr=ds.Tables["Urls"].Rows.Find(url);
				// The file currently being edited is drawn bold and unlinked, with the anchor the
				// iframe fragment targets.
				if(Request.QueryString["file"]==(url))
					temp+="<tr><td>" + NextIndent(indent) + 
						"<a name=\"#slct\"><img src=\"images\\file.gif\"></a><b> " + f.Name + "</b></td>";
				else
				{
					// The replacements encode separators and dots in the link; Page_Load receives
					// the decoded "file" value.
					url=url.Replace("/",	Uri.HexEscape('/'));
					url=url.Replace(" ",	Uri.HexEscape(' '));
					url=url.Replace(".",	Uri.HexEscape('.'));
					temp+="<tr><td>" + NextIndent(indent) + 
						"<img src=\"images\\file.gif\"><a href=\"Pages.aspx?file=" + 
						url + "\" target=_parent> "	+ f.Name + "</a></td>";
				}
				if(dr==null)
				{
					// A file with no row of its own is shown with "na" for both levels.
					temp+="<td ><font color=red> &nbsp;r=<b>na</b></font></td><td><font color=red>w=<b>na</b></font></td></tr>\n" ;
				}
				else
				{
					// Level 0 is shown as administrator and 1 as manager; any other value is shown
					// as guest.
					style= ((Int16)dr["rl"]==0 ? "<font color=green>administrator</font>" : ((Int16)dr["rl"]==1 ? "<font color=blue>manager</font>":"<font color=blue>guest</blue>"));
					temp+="<td><b>r=" + style + "</b></td>"; 
					style= ((Int16)dr["wl"]==0 ? "<font color=green>administrator</font>" : ((Int16)dr["wl"]==1 ? "<font color=blue>manager</font>":"<font color=blue>guest</blue>"));
					temp+="<td><b>w=" + style + "</b></td></tr>\n" ;
				}
			}
			// Empty folders produce no output. The header row is added to Out before temp, so each
			// folder's row precedes its contents.
			if(!empty)
			{
				Out+="<tr><td width=150>" + indent;
				// Only the root call has an empty indent, so it is labelled with the virtual
				// application path.
				if(indent=="")	
					Out+="<img src=\"images\\vfolder.gif\"> " + HttpRuntime.AppDomainAppVirtualPath;
				else
				{
					if(Request.QueryString["fld"]==sdir)
						Out+="<img src=\"images\\folder.gif\" > <b>" + dir.Name + "</b>";
					else
					{
						Out+="<img src=\"images\\folder.gif\" > " + dir.Name + "";
					}
				}
				Out+="</td><td> </td><td> </td></tr>\n";
				Out+=temp;
			}
			return empty;
		}

		#endregion

		#region Events ----
		private void btnUpdate_Click(object sender, System.EventArgs e)
		{
			Log.write(LogLevel.Info, "Button 'btnUpdate' was pressed.");
			// Re-checks the level because a posted event can arrive even though the button was
			// disabled at render time.
			if(AccessLevel != AccessLevelWrite)
				return;

			DataSet ds=PagesAccess.ReadUrlData();
			string curUrl=HttpUtility.HtmlDecode(lblCurUrl.Text);
			DataRow dr=ds.Tables["Urls"].Rows.Find(curUrl);
			if(dr==null)
				ds.Tables["Urls"].Rows.Add(new object[] {curUrl, (Int16)sltRL.SelectedIndex, (Int16)sltWL.SelectedIndex, "false"});
			else
			{
				dr["rl"]=(Int16)sltRL.SelectedIndex;
				dr["wl"]=(Int16)sltWL.SelectedIndex;
				dr["isDefault"]="false";
			}
			
			// CreateText overwrites Urls.xml; the help comment goes first, then the full data set,
			// Defaults table included.
			StreamWriter sw=File.CreateText(Server.MapPath("Urls.xml"));
			writeHelp(sw);
			ds.WriteXml(sw);
			sw.Close();
			btnUpdate.Text="Update";
		}

		private void btnDefUpdate_Click(object sender, System.EventArgs e)
		{
			Log.write(LogLevel.Info, "Button 'btnDefUpdate' was pressed.");
			if(AccessLevel != AccessLevelWrite)
				return;

			DataSet ds=PagesAccess.ReadUrlData();
			// If no default row exists nothing changes, but the file is still rewritten.
			DataRow dr=ds.Tables["Defaults"].Rows.Find("default");
			if(dr!=null)
			{
				dr["rl"]=(Int16)sltDefRL.SelectedIndex;
				dr["wl"]=(Int16)sltDefWL.SelectedIndex;
			}

			StreamWriter sw=File.CreateText(Server.MapPath("Urls.xml"));
			writeHelp(sw);
			ds.WriteXml(sw);
			sw.Close();
		}

		private void writeHelp(StreamWriter sw)
		{
			// Written ahead of the data set's XML, so the file opens with this XML comment
			// describing the level values.
			sw.Write(@"<!--
# This file contains setting for authorization of users to .aspx pages (Tag <PagesSecure>)
# It can contain the following tags:
#	Tag <Urls> - contain access level for the exact page
#                              <url> - the relative path to page from virtual directory
#                              <rl> - access level necessary for viewing page
#                              <wl> - access level necessary for editing page
#	Tag <Defaults> - contain default settings
#                              <pagegroup> - the kind of setting. Now it may be only default,
#                                                      it means access level for pages wich are not contained
#                                                      in <Urls> tags.
#                              <rl> - access level necessary for viewing page
#                              <wl> - access level necessary for editing page
#The level is understood as one of the following values:
#	0  access only for administrators
#	1  access for managers and administrators
#	2  access for all (guest level)
#Usage example:
#<PagesSecure>
#             <Urls>
#                      <url>public.aspx</url> #The popular page
#                      <rl>2</rl>                    #viewing page for all (guest level)
#                      <wl>2</wl>                    #editing page for all (guest level)
#             </Urls>
#             <Urls>
#                      <url>secret.aspx</url> #The limited access page
#                      <rl>1</rl>                    #viewing page for manages and administrators
#                      <wl>0</wl>                    #editing page only for administrators
#             </Urls>
#             <Defaults>	             #access level for other page
#                      <pagegroup>default</pagegroup>
#                      <rl>1</rl>                    #viewing page for manages and administrators
#                      <wl>0</wl>                    #editing page only for administrators
#             </Defaults>
#-->
");
		}
		#endregion
	}
}
