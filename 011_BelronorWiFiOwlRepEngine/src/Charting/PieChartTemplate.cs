/*
 * Adapts the bar-chart template to pie charts. Settings come from the flat or 3D pie defaults with
 * gray leader lines, and axis labels, percentages and gap resizing are left out. Height is derived
 * from the width and the legend size. Its series class adds one slice per data row, labels it, and
 * colours it by its position within the series.
 */
using System;
using Belronor.Common.Charting;
using Belronor.WiFiOwl.Utils;
using Belronor.WiFiOwl.RepEngine.Layout;
using System.Xml;
using System.Drawing;

namespace Belronor.WiFiOwl.RepEngine.Charting
{
	internal class PieChartTemplate: BarChartTemplate
	{
		protected override CommonChartSettings createDefaultSettings(RenderContext ctx)
		{
            // A PieChartType of 0 selects the flat pie, and any other value selects the 3D pie.
            CommonChartSettings cs = (int)ctx.ReportContext.ParametersValues.PieChartType == 0 ? Common.Charting.Utils.GetDefaultSettingsForPieChart() : Common.Charting.Utils.GetDefaultSettingsFor3DPieChart();
            PieChartSettings ps = cs as PieChartSettings;
		    ps.DrawLiderLine = true;
		    ps.DrawLiderLineColor = System.Drawing.Color.Gray;
		    ps.FixedIndent = -30;
		    cs.DataPointFontFamily = "Tahoma";
		    cs.DataPointFontSize = 8;
		    return cs;
		}

		protected override void addLabels( CommonChartSettings csets )
		{
		}

		protected override void calculateSizes( CommonChartSettings csets )
		{
		    PieChartSettings ps = csets as PieChartSettings;
            bool dataExisted = false;
		    for (int i = 0; i < ps.ChartSeriesCount; i++) {
		        dataExisted |= !(ps.ChartSeriesCollection[i] as ChartSeries).DataPointsCount.Equals( 0 );
		    } // for
		    // A height of 0 is derived as the width plus 50, plus 20 per series and 30 more when a
		    // legend is shown. For example, width 300 with two series and a legend gives 350 + 70
		    // = 420.
		    if (m_height == 0)
		    {
                m_height = m_width + 50;
                if (csets.IsLegendPresent)
                {
                    m_height += csets.ChartSeriesCount * 20 + 30;
                }
		    } // if
            
            // When the first series totals 0, the height shrinks to just the series term, for
            // example 50 for one series, replacing any height set above.
            if ((ps.ChartSeriesCollection[0] as ChartSeries).TotalAbsX == 0)
            {
                m_height = csets.ChartSeriesCount * 20 + 30;
            }
		} // calculateSizes

        protected override ChartTemplate.SeriesTemplate createSeriesTemplate(ParseContext ctx, XmlNode seriesNode)
        {
            return new PieChartSeries( ctx, this, seriesNode );
        } // createSeriesTemplate

        protected override ChartType getType()
        {
        	return ChartType.PieChart;
        } // getType

        /// <summary>
        /// Left empty, so pie slices get no percentage text.
        /// </summary>
        protected override void recalculatePercentages(CommonChartSettings csets)
        {
            // void
        } // recalculatePercentages

        /// <summary>
        /// Left empty, so no vertical gap override is set for pies.
        /// </summary>
        protected override void resizeGaps(CommonChartSettings csets)
        {
            // void
        } // resizeGaps


		private class PieChartSeries: SeriesTemplate
		{
		    private int m_index = 0;
            public PieChartSeries( ParseContext ctx, ChartTemplate chartTemplate, XmlNode node )
                : base( ctx, chartTemplate, node )
            {
            }
		    internal override ChartSeries createSeries(CommonChartSettings csets, RenderContext ctx)
		    {
		        // The slice index restarts at 0 each time a series is created, so colours are
		        // looked up from index 0 again.
		        m_index = 0;
		        return base.createSeries(csets, ctx);
		    } // createSeries
            protected override void addPoint( CommonChartSettings cset, ChartSeries cs, 
                                            Belronor.WiFiOwl.RepEngine.Dataset.CalculateContext ctx, ChartTemplate.SeriesTemplate.SeriesPoint sp)
            {
                object xval = sp != null ? sp.xValue.getValue( ctx ) : m_xValue.getValue( ctx );
                string xvalString = Convert.ToString( xval );
                object yval = sp != null ? sp.yValue.getValue( ctx ) : m_yValue.getValue( ctx );
                float yyyy = yval == DBNull.Value ? 0 : (float)Convert.ToDouble( yval );

                PieChartSettings pcs = cset as PieChartSettings;
                pcs.CategoryLabels.Add( xvalString );

                // The value is stored as both X and Y, with DBNull becoming 0; the colour is
                // chosen by slice position.
                ChartDataPoint cdp = new ChartDataPoint( yyyy, yyyy, m_chartTemplate.getColor( m_index, ctx ) );
                cdp.OverrideDefaultFontFamily = true;
                cdp.OverrideDefaultFontSize = true;
                cs.AddDataPoint( cdp );
                m_index++;
		    } // addPoint
		} // PieChartSeries
	} // PieChartTemplate
} // namespace
