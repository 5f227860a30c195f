/*
 * Wraps one category element of the basic reports index and exposes its title, path, report
 * templates and child categories. A category is built either from an already selected node plus
 * its owner, or by walking a delimiter-separated path down the index. Both constructors end in
 * parseIndexNode, and every other member reads m_node. Templates and child categories are read on
 * first access and cached, while recently run templates are read again on every access.
 */
using System;
using System.Xml;
using Belronor.WiFiOwl.Model;
using Belronor.WiFiOwl.Utils;

namespace Belronor.WiFiOwl.RepEngine.Templates.Impl2 {
	public class BasicRTCategory : IRTCategory {
		#region Constructors
		internal ModelProduct m_model = null;

		internal BasicRTCategory(ModelProduct model, IRTCategory owner, XmlNode tcNode) {
			m_model = model;
			parseIndexNode(tcNode);
			// Root categories have no owner, so their path is just their id; a child joins its
			// owner's path and its own id with the path delimiter.
			m_path = owner != null 
				? Str.concat(owner.Path, Id, RTIndex.PATH_DELIMETER_S) 
				: Id;
		}

		internal BasicRTCategory(ModelProduct model, string path) {
			m_model = model;
			m_path = path;
			string ct = "categories";
			// Each path segment adds a category[@id=...] step below categories, so a nested path
			// selects its node through every ancestor.
			foreach (string p in Path.Split(RTIndex.PATH_DELIMETER)) {
				Str.concat(ref ct, string.Format("category[@id={0}]", xpathLiteral(p)), "/");
			}

			try {
				XmlNode nd = RTIndex._BasicReportsIndexDoc.DocumentElement.SelectSingleNode(ct);
				if (nd == null)
					throw new RTIndexException("Template category '{0}' doesn't exists", path);

				parseIndexNode(nd);
			}
			catch (Exception e){
				throw new GenericException("An error occured while geting the categories of report`s templates : {0}", e.Message);
			}
		}

		#endregion

		#region Private properties
		private string Id {
			get {
				return m_node.Attributes["id"].Value;
			}
		}

		#endregion

		#region Public properties

		#region Title
		public string Title {
			get {
				return m_node.Attributes["title"].Value;
			}
		}
		#endregion

		#region Path
		string m_path;
		public string Path {
			get {
				return m_path;
			}
		}
		#endregion

		#region ReportTemplates
		private RTCollection m_rts = null;
		public RTCollection ReportTemplates {
			get {
				if (m_rts == null) {
					m_rts = new RTCollection();
					XmlNodeList tRepXml = m_node.SelectNodes("ref-report");
					foreach (XmlNode refR in tRepXml) {
						string id = refR.Attributes["id"].Value;
						m_rts.Add(id, RTIndex.openReportTemplate(m_model, id));
					}
				}

				return m_rts;
			}
		}
		#endregion

		#region RecentlyRunTemplates
		public RTCollection RecentlyRunTemplates { 
			get {
				RTCollection rts = new RTCollection();
				XmlDocument doc = RTIndex._RecentlyRunReportsIndexDoc;
				// The //canned-report query covers the whole recently run index, not only this
				// category, and the category returned through cat is ignored.
				XmlNodeList tRepXml = doc.DocumentElement.SelectNodes("//canned-report");
				foreach (XmlNode refR in tRepXml) {
					string id = refR.Attributes["id"].Value;
					string cat = null;
					rts.Add(id, RTIndex.openRecentlyRunTemplate(m_model, id, ref cat));
				}

				return rts;
			}
		}
		#endregion

		#region Categories
		RTCategoriesCollection m_rtcats = null;

		public RTCategoriesCollection Categories {
			get {
				if (m_rtcats == null) {
					m_rtcats = new RTCategoriesCollection();
					try {
						foreach (XmlNode tCat in m_node.SelectNodes("category")) {
							// Passing this as owner gives each child a path that extends this
							// category's path.
							m_rtcats.Add(
								tCat.Attributes["id"].Value, 
								new BasicRTCategory(m_model, this, tCat));
						}
					}
					catch(Exception e){
						throw new GenericException("An error occured while geting the categories of report`s templates : {0}", e.Message);
					}
				}

				return m_rtcats;
			}
		}
		#endregion

		#endregion

		#region Working methods definition

		public bool isReportVisible(string id) {
			// Only the text before the first '!' or '$' is kept, so "r1$c2" is checked as "r1".
			int ind = id.IndexOfAny(new char[]{RTIndex.UDR_SYMBOL[0],RTIndex.CANNED_SYMBOL[0]});
			if (ind != -1)
				id = id.Substring(0,ind);

			XmlNode n = m_node.SelectSingleNode(string.Format("ref-report[@id={0}]",xpathLiteral(id)));
			if (n==null)
				throw new GenericException("Report with id='{0}' not found in category '{1}'", id, Path);

			if (n.Attributes["visible"] == null)
				return true;

			// XmlConvert.ToBoolean accepts only true, false, 1 or 0 and throws on anything else.
			return XmlConvert.ToBoolean(n.Attributes["visible"].Value);
		}

		public bool isReportVisible(IReportTemplate rt) {
			return isReportVisible(rt.Id);
		}

		internal XmlNode getReptIndexNode(string reptName) {
			XmlNode n = m_node.SelectSingleNode(string.Format("report-template[@name={0}]", xpathLiteral(reptName)));
			if (n == null)
				throw new GenericException("Invalid report name='{1}' for category path='{0}'", Path, reptName); 

			return n;
		}

		void parseIndexNode(XmlNode node) {
			m_node = node;
		}

		/// <summary>
		/// XPath 1.0 literals have no escape, so a value holding both quote kinds is split: a'b"c
		/// becomes concat('a',"'",'b"c').
		/// </summary>
		private static string xpathLiteral(string value) {
			if (value.IndexOf('\'') == -1)
				return "'" + value + "'";
			if (value.IndexOf('"') == -1)
				return "\"" + value + "\"";
			return "concat('" + value.Replace("'", "',\"'\",'") + "')";
		}

		#endregion


		#region Class fields
		XmlNode m_node;
		#endregion
	}
}
