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
