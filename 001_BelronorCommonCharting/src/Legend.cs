using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace Belronor.Common.Charting
{
	/// <summary>
	/// This will responsible for drawing of legend of chart.
	/// </summary>
	internal class Legend : IDrawable
	{
		CommonChartSettings settings;	

		string[] legendItemsTextArray;	
		Color[] legendItemsColorArray;
		SeriesMarkType[] legendItemsMarkArray;

		SizeF legendSize;			//Maximum legend size
		SizeF legendRealSize;		//Real occupied legend size
		SizeF legendItemSize;		//Size of single legend item text

		SizeF markSize;
		float markLabelGap;

		float hGap;					//Horizontal gap between legend items
		float vGap;					//Vertical gap between legend items

		int colsNumber;				//Legend columns number
		int rowsNumber;				//Legend rows number

		/// <summary>
		/// Makes one item per series (name, colour, mark) or, when category labels are given (pie
		/// charts), one per label in the colour of the first series' matching point. The items are
		/// measured in the legend font and set in one column for a legend on the right, or in as
		/// many columns as fit the draw area width for one at the bottom.
		/// </summary>
		public Legend(CommonChartSettings settingsIn, ArrayList categoryLabelsIn)
		{
			this.settings = settingsIn;
			ArrayList seriesArray = settingsIn.ChartSeriesCollection;
			int itemsCount = categoryLabelsIn == null ? seriesArray.Count :
				Math.Min(categoryLabelsIn.Count, ((ChartSeries)seriesArray[0]).DataPointsCount);
			this.legendItemsTextArray = new string[itemsCount];
			this.legendItemsColorArray = new Color[itemsCount];
			this.legendItemsMarkArray = new SeriesMarkType[itemsCount];
			for (int i = 0; i < itemsCount; i++)
			{
				ChartSeries series = (ChartSeries)seriesArray[categoryLabelsIn == null ? i : 0];
				this.legendItemsTextArray[i] = categoryLabelsIn == null ? series.Name : (string)categoryLabelsIn[i];
				this.legendItemsColorArray[i] = categoryLabelsIn == null ? series.Color : ((ChartDataPoint)series.DataPoints[i]).Color;
				this.legendItemsMarkArray[i] = series.MarkType;
			}

			//Measure the item texts as Draw writes them
			Bitmap bitmapLocal = new Bitmap(1, 1);
			Graphics grfxLocal = Graphics.FromImage(bitmapLocal);
			ChartLabel legendItemLabelLocal = new ChartLabel();
			legendItemLabelLocal.FontFamily = settingsIn.LegendFontFamily;
			legendItemLabelLocal.FontSize = settingsIn.LegendFontSize;
			legendItemLabelLocal.FontStyle = settingsIn.LegendFontStyle;
			SizeF textSize = SizeF.Empty;
			foreach (string itemText in this.legendItemsTextArray)
			{
				legendItemLabelLocal.Text = itemText;
				textSize.Width = Math.Max(textSize.Width, legendItemLabelLocal.Width(grfxLocal));
				textSize.Height = Math.Max(textSize.Height, legendItemLabelLocal.Height(grfxLocal));
			}
			grfxLocal.Dispose();
			bitmapLocal.Dispose();

			this.hGap = 5;
			this.vGap = 5;
			this.markLabelGap = 5;
			this.markSize = new SizeF(textSize.Height, textSize.Height);
			this.legendItemSize = new SizeF(this.markSize.Width + this.markLabelGap + textSize.Width, textSize.Height);

			this.colsNumber = 1;
			if (LegendPositionType.Bottom == settingsIn.LegendPositionType)
			{
				this.colsNumber = (int)((settingsIn.DrawAreaSize.Width - this.hGap) / (this.legendItemSize.Width + this.hGap));
			}
			this.colsNumber = Math.Max(1, Math.Min(this.colsNumber, itemsCount));
			this.rowsNumber = (itemsCount + this.colsNumber - 1) / this.colsNumber;

			this.legendSize = new SizeF(this.hGap + this.colsNumber * (this.legendItemSize.Width + this.hGap),
				this.vGap + this.rowsNumber * (this.legendItemSize.Height + this.vGap));
			this.legendRealSize = this.legendSize;
		}

		/// <summary>
		/// Gets the size of this instance.
		/// </summary>
		/// <returns> the size of this instance </returns>
		public SizeF GetSize()
		{
			return this.legendSize;
		}

		/// <summary>
		/// Draws the current instance.
		/// </summary>
		/// <param name="grfxIn"> the graphics object </param>
		/// <param name="boundsIn"> the rectangle range to be drawn </param>
		public void Draw(Graphics grfxIn, RectangleF boundsIn)
		{
			// One label object is reused for every item and reset on each pass, so every property
			// it draws with has to be set inside the loop.
			ChartLabel legendItemLabelLocal = new ChartLabel();
			SolidBrush legendItemBrushLocal = new SolidBrush(Color.Black);
			Pen legendBorderPenLocal		= new Pen(Color.Black, 1);

			try
			{
				//Fill background
				legendItemBrushLocal.Color = this.settings.LegendBackgroundColor;
				// Background and border use the stored legendSize, not the bounds size, so the
				// legend keeps its own extent whatever bounds are passed.
				grfxIn.FillRectangle(legendItemBrushLocal, boundsIn.X, boundsIn.Y, 
					this.legendSize.Width, this.legendSize.Height);

				//Draw border
				if (this.settings.LegendBorderWidth != 0)
				{
					legendBorderPenLocal.Width = this.settings.LegendBorderWidth;
					legendBorderPenLocal.Color = this.settings.LegendBorderColor;

					grfxIn.DrawRectangle(legendBorderPenLocal, boundsIn.X, boundsIn.Y, 
						this.legendSize.Width, this.legendSize.Height);
				}

				GraphicsPath markPathLocal = new GraphicsPath();
				// Items fill column by column, so index = col * rowsNumber + row; with 3 rows,
				// column 1 row 2 is item 5.
				for (int colCounterLocal=0; colCounterLocal < this.colsNumber; colCounterLocal++)
				{
					for (int rowCounterLocal=0; rowCounterLocal < this.rowsNumber; rowCounterLocal++)
					{
						int itemIndexLocal = colCounterLocal * this.rowsNumber + rowCounterLocal;

						//Check if all items are drawn
						if (itemIndexLocal >= this.legendItemsTextArray.Length)
						{
							// This return leaves the method once the last item is drawn in a
							// partly filled grid; the finally block still disposes the brush and
							// pen.
							return;
						}

						//Prepare brush to draw legend item mark
						legendItemBrushLocal.Color = this.legendItemsColorArray[itemIndexLocal];

						string itemTextLocal = this.legendItemsTextArray[itemIndexLocal];

						// Gets the point to legend item mark drawing.
						float legendItemX = hGap + boundsIn.X + colCounterLocal * hGap + 
							colCounterLocal * this.legendItemSize.Width;

						float legendItemY = vGap + boundsIn.Y + rowCounterLocal*vGap + 
							rowCounterLocal * this.legendItemSize.Height;
						
						//Draw legend item mark
						markPathLocal.Reset();
						markPathLocal.StartFigure();

						// An unmatched mark type adds no figure, so only the label text is drawn
						// for that item.
						switch(this.legendItemsMarkArray[itemIndexLocal])
						{
							case SeriesMarkType.Circle:
								markPathLocal.AddEllipse(legendItemX, legendItemY, 
									markSize.Width, markSize.Height);
								break;

							case SeriesMarkType.Square:		
								markPathLocal.AddRectangle(new RectangleF(legendItemX, legendItemY,
									markSize.Width, markSize.Height));
								break;

								//Triangle
							case SeriesMarkType.Triangle:
							{
								PointF[] triangleArrayLocal = new PointF[3];

								//Bottom left
								triangleArrayLocal[0].X = legendItemX; 
								triangleArrayLocal[0].Y = legendItemY + this.markSize.Height; 

								//Bottom right
								triangleArrayLocal[1].X = legendItemX + this.markSize.Width;
								triangleArrayLocal[1].Y = legendItemY + this.markSize.Height;

								//Top center
								triangleArrayLocal[2].X = legendItemX + this.markSize.Width/2;
								triangleArrayLocal[2].Y = legendItemY;

								markPathLocal.AddLines(triangleArrayLocal);
								break;
							}
						}

						// Closing the figure joins the triangle's last point back to the first, so
						// the outline is complete.
						markPathLocal.CloseFigure();

						//Fill, draw
						grfxIn.FillPath(legendItemBrushLocal, markPathLocal);
						grfxIn.DrawPath(Pens.Black, markPathLocal);

						//Draws legend item text.
						legendItemX += this.markSize.Width + this.markLabelGap;

						legendItemLabelLocal.Text						= itemTextLocal;
						legendItemLabelLocal.FontFamily				= this.settings.LegendFontFamily;
						legendItemLabelLocal.FontSize					= settings.LegendFontSize;
						legendItemLabelLocal.FontStyle				= this.settings.LegendFontStyle;
						legendItemLabelLocal.Color						= settings.LegendTextColor;
						legendItemLabelLocal.SetBoundsPosition(new PointF(legendItemX, legendItemY));
						//Set the width to zero, because it's determined by the length of text
						legendItemLabelLocal.SetBoundsSize(new SizeF(0, legendItemSize.Height));
						legendItemLabelLocal.Draw(grfxIn);	
					}
				}
			}
			finally
			{
				// Dispose brush and pen.
				if (legendItemBrushLocal != null)
				{
					legendItemBrushLocal.Dispose();
				}

				if (legendBorderPenLocal != null)
				{
					legendBorderPenLocal.Dispose();
				}
			}
		}			
	}
}
