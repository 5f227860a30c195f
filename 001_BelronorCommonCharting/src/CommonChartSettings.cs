using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using System.Web;
using System.Windows.Forms;

namespace Belronor.Common.Charting
{
	/// <summary>
	/// This class is used to control the settings on common chart parameters.
	/// </summary>
	[Serializable]
	public class CommonChartSettings
	{
		#region Fields

		/// <summary>
		/// Both title labels are created empty by the constructor; an empty title takes no room.
		/// </summary>
		private ChartLabel chartTitle;
		private ChartLabel reportTitle;

		private PixelFormat chartPixelFormat;

		private SizeF drawAreaSize;

		private Color chartAreaStartBackgroundColor;
		private Color chartAreaEndBackgroundColor;
		private LinearGradientMode chartAreaBackgroundGradientMode;
		private int chartAreaBorderWidth;		
		private Color chartAreaBorderColor;

		private bool isLegendPresent;	
		
		private LegendPositionType legendPositionType;	
		private Color legendBackgroundColor;
		private string legendFontFamily;
		private float legendFontSize;
		private FontStyle legendFontStyle;
		private Color legendTextColor;
		/// <summary>
		/// Legend.Draw draws a border only when this width is nonzero.
		/// </summary>
		private int legendBorderWidth;
		private Color legendBorderColor;

		private string dataPointFontFamily;
		private float dataPointFontSize;
		private FontStyle dataPointFontStyle;
		private Color dataPointLabelColor;

		private ArrayList chartSeriesArray	= new ArrayList();
		private int categoriesCount			= 0;
		/// <summary>
		/// Set only by the first AddChartSeries call; it is fixed for every later series.
		/// </summary>
		private bool	isCategorizedSeries	= false;

		private float vGapOverride;
		private float hGapOverride;

		#endregion

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="CommonChartSettings"/> class with empty
		/// titles, a white background and a bordered white legend with black Tahoma texts.
		/// </summary>
		public CommonChartSettings()
		{
			this.chartTitle = new ChartLabel();
			this.reportTitle = new ChartLabel();
			this.chartPixelFormat = PixelFormat.Format32bppArgb;
			this.drawAreaSize = new SizeF(400, 300);
			this.chartAreaStartBackgroundColor = Color.White;
			this.chartAreaEndBackgroundColor = Color.White;
			this.chartAreaBorderColor = Color.Black;
			this.legendBackgroundColor = Color.White;
			this.legendFontFamily = "Tahoma";
			this.legendFontSize = 8;
			this.legendTextColor = Color.Black;
			this.legendBorderWidth = 1;
			this.legendBorderColor = Color.Black;
			this.dataPointFontFamily = "Tahoma";
			this.dataPointFontSize = 9;
			this.dataPointLabelColor = Color.Black;
		}

		#endregion

		#region Public members

		/// <summary>
		/// Gets or sets the chart title.
		/// </summary>
		/// <value>The chart title.</value>
		public ChartLabel ChartTitle
		{
			get
			{
				return this.chartTitle;
			}
			set
			{
				this.chartTitle = value;
			}
		}

		/// <summary>
		/// Gets or sets the report title.
		/// </summary>
		/// <value>The report title.</value>
		public ChartLabel ReportTitle
		{
			get
			{
				return this.reportTitle;
			}
			set
			{
				this.reportTitle = value;
			}
		}

		/// <summary>
		/// Gets or sets the chart title text.
		/// </summary>
		/// <value>The chart title text.</value>
		public string ChartTitleText
		{
			get
			{
				// Reads through chartTitle, which must be assigned first.
				return this.chartTitle.Text;
			}
			set
			{
				this.chartTitle.Text = value;
			}
		}

		/// <summary>
		/// Gets or sets the report title text.
		/// </summary>
		/// <value>The report title text.</value>
		public string ReportTitleText
		{
			get
			{
				return this.reportTitle.Text;
			}
			set
			{
				this.reportTitle.Text = value;
			}
		}

		/// <summary>
		/// Gets or sets the chart pixel format.
		/// </summary>
		/// <value>The chart pixel format.</value>
		public PixelFormat ChartPixelFormat 
		{
			get
			{
				return chartPixelFormat;
			}
			set
			{
				chartPixelFormat = value;
			}
		}

		/// <summary>
		/// Gets or sets the size of the draw area.
		/// </summary>
		/// <value>The size of the draw area.</value>
		public SizeF DrawAreaSize 
		{
			get
			{
				return drawAreaSize;
			}
			set
			{
				drawAreaSize = value;
			}
		}

		/// <summary>
		/// Gets or sets the chart area start background color.
		/// </summary>
		/// <value>The chart area start background color.</value>
		public Color ChartAreaStartBackgroundColor 
		{
			get
			{
				return chartAreaStartBackgroundColor;
			}
			set
			{
				chartAreaStartBackgroundColor = value;
			}
		}

		/// <summary>
		/// Gets or sets the chart area end background color.
		/// </summary>
		/// <value>The chart area end background color.</value>
		public Color ChartAreaEndBackgroundColor 
		{
			get
			{
				return chartAreaEndBackgroundColor;
			}
			set
			{
				chartAreaEndBackgroundColor = value;
			}
		}

		/// <summary>
		/// Gets or sets the chart area background gradient mode.
		/// </summary>
		/// <value>The chart area background gradient mode.</value>
		public LinearGradientMode ChartAreaBackgroundGradientMode 
		{
			get
			{
				return chartAreaBackgroundGradientMode;
			}
			set
			{
				chartAreaBackgroundGradientMode = value;
			}
		}

		/// <summary>
		/// Gets or sets the width of the chart area border.
		/// </summary>
		/// <value>The width of the chart area border.</value>
		public int ChartAreaBorderWidth 
		{
			get
			{
				return chartAreaBorderWidth;
			}
			set
			{
				chartAreaBorderWidth = value;
			}
		}

		/// <summary>
		/// Gets or sets the color of the chart area border.
		/// </summary>
		/// <value>The color of the chart area border.</value>
		public Color ChartAreaBorderColor 
		{
			get
			{
				return chartAreaBorderColor;
			}
			set
			{
				chartAreaBorderColor = value;
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether legend is present.
		/// </summary>
		/// <value><c>true</c> if legend is present; otherwise, <c>false</c>.</value>
		public bool IsLegendPresent
		{
			get
			{
				return this.isLegendPresent;
			}
			set
			{
				this.isLegendPresent = value;
			}
		}
		
		/// <summary>
		/// Gets or sets the type of the legend position.
		/// </summary>
		/// <value>The type of the legend position.</value>
		public LegendPositionType LegendPositionType 
		{
			get
			{
				return legendPositionType;
			}
			set
			{
				legendPositionType = value;
			}
		}

		/// <summary>
		/// Gets or sets the legend background color.
		/// </summary>
		/// <value>The legend background color.</value>
		public Color LegendBackgroundColor 
		{
			get
			{
				return legendBackgroundColor;
			}
			set
			{
				legendBackgroundColor = value;
			}
		}

		/// <summary>
		/// Gets or sets the name of the legend font family.
		/// </summary>
		/// <value>The name of the legend font family.</value>
		public string LegendFontFamily 
		{
			get
			{
				return legendFontFamily;
			}
			set
			{
				legendFontFamily = value;
			}
		}

		/// <summary>
		/// Gets or sets the size of the legend font.
		/// </summary>
		/// <value>The size of the legend font.</value>
		public float LegendFontSize 
		{
			get
			{
				return legendFontSize;
			}
			set
			{
				legendFontSize = value;
			}
		}

		/// <summary>
		/// Gets or sets the legend font style.
		/// </summary>
		/// <value>The legend font style.</value>
		public FontStyle LegendFontStyle 
		{
			get
			{
				return legendFontStyle;
			}
			set
			{
				legendFontStyle = value;
			}
		}

		/// <summary>
		/// Gets or sets the color of the legend text.
		/// </summary>
		/// <value>The color of the legend text.</value>
		public Color LegendTextColor 
		{
			get
			{
				return legendTextColor;
			}
			set
			{
				legendTextColor = value;
			}
		}

		/// <summary>
		/// Gets or sets the width of the legend border.
		/// </summary>
		/// <value>The width of the legend border.</value>
		public int LegendBorderWidth 
		{
			get
			{
				return legendBorderWidth;
			}
			set
			{
				legendBorderWidth = value;
			}
		}

		/// <summary>
		/// Gets or sets the color of the legend border.
		/// </summary>
		/// <value>The color of the legend border.</value>
		public Color LegendBorderColor 
		{
			get
			{
				return legendBorderColor;
			}
			set
			{
				legendBorderColor = value;
			}
		}

		/// <summary>
		/// Gets or sets the name of the data point font family.
		/// </summary>
		/// <value>The name of the data point font family.</value>
		public string DataPointFontFamily 
		{
			get
			{
				return dataPointFontFamily;
			}
			set
			{
				dataPointFontFamily = value;
			}
		}

		/// <summary>
		/// Gets or sets the size of the data point font.
		/// </summary>
		/// <value>The size of the data point font.</value>
		public float DataPointFontSize 
		{
			get
			{
				return dataPointFontSize;
			}
			set
			{
				dataPointFontSize = value;
			}
		}
		
		/// <summary>
		/// Gets or sets the data point font style.
		/// </summary>
		/// <value>The data point font style.</value>
		public FontStyle DataPointFontStyle 
		{
			get
			{
				return dataPointFontStyle;
			}
			set
			{
				dataPointFontStyle = value;
			}
		}

		/// <summary>
		/// Gets or sets the color of the data point label.
		/// </summary>
		/// <value>The color of the data point label.</value>
		public Color DataPointLabelColor 
		{
			get
			{
				return dataPointLabelColor;
			}
			set
			{
				dataPointLabelColor = value;
			}
		}

		/// <summary>
		/// Gets the collection of chart series.
		/// </summary>
		/// <value>The collection of chart series.</value>
		public ArrayList ChartSeriesCollection
		{
			get
			{
				// Returns the live list, so items added directly skip the category check and mark
				// assignment in AddChartSeries.
				return this.chartSeriesArray;
			}
		}

		/// <summary>
		/// Gets the count of chart series.
		/// </summary>
		/// <value>The chart series count.</value>
		public int ChartSeriesCount
		{
			get
			{
				return this.chartSeriesArray.Count;
			}
		}

		/// <summary>
		/// Gets a value indicating whether categorized series.
		/// </summary>
		/// <value>
		/// 	<c>true</c> if categorized series; otherwise, <c>false</c>.
		/// </value>
		public bool IsChartSeriesCategorized
		{
			get
			{
				return this.isCategorizedSeries;
			}
		}

		/// <summary>
		/// We use this in order to be able to draw React charts within the same area.
		/// </summary>
		/// <value>The V gap override.</value>
		public float VGapOverride
		{
			get
			{
				return this.vGapOverride;
			}
			set
			{
				this.vGapOverride = value;
			}
		}

		/// <summary>
		/// We use this in order to be able to draw React charts in the same area.
		/// </summary>
		/// <value>The H gap override.</value>
		public float HGapOverride
		{
			get
			{
				return this.hGapOverride;
			}
			set
			{
				this.hGapOverride = value;
			}
		}
		#endregion

		#region Public methods

		/// <summary>
		/// Adds a new chart series.
		/// </summary>
		/// <param name="seriesIn">The series.</param>
		/// <param name="isCategoryIn">
		/// 	<c>true</c> if category; otherwise, <c>false</c>.
		/// </param>
		/// <returns>The index of the added series.</returns>
		/// <exception cref="System.ArgumentException"><paramref name="seriesIn"/> has a different categories number.</exception>
		public int AddChartSeries(ChartSeries seriesIn, bool isCategoryIn)
		{
			// The first series decides whether the chart is categorized and, if it is, how many
			// categories each later categorized series must have.
			if (chartSeriesArray.Count == 0)
			{
				this.isCategorizedSeries	= isCategoryIn;
				// For a non-categorized first series the count stays 0 and later series are not
				// checked.
				this.categoriesCount			= isCategorizedSeries ? seriesIn.DataPointsCount : 0;
			}
			else if (this.isCategorizedSeries)
			{
				// Only categorized series are compared; a non-categorized series may join a
				// categorized chart without a check.
				if (isCategoryIn && seriesIn.DataPointsCount != this.categoriesCount)
				{
					throw new System.ArgumentException("Number of categories does not equal to the first one inserted series.", 
						"seriesIn.DataPoints.Count");
				}
			}			

			// Setup mark if default mark setting.
			switch (chartSeriesArray.Count % 3)
			{
				case 0:
					seriesIn.MarkType = SeriesMarkType.Square;
					break;

				case 1:
					seriesIn.MarkType = SeriesMarkType.Triangle;
					break;

				case 2:
					seriesIn.MarkType = SeriesMarkType.Circle;
					break;
			}

			// ArrayList.Add returns the index, so the first series gets 0.
			return this.chartSeriesArray.Add(seriesIn);
		}	
		#endregion
	}
}
