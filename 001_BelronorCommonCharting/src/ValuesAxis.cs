/*
 * Builds a numeric (value) chart axis. The constructor scans every series for its Y extremes,
 * rounds the auto-scaled bounds to values from a fixed step table, picks a major tick count, and
 * writes the resulting min, max, major and minor scale back into the settings object.
 * InitializeTicksLabels, which measures the label texts, runs before InitializeScale, because
 * InitializeScale and CollectTicksLabelsPositions read maxTicksLabelsSize. InitializeScale sets
 * this axis's length, start and end, and where the other axis crosses and puts its labels.
 * InitializePositions then stores the origin and label offsets and collects the major ticks, minor
 * ticks and label positions, in that order. Every value-to-pixel conversion goes through
 * GetDrawPointPosition, which depends on the scale set by InitializeScale.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Web.UI;

namespace Belronor.Common.Charting
{
	internal class ValuesAxis : AxisBase
	{
		/// <summary>
		/// ChartSeries objects whose MaximumValueY and MinimumValueY set the auto-scaled range;
		/// only the constructor reads them.
		/// </summary>
		ArrayList seriesArray;
		/// <summary>
		/// Number of major intervals; the range is divided by it. In the tick loops, the test Count
		/// &lt;= majorTicksNumber allows up to majorTicksNumber + 1 entries, one per interval
		/// boundary.
		/// </summary>
		private int majorTicksNumber = 1;

		public ValuesAxis(AxisOrientationType orientationIn, ValuesAxisSettings settingsIn, ArrayList seriesArrayIn)
			: base(orientationIn, settingsIn)
		{
			seriesArray = seriesArrayIn;

			// Starting at 1 and 0 keeps 0 inside the data range and makes the maximum at least 1,
			// so series that lie wholly between 0.2 and 0.5 still give a 0..1 range.
			float maxValue = 1;
			float minValue = 0;
			for (int i = 0; i < seriesArray.Count; i++)
			{
				ChartSeries series = (ChartSeries)seriesArray[i];
				maxValue = maxValue <= series.MaximumValueY ? series.MaximumValueY : maxValue;
				minValue = minValue >= series.MinimumValueY ? series.MinimumValueY : minValue;
			}

			if (settingsIn.IsAutoScaleMaxValue)
				settingsIn.MaxValue = maxValue;
			
			if (settingsIn.IsAutoScaleMinValue)
				settingsIn.MinValue = minValue;

			// The minimum is pulled down to zero even when set by hand, so a positive axis always
			// starts at its zero baseline.
			if (settingsIn.MinValue > 0)
				settingsIn.MinValue = 0;

			maxValue = 0;
			minValue = 0;
			int majorTicks = 0;
			// Rounds only the flagged bounds, then returns a tick count for the rounded range.
			// Example: data max 230 and min 0 give max 250, min 0 and a count of 5.
			AutoscaleRangeHelper(
				settingsIn.MinValue,
				settingsIn.MaxValue,
				settingsIn.IsAutoScaleMinValue,
				settingsIn.IsAutoScaleMaxValue,
				out minValue,
				out maxValue,
				out majorTicks);
			
			if (settingsIn.IsAutoScaleMaxValue)
				settingsIn.MaxValue = maxValue;

			if (settingsIn.IsAutoScaleMinValue)
				settingsIn.MinValue = minValue;
		
			// With a manual major scale, the configured tick count wins over the computed one.
			if (settingsIn.IsAutoScaleMajorScale)
				majorTicksNumber = majorTicks;
			else
				majorTicksNumber = settingsIn.MajorTicksNumber;

			// Continuing the example, (250 - 0) / 5 gives a MajorScale of 50, so ticks fall at 0,
			// 50, …, 250: six ticks for five intervals.
			settingsIn.MajorScale = (settingsIn.MaxValue - settingsIn.MinValue) / majorTicksNumber;

			// Five minor steps per major step; 50 gives a MinorScale of 10.
			if (settingsIn.IsAutoScaleMinorScale)
				settingsIn.MinorScale = settingsIn.MajorScale / 5;

		}

		/// <summary>
		/// Measures the label of every major tick, with the same loop and texts as
		/// CollectTicksLabelsPositions.
		/// </summary>
		public override void InitializeTicksLabels(Graphics grfxIn, float maxLengthIn)
		{
			// The loop bound below matches CollectMajorTicksPositions, so there is one measured
			// label per major tick.
			ValuesAxisSettings settings = (ValuesAxisSettings) AxisSettings;
			ArrayList tempArrayLabels = new ArrayList();
			int labelIndex = 0;

			for (float i = settings.MinValue; i <= settings.MaxValue && tempArrayLabels.Count <= majorTicksNumber; i += settings.MajorScale)
			{
				// Custom labels replace numbers only when the major scale is manual and the list
				// is not empty; ticks beyond the end of the list get "-".
				if (!settings.IsAutoScaleMajorScale && settings.CustomValuesLabels.Count > 0)
					tempArrayLabels.Add(labelIndex < settings.CustomValuesLabels.Count ? (string)settings.CustomValuesLabels[labelIndex++] : "-");
				else
					tempArrayLabels.Add(i.ToString("F2"));
			}

			// Label texts are in tick order, from MinValue upward.
			this.MeasureTicksLabelsHelper(grfxIn, maxLengthIn, (string[]) tempArrayLabels.ToArray(typeof(string)));
		}

		/// <summary>
		/// Fills majorTicksPositionArray with one start/end point pair per major tick, placed
		/// across the axis line at OriginPosition.
		/// </summary>
		protected override void CollectMajorTicksPositions()
		{
			ValuesAxisSettings settings = (ValuesAxisSettings) AxisSettings;
			ArrayList tempArray = new ArrayList();
			PointF pointF1 = PointF.Empty;
			PointF pointF2 = PointF.Empty;

			for (float i = settings.MinValue; i <= settings.MaxValue && tempArray.Count <= majorTicksNumber; i += settings.MajorScale)
			{ 
				// Maps the data value to a pixel coordinate along the axis.
				float valueUsedPosition = this.GetDrawPointPosition(i);

				switch (this.AxisOrientationType)
				{
					case AxisOrientationType.Horizontal:
						switch (settings.MajorTicksPositionType)
						{
							// Inside draws toward the smaller coordinate (origin minus length),
							// Outside toward the larger, and Cross centres the tick on the origin.
							// In this method every coordinate is clamped at 0.
							case TicksPositionType.Inside:
								pointF1.X = (valueUsedPosition < 0 ? 0 : valueUsedPosition);
								pointF1.Y = OriginPosition < 0 ? 0 : OriginPosition;
								pointF2.X = (valueUsedPosition < 0 ? 0 : valueUsedPosition);
								pointF2.Y = OriginPosition - settings.MajorTicksLength < 0 ? 0 : OriginPosition - settings.MajorTicksLength;
								break;
							case TicksPositionType.Outside:
								pointF1.X = (valueUsedPosition < 0 ? 0 : valueUsedPosition);
								pointF1.Y = OriginPosition < 0 ? 0 : OriginPosition;
								pointF2.X = (valueUsedPosition < 0 ? 0 : valueUsedPosition);
								pointF2.Y = OriginPosition + settings.MajorTicksLength < 0 ? 0 : OriginPosition + settings.MajorTicksLength;
								break;
							case TicksPositionType.Cross:
								pointF1.X = (valueUsedPosition < 0 ? 0 : valueUsedPosition);
								pointF1.Y = OriginPosition + settings.MajorTicksLength/2 < 0 ? 0 : OriginPosition + settings.MajorTicksLength/2;
								pointF2.X = (valueUsedPosition < 0 ? 0 : valueUsedPosition);
								pointF2.Y = OriginPosition - settings.MajorTicksLength/2 < 0 ? 0 : OriginPosition - settings.MajorTicksLength/2;
								break;
						}
						break;
					case AxisOrientationType.Vertical:
						switch (settings.MajorTicksPositionType)
						{
							case TicksPositionType.Inside:
								pointF1.X = OriginPosition < 0 ? 0 : OriginPosition;
								pointF1.Y = (valueUsedPosition < 0 ? 0 : valueUsedPosition);
								pointF2.X = OriginPosition - settings.MajorTicksLength < 0 ? 0 : OriginPosition - settings.MajorTicksLength;
								pointF2.Y = (valueUsedPosition < 0 ? 0 : valueUsedPosition);
								break;
							case TicksPositionType.Outside:
								pointF1.X = OriginPosition < 0 ? 0 : OriginPosition;
								pointF1.Y = (valueUsedPosition < 0 ? 0 : valueUsedPosition);
								pointF2.X = OriginPosition + settings.MajorTicksLength < 0 ? 0 : OriginPosition + settings.MajorTicksLength;
								pointF2.Y = (valueUsedPosition < 0 ? 0 : valueUsedPosition);
								break;
							case TicksPositionType.Cross:
								pointF1.X = OriginPosition - settings.MajorTicksLength/2 < 0 ? 0 : OriginPosition - settings.MajorTicksLength/2;
								pointF1.Y = (valueUsedPosition < 0 ? 0 : valueUsedPosition);
								pointF2.X = OriginPosition + settings.MajorTicksLength/2 < 0 ? 0 : OriginPosition + settings.MajorTicksLength/2;
								pointF2.Y = (valueUsedPosition < 0 ? 0 : valueUsedPosition);
								break;
						}
						break;
				}
	
				// PointF.IsEmpty is true only when both X and Y are 0, so a pair is dropped only
				// if one of its ends lies exactly at (0,0).
				if (!pointF1.IsEmpty && !pointF2.IsEmpty)
					tempArray.Add(new Pair(pointF1, pointF2));
			}

			// If nothing was collected, the array from an earlier call is left as it is.
			if (tempArray.Count != 0)
				this.majorTicksPositionArray = (Pair[]) tempArray.ToArray(typeof(Pair));
		}


		/// <summary>
		/// Like the major ticks, but stepping by MinorScale with no count cap and no clamping at 0.
		/// MinorScale must be positive for the loop to end; in the example, a step of 10 over
		/// 0..250 gives 26 minor ticks.
		/// </summary>
		protected override void CollectMinorTicksPositions()
		{
			ValuesAxisSettings settings = (ValuesAxisSettings) AxisSettings;
			ArrayList tempArray = new ArrayList();
			PointF pointF1 = PointF.Empty;
			PointF pointF2 = PointF.Empty;

			for (float i = settings.MinValue; i <= settings.MaxValue; i += settings.MinorScale)
			{
				float valueUsedPosition = this.GetDrawPointPosition(i);

				switch (this.AxisOrientationType)
				{
					case AxisOrientationType.Horizontal:
						switch (settings.MinorTicksPositionType)
						{
							case TicksPositionType.Inside:
								pointF1.X = valueUsedPosition;
								pointF1.Y = this.OriginPosition;
								pointF2.X = valueUsedPosition;
								pointF2.Y = this.OriginPosition - settings.MinorTicksLength;
								break;
							case TicksPositionType.Outside:
								pointF1.X = valueUsedPosition;
								pointF1.Y = this.OriginPosition;
								pointF2.X = valueUsedPosition;
								pointF2.Y = this.OriginPosition + settings.MinorTicksLength;
								break;
							case TicksPositionType.Cross:
								pointF1.X = valueUsedPosition;
								pointF1.Y = this.OriginPosition + settings.MinorTicksLength/2;
								pointF2.X = valueUsedPosition;
								pointF2.Y = this.OriginPosition - settings.MinorTicksLength/2;
								break;
						}
						break;
					case AxisOrientationType.Vertical:
						switch (settings.MinorTicksPositionType)
						{
							case TicksPositionType.Inside:
								pointF1.X = this.OriginPosition;
								pointF1.Y = valueUsedPosition;
								pointF2.X = this.OriginPosition - settings.MinorTicksLength;
								pointF2.Y = valueUsedPosition;
								break;
							case TicksPositionType.Outside:
								pointF1.X = this.OriginPosition;
								pointF1.Y = valueUsedPosition;
								pointF2.X = this.OriginPosition + settings.MinorTicksLength;
								pointF2.Y = valueUsedPosition;
								break;
							case TicksPositionType.Cross:
								pointF1.X = this.OriginPosition - settings.MinorTicksLength/2;
								pointF1.Y = valueUsedPosition;
								pointF2.X = this.OriginPosition + settings.MinorTicksLength/2;
								pointF2.Y = valueUsedPosition;
								break;
						}
						break;
					}
	
				if (!pointF1.IsEmpty && !pointF2.IsEmpty)
					tempArray.Add(new Pair(pointF1, pointF2));
			}
			if (tempArray.Count != 0)
				this.minorTicksPositionArray = (Pair[]) tempArray.ToArray(typeof(Pair));
		}

		protected override void CollectTicksLabelsPositions()
		{
			ValuesAxisSettings settings = (ValuesAxisSettings) AxisSettings;
			// LabelsPosition is set by InitializePositions just before this method runs.
			float ticksLabelsStartPosition = this.LabelsPosition;
			ArrayList tempArray = new ArrayList();
			ArrayList tempArrayLabels = new ArrayList();
			PointF pointF = PointF.Empty;
			int labelIndex = 0;

			// Same bound as the major tick loop, so label positions and texts line up with the
			// major ticks.
			for (float i = settings.MinValue; i <= settings.MaxValue && tempArray.Count <= majorTicksNumber; i += settings.MajorScale)
			{
				float valueUsedPosition = this.GetDrawPointPosition(i);

				switch (this.AxisOrientationType)
				{
					case AxisOrientationType.Horizontal:
						switch (settings.TicksLabelsOrientationType)
						{
							case TicksLabelsOrientationType.Horizontal:
								// On a horizontal axis, each label is centred on its tick by half
								// the widest label width. Vertical and angled text is pushed down
								// by the widest label height.
								pointF.X = valueUsedPosition - maxTicksLabelsSize.Width/2;
								pointF.Y = ticksLabelsStartPosition;
								break;
							case TicksLabelsOrientationType.Vertical:
								pointF.X = valueUsedPosition - maxTicksLabelsSize.Width/2;
								pointF.Y = ticksLabelsStartPosition + maxTicksLabelsSize.Height;
								break;
							case TicksLabelsOrientationType.Angle:
								pointF.X = valueUsedPosition - maxTicksLabelsSize.Width/2;
								pointF.Y = ticksLabelsStartPosition + maxTicksLabelsSize.Height;
								break;
						}
						break;
					case AxisOrientationType.Vertical:
						switch (settings.TicksLabelsOrientationType)
						{
							case TicksLabelsOrientationType.Horizontal:
								pointF.X = ticksLabelsStartPosition;
								pointF.Y = valueUsedPosition - maxTicksLabelsSize.Height/2;
								break;
							// Rotated text on a vertical axis is offset by the label width, since
							// the text runs along Y.
							case TicksLabelsOrientationType.Vertical:
								pointF.X = ticksLabelsStartPosition;
								pointF.Y = valueUsedPosition + maxTicksLabelsSize.Width;
								break;
							case TicksLabelsOrientationType.Angle:
								pointF.X = ticksLabelsStartPosition;

								// A positive angle centres the label on the tick; otherwise the
								// label starts at the tick.
								if (settings.TicksLabelsOrientationAngle > 0)
									pointF.Y = valueUsedPosition - maxTicksLabelsSize.Height/2;
								else
									pointF.Y = valueUsedPosition;

								break;
						}
						break;
				}

				// A label whose point is (0,0) is skipped together with its text, so both arrays
				// stay the same length.
				if (!pointF.IsEmpty)
				{
					tempArray.Add(pointF);

					if (!settings.IsAutoScaleMajorScale && settings.CustomValuesLabels.Count > 0)
						tempArrayLabels.Add(labelIndex < settings.CustomValuesLabels.Count ? (string)settings.CustomValuesLabels[labelIndex++] : "-");
					else
						tempArrayLabels.Add(i.ToString("F2"));

				}
			}

			if (tempArray.Count != 0)
			{
				this.ticksLabelsPositionArray = (PointF[]) tempArray.ToArray(typeof(PointF));
				this.ticksLabelsTextArray = (string[]) tempArrayLabels.ToArray(typeof(string));
			}
		}

		/// <summary>
		/// Lays out this axis along initLengthIn, leaving anotherTicksLabelsWidthIn plus
		/// axisLabelsGap for the other axis's labels on the side picked by that axis's label
		/// placement and crossing mode. Also records where the other axis crosses and where its
		/// labels go.
		/// </summary>
		public override void InitializeScale(float initLengthIn, float anotherTicksLabelsWidthIn, AxisSettingsBase anotherAxisSettingsIn)
		{
			ValuesAxisSettings settings = (ValuesAxisSettings) AxisSettings;
			switch (anotherAxisSettingsIn.TicksLabelsPositionType)
			{
				case TicksLabelsPositionType.Low:

					switch (this.AxisOrientationType)
					{
						case AxisOrientationType.Horizontal:
							// Low on a horizontal axis reserves the label strip on the left and
							// trims half of this axis's widest label at the end, so a label
							// centred on the last tick still fits.
							this.AxisLength = initLengthIn - anotherTicksLabelsWidthIn - axisLabelsGap - maxTicksLabelsSize.Width/2;
							this.AxisStartPosition = anotherTicksLabelsWidthIn + axisLabelsGap;
							this.AxisEndPosition = this.AxisStartPosition + this.AxisLength;
							this.AnotherAxisLabelsPosition = 0;
							break;
						case AxisOrientationType.Vertical:
							// A vertical axis starts at coordinate 0 (the top) and ends a further
							// gap short of its length.
							this.AxisLength = initLengthIn - anotherTicksLabelsWidthIn - axisLabelsGap;
							this.AxisStartPosition = 0;
							this.AxisEndPosition = this.AxisStartPosition + this.AxisLength - axisLabelsGap;
							this.AnotherAxisLabelsPosition = initLengthIn - anotherTicksLabelsWidthIn;
							break;
					}
					break;
				case TicksLabelsPositionType.High:

					switch (this.AxisOrientationType)
					{
						case AxisOrientationType.Horizontal:
							// High mirrors Low: the other axis's labels move to the far end
							// (initLengthIn minus their width).
							this.AxisLength = initLengthIn - anotherTicksLabelsWidthIn - axisLabelsGap - maxTicksLabelsSize.Width/2;
							this.AxisStartPosition = 0 + axisLabelsGap;
							this.AxisEndPosition = this.AxisStartPosition + this.AxisLength;
							this.AnotherAxisLabelsPosition = initLengthIn - anotherTicksLabelsWidthIn;
							break;
						case AxisOrientationType.Vertical:
							this.AxisLength = initLengthIn - anotherTicksLabelsWidthIn - axisLabelsGap;
							this.AxisStartPosition = anotherTicksLabelsWidthIn + axisLabelsGap;
							this.AxisEndPosition = this.AxisStartPosition + this.AxisLength;
							this.AnotherAxisLabelsPosition = 0;
							break;
					}
					break;
				case TicksLabelsPositionType.NextToAxis:

					switch (this.AxisOrientationType)
					{
						case AxisOrientationType.Horizontal:

							// With labels next to the other axis, the side reserved depends on
							// whether that axis crosses at this axis's minimum, at its maximum or
							// at a given value.
							switch (anotherAxisSettingsIn.AnotherAxisCrossValueType)
							{
								case AxisCrossValueType.Min:
									this.AxisLength = initLengthIn - anotherTicksLabelsWidthIn - axisLabelsGap;
									this.AxisStartPosition = anotherTicksLabelsWidthIn + axisLabelsGap;
									this.AxisEndPosition = this.AxisStartPosition + this.AxisLength;
									this.AnotherAxisLabelsPosition = 0;
									
									break;
								case AxisCrossValueType.Max:
									this.AxisLength = initLengthIn - anotherTicksLabelsWidthIn - axisLabelsGap;
									this.AxisStartPosition = 0 + axisLabelsGap;
									this.AxisEndPosition = this.AxisStartPosition + this.AxisLength;
									this.AnotherAxisLabelsPosition = initLengthIn - anotherTicksLabelsWidthIn;
									
									break;
								case AxisCrossValueType.Value:
									// Crossing at a value reserves no label strip on a horizontal
									// axis; the label position is set further down.
									this.AxisLength = initLengthIn;
									this.AxisStartPosition = 0;
									this.AxisEndPosition = this.AxisStartPosition + this.AxisLength;
									
									break;
							}
							break;
						case AxisOrientationType.Vertical:

							switch (anotherAxisSettingsIn.AnotherAxisCrossValueType)
							{
								case AxisCrossValueType.Min:
									this.AxisLength = initLengthIn - anotherTicksLabelsWidthIn;
									this.AxisStartPosition = 0;
									this.AxisEndPosition = this.AxisStartPosition + this.AxisLength;
									this.AnotherAxisLabelsPosition = initLengthIn - anotherTicksLabelsWidthIn;
									
									break;
								case AxisCrossValueType.Max:
									this.AxisLength = initLengthIn - anotherTicksLabelsWidthIn;
									this.AxisStartPosition = anotherTicksLabelsWidthIn;
									this.AxisEndPosition = this.AxisStartPosition + this.AxisLength;
									this.AnotherAxisLabelsPosition = 0;
									
									break;
								case AxisCrossValueType.Value:
									this.AxisLength = initLengthIn - anotherTicksLabelsWidthIn;
									this.AxisStartPosition = 0;
									this.AxisEndPosition = this.AxisStartPosition + this.AxisLength;
									
									break;
							}
							break;
						}
					break;
			}

			// The other axis's grid spans exactly this axis's span.
			this.AnotherAxisStartGridPosition = this.AxisStartPosition;
			this.AnotherAxisEndGridPosition = this.AxisEndPosition;

			// This runs after the span is set, because the Value case maps through
			// GetDrawPointPosition, which reads AxisLength, AxisStartPosition and AxisEndPosition.
			switch (anotherAxisSettingsIn.AnotherAxisCrossValueType)
			{
				case AxisCrossValueType.Min:
					this.AnotherAxisCrossPosition = this.AxisStartPosition;
					break;
				case AxisCrossValueType.Max:
					this.AnotherAxisCrossPosition = this.AxisEndPosition;
					break;
				case AxisCrossValueType.Value:
					this.AnotherAxisCrossPosition = this.GetDrawPointPosition(anotherAxisSettingsIn.AnotherAxisCrossValue);

					switch (anotherAxisSettingsIn.TicksLabelsPositionType)
					{
						case TicksLabelsPositionType.NextToAxis:
							switch (this.AxisOrientationType)
							{
								case AxisOrientationType.Horizontal:
									// If the labels would run past the axis end, they are pinned
									// to end minus width. Example: end 500, crossing 480, width 40
									// puts the labels at 460; with crossing 300 they stay at 300.
									if (this.AxisEndPosition - this.AnotherAxisCrossPosition <= anotherTicksLabelsWidthIn)
										this.AnotherAxisLabelsPosition = this.AxisEndPosition - anotherTicksLabelsWidthIn;
									else
										this.AnotherAxisLabelsPosition = this.AnotherAxisCrossPosition;
									break;
								case AxisOrientationType.Vertical:
									if (this.AxisEndPosition - this.AnotherAxisCrossPosition <= anotherTicksLabelsWidthIn)
										this.AnotherAxisLabelsPosition = this.AxisEndPosition - anotherTicksLabelsWidthIn;
									else
										this.AnotherAxisLabelsPosition = this.AnotherAxisCrossPosition + anotherTicksLabelsWidthIn;
									break;
							}
							break;
					}

					break;
			}
		}

		/// <summary>
		/// Stores the pixel positions given by the caller, then builds the tick and label arrays.
		/// The collectors read OriginPosition and LabelsPosition, so those are assigned first.
		/// </summary>
		public override void InitializePositions(float axisOriginIn, float labelsPositionIn, float startGridPositionIn, float endGridPositionIn)
		{
			this.OriginPosition = axisOriginIn;
			this.LabelsPosition = labelsPositionIn;
			this.GridStartPosition = startGridPositionIn;
			this.GridEndPosition = endGridPositionIn;

			this.CollectMajorTicksPositions();
			this.CollectMinorTicksPositions();
			this.CollectTicksLabelsPositions();
		}

		/// <summary>
		/// Returns maxTicksLabelsSize, the size that InitializeScale and the label layout use.
		/// </summary>
		public override SizeF GetEstimatedLabelsSize()
		{
			return this.maxTicksLabelsSize;
		}

		public override float GetAnotherAxisCrossPosition()
		{
			return this.AnotherAxisCrossPosition;
		}

		public override float GetAnotherAxisLabelsPosition()
		{
			return this.AnotherAxisLabelsPosition;
		}

		public override float GetAnotherAxisStartGridPosition()
		{
			return this.AnotherAxisStartGridPosition;
		}

		public override float GetAnotherAxisEndGridPosition()
		{
			return this.AnotherAxisEndGridPosition;
		}

		/// <summary>
		/// Maps a data value linearly onto the axis: scale = AxisLength / (MaxValue - MinValue),
		/// applied to the value's offset from MinValue. Example: length 400, start 50, range 0..250
		/// gives a scale of 1.6, so 100 maps to 210 on a horizontal axis.
		/// </summary>
		public float GetDrawPointPosition(float valueIn) 
		{
			ValuesAxisSettings settings = (ValuesAxisSettings) this.AxisSettings;
			float pointPosition = 0;
			float valuesScale = this.AxisLength/(settings.MaxValue - settings.MinValue);
			valueIn -= settings.MinValue;

			switch (this.AxisOrientationType)
			{
				case AxisOrientationType.Horizontal:
					// Horizontal values grow to the right and are capped at the axis end.
					pointPosition = this.AxisStartPosition + valuesScale*valueIn;
					pointPosition = pointPosition > (this.AxisStartPosition + this.AxisLength) ? (this.AxisStartPosition + this.AxisLength) : pointPosition;
					break;
				case AxisOrientationType.Vertical:
					// Vertical values grow upward from AxisEndPosition, because pixel Y grows
					// downward. With end 400, the value 100 maps to 240. Results are clamped at 0.
					pointPosition = this.AxisEndPosition - valuesScale*valueIn;
					pointPosition = pointPosition < 0 ? 0 : pointPosition;
					break;
			}

		
			return pointPosition;
		}

		/// <summary>
		/// Returns 0 for an empty range. Otherwise it scales the step table to the range's decade,
		/// counts ticks as floor(range / step) + 1 for each step, and returns the first count
		/// closest to 5.
		/// </summary>
		private int OptimumTicksInRangeHelper(float rangeIn)
		{
			if (rangeIn == 0)
				return 0;

			int ordinal = (int) (Math.Floor(Math.Log10(Math.Abs(rangeIn))));

			float[] multipliers = new float[]
				{0.1F, 0.2F, 0.3F, 0.4F, 0.5F, 0.6F, 0.7F, 0.8F, 0.9F, 1F, 
				 1.5F, 2F, 2.5F, 3F, 3.5F, 4F, 4.5F, 5F, 5.5F, 6F, 6.5F, 
				 7F, 7.5F, 8F, 8.5F, 9F, 9.5F, 10F };

			int[] ticksCount = new int[multipliers.Length];

			for (int i = 0; i < multipliers.Length; i++)
				multipliers[i] = (float)(multipliers[i] * Math.Pow(10, ordinal));

			for (int i = 0; i < multipliers.Length; i++)
				ticksCount[i] = (int) Math.Floor(rangeIn/multipliers[i]) + 1;
		
			int minDif = 5;
			int minIndex = 0;

			// The strict comparison keeps the earliest best step. Example: range 250 gives counts
			// 26, 13, 9, 7, 6 and then 5 at step 60, which is returned. Because minDif starts at
			// 5, a count that is 5 or more away from 5 is never chosen.
			for (int i = 0; i < multipliers.Length; i++)
				if (minDif > Math.Abs(ticksCount[i] - 5))
				{
					minIndex = i;
					minDif = Math.Abs(ticksCount[i] - 5);
				}

			int optimumTicks = ticksCount[minIndex];

			return optimumTicks;
		}

		/// <summary>
		/// Rounds a bound to a value from the step table scaled by the bound's decade. Maximums
		/// move up and minimums move down, for both signs. Zero is returned unchanged.
		/// </summary>
		private float AutoscaleValueHelper(float valueIn, bool isMaxIn)
		{
			if (valueIn == 0) 
				return valueIn;

			int ordinal = (int) (System.Math.Floor(System.Math.Log10(System.Math.Abs(valueIn))));

			float[] multipliers = new float[]
				{0.1F, 0.2F, 0.3F, 0.4F, 0.5F, 0.6F, 0.7F, 0.8F, 0.9F, 1F, 
				 1.5F, 2F, 2.5F, 3F, 3.5F, 4F, 4.5F, 5F, 5.5F, 6F, 6.5F, 
				 7F, 7.5F, 8F, 8.5F, 9F, 9.5F, 10F };

			for (int i = 0; i < multipliers.Length; i++)
				multipliers[i] = (float)(multipliers[i] * System.Math.Pow(10, ordinal));

			float valueAbsolute = System.Math.Abs(valueIn);
			int goodMultiplierIndex = 0;

			for (int i = 0; i < multipliers.Length; i++)
			{
				if (isMaxIn)
				{
					// A positive maximum takes the smallest candidate at or above it: 230 gives
					// 250.
					if (valueIn >= 0)
					{
						if (multipliers[i] >= valueAbsolute)
						{
							goodMultiplierIndex = i;
							break;
						}
					}
					else
					{
						// A negative maximum takes the largest candidate at or below its magnitude
						// and is then negated, so it moves toward zero: -230 gives -200.
						if (multipliers[i] > valueAbsolute)
						{
							goodMultiplierIndex = i - 1;
							break;
						}
					}

				}
				else
				{
					if (valueIn >= 0)
					{
						// A positive minimum takes the largest candidate at or below it: 230 gives
						// 200. The i - 1 index cannot be -1, because the first candidate is a
						// tenth of the value's decade and so is never above the value.
						if (multipliers[i] > valueAbsolute)
						{
							goodMultiplierIndex = i - 1;
							break;
						}
					}
					else
					{
						// A negative minimum takes the smallest candidate at or above its
						// magnitude, so after negation it moves away from zero: -230 gives -250.
						if (multipliers[i] >= valueAbsolute)
						{
							goodMultiplierIndex = i;
							break;
						}
					}
				}
			}

			float goodMultiplier = multipliers[goodMultiplierIndex];
			
			// Restores the sign that was dropped when comparing magnitudes.
			goodMultiplier *= valueIn >= 0 ? 1 : -1;

			return goodMultiplier;
		}

		/// <summary>
		/// Bounds not flagged for auto-scaling pass through unchanged, but the tick count is always
		/// computed from the final range.
		/// </summary>
		private void AutoscaleRangeHelper(float minIn, float maxIn, bool isMinToScaleIn, bool isMaxToScaleIn, out float minOut, out float maxOut, out int optimalTickCountOut)
		{
			minOut = minIn;
			if (isMinToScaleIn)
				minOut = this.AutoscaleValueHelper(minIn, false);
			
			maxOut = maxIn;
			if (isMaxToScaleIn)
				maxOut = this.AutoscaleValueHelper(maxIn, true);

			optimalTickCountOut = this.OptimumTicksInRangeHelper(maxOut - minOut);
		}
	}
}
