/*
 * Builds horizontal bar charts. Each data row or fixed point adds a category name to the Y axis
 * and a bar length to the X axis. The base template calls these methods in a fixed order on one
 * settings object: createDefaultSettings, then addPoint for each series, then addLabels,
 * calculateSizes, recalculatePercentages (only when percentages are on) and resizeGaps.
 * calculateSizes counts the categories that addPoint collected. resizeGaps measures the
 * descriptions that addPoint and recalculatePercentages wrote.
 */
using System;
using System.Xml;
using Belronor.Common.Charting;
using Belronor.WiFiOwl.RepEngine.Dataset;
using Belronor.WiFiOwl.RepEngine.Layout;
using Belronor.WiFiOwl.RepEngine.Values;

namespace Belronor.WiFiOwl.RepEngine.Charting
{
	class BarChartTemplate : ChartTemplate
	{

		private class BarChartSeries: SeriesTemplate
		{
			public BarChartSeries( ParseContext ctx, ChartTemplate chartTemplate, XmlNode node ) : base(ctx,chartTemplate,node)
			{
			}
			/// <summary>
			/// When sp is given, its values are used; otherwise the series' own expressions are
			/// evaluated on the current data row. The Y value becomes a category label and the X
			/// value becomes the bar, so labels and bars line up by position.
			/// </summary>
			protected override void addPoint( CommonChartSettings cset, ChartSeries cs, CalculateContext ctx, SeriesPoint sp )
			{
				string value1 = Convert.ToString( sp != null ? sp.yValue.getValue(ctx) : base.m_yValue.getValue( ctx ) );
				object o_value2 = sp != null ? sp.xValue.getValue(ctx) : base.m_xValue.getValue( ctx );
	
				float value2 =  o_value2 == System.DBNull.Value ? 0 : (float) Convert.ToDouble( o_value2 );
	
				OrthogonalChartSettings ocs = cset as OrthogonalChartSettings;
				((CategoriesAxisSettings) ocs.YAxisSettings).CategoryLabels.Add( value1 );
				// The bar length goes into the point's Y, which recalculatePercentages and
				// resizeGaps later read as dp.Y.
				ChartDataPoint dp = new ChartDataPoint( 0, value2 );
				if( ctx.ReportContext.ParametersValues.WithActualData )
				{
					// Shows at most two decimals, e.g. 12.345 gives "12.35" and 3 gives "3".
					dp.Description = value2.ToString("0.##");
				}
				// Only the description is drawn, so later text appended by recalculatePercentages
				// is what the bar shows.
				dp.IsDisplayDescriptionOnly = true;

      
				dp.OverrideDefaultFontFamily = true;
				dp.OverrideDefaultFontSize = true;

				cs.AddDataPoint( dp );

			}
		}

		protected override CommonChartSettings createDefaultSettings( RenderContext ctx )
		{
			OrthogonalChartSettings ocs = Belronor.Common.Charting.Utils.GetDefaultSettingsForBarChart();
			return ocs;
		}

		protected override void addLabels( CommonChartSettings csets )
		{
			OrthogonalChartSettings ocs = csets as OrthogonalChartSettings;
			// An axis label is shown only when its text differs from "Noname".
			ocs.YAxisSettings.IsLabelVisible = m_yLabel != "Noname";
			ocs.YAxisSettings.Label.Text = m_yLabel;
			ocs.YAxisSettings.Label.FontFamily = "Verdana";
			ocs.YAxisSettings.Label.FontSize = 8;
			ocs.YAxisSettings.TicksLabelsFontFamily = "Tahoma";
			ocs.YAxisSettings.TicksLabelsFontSize = 7;

			ocs.XAxisSettings.IsLabelVisible = m_xLabel != "Noname";
			ocs.XAxisSettings.Label.Text = m_xLabel;
			ocs.XAxisSettings.Label.FontFamily = "Verdana";
			ocs.XAxisSettings.Label.FontSize = 8;
			ocs.XAxisSettings.TicksLabelsFontFamily = "Tahoma";
			ocs.XAxisSettings.TicksLabelsFontSize = 7;

			ocs.YAxisSettings.TicksColor = Style.GridLinesColor;
			ocs.XAxisSettings.TicksColor = Style.GridLinesColor;
			ocs.XAxisSettings.AxisColor = Style.GridLinesColor;
			ocs.YAxisSettings.AxisColor = Style.GridLinesColor;
	
			// A value of -1 means no fixed maximum. Otherwise autoscaling is turned off and
			// m_ticksX + 1 custom labels run from 0 to m_maxX. For example, a max of 100 with 4
			// ticks gives "0.00", "25.00", "50.00", "75.00" and "100.00".
			if( m_maxX != -1 )
			{
				(ocs.XAxisSettings as ValuesAxisSettings ).MaxValue = this.m_maxX;
				(ocs.XAxisSettings as ValuesAxisSettings ).IsAutoScaleMaxValue = false;
				(ocs.XAxisSettings as ValuesAxisSettings ).IsAutoScaleMajorScale = false;
				(ocs.XAxisSettings as ValuesAxisSettings ).MajorTicksNumber = m_ticksX;

				this._fillCustomLabels( (ocs.XAxisSettings as ValuesAxisSettings ).CustomValuesLabels, 0, m_maxX, m_ticksX );
			}
		}

		protected override void calculateSizes( CommonChartSettings csets )
		{
			OrthogonalChartSettings ocs = csets as OrthogonalChartSettings;

			// A height of 0 means the height is derived from the data.
			if(m_height == 0)
			{
				int xAxisLabelHeight = 0;
				if(ocs.YAxisSettings.IsLabelVisible && !Utils.Str.isEmpty( ocs.YAxisSettings.Label.Text ))
				{
					// Each character of the Y-axis label reserves 9 units of height.
					xAxisLabelHeight = ocs.YAxisSettings.Label.Text.Length*9;
				}
				int nYCount = (ocs.YAxisSettings as CategoriesAxisSettings).CategoryLabels.Count ;
				m_height = nYCount * 15 + 50;
				if(m_height < xAxisLabelHeight)
				{
					m_height = xAxisLabelHeight;
				}
				if( csets.IsLegendPresent ) 
				{
					m_height += csets.ChartSeriesCount * 0;
				}
			}
		}

		override protected BarChartTemplate.SeriesTemplate createSeriesTemplate( ParseContext ctx, XmlNode seriesNode )
		{
			return new BarChartSeries( ctx, this, seriesNode );
		}

		override protected ChartType getType()
		{
			return ChartType.ChartTypeBars;
		}

		override protected void recalculatePercentages( CommonChartSettings csets )
		{
			OrthogonalChartSettings ocs = csets as OrthogonalChartSettings;
			float max = Trick.getMaxValueForValuesAxis( ocs, ocs.XAxisSettings as ValuesAxisSettings );
			foreach(ChartSeries cs in csets.ChartSeriesCollection)
			{
				foreach ( ChartDataPoint dp in cs.DataPoints )
				{
					// A zero maximum yields 0 instead of dividing by zero. For example, Y 25 with
					// max 100 gives 0.25.
					float percent = max == 0 ? 0 : dp.Y / max;
					// The percentage, in standard "P" format, is joined to the existing
					// description, with "/" passed as the separator.
					dp.Description =  Utils.Str.concat( dp.Description, percent.ToString("P"), "/" );
					dp.IsDisplayDescriptionOnly = true;
				}
			}
		}

		override protected void resizeGaps( CommonChartSettings csets )
		{
			OrthogonalChartSettings ocs = csets as OrthogonalChartSettings;
			float max = Trick.getMaxValueForValuesAxis( csets, ocs.XAxisSettings as ValuesAxisSettings );
			float hgapOverride = 0;
			foreach(ChartSeries cs in csets.ChartSeriesCollection)
			{
				foreach ( ChartDataPoint dp in cs.DataPoints )
				{
					// The label width, less 10, minus the free space to the right of the bar (200
					// points times the unfilled share). For example, description "12.5" gives 18,
					// and Y 100 with max 100 gives 0 free space, so hgap is 8.
					float hgap = -10 + Trick.getLabelWidth( dp.Description ) - Trick.detDeltaInPoints( ocs, (max - dp.Y)/max, false); 
					if( hgap > hgapOverride)
						hgapOverride = hgap;
				}
			}
			// Holds the widest overflow among all points. Because the starting value is 0, the
			// override never goes below 0.
			ocs.HGapOverride = hgapOverride;
		}
	}
}
