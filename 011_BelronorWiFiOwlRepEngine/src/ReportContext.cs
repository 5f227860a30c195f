/*
 * Holds the state for producing one report and renders it as HTML or CSV. Callers either call
 * render or render_csv directly, or call save, which first creates a SaveContext and wraps
 * render's output in a standalone HTML page. Both renderers open the dataset once, write a
 * parameter summary, and then draw charts, tables or both through cached layout objects that share
 * the State hashtable. Child contexts made by the protected constructor reuse the outer context's
 * application and save contexts and get a clone of its parameter values. addToRecentlyRunList
 * records the current template and parameters in the shared recently-run XML index and saves that
 * index to disk.
 */
using System;
using System.Collections;
using System.Text;
using System.IO;
using System.Web;
using System.Web.UI;
using System.Xml;
using Belronor.WiFiOwl.CommonTools;
using Belronor.WiFiOwl.Config;
using Belronor.WiFiOwl.DataReceiver;
using Belronor.WiFiOwl.Utils;
using Belronor.WiFiOwl.RepEngine.Dataset;
using Belronor.WiFiOwl.RepEngine.Layout;
using Belronor.WiFiOwl.RepEngine.Charting;
using Belronor.WiFiOwl.RepEngine.Templates;
using Belronor.WiFiOwl.RepEngine.Templates.Parameters;
using Belronor.WiFiOwl.RepEngine.Templates.Impl2;

namespace Belronor.WiFiOwl.RepEngine
{
	/// <summary>
	/// Базовый класс для контекста при создании отчета.
	/// </summary>
	public abstract class ReportContext {
		internal const int ROWS_IN_PAGE = 10;
		internal const int PAGES_IN_SCROLLER = 10;		

		private IContext m_appctx;
		private IReportTemplate m_rept;
		private IRTCategory m_cat;
		private DateTimePeriod m_realPeriod;

		/// <summary>
		/// Subclasses decide how state-change links, chart links and child contexts are built.
		/// </summary>
		protected internal abstract string createChangeStateHyperLink(string key, object val);
		protected internal abstract string createChartHyperLink(ChartInfo ci);
		protected internal abstract ReportContext createChildContext(IRTCategory cat, IReportTemplate rt);
		public bool isOnlyMonitoredDevices() {
			return m_appctx.isOnlyMonitoredDevices();
		}

		//save-related operations
		private SaveContext m_savectx = null;

		/// <summary>
		/// Created lazily by the ParametersValues getter from the template's parameter definition,
		/// unless the child constructor or setParametersValues has already supplied it.
		/// </summary>
		private ParametersValuesCollection m_parametersValues = null;

		private Layout.Layout m_layout = null;
		private ChartsLayout m_chartsLayout = null;

		/// <summary>
		/// The same hashtable is passed to both layout renderers on every render call, so anything
		/// one layout stores stays visible to the other and to later renders.
		/// </summary>
		private Hashtable m_state = new Hashtable();

		/// <summary>
		/// Stays null until the first render or render_csv, so DataSet returns null before
		/// rendering; after that the opened dataset is reused.
		/// </summary>
		private ReportDataset m_dataset = null;
		/// <summary>
		/// Only contexts built by the protected constructor keep this default, because the public
		/// constructor replaces it with RepGenerator.aspx.
		/// </summary>
		private string m_reportPage = "RepEngine.aspx";
		
		/// <summary>
		/// The extra names are aliases with the same underlying values: Never and NONE equal none,
		/// Always and DETAILED equal full, and Checked equals titleonly.
		/// </summary>
		public enum SummaryMode { none, full, titleonly,
			Never = none, NONE = none, Always = full, DETAILED = full, Checked = titleonly};

		ReportContext.SummaryMode m_summaryMode = ReportContext.SummaryMode.full;
		private double m_reliability = 100;


		/// <summary>
		/// Конструктор ReportContext.
		/// </summary>
		/// <param name="cat">текущая категория</param>
		/// <param name="rept">созданный на основе cat объект, представляющих рассчитываемый отчет</param>
		public ReportContext(IContext appctx, IRTCategory cat, IReportTemplate rept)
		{
			m_appctx = appctx;

			m_rept = rept;
			m_cat = cat;

			ReportPage = "RepGenerator.aspx";
		}

		/// <summary>
		/// Builds a nested context that takes AppContext and SaveContext from outerCtx and clones
		/// its parameter values, passing isDrillDown to the clone. Reading
		/// outerCtx.ParametersValues creates the outer values first if they were still null.
		/// </summary>
		protected ReportContext(ReportContext outerCtx, IRTCategory cat, IReportTemplate rept, bool isDrillDown)
		{
			m_rept = rept;
			m_cat = cat;

			m_appctx = outerCtx.AppContext;
			m_savectx = outerCtx.SaveContext;

			m_parametersValues = outerCtx.ParametersValues.clone(
				AppContext,
				isDrillDown);
		}

		/// <summary>
		/// The save context is set before rendering, so isSaving returns true and SaveContext is
		/// available to any code that runs during render.
		/// </summary>
		public void save(string name, string path, string domainPath, string urlBase)
		{
			m_savectx = new SaveContext(name, path, domainPath, urlBase);
			save();
		}

		internal string save()
		{
			HtmlTextWriter wr = null;
			string path;
			try {
				// newHtmlFile receives this context and returns the written file's path through
				// path. The finally block closes the writer even when rendering throws, but the
				// exception still propagates to the caller.
				wr = SaveContext.newHtmlFile(this, out path);
				_startHtmlPage(wr);
				render(wr);
				_finishHtmlPage(wr);
			} finally {
				if (wr != null) {
					wr.Close();
				}
			}

			return path;
		}

		/// <summary>
		/// The file name report.csv is appended directly to path, so path needs a trailing
		/// separator. This method leaves the save context unchanged.
		/// </summary>
		public void save_csv(string name, string path, string domainPath, string urlBase)
		{
			StreamWriter wr = null;
			try {
				wr = new StreamWriter(path + "report.csv");
				render_csv(wr);
			} finally {
				if (wr != null) {
					wr.Close();
				}
			}
		}	

		public bool isSaving()
		{
			return  m_savectx != null;
		}

		protected internal SaveContext SaveContext
		{
			get
			{
				return m_savectx;
			}
		}	
	
		/// <summary>
		/// Leaves html, body and a margined div open. _finishHtmlPage closes exactly these three,
		/// so the two methods must stay paired around render.
		/// </summary>
		private void _startHtmlPage(HtmlTextWriter wr) {
			wr.RenderBeginTag("html");
			wr.RenderBeginTag("head");
			wr.RenderBeginTag("title");
			wr.Write(ReportTemplate.Title);
			wr.RenderEndTag();
			wr.AddAttribute("href", "style2.css");
			wr.AddAttribute("rel", "stylesheet");
			wr.RenderBeginTag("link");
			wr.RenderEndTag();
			wr.RenderEndTag();
			wr.RenderBeginTag("body");
			wr.AddStyleAttribute("margin-top", "10");
			wr.AddStyleAttribute("margin-bottom", "10");
			wr.AddStyleAttribute("margin-left", "10%");
			wr.AddStyleAttribute("margin-right", "10%");
			wr.RenderBeginTag("div");
		}
		
		private void _finishHtmlPage(HtmlTextWriter wr) {
			wr.RenderEndTag();
			wr.RenderEndTag();
			wr.RenderEndTag();
		}

		/// <summary>
		/// Реализация свойства IReportContext.ParamatersValues
		/// </summary>
		public ParametersValuesCollection ParametersValues
		{
			get {
				if (m_parametersValues == null)
					m_parametersValues =  new ParametersValuesCollection(AppContext, ReportTemplate.ParametersDefinition);
				return m_parametersValues;
			}
		}

		public void setParametersValues(ParametersValuesCollection newParameters) {
			m_parametersValues = newParameters;
		}

		/// <summary>
		/// temp!!!
		/// </summary>
		internal System.Type getParameterType(string name)
		{   
			// Only these four names are recognised; any other name throws InvalidTermException.
			switch (name)
			{
				case "period":
					return typeof(DateTimePeriod);
				case "period2":
					return typeof(DateTimePeriod);
				case "scope":
					return typeof(int);
				case "reportFlag":
					return typeof(int);
				default:
					throw new InvalidTermException("parameter name", name);

			}
		}

		/// <summary>
		/// временное решение! Надо все так или полностью переделывать - возвращать ScopeObject и т.д.
		/// </summary>
		internal object getParameterValue(string name)
		{
			switch(name) {
				case "period" :
					return ParametersValues.Period;
				case "period2" :
					return ParametersValues.Period2;
				case "scope" :
					// With a pick-up scope the owner is returned even when items are selected.
					// Otherwise the first selected item is returned, and the owner is used when
					// nothing is selected. For example, Items [42, 17] without pick-up returns 42.
					if (ReportTemplate.ParametersDefinition.ScopeDef.HasPickUp) {
						return ParametersValues.Scope.ActualOwner;
					}
					else if (ParametersValues.Scope.Items.Count == 0) {
						return ParametersValues.Scope.ActualOwner;
					} else {
						return ParametersValues.Scope.Items[0];
					}
				case "acuracy" :
					// Returns -1 to mark accuracy as absent when the template has no accuracy or
					// no value was set.
					if (!ReportTemplate.ParametersDefinition.HasReportAcuracy || !ParametersValues.IsDefined.ReportAcuracy) return -1;
					return ParametersValues.ReportAcuracy;
				case "reportFlag" :
					return ParametersValues.ReportFlag;
				default:
					throw new InvalidTermException("parameter name", name);
			}
		}

		/// <summary>
		/// Отобразить отчет, используя объект, в котором формируетеся вывод.
		/// </summary>
		/// <param name="_writer">контейнер для вывода данных</param> 
		public void render(HtmlTextWriter _writer)
		{
			// Charts and tables go into this buffer rather than into _writer, so a
			// NotEnoughDataException can discard them. The summary, by contrast, is written
			// straight to _writer and stays in the output.
			StringBuilder sb = new StringBuilder();
			HtmlTextWriter w = new HtmlTextWriter(new StringWriter(sb));
			bool hideOutput = false;
			
			try {
				IReportStructure structTemplate = ReportTemplate as IReportStructure;

				if (m_dataset == null) {
					m_dataset = structTemplate.getDatasetTemplate(AppContext.Model).openDataset(this);
				}

				if(SummaryShowMode != SummaryMode.none)	{
					_renderReportSummary(_writer);
				}

				// A table representation skips charts and a chart representation skips tables; any
				// other value renders both, with charts first.
				if (ParametersValues.Representation != Belronor.WiFiOwl.RepEngine.Templates.Parameters.Representation.table) {
					if (m_chartsLayout == null) {
						m_chartsLayout = structTemplate.getChartsLayoutTemplate(AppContext.Model);
					}
					// The charts layout template may be null, in which case no charts are drawn;
					// while it stays null it is fetched again on every render.
					if (m_chartsLayout != null) {
						m_chartsLayout.render(this, w, m_state);
					}
				}

				if (ParametersValues.Representation != Belronor.WiFiOwl.RepEngine.Templates.Parameters.Representation.chart) {
					if (m_layout == null) {
						m_layout = structTemplate.getLayoutTemplate(AppContext.Model);
					}
					m_layout.render(this, w, m_state);
				}
			} catch(NotEnoughDataException e) {
				hideOutput = true;
				_writer.AddAttribute(HtmlTextWriterAttribute.Class, "div0");
				_writer.RenderBeginTag(HtmlTextWriterTag.Div);
				_writer.WriteLine(e.Message);
				_writer.RenderEndTag();
			}
			if(!hideOutput) {
				_writer.Write(sb.ToString());
			}
		}

		/// <summary>
		/// Отобразить отчет, используя объект, в котором формируетеся вывод.
		/// </summary>
		/// <param name="writer">контейнер для вывода данных</param> 
		public void render_csv(StreamWriter writer)
		{
			// Follows the same flow as render, but writes directly to the stream, with no
			// buffering and no handling of NotEnoughDataException.
			IReportStructure structTemplate = ReportTemplate as IReportStructure;

			if (m_dataset == null) {
				m_dataset = structTemplate.getDatasetTemplate(AppContext.Model).openDataset(this);
			}

			if (SummaryShowMode != SummaryMode.none) {
				_renderReportSummary_csv(writer);
			}

			if (ParametersValues.Representation != Belronor.WiFiOwl.RepEngine.Templates.Parameters.Representation.table) {
				if (m_chartsLayout == null) {
					m_chartsLayout = structTemplate.getChartsLayoutTemplate(AppContext.Model);
				}
				if (m_chartsLayout != null) {
					m_chartsLayout.render_csv(this, writer, m_state);
				}
			}

			if (ParametersValues.Representation != Belronor.WiFiOwl.RepEngine.Templates.Parameters.Representation.chart) {
				if (m_layout == null) {
					m_layout = structTemplate.getLayoutTemplate(AppContext.Model);
				}
				m_layout.render_csv(this, writer, m_state);
			}
		}

		private void _renderReportSummary_csv(StreamWriter writer)
		{
			writer.WriteLine(TextContainer.removeTags(ReportTemplate.Title));
			writer.WriteLine(TextContainer.removeTags(ToolTips.processText(ReportTemplate.Explanation, false)));


			// Templates with any other period setting write no period line.
			switch (ReportTemplate.ParametersDefinition.TimePeriodsDef) {
				case TimePeriods.one:
					writer.WriteLine(CsvUtils.formatDateForCsv("\"Actual time period:\"", ParametersValues.Period));
					break;
				case TimePeriods.two:
					writer.WriteLine(CsvUtils.formatDateForCsv("\"Actual time period:\"", ParametersValues.Period));
					writer.WriteLine(CsvUtils.formatDateForCsv("\"Compared time period\"", ParametersValues.Period2));
					break;
			}

			bool hasPickUp = ReportTemplate.ParametersDefinition.ScopeDef.HasPickUp;
			bool reportedObjectRendered = false;
			// A pick-up template with selected items lists every item. Without pick-up only the
			// first item is shown, and with no items the actual owner is shown instead. Instances
			// that Cfg cannot resolve are skipped without output.
			if (ParametersValues.Scope.Items.Count > 0 && hasPickUp != false) {
				writer.WriteLine(TextContainer.removeTags(String.Format("Reported {0} list:", ReportTemplate.ParametersDefinition.ScopeDef.ItemsMember.Title)) + ";");
				foreach (int instanceId in ParametersValues.Scope.Items) {
					Instance i = AppContext.Cfg.getInstance(AppContext, instanceId);
					if (i != null) {
						writer.WriteLine(TextContainer.removeTags(Cfg.getDisplayAs(AppContext, i)) + ";");
					}
				}
			} else if (ParametersValues.Scope.Items.Count > 0) {
				Instance i = AppContext.Cfg.getInstance(AppContext, (int)ParametersValues.Scope.Items[0]);
				if (i != null) {
					writer.Write(TextContainer.removeTags(String.Format("Reported {0}", i.Class.Title)) + ";");
					writer.WriteLine(TextContainer.removeTags(Cfg.getDisplayAs(AppContext, i)) + ";");
					reportedObjectRendered = true;
				}
			} else {
				Instance i = AppContext.Cfg.getInstance(AppContext, ParametersValues.Scope.ActualOwner);
				if (i != null) {
					writer.Write(TextContainer.removeTags(String.Format("Reported {0}", i.Class.Title)) + ";");
					writer.WriteLine(TextContainer.removeTags(Cfg.getDisplayAs(AppContext, i)) + ";");
					reportedObjectRendered = true;
				}
			}
			// Each owner is written as Parent, except the actual owner when it was already written
			// as the reported object. For example, with no items and ActualOwner 9 resolved, owner
			// 9 is skipped; in the list case reportedObjectRendered stays false, so 9 is still
			// written.
			foreach (int ownerId in ParametersValues.Scope.Owners) {
				Instance i = AppContext.Cfg.getInstance(AppContext, ownerId);
				if (i != null) {
					if (ownerId != ParametersValues.Scope.ActualOwner || !reportedObjectRendered) {
						writer.Write(TextContainer.removeTags(String.Format("Parent {0}", i.Class.Title)) + ";");
						writer.WriteLine(TextContainer.removeTags(Cfg.getDisplayAs(AppContext, i)) + ";");
					}
				}
			}
		}

		private void _renderReportSummary(HtmlTextWriter wr)
		{
		  if((SummaryShowMode == SummaryMode.none)) return;
		  // In titleonly mode the div is centered and closed right after the title, so the
		  // explanation, periods and scope are left out.
		  if(SummaryShowMode == SummaryMode.titleonly) wr.AddStyleAttribute(HtmlTextWriterStyle.TextAlign,"center");
		  wr.AddAttribute(HtmlTextWriterAttribute.Class, "div1");
		  wr.RenderBeginTag(HtmlTextWriterTag.Div);
		  wr.AddAttribute(HtmlTextWriterAttribute.Class, "header0");
		  wr.RenderBeginTag(HtmlTextWriterTag.P);
		  wr.Write(HttpUtility.HtmlEncode(ReportTemplate.Title));
		  wr.RenderEndTag();
		  
		  if(SummaryShowMode == SummaryMode.titleonly)
			{
			  wr.RenderEndTag();
			  return;
			}

		  wr.AddAttribute(HtmlTextWriterAttribute.Class, "normal0");
		  wr.RenderBeginTag(HtmlTextWriterTag.P);
			// Encoding runs before ToolTips.processText, so only the raw explanation text is
			// escaped, not what processText adds to it.
			wr.Write(ToolTips.processText(HttpUtility.HtmlEncode(ReportTemplate.Explanation)));
		  wr.RenderEndTag();
	      
		  // An empty paragraph separates the explanation from the parameter block.
		  wr.RenderBeginTag(HtmlTextWriterTag.P);
		  wr.RenderEndTag();
		  wr.AddAttribute(HtmlTextWriterAttribute.Class, "normal0");
		  wr.RenderBeginTag(HtmlTextWriterTag.P);

		  switch(ReportTemplate.ParametersDefinition.TimePeriodsDef)
			{
				case  TimePeriods.one:
					_renderPeriod(wr, "Actual time period", ParametersValues.Period);
					break;
				case TimePeriods.two:
					_renderPeriod(wr, "Actual time period", ParametersValues.Period);
					_renderPeriod(wr, "Compared time period", ParametersValues.Period2);
					break;
			}

			bool hasPickUp = ReportTemplate.ParametersDefinition.ScopeDef.HasPickUp;
			bool reportedObjectRendered = false;
			wr.WriteFullBeginTag("br");
			// Follows the same scope rules as the CSV summary, but renders the pick-up list as a
			// bulleted list.
			if (ParametersValues.Scope.Items.Count > 0 && hasPickUp != false) {
				_renderParameter(wr, String.Format("Reported {0} list", ReportTemplate.ParametersDefinition.ScopeDef.ItemsMember.Title), null);
				wr.RenderBeginTag(HtmlTextWriterTag.Ul);
				foreach (int instanceId in ParametersValues.Scope.Items) {
					Instance i = AppContext.Cfg.getInstance(AppContext, instanceId);
					if (i != null) {
						wr.RenderBeginTag(HtmlTextWriterTag.Li);
						wr.Write(HttpUtility.HtmlEncode(Cfg.getDisplayAs(AppContext, i)));
						wr.RenderEndTag();
					}
				}
				wr.RenderEndTag();
			} else {
				if (ParametersValues.Scope.Items.Count > 0) {
					Instance i = AppContext.Cfg.getInstance(AppContext, (int)ParametersValues.Scope.Items[0]);
					if (i != null) {
						_renderParameter(wr, String.Format("Reported {0}", i.Class.Title), Cfg.getDisplayAs(AppContext, i));
						reportedObjectRendered = true;
					}
				} else {
					Instance i = AppContext.Cfg.getInstance(AppContext, ParametersValues.Scope.ActualOwner);
					if (i != null) {
						_renderParameter(wr, String.Format("Reported {0}", i.Class.Title), Cfg.getDisplayAs(AppContext, i));
						reportedObjectRendered = true;
					}
				}
				// This line break is written only after a single reported object, not after the
				// bulleted list.
				wr.WriteFullBeginTag("br");
			}
			foreach (int ownerId in ParametersValues.Scope.Owners) {
				Instance i = AppContext.Cfg.getInstance(AppContext, ownerId);
				if (i != null) {
					if (ownerId != ParametersValues.Scope.ActualOwner || !reportedObjectRendered) {
						_renderParameter(wr, String.Format("Parent {0}", i.Class.Title), Cfg.getDisplayAs(AppContext, i));
					}
				}
			}

			// Closes the parameter paragraph and the div1 block opened at the start of this
			// method.
			wr.RenderEndTag(); // </p>
			wr.RenderEndTag(); // </div>
		}

		private void _renderPeriod(HtmlTextWriter wr, string title, DateTimePeriod period)
		{
			wr.AddAttribute(HtmlTextWriterAttribute.Class, "bold0");
			wr.RenderBeginTag(HtmlTextWriterTag.Span);
			wr.Write(title + ":");
			wr.RenderEndTag();
			wr.Write(" from ");
			wr.AddAttribute(HtmlTextWriterAttribute.Class, "header0");
			wr.RenderBeginTag(HtmlTextWriterTag.Span);
			// Start and end are converted with ToLocalTime, so the displayed times depend on the
			// server's time zone.
			wr.Write("{0}", period.Start.ToLocalTime());
			wr.RenderEndTag();
			wr.Write(" to ");
			wr.AddAttribute(HtmlTextWriterAttribute.Class, "header0");
			wr.RenderBeginTag(HtmlTextWriterTag.Span);
			wr.Write("{0}", period.End.ToLocalTime());
			wr.RenderEndTag();
			wr.WriteFullBeginTag("br");
		}

		private void _renderParameter(HtmlTextWriter wr, string title, string val)
		{
			wr.AddAttribute(HtmlTextWriterAttribute.Class, "bold0");
			wr.RenderBeginTag(HtmlTextWriterTag.Span);
			wr.Write(title + ":");
			wr.RenderEndTag();
			// The value is HTML-encoded here, so callers pass raw display text; a null value
			// leaves just the title followed by a space.
			wr.Write(" " + HttpUtility.HtmlEncode(val));
			wr.WriteFullBeginTag("br");
		}

		public void addToRecentlyRunList(string cat)
		{
			// Edits the document shared through RTIndex in memory and then writes it back to disk.
			XmlDocument doc = RTIndex._RecentlyRunReportsIndexDoc;
			// When the entries attribute is missing or empty, it is set to 10.
			if (doc.DocumentElement.GetAttribute("entries") == null || string.Empty == doc.DocumentElement.GetAttribute("entries")) {
				doc.DocumentElement.SetAttribute("entries", "10");
			}
			Convert.ToInt32(doc.DocumentElement.GetAttribute("entries"));
			// Ref-reports are kept under the first category element found; a file without one is
			// treated as broken.
			XmlNode categoriesListTemplateNode = doc.DocumentElement.SelectSingleNode("//categories/category");
			if (categoriesListTemplateNode == null) {
				throw new GenericException("Recently Run List XML file is broken");
			}

			string refReportTemplateId = null;
			// Canned reports are grouped under the basic template they derive from, so a canned
			// report and its basic template map to the same ref-report id.
			if (ReportTemplate is CannedReport) {
				refReportTemplateId = ((CannedReport)ReportTemplate).BasicReportTemplate.Id;
			} else {
				refReportTemplateId = ReportTemplate.Id;
			}

			//find out if there is an existing ref-report that refers to the basic report
			string oldCannedReportId= null;
			// The leading // makes this search cover the whole document rather than only the nodes
			// below categoriesListTemplateNode.
			XmlElement refReport= (XmlElement)categoriesListTemplateNode.SelectSingleNode(string.Format("//ref-report[@id='{0}']",refReportTemplateId));
			XmlElement basicReport= null;
			XmlElement cannedReport;
			//refReport found; overwride the canned report that already exists
			if (refReport != null) {
				// An earlier entry for the same canned template is removed but its id is kept, so
				// rerunning the report replaces that entry while keeping a stable id.
				cannedReport= (XmlElement)refReport.SelectSingleNode(string.Format("//canned-report[@cannedId='{0}']",m_rept.Id));
				if (cannedReport != null) {
					oldCannedReportId = cannedReport.GetAttribute("id");
					cannedReport.ParentNode.RemoveChild(cannedReport);
				}

				//move refReport on the head of list
				refReport= (XmlElement)refReport.ParentNode.RemoveChild(refReport);
				basicReport= (XmlElement)refReport.FirstChild;
				// A ref-report's first child must be its basic-report, because new canned reports
				// are inserted under that node.
				if (basicReport == null || basicReport.Name.CompareTo("basic-report") != 0) {
					throw new GenericException("Recently Run List XML file is broken");
				}
			} else {
				//there is no such ref-report exists, create a new one
				refReport = doc.CreateElement("ref-report");
				refReport.SetAttribute("id", refReportTemplateId);
				basicReport = doc.CreateElement("basic-report");
				basicReport.SetAttribute("id", refReportTemplateId);
				basicReport.SetAttribute("category", cat);
				refReport.AppendChild(basicReport);
			}

			//insert ref-report as a new first child for the doc
			if (categoriesListTemplateNode.HasChildNodes) {
				categoriesListTemplateNode.InsertBefore(refReport, categoriesListTemplateNode.FirstChild);
			} else {
				categoriesListTemplateNode.AppendChild(refReport);
			}

			//now create a canned report node
			XmlElement crepNode = doc.CreateElement("canned-report");
			//use the same id as before if there was a previous one
			if (oldCannedReportId == null) {
				// A new GUID is used only when there was no earlier entry to reuse.
				oldCannedReportId = Guid.NewGuid().ToString();
			}
			crepNode.SetAttribute("id", oldCannedReportId);
			crepNode.SetAttribute("title", ReportTemplate.Title);
			crepNode.SetAttribute("cannedId", ReportTemplate.Id);
			//insert canned report as a new first child for the basic report node
			if (basicReport.HasChildNodes) {
				basicReport.InsertBefore(crepNode, basicReport.FirstChild);
			} else {
				basicReport.AppendChild(crepNode);
			}
			//write the xml for the parameters
			XmlDocument cannedRepDoc = (XmlDocument)ParametersValues.serialize(AppContext);
			// Copies only the children of the serialized parameters root; when that root has none,
			// the canned-report element stays empty.
			if (cannedRepDoc.DocumentElement.HasChildNodes) {
				crepNode.InnerXml = cannedRepDoc.DocumentElement.InnerXml;
			}

			// The document is saved before restrictRecentlyRunList is called.
			doc.Save(RTIndex._RecentlyRunReportsIndexFilePath);

			//restrict the number of rrun routines
			RTIndex.restrictRecentlyRunList();
		}

		/// <summary>
		/// Exposes the same hashtable that the layouts receive, so callers can read or preset
		/// layout state.
		/// </summary>
		public Hashtable State
		{
			get {
				return m_state;
			}
		}

		/// <summary>
		/// Реализация свойства IReportContext.AppContext
		/// </summary>
		internal IContext AppContext
		{
			get { return m_appctx; }
		}

		public ReportDataset DataSet
		{
			get { return m_dataset; }
		}

		public string ReportPage
		{
			get { return m_reportPage; }
			set { m_reportPage = value; }
		}

		/// <summary>
		/// Реализация свойства IReportContext.ReportTemplate
		/// </summary>
		public IReportTemplate ReportTemplate
		{
			get { return m_rept; }
		}

		/// <summary>
		/// Реализация свойства IReportContext.Category
		/// </summary>
		public IRTCategory Category
		{
			get { return m_cat; }
		}

		public SummaryMode SummaryShowMode
		{
			get {return m_summaryMode;}
			set {m_summaryMode = value;}
		}

		/// <summary>
		/// Defaults to 100 and is stored exactly as given, with no range check.
		/// </summary>
		public double ReportReliablility
		{
			set {m_reliability = value;}
			get { return m_reliability;}
		}

		public DateTimePeriod RealDateTimePeriod {
			set {
				m_realPeriod = value;
			} 

			get {
				return m_realPeriod;
			}
		}
	}
}
