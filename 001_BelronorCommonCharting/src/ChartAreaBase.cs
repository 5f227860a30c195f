using System.Drawing;
using System.Net;
using System.Text;

namespace Belronor.Common.Charting
{
	/// <summary>
	/// Abstract base class for chart areas
	/// </summary>
	internal abstract class ChartAreaBase : IDrawable
	{
		/// <summary>
		/// Buffer for creating HTML map output
		/// </summary>
		protected StringBuilder htmlMapStringBuffer = new StringBuilder();

		#region Constructor
		/// <summary>
		/// Creates new instance of ChartAreaBase
		/// </summary>
		protected ChartAreaBase() : base() {}
		#endregion // Constructor

		#region Public methods
		/// <summary>
		/// Returns a string of HTML for the image areas 
		/// </summary>
		public string getAreasString()
		{
			// The buffer is never cleared, so areas from every Draw call on this instance
			// accumulate in the returned string.
			return htmlMapStringBuffer.ToString();
		}
		#endregion // Public methods

		#region Protected methods
		
		/// <summary>
		/// Creates drawing instructions in the drawing area. To be overridden by child classes
		/// </summary>
		protected virtual void DoDraw (Graphics grfxIn, RectangleF boundsIn)
		{ 
		}
		
		/// <summary>
		/// Returns an HTML string denoting an image area for a given 
		/// shape, coords, and title
		/// </summary>
		protected string FormatAreaElement (string shape, string coords, string title)
		{
			// All three values are HTML-encoded, so quotes or angle brackets in a description
			// cannot break out of the single-quoted attributes.
			return string.Format ("<AREA SHAPE='{0}' COORDS='{1}' ALT='{2}' >\n",
				WebUtility.HtmlEncode (shape), WebUtility.HtmlEncode (coords), WebUtility.HtmlEncode (title));
		}
		#endregion // Protected methods

		#region IDrawable interface implementation
		/// <summary>
		/// Draws drawing area
		/// </summary>
		/// <param name="grfxIn">Graphics instance to draw on</param>
		/// <param name="boundsIn">Bounding rectangle for the drawing</param>
		public void Draw (Graphics grfxIn, RectangleF boundsIn)
		{
			// Template entry point: subclasses change behaviour by overriding DoDraw, not Draw.
			DoDraw (grfxIn, boundsIn);
		}
		#endregion // IDrawable interface implementation
	} // end of class ChartAreaBase
} // end of namespace Belronor.Common.Charting
