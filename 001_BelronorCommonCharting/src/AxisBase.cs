/*
 * Lays out and draws one chart axis: its line, tick marks, tick labels and grid lines, using GDI+
 * graphics. A subclass measures the labels, fills the protected axis positions and the Pair and
 * PointF arrays, and computes the positions it reports for the crossing axis through the
 * GetAnotherAxis methods. The Draw methods then only read those arrays and positions, so they draw
 * nothing useful until a subclass has filled them. Each Pair in the tick arrays holds a segment's
 * two end points.
 */
namespace Belronor.Common.Charting
{
	using System;
	using System.Drawing;
	using System.Web.UI;

	internal abstract class AxisBase
	{
		private AxisOrientationType orientation = AxisOrientationType.Horizontal;
		private AxisSettingsBase settings = null;
		/// <summary>
		/// Start, end and length run along the axis in drawing coordinates; origin, labels and grid
		/// positions are coordinates across it, for example a Y value for a horizontal axis.
		/// </summary>
		private float axisStartPosition = 0;
		private float axisEndPosition = 0;
		private float axisLength = 0;
		private float originPosition = 0;
		private float labelsPosition = 0;
		private float gridStartPosition = 0;
		private float gridEndPosition = 0;
		/// <summary>
		/// The anotherAxis values are not used for drawing this axis; a subclass computes them
		/// while scaling and hands them to the crossing axis through the GetAnotherAxis methods.
		/// </summary>
		private float anotherAxisCrossPosition = 0;
		private float anotherAxisLabelsPosition = 0;
		private float anotherAxisStartGridPosition = 0;
		private float anotherAxisEndGridPosition = 0;

		/// <summary>
		/// Space the tick marks take across the axis, set by the constructor; it stays 0 when the
		/// axis is not visible.
		/// </summary>
		public float axisWidth = 0;
		public float axisLabelsGap = 5;
		/// <summary>
		/// Bounding box of the largest tick label after rotation, filled by
		/// MeasureTicksLabelsHelper; subclasses use it to shorten the axis and to place labels.
		/// </summary>
		public SizeF maxTicksLabelsSize = SizeF.Empty;
		protected SizeF maxNonRotatedTicksLabelsSize = SizeF.Empty;
		/// <summary>
		/// Each entry holds a tick segment's two end points as boxed PointF values, which DrawGrid
		/// casts back.
		/// </summary>
		protected Pair[] majorTicksPositionArray = null;
		protected Pair[] minorTicksPositionArray = null;
		protected Pair[] majorGridPositionArray = null;
		protected Pair[] minorGridPositionArray = null;
		protected PointF[] ticksLabelsPositionArray = null;
		protected string[] ticksLabelsTextArray = null;

		protected AxisBase(AxisOrientationType orientationIn, AxisSettingsBase settingsIn)
		{
			orientation = orientationIn;
			settings = settingsIn;
			if (settings.IsVisible)
			{
				// axisWidth follows whichever tick kinds are drawn: with major length 5 and minor
				// 3, both kinds on gives 5, major only gives 5, and minor only gives 3.
				float majorTicksMaxLength = ((settings.MajorTicksLength >= settings.MinorTicksLength) ? settings.MajorTicksLength : settings.MinorTicksLength);
				if (TicksPositionType.None != settings.MajorTicksPositionType && TicksPositionType.None != settings.MinorTicksPositionType)
				{
					axisWidth = majorTicksMaxLength;
				}
				else if (TicksPositionType.None != settings.MajorTicksPositionType && TicksPositionType.None == settings.MinorTicksPositionType)
				{
					axisWidth = settings.MajorTicksLength;
				}
				else if (TicksPositionType.None == settings.MajorTicksPositionType && TicksPositionType.None != settings.MinorTicksPositionType)
				{
					axisWidth = settings.MinorTicksLength;
				}
				// This covers both tick kinds set to None, where no branch above ran, and a tick
				// length of 0, so a visible axis reserves at least 1 unit.
				if (0 == axisWidth)
				{
					axisWidth = 1;
				}
			}
		}

		protected AxisOrientationType AxisOrientationType
		{
			get { return orientation; }
		}

		public AxisSettingsBase AxisSettings
		{
			get { return settings; }
		}

		protected float AxisStartPosition
		{
			get { return axisStartPosition; }
			set { axisStartPosition = value; }
		}

		protected float AxisEndPosition
		{
			get { return axisEndPosition; }
			set { axisEndPosition = value; }
		}

		/// <summary>
		/// Lets callers outside the hierarchy read the length, while only subclasses can set it.
		/// </summary>
		public float GetAxisLength()
		{
			return this.AxisLength;
		}
		protected float AxisLength
		{
			get { return axisLength; }
			set { axisLength = value; }
		}

		protected float AnotherAxisCrossPosition
		{
			get { return anotherAxisCrossPosition; }
			set { anotherAxisCrossPosition = value; }
		}

		protected float AnotherAxisLabelsPosition
		{
			get { return anotherAxisLabelsPosition; }
			set { anotherAxisLabelsPosition = value; }
		}

		protected float AnotherAxisStartGridPosition
		{
			get { return anotherAxisStartGridPosition; }
			set { anotherAxisStartGridPosition = value; }
		}

		protected float AnotherAxisEndGridPosition
		{
			get { return anotherAxisEndGridPosition; }
			set { anotherAxisEndGridPosition = value; }
		}

		protected float OriginPosition
		{
			get { return originPosition; }
			set { originPosition = value; }
		}

		protected float LabelsPosition
		{
			get { return labelsPosition; }
			set { labelsPosition = value; }
		}

		protected float GridStartPosition
		{
			get { return gridStartPosition; }
			set { gridStartPosition = value; }
		}

		protected float GridEndPosition
		{
			get { return gridEndPosition; }
			set { gridEndPosition = value; }
		}

		public abstract void InitializeTicksLabels(Graphics grfxIn, float maxLengthIn);
		/// <summary>
		/// Measures the given tick texts in the ticks font: maxNonRotatedTicksLabelsSize gets the
		/// largest unturned size, its width capped by maxLengthIn, and maxTicksLabelsSize that
		/// size turned as DrawLabels turns the labels.
		/// </summary>
		protected void MeasureTicksLabelsHelper(Graphics grfxIn, float maxLengthIn, string[] textsIn)
		{
			ChartLabel chartLabel = new ChartLabel();
			chartLabel.FontFamily = settings.TicksLabelsFontFamily;
			chartLabel.FontSize = settings.TicksLabelsFontSize;
			chartLabel.FontStyle = settings.TicksLabelsFontStyle;
			SizeF maxSize = SizeF.Empty;
			foreach (string text in textsIn)
			{
				chartLabel.Text = text;
				// The width is capped at maxLengthIn but the height is not, so a long label is
				// measured as if clipped to that width.
				maxSize.Width = Math.Max(maxSize.Width, Math.Min(chartLabel.Width(grfxIn), maxLengthIn));
				maxSize.Height = Math.Max(maxSize.Height, chartLabel.Height(grfxIn));
			}
			maxNonRotatedTicksLabelsSize = maxSize;

			int angle = 0;
			switch (settings.TicksLabelsOrientationType)
			{
				case TicksLabelsOrientationType.Vertical:
					angle = -90;
					break;
				case TicksLabelsOrientationType.Angle:
					angle = settings.TicksLabelsOrientationAngle;
					break;
			}
			// Turning a 40 by 10 label by -90 degrees gives cos 0 and sin 1, hence a 10 by 40 box;
			// at 45 degrees both sides become about 40·0.707 + 10·0.707 ≈ 35.4.
			double angleInRadians = angle * Math.PI / 180;
			maxTicksLabelsSize.Width = (float)(maxSize.Width * Math.Abs(Math.Cos(angleInRadians)) + maxSize.Height * Math.Abs(Math.Sin(angleInRadians)));
			maxTicksLabelsSize.Height = (float)(maxSize.Width * Math.Abs(Math.Sin(angleInRadians)) + maxSize.Height * Math.Abs(Math.Cos(angleInRadians)));
		}
		/// <summary>
		/// InitializeScale uses maxTicksLabelsSize, so labels are measured before scaling;
		/// InitializePositions then fills the tick and label arrays that the Draw methods read.
		/// </summary>
		public abstract void InitializeScale(float initLengthIn, float anotherTicksLabelsWidthIn, AxisSettingsBase anotherAxisSettingsIn);
		public abstract void InitializePositions(float axisOriginIn, float labelsPositionIn, float startGridPositionIn, float endGridPositionIn);
		public abstract SizeF GetEstimatedLabelsSize();
		public abstract float GetAnotherAxisCrossPosition();
		public abstract float GetAnotherAxisLabelsPosition();
		public abstract float GetAnotherAxisStartGridPosition();
		public abstract float GetAnotherAxisEndGridPosition();
		protected abstract void CollectMajorTicksPositions();
		protected abstract void CollectMinorTicksPositions();
		protected abstract void CollectTicksLabelsPositions();

		public virtual void DrawLabels(Graphics grfxIn)
		{
			// The arrays stay null until a subclass collects at least one label, so nothing is
			// drawn before then.
			if (AxisSettings.IsVisible && ticksLabelsPositionArray != null && ticksLabelsTextArray != null)
			{
				ChartLabel chartLabel = new ChartLabel();
				for (int i = 0; i < ticksLabelsPositionArray.Length; i++)
				{
					PointF curTickLabelPosition = ticksLabelsPositionArray[i];
					string curTickLabelText = string.Empty;
					// A position with no matching text gets an empty label, so the text array may
					// be shorter than the position array.
					if (i < ticksLabelsTextArray.Length)
					{
						curTickLabelText = ticksLabelsTextArray[i];
					}
					chartLabel.Text = curTickLabelText;
					chartLabel.Color = settings.TicksLabelsColor;
					chartLabel.FontFamily = settings.TicksLabelsFontFamily;
					chartLabel.FontSize = settings.TicksLabelsFontSize;
					chartLabel.FontStyle = settings.TicksLabelsFontStyle;
					chartLabel.SetBoundsPosition(curTickLabelPosition);
					switch (AxisSettings.TicksLabelsOrientationType)
					{
						case TicksLabelsOrientationType.Horizontal:
							{
								chartLabel.SetBoundsSize(SizeF.Empty);
								chartLabel.RotateAngle = 0;
								// Unrotated labels are centred under a horizontal axis and
								// right-aligned against a vertical one; the Vertical case below
								// swaps these alignments.
								switch (AxisOrientationType)
								{
									case AxisOrientationType.Horizontal:
										chartLabel.HorizontalAlign = LabelHorizontalAlign.Center;
										break;
									case AxisOrientationType.Vertical:
										chartLabel.HorizontalAlign = LabelHorizontalAlign.Right;
										break;
								}
								break;
							}
						case TicksLabelsOrientationType.Vertical:
							{
								chartLabel.SetBoundsSize(SizeF.Empty);
								chartLabel.RotateAngle = -90;
								switch (AxisOrientationType)
								{
									case AxisOrientationType.Horizontal:
										chartLabel.HorizontalAlign = LabelHorizontalAlign.Right;
										break;
									case AxisOrientationType.Vertical:
										chartLabel.HorizontalAlign = LabelHorizontalAlign.Center;
										break;
								}
								break;
							}
						case TicksLabelsOrientationType.Angle:
							{
								chartLabel.SetBoundsSize(SizeF.Empty);
								// Labels at an arbitrary angle are left-aligned whatever the axis
								// orientation, so the subclass's position arithmetic must supply
								// the anchor.
								chartLabel.HorizontalAlign = LabelHorizontalAlign.Left;
								chartLabel.RotateAngle = AxisSettings.TicksLabelsOrientationAngle;
								break;
							}
					}
					chartLabel.Draw(grfxIn);
				}
			}
		}

		public virtual void DrawAxisLine(Graphics grfxIn)
		{
			if (AxisSettings.IsVisible)
			{
				PointF p1 = PointF.Empty;
				PointF p2 = PointF.Empty;
				// A one-unit pen in the axis colour, disposed right after the single line is
				// drawn.
				Pen axisPen = new Pen(settings.AxisColor, 1);
				switch (AxisOrientationType)
				{
					// The line spans start to end along the axis at the fixed origin coordinate
					// across it.
					case AxisOrientationType.Horizontal:
						p1.X = AxisStartPosition;
						p1.Y = OriginPosition;
						p2.X = AxisEndPosition;
						p2.Y = OriginPosition;
						break;
					case AxisOrientationType.Vertical:
						p1.X = OriginPosition;
						p1.Y = AxisStartPosition;
						p2.X = OriginPosition;
						p2.Y = AxisEndPosition;
						break;
				}
				grfxIn.DrawLine(axisPen, p1, p2);
				axisPen.Dispose();
			}
		}

		public virtual void DrawGrid(Graphics grfxIn)
		{
			// One pen in the ticks colour draws both tick marks and grid lines.
			Pen gridPen = new Pen(AxisSettings.TicksColor);

			if (AxisSettings.IsVisible)
			{
				if (AxisSettings.MajorTicksPositionType != TicksPositionType.None && majorTicksPositionArray != null)
				{
					for (int i = 0; i < majorTicksPositionArray.Length; i++)
					{
						PointF p1 = (PointF)majorTicksPositionArray[i].First;
						PointF p2 = (PointF)majorTicksPositionArray[i].Second;
						grfxIn.DrawLine(gridPen, p1, p2);
					}
				}
				if (AxisSettings.MinorTicksPositionType != TicksPositionType.None && minorTicksPositionArray != null)
				{
					for (int i = 0; i < minorTicksPositionArray.Length; i++)
					{
						PointF p1 = (PointF)minorTicksPositionArray[i].First;
						PointF p2 = (PointF)minorTicksPositionArray[i].Second;
						grfxIn.DrawLine(gridPen, p1, p2);
					}
				}
			}
			// Grid lines do not depend on IsVisible: each one sits at the along-axis coordinate of
			// a tick's first point and spans from GridStartPosition to GridEndPosition across the
			// plot.
			if (AxisSettings.IsMajorGridEnabled && majorTicksPositionArray != null)
			{
				for (int i = 0; i < majorTicksPositionArray.Length; i++)
				{
					PointF p1 = PointF.Empty;
					PointF p2 = PointF.Empty;
					switch (AxisOrientationType)
					{
						case AxisOrientationType.Horizontal:
							float xposition1 = ((PointF)majorTicksPositionArray[i].First).X;
							p1 = new PointF(xposition1, GridStartPosition);
							p2 = new PointF(xposition1, GridEndPosition);
							break;
						case AxisOrientationType.Vertical:
							float yposition1 = ((PointF)majorTicksPositionArray[i].First).Y;
							p1 = new PointF(GridStartPosition, yposition1);
							p2 = new PointF(GridEndPosition, yposition1);
							break;
					}
					grfxIn.DrawLine(gridPen, p1, p2);
				}
			}
			// Minor grid lines follow the minor tick positions in the same way.
			if (AxisSettings.IsMinorGridEnabled && minorTicksPositionArray != null)
			{
				for (int i = 0; i < minorTicksPositionArray.Length; i++)
				{
					PointF p1 = PointF.Empty;
					PointF p2 = PointF.Empty;
					switch (AxisOrientationType)
					{
						case AxisOrientationType.Horizontal:
							float xposition1 = ((PointF)minorTicksPositionArray[i].First).X;
							p1 = new PointF(xposition1, GridStartPosition);
							p2 = new PointF(xposition1, GridEndPosition);
							break;
						case AxisOrientationType.Vertical:
							float yposition1 = ((PointF)minorTicksPositionArray[i].First).Y;
							p1 = new PointF(GridStartPosition, yposition1);
							p2 = new PointF(GridEndPosition, yposition1);
							break;
					}
					grfxIn.DrawLine(gridPen, p1, p2);
				}
			}

			gridPen.Dispose();
		}
	}
}
