/*
 * Static index of report templates kept in XML files. The basic and canned indexes sit under the
 * configured templates directory, and the user and recently run indexes under the reports
 * directory. The basic and canned documents are loaded once under their own locks and shared. The
 * user and recently run documents are reloaded on every access, with an empty default when loading
 * fails. Ids take the forms reportId, reportId$cannedId and reportId!cannedId, which
 * openReportTemplate resolves. traverse hands each category and report to a builder, threading one
 * product through its callbacks.
 */
using System;
using System.Xml;

using System.Web;
using System.Configuration;
using Belronor.WiFiOwl.RepEngine.Templates.Impl2;
using Belronor.WiFiOwl.CommonTools;
using Belronor.WiFiOwl.Model;
using Belronor.WiFiOwl.Utils;

namespace Belronor.WiFiOwl.RepEngine.Templates {
	public partial class RTIndex {
		#region Static properties and methods

		/// <summary>
		/// Only the first character of each symbol is used, as the separator between a basic report
		/// id and a canned or user report id.
		/// </summary>
		public const string UDR_SYMBOL = "!";
		public const string CANNED_SYMBOL = "$";

		internal static char PATH_DELIMETER = '/';
		internal static string PATH_DELIMETER_S = "/";
		public static string CANNED_REPORTS_CATEGORY = "canned";

		#region Public static properties

		/// <summary>
		/// Top-level categories are visited in document order, and each result becomes the product
		/// for the next, so the builder accumulates one result.
		/// </summary>
		public static object traverse(IRTIndexBuilder builder, object product) {
			Traverser tr = new Traverser(_BasicReportsIndexDoc, builder);
			foreach (XmlNode tg in _BasicReportsIndexDoc.DocumentElement.SelectNodes("categories/category")) {
				product = tr.processCategoryNode(null, tg, product);
			}
			return product;
		}

		#region CannedReportsFilePath
		internal static string CannedReportsFilePath {
			get {
				return Path + "cr_index.xml";
			}
		}
		#endregion

		#region FilePath
		internal static string FilePath {
			get {
				return Path + "index.xml";
			}
		}
		#endregion

		#region Path
		internal static string Path {
			get {
                // If report_templates_dir is missing, the null setting concatenates as empty and
                // the application root is used; the setting needs a trailing separator because
                // file names are appended directly.
                string sRoot = System.Web.HttpRuntime.AppDomainAppPath;
                string p = ConfigurationSettings.AppSettings["report_templates_dir"];
                p = sRoot + p;
				return p;
			}
		}
		#endregion

		#region ReportsPath
		internal static string ReportsPath {
			get {
				return HttpRuntime.AppDomainAppPath + ConfigurationSettings.AppSettings["report_dir"];
			}
		}
		#endregion

		#region _BasicReportsIndexFilePath
		private static string _BasicReportsIndexFilePath {
			get {
				return Path + "basic_reports_index.xml";
			}
		}
		#endregion

		#region _CannedReportsIndexFilePath
		private static string _CannedReportsIndexFilePath {
			get {
				return Path + "canned_reports_index.xml";
			}
		}
		#endregion

		#region _UserReportsIndexFilePath
		public static string _UserReportsIndexFilePath {
			get {
				return ReportsPath + "user_reports_index.xml";
			}
		}
		#endregion

		#region _RecentlyRunReportsIndexFilePath
		public static string _RecentlyRunReportsIndexFilePath {
			get {
				return ReportsPath + "recently_run_reports_index.xml";
			}
		}
		#endregion

		#endregion

		#region Public working methods

		public static RTCategoriesCollection getRootCategories2(ModelProduct model) {
			RTCategoriesCollection rtss = new RTCategoriesCollection();
			try {
				foreach (XmlNode tg in _BasicReportsIndexDoc.DocumentElement.SelectNodes("categories/category")) { 
					// Root categories get no owner, so each path is just the category id; any
					// failure is rewrapped as GenericException with the original message.
					rtss.Add(
						tg.Attributes["id"].Value, 
						new BasicRTCategory(model, null, tg));
					
				}
				return rtss;
			}
			catch(Exception e) {
				throw new GenericException("An error occured while geting the categories of report`s templates : {0}", e.Message);
			}
		}

		/// <summary>
		/// Just recently run reports categories !!! that are no more symbolic links
		/// </summary>
		/// <param name="model"></param>
		/// <returns></returns>
		public static RTCategoriesCollection getRecentlyRunCategories(ModelProduct model) {
			RTCategoriesCollection rtss = new RTCategoriesCollection();
			try {
				foreach (XmlNode tg in _RecentlyRunReportsIndexDoc.DocumentElement.SelectNodes("categories/category")) { 
					rtss.Add(
						tg.Attributes["id"].Value, 
						new BasicRTCategory(model, null, tg));
					
				}
				return rtss;
			}
			catch(Exception e) {
				throw new GenericException("An error occured while getting the recently run categories: {0}", e.Message);
			}
		}

		public static IRTCategory openRTCategory(ModelProduct model, string path) {
			return new BasicRTCategory(model, path);
		}

		public static IReportTemplate openReportTemplate(ModelProduct model, string id) {
			int ind = id.LastIndexOf(PATH_DELIMETER);
			if (ind == -1) {  				
				// id is constructed like reportId or reportId{$ | !}cannedId
				int indSym = id.LastIndexOfAny(new char[]{CANNED_SYMBOL[0], UDR_SYMBOL[0]});
				if (indSym == -1) {
					// basic report id into _BasicReportsIndexDoc
					XmlNode nd = _BasicReportsIndexDoc.DocumentElement.SelectSingleNode(string.Format("//reports/report[@id={0}]", xpathLiteral(id)));
					if (nd != null)
						return new BasicReportTemplate(model, nd);
					
					throw new RTIndexException("Invalid report template id='{0}'", id);
				}

				// canned report id into _CannedReportsIndexDoc ot _UserReportsIndexDoc
				XmlDocument doc = id[indSym] == CANNED_SYMBOL[0] 
					? _CannedReportsIndexDoc 
					: _UserReportsIndexDoc; 
				// fromCanned is true for entries found in the canned index and false for those in
				// the user index.
				bool fromCanned = id[indSym] == CANNED_SYMBOL[0];
				XmlNode ncr = doc.DocumentElement.SelectSingleNode(string.Format("//basic-report[@id={0}]/canned-report[@id={1}]", xpathLiteral(id.Substring(0, indSym)), xpathLiteral(id.Substring(indSym+1))));
				if (ncr != null)
					return new CannedReport(model, ncr, fromCanned, null);

				throw new RTIndexException("Invalid report template id='{0}'", id);
			}

			// id looks like catId/reportId{$ | !}cannedId
			return createReportTemplate(id.Substring(0, ind), id.Substring(ind+1));
		}

		public static IReportTemplate openRecentlyRunTemplate(ModelProduct model, string id, ref string cat) {
			XmlDocument doc = _RecentlyRunReportsIndexDoc;
			// The id is searched across the whole recently run index, and cat receives the
			// parent's category attribute before the template is built.
			XmlNode nrr = doc.DocumentElement.SelectSingleNode(string.Format("//canned-report[@id={0}]", xpathLiteral(id)));
			if (nrr != null) {
				cat = ((XmlElement)nrr.ParentNode).GetAttribute("category");
				string cannedId = ((XmlElement)nrr).GetAttribute("cannedId");
				if (cannedId == null)
					throw new RTIndexException("Invalid report template id='{0}'", id);

				return new CannedReport(model, nrr, false, cannedId);
			}

			throw new RTIndexException("Invalid report template id='{0}'", id);
		}

		/// <summary>
		/// Deletes all items of Recently Run List which have index
		/// that is greater than limit
		/// </summary>
		public static void restrictRecentlyRunList() {
			XmlDocument doc = _RecentlyRunReportsIndexDoc;
			if (doc.DocumentElement.GetAttribute("entries") == null
				|| String.Empty == doc.DocumentElement.GetAttribute("entries")) {
				// A missing or empty entries attribute defaults to 10; a non-numeric value makes
				// Convert.ToInt32 throw.
				doc.DocumentElement.SetAttribute("entries", "10");
			}

			int rc_limit = Convert.ToInt32(doc.DocumentElement.GetAttribute("entries"));

			XmlNode nrrc = doc.DocumentElement.SelectSingleNode("//categories/category");
			if (nrrc == null)
				throw new GenericException("Recently Run List XML file is broken");

			// The leading // runs the query from the document root, so every canned-report in the
			// document counts toward the limit.
			XmlNodeList rrls = nrrc.SelectNodes("//canned-report");
			// Removal starts from the last entry in document order; with entries=10 and 12
			// entries, two passes remove the final two.
			while (rrls.Count > rc_limit) {
				XmlNode r = rrls.Item(rrls.Count-1);
				XmlNode rc = r.ParentNode;
				// ChildNodes counts every child node of the parent, so an entry is removed on its
				// own only while its parent holds other children.
				if (rc.ChildNodes.Count > 1) 
					rc.RemoveChild(r);
				else
					nrrc.RemoveChild(rc.ParentNode);

				// Selecting again after each removal keeps Count in step with the document.
				rrls = nrrc.SelectNodes("//canned-report");
			}

			// The document is a fresh copy, so saving is what makes the trim visible to later
			// reads; if the file could not be loaded, this writes the default document to disk.
			doc.Save(_RecentlyRunReportsIndexFilePath);
		}

		private static string xpathLiteral(string value) {
			if (value.IndexOf('\'') == -1)
				return "'" + value + "'";
			if (value.IndexOf('"') == -1)
				return "\"" + value + "\"";
			return "concat('" + value.Replace("'", "',\"'\",'") + "')";
		}

		#endregion

		#endregion

		#region Private static properties

		#region _RecentlyRunReportsIndexDoc
		public static XmlDocument _RecentlyRunReportsIndexDoc {
			get {
				// Each access builds a new document, so edits made through one access are not seen
				// by another until saved.
				XmlDocument doc = new XmlDocument();
				doc.XmlResolver = null;
				try {
					doc.Load(_RecentlyRunReportsIndexFilePath);
				}
				catch { 
					doc.LoadXml("<reports-index entries=\"10\"><categories><category title=\"Recently Run Reports\" id=\"1\"/></categories></reports-index>");
				}

				return doc;
			}
		}
		#endregion

		#region _UserReportsIndexDoc
		public static XmlDocument _UserReportsIndexDoc {
			get {
				XmlDocument doc = new XmlDocument();
				doc.XmlResolver = null;
				try {
					doc.Load(_UserReportsIndexFilePath);
				}
				catch{
					// With an empty root, the //basic-report queries against the user index find
					// nothing.
					doc.LoadXml("<canned-reports/>");
				}

				return doc;
			}
		}
		#endregion

		private static XmlDocument m_basicReportsIndexDoc = null;
		internal static XmlDocument _BasicReportsIndexDoc {
			get {
				lock(m_basicReportsIndexDocLock) {
					// If Load throws below, the field already holds a document with no root, so
					// the next access retries the load instead of returning it.
					if(m_basicReportsIndexDoc == null || m_basicReportsIndexDoc.DocumentElement == null) {
						Log.writeStart(LogLevel.fine, "Loading basic reports index doc");
						m_basicReportsIndexDoc = new XmlDocument();
						m_basicReportsIndexDoc.XmlResolver = null;
						m_basicReportsIndexDoc.Load(_BasicReportsIndexFilePath);
						Log.writeOk(LogLevel.fine, "Loading basic reports index doc");
					}
				}
				return m_basicReportsIndexDoc;
			}
		}
		
		private static object m_basicReportsIndexDocLock = new object();
		#region _CannedReportsIndexDoc

		private static XmlDocument m_cannedReportsIndexDoc = null;
		private static object m_cannedReportsIndexDocLock = new object();
		internal static XmlDocument _CannedReportsIndexDoc {
			get {
				lock (m_cannedReportsIndexDocLock) {
					// Same retry rule as the basic index: a document left without a root after a
					// failed load is loaded again.
					if (m_cannedReportsIndexDoc == null
						|| m_cannedReportsIndexDoc.DocumentElement == null) {

						Log.writeStart(LogLevel.fine, "Loading canned reports index doc");
						m_cannedReportsIndexDoc = new XmlDocument();
						m_cannedReportsIndexDoc.XmlResolver = null;
						m_cannedReportsIndexDoc.Load(_CannedReportsIndexFilePath);
						Log.writeOk(LogLevel.fine, "Loading canned reports index doc");
					}
				}

				return m_cannedReportsIndexDoc;
			}
		}
		#endregion

		#endregion

		#region Inner classse, structures

		class Traverser {
			IRTIndexBuilder m_builder;
			XmlDocument m_brDoc = null;
			/// <summary>
			/// The user and canned documents are fetched when the Traverser is created, so one
			/// traversal works on a single copy of each.
			/// </summary>
			XmlDocument m_urDoc = RTIndex._UserReportsIndexDoc;
			XmlDocument m_crDoc = RTIndex._CannedReportsIndexDoc;

			public Traverser(XmlDocument brDoc, IRTIndexBuilder builder) {
				m_brDoc = brDoc;
				m_builder = builder;
			}

			public object processCategoryNode(string path, XmlNode node, object product) {

				string curPath = Str.concat(path, node.Attributes["id"].Value, PATH_DELIMETER_S);
				// The value returned by enterCategory becomes the product for the subcategories
				// and then the reports, and leaveCategory receives the final one.
				object ret = m_builder.enterCategory(curPath, node.Attributes["title"].Value, product);

				foreach (XmlNode m in node.SelectNodes("category")) {
					ret = processCategoryNode(curPath, m, ret);
				}

				foreach (XmlNode m in node.SelectNodes("ref-report")) {
					string id = m.Attributes["id"].Value;
					// Each ref-report is resolved to its report element anywhere in the basic
					// index, and a missing visible attribute means visible.
					XmlNode rn = m_brDoc.SelectSingleNode(string.Format("//report[@id={0}]", xpathLiteral(id)));
					bool visible =  m.Attributes["visible"]==null || XmlConvert.ToBoolean(m.Attributes["visible"].Value);				
					ret = processReportNode(curPath, id, rn, visible, ret);
				}

				return m_builder.leaveCategory(ret);
			}

			public object processReportNode(string catPath, string id, XmlNode node, bool isVisible, object product) {
				int ind = id.LastIndexOfAny(new char[]{CANNED_SYMBOL[0], UDR_SYMBOL[0]});
				// The last '$' or '!' decides the type: "r1" is basic, "r1$c2" canned and "r1!c2"
				// user defined.
				RTType rtype = ind==-1?RTType.basic:(id[ind]==CANNED_SYMBOL[0]?RTType.canned:RTType.user_defined);

				object ret = m_builder.enterReport(rtype, catPath, id, node.Attributes["title"].Value, isVisible, product);

				// A null from enterReport skips this report and all its variants and returns the
				// incoming product, and leaveReport is not called.
				if (ret == null) {
					return product;
				} else {
					product = ret;
				}

				// browse all canned report into _CannedReportsIndexDoc
				XmlNodeList ncrs = m_crDoc.DocumentElement.SelectNodes(string.Format("//basic-report[@id={0}]/canned-report", xpathLiteral(id)));
				foreach (XmlNode ncr in ncrs) {
					string cid = id + CANNED_SYMBOL + ncr.Attributes["id"].Value;
					// Canned variants use their own visible attribute, defaulting to visible, and
					// are processed recursively under the same category path.
					product = processReportNode(catPath, cid, ncr, ncr.Attributes["visible"]==null || XmlConvert.ToBoolean(ncr.Attributes["visible"].Value), product); 
				}

				// browse all canned report into _UserReportsIndexDoc
				XmlNodeList nucrs = m_urDoc.DocumentElement.SelectNodes(string.Format("//basic-report[@id={0}]/canned-report", xpathLiteral(id)));
				foreach (XmlNode ncr in nucrs) {
					string cid = id + UDR_SYMBOL + ncr.Attributes["id"].Value;
					product = processReportNode(catPath, cid, ncr, true, product); 
				}

				return m_builder.leaveReport(product);
			}
		}

		public enum RTType {
			basic = 0,
			canned = 1,
			user_defined = 2,
			// Other names that callers use; a recently run report is a canned one
			ApplicationDefinedReport = basic, RecentlyRunReport = canned, UserDefinedReport = user_defined
		}

		#endregion
	}
}
