/*
 * Specialises the bar-chart template for column charts: column defaults, a fixed Y scale when a
 * maximum is set, a width taken from the category count, percentage text, and a vertical gap wide
 * enough for point labels. resizeGaps measures the point descriptions, so text added by
 * recalculatePercentages counts only if that method runs first. The nested series class turns each
 * row into a column point and names each category once.
 */
using System;
using Belronor.Common.Charting;
using Belronor.WiFiOwl.Utils;
using Belronor.WiFiOwl.RepEngine.Layout;
using System.Xml;

namespace Belronor.WiFiOwl.RepEngine.Charting
{
	internal class ColumnChartTemplate: BarChartTemplate
	{
		protected override CommonChartSettings createDefaultSettings(RenderContext ctx)
		{
			CommonChartSettings cs = Common.Charting.Utils.GetDefaultSettingsForColumnChart();
			return cs;
		}

		protected override void addLabels( CommonChartSettings csets )
		{
            m_maxX = -1;
            base.addLabels(csets);
            OrthogonalChartSettings cs = csets as OrthogonalChartSettings;
            cs.XAxisSettings.TicksLabelsOrientationType = TicksLabelsOrientationType.Horizontal;
            // An m_maxY of -1 leaves the axis on autoscale. Otherwise the scale runs from 0 to
            // m_maxY with m_ticksY major ticks, and custom labels are filled for that range.
            if (m_maxY != -1)
            {
                (cs.YAxisSettings as ValuesAxisSettings).IsAutoScaleMaxValue = false;
                (cs.YAxisSettings as ValuesAxisSettings).MaxValue = m_maxY;
                (cs.YAxisSettings as ValuesAxisSettings).IsAutoScaleMajorScale = false;
                (cs.YAxisSettings as ValuesAxisSettings).MajorTicksNumber = m_ticksY;
                _fillCustomLabels((cs.YAxisSettings as ValuesAxisSettings).CustomValuesLabels, 0, m_maxY, m_ticksY);
            }
		} // addLabels

		protected override void calculateSizes( CommonChartSettings csets )
		{
            OrthogonalChartSettings ocs = csets as OrthogonalChartSettings;
			// A width of 0 is derived as 40 per category plus 50. For example, 3 categories give
			// 170, which is under 200 and moves the legend to the right, while 5 categories give
			// 250.
			if (m_width == 0)
			{
				int cnt = (ocs.XAxisSettings as CategoriesAxisSettings).CategoryLabels.Count;
				m_width = cnt * 40 + 50;
				if (ocs.IsLegendPresent)
				{
					m_width += ocs.ChartSeriesCount * 0;
				} // if
                if (m_width < 200)
                {
                    ocs.LegendPositionType = LegendPositionType.Right;
                }
            }

            // Several series side by side get a fixed category gap of 3.
            if (ocs.ChartSeriesCollection.Count > 1)
            {
                (ocs.XAxisSettings as CategoriesAxisSettings).GapValue = 3;
            }
		} // calculateSizes

        protected override ChartTemplate.SeriesTemplate createSeriesTemplate(ParseContext ctx, XmlNode seriesNode)
        {
            return new ColumnChartSeries( ctx, this, seriesNode );
        } // createSeriesTemplate

        protected override ChartType getType()
        {
        	return ChartType.ColumnChart;
        } // getType

        
        protected override void recalculatePercentages(CommonChartSettings csets)
        {
            OrthogonalChartSettings ocs = csets as OrthogonalChartSettings;
            float maxValue = Trick.getMaxValueForValuesAxis(ocs, ocs.YAxisSettings as ValuesAxisSettings);
            foreach (ChartSeries cs in csets.ChartSeriesCollection)
            {
                foreach (ChartDataPoint dp in cs.DataPoints)
                {
                    // Percentages are taken against the axis maximum, and a zero maximum gives 0
                    // instead of dividing. For example, Y 25 on a maximum of 100 gives 0.25, shown
                    // as a percent and joined to any existing text with a slash.
                    float percentage = maxValue == 0 ? 0 : dp.Y / maxValue;
                    dp.Description = Belronor.WiFiOwl.Utils.Str.concat(dp.Description, percentage.ToString("P"), "/" );
                    dp.IsDisplayDescriptionOnly = true;
                } // foreach
            } // foreach
        } // recalculatePercentages

        protected override void resizeGaps( CommonChartSettings csets )
        {
            OrthogonalChartSettings ocs = csets as OrthogonalChartSettings;
            float maxValue = Trick.getMaxValueForValuesAxis(csets, ocs.YAxisSettings as ValuesAxisSettings);
            float maxTrick = 0;
            float maxWidth = 0; 
            foreach (ChartSeries cs in csets.ChartSeriesCollection)
            {
                foreach (ChartDataPoint dp in cs.DataPoints)
                {
                    float w = Trick.getLabelWidth(dp.Description);
                    if (maxWidth < w) maxWidth = w;
                    // Each point's label width, minus the distance derived from the share of the
                    // axis above its value; the largest result is kept as maxTrick.
                    float trick = w - Trick.detDeltaInPoints(ocs, (maxValue - dp.Y) / maxValue, true);
                    if (trick > maxTrick) maxTrick = trick;
                } // foreach
            } // foreach
            // Each series beyond two adds one label width plus 20, so 4 series with maxTrick 10
            // and maxWidth 30 give 10 + 2 * 50 = 110. With two series the gap is at least the
            // widest label.
            if (csets.ChartSeriesCount > 2)
            {
                ocs.VGapOverride = maxTrick + (csets.ChartSeriesCount - 2) * (maxWidth + 20 );
            }
            else if (csets.ChartSeriesCount == 2 && maxTrick < maxWidth)
            {
                ocs.VGapOverride = maxWidth;
            } 
            else
            {
                ocs.VGapOverride = maxTrick;
            }
        } // resizeGaps

        private class ColumnChartSeries : SeriesTemplate
        {
            public ColumnChartSeries( ParseContext ctx, ChartTemplate chartTemplate, XmlNode node )
                : base( ctx, chartTemplate, node )
            {
            }
            protected override void addPoint( CommonChartSettings cset, ChartSeries cs, 
                                            Dataset.CalculateContext ctx, ChartTemplate.SeriesTemplate.SeriesPoint sp )
            {
                // A series point, when given, supplies its own expressions; otherwise the
                // series-level X and Y expressions are evaluated in ctx. DBNull Y plots as 0.
                object xval = sp != null ? sp.xValue.getValue( ctx ) : m_xValue.getValue( ctx );
                if (xval is DateTime) xval = ((DateTime)xval).ToLocalTime();
                object yval = sp != null ? sp.yValue.getValue( ctx ) : m_yValue.getValue( ctx );
                float yyyy = yval == DBNull.Value ? 0 : (float)Convert.ToDouble( yval );

                OrthogonalChartSettings ocs = cset as OrthogonalChartSettings;
                ChartDataPoint cdp = new ChartDataPoint( 0, yyyy );
                
                if (ctx.ReportContext.ParametersValues.WithActualData)
                {
                    // Shows up to two decimals, so 12.5 stays 12.5 and 3.0 shows as 3.
                    cdp.Description = string.Format("{0:0.##}", yyyy );
                }
                cdp.IsDisplayDescriptionOnly = true;
                // A label is added only while the label count does not exceed this series' point
                // count. The first series to reach an index therefore names that category, and
                // later series reuse the name.
                if ((ocs.XAxisSettings as CategoriesAxisSettings).CategoryLabels.Count <= cs.DataPoints.Count)
                    (ocs.XAxisSettings as CategoriesAxisSettings).CategoryLabels.Add( Convert.ToString( xval ) );
                cdp.OverrideDefaultFontFamily = true;
                cdp.OverrideDefaultFontSize = true;
                cs.AddDataPoint( cdp );
            } // addPoint
        } // ColumnChartSeries
	} // ColumnChartTemplate
} // namespace
