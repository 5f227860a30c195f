using System;
using System.Collections;
using System.Configuration;
using System.Data;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Microsoft.Web.UI.WebControls;
using System.Xml;

using Belronor.WiFiOwl.RepEngine;
using Belronor.WiFiOwl.RepEngine.Templates;
using Belronor.WiFiOwl.Model;
using Belronor.WiFiOwl.UI.Authentication;
using Belronor.WiFiOwl.Utils;
using Belronor.WiFiOwl.Config;
using Belronor.WiFiOwl.DataReceiver;
using Belronor.WiFiOwl.CommonTools;
using Belronor.WiFiOwl.ClassesMethods;

using TreeView = Microsoft.Web.UI.WebControls.TreeView;
using TreeNode = Microsoft.Web.UI.WebControls.TreeNode;
using TreeNodeCollection = Microsoft.Web.UI.WebControls.TreeNodeCollection;

namespace Belronor.WiFiOwl.UI.Reports
{
	/// <summary>
	/// Report result page 
	/// </summary>
	public class RepSavedResults : RegularPage
	{
		#region web controls

		protected Microsoft.Web.UI.WebControls.TreeView tvwCfg;
		protected System.Web.UI.WebControls.Table tblExplorer;
		protected System.Web.UI.HtmlControls.HtmlAnchor LinkButtonReports;
		protected System.Web.UI.HtmlControls.HtmlAnchor LinkButtonReportsResults;
		protected System.Web.UI.HtmlControls.HtmlAnchor LinkButtonResentlyRun;
		protected System.Web.UI.WebControls.Panel dvOutput;
		protected System.Web.UI.WebControls.TextBox txtException;
		protected System.Web.UI.WebControls.Panel pnlException;

		#endregion
		
		#region fields

		/* logger area */
		private LogAction m_action = null;
		
		#endregion

		#region services to create results repository
		
		/// <summary>
		/// Add certain attribute to current node of XML
		/// </summary>
		/// <param name="reportsTree">XML to manipulate with</param>
		/// <param name="node">Node to add new attribute</param>
		/// <param name="attrName">Attribute name</param>
		/// <param name="attrValue">Attribute value</param>
		private XmlElement addAttributeToNode(XmlDocument reportsTree, XmlElement node, string attrName, string attrValue)
		{
			XmlAttribute elementAttr = reportsTree.CreateAttribute(attrName); elementAttr.Value = attrValue;
			node.Attributes.Append(elementAttr);
			return node;
		}
		
		/// <summary>
		/// Returns a path to reports dir
		/// </summary>
		private string GetReportsPlacement()
		{
			string reportsPlacement = HttpRuntime.AppDomainAppPath;
			reportsPlacement += ConfigurationSettings.AppSettings[ "report_virtual_dir" ];
			reportsPlacement = reportsPlacement.Trim();
			if(reportsPlacement[ reportsPlacement.Length - 1 ] != '\\' && reportsPlacement[ reportsPlacement.Length - 1 ] != '/')
				reportsPlacement += "\\";
			if(!Directory.Exists(reportsPlacement)) Directory.CreateDirectory(reportsPlacement);
			return reportsPlacement;
		}
		
		/// <summary>
		/// Converts report ID in folder path
		/// </summary>
		/// <param name="id">report id to convert</param>
		/// <returns>path to report</returns>
		private string reportIdToPath(string id)
		{
			return id.Replace("$","/").Replace("!","/");
		}

		/// <summary>
		/// Returns absolute path to report results
		/// </summary>
		/// <param name="id">report template id</param>
		/// <param name="catPath">path to report category</param>
		/// <returns>absolute path to results</returns>
		private string GetResultFolder( string id, string catPath )
		{
			ModelProduct model = new ModelProduct();
			IReportTemplate rt = RTIndex.openReportTemplate( model, id );
			if(rt == null) throw new GenericException("Can't get report template by id '" + id + "'");

			string result = GetReportsPlacement();
			IRTCategory cat = RTIndex.openRTCategory( model, catPath );
			if(cat == null) throw new GenericException("Can't get report category by path '" + catPath + "'");

			result += cat.Path + "\\";
			result += reportIdToPath( id );
			return result;
		}

		/// <summary>
		/// Builds new result holder
		/// </summary>
		/// <returns>Returns the new result holder path</returns>
		private string createResultFolder(string basePath)
		{
			Random random = new Random( 65535 );
			string title = basePath + DateTime.Now.ToString("dd-MM-yyyy_HH-mm-ss" ) + "\\";
			while(Directory.Exists(title))
				title = basePath + DateTime.Now.ToString("dd-MM-yyyy_HH-mm-ss" ) + "_" + random.Next().ToString() + "\\";
			Directory.CreateDirectory(title);
			return title;
		}

		/// <summary>
		/// Return simple report parameter from xml description
		/// </summary>
		/// <param name="path">path to parameter holder</param>
		/// <param name="paramName">parameter name</param>
		private string getResultsParam(string path, string paramName)
		{
			
			string result = "";
			XmlDocument rptInfo = new XmlDocument();
			rptInfo.Load((path + "result.info.xml"));
			XmlNode n = rptInfo.DocumentElement;
			foreach(XmlNode node in n.ChildNodes)		if(node.Name == paramName)	{ 
				result = node.InnerText;
				break;
			}
			return result;
		}
		
		/// <summary>
		/// Build new xml holder file
		/// </summary>
		/// <param name="path">path to parameter holder</param>
		/// <param name="name">report name</param>
		/// <param name="start_page">start page</param>
		private void CreateResultsInfo(string path, string name, string start_page)
		{
			XmlDocument rptInfo = new XmlDocument();
			XmlDeclaration root = rptInfo.CreateXmlDeclaration("1.0", "utf-8", null); 
			XmlElement info = rptInfo.CreateElement("ResultInfo");
			rptInfo.InsertBefore(root, rptInfo.DocumentElement);

			XmlElement item = rptInfo.CreateElement("name"); item.InnerText = name;
			info.AppendChild(item);
			item = rptInfo.CreateElement("date"); item.InnerText = DateTime.Now.ToString("dd-MM-yyyy HH:mm:ss");
			info.AppendChild(item);
			item = rptInfo.CreateElement("start_page"); item.InnerText = start_page;
			info.AppendChild(item);
			item = rptInfo.CreateElement("author"); 
			IUserly user = Session["Acount"] as IUserly;
			item.InnerText = (user != null? user.LongName : "Wifi-Owl Task Scheduler");
			info.AppendChild(item);
			rptInfo.AppendChild(info);
			rptInfo.Save(path);
		}
		
		/// <summary>
		/// Modify xml holder file
		/// </summary>
		/// <param name="path">path to parameter holder</param>
		/// <param name="name">report name</param>
		/// <param name="start_page">start page</param>
		private void UpdateResultsInfo(string path, string name, string start_page)
		{
			
			XmlDocument rptInfo = new XmlDocument();
			rptInfo.Load(path);
			XmlNode n = rptInfo.DocumentElement;
			foreach(XmlNode node in n.ChildNodes) {
				if(node.Name == "name") node.InnerText = name;
				if(node.Name == "date") node.InnerText = DateTime.Now.ToString("dd-MM-yyyy HH:mm:ss");
				if(node.Name == "start_page") node.InnerText = start_page;
				if(node.Name == "author") { 
					IUserly user = Session["Acount"] as IUserly;
					node.InnerText = (user != null? user.LongName : "Wifi-Owl Task Scheduler");
				}
			}
			rptInfo.Save(path);
		}
		
		/// <summary>
		/// Create results info XML
		/// </summary>
		/// <param name="path">path to parameter holder</param>
		/// <param name="start_page">start page</param>
		private void buildResultsInfo(string path, string name, string start_page)
		{
			if(File.Exists(path + "\\result.info.xml") ) {
				UpdateResultsInfo(path + "\\result.info.xml", name, start_page);
			} else CreateResultsInfo(path + "\\result.info.xml", name, start_page);
			
		}
		#endregion

		#region infrastructure code

		/// <summary>
		/// Decorator mode to draw block in blank cell on the web page
		/// </summary>
		/// <param name="row">Cell to decorate</param>
		/// <param name="title">Cell text</param>
		/// <param name="colunmSpan">Column merge</param>
		private void addLabel(TableRow row, string title, int colunmSpan, string cur_style)
		{
			using(TableCell cell = new TableCell()) {
				cell.Style.Add("padding-left", "10px");
				cell.ColumnSpan = colunmSpan;
				row.Cells.Add(cell);
				Label label = new Label();
				label.Text = title;
				label.CssClass = cur_style;
				cell.Controls.Add(label);
			}
		}
		
		/// <summary>
		/// Decorator mode to draw link in blank cell on the web page
		/// </summary>
		/// <param name="row">Cell to decorate</param>
		/// <param name="prefix">text before link</param>
		/// <param name="postfix">text after link</param>
		/// <param name="link">Link text</param>
		/// <param name="refUrl">Link URL</param>
		private void addLabel(TableRow row, string prefix, string postfix, string link, string refUrl, int colunmSpan)
		{
			using(TableCell cell = new TableCell()) {
				cell.Style.Add("padding-left", "10px");
				cell.ColumnSpan = colunmSpan;
				row.Cells.Add(cell);
				Label labelPrefix = new Label();
				labelPrefix.Text = prefix + " ";
				cell.Controls.Add(labelPrefix);
				HyperLink htmlA = new HyperLink();
				htmlA.Text = link;
				htmlA.NavigateUrl = refUrl;
				cell.Controls.Add(htmlA);
				labelPrefix = new Label();
				labelPrefix.Text = " " + postfix;
				cell.Controls.Add(labelPrefix);
			}
		}

		/// <summary>
		/// Additional code to insert embedded link in blank cell
		/// </summary>
		/// <param name="row">Cell to process</param>
		/// <param name="title">Cell text</param>
		/// <param name="toolTip">Text to show when mouse hovered</param>
		/// <param name="urlStr">Link URL</param>
		private void addHyperLink(TableRow row, string title, string toolTip, string urlStr)
		{
			addHyperLink(row, title, toolTip, urlStr, true);
		}

		/// <summary>
		/// Additional code to insert embedded link in blank cell
		/// </summary>
		/// <param name="row">Cell to process</param>
		/// <param name="title">Cell text</param>
		/// <param name="toolTip">Text to show when mouse hovered</param>
		/// <param name="urlStr">Link URL</param>
		private void addHyperLink(TableRow row, string title, string toolTip, string urlStr, bool enabled)
		{
			using(TableCell cell = new TableCell()) {
				cell.Style.Add("padding-left", "30px");
				row.Cells.Add(cell);
				HyperLink htmlA = new HyperLink();
				htmlA.Text = title;
				htmlA.Enabled = enabled;
				htmlA.ToolTip = toolTip;
				htmlA.NavigateUrl = urlStr;
				cell.Controls.Add(htmlA);
			}
		}
		
		/// <summary>
		/// Performs row creation and link preparation for the web page according to item count 
		/// </summary>
		/// <param name="catPath">path to report</param>
		private void AddCategoryToBrowser( string catPath )
		{
			IRTCategory cat = RTIndex.openRTCategory( Model, catPath );
			if( cat == null )
				throw new GenericException( "Can't get report category by path '" + catPath + "'" );

			// process categories
			if( cat.Categories.Count > 0 )
			{
				TableRow title = new TableRow();
				addLabel( title, "Sub Categories:", 1, "title2" );
				tblExplorer.Rows.Add( title );
			}
			foreach( IRTCategory childCat in cat.Categories )
			{
				TableRow row = new TableRow();
				addHyperLink( row, childCat.Title, childCat.Title, "RepSavedResults.aspx?_cat=" + childCat.Path );
				tblExplorer.Rows.Add( row );
			}

			// process reports
			if( cat.ReportTemplates.Count > 0 )
			{
				TableRow title = new TableRow();
				addLabel( title, "Reports:", 1, "title2" );
				tblExplorer.Rows.Add( title );
			}
			foreach( IReportTemplate rt in cat.ReportTemplates )
			{
				TableRow row = new TableRow();
				addHyperLink( row, rt.Title, rt.Title, "RepSavedResults.aspx?_cat=" + cat.Path + "&_rt=" + rt.Id );
				tblExplorer.Rows.Add( row );
			}
		}
		
		/// <summary>
		/// Performs row creation and link preparation for the web page according to item count 
		/// </summary>
		/// <param name="id">id of report template to search instances</param>
		public void AddReportToBrowser( string id, string catPath )
		{
			string path = GetResultFolder( id, catPath );
			if( !Directory.Exists(path) ) Directory.CreateDirectory(path);
			string[] dirs = Directory.GetDirectories(path);
			int i = 0;
			foreach( string item in dirs )
			{
				if( File.Exists(item + "\\result.info.xml") && 
					System.IO.File.Exists(item + "/" + this.getResultsParam(item + "/","start_page" )) )
				{
					i++;
					TableRow row = new TableRow();
					string name = this.getResultsParam(item + "/","name");
					addHyperLink( row, HttpUtility.HtmlEncode(name), "",
						String.Format("javascript:openReport('{0}')", 
							ConfigurationSettings.AppSettings["report_virtual_dir"] + catPath + "/" + 
							reportIdToPath( id ) + "/" + Path.GetFileNameWithoutExtension(item) + "/" + 
							getResultsParam(item + "/","start_page" )));
					string vPath = getResultsParam(item + "/","start_page" );
					string vType = string.Empty;
					if("start.html" == vPath ) vType = "html";
					if("report.doc" == vPath ) vType = "doc";
					if("report.csv" == vPath ) vType = "csv";
					addLabel( row, vType, 1, "");
					addHyperLink( row, "delete", "Delete this report results from repository",
									"RepSavedResults.aspx?_cat=" + catPath + "&_rt=" + HttpUtility.UrlEncode(id) + 
									"&act=delete&hld=" + Path.GetFileNameWithoutExtension(item), AccessLevel == AccessLevelWrite );
					// The name goes into a script string inside a javascript: link, which the browser
					// URL-decodes first, so a percent sign is escaped as well.
					name = HttpUtility.JavaScriptStringEncode(name).Replace("%", "\\u0025");
					Url urlRename = new Url(SiteLayout.RepSavedResults);
					urlRename["act"] = "rename";
					urlRename["hld"] = Path.GetFileNameWithoutExtension(item);
					urlRename["_rt"] = HttpUtility.UrlEncode(id);
					urlRename["_cat"] = catPath;
					string onrename = String.Format("javascript:OnRename('{0}', '{1}')", name, urlRename.build() );
					addHyperLink( row, "rename", "Rename report results", onrename, AccessLevel == AccessLevelWrite);
					tblExplorer.Rows.Add( row );
				}
			}
			if( i == 0 )
			{
				TableRow title = new TableRow();
				addLabel( title, "There are no saved report results for this report.", 3, "title2" );
				tblExplorer.Rows.Add( title );
				title = new TableRow();
				addLabel( title, "Click", "to run new", "here",	"RepIndex.aspx?_cat=" + catPath + "&_rt=" + id, 3 );
				tblExplorer.Rows.Add( title );
			}
		}
		#endregion

		#region work methods

		/// <summary>
		/// Recursively expands tree node nad all its parents.
		/// </summary>
		/// <param name="node">the node to be expanded</param>
		private void expandNode( TreeNode node )
		{
			ArrayList l = new ArrayList();
			TreeNode pn = node;
			l.Add( pn );
			while (pn != null && pn.Parent != null && pn.Parent.GetType() == typeof( TreeNode ) ) 
			{
				pn = ( TreeNode ) pn.Parent;
				l.Add( pn );
			}
			l.Reverse(0, l.Count);
			IEnumerator eln = l.GetEnumerator();
			while( eln.MoveNext() )
			{
				TreeNode en = (TreeNode)eln.Current;
				en.Expanded = true;
			}
		}
		
		/// <summary>
		/// Performs conversion web page to string MHT
		/// </summary>
		/// <param name="url">address to convert</param>
		private string convertWebPageToMHTString(string url)
		{
			string result = string.Empty;
			CDO.MessageClass msg = new CDO.MessageClass();
			ADODB.Stream stm = null;
			try
			{
				msg.MimeFormatted = true;
				msg.CreateMHTMLBody(url, CDO.CdoMHTMLFlags.cdoSuppressNone, "", "");
				stm = msg.GetStream();
				result = stm.ReadText(stm.Size);
			}
			finally
			{
				if(stm != null) stm.Close();
			}
			return result;
		}

		/// <summary>
		/// Create env for report generating
		/// </summary>
		/// <param name="catPath">path to report</param>
		/// <param name="id">id of report template to search instances</param>
		/// <param name="name">result name</param>
		/// <param name="path">absolute path to results</param>
		/// <param name="mode">printing mode</param>
		/// <param name="mailTo">mail recipients</param>
		private void storeNewResults( string catPath, string id, string name, string path, object mode, string mailTo)
		{
			string fpath = createResultFolder(path + "\\");
			IReportTemplate rt = RTIndex.openReportTemplate( this.Model, id );
			IRTCategory cat = RTIndex.openRTCategory( this.Model, catPath );
			if(cat == null) throw new GenericException("Can't get report category by path '" + catPath + "'");
			if(rt == null) throw new GenericException("Can't get report template by id'" + id + "'");
			OnlineReportContext ctx = new OnlineReportContext( this, cat, rt, SiteLayout.RepSavedResults );
			ctx.ParametersValues.fillIn( Request.QueryString, this );
			string startPName = "";
			if(mode == null) throw new GenericException("Report template format is absent");

			//Language setup
			CultureInfo ci = Thread.CurrentThread.CurrentCulture;
			Thread.CurrentThread.CurrentCulture = CultureInfo.InstalledUICulture;
			if(mode.ToString() == "plain" || mode.ToString() == "email"
				|| mode.ToString() == "doc" )
			{
				ctx.save(id, fpath, HttpRuntime.AppDomainAppPath, "http://" + Server.MachineName + (Request.Url.IsDefaultPort? "" : ":" + Request.Url.Port) 
						 + "/" + Request.ApplicationPath + "/");
				startPName = "start.html";
				buildResultsInfo(fpath, name,startPName);
			} 
			if(mode.ToString() == "csv")
			{
				ctx.save_csv(id, fpath, HttpRuntime.AppDomainAppPath, "http://" + Server.MachineName 
					+ (Request.Url.IsDefaultPort? "" : ":" + Request.Url.Port) + "/" + Request.ApplicationPath + "/");
				startPName = "report.csv";
				buildResultsInfo(fpath, name,startPName);
			}
			if(mode.ToString() == "doc" || mode.ToString() == "email" || mailTo != null)
			{				
				fpath = fpath.Trim();
				if(fpath[fpath.Length - 1] == '\\' || fpath[fpath.Length - 1] == '/')
					fpath = fpath.Remove(fpath.Length - 1, 1);
				string url = Request.Url.Scheme + "://" + Request.Url.Host + ":" + Request.Url.Port + "/" + HttpRuntime.AppDomainAppVirtualPath + "/";
				url += ConfigurationSettings.AppSettings[ "report_virtual_dir" ];
				url += catPath + "/";
				url += reportIdToPath( id ) + "/";
				url += Path.GetFileNameWithoutExtension(fpath) + "/";				
				url += startPName;
				string result = convertWebPageToMHTString(url);
				Directory.Delete(fpath, true);
				Directory.CreateDirectory(fpath);
				startPName = "report.doc";
				StreamWriter sw = null;
				try
				{
					sw = File.CreateText( fpath + "/" + startPName); //Pass the filepath and filename to the StreamWriter Constructor
					sw.Write( result ); //Write the string to the file
					sw.Flush(); 
				}
				finally
				{
					sw.Close();
				}
				buildResultsInfo(fpath, name, startPName);
			}
			if(mode.ToString() == "email" || mailTo != null)
			{			
				if(mailTo == null) name = "E-Mail report (" + DateTime.Now.ToString("dd-MM-yyyy_HH-mm-ss") + ")";
				buildResultsInfo(fpath, name, startPName);
				addAttachment(rt.Title, fpath + "/" + startPName, true);
				Url url = new Url(SiteLayout.RepGenerator);
				url[ "_rt" ] = ctx.ReportTemplate.Id;
				url[ "_cat" ] = ctx.Category.Path;
				ctx.ParametersValues.addToUrl( url );
				if(mailTo != null){
					string subject = "Wifi-Owl Scheduled report - " + name;
					if( Request.Params["subject"] != null) subject = Request.Params["subject"];
					string zippy = "zip";
					if( Request.Params["zippy"] != null) zippy = Request.Params["zippy"];
					string mess = "";
					if( Request.Params["mess"] != null) mess = Request.Params["mess"];
					try
					{
						if(m_action != null)
							BTasks.setActionStatus(m_action, ActionStatus.Ok, DateTime.Now );
					}
					catch(Exception e)
					{
						Log.writeException( LogLevel.Errors, e );
					}
					redirectToSendMail(subject, "scheduled_report", url.build(), mailTo, zippy, mess );
				} else {
					redirectToSendMail("Wifi-Owl report: " + rt.Title, "save_report", url.build() );
				}
			}
			//Language setup recovery
			Thread.CurrentThread.CurrentCulture = ci;
		}
		
		/// <summary>
		/// Performs renaming report
		/// </summary>
		/// <param name="repName">printing report name</param>
		/// <param name="path">path to result instance</param>
		/// <param name="resultDir">result instance</param>
		/// <param name="newName">new result name</param>
		private void renameResults(string repName, string path, string resultDir, string newName)
		{
			if(isResultHolder(path, resultDir) && Directory.Exists(path + "/" + resultDir)){
				
				string oldPath = path + "/" + resultDir + "/";
				string start_page = this.getResultsParam(oldPath,"start_page");
				buildResultsInfo(oldPath, newName, start_page);
			}
		}
		
		/// <summary>
		/// Performs deleting report results
		/// </summary>
		/// <param name="repName">printing report name</param>
		/// <param name="path">path to result instance</param>
		/// <param name="delDir">result instance</param>
		private void deleteResults(string repName, string path, string delDir)
		{
			if(isResultHolder(path, delDir) && Directory.Exists(path + "\\" + delDir))
				Directory.Delete(path + "\\" + delDir, true);
		}

		/// <summary>
		/// Checks that the result instance is a direct sub folder of the results path
		/// </summary>
		/// <param name="path">path to result instances</param>
		/// <param name="holder">result instance</param>
		private bool isResultHolder(string path, string holder)
		{
			string basePath = Path.GetFullPath(path).TrimEnd('\\', '/');
			string holderPath = Path.GetFullPath(Path.Combine(path, holder)).TrimEnd('\\', '/');
			return String.Compare(Path.GetDirectoryName(holderPath), basePath, true) == 0;
		}

		#endregion
		
		#region code for search tree
		/// <summary>
		/// Builds category tree
		/// </summary>
		private class TreeViewBuilder : IRTIndexBuilder
		{
			protected TreeNodeCollection m_current_nodes = null;

			public TreeViewBuilder( TreeView tvw )
			{
				m_current_nodes = tvw.Nodes;
			}
			
			public object enterCategory( string path, string title, object product )
			{
				Url urlCat = new Url( SiteLayout.RepSavedResults );
				urlCat[ "_cat" ] = path;
				TreeNode node = new TreeNode();
				node.Text = HttpUtility.HtmlEncode( title );
				node.NodeData = path;
				node.Expanded = false;
				node.NavigateUrl = urlCat.build();
				node.ImageUrl = "images\\reportcategory.gif";
				m_current_nodes.Add( node );
				m_current_nodes = node.Nodes;
				return product;
			}
			
			public object leaveCategory( object product )
			{
				object parent = (m_current_nodes.Parent as TreeNode).Parent;
				if( parent.GetType() == typeof( TreeView ) )
					m_current_nodes = (parent as TreeView).Nodes;
				else
					m_current_nodes = (parent as TreeNode).Nodes;	
				return product;
			}
			
			public object enterReport( RTIndex.RTType type, string catPath, string id, string title, bool isVisible, object product )
			{
				Url urlCat = new Url( SiteLayout.RepSavedResults );
				urlCat[ "_cat" ] = catPath;
				urlCat[ "_rt" ] = id;
				TreeNode node = new TreeNode();
				node.Text = HttpUtility.HtmlEncode( title );
				node.NodeData = id;
				node.NavigateUrl = urlCat.build();
				node.ImageUrl = "images\\reportcategory.gif";
				m_current_nodes.Add( node );
				m_current_nodes = node.Nodes;
				return product;
			}
			
			/// <summary>
			/// backward node switcher
			/// </summary>
			/// <param name="product">switching node</param>
			/// <returns>switching node</returns>
			public object leaveReport( object product )
			{
				object parent = (m_current_nodes.Parent as TreeNode).Parent;
				if( parent.GetType() == typeof( TreeView ) )
					m_current_nodes = (parent as TreeView).Nodes;
				else
					m_current_nodes = (parent as TreeNode).Nodes;	
				return product;
			}
		}		
		#endregion
		
		#region interface code

		private enum VerifyParametersMode	{ vpmBase, vpmName, vpmHolder };
		
		/// <summary>
		/// Checks up and prepare data for saved results processing
		/// </summary>
		/// <param name="mode">processing mode</param>
		private void verifyParameters( VerifyParametersMode mode )
		{
			switch( mode )
			{
				case VerifyParametersMode.vpmBase:
				{ 	
					if( Request.Params["_rt"] == null ) 
						throw new GenericException("Can't detect report template: id is null");
					if( Request.Params["_cat"] == null ) 
						throw new GenericException("Can't detect report category: path is null");
					break;
				}
				case VerifyParametersMode.vpmName:
				{ 	
					if( Request.Params["name"] == null ) 
						throw new GenericException("Error parameters reading: report results name is null");
					break;
				}
				case VerifyParametersMode.vpmHolder:
				{ 	
					if( Request.Params["hld"] == null ) 
						throw new GenericException("Error parameters reading: report container is null");
					break;
				}
			}
		}
		
		/// <summary>
		/// Performs detection step number to process report results
		/// </summary>
		private void updateRightPanel()
		{
			// detect what was passed to form
			if( Request.Params["_rt"] != null )
			{
				verifyParameters( VerifyParametersMode.vpmBase );
				// reverse searched id
				TreeNode node = Belronor.WiFiOwl.Utils.TreeView.getNodeByData( tvwCfg, Request.Params["_rt"].ToString() );
				if( node != null )
				{
					expandNode( node );
					tvwCfg.SelectedNodeIndex = node.GetNodeIndex();
				}

				AddReportToBrowser( Request.Params["_rt"].ToString(), 
									Request.Params["_cat"].ToString() );
			}
			// if node was clicked
			else if( Request.Params["_cat"] != null )
			{
				// reverse searched category path
				TreeNode node = Belronor.WiFiOwl.Utils.TreeView.getNodeByData( tvwCfg, Request.Params["_cat"].ToString() );
				if( node != null )
				{
					expandNode( node );
					tvwCfg.SelectedNodeIndex = node.GetNodeIndex();
				}
				AddCategoryToBrowser( Request.Params["_cat"].ToString() );
			}
			else // show root nodes
			{
				RTCategoriesCollection cols = RTIndex.getRootCategories2( Model );
				foreach( IRTCategory col in cols )
				{
					AddCategoryToBrowser( col.Path );
					break;
				}
			}
		}
				
		/// <summary>
		/// Processes post params and output
		/// </summary>
		private void paramsProcessor()
		{
			try
			{
				if (Request.Params["act"] != null)
				{
					string action = Request.Params["act"].ToString().ToUpper();
					verifyParameters( VerifyParametersMode.vpmBase );
					string path = GetResultFolder(Request.Params["_rt"].ToString(), 
						Request.Params["_cat"].ToString() );
					if (action == "ADD")
					{
						verifyParameters( VerifyParametersMode.vpmName );
						string mailTo = null;
						if (Request.Params["mailto"]!= null)
							mailTo = Request.Params["mailto"].ToString();
						if(Request.Params["shdtsk"]!= null && Request.Params["name"]!= null)
						{
							try
							{
								string taskName = Request.Params["name"]; taskName = taskName.Split(":".ToCharArray())[0];
								m_action = new LogAction( null, taskName, "Task has been assigned by schedule", DateTime.Now);
								BTasks.createAction(m_action);
							}
							catch(Exception e)
							{
								Log.writeException( LogLevel.Errors, e );
							}
						}
						storeNewResults( 
							Request.Params["_cat"].ToString(), 
							Request.Params["_rt"].ToString(), 
							Request.Params["name"].ToString(), path, 
							Request.Params["mode"].ToString(),
							mailTo );

						if(m_action != null)
							BTasks.setActionStatus(m_action, ActionStatus.Ok, DateTime.Now);
					}
					if (action == "DELETE" && AccessLevel == AccessLevelWrite) 
					{
						verifyParameters( VerifyParametersMode.vpmHolder );
						deleteResults( 
							Request.Params["_rt"].ToString(), 
							path, 
							Request.Params["hld"].ToString() );
					}
					if (action == "RENAME" && AccessLevel == AccessLevelWrite) 
					{
						verifyParameters( VerifyParametersMode.vpmName );
						verifyParameters( VerifyParametersMode.vpmHolder );
						renameResults( 
							Request.Params["_rt"].ToString(), 
							path, 
							Request.Params["hld"].ToString(), 
							Request.Params["name"].ToString() );
					}
					Response.Redirect(SiteLayout.RepSavedResults + "?_rt="
						+ HttpUtility.UrlEncode(Request.Params["_rt"].ToString())
						+ "&_cat="
						+ Request.Params["_cat"].ToString());
				}
				updateRightPanel();
			}
			catch( ThreadAbortException e )
			{
				throw e;
			}
			catch( Exception exc )
			{
				try
				{
					if(m_action != null && m_action.Status != ActionStatus.Ok)
					{
						if(exc is IncorrectIdException)
						{
							BTasks.addEvent(m_action, EventType.Error, "Error occured during report generation", 
								"Action definition is invalid. Please, correct the task action definition.");
						}
						else
						{
							BTasks.addEvent(m_action, EventType.Error, "Error occured during report generation", exc.Message);
						}
						BTasks.setActionStatus(m_action, ActionStatus.Failed, DateTime.Now);
					}
				}
				catch(Exception e)
				{
					Log.writeException( LogLevel.Errors, e );
				}
				Log.writeFailed( LogLevel.Errors, "Page failed with the exception : " + exc.ToString() );
				updateRightPanel();
				throw exc;
			}
		}

		#endregion

		#region web code
		
		private void Page_Load(object sender, System.EventArgs e)
		{
			int flag;
			Log.writeStart( out flag, LogLevel.Debug, "Start Page loading..." );
			try
			{
				tvwCfg.Attributes.Add("onselectedindexchange", "OnSelectedNode()");

				LinkButtonReports.HRef = SiteLayout.Reports;
				LinkButtonReportsResults.HRef = SiteLayout.RepSavedResults;
				LinkButtonResentlyRun.HRef = SiteLayout.RepRecentlyRun;  
			
				RTIndex.traverse( new TreeViewBuilder( tvwCfg ), 0 );
			
				tvwCfg.Nodes[0].Expanded = true;
				tvwCfg.AutoPostBack = false;
				
				paramsProcessor();
			}
			catch( Exception exc )
			{
				Log.writeFailed( LogLevel.Errors, "Page failed with the exception : " + exc.ToString() );
				txtException.CssClass = "errorsmsg";
				txtException.Text = exc.Message;		
				pnlException.Visible = true;
			}
			Log.writeOk( flag, LogLevel.Debug, "End Page loading." );
		}

		protected override void OnInit( EventArgs e )
		{
			InitializeComponent();
			base.OnInit( e );
		}

		private void InitializeComponent()
		{
			this.Load += new System.EventHandler(this.Page_Load);
		}

		#endregion
	}
}
