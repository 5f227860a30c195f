using System;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace Belronor.Common.Charting
{
	/// <summary>
	/// Base class for all charts with both X and Y axis
	/// </summary>
	internal class OrthogonalChartArea : ChartAreaBase
	{
		#region Private fields

		/// <summary>
		/// Settings for the chart
		/// </summary>
		private OrthogonalChartSettings chartSettings;
		/// <summary>
		/// Drawing bounds for the X label axis
		/// </summary>
		private RectangleF xLabelBounds = RectangleF.Empty;
		/// <summary>
		/// Drawing bounds for the Y label axis
		/// </summary>
		private RectangleF yLabelBounds = RectangleF.Empty;
		/// <summary>
		/// Drawing bounds for the actual chart
		/// </summary>
		private RectangleF chartBounds = RectangleF.Empty;

		/// <summary>
		/// Gap between the chart area and the drawing bounds
		/// </summary>
		private float chartGap = 10f;

		/// <summary>
		/// The X axis of the chart
		/// </summary>
		private AxisBase xAxis = null;
		/// <summary>
		/// The Y axis of the chart;
		/// </summary>
		private AxisBase yAxis = null;
		#endregion //Private fields

		#region Constructor
		/// <summary>
		/// Creates new instance of OrthogonalChartArea
		/// </summary>
		/// <param name="chartSettingsIn">Chart Settings object for the chart</param>
		protected OrthogonalChartArea(OrthogonalChartSettings chartSettingsIn)
		{
			chartSettings = chartSettingsIn;
			
			// An axis whose settings are neither values nor categories settings stays null, and
			// DoDraw then fails when it calls DrawLabels on it.
			if (chartSettings.XAxisSettings is ValuesAxisSettings)
			{
				xAxis = new ValuesAxis(AxisOrientationType.Horizontal,  chartSettings.XAxisSettings as ValuesAxisSettings, chartSettings.ChartSeriesCollection);
			}
			else if (chartSettings.XAxisSettings is CategoriesAxisSettings)
			{
				xAxis = new CategoriesAxis(AxisOrientationType.Horizontal, chartSettings.XAxisSettings as CategoriesAxisSettings, chartSettings.ChartSeriesCollection);
			}

			if (chartSettings.YAxisSettings is ValuesAxisSettings)
			{
				yAxis = new ValuesAxis(AxisOrientationType.Vertical,  chartSettings.YAxisSettings as ValuesAxisSettings, chartSettings.ChartSeriesCollection);
			}
			else if (chartSettings.YAxisSettings is CategoriesAxisSettings)
			{
				yAxis = new CategoriesAxis(AxisOrientationType.Vertical, chartSettings.YAxisSettings as CategoriesAxisSettings, chartSettings.ChartSeriesCollection);
			}
		}
		#endregion // Constructor

		#region Protected methods
		/// <summary>
		/// Draw the chart area
		/// </summary>
		/// <param name="grfxIn">Graphics object</param>
		/// <param name="boundsIn">Bounding rectangle</param>
		/// <remarks>Calls templated "Do" methods for drawing</remarks>
		protected override void DoDraw(Graphics grfxIn, RectangleF boundsIn)
		{
			// Bounds must be computed first, since the title and chart rectangles below are read
			// from the fields this call fills.
			CalculateBoundsHelper (grfxIn, boundsIn);

			Matrix matrix_original = grfxIn.Transform;
			// From here on, all bounds are relative to the top-left corner of boundsIn.
			grfxIn.TranslateTransform(boundsIn.X, boundsIn.Y);
			
			if(ChartSettings.YAxisSettings.IsLabelVisible)
			{
				DoDrawYAxisTitle(grfxIn, yLabelBounds);
			}

			if(ChartSettings.XAxisSettings.IsLabelVisible)
			{
				DoDrawXAxisTitle(grfxIn, xLabelBounds);
			}

			// Saved separately so the chart-local translation below can be undone before the outer
			// transform is restored.
			Matrix m = grfxIn.Transform;
			grfxIn.TranslateTransform(chartBounds.X, chartBounds.Y);
			// Axes are drawn before data, so grid lines sit under the bars; both get a rectangle
			// at the origin because the transform already moves to chartBounds.
			DoDrawAxes(grfxIn, new RectangleF(0, 0, chartBounds.Width, chartBounds.Height));
			DoDrawData(grfxIn, new RectangleF(0, 0, chartBounds.Width, chartBounds.Height));
			
			// Labels are drawn last so they stay on top of the bars and grid.
			XAxis.DrawLabels(grfxIn);
			YAxis.DrawLabels(grfxIn);
			grfxIn.Transform = m;

			grfxIn.Transform = matrix_original;
		}

		/// <summary>
		/// Abstract drawing method for template Draw method
		/// Draws Y axis Title
		/// </summary>
		/// <param name="grfxIn">Graphics object</param>
		/// <param name="boundsIn">Bounding rectangle</param>
		protected virtual void DoDrawYAxisTitle(Graphics grfxIn, RectangleF boundsIn)
		{
			ChartLabel yLabel = ChartSettings.YAxisSettings.Label;
			// The Y title is always drawn turned a quarter turn counterclockwise; any angle set on
			// the label beforehand is overwritten.
			yLabel.RotateAngle = -90;
			yLabel.SetBoundsPosition(boundsIn.Location);
			yLabel.SetBoundsSize(boundsIn.Size);
			yLabel.Draw(grfxIn);
		}

		/// <summary>
		/// Abstract drawing method for template Draw method
		/// Draws X axis Title
		/// </summary>
		/// <param name="grfxIn">Graphics object</param>
		/// <param name="boundsIn">Bounding rectangle</param>
		protected virtual void DoDrawXAxisTitle(Graphics grfxIn, RectangleF boundsIn)
		{
			ChartLabel xLabel = ChartSettings.XAxisSettings.Label;
			xLabel.SetBoundsPosition(boundsIn.Location);
			xLabel.SetBoundsSize(boundsIn.Size);
			xLabel.Draw(grfxIn);
		}

		/// <summary>
		/// Abstract drawing method for template Draw method
		/// All axis drawings are here
		/// </summary>
		/// <param name="grfxIn">Graphics object</param>
		/// <param name="boundsIn">Bounding rectangle</param>
		protected virtual void DoDrawAxes(Graphics grfxIn, RectangleF boundsIn)
		{
		}

		/// <summary>
		/// Abstract drawing method for template Draw method
		/// </summary>
		/// <param name="grfxIn">Graphics object</param>
		/// <param name="boundsIn">Bounding rectangle</param>
		protected virtual void DoDrawData(Graphics grfxIn, RectangleF boundsIn)
		{
		}

		/// <summary>
		/// Helper method that calculates bounds for different chart elements
		/// </summary>
		/// <param name="grfxIn">Graphics object</param>
		/// <param name="boundsIn">Outter bounds</param>
		private void CalculateBoundsHelper(Graphics grfxIn, RectangleF boundsIn)
		{
			// Each label's Height is its thickness across the axis it names, so the Y title's
			// height is used as a horizontal width below.
			float xLabelHeight = chartSettings.XAxisSettings.Label.Height(grfxIn);
			float yLabelHeight = chartSettings.YAxisSettings.Label.Height(grfxIn);

			xLabelBounds.X = yLabelHeight;
			// The X title occupies a strip along the bottom, xLabelHeight tall.
			xLabelBounds.Y = boundsIn.Height - xLabelHeight;
			xLabelBounds.Width = boundsIn.Width - yLabelHeight;
			xLabelBounds.Height = xLabelHeight;

			yLabelBounds.X = 0;
			yLabelBounds.Y = boundsIn.Height - xLabelHeight;
			// For the rotated Y title, Width is its run along the vertical edge: the full height
			// less the X title strip.
			yLabelBounds.Width = boundsIn.Height - xLabelHeight;
			yLabelBounds.Height = yLabelHeight;

			// Example: bounds 400x300, both label heights 20, gap 10 gives chartBounds X 30, Y 10,
			// width 360, height 260.
			chartBounds.X = xLabelBounds.X + chartGap;
			chartBounds.Y = 0 + chartGap;
			chartBounds.Width = xLabelBounds.Width - 2*chartGap;
			chartBounds.Height = yLabelBounds.Width - 2*chartGap;
		}

		/// <summary>
		/// Returns the Color for the DataPoint
		/// </summary>
		/// <param name="dataPointIn">DataPoint as Object</param>
		/// <returns>For DataPoint</returns>	
		public SolidBrush GetColorForDataPoint(Object dataPointIn)
		{
			ChartDataPoint dataPoint = (ChartDataPoint)dataPointIn;
			// A new brush is returned on each call and the caller owns it.
			SolidBrush txtBrush = new SolidBrush(Color.Black); 

			// Black acts as "not set" here, so a point or label color of pure black can never be
			// chosen on purpose; it falls through to the next choice.
			if (Color.Black != dataPoint.OverrideDefaultColor)
			{
				txtBrush.Color = dataPoint.OverrideDefaultColor;
			}
			else
			{
				// With no point override, a non-black settings label color wins; otherwise the
				// point's own color is used.
				txtBrush.Color = (Color.Black != ChartSettings.DataPointLabelColor) ? 
					ChartSettings.DataPointLabelColor : dataPoint.Color;
			}

			return txtBrush;
		}

		/// <summary>
		/// Returns the Font For the DataPoint overriding the defaut Font 
		/// </summary>
		/// <param name="dataPointIn">DataPoint as Object</param>
		/// <returns>Font in use</returns>
		public Font GetFontForDataPoint(Object dataPointIn)
		{
			ChartDataPoint dataPoint = (ChartDataPoint)dataPointIn;

			// Fonts not overridden on the point fall back to the X axis title font, for both bar
			// and column charts.
			return new Font ((dataPoint.OverrideDefaultFontFamily == true ? ChartSettings.DataPointFontFamily : XAxis.AxisSettings.Label.FontFamily),
				(dataPoint.OverrideDefaultFontSize == true ? ChartSettings.DataPointFontSize : XAxis.AxisSettings.Label.FontSize));
		}
		#endregion //Protected methods

		#region Protected properties
		/// <summary>
		/// Accessing the chart settings
		/// </summary>
		protected OrthogonalChartSettings ChartSettings
		{
			get
			{
				return chartSettings;
			}
		}

		/// <summary>
		/// The X axis property for the Chart
		/// </summary>
		protected AxisBase XAxis
		{
			get
			{
				return xAxis;
			}
		}

		/// <summary>
		/// The YAxis property for the Chart
		/// </summary>
		protected AxisBase YAxis
		{
			get
			{
				return yAxis;
			}
		}
		#endregion //Protected properties
	}
}
