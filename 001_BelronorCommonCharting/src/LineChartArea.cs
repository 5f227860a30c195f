using System;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace Belronor.Common.Charting
{
	/// <summary>
	/// Line ChartArea
	/// </summary>
	internal class LineChartArea : OrthogonalChartArea
	{
		/// <summary>
		/// Constructor for line chart area
		/// </summary>
		public LineChartArea (OrthogonalChartSettings settingsIn) : base (settingsIn){}

		/// <summary>
		/// Draws Line chart axes
		/// </summary>
		/// <param name="grfxIn">Graphics object on which to draw</param>
		/// <param name="boundsIn">Bounds within which to draw</param>
		protected override void DoDrawAxes(Graphics grfxIn, RectangleF boundsIn)
		{
			// Both axes are measured before scaling because each scale reserves room for the other
			// axis's labels.
			XAxis.InitializeTicksLabels(grfxIn, Math.Max(ChartSettings.DrawAreaSize.Width, ChartSettings.DrawAreaSize.Height));
			YAxis.InitializeTicksLabels(grfxIn, Math.Max(ChartSettings.DrawAreaSize.Width, ChartSettings.DrawAreaSize.Height));

			XAxis.InitializeScale(
				boundsIn.Width,
				YAxis.maxTicksLabelsSize.Width + YAxis.axisLabelsGap,
				YAxis.AxisSettings);

			YAxis.InitializeScale(
				boundsIn.Height,
				XAxis.maxTicksLabelsSize.Height + XAxis.axisLabelsGap,
				XAxis.AxisSettings);

			// Positions are set only after both scales exist, since each axis is placed from the
			// other's cross and grid span.
			XAxis.InitializePositions(
				YAxis.GetAnotherAxisCrossPosition(),
				YAxis.GetAnotherAxisLabelsPosition(),
				YAxis.GetAnotherAxisStartGridPosition(),
				YAxis.GetAnotherAxisEndGridPosition());

			YAxis.InitializePositions(
				XAxis.GetAnotherAxisCrossPosition(),
				XAxis.GetAnotherAxisLabelsPosition(),
				XAxis.GetAnotherAxisStartGridPosition(),
				XAxis.GetAnotherAxisEndGridPosition());

			// This class draws only axes and grid; DoDrawData is not overridden, so no data line
			// is drawn here.
			XAxis.DrawAxisLine(grfxIn);
			XAxis.DrawGrid(grfxIn);

			YAxis.DrawAxisLine(grfxIn);
			YAxis.DrawGrid(grfxIn);
		}
	}
}
