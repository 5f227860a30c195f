/*
 * Builds the legend and the chart area that Chart needs for a given chart type, reading from one
 * shared settings object. Both factory methods throw when the settings are null and return null
 * when the settings hold no series, which Chart later treats as nothing to draw. GetChartArea also
 * writes to the settings it receives. For Bar, Column and Line it sets the category axis mode
 * before constructing the area, so the caller's settings object changes as a side effect.
 */
using System;
using System.Collections;
using System.Drawing.Imaging;

namespace Belronor.Common.Charting {
	class ChartItemsFactory {

		public static Legend GetLegend(ChartType chartType, CommonChartSettings chartSettingsIn) {
			if(chartSettingsIn == null) {
				throw new ArgumentNullException("chartSettingsIn", "Settings must be supplied.");
			}
			if(chartSettingsIn.ChartSeriesCount == 0) {
				return null;
			}

			ArrayList cLabels = null;

			// Only Pie supplies category labels, and every other type builds the legend with null
			// labels. For Pie the cast throws InvalidCastException, not ArgumentException, if the
			// settings are of another type.
			switch (chartType) {
			case ChartType.Pie :
				cLabels = ((PieChartSettings) chartSettingsIn).CategoryLabels;
				break;
			}

			return new Legend(chartSettingsIn, cLabels);
		}
		public static ChartAreaBase GetChartArea(ChartType chartType, CommonChartSettings chartSettingsIn) {
			if(chartSettingsIn == null) {
				throw new ArgumentNullException("chartSettingsIn", "Settings must be supplied.");
			}
			if(chartSettingsIn.ChartSeriesCount == 0) {
				return null;
			}

			ChartAreaBase ret = null;

			// Types without a case here return null. Bar puts categories on the Y axis, while
			// Column and Line put them on the X axis. The axis settings must be
			// CategoriesAxisSettings, or the cast throws InvalidCastException.
			switch (chartType) {
			case ChartType.Bar :
				if(!(chartSettingsIn is OrthogonalChartSettings)) {
					throw new ArgumentException("Settings must be for Orthogonal chart.", "chartSettingsIn");
				}
				((CategoriesAxisSettings) ((OrthogonalChartSettings) chartSettingsIn).YAxisSettings).CategoriesAxisType = CategoriesAxisType.Multiple;
				ret = new BarChartArea(chartSettingsIn as OrthogonalChartSettings);
				break;
			case ChartType.Column : 
				if(!(chartSettingsIn is OrthogonalChartSettings)) {
					throw new ArgumentException("Settings must be for Orthogonal chart.", "chartSettingsIn");
				}
				((CategoriesAxisSettings) ((OrthogonalChartSettings) chartSettingsIn).XAxisSettings).CategoriesAxisType = CategoriesAxisType.Multiple;
				ret = new ColumnChartArea(chartSettingsIn as OrthogonalChartSettings);
				break;
			case ChartType.Line :
				if(!(chartSettingsIn is OrthogonalChartSettings)) {
					throw new ArgumentException("Settings must be for Orthogonal chart.", "chartSettingsIn");
				}
				((CategoriesAxisSettings) ((OrthogonalChartSettings) chartSettingsIn).XAxisSettings).CategoriesAxisType = CategoriesAxisType.Single;
				ret = new LineChartArea(chartSettingsIn as OrthogonalChartSettings);
				break;
			case ChartType.XY :
				if(!(chartSettingsIn is OrthogonalChartSettings)) {
					throw new ArgumentException("Settings must be for Orthogonal chart.", "chartSettingsIn");
				}
				ret = new XYChartArea(chartSettingsIn as OrthogonalChartSettings);
				break;
			case ChartType.Pie :
				if(!(chartSettingsIn is PieChartSettings)) {
					throw new ArgumentException("Settings must be for Pie chart.", "chartSettingsIn");
				}
				ret = new PieChartArea(chartSettingsIn as PieChartSettings);
				break;
			}

			return ret;
		}
	}
}
