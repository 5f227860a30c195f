/*
 * Lays out a complete chart and renders it as a bitmap. Chart's constructor takes the title and
 * the report title from the settings and gets the legend and chart area from ChartItemsFactory. It
 * then computes every bounding rectangle and the overall size once. Draw later paints into those
 * precomputed rectangles, and GetHtmlMap wraps the chart area's area string in a MAP element. When
 * there is no data the factory returns null items and layout is skipped, so Draw falls back to the
 * draw area size from the settings and shows a message. ChartDataPoint holds one X/Y value with
 * its colours and display options.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Drawing.Text;
using System.Text;

namespace Belronor.Common.Charting {
	public class Chart {
		private ChartType chartType;

		/// <summary>
		/// Horizontal and vertical spacing, in pixels, between the border, the titles, the chart
		/// area and the legend.
		/// </summary>
		private float	hGap = 5f;
		private float 	vGap = 5f;

		private CommonChartSettings chartSettings;

		private ChartLabel title;
		private ChartLabel titleOfReport;
		private Legend legend;
		private ChartAreaBase chartArea;

		private RectangleF 	titleBounds			= RectangleF.Empty;
		private RectangleF 	titleOfReportBounds	= RectangleF.Empty;
		private RectangleF 	legendBounds		= RectangleF.Empty;
		private RectangleF 	chartAreaBounds		= RectangleF.Empty;

		/// <summary>
		/// Total bitmap size, built up by CalculateBoundsHelper. It stays empty when there is
		/// nothing to lay out.
		/// </summary>
		private SizeF		chartSize		= SizeF.Empty;

		private PixelFormat	mainPixelFormat = PixelFormat.Format32bppArgb;

		private SizeF		mainBounds = SizeF.Empty;

		public Chart(ChartType chartTypeIn, CommonChartSettings settingsIn) {
			if(settingsIn == null) {
				throw new ArgumentNullException("settingsIn", "Chart settings must be set.");
			}
			chartType = chartTypeIn;
			chartSettings = settingsIn;

			InstantiateChartItemsHelper();
			CalculateBoundsHelper();
		}

		private void InstantiateChartItemsHelper() {
			title = chartSettings.ChartTitle;
			titleOfReport = chartSettings.ReportTitle;
			legend = ChartItemsFactory.GetLegend(chartType, chartSettings);
			chartArea = ChartItemsFactory.GetChartArea(chartType, chartSettings);
		}

		/// <summary>
		/// Stacks the report title, the title and the chart area from the top-left, then places the
		/// legend to the right or below. Example with border 1, gaps 5, report title height 20,
		/// title height 18, a 400 by 300 draw area, zero gap overrides and no legend. The report
		/// title sits at (6, 6), the title at Y 31 and the chart area at Y 54. The size is 411 by
		/// 359 before the border is added and 412 by 360 after.
		/// </summary>
		private void CalculateBoundsHelper() {
			if(chartArea == null || legend == null) {
				//	nothing to measure
				return;
			}
			Bitmap testBitmap = null;
			Graphics testGraphics = null;
			try {
				// The 1 by 1 bitmap exists only to supply a Graphics for measuring text, and it is
				// disposed in the finally block.
				testBitmap = new Bitmap(1, 1, mainPixelFormat);
				testGraphics = Graphics.FromImage(testBitmap);

				chartSize = chartSettings.DrawAreaSize;

				int border = chartSettings.ChartAreaBorderWidth;

				// calculate main title bounds
				titleOfReportBounds.X = border + hGap;
				titleOfReportBounds.Y = border + vGap;
				titleOfReportBounds.Width = chartSettings.DrawAreaSize.Width;
				titleOfReport.SetBoundsPosition(
				    new PointF(titleOfReportBounds.X, titleOfReportBounds.Y)
				    );
				// Fixing the width and leaving the height at zero makes the label measure only its
				// height.
				titleOfReport.SetBoundsSize(
				    new SizeF(titleOfReportBounds.Width, 0)
				    );
				titleOfReportBounds.Height = titleOfReport.Height(testGraphics);

				// An empty report title measures 0 high, so no gap is added below it.
				bool reportTitleExists = (titleOfReportBounds.Height != 0);

				titleBounds.X = titleOfReportBounds.X;
				titleBounds.Y = titleOfReportBounds.Y + titleOfReportBounds.Height + (reportTitleExists ? vGap : 0);
				titleBounds.Width = chartSettings.DrawAreaSize.Width;

				// The title's font is overwritten here, whatever the settings specified, before
				// the title is measured.
				title.FontFamily = "Tahoma";
				title.FontSize = 12f;
				title.FontStyle = FontStyle.Bold;

				title.SetBoundsPosition(
				    new PointF(titleBounds.X, titleBounds.Y)
				    );
				title.SetBoundsSize(
				    new SizeF(titleBounds.Width, 0)
				    );
				titleBounds.Height = title.Height(testGraphics);

				bool titleExists = (titleBounds.Height != 0);

				chartAreaBounds.X = titleBounds.X;
				chartAreaBounds.Y = titleBounds.Y + titleBounds.Height + (titleExists ? vGap : 0);

				// VGapOverride pushes the chart area down only for the type whose enum value is 0
				// and for Line. Bar instead widens the chart by HGapOverride below.
				if((int) chartType == 0 || ChartType.Line == chartType) {
					chartAreaBounds.Y += chartSettings.VGapOverride;
				}

				chartAreaBounds.Width = chartSettings.DrawAreaSize.Width;
				chartAreaBounds.Height = chartSettings.DrawAreaSize.Height;

				chartSize.Width = chartAreaBounds.X + chartAreaBounds.Width + hGap;
				chartSize.Height = chartAreaBounds.Y + chartAreaBounds.Height + vGap;

				if (ChartType.Bar == chartType) {
					chartSize.Width += chartSettings.HGapOverride;
				}
				if (chartSettings.IsLegendPresent) {
					switch (chartSettings.LegendPositionType) {
					case LegendPositionType.Right :
						legendBounds.X = chartAreaBounds.X + chartAreaBounds.Width + hGap;
						legendBounds.Y = chartAreaBounds.Y;
						legendBounds.Size = legend.GetSize();

						chartSize.Width += legendBounds.Width + hGap;

						break;
					case LegendPositionType.Bottom :
						legendBounds.X = chartAreaBounds.X;
						// A bottom legend is offset by an extra 20 pixels, both in its position
						// and in the height added to the chart.
						legendBounds.Y = chartAreaBounds.Y + chartAreaBounds.Height + vGap + 20;
						legendBounds.Size = legend.GetSize();

						chartSize.Height += legendBounds.Height + vGap +20;

						break;
					}
				}

				// The border width is added once more at the right and bottom, matching the border
				// offset already in the left and top positions.
				chartSize.Width += chartSettings.ChartAreaBorderWidth;
				chartSize.Height += chartSettings.ChartAreaBorderWidth;

			} finally {
				if(testGraphics != null) {
					testGraphics.Dispose();
				}
				if(testBitmap != null) {
					testBitmap.Dispose();
				}
			}
		}

		public Bitmap Draw() {
			// Without a chart area no layout was computed, so the draw area size from the settings
			// is used instead.
			float width = chartArea == null ? chartSettings.DrawAreaSize.Width : chartSize.Width;
			float height = chartArea == null ? chartSettings.DrawAreaSize.Height : chartSize.Height;

			Bitmap b = null;
			Graphics g = null;
			Brush bgfill = null;
			try {

				b = new Bitmap( (int) Math.Ceiling(width), (int) Math.Ceiling(height), mainPixelFormat);
				g = Graphics.FromImage(b);

				g.CompositingQuality = CompositingQuality.HighQuality;
				g.SmoothingMode = SmoothingMode.HighQuality;

				RectangleF rf = new RectangleF(0, 0, b.Width, b.Height);

				Pen borderColorPen = new Pen(chartSettings.ChartAreaBorderColor);

				// Equal start and end colours give a solid fill. Otherwise a linear gradient spans
				// the whole bitmap.
				if(chartSettings.ChartAreaStartBackgroundColor == chartSettings.ChartAreaEndBackgroundColor) {
					bgfill = new SolidBrush(chartSettings.ChartAreaStartBackgroundColor);
				} else {
					bgfill = new LinearGradientBrush(
						rf,
					    chartSettings.ChartAreaStartBackgroundColor,
					    chartSettings.ChartAreaEndBackgroundColor,
					    chartSettings.ChartAreaBackgroundGradientMode
					    );
				}

				g.Clear(Color.White);

				// draw gradient background
				g.FillRectangle(bgfill, rf);

				// draw borders
				if(chartSettings.ChartAreaBorderWidth != 0) {
					// The border rectangle is inset by the border width on every side.
					g.DrawRectangle(borderColorPen, new Rectangle(
					                	chartSettings.ChartAreaBorderWidth,
					                	chartSettings.ChartAreaBorderWidth,
					                	b.Width - 2 * chartSettings.ChartAreaBorderWidth,
					                	b.Height - 2 * chartSettings.ChartAreaBorderWidth
					                ));
				}

				// Titles are drawn in both the data path and the no-data path.
				title.Draw(g);

				titleOfReport.Draw(g);
				if(chartArea != null && legend != null) {
					chartArea.Draw(g, chartAreaBounds);

					if(chartSettings.IsLegendPresent) {
						legend.Draw(g, legendBounds);
					}
				} else {
					StringFormat sf1 = new StringFormat();
					sf1.Alignment	= StringAlignment.Center;
					sf1.LineAlignment = StringAlignment.Center;

					Font f = new Font(
					    chartSettings.ChartTitle.FontFamily,
					    chartSettings.ChartTitle.FontSize,
					    chartSettings.ChartTitle.FontStyle,
					    GraphicsUnit.Point
					    );

					g.DrawString("No data to display", f, Brushes.Black, rf, sf1);
				}
			} catch(Exception) {
				string exceptionString = "The chart is too big to be displayed.";
				b = new Bitmap(400, 100, mainPixelFormat);
				g = Graphics.FromImage(b);
				g.CompositingQuality = CompositingQuality.HighQuality;
				g.SmoothingMode = SmoothingMode.HighQuality;

				g.Clear(Color.White);

				RectangleF rf = new RectangleF(0, 0, b.Width, b.Height);
				Pen borderColorPen = new Pen(chartSettings.ChartAreaBorderColor);

				StringFormat emptyChartSF = new StringFormat();
				emptyChartSF.Trimming = StringTrimming.EllipsisPath;
				emptyChartSF.Alignment = StringAlignment.Center;
				Pen borderBlackThin = new Pen(new SolidBrush(Color.Black), 1);
				using (borderBlackThin) {
					g.DrawRectangle(borderBlackThin, rf.X, rf.Y, rf.Width, rf.Height);
				}

				Font f2 = new Font(
				    chartSettings.ChartTitle.FontFamily,
				    chartSettings.ChartTitle.FontSize,
				    chartSettings.ChartTitle.FontStyle,
				    GraphicsUnit.Point
				    );
				bgfill = new SolidBrush(Color.Black);
				g.DrawString(exceptionString, f2, bgfill, rf, emptyChartSF);
			} finally {
				g.Dispose();
				bgfill.Dispose();
			}
			return b;
		}

		/// <summary>
		/// When there is no chart area, the map is an empty MAP element with only the given name.
		/// </summary>
		public String GetHtmlMap(string mapName) {
			String areas = chartArea == null ? "" : chartArea.getAreasString();
			StringBuilder mallareas = new StringBuilder("<MAP NAME='");
			mallareas.Append(mapName);
			mallareas.Append("'>\n");
			mallareas.Append(areas);
			mallareas.Append("</MAP>");
			return mallareas.ToString();
		}
	}

	[Serializable]
	public class ChartDataPoint {
		private float	valueX;
		private float	valueY;
		private bool	hasData;
		private Color	color;
		private Color	outlineColor;

		/// <summary>
		/// A default point keeps X and Y at zero and reports HasData false. Every other constructor
		/// sets HasData to true.
		/// </summary>
		public ChartDataPoint()
			: this(0, 0) {
			hasData = false;
		}

		/// <summary>
		/// Without an explicit colour, the point gets one from Utils.AutogenerateColorHelper, and
		/// the outline defaults to black.
		/// </summary>
		public ChartDataPoint(float valueXIn, float valueYIn)
			: this (valueXIn, valueYIn, Utils.AutogenerateColorHelper()) {
		}

		public ChartDataPoint(float valueXIn, float valueYIn, Color colorIn)
			: this(valueXIn, valueYIn, colorIn, Color.Black) {
		}
		
		private Color overrideDefaultColor		= Color.Black;
		private bool overrideDefaultFontFamily	= false;
		private bool overrideDefaultFontSize	= false;
		private string description = "";
		private bool displayDescriptionOnly = false;
		private string customNumericFormat = "";

		public ChartDataPoint(float valueXIn, float valueYIn, Color colorIn, Color outlineColorIn) {
			valueX = valueXIn;
			valueY = valueYIn;
			color = colorIn;
			outlineColor = outlineColorIn;
			hasData = true;
		}

		public System.Drawing.PointF[] additionalPoints = null;

		public float X {
			get { return valueX; }
		}

		public float Y {
			get { return valueY; }
		}

		public Color Color {
			get { return color; }
		}

		public Color OutlineColor {
			get { return outlineColor; }
		}

		public string Description {
			get { return description; }
			set { description = value; }
		}

		public bool HasData {
			get { return hasData; }
		}

		public bool IsDisplayDescriptionOnly {
			get { return displayDescriptionOnly; }
			set { displayDescriptionOnly = value; }
		}

		public string CustomNumericFormat {
			get { return customNumericFormat; }
			set { customNumericFormat = value; }
		}

		public Color OverrideDefaultColor {
			get { return overrideDefaultColor; }
			set { overrideDefaultColor = value; }
		}

		public bool OverrideDefaultFontFamily {
			get { return overrideDefaultFontFamily; }
			set { overrideDefaultFontFamily = value; }
		}
		public bool OverrideDefaultFontSize {
			get { return overrideDefaultFontSize; }
			set { overrideDefaultFontSize = value; }
		}
	}
}
