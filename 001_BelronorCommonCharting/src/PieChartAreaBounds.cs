namespace Belronor.Common.Charting
{
    using System;
    using System.Drawing;

    internal partial class PieChartArea
    {
        /// Sets the pie bounds: the widest pie whose up face (WToHScale times as high as wide)
        /// and, for 3D, the Depth3D side wall below it fit, centred in the area. The up face
        /// starts at the top of the pie bounds; the label sizes shrink it afterwards.

        private void CalculateInitPieBoundsHelper(RectangleF boundsIn)
        {
            float depth = this.settings.Is3D ? this.settings.Depth3D : 0;
            float width = Math.Max(0, Math.Min(boundsIn.Width, (boundsIn.Height - depth) / this.settings.WToHScale));
            float faceHeight = width * this.settings.WToHScale;
            this.pieBounds = new RectangleF(boundsIn.X + (boundsIn.Width - width) / 2,
                boundsIn.Y + (boundsIn.Height - faceHeight - depth) / 2, width, faceHeight + depth);
            this.upFaceBounds = new RectangleF(this.pieBounds.X, this.pieBounds.Y, width, faceHeight);
        }
    }
}
