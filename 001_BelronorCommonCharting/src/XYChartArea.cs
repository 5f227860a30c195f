/*
 * Draws the axes and grids of an XY chart by coupling the two axes in a fixed sequence. Both axes
 * first measure their tick labels against the larger side of the draw area. Each scale is then set
 * from the other axis's largest label size plus its gap, and positions are exchanged. Only after
 * that are the lines and grids drawn.
 */
namespace Belronor.Common.Charting
{
    using System;
    using System.Drawing;

    /// Area for drawing chart as XY shape. Represents logic for drawing.

    internal class XYChartArea : OrthogonalChartArea
    {
        /// Constructs an instance of the class.

        public XYChartArea(OrthogonalChartSettings settingsIn) :
            base (settingsIn)
        {
        }

        protected override void DoDrawAxes(Graphics grfxIn, RectangleF boundsIn)
        {
            XAxis.InitializeTicksLabels(grfxIn, Math.Max(this.ChartSettings.DrawAreaSize.Width, this.ChartSettings.DrawAreaSize.Height));
            YAxis.InitializeTicksLabels(grfxIn, Math.Max(this.ChartSettings.DrawAreaSize.Width, this.ChartSettings.DrawAreaSize.Height));

            // Each scale needs the other axis's label size, so both InitializeTicksLabels calls
            // must come first.
            XAxis.InitializeScale(boundsIn.Width, YAxis.maxTicksLabelsSize.Width + YAxis.axisLabelsGap, YAxis.AxisSettings);
            YAxis.InitializeScale(boundsIn.Height, XAxis.maxTicksLabelsSize.Height + XAxis.axisLabelsGap, XAxis.AxisSettings);

            XAxis.InitializePositions(YAxis.GetAnotherAxisCrossPosition(), YAxis.GetAnotherAxisLabelsPosition(), YAxis.GetAnotherAxisStartGridPosition(), YAxis.GetAnotherAxisEndGridPosition());
            YAxis.InitializePositions(XAxis.GetAnotherAxisCrossPosition(), XAxis.GetAnotherAxisLabelsPosition(), XAxis.GetAnotherAxisStartGridPosition(), XAxis.GetAnotherAxisEndGridPosition());

            XAxis.DrawAxisLine(grfxIn);
            XAxis.DrawGrid(grfxIn);
            YAxis.DrawAxisLine(grfxIn);
            YAxis.DrawGrid(grfxIn);

        }
    }
}
