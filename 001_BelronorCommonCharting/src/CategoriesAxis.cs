/*
 * Places a category axis: the axis length is split into equal category steps, and inside each step
 * a gap is kept and one slot per series is laid out with an optional overlap. The constructor
 * counts series and categories. InitializeScale then fixes the axis span, step and slot width and
 * computes the positions for the crossing axis. InitializePositions stores the origin, label and
 * grid coordinates and collects the tick segments and label anchors that the base class draws.
 * GetDrawPointPosition and GetSeriesInCategoryWidth give callers the slot geometry, and
 * MajorTicksCrossingPositions holds points on the axis line half a step past each major tick.
 */
namespace Belronor.Common.Charting
{
	using System;
	using System.Collections;
	using System.Drawing;
	using System.Web.UI;

	internal partial class CategoriesAxis : AxisBase
	{
		/// <summary>
		/// Gets one entry per major tick; each entry lies on the axis line half a step past where
		/// the tick is drawn.
		/// </summary>
		private ArrayList majorTicksCrossingPositions = new ArrayList();

		private ArrayList seriesArray = null;
		private int categoriesCount = 0;
		private int seriesCount = 0;
		/// <summary>
		/// Length of one category along the axis; it stays 0 until InitializeScale runs or when
		/// there are no categories.
		/// </summary>
		private float categoryStep = 0;
		/// <summary>
		/// Width of one series slot inside a category, after the gap and overlap are taken into
		/// account.
		/// </summary>
		private float seriesInCategoryWidth = 0;

		public CategoriesAxis(AxisOrientationType orientationIn, CategoriesAxisSettings settingsIn, ArrayList seriesArrayIn)
			: base(orientationIn, settingsIn)
		{
			seriesArray = seriesArrayIn;

			seriesCount = 0;
			// Multiple gives each series its own slot, and Single collapses all series to one
			// slot; any other type leaves seriesCount at 0.
			switch (settingsIn.CategoriesAxisType)
			{
				case CategoriesAxisType.Multiple:
					seriesCount = seriesArray.Count;
					break;
				case CategoriesAxisType.Single:
					seriesCount = seriesArray.Count == 0 ? 0 : 1;
					break;
			}
			categoriesCount = 0;
			// The category count comes from the first series only, and is set only when at least
			// one series is counted.
			if (seriesCount != 0)
			{
				categoriesCount = ((ChartSeries)seriesArray[0]).DataPoints.Count;
			}
		}

		protected override void CollectMajorTicksPositions()
		{
			CategoriesAxisSettings settings = (CategoriesAxisSettings)AxisSettings;
			ArrayList allLines = new ArrayList();
			PointF p1 = PointF.Empty;
			PointF p2 = PointF.Empty;

			// This loop runs categoriesCount + 1 times to mark every category edge: with start 50,
			// step 100 and 3 categories, ticks fall at 50, 150, 250 and 350.
			for (int i = 0; i <= categoriesCount; i++)
			{
				float tickPosition = i * categoryStep;
				switch (AxisOrientationType)
				{
					case AxisOrientationType.Horizontal:
						{
							switch (settings.MajorTicksPositionType)
							{
								case TicksPositionType.Inside:
									p1.X = AxisStartPosition + tickPosition;
									p1.Y = OriginPosition;
									p2.X = AxisStartPosition + tickPosition;
									p2.Y = OriginPosition - settings.MajorTicksLength;
									break;
								case TicksPositionType.Outside:
									p1.X = AxisStartPosition + tickPosition;
									p1.Y = OriginPosition;
									p2.X = AxisStartPosition + tickPosition;
									p2.Y = OriginPosition + settings.MajorTicksLength;
									break;
								case TicksPositionType.Cross:
									p1.X = AxisStartPosition + tickPosition;
									p1.Y = OriginPosition + settings.MajorTicksLength / 2;
									p2.X = AxisStartPosition + tickPosition;
									p2.Y = OriginPosition - settings.MajorTicksLength / 2;
									break;
							}
							CategoriesAxisTickPositionType tickPositionType = settings.CategoriesAxisTickPosition;
							// Center shifts every tick back half a step, to 0, 100, 200 and 300 in
							// the example above, so ticks sit mid-category instead of at the
							// edges.
							if (tickPositionType == CategoriesAxisTickPositionType.Center)
							{
								p1.X -= categoryStep / 2;
								p2.X -= categoryStep / 2;
							}
							// p1.X is used after any Center shift, so the edge ticks give crossing
							// points 100, 200, 300 and 400, and the centred ticks give 50, 150,
							// 250 and 350.
							majorTicksCrossingPositions.Add(new PointF(p1.X + categoryStep / 2, OriginPosition));
							break;
						}
					case AxisOrientationType.Vertical:
						{
							switch (settings.MajorTicksPositionType)
							{
								case TicksPositionType.Inside:
									p1.X = OriginPosition;
									p1.Y = AxisStartPosition + tickPosition;
									p2.X = OriginPosition - settings.MajorTicksLength;
									p2.Y = AxisStartPosition + tickPosition;
									break;
								case TicksPositionType.Outside:
									p1.X = OriginPosition;
									p1.Y = AxisStartPosition + tickPosition;
									p2.X = OriginPosition + settings.MajorTicksLength;
									p2.Y = AxisStartPosition + tickPosition;
									break;
								case TicksPositionType.Cross:
									p1.X = OriginPosition - settings.MajorTicksLength / 2;
									p1.Y = AxisStartPosition + tickPosition;
									p2.X = OriginPosition + settings.MajorTicksLength / 2;
									p2.Y = AxisStartPosition + tickPosition;
									break;
							}
							CategoriesAxisTickPositionType tickPositionType = settings.CategoriesAxisTickPosition;
							if (tickPositionType == CategoriesAxisTickPositionType.Center)
							{
								p1.Y -= categoryStep / 2;
								p2.Y -= categoryStep / 2;
							}
							// As in the horizontal case, the entry keeps the position along the
							// axis, half a step past p1.Y.
							majorTicksCrossingPositions.Add(new PointF(OriginPosition, p1.Y + categoryStep / 2));
							break;
						}
				}
				// PointF.IsEmpty is true only at (0,0), so a segment with either end still at
				// (0,0) is not kept.
				if (!(p1.IsEmpty || p2.IsEmpty))
				{
					Pair tickLinePoints = new Pair(p1, p2);
					allLines.Add(tickLinePoints);
				}
			}
			// When no segment is kept, the array keeps its earlier value, which is null before the
			// first call.
			if (allLines.Count != 0)
			{
				majorTicksPositionArray = (Pair[])allLines.ToArray(typeof(Pair));
			}
		}

		protected override void CollectMinorTicksPositions()
		{
			CategoriesAxisSettings settings = (CategoriesAxisSettings)AxisSettings;
			ArrayList allLines = new ArrayList();
			PointF p1 = PointF.Empty;
			PointF p2 = PointF.Empty;

			// Minor ticks mark the centre of each series slot, so a category with 2 series gets 2
			// minor ticks.
			for (int i = 0; i < categoriesCount; i++)
			{
				for (int j = 0; j < seriesCount; j++)
				{
					// For example, a slot starting at 195 with width 40 gets its tick at 215.
					float tickPosition = GetDrawPointPosition(i, j) + GetSeriesInCategoryWidth(i) / 2;
					switch (AxisOrientationType)
					{
						case AxisOrientationType.Horizontal:
							{
								switch (settings.MinorTicksPositionType)
								{
									case TicksPositionType.Inside:
										p1.X = tickPosition;
										p1.Y = OriginPosition;
										p2.X = tickPosition;
										p2.Y = OriginPosition - settings.MinorTicksLength;
										break;
									case TicksPositionType.Outside:
										p1.X = tickPosition;
										p1.Y = OriginPosition;
										p2.X = tickPosition;
										p2.Y = OriginPosition + settings.MinorTicksLength;
										break;
									case TicksPositionType.Cross:
										p1.X = tickPosition;
										p1.Y = OriginPosition + settings.MinorTicksLength / 2;
										p2.X = tickPosition;
										p2.Y = OriginPosition - settings.MinorTicksLength / 2;
										break;
								}
								break;
							}
						case AxisOrientationType.Vertical:
							{
								switch (settings.MinorTicksPositionType)
								{
									case TicksPositionType.Inside:
										p1.X = OriginPosition;
										p1.Y = tickPosition;
										p2.X = OriginPosition - settings.MinorTicksLength;
										p2.Y = tickPosition;
										break;
									case TicksPositionType.Outside:
										p1.X = OriginPosition;
										p1.Y = tickPosition;
										p2.X = OriginPosition + settings.MinorTicksLength;
										p2.Y = tickPosition;
										break;
									case TicksPositionType.Cross:
										p1.X = OriginPosition - settings.MinorTicksLength / 2;
										p1.Y = tickPosition;
										p2.X = OriginPosition + settings.MinorTicksLength / 2;
										p2.Y = tickPosition;
										break;
								}
								break;
							}
					}
					if (!(p1.IsEmpty || p2.IsEmpty))
					{
						Pair tickLinePoints = new Pair(p1, p2);
						allLines.Add(tickLinePoints);
					}
				}
			}
			if (allLines.Count != 0)
			{
				minorTicksPositionArray = (Pair[])allLines.ToArray(typeof(Pair));
			}
		}

		protected override void CollectTicksLabelsPositions()
		{
			CategoriesAxisSettings settings = (CategoriesAxisSettings)AxisSettings;
			float labelsPosition = LabelsPosition;
			ArrayList tickLabelsCoords = new ArrayList();
			ArrayList tickLabelsTexts = new ArrayList();
			PointF p1 = PointF.Empty;

			for (int i = 0; i < categoriesCount; i++)
			{
				// Adding half a step and taking back half the gap gives the category centre: with
				// start 50, step 100 and any gap, category 1 is centred at 200.
				float tickLabelMiddlePosition = GetDrawPointPosition(i, 0) + categoryStep / 2 - settings.GapValue / 2;
				switch (AxisOrientationType)
				{
					case AxisOrientationType.Horizontal:
						{
							switch (settings.TicksLabelsOrientationType)
							{
								case TicksLabelsOrientationType.Horizontal:
									p1.X = tickLabelMiddlePosition - maxTicksLabelsSize.Width / 2;
									p1.Y = labelsPosition;
									break;
								case TicksLabelsOrientationType.Vertical:
									p1.X = tickLabelMiddlePosition - maxTicksLabelsSize.Width / 2;
									p1.Y = labelsPosition + maxTicksLabelsSize.Height;
									break;
								case TicksLabelsOrientationType.Angle:
									{
										// Positive angles anchor the label half a step right of
										// centre at labelsPosition. Negative angles also drop it
										// by one turned height and move it by the unturned height
										// times sin(angle): at -45 degrees with height 10, that
										// moves X about 7.07 to the left.
										if (settings.TicksLabelsOrientationAngle > 0)
										{
											p1.X = tickLabelMiddlePosition - maxTicksLabelsSize.Width / 2 + categoryStep / 2;
											p1.Y = labelsPosition;
										}
										else
										{
											p1.X = tickLabelMiddlePosition - maxTicksLabelsSize.Width / 2 + categoryStep / 2 + 
												maxNonRotatedTicksLabelsSize.Height * (float)Math.Sin(settings.TicksLabelsOrientationAngle * Math.PI / 180);
											p1.Y = labelsPosition + maxTicksLabelsSize.Height;
										}
										break;
									}
							}
							break;
						}
					case AxisOrientationType.Vertical:
						{
							switch (settings.TicksLabelsOrientationType)
							{
								case TicksLabelsOrientationType.Horizontal:
									p1.X = labelsPosition;
									p1.Y = tickLabelMiddlePosition - maxTicksLabelsSize.Height / 2;
									break;
								case TicksLabelsOrientationType.Vertical:
									p1.X = labelsPosition;
									p1.Y = tickLabelMiddlePosition + maxTicksLabelsSize.Height / 2;
									break;
								case TicksLabelsOrientationType.Angle:
									{
										p1.X = labelsPosition;
										p1.Y = tickLabelMiddlePosition + maxTicksLabelsSize.Height / 2;
										break;
									}
							}
							break;
						}
				}
				// The label text comes from CategoryLabels at the category index, so texts stay
				// paired one to one with the positions kept.
				if (!p1.IsEmpty)
				{
					tickLabelsCoords.Add(p1);
					tickLabelsTexts.Add((string)settings.CategoryLabels[i]);
				}
			}

			if (tickLabelsCoords.Count != 0)
			{
				ticksLabelsPositionArray = (PointF[])tickLabelsCoords.ToArray(typeof(PointF));
				ticksLabelsTextArray = (string[])tickLabelsTexts.ToArray(typeof(string));
			}
		}

		public override void InitializeScale(float initLengthIn, float anotherTicksLabelsWidthIn, AxisSettingsBase anotherAxisSettingsIn)
		{
			CategoriesAxisSettings settings = (CategoriesAxisSettings)AxisSettings;

			// The crossing axis's labels take width from this axis. For example, with length 500
			// and label width 40, Low gives start 40 and end 500, while High gives start 0 and end
			// 460 and puts those labels at 460.
			switch (anotherAxisSettingsIn.TicksLabelsPositionType)
			{
				case TicksLabelsPositionType.Low:
					AxisLength = initLengthIn - anotherTicksLabelsWidthIn;
					AxisStartPosition = anotherTicksLabelsWidthIn;
					AxisEndPosition = AxisStartPosition + AxisLength;
					AnotherAxisLabelsPosition = 0;
					break;
				case TicksLabelsPositionType.High:
					AxisLength = initLengthIn - anotherTicksLabelsWidthIn;
					AxisStartPosition = 0;
					AxisEndPosition = AxisStartPosition + AxisLength;
					AnotherAxisLabelsPosition = AxisEndPosition;
					break;
				case TicksLabelsPositionType.NextToAxis:
					switch (anotherAxisSettingsIn.AnotherAxisCrossValueType)
					{
						case AxisCrossValueType.Min:
							AxisLength = initLengthIn - anotherTicksLabelsWidthIn;
							AxisStartPosition = anotherTicksLabelsWidthIn;
							AxisEndPosition = AxisStartPosition + AxisLength;
							AnotherAxisLabelsPosition = 0;
							break;
						case AxisCrossValueType.Max:
							AxisLength = initLengthIn - anotherTicksLabelsWidthIn;
							AxisStartPosition = 0;
							AxisEndPosition = AxisStartPosition + AxisLength;
							AnotherAxisLabelsPosition = AxisEndPosition;
							break;
						// When the crossing point is a value, the axis keeps its full length, and
						// the labels position is fixed below from the computed cross point.
						case AxisCrossValueType.Value:
							AxisLength = initLengthIn;
							AxisStartPosition = 0;
							AxisEndPosition = AxisStartPosition + AxisLength;
							break;
					}
					break;
			}

			// A horizontal axis also loses half the widest turned label at its end, so the last
			// label fits: a width of 30 turns the span 40 to 500 into 40 to 485.
			switch (AxisOrientationType)
			{
				case AxisOrientationType.Horizontal:
					AxisLength -= maxTicksLabelsSize.Width/2;
					AxisEndPosition -= maxTicksLabelsSize.Width/2;
					break;
			}

			if (categoriesCount != 0)
			{
				// With a length of 445 and 5 categories, each step is 89.
				categoryStep = AxisLength / categoriesCount;
				// Overlap is capped so that the slots cannot exceed the step minus the gap, and
				// the capped value is written back into the shared settings object.
				if (settings.OverlapValue > (categoryStep - settings.GapValue))
				{
					settings.OverlapValue = categoryStep - settings.GapValue;
				}
			
				// seriesCount is nonzero here, since the constructor only sets categoriesCount
				// when there are series. With step 89, gap 9 and 2 series, no overlap gives a
				// width of 40, and overlap 10 gives 45.
				seriesInCategoryWidth = (categoryStep - settings.GapValue + settings.OverlapValue * (seriesCount - 1)) / seriesCount;
			}
			else
			{
				categoryStep = 0;
				seriesInCategoryWidth = 0;
			}

			// The crossing axis's grid lines span exactly this axis's final start and end.
			AnotherAxisStartGridPosition = AxisStartPosition;
			AnotherAxisEndGridPosition = AxisEndPosition;

			switch (anotherAxisSettingsIn.AnotherAxisCrossValueType)
			{
				case AxisCrossValueType.Min:
					AnotherAxisCrossPosition = AxisStartPosition;
					break;
				case AxisCrossValueType.Max:
					AnotherAxisCrossPosition = AxisEndPosition;
					break;
				case AxisCrossValueType.Value:
					// The cross value is rounded up to a category index and the half-gap is taken
					// back off, which lands on a category edge: 1.2 becomes category 2, at start +
					// 2·step.
					AnotherAxisCrossPosition = GetDrawPointPosition((int)Math.Ceiling(anotherAxisSettingsIn.AnotherAxisCrossValue), 0) - settings.GapValue / 2;
					switch (anotherAxisSettingsIn.TicksLabelsPositionType)
					{
						case TicksLabelsPositionType.NextToAxis:
							// If the cross point is within one label width of the axis end, the
							// labels are pulled back to end minus that width, so they stay inside
							// the axis span.
							if (AxisEndPosition - AnotherAxisCrossPosition <= anotherTicksLabelsWidthIn)
							{
								AnotherAxisLabelsPosition = AxisEndPosition - anotherTicksLabelsWidthIn;
							}
							else
							{
								AnotherAxisLabelsPosition = AnotherAxisCrossPosition;
							}
							break;
					}
					break;
			}
		}

		public override void InitializePositions(float axisOriginIn, float labelsPositionIn, float startGridPositionIn, float endGridPositionIn)
		{
			// These coordinates are stored before the Collect calls because all three read them.
			OriginPosition = axisOriginIn;
			LabelsPosition = labelsPositionIn;
			GridStartPosition = startGridPositionIn;
			GridEndPosition = endGridPositionIn;

			CollectMajorTicksPositions();
			CollectMinorTicksPositions();
			CollectTicksLabelsPositions();
		}

		public override SizeF GetEstimatedLabelsSize()
		{
			return maxTicksLabelsSize;
		}

		public override float GetAnotherAxisCrossPosition()
		{
			return AnotherAxisCrossPosition;
		}

		public override float GetAnotherAxisLabelsPosition()
		{
			return AnotherAxisLabelsPosition;
		}

		public override float GetAnotherAxisStartGridPosition()
		{
			return AnotherAxisStartGridPosition;
		}

		public override float GetAnotherAxisEndGridPosition()
		{
			return AnotherAxisEndGridPosition;
		}

		public float GetDrawPointPosition(int categoryIn, int seriesIn)
		{
			CategoriesAxisSettings settings = (CategoriesAxisSettings)AxisSettings;

			// In Single mode every series maps to slot 0, so all series share the same position.
			switch (settings.CategoriesAxisType)
			{
				case CategoriesAxisType.Single:
					seriesIn = 0;	//when SingleSeriesWithinCategory drawind point will be getted with zero index
					break;
			}

			float drawPointPosition = 0;
			// With start 50, step 100, gap 10, width 40 and overlap 0, category 1 and series 1
			// give 50 + 100 + 5 + 40 = 195; an overlap of 10 would give 185 instead.
			float categoryStartPosition = AxisStartPosition + categoryStep * categoryIn + settings.GapValue / 2;
			drawPointPosition = categoryStartPosition + (seriesInCategoryWidth - settings.OverlapValue) * seriesIn;

			return drawPointPosition;
		}

		/// <summary>
		/// Every slot has the same width, so the category argument does not change the result.
		/// </summary>
		public float GetSeriesInCategoryWidth(int categoryIn)
		{
			return seriesInCategoryWidth;
		}

		/// <summary>
		/// Points on the axis line filled by CollectMajorTicksPositions, each half a step past a
		/// major tick.
		/// </summary>
		public ArrayList MajorTicksCrossingPositions
		{
			get { return majorTicksCrossingPositions; }
			set { majorTicksCrossingPositions = value; }
		}
	}
}
