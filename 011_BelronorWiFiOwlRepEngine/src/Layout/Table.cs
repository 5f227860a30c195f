/*
 * Renders report tables, built from XML layout nodes, as HTML or CSV. Table writes the outer div,
 * an optional pager caption and the header, then lets its base render the children. TableRow walks
 * every data row of the calculate context and hides rows outside the current ten-row page, while
 * TableColumn and TableCell emit cells with optional links. Page number and sort key live in
 * report state under "tables/{name}/page" and "tables/{name}/orderBy"; the hyperlinks these
 * classes create set them, and the next render reads them back. TableTotals runs a counting pass
 * over all rows, renders one summary row, then resets its TableTotalCell counters.
 */
using System;
using System.Xml;
	using System.Web.UI;
	using Belronor.WiFiOwl.Model;
	using Belronor.WiFiOwl.Utils;
using Belronor.WiFiOwl.RepEngine.Dataset;
using Belronor.WiFiOwl.RepEngine.Values;
using Belronor.WiFiOwl.RepEngine.Templates.Parameters;

namespace Belronor.WiFiOwl.RepEngine.Layout
{
	internal class Table : TableLayout
	{
		/// <summary>
		/// Sort expression from the optional order-by attribute; null when that attribute is
		/// absent, and used whenever state holds no usable sort key.
		/// </summary>
		private string m_defaultOrderBy;
		private string m_name;
		/// <summary>
		/// Filled in from the header child node during parsing; the render methods use it whenever
		/// there are rows.
		/// </summary>
		private TableHeader m_header = null;
		/// <summary>
		/// Text shown instead of the header and rows when the dataset is empty in HTML output.
		/// </summary>
		private string m_noDataText;

		/// <summary>
		/// State key shared by the pager links and TableRow's page lookup, e.g. name "sales" gives
		/// "tables/sales/page".
		/// </summary>
		private static string getPageIndexStateKey(string name)
		{
			return string.Format("tables/{0}/page", name);
		}

		/// <summary>
		/// Returns the 1-based page stored in report state, or 1 when nothing is stored yet;
		/// TableRow calls this too, so pager and rows agree on the page.
		/// </summary>
		public static int getPageIndex(string name, ReportContext ctx)
		{
			object val = ctx.State[getPageIndexStateKey(name)];
			if (val != null)
				return Convert.ToInt32(val);

			return 1;
		}

		/// <summary>
		/// The no-data-text and name attributes are required: a missing one makes .Value throw
		/// NullReferenceException.
		/// </summary>
		public Table(XmlNode node) : base(node)
		{
			m_noDataText = node.Attributes["no-data-text"].Value;
			m_name = node.Attributes["name"].Value;
			if (node.Attributes["order-by"] != null)
			{
				m_defaultOrderBy = node.Attributes["order-by"].Value;
			}
		}

		/// <summary>
		/// Claims the header child so it is kept apart and rendered before the rows; every other
		/// node goes to the base parser.
		/// </summary>
		protected override bool processIfSpecialNode(ParseContext ctx, XmlNode node)
		{
			switch (node.Name)
			{
				case "header":
					m_header = ctx.parseLayoutNode(this, node) as TableHeader;
					return true;
			}
			return base.processIfSpecialNode(ctx, node);
		}

		/// <summary>
		/// Writes a caption with the pager and an item-range line, but only for more than ten rows.
		/// Pages hold ten rows each, so 95 rows give ceiling(9.5) = 10 pages.
		/// </summary>
		private void _renderMultiPage(RenderContext ctx)
		{
			int pagesCnt = Convert.ToInt32(Math.Ceiling(ctx.CalculateContext.RowsCount * 1.0 / 10));
			if (pagesCnt > 1)
			{
				int pageIdx = getPageIndex(m_name, ctx.ReportContext);
				string caption = string.Format("Page {0} of {1}", pageIdx, pagesCnt);

				string pageKey = getPageIndexStateKey(m_name);
				// Shows a window of up to ten page links near the current page. With 25 pages,
				// page 12 gives 7..16; page 23 gives 18, which would overrun, so it shifts to
				// 16..25; page 3 gives -2, clamped to 1..10.
				int first = pageIdx - 5;
				if (first + 10 > pagesCnt)
					first = pagesCnt - 10 + 1;
				if (first <= 0)
					first = 1;

				string pagesText = null;
				for (int n = first; n < Math.Min(pagesCnt + 1, first + 10); n++)
				{
					string hyper = "<a";
					// The current page gets an anchor without href, so it shows but is not
					// clickable.
					if (n != pageIdx)
					{
						hyper += " href=\"" + ctx.ReportContext.createChangeStateHyperLink(pageKey, n) + "\"";
					}
					hyper += ">" + n.ToString() + "</a>";
					Str.concat(ref pagesText, hyper, "&nbsp");
				}

				string resHyper = " [ ";
				// The << link appears only when the window does not start at page 1; it jumps back
				// ten pages, never below page 1.
				if (first > 1)
				{
					int prevBlockFirst = pageIdx - 10;
					if (prevBlockFirst <= 0)
						prevBlockFirst = 1;
					resHyper += "<a href=\"" + ctx.ReportContext.createChangeStateHyperLink(pageKey, prevBlockFirst) + "\">&lt;&lt;</a>&nbsp;";
				}
				if (pageIdx > 1)
					resHyper += "<a href=\"" + ctx.ReportContext.createChangeStateHyperLink(pageKey, pageIdx - 1) + "\">&lt;</a>&nbsp;";
				resHyper += pagesText;
				if (pageIdx < pagesCnt)
					resHyper += "&nbsp;<a href=\"" + ctx.ReportContext.createChangeStateHyperLink(pageKey, pageIdx + 1) + "\">></a>";

				// The >> link appears while pages remain past the window; it jumps ahead ten
				// pages, capped at the last page.
				if (first + 10 < pagesCnt)
				{
					int nextBlockFirst = pageIdx + 10;
					if (nextBlockFirst > pagesCnt)
						nextBlockFirst = pagesCnt;
					resHyper += "&nbsp;<a href=\"" + ctx.ReportContext.createChangeStateHyperLink(pageKey, nextBlockFirst) + "\">>></a>";
				}

				resHyper += " ]";

				ctx.Writer.AddAttribute(HtmlTextWriterAttribute.Class, "printUnvisible");
				ctx.Writer.RenderBeginTag(HtmlTextWriterTag.Caption);
				ctx.Writer.Write("<div class='bold0' style='float:left'>" + caption + resHyper + "</div>");

				// Row range of the current page, 0-based, then shown 1-based. Page 3 of 95 rows
				// gives 20..29, shown as "21-30 of 95"; page 10 gives 90..99, clamped to 94, shown
				// as "91-95 of 95".
				int from = (pageIdx-1) * 10;
				int to = pageIdx * 10 - 1;
				if (to >= ctx.CalculateContext.RowsCount)
					to = ctx.CalculateContext.RowsCount-1;
				caption = string.Format("{0}-{1} of {2} items shown",from+1,to+1,ctx.CalculateContext.RowsCount);
				ctx.Writer.Write("<div class='bold0'>" + caption + "</div>");
				ctx.Writer.RenderEndTag();
			}
		}

		/// <summary>
		/// Wraps the table in a full-width div. HtmlTextWriter queues the second width style for
		/// the next tag opened after the div. The pager is left out while saving and unless the
		/// details level is all, which matches TableRow hiding data rows at other levels.
		/// </summary>
		protected override void startRender(RenderContext ctx)
		{
			ctx.Writer.AddStyleAttribute(HtmlTextWriterStyle.Width, "100%");
			ctx.Writer.RenderBeginTag(HtmlTextWriterTag.Div);

			ctx.Writer.AddStyleAttribute(HtmlTextWriterStyle.Width, "100%");

			base.startRender(ctx);

			if (!ctx.ReportContext.isSaving() && ctx.ReportContext.ParametersValues.DetailsLevel == DetailsLevel.all)
			{
				_renderMultiPage(ctx);
			}
		}
		/// <summary>
		/// Closes the div from startRender after the base has closed its own markup, so the two
		/// must stay paired.
		/// </summary>
		protected override void endRender(RenderContext ctx)
		{
			base.endRender(ctx);
			ctx.Writer.RenderEndTag();
		}
		/// <summary>
		/// Pushes the table name onto the render context so nested rows and columns can find the
		/// page and sort state. An empty dataset shows the no-data text instead of the header and
		/// rows.
		/// </summary>
		protected override void doRender(RenderContext ctx)
		{
			ctx.pushTableName(m_name);

			if (ctx.CalculateContext.RowsCount == 0)
			{
				ctx.renderText(m_noDataText);
				return;
			}

			m_header.render(ctx);
			base.doRender(ctx);

			ctx.popTableName();
		}
		/// <summary>
		/// Uses the sort key set by clicking a column header. Values containing a dot fall back to
		/// the default, and TableColumn never links dotted attributes. E.g. state "name" is used as
		/// is, while "a.b" yields m_defaultOrderBy.
		/// </summary>
		protected override string getOrderBy(RenderContext ctx)
		{
			string orderBy = (string)ctx.getState(string.Format("tables/{0}/orderBy", this.m_name));
			if (orderBy == null || orderBy.IndexOf('.') != -1)
			{
				orderBy = this.m_defaultOrderBy;
			}
			return orderBy;
		}

		protected override void startRender_csv(RenderContext ctx)
		{
			base.startRender_csv(ctx);
		}

		protected override void endRender_csv(RenderContext ctx)
		{
			base.endRender_csv(ctx);
		}

		/// <summary>
		/// Same flow as doRender, except the empty case writes a fixed message instead of
		/// no-data-text.
		/// </summary>
		protected override void doRender_csv(RenderContext ctx)
		{
			ctx.pushTableName(m_name);

			if (ctx.CalculateContext.RowsCount == 0)
			{
				ctx.renderText("There is no data for this report");
				return;
			}

			m_header.render_csv(ctx);
			base.doRender_csv(ctx);

			ctx.popTableName();
		}
	}


	/// <summary>
	/// Header row: in HTML its children sit in a tr with class header1, and in CSV the line ends
	/// after the header cells.
	/// </summary>
	internal class TableHeader : VisualItem
	{
		public override void render(RenderContext ctx)
		{
			ctx.Writer.AddAttribute(HtmlTextWriterAttribute.Class, "header1");
			ctx.Writer.RenderBeginTag(HtmlTextWriterTag.Tr);
			base.render(ctx);
			ctx.Writer.RenderEndTag();
		}
		public override void render_csv(RenderContext ctx)
		{
			base.render_csv(ctx);
			ctx.CsvWriter.WriteLine();
		}
	}

	/// <summary>
	/// Column header cell. Its caption can become a link that sorts the table by the column's
	/// attribute, and it can be left out of short-form reports.
	/// </summary>
	internal class TableColumn : TextContainer
	{
		private string m_tooltip = null;
		private string m_attribute = null;
		private bool m_isOnlyForFull=false;

		/// <summary>
		/// only-for-full and tooltip are required attributes; attribute is optional and names the
		/// sort key.
		/// </summary>
		public TableColumn(XmlNode node)
		{
			XmlAttribute attr = node.Attributes["attribute"];
			if (attr != null)
				m_attribute = attr.Value;
			m_isOnlyForFull = System.Xml.XmlConvert.ToBoolean(node.Attributes["only-for-full"].Value);
			m_tooltip = ToolTips.processText(node.Attributes["tooltip"].Value, false, true);
		}

		protected override void startRender(RenderContext ctx)
		{
			base.startRender(ctx);
			ctx.Writer.RenderBeginTag(HtmlTextWriterTag.Td);
			if (!Str.isEmpty(m_tooltip))
			{
				ctx.Writer.AddAttribute(HtmlTextWriterAttribute.Title, m_tooltip);
			}

			// The sort link is made only when not saving, for an attribute without a dot, and when
			// there are at least two rows. It stores the attribute under the current table's
			// orderBy key, which Table.getOrderBy reads back.
			if (!ctx.ReportContext.isSaving() && (m_attribute != null) && (m_attribute.IndexOf('.') == -1) && ctx.CalculateContext.RowsCount > 1)
			{
				ctx.Writer.AddAttribute(HtmlTextWriterAttribute.Href, ctx.ReportContext.createChangeStateHyperLink(string.Format("tables/{0}/orderBy", ctx.CurrentTableName), m_attribute));
				ctx.Writer.RenderBeginTag(HtmlTextWriterTag.A);
				ctx.Writer.AddStyleAttribute("text-decoration", "underline");
			}
          
			ctx.addStyle("color", "black");
		}

		protected override void endRender(RenderContext ctx)
		{
			base.endRender(ctx);

			// Repeats the startRender test to close the anchor; both tests must stay identical or
			// the a and td tags end up mismatched.
			if (!ctx.ReportContext.isSaving() && (m_attribute!=null) && (m_attribute.IndexOf('.') == -1) && ctx.CalculateContext.RowsCount > 1)
			{
				ctx.Writer.RenderEndTag();
			}
			ctx.Writer.RenderEndTag();
		}

		/// <summary>
		/// Skipped when the column is only-for-full and the report is in short form; TableCell uses
		/// the same test, so headers and cells drop out together.
		/// </summary>
		public override void render(RenderContext ctx)
		{
			if (!m_isOnlyForFull || !ctx.ReportContext.ParametersValues.IsShortForm)
				base.render(ctx);
		}

		public override void render_csv(RenderContext ctx)
		{
			if (!m_isOnlyForFull || !ctx.ReportContext.ParametersValues.IsShortForm)
				base.render_csv(ctx);
		}

		protected override void startRender_csv(RenderContext ctx)
		{
			base.startRender_csv(ctx);

			ctx.addStyle("color", "black");
		}

		protected override void endRender_csv(RenderContext ctx)
		{
			base.endRender_csv(ctx);
		}
	}

	/// <summary>
	/// Data row template, rendered once for each data row of the calculate context.
	/// </summary>
	internal class TableRow : VisualItem
	{
		public override void render(RenderContext ctx)
		{
			if (isHided(ctx.ReportContext))
				return;

			base.render(ctx);
		}

		/// <summary>
		/// Every row is rendered, but on a paged table rows outside the current page are marked
		/// invisible. cnt is the 0-based row index, so page 2 covers indexes 10..19.
		/// </summary>
		protected override void doRender(RenderContext ctx)
		{
			// Paging applies only inside a Table, which pushes its name, and not while saving,
			// where all rows are shown.
			bool isMultiPage = ctx.CurrentTableName != null && !ctx.ReportContext.isSaving();
			int from = 0;
			int to = ctx.CalculateContext.RowsCount;
			if (isMultiPage)
			{
				int pageIdx = Table.getPageIndex(ctx.CurrentTableName, ctx.ReportContext);
				from = (pageIdx - 1) * 10;
				to = pageIdx * 10 - 1;
				if (to > ctx.CalculateContext.RowsCount)
					to = ctx.CalculateContext.RowsCount;
			}

			// The cursor is reset with firstDataRow and advanced by nextDataRow until it returns
			// false.
			ctx.CalculateContext.firstDataRow();
			int cnt = -1;
			while (ctx.CalculateContext.nextDataRow())
			{
				cnt++;
				if (isMultiPage)
				{
					if (cnt < from || cnt > to)
						ctx.setRowVisible(false);
					else
						ctx.setRowVisible(true);
				}

				ctx.renderRowBegin(null, true);
				base.doRender(ctx);
				ctx.renderRowEnd();
			}
		}

		/// <summary>
		/// In CSV, rows after the first in a sub-table start with PrevCellsCount separators so they
		/// line up under the parent's columns. The first row instead flips the stack top to false,
		/// so later rows get the padding.
		/// </summary>
		protected override void doRender_csv(RenderContext ctx)
		{
			ctx.CalculateContext.firstDataRow();
			while (ctx.CalculateContext.nextDataRow())
			{
				if (!ctx.IsInRow)
				{
					ctx.IsInRow = true;
				}
				if (!ctx.IsFirstRowInSubTable)
				{
					for (int i = 0; i < ctx.PrevCellsCount; i++)
						ctx.CsvWriter.Write(";");
				}
				else
				{
					ctx.Stack_isFirstRowInSubTable.Pop();
					ctx.Stack_isFirstRowInSubTable.Push(false);
				}

				base.doRender_csv(ctx);
				// Reset so the next row counts its CSV cells from zero.
				ctx.CellsCount = 0;
				if (ctx.IsInRow)
				{
					ctx.CsvWriter.WriteLine();
					ctx.IsInRow = false;
				}

			}
		}

		/// <summary>
		/// Rows are hidden unless the details level is all; TableTotals overrides this to stay
		/// visible.
		/// </summary>
		protected virtual bool isHided(ReportContext ctx)
		{
			return (ctx.ParametersValues.DetailsLevel != DetailsLevel.all);
		}
	}

	/// <summary>
	/// Data cell. When an action is set, its value children feed a hyperlink built from the action
	/// and the with-parameter values.
	/// </summary>
	internal class TableCell : TextContainer
	{
		private string m_align;
		private string m_span;
		private Values.NamedValuesCollection m_pars = new Values.NamedValuesCollection();
		private string m_actionName = null;
		private string m_target = null;
		/// <summary>
		/// Cleared once a value child is parsed; a link is made only for a cell with values.
		/// </summary>
		protected bool m_isEmpty = true;

		private bool m_isOnlyForFull=false;

		/// <summary>
		/// align defaults to left; only-for-full is required, and span, action and target are
		/// optional.
		/// </summary>
		public TableCell(XmlNode node)
		{
			m_align = "left";
			if (node.Attributes["align"] != null)
				m_align = node.Attributes["align"].Value;
			if (node.Attributes["span"] != null)
				m_span = node.Attributes["span"].Value;
			m_isOnlyForFull = System.Xml.XmlConvert.ToBoolean(node.Attributes["only-for-full"].Value);
			if (node.Attributes["action"] != null)
				m_actionName = node.Attributes["action"].Value;
			if (node.Attributes["target"] != null)
				m_target = node.Attributes["target"].Value;
		}

		/// <summary>
		/// Only cells with an action handle value and with-parameter here; without an action, the
		/// base parser takes these nodes.
		/// </summary>
		protected override bool processIfSpecialNode(ParseContext ctx, XmlNode node)
		{
			if (m_actionName != null)
			{
				switch (node.Name)
				{
					case "value":
						IValue val=ctx.parseValueNode(node);
						m_values.Add(val);
						m_isEmpty = false;
						return true;
					case "with-parameter":
						string name = node.Attributes["name"].Value;
						// Each with-parameter supplies a named value that is passed to the action
						// when the href is built.
						m_pars[name] = ctx.parseValueNode(node.SelectSingleNode("value"));
						return true;
				}
			}
			return base.processIfSpecialNode(ctx, node);
		}

		public override void render(RenderContext ctx)
		{
			if (!m_isOnlyForFull || !ctx.ReportContext.ParametersValues.IsShortForm)
				base.render(ctx);
		}

		protected override void startRender(RenderContext ctx)
		{
			ctx.renderCellBegin(m_align, m_span);
			base.startRender(ctx);
			// The link opens only when the cell's last value is neither null nor DBNull for the
			// current row, so empty values render as plain text. An action name missing from the
			// template throws InvalidTermException.
			if (!m_isEmpty && m_actionName != null && m_values.Count>0 && ((IValue)m_values[m_values.Count-1]).getValue(ctx.CalculateContext)!=null && ((IValue)m_values[m_values.Count - 1]).getValue(ctx.CalculateContext) != System.DBNull.Value)
			{
				Actions.Action act = ctx.ReportContext.ReportTemplate.Actions[m_actionName];
				if (act == null)
					throw new InvalidTermException("action name",m_actionName);
				ctx.Writer.AddAttribute(HtmlTextWriterAttribute.Href, act.toString(ctx.CalculateContext,m_pars));
				if (m_target != null)
				{
					ctx.Writer.AddAttribute(HtmlTextWriterAttribute.Target, m_target);
				}
				ctx.Writer.RenderBeginTag(HtmlTextWriterTag.A);
			}
		}
		protected override void endRender(RenderContext ctx)
		{
			base.endRender(ctx);
			// Same test as startRender, so the anchor is closed only if it was opened.
			if (!m_isEmpty && m_actionName != null && m_values.Count > 0 && ((IValue)m_values[m_values.Count - 1]).getValue(ctx.CalculateContext) != null && ((IValue)m_values[m_values.Count - 1]).getValue(ctx.CalculateContext) != DBNull.Value)
				ctx.Writer.RenderEndTag();
		    ctx.renderCellEnd();
		}

		/// <summary>
		/// After the content, span-1 extra separators fill the merged columns, e.g. span "3" adds
		/// two ';'. With no span, Convert.ToInt32(null) is 0 and nothing is added. These separators
		/// are written even when the cell itself is skipped in short form.
		/// </summary>
		public override void render_csv(RenderContext ctx)
		{
			if (!m_isOnlyForFull || !ctx.ReportContext.ParametersValues.IsShortForm)
				base.render_csv(ctx);
			for (int i = 0; i < Convert.ToInt32(m_span)-1;i++)
				ctx.CsvWriter.Write(";");
		}

		/// <summary>
		/// Adds the span, or 1, to CellsCount so the row tracks how many CSV columns it has used.
		/// </summary>
		protected override void startRender_csv(RenderContext ctx)
		{
			if (m_span != null)
				ctx.CellsCount += Convert.ToInt32(m_span);
			else
				ctx.CellsCount++;

			base.startRender_csv(ctx);
		}

		protected override void endRender_csv(RenderContext ctx)
		{
			base.endRender_csv(ctx);
		}
	}

	/// <summary>
	/// Totals row: counts every data row into its total cells, renders a single row, then resets
	/// the counters.
	/// </summary>
	internal class TableTotals : TableRow, ITotals
	{
		private bool m_isEmboss=true;
		public TableTotals(XmlNode node) : base()
		{
			if ((node.Attributes["emboss"] != null) && (node.Attributes["emboss"].Value=="false"))
			{
				m_isEmboss = false;
			}
		}

		protected override void startRender(RenderContext ctx)
		{
			// The IsInTotals guard runs the count pass only once: beginTotals sets the totals
			// mode, doCount walks all rows, and the cursor is rewound for rendering.
			if (!ctx.IsInTotals)
			{
				ctx.CalculateContext.firstDataRow();
				ctx.beginTotals();
				doCount(ctx);
				ctx.CalculateContext.firstDataRow();
			}
			base.startRender(ctx);
			if (m_isEmboss)
			{
				ctx.addStyle("font-weight","bold");
				ctx.addStyle("color","black");
			}
		}
		/// <summary>
		/// Renders one row positioned on the first data row, so plain values in the totals row read
		/// that row's data.
		/// </summary>
		protected override void doRender(RenderContext ctx)
		{
			ctx.renderRowBegin("totals",false);
			ctx.CalculateContext.firstDataRow();
			ctx.CalculateContext.nextDataRow();
			foreach (LayoutItem item in this.m_layoutItems)
				item.render(ctx);
			ctx.renderRowEnd();
		}
		/// <summary>
		/// endTotals and resetCounters undo startRender, so a later render counts from zero again.
		/// </summary>
		protected override void endRender(RenderContext ctx)
		{
			base.endRender(ctx);
			if (ctx.IsInTotals)
			{
				ctx.endTotals();
				resetCounters();
			}
		}
		/// <summary>
		/// Totals stay visible at every details level, unlike ordinary rows.
		/// </summary>
		protected override bool isHided(ReportContext ctx)
		{
			return false;
		}

		#region ITotals Members

		/// <summary>
		/// For each data row, every direct child implementing ITotals adds that row's value to its
		/// counter.
		/// </summary>
		public void doCount(RenderContext ctx)
		{
			ctx.CalculateContext.firstDataRow();
			while (ctx.CalculateContext.nextDataRow())
			{
				foreach (LayoutItem item in this.m_layoutItems)
				{
					if (item is ITotals)
						((ITotals)item).doCount(ctx);
				}
			}
		}

		public void resetCounters()
		{
			foreach (LayoutItem item in this.m_layoutItems)
			{
				if (item is ITotals)
					((ITotals)item).resetCounters();
			}
		}
		#endregion

		protected override void doRender_csv(RenderContext ctx)
		{
			ctx.CalculateContext.firstDataRow();
			ctx.CalculateContext.nextDataRow();
			foreach (LayoutItem item in this.m_layoutItems)
				item.render_csv(ctx);
		}

		protected override void endRender_csv(RenderContext ctx)
		{
			base.endRender_csv(ctx);
			if (ctx.IsInTotals)
			{
				ctx.endTotals();
				resetCounters();
			}
		}

		protected override void startRender_csv(RenderContext ctx)
		{
			if (!ctx.IsInTotals)
			{
				ctx.CalculateContext.firstDataRow();
				ctx.beginTotals();
				doCount(ctx);
				ctx.CalculateContext.firstDataRow();
			}
			base.startRender_csv(ctx);
		}
	}

	/// <summary>
	/// Cell whose value children are wrapped in TotalsCounterValue, with the type attribute as the
	/// summary function, so it shows an aggregate instead of the row value.
	/// </summary>
	internal class TableTotalCell : TableCell, ITotals
	{
		private string m_function;

		public TableTotalCell(XmlNode node) : base(node)
		{
			m_function = node.Attributes["type"].Value;
		}

		protected override bool processIfSpecialNode(ParseContext ctx, XmlNode node)
		{
			switch (node.Name)
			{
				case "value":
					// Handled before the base, so value nodes are always wrapped whether or not
					// the cell has an action.
					m_values.Add(new TotalsCounterValue(m_function, ctx.parseValueNode(node)));
					m_isEmpty = false;
					return true;
			}
			return base.processIfSpecialNode(ctx, node);
		}

		#region ITotals Members

		void ITotals.doCount(RenderContext ctx)
		{
			foreach (TotalsCounterValue val in m_values)
				val.doCount(ctx);
		}

		public void resetCounters()
		{
			foreach (TotalsCounterValue val in m_values)
				val.resetCounters();
		}
		#endregion
	}
}
