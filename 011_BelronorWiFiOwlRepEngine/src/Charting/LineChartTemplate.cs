/*
 * Turns the column template into a point line chart: it keeps the column labelling but switches
 * the line type to points, skips the column sizing and uses its own series class. That series
 * class gives each point a numeric X, using file time for dates, and adds a category label for
 * every point. When the non-zero attribute is set, it also remembers the previous point so it can
 * add extra vertices where the line steps between zero and a positive value.
 */
using System;
using Belronor.Common.Charting;
using Belronor.WiFiOwl.Utils;
using Belronor.WiFiOwl.RepEngine.Layout;
using System.Xml;
using System.Drawing;

namespace Belronor.WiFiOwl.RepEngine.Charting
{
	internal class LineChartTemplate: ColumnChartTemplate
	{
		protected override CommonChartSettings createDefaultSettings(RenderContext ctx)
		{
            CommonChartSettings cs = Common.Charting.Utils.GetDefaultSettingsForLineChart();
			return cs;
		}

		protected override void addLabels( CommonChartSettings csets )
		{
		    base.addLabels( csets );
		    (csets as LineChartSettings).LineChartType = LineChartType.Point;
		}

		/// <summary>
		/// Left empty, so the column width, legend and gap rules do not apply to line charts.
		/// </summary>
		protected override void calculateSizes( CommonChartSettings csets )
		{
		} // calculateSizes

        protected override ChartTemplate.SeriesTemplate createSeriesTemplate(ParseContext ctx, XmlNode seriesNode)
        {
            return new LineChartSeries( ctx, this, seriesNode );
        } // createSeriesTemplate

        protected override ChartType getType()
        {
        	return ChartType.LineChart;
        } // getType

		private class LineChartSeries: SeriesTemplate
		{
            /// <summary>
            /// Set from the optional non-zero attribute; bool.Parse accepts only true or false,
            /// ignoring case, and throws on anything else.
            /// </summary>
            protected bool m_is_non_sero = false;
		    /// <summary>
		    /// These fields carry state from one addPoint call to the next within a single series
		    /// template instance.
		    /// </summary>
		    protected double prev_valx = 0;
            protected float prev_valy = 0;
		    protected bool m_isFirstPoint = true;
            ChartDataPoint prev_dp = null;
            public LineChartSeries( ParseContext ctx, ChartTemplate chartTemplate, XmlNode node )
                : base( ctx, chartTemplate, node )
            {
                if (node.Attributes["non-zero"] != null)
                {
                    m_is_non_sero = bool.Parse(((XmlNode)node.Attributes["non-zero"]).Value);
                }
            }
            protected override void addPoint( CommonChartSettings cset, ChartSeries cs, 
                                            Belronor.WiFiOwl.RepEngine.Dataset.CalculateContext ctx, ChartTemplate.SeriesTemplate.SeriesPoint sp)
            {
                object xval = sp != null ? sp.xValue.getValue( ctx ) : m_xValue.getValue( ctx );
                double xvalReal = 0;
                if (xval is DateTime) 
                {
                    // DateTime X values are plotted as file time (100 ns ticks since 1601), kept
                    // as double here so that points minutes apart stay apart; the chart point
                    // itself takes a float.
                    xvalReal = ((DateTime)xval).ToFileTime();
                    xval = ((DateTime)xval).ToLocalTime();
                }
                else
                {
                    // Non-date X is read as a number, with DBNull becoming 0.
                    xvalReal = (xval == DBNull.Value ? 0 : (float)Convert.ToDouble( xval ));
                }
                object yval = sp != null ? sp.yValue.getValue( ctx ) : m_yValue.getValue( ctx );
                float yvalReal = 0;
                if (yval is DateTime)
                {
                    yvalReal = ((DateTime)yval).ToFileTime();
                }
                else
                {
                    yvalReal = (yval == DBNull.Value ? 0 : (float)Convert.ToDouble( yval ));
                }
                OrthogonalChartSettings ocs = cset as OrthogonalChartSettings;
                
                if (m_is_non_sero)
                {
                    // An X smaller than the last one starts a fresh run, so no step is joined
                    // across it.
                    if (xvalReal < prev_valx) 
                    {
                        m_isFirstPoint = true;
                    }
                    if (!m_isFirstPoint)
                    {
                        // Crossing between zero and a positive value gives the previous point two
                        // extra points at offset 0.5, one at the old Y and one at the new. For
                        // example, Y 0 then 5 gives (0.5, 0) and (0.5, 5).
                        if (prev_valy == 0 && yvalReal > 0)
                        {
                            prev_dp.additionalPoints = new PointF[]{new PointF(0.5f, 0.0f),new PointF(0.5f, yvalReal)};
                        }
                        else if (prev_valy > 0 && yvalReal == 0)
                        {
                            prev_dp.additionalPoints = new PointF[]{new PointF(0.5f, (float)prev_valy),new PointF(0.5f, 0.0f)};
                        }
                    }
                    m_isFirstPoint = false;
                    prev_valx = xvalReal;
                    prev_valy = yvalReal;
                }
                ChartDataPoint cdp = new ChartDataPoint( (float)xvalReal, yvalReal );
                if (ctx.ReportContext.ParametersValues.WithActualData)
                {
                    cdp.Description = string.Format("{0:0.##}", yvalReal );
                }
                cdp.IsDisplayDescriptionOnly = true;
                cdp.OverrideDefaultFontFamily = true;
                cdp.OverrideDefaultFontSize = true;
                (ocs.XAxisSettings as CategoriesAxisSettings).CategoryLabels.Add( xval.ToString() );
                cs.AddDataPoint( cdp );
                // Kept so that the next call can attach step points to this one.
                prev_dp = cdp;
            } // addPoint
		} // LineChartSeries
	} // LineChartTemplate
} // namespace
