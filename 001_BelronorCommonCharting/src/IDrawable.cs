using System.Drawing;

namespace Belronor.Common.Charting
{
	/// <summary>
	/// This interface is responsible for drawing a shape within a bounds range.
	/// </summary>
	internal interface IDrawable
	{
		/// <summary>
		/// The bounds set the drawing origin; Legend draws at its own stored size rather than the
		/// bounds size.
		/// </summary>
		void Draw(Graphics grfxIn, RectangleF boundsIn);
	}
}
