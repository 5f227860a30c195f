using System;
using System.Drawing;
using System.Collections;

namespace Belronor.Common.Charting
{
	/// <summary>
	/// BarChart Area Implementation
	/// </summary>
	internal class BarChartArea : OrthogonalChartArea
	{
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="settingsIn">Settings for the BarChart</param>
		public BarChartArea (OrthogonalChartSettings settingsIn) : base (settingsIn){}

		/// <summary>
		/// Draws Bar Chart Axes
		/// </summary>
		/// <param name="grfxIn">Graphics object on which to draw</param>
		/// <param name="boundsIn">Bouuds within which to draw</param>
		protected override void DoDrawAxes(Graphics grfxIn, RectangleF boundsIn)
		{
			// Both axes need tick labels measured before scaling, because each axis's scale
			// reserves room for the other axis's largest label.
			XAxis.InitializeTicksLabels(grfxIn, Math.Max(ChartSettings.DrawAreaSize.Width, ChartSettings.DrawAreaSize.Height)); 
			YAxis.InitializeTicksLabels(grfxIn, Math.Max(ChartSettings.DrawAreaSize.Width, ChartSettings.DrawAreaSize.Height));


			// The X scale leaves the Y labels' width plus gap free at its start.
			XAxis.InitializeScale(
				boundsIn.Width,
				YAxis.maxTicksLabelsSize.Width + YAxis.axisLabelsGap,
				YAxis.AxisSettings);

			YAxis.InitializeScale(
				boundsIn.Height,
				XAxis.maxTicksLabelsSize.Height + XAxis.axisLabelsGap,
				XAxis.AxisSettings);

			// Positions are set only after both scales exist, since each axis places itself from
			// where the other crosses and spans its grid.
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

			XAxis.DrawAxisLine(grfxIn);
			XAxis.DrawGrid(grfxIn);

			YAxis.DrawAxisLine(grfxIn);
			YAxis.DrawGrid(grfxIn);
		}

		/// <summary>
		/// Drawing the Chart data
		/// </summary>
		/// <param name="grfxIn">Graphics object on which to draw</param>
		/// <param name="boundsIn">Bounds withing which to draw</param>
		protected override void DoDrawData(Graphics grfxIn, RectangleF boundsIn)
		{
			ArrayList chartSeriesCollection = ChartSettings.ChartSeriesCollection;
			// Bar charts require values on X and categories on Y; other axis types throw an
			// InvalidCastException here.
			ValuesAxis valuesAxis = (ValuesAxis)XAxis;
			CategoriesAxis categoriesAxis = (CategoriesAxis)YAxis;
			SolidBrush brush = new SolidBrush(Color.Black);

			string areaStr = "";
			string imageMapAltText = "";
			string pointLabel = "";

			if (chartSeriesCollection.Count == 0)
			{
				return;
			}

			// The first series sets the category count; a later series with fewer points throws
			// when indexed below.
			int categoriesCount = (chartSeriesCollection[0] as ChartSeries).DataPoints.Count;
			int seriesCount     = chartSeriesCollection.Count;

			RectangleF[] bar = new RectangleF[1] {RectangleF.Empty};

			for(int categoryNumber = 0; categoryNumber < categoriesCount; categoryNumber++)
			{
				for(int seriesNumber = 0; seriesNumber < seriesCount; seriesNumber++)
				{
					ChartSeries    currentChartSeries = (ChartSeries)chartSeriesCollection[seriesNumber];
					ChartDataPoint currentDataPoint   = (ChartDataPoint)currentChartSeries.DataPoints[categoryNumber];
					if (currentDataPoint.HasData)
					{
						float xDataValue = currentDataPoint.Y;

						// Setting brush color for current series
						brush.Color = currentChartSeries.Color;

						float x2 = valuesAxis.GetDrawPointPosition(xDataValue);
						// The bar runs from zero to the value, so negative values extend left of
						// the zero line.
						float x1 = valuesAxis.GetDrawPointPosition(0);

						float y1 = categoriesAxis.GetDrawPointPosition(categoryNumber, seriesNumber);
						float y2 = y1 + categoriesAxis.GetSeriesInCategoryWidth(categoryNumber);

						// Taking min and max keeps width non-negative for negative values, which
						// FillRectangles needs.
						PointF point1 = new PointF((x2 <= x1 ? x2 : x1), y1);
						PointF point2 = new PointF((x2 >= x1 ? x2 : x1), y2);

						bar[0].X = point1.X;
						bar[0].Y = point1.Y;
						bar[0].Width = point2.X - point1.X;
						bar[0].Height = point2.Y - point1.Y;

						grfxIn.FillRectangles(brush, bar);
						grfxIn.DrawRectangles(Pens.Black, bar);

						if(currentChartSeries.IsDisplayValue)
						{
							// labels of the bars (values)							
							string displayvalueOnBar = string.Empty;

							displayvalueOnBar = currentDataPoint.IsDisplayDescriptionOnly == true ? 
								currentDataPoint.Description : xDataValue.ToString (currentDataPoint.CustomNumericFormat);

							if (displayvalueOnBar != string.Empty)
							{
								StringFormat strFormat = new StringFormat();
								Font pointFont = GetFontForDataPoint (currentDataPoint);
				
								// The following used in case of clipping
								strFormat.Trimming = StringTrimming.EllipsisPath;

								RectangleF pointRect = bar[0]; // Get rectangle dimensions for the bar
								// The label starts 2 units right of the bar's right edge,
								// whichever side of zero the bar lies on.
								pointRect.X += pointRect.Width + 2;
								pointRect.Width  = grfxIn.MeasureString(displayvalueOnBar, pointFont).Width;
								pointRect.Height = grfxIn.MeasureString (displayvalueOnBar, pointFont).Height;

								// Vertically centres the label on the bar: a 20-high label on a
								// 10-high bar moves up by 5.
								float diff = (pointRect.Height - bar[0].Height) / 2;
								pointRect.Y -= diff;

								grfxIn.DrawString (displayvalueOnBar, pointFont, GetColorForDataPoint (currentDataPoint),
									pointRect, strFormat);
							}
						}

						// Adds HTML Coordinates of the Bar for the Image Map
						areaStr = 
							((int)(point1.X - grfxIn.VisibleClipBounds.X)).ToString() + "," + 
							((int)(point1.Y - grfxIn.VisibleClipBounds.Y)).ToString() + "," + 
							((int)(point2.X - grfxIn.VisibleClipBounds.X)).ToString() + "," + 
							((int)(point2.Y - grfxIn.VisibleClipBounds.Y)).ToString();

						pointLabel = currentDataPoint.X.ToString() + ", " + currentDataPoint.Y.ToString();
						
						// Adds the Alt Attributes for the HTML Coordinates of the Bar for the Image Map
						imageMapAltText = currentDataPoint.Description.Length == 0 ? "" + pointLabel : 
							currentDataPoint.Description + ": " + pointLabel;

						// Add the image map attribute
						htmlMapStringBuffer.Append(FormatAreaElement ("rect", areaStr, imageMapAltText));
					}
				}
			}

			brush.Dispose ();
		}
	}
}
