using System;
using System.Drawing;
using System.Collections;
namespace Belronor.Common.Charting
{
	/// <summary>
	/// ColumnChart Area Implementation
	/// </summary>
	internal class ColumnChartArea : OrthogonalChartArea
	{
		public ColumnChartArea (OrthogonalChartSettings settingsIn) : base (settingsIn) {}

		/// <summary>
		/// Draws Column Chart Axes
		/// </summary>
		/// <param name="grfxIn">Graphics object to draw on</param>
		/// <param name="boundsIn">Bounding area</param>
		protected override void DoDrawAxes(Graphics grfxIn, RectangleF boundsIn)
		{
			XAxis.InitializeTicksLabels(grfxIn, Math.Max(ChartSettings.DrawAreaSize.Width, ChartSettings.DrawAreaSize.Height));
			YAxis.InitializeTicksLabels(grfxIn, Math.Max(ChartSettings.DrawAreaSize.Width, ChartSettings.DrawAreaSize.Height));	
			
			XAxis.InitializeScale
				(boundsIn.Width, 
				YAxis.maxTicksLabelsSize.Width + YAxis.axisLabelsGap,
				YAxis.AxisSettings);

			YAxis.InitializeScale(boundsIn.Height, 
				XAxis.maxTicksLabelsSize.Height + XAxis.axisLabelsGap, 
				XAxis.AxisSettings);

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
		/// Drawing method for template Draw method
		/// </summary>
		/// <param name="grfxIn">Graphics object on which to draw</param>
		/// <param name="boundsIn">Bounds within which to draw</param>
		protected override void DoDrawData(Graphics grfxIn, RectangleF boundsIn)
		{
			ArrayList labelArray = new ArrayList();
			ArrayList chartSeriesCollection = ChartSettings.ChartSeriesCollection;
			// Column charts require categories on X and values on Y; other axis types throw an
			// InvalidCastException here.
			CategoriesAxis categoriesAxis = (CategoriesAxis)XAxis;
			ValuesAxis valuesAxis = (ValuesAxis)YAxis;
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
			int categoriesCount	= (chartSeriesCollection[0] as ChartSeries).DataPoints.Count;
			int seriesCount     = chartSeriesCollection.Count;		
			RectangleF[] columnRect = new RectangleF[1] {RectangleF.Empty};

			for(int categoryNumber = 0; categoryNumber < categoriesCount; categoryNumber++)
			{
				for(int seriesNumber = 0; seriesNumber < seriesCount; seriesNumber++)
				{
					ChartSeries currentChartSeries = (ChartSeries)chartSeriesCollection[seriesNumber];
					ChartDataPoint currentDataPoint   = (ChartDataPoint)currentChartSeries.DataPoints[categoryNumber];	
				 
					if (currentDataPoint.HasData)
					{
						float yDataValue = currentDataPoint.Y ;

						// Setting brush color for current series
						brush.Color = currentChartSeries.Color;
				
						// Screen Y grows downward, so the value's position is compared with the
						// zero line to find the top edge.
						float y1 = valuesAxis.GetDrawPointPosition(yDataValue);
						float y2 = valuesAxis.GetDrawPointPosition(0);

						float x1 = categoriesAxis.GetDrawPointPosition(categoryNumber, seriesNumber);
						float x2 = x1 + categoriesAxis.GetSeriesInCategoryWidth(categoryNumber);

						PointF point1 = new PointF(x1, (y1 <= y2 ? y1 : y2));
						PointF point2 = new PointF(x2, (y1 >= y2 ? y1 : y2));

						columnRect[0].X = point1.X;
						columnRect[0].Y = point1.Y;
						columnRect[0].Width = point2.X - point1.X;
						columnRect[0].Height = point2.Y - point1.Y;

						grfxIn.FillRectangles (brush, columnRect);
						grfxIn.DrawRectangles (Pens.Black, columnRect);

						if(currentChartSeries.IsDisplayValue)
						{
							// labels of the bars (values)
							string displayValueOnBar = string.Empty;

							displayValueOnBar = currentDataPoint.IsDisplayDescriptionOnly == true ? 
								currentDataPoint.Description : yDataValue.ToString (currentDataPoint.CustomNumericFormat);
 
							// Can print for symmetry null and negative values without visual object
							if (displayValueOnBar != string.Empty)
							{
								Font    pointFont       = GetFontForDataPoint (currentDataPoint);
								RectangleF pointRect    = columnRect[0];
								// Anchors the label 2 units above the column top; after the -90
								// turn the text runs upward from this point.
								pointRect.Y = point1.Y - 2;

								SizeF textSize = grfxIn.MeasureString(displayValueOnBar, pointFont);
								pointRect.Width  = textSize.Width;
								pointRect.Height = grfxIn.MeasureString(displayValueOnBar, pointFont).Height;
								// Height is used for X because the text is turned: its height
								// becomes horizontal width, so this centres it on the column.
								pointRect.X = columnRect[0].X + ((columnRect[0].Width / 2) - (pointRect.Height / 2));

								LabelDataPointOutput elem = 
									new LabelDataPointOutput (displayValueOnBar, pointFont, GetColorForDataPoint (currentDataPoint),
									pointRect, null);
							
								// Labels are collected and drawn after all columns, so no later
								// column is painted over an earlier label.
								labelArray.Add (elem);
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
					} // end if HasData 
				}  // end seriesNumber
			} // end categoryNumber

			// Rendering of the chart data text labels
			foreach (LabelDataPointOutput elem in labelArray)
			{				
				// Each label gets its own translate and rotate so the turn pivots on its anchor
				// point, then the transform is put back.
				RectangleF newRect = elem.LabelBounds;
				System.Drawing.Drawing2D.Matrix m = grfxIn.Transform;

				// Update the text data layout
				grfxIn.TranslateTransform (newRect.X, newRect.Y);

				// Rotate for angle 90 counterclockwise
				grfxIn.RotateTransform (-90.0F);

				// Set new text labels coordinates
				newRect.X = 0;
				// The rect moves to the origin because the translation already carries its
				// position.
				newRect.Y = 0;

				// Graph the text label
				grfxIn.DrawString (elem.LabelText, elem.LabelFont, elem.LabelBrush, newRect, elem.LabelStringFormat);

				// Restore layout
				grfxIn.Transform = m;
			}

			brush.Dispose ();
		}
	}
}
