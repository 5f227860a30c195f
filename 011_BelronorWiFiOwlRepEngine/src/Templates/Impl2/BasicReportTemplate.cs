/*
 * Represents one basic report template. Its index node supplies id, title and a relative file
 * path, and the full template XML is loaded from that file only when a section is first needed.
 * Loading validates against basic_report.xsd, which is read once into a static field, and any
 * validation event aborts the load with a GenericException. Actions, parameters, dataset, layout
 * and charts layout are each built from their element on first request and then reused.
 * ReportTemplates lists the canned and user variants of this report from their own index files.
 */
using System;
using System.Xml;
using System.IO;
using System.Xml.Schema;

using Belronor.WiFiOwl.RepEngine.Actions;
using Belronor.WiFiOwl.RepEngine.Charting;
using Belronor.WiFiOwl.RepEngine.Layout;
using Belronor.WiFiOwl.RepEngine.Dataset;
using Belronor.WiFiOwl.RepEngine.Templates.Parameters;
using Belronor.WiFiOwl.Model;
using Belronor.WiFiOwl.Utils;

namespace Belronor.WiFiOwl.RepEngine.Templates.Impl2 {
	public class BasicReportTemplate : IReportTemplate, IReportStructure {
		ModelProduct m_model = null;

		internal BasicReportTemplate(ModelProduct model, XmlNode indexNode) {
			m_indexNode = indexNode;
			m_model = model;
		}

		/// <summary>
		/// Always basic, because canned and user variants are separate CannedReport objects.
		/// </summary>
		public RTIndex.RTType Type {
			get {
				return RTIndex.RTType.basic;
			}
		}

		#region ReportTemplates
		private RTCollection m_rts = null;
		public RTCollection ReportTemplates {
			get {
				if (m_rts == null) {
					m_rts = new RTCollection();
					// Canned variants get ids like "r1$c2" and user variants "r1!c2", the forms
					// that RTIndex.openReportTemplate splits apart again.
					XmlNodeList nCanned = ((XmlNode)RTIndex._CannedReportsIndexDoc.DocumentElement).SelectNodes(string.Format("//basic-report[@id={0}]/canned-report", xpathLiteral(Id)));
					foreach (XmlNode nCan in nCanned) {
						string id = Id + RTIndex.CANNED_SYMBOL + nCan.Attributes["id"].Value;
						m_rts.Add(id, RTIndex.openReportTemplate(m_model, id));
					}

					XmlNodeList nUdRepts = ((XmlNode)RTIndex._UserReportsIndexDoc.DocumentElement).SelectNodes(string.Format("//basic-report[@id={0}]/canned-report", xpathLiteral(Id)));
					foreach (XmlNode nUdr in nUdRepts) { 
						string id = Id + RTIndex.UDR_SYMBOL + nUdr.Attributes["id"].Value;
						m_rts.Add(id, RTIndex.openReportTemplate(m_model, id));
					}
				}

				return m_rts;
			}
		}
		#endregion

		#region Title
		public string Title {
			get {
				return (m_indexNode.Attributes["title"]!=null) ? m_indexNode.Attributes["title"].Value : "NONAME";
			}
		}
		#endregion

		#region Id
		public string Id {
			get { return m_indexNode.Attributes["id"].Value; }
		}
		#endregion

		#region Explanation
		public string Explanation {
			get {
				// The loaded template must contain an explanation element, or reading InnerText
				// fails on null.
				return _getRtNode().SelectSingleNode("explanation").InnerText;
			}
		}
		#endregion

		#region IsVisible
		public bool IsVisible {
			get {
                return true;
			}
		}
		#endregion

		#region Actions
		private Actions.Actions m_actions = null;
		public Actions.Actions Actions {
			get {
				if (m_actions == null) {
					ParseContext pctx = new ParseContext(this, m_model);
					m_actions = new Actions.Actions(_getRtNode().SelectSingleNode("actions"), pctx);
				}

				return m_actions;
			}
		}
		#endregion

		#region ParametersDefinition
		private ParametersDefinition m_parsdef = null;
		public IParametersDefinition ParametersDefinition {
			get {
				if(m_parsdef == null)
				{
					XmlNode nde = _getRtNode().SelectSingleNode("parameters");
					m_parsdef = new ParametersDefinition(m_model, nde);
				}
				return m_parsdef;
			}
		}
		#endregion

		#region  IReportStructure impl (Non public property)
		#region Dataset
		DatasetTemplate IReportStructure.getDatasetTemplate(ModelProduct model){
			if (m_datasetTemplate == null) {
				ParseContext context = new ParseContext(this, model);
				// The instance is cached on the first call, so later calls get it back even when
				// they pass a different model.
				m_datasetTemplate = new DatasetTemplate(context, 
					_getRtNode().SelectSingleNode("dataset"));
			}

			return m_datasetTemplate;
		}

		DatasetTemplate m_datasetTemplate = null;
		#endregion

		#region Layout
		Layout.Layout IReportStructure.getLayoutTemplate(ModelProduct model){
			if (m_layoutTemplate == null) {
				ParseContext context = new ParseContext(this, model);
				m_layoutTemplate = new Belronor.WiFiOwl.RepEngine.Layout.Layout(context, 
					_getRtNode().SelectSingleNode("layout"));
			}

			return m_layoutTemplate;
		}

		Layout.Layout m_layoutTemplate = null;
		#endregion

		#region ChartsLayout
		ChartsLayout IReportStructure.getChartsLayoutTemplate(ModelProduct model){
			if (m_chartsLayout == null) {
				ParseContext context = new ParseContext(this, model);
				XmlNode node = _getRtNode().SelectSingleNode("charts-layout");
				// charts-layout is optional; without it null is returned and, since nothing is
				// cached, the lookup repeats on each call.
				if (node!=null) {
					m_chartsLayout = new ChartsLayout(context, node);
				}
			}

			return m_chartsLayout;
		}

		ChartsLayout m_chartsLayout = null;
		#endregion
		#endregion

		#region private methods defition

		private XmlNode _getRtNode() {
			if (m_rtNode == null) {
				// filepath is relative to RTIndex.Path, and the document is loaded once per
				// template object, keeping only its root element.
				XmlDocument doc = loadReport(RTIndex.Path +  m_indexNode.Attributes["filepath"].Value);
				m_rtNode = doc.DocumentElement;
			}

			return m_rtNode;
		}

		XmlNode m_indexNode = null;
		XmlNode m_rtNode = null;

		private static string xpathLiteral(string value) {
			if (value.IndexOf('\'') == -1)
				return "'" + value + "'";
			if (value.IndexOf('"') == -1)
				return "\"" + value + "\"";
			return "concat('" + value.Replace("'", "',\"'\",'") + "')";
		}

		#region static properties and methods 
		/// <summary>
		/// Severity is not checked, so warnings abort the load just like errors.
		/// </summary>
		private static void onValidationError(object sender, ValidationEventArgs args) {
			throw new GenericException("Invalid report template schema:\n\tline:{0},\n\tposition:{1},\n\tmessage:'{2}'",
				args.Exception.LineNumber,
				args.Exception.LinePosition,
				args.Message);
		}

		private static XmlDocument loadReport(string fileName) {
			XmlDocument doc = new XmlDocument();
			XmlTextReader tr = new XmlTextReader(fileName);
			// The text reader resolves nothing itself; only the validating reader below gets a
			// resolver.
			tr.XmlResolver = null;
			XmlValidatingReader vr = new XmlValidatingReader(tr);
			try {
				// Without a resolver the validating reader never looks into Schemas, so every
				// element would be reported as undeclared.
				vr.XmlResolver = new XmlUrlResolver();
				vr.ValidationType = ValidationType.Schema;
				vr.ValidationEventHandler += new ValidationEventHandler(onValidationError);
				vr.Schemas.Add(ReportXmlSchema);
				// Load reads through the validating reader, so the handler runs during parsing and
				// its exception stops the load; the finally still closes the reader.
				doc.Load(vr);
			}
			finally {
				vr.Close();
			}

			return doc;
		}

		#region ReportXmlSchema

		private static System.Xml.Schema.XmlSchema ReportXmlSchema {
			get {
				if (m_reportXmlSchema == null) {
					// Read on first use; every later template load in the process reuses the same
					// schema object.
					Stream stm = File.OpenRead(RTIndex.Path + "basic_report.xsd");
					m_reportXmlSchema = System.Xml.Schema.XmlSchema.Read(stm, null);
				}

				return m_reportXmlSchema;
			}
		}
		private static System.Xml.Schema.XmlSchema m_reportXmlSchema = null;
		#endregion

		#endregion

		#endregion
	}
}
