/*
 * Writes one report's output files into a target folder. The constructor creates images/ and
 * copies the placeholder image and style2.css there from domainPath. newHtmlFile then hands out
 * uniquely named HTML writers, and newChartFile hands out numbered PNG streams under charts/. The
 * first HTML file is always start.html; later ones take the template Id plus a counter for that
 * Id. The caller must close every returned writer and stream.
 */
using System;
using System.IO;
using System.Web.UI;

namespace Belronor.WiFiOwl.RepEngine
{
	public class SaveContext
	{
		#region Public methods definition
		/// <summary>
		/// path and domainPath are joined to file names by plain concatenation, so both must end
		/// with a separator. File.Copy without overwrite throws if either target file already
		/// exists.
		/// </summary>
		internal SaveContext(string reportName, string path, string domainPath, string urlBase) {
			m_path = path;
			m_urlBase = urlBase;
			m_reportName = reportName;

			string dstDir = path + "images/";
			Directory.CreateDirectory(dstDir);
			File.Copy(domainPath+"images/empty_placeholder.gif", path+"images/empty_placeholder.gif");
			File.Copy(domainPath+"style2.css", path+"style2.css");
		}

		public HtmlTextWriter newHtmlFile(ReportContext repctx, out string fileName) {
			if (m_htmlFileNamesCount.Count == 0) { 
				m_htmlFileNamesCount.Add("start", -1);
				fileName = "start.html";
			} else {
				string baseName = repctx.ReportTemplate.Id;
				int n = 0;
				if (m_htmlFileNamesCount.ContainsKey(baseName))
				{ 
					// The first file for an Id gets 0, so Id "r1" yields r1_0.html, then
					// r1_1.html.
					n = (int)m_htmlFileNamesCount[baseName] + 1;
					m_htmlFileNamesCount[baseName] = n;
				}
				else
				{ 
					m_htmlFileNamesCount.Add(baseName, 0);
				}

                fileName = String.Format("{0}_{1}.html", baseName, n);
			}

			return new HtmlTextWriter(File.CreateText(m_path + fileName));
		}

		public FileStream newChartFile(ReportContext repctx, out string fileName) {
			fileName = String.Format("chart{0}.png", m_chartsCount);

			string path = m_path + "charts/";
			if (!Directory.Exists(path)){
				Directory.CreateDirectory(path);
			}
			
			FileStream f = File.Create(path + fileName);
			m_chartsCount++;

			// The file is created under charts/, but the name given back is relative to the report
			// folder, e.g. charts/chart0.png.
			fileName = "charts/"+fileName;
			return f;
		}
		#endregion

		#region Public properties definition

		public string UrlBase {
			get { return m_urlBase; }
		}

		public string ReportName {
			get {
				return m_reportName;
			}
		}
		#endregion

		#region Fields of the class
		string m_path;
		string m_urlBase;
		string m_reportName;

		System.Collections.Hashtable m_htmlFileNamesCount = new System.Collections.Hashtable();
		int m_chartsCount = 0;

		#endregion
	}
}
