/*
 * Keeps an ordered list of data points for one named series. Running minimum, maximum, signed
 * total and absolute total for X and Y are updated each time AddDataPoint is called. The minimums
 * start at float.MaxValue and the maximums at float.MinValue, so an empty series reports those
 * values. Black doubles as no colour chosen: such a series takes its fill and outline colours from
 * the first point added.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Imaging;

namespace Belronor.Common.Charting {
	[Serializable]
	public class ChartSeries {
		private string name;

		private ArrayList dataPoints = new ArrayList();

		public ChartSeries()
			: this(null) {
		}

		public ChartSeries(string nameIn)
			: this(nameIn, Color.Black) {
		}

		public ChartSeries(string nameIn, Color colorIn)
			: this(nameIn, colorIn, Color.Black) {
		}

		private float minValueX = float.MaxValue;
		private float maxValueX = float.MinValue;
		private float minValueY = float.MaxValue;
		private float maxValueY = float.MinValue;
		private float totalValueX = 0;
		private float totalValueY = 0;
		private float totalAbsValueX = 0;
		private float totalAbsValueY = 0;

		private Color color;
		private Color outlineColor;
		private bool isColorSet = false;
		/// <summary>
		/// This counter is shared by every ChartSeries instance. Each unnamed series takes the next
		/// number, giving Series 0, Series 1 and so on.
		/// </summary>
		private static int AutoNameCount = 0;

		public ChartSeries(
		    string		nameIn,
		    Color		colorIn,
		    Color		outlineColorIn
		) {
			if(nameIn == null) {
				nameIn = "Series " + AutoNameCount;
				AutoNameCount++;
			}
			// Any colour other than black counts as explicitly set and stops AddDataPoint from
			// overwriting it.
			if(colorIn != Color.Black) {
				isColorSet = true;
			}

			name = nameIn;
			color = colorIn;
			outlineColor = outlineColorIn;
			dataPoints = new ArrayList();
		}
		
		public string Name {
			get { return name; }
		}

		public Color Color {
			get { return color; }
		}

		public Color OutlineColor {
			get { return outlineColor; }
		}

		public SeriesMarkType MarkType {
			get { return markType; }
			set {
				markType = value;
			}
		}

		/// <summary>
		/// Points added straight to this list bypass AddDataPoint, so the minimums, maximums and
		/// totals do not include them.
		/// </summary>
		public ArrayList DataPoints {
			get { return dataPoints; }
		}
		
		public float MinimumValueX {
			get { return minValueX; }
		}

		public float MaximumValueX {
			get { return maxValueX; }
		}

		public float MinimumValueY {
			get { return minValueY; }
		}

		public float MaximumValueY {
			get { return maxValueY; }
		}

		public float TotalX {
			get { return totalValueX; }
		}

		public float TotalY {
			get { return totalValueY; }
		}

		public float TotalAbsX {
			get { return totalAbsValueX; }
		}

		public float TotalAbsY {
			get { return totalAbsValueY; }
		}

		private SeriesMarkType markType = SeriesMarkType.Square;

		private bool isDisplayValue = true;
		private bool isDisplayValuePercentage = false;
		private bool isDisplayCategoryName = false;
		private bool isDisplaySeriesName = false;
		private bool isDisplayAxisLabel = false;

		private string displayDelimiter = " / ";

		public bool IsDisplayValue {
			get { return isDisplayValue; }
			set { isDisplayValue = value; }
		}

		public bool IsDisplayValuePercentage {
			get { return isDisplayValuePercentage; }
			set { isDisplayValuePercentage = value; }
		}

		public bool IsDisplayCategoryName {
			get { return isDisplayCategoryName; }
			set { isDisplayCategoryName = value; }
		}

		public bool IsDisplaySeriesName {
			get { return isDisplaySeriesName; }
			set { isDisplaySeriesName = value; }
		}

		public bool IsDisplayAxisLabel {
			get { return isDisplayAxisLabel; }
			set { isDisplayAxisLabel = value; }
		}

		public string DisplayDelimiter {
			get { return displayDelimiter; }
			set { displayDelimiter = value; }
		}

		public bool IsEmpty {
			get {
				return DataPointsCount == 0;
			}
		}

		public int DataPointsCount {
			get { return dataPoints.Count; }
		}


		/// <summary>
		/// Returns the index the point got in the list. For example, adding Y values 3 and -5 gives
		/// MinimumValueY -5, MaximumValueY 3, TotalY -2 and TotalAbsY 8.
		/// </summary>
		public int AddDataPoint(ChartDataPoint dataPointIn) {
			// Colour adoption happens only for the first point and only when the constructor
			// received black.
			if(dataPoints.Count == 0
			   && !isColorSet) {

				color = dataPointIn.Color;
				outlineColor = dataPointIn.OutlineColor;
			}
			int ret = dataPoints.Add(dataPointIn);
			
			minValueX = (minValueX < dataPointIn.X) ? minValueX : dataPointIn.X;
			maxValueX = (maxValueX > dataPointIn.X) ? maxValueX : dataPointIn.X;
			totalValueX += dataPointIn.X;
			totalAbsValueX += Math.Abs(dataPointIn.X);
			
			minValueY = (minValueY < dataPointIn.Y) ? minValueY : dataPointIn.Y;
			maxValueY = (maxValueY > dataPointIn.Y) ? maxValueY : dataPointIn.Y;
			totalValueY += dataPointIn.Y;
			totalAbsValueY += Math.Abs(dataPointIn.Y);

			return ret;
		}
	}
}
