/*
 * Carries a data point label's drawing inputs: text, font, brush, format and bounds. Through the
 * second constructor it carries only bounds and a start angle, and the sector start point is set
 * afterwards through properties.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;

namespace Belronor.Common.Charting {
	[Serializable]
	class LabelDataPointOutput {
		private String labelText;
		private Font labelFont;
		private Brush labelBrush;
		private StringFormat labelStringFormat;
		private RectangleF labelBounds;
		private float startAngle;
		private float sectorStartX;
		private float sectorStartY;

		public String LabelText {
			get { return labelText; }
		}

		public Font LabelFont {
			get { return labelFont; }
		}

		public Brush LabelBrush {
			get { return labelBrush; }
		}

		public StringFormat LabelStringFormat {
			get { return labelStringFormat; }
		}

		public RectangleF LabelBounds {
			get {
				return labelBounds;
			}
			set {
				labelBounds = value;
			}
		}

		public float StartAngle {
			get {
				return startAngle;
			}
			set {
				startAngle = value;
			}
		}

		public float SectorStartX {
			get {
				return sectorStartX;
			}
			set {
				sectorStartX = value;
			}
		}

		public float SectorStartY {
			get {
				return sectorStartY;
			}
			set {
				sectorStartY = value;
			}
		}

		public LabelDataPointOutput(String inLabelText, Font inLabelFont, Brush inLabelBrush, RectangleF inLabelBounds, StringFormat inLabelStringFormat) {
			labelText = inLabelText;
			labelFont = inLabelFont;
			labelBrush = inLabelBrush;
			labelBounds = inLabelBounds;
			// A null format is replaced by a new StringFormat trimmed with EllipsisPath, the same
			// trimming ChartLabel.Draw uses.
			if(inLabelStringFormat == null) {
				labelStringFormat = new StringFormat();
				labelStringFormat.Trimming = StringTrimming.EllipsisPath;
			} else {
				labelStringFormat = inLabelStringFormat;
			}
		}

		/// <summary>
		/// This form leaves the text, font, brush and format null. Only the bounds, the start angle
		/// and the sector start carry values.
		/// </summary>
		public LabelDataPointOutput(RectangleF inLabelBounds, float inStartAngle) {
			labelBounds = inLabelBounds;
			startAngle = inStartAngle;
		}
	}
}
