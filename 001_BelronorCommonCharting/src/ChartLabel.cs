/*
 * Holds a text label's content, font, colours, alignment, rotation and cached bounds, and draws it
 * onto a Graphics. A zero width or height in the bounds means the label is not measured yet.
 * Width, Height and Draw fill that value in through CalculateBoundsHelper, and setting Text clears
 * the size so the new text is measured again. Callers such as Chart set the position, optionally
 * fix the width, and then ask for the height before drawing.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Drawing.Text;

namespace Belronor.Common.Charting {
	[Serializable]
	public class ChartLabel {
		private string			text = String.Empty;
		
		public string Text {
			get { return text; }
			set {
				text = value;
				SetBoundsSize(new SizeF(0, 0));
			}
		}
		
		private RectangleF		bounds = RectangleF.Empty;

		private LabelHorizontalAlign horizontalAlign	= LabelHorizontalAlign.Left;
		private LabelVerticalAlign	 verticalAlign	= LabelVerticalAlign.Middle;

		/// <summary>
		/// Rotation in degrees, applied about the label's top-left corner in Draw.
		/// </summary>
		private int				angle = 0;
		private Color			color = Color.Black;
		/// <summary>
		/// Zero means no border and no white background behind the text.
		/// </summary>
		private float			borderWidth = 0;
		private Color			borderColor = Color.Black;

		private string			fontFamily			= "Tahoma";

		public Color Color {
			get { return color; }
			set { color = value; }
		}

		public int RotateAngle {
			get { return angle; }
			set { angle = value; }
		}

		public RectangleF Bounds {
			get { return bounds; }
		}

		public void SetBoundsPosition(PointF pointIn) {
			bounds.Location = pointIn;
		}

		public void SetBoundsSize(SizeF sizeIn) {
			bounds.Size = sizeIn;
		}

		public LabelVerticalAlign VerticalAlign {
			get { return verticalAlign; }
			set { verticalAlign = value; }
		}

		public LabelHorizontalAlign HorizontalAlign {
			get { return horizontalAlign; }
			set { horizontalAlign = value; }
		}

		public float BorderWidth {
			get { return borderWidth; }
			set { borderWidth = value; }
		}

		public Color BorderColor {
			get { return borderColor; }
			set { borderColor = value; }
		}

		public string FontFamily {
			get { return fontFamily; }
			set { fontFamily = value; }
		}

		private float fontSize = 16;
		public float FontSize {
			get { return fontSize; }
			set { fontSize = value; }
		}

		private FontStyle fontStyle = FontStyle.Regular;
		public FontStyle FontStyle {
			get { return fontStyle; }
			set { fontStyle = value; }
		}

		public ChartLabel()
			: this(String.Empty) {
		}
		public ChartLabel(string textIn)
			: this(textIn, Color.Black, LabelHorizontalAlign.Left, LabelVerticalAlign.Middle, 0, Color.Black) {
		}
		public ChartLabel(string textIn, Color colorIn)
			: this(textIn, colorIn, LabelHorizontalAlign.Left, LabelVerticalAlign.Middle, 0, Color.Black) {
		}
		public ChartLabel(string textIn, Color colorIn, LabelHorizontalAlign hAlignIn, LabelVerticalAlign vAlignIn)
			: this(textIn, colorIn, hAlignIn, vAlignIn, 0, Color.Black) {
		}

		public ChartLabel(
		    string			textIn,
		    Color			colorIn,
		    LabelHorizontalAlign	hAlignIn,
		    LabelVerticalAlign	vAlignIn,
		    float borderWidthIn,
		    Color borderColorIn
		) {
			text			= textIn;
			color			= colorIn;
			horizontalAlign = hAlignIn;
			verticalAlign	= vAlignIn;
			borderWidth		= borderWidthIn;
			borderColor		= borderColorIn;
		}

		public void Draw(Graphics grfxIn) {
			if(text == String.Empty) {
				return;
			}

			// The incoming transform is kept so it can be restored after the label's translate,
			// rotate and possible flip are prepended.
			Matrix transformMatrix = grfxIn.Transform;
			CalculateBoundsHelper(grfxIn);

			// Translating to the label position and then rotating makes the text turn around its
			// top-left corner. That is why the drawing rectangle below is moved to the origin.
			grfxIn.TranslateTransform(bounds.X, bounds.Y, MatrixOrder.Prepend);
			grfxIn.RotateTransform(angle, MatrixOrder.Prepend);
			
			RectangleF bb = bounds;

			StringFormat sf = new StringFormat();
			sf.Trimming = StringTrimming.EllipsisPath;
			Brush brush = new SolidBrush(color);
			
			bb.X = 0;
			bb.Y = 0;

			// Elements[3] is the transform's vertical scale. A negative value means the caller
			// flipped the y axis, so the text is flipped back to read upright.
			if(transformMatrix.Elements[3] < 0) {
				grfxIn.ScaleTransform(1, -1, MatrixOrder.Prepend);
			}

			switch(VerticalAlign) {
			case LabelVerticalAlign.Bottom:
				sf.LineAlignment = StringAlignment.Far;
				break;
			case LabelVerticalAlign.Middle:
				sf.LineAlignment = StringAlignment.Center;
				break;
			case LabelVerticalAlign.Top:
				sf.LineAlignment = StringAlignment.Near;
				break;
			}

			switch(HorizontalAlign) {
			case LabelHorizontalAlign.Left:
				sf.Alignment = StringAlignment.Near;
				break;
			case LabelHorizontalAlign.Center:
				sf.Alignment = StringAlignment.Center;
				break;
			case LabelHorizontalAlign.Right:
				sf.Alignment = StringAlignment.Far;
				break;
			}
			// A nonzero border width paints a white box first, so the border and the text sit on
			// an opaque background.
			if(borderWidth != 0f) {
				grfxIn.FillRectangle(new SolidBrush(Color.White), bb.X, bb.Y, bb.Width, bb.Height);

				using(Pen borderColorPen = new Pen(new SolidBrush(borderColor), borderWidth)) {
					grfxIn.DrawRectangle(borderColorPen, bb.X, bb.Y, bb.Width, bb.Height);
				}
			}
			Font f = new Font(FontFamily, FontSize, FontStyle, GraphicsUnit.Point);
			grfxIn.DrawString(text, f, brush, bb, sf);
			grfxIn.Transform = transformMatrix;
		}
		/// <summary>
		/// Returns 0 for empty text. Otherwise it gives the width of the box that encloses the
		/// rotated text: W*|cos a| + H*|sin a|, because cos(pi/2 - a) equals sin a. For 100 by 20
		/// text at 90 degrees this gives 20. Once the bounds hold a width, that stored width is
		/// returned directly without the rotation term.
		/// </summary>
		public float Width(Graphics grfxIn) {
			float w = 0;
			if(text == String.Empty) {
				return w;
			}
			if(bounds.Width == 0) {
				SizeF size = CalculateBoundsHelper(grfxIn).Size;
				float angleInRadians = (float) (angle * Math.PI / 180);
				w = (float) ( size.Width * Math.Abs( Math.Cos(angleInRadians) )
				    + size.Height * Math.Abs( Math.Cos( Math.PI / 2 - angleInRadians ) ) );
			} else {
				w = bounds.Width;
			}
			return w;
		}
		/// <summary>
		/// Height counterpart of Width, computed as W*|sin a| + H*|cos a|, so the same 100 by 20
		/// text at 90 degrees gives 100. Measuring stores both missing dimensions. So if Width is
		/// called first, Height then returns the stored unrotated height.
		/// </summary>
		public float Height(Graphics grfxIn) {
			float h = 0;
			if(text == String.Empty) {
				return h;
			}
			if(bounds.Height == 0) {
				SizeF size = CalculateBoundsHelper(grfxIn).Size;
				float angleInRadians = (float) (angle * Math.PI / 180);
				h = (float) ( size.Width * Math.Abs( Math.Sin(angleInRadians) )
				    + size.Height * Math.Abs( Math.Sin( Math.PI / 2 - angleInRadians ) ) );
			} else {
				h = bounds.Height;
			}
			return h;
		}

		/// <summary>
		/// Fills only the zero dimensions: width from MeasureString and height from the font's line
		/// height. A width set by the caller is therefore kept, and the updated bounds are stored
		/// and returned.
		/// </summary>
		private RectangleF CalculateBoundsHelper(Graphics grfxIn) {
			Font f = new Font(FontFamily, FontSize, FontStyle, GraphicsUnit.Point);
			SizeF measuredDimensions;
			if(bounds.Size.Width == 0) {
				measuredDimensions = grfxIn.MeasureString(text, f);
				bounds.Size = new SizeF(measuredDimensions.Width, bounds.Size.Height);
			}
			if(bounds.Size.Height == 0) {
				measuredDimensions = grfxIn.MeasureString(text, f);
				bounds.Size = new SizeF(bounds.Size.Width, f.GetHeight());
			}

			return bounds;
		}
	}
}
