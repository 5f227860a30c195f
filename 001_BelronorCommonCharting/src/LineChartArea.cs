using System;
using System.Collections;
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

			// This method draws only axes and grid; the data lines come from DoDrawData.
			XAxis.DrawAxisLine(grfxIn);
			XAxis.DrawGrid(grfxIn);

			YAxis.DrawAxisLine(grfxIn);
			YAxis.DrawGrid(grfxIn);
		}

		/// <summary>
		/// Draws every series through the middles of its categories. The additional points of a
		/// data point join the line after it, their X being the fraction of the way to the next
		/// category.
		/// </summary>
		/// <param name="grfxIn">Graphics object on which to draw</param>
		/// <param name="boundsIn">Bounds within which to draw</param>
		protected override void DoDrawData(Graphics grfxIn, RectangleF boundsIn)
		{
			ArrayList labelArray = new ArrayList();
			ArrayList chartSeriesCollection = ChartSettings.ChartSeriesCollection;
			// Line charts require categories on X and values on Y.
			CategoriesAxis categoriesAxis = (CategoriesAxis)XAxis;
			ValuesAxis valuesAxis = (ValuesAxis)YAxis;
			LineChartSettings lineChartSettings = ChartSettings as LineChartSettings;
			LineChartType lineChartType = lineChartSettings == null ? LineChartType.StraightLinesWithMarkers : lineChartSettings.LineChartType;

			for(int seriesNumber = 0; seriesNumber < chartSeriesCollection.Count; seriesNumber++)
			{
				ChartSeries currentChartSeries = (ChartSeries)chartSeriesCollection[seriesNumber];
				ArrayList linePoints = new ArrayList();
				ArrayList markPoints = new ArrayList();

				for(int categoryNumber = 0; categoryNumber < currentChartSeries.DataPoints.Count; categoryNumber++)
				{
					ChartDataPoint currentDataPoint = (ChartDataPoint)currentChartSeries.DataPoints[categoryNumber];
					if (currentDataPoint.HasData)
					{
						float x1 = categoriesAxis.GetDrawPointPosition(categoryNumber, seriesNumber);
						PointF point = new PointF(x1 + categoriesAxis.GetSeriesInCategoryWidth(categoryNumber) / 2, 
							valuesAxis.GetDrawPointPosition(currentDataPoint.Y));
						linePoints.Add(point);
						markPoints.Add(point);

						if (currentDataPoint.additionalPoints != null)
						{
							float categoryStep = categoriesAxis.GetDrawPointPosition(categoryNumber + 1, seriesNumber) - x1;
							foreach (PointF additionalPoint in currentDataPoint.additionalPoints)
							{
								linePoints.Add(new PointF(point.X + additionalPoint.X * categoryStep, 
									valuesAxis.GetDrawPointPosition(additionalPoint.Y)));
							}
						}

						if(currentChartSeries.IsDisplayValue)
						{
							string displayValue = currentDataPoint.IsDisplayDescriptionOnly == true ? 
								currentDataPoint.Description : currentDataPoint.Y.ToString (currentDataPoint.CustomNumericFormat);

							if (displayValue != string.Empty)
							{
								// The label is centred over the point, clear of its mark.
								Font pointFont = GetFontForDataPoint (currentDataPoint);
								SizeF textSize = grfxIn.MeasureString(displayValue, pointFont);
								RectangleF pointRect = new RectangleF(point.X - textSize.Width / 2, point.Y - textSize.Height - 4, 
									textSize.Width, textSize.Height);
								labelArray.Add (new LabelDataPointOutput (displayValue, pointFont, 
									GetColorForDataPoint (currentDataPoint), pointRect, null));
							}
						}
					}
				}

				DrawSeriesHelper(grfxIn, currentChartSeries, (PointF[])linePoints.ToArray(typeof(PointF)), 
					(PointF[])markPoints.ToArray(typeof(PointF)), valuesAxis.GetDrawPointPosition(0), lineChartType);
			}

			// Labels are drawn after all lines, so no later line crosses an earlier label.
			foreach (LabelDataPointOutput elem in labelArray)
			{
				grfxIn.DrawString (elem.LabelText, elem.LabelFont, elem.LabelBrush, elem.LabelBounds, elem.LabelStringFormat);
			}
		}

		/// <summary>
		/// Draws one series in its colour: a straight or smoothed line through linePointsIn, or
		/// the area between them and baseLineIn, and the series mark on every point of
		/// markPointsIn, as lineChartTypeIn asks.
		/// </summary>
		private static void DrawSeriesHelper(Graphics grfxIn, ChartSeries seriesIn, PointF[] linePointsIn, 
			PointF[] markPointsIn, float baseLineIn, LineChartType lineChartTypeIn)
		{
			Pen linePen = new Pen(seriesIn.Color, 2);
			SolidBrush brush = new SolidBrush(seriesIn.Color);

			if (linePointsIn.Length > 1)
			{
				switch (lineChartTypeIn)
				{
					case LineChartType.StraightLinesWithMarkers:
					case LineChartType.StraightLinesWithoutMarkers:
						grfxIn.DrawLines(linePen, linePointsIn);
						break;
					case LineChartType.SmoothLinesWithMarkers:
					case LineChartType.SmoothLinesWithoutMarkers:
						grfxIn.DrawCurve(linePen, linePointsIn);
						break;
					case LineChartType.AreaLinesWithoutMarkers:
						PointF[] areaPoints = new PointF[linePointsIn.Length + 2];
						linePointsIn.CopyTo(areaPoints, 0);
						areaPoints[linePointsIn.Length] = new PointF(linePointsIn[linePointsIn.Length - 1].X, baseLineIn);
						areaPoints[linePointsIn.Length + 1] = new PointF(linePointsIn[0].X, baseLineIn);
						grfxIn.FillPolygon(brush, areaPoints);
						grfxIn.DrawPolygon(Pens.Black, areaPoints);
						break;
				}
			}

			if (LineChartType.MarkersOnly == lineChartTypeIn || LineChartType.StraightLinesWithMarkers == lineChartTypeIn || 
				LineChartType.SmoothLinesWithMarkers == lineChartTypeIn)
			{
				GraphicsPath markPath = new GraphicsPath();
				foreach (PointF point in markPointsIn)
				{
					RectangleF markBounds = new RectangleF(point.X - 4, point.Y - 4, 8, 8);
					markPath.Reset();
					switch (seriesIn.MarkType)
					{
						case SeriesMarkType.Circle:
							markPath.AddEllipse(markBounds);
							break;
						case SeriesMarkType.Square:
							markPath.AddRectangle(markBounds);
							break;
						case SeriesMarkType.Triangle:
							markPath.AddPolygon(new PointF[] {new PointF(markBounds.Left, markBounds.Bottom), 
								new PointF(markBounds.Right, markBounds.Bottom), new PointF(point.X, markBounds.Top)});
							break;
					}
					grfxIn.FillPath(brush, markPath);
					grfxIn.DrawPath(Pens.Black, markPath);
				}
				markPath.Dispose();
			}

			linePen.Dispose();
			brush.Dispose();
		}
	}
}
