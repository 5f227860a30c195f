using System;
using System.Drawing;

namespace Belronor.Common.Charting
{
	/// <summary>
	/// This class is used to help developers to determine the value of essential members which are
	/// difficult to be estimated exactly. 
	/// </summary>
	public class Utils
	{		
		/// <summary>
		/// The private constructor blocks instantiation, so every member is reached through the
		/// class name.
		/// </summary>
		private Utils()
		{
		}

		///	<summary>
		/// This function will autoscale font size according to different properties/text based on the 
		/// reference design. <br />
		/// Note: This function just gives a calculation for the font size, developer can set any font size
		/// even it does not follow the calculation.
		///	</summary>
		///	<param name="initFontIn"> the font which developers want to autoscale</param>
		/// <param name="realChartDimIn"> the real-time chart width (Height) which is determined at runtime </param>    
		/// <param name="typeIn"> the type which indicates what property this font belongs to</param> 
		/// <returns> the autoscaled font </returns>
		/// <exception cref="System.ArgumentException"> please see System.ArgumentException </exception>
		public static Font AutoscaleFontSizeHelper(Font initFontIn, float realChartDimIn, 
			LabelTextType typeIn)
		{
			// The input font is returned as is whenever the computed size already matches it, so
			// callers may get back the same instance they passed in.
			Font initFontLocal = initFontIn;
			float fontAutoSizedLocal = 0.0F;

			// Sizes are scaled against a reference chart dimension of 500, so a 1000-wide chart
			// with a Header ratio of 12 computes 12 * 1000 / 500 = 24 before clamping.
			float initReferenceWidthLocal				= 500;
			float minFontSizeLocal						= 0.0F;
			float maxFontSizeLocal						= 0.0F;
			float defaultReferenceWidthRatioLocal = 0.0F;

			// An unlisted type leaves all limits and the ratio at zero, which later yields a size
			// of zero.
			switch (typeIn)
			{
				case LabelTextType.Header:
				{
					minFontSizeLocal					= 12;
					maxFontSizeLocal					= 12;
					defaultReferenceWidthRatioLocal	= 12;
					// With minimum and maximum both equal to the ratio, the clamp below always
					// brings this value back to that ratio.
					fontAutoSizedLocal					= defaultReferenceWidthRatioLocal * 
						realChartDimIn / initReferenceWidthLocal;
					break;
				}

				case LabelTextType.AxisHeader:
				{
					minFontSizeLocal					= 12;
					maxFontSizeLocal					= 12;
					defaultReferenceWidthRatioLocal	= 12;
					fontAutoSizedLocal					= defaultReferenceWidthRatioLocal * 
						realChartDimIn / initReferenceWidthLocal;
					break;
				}

				case LabelTextType.AxisLabel:
				{
					minFontSizeLocal					= 10;
					maxFontSizeLocal					= 10;
					defaultReferenceWidthRatioLocal	= 10;
					fontAutoSizedLocal					= defaultReferenceWidthRatioLocal * 
						realChartDimIn / initReferenceWidthLocal;
					break;
				}

				case LabelTextType.DataLabel:
				{
					minFontSizeLocal					= 9;
					maxFontSizeLocal					= 9;
					defaultReferenceWidthRatioLocal	= 9;
					fontAutoSizedLocal					= defaultReferenceWidthRatioLocal * 
						realChartDimIn / initReferenceWidthLocal;
					break;
				}

				case LabelTextType.LegendLabel:
				{
					minFontSizeLocal					= 10;
					maxFontSizeLocal					= 10;
					defaultReferenceWidthRatioLocal	= 10;
					fontAutoSizedLocal					= defaultReferenceWidthRatioLocal * 
						realChartDimIn / initReferenceWidthLocal;
					break;
				}

				default:
				{
					break;
				}
			}

			// With min and max set equal in every listed case, the clamp pins the scaled size to
			// that single value.
			if (fontAutoSizedLocal < minFontSizeLocal)
			{
				fontAutoSizedLocal = minFontSizeLocal;
			}
			else if (fontAutoSizedLocal > maxFontSizeLocal)
			{
				fontAutoSizedLocal = maxFontSizeLocal;
			}
			 
			// This overwrites the clamped result, so the returned size never depends on
			// realChartDimIn; a Header font always comes back at 12.
			fontAutoSizedLocal = defaultReferenceWidthRatioLocal;

			// A new Font is made only when the size differs; family, style and unit are carried
			// over from the input.
			if (fontAutoSizedLocal != initFontIn.Size)
			{
				//Create a new 'modified' font from the existing one on demand
				initFontLocal = new Font(initFontIn.FontFamily, fontAutoSizedLocal, 
					initFontIn.Style, initFontIn.Unit);
			}
			return initFontLocal;
		}

		// A static instance of random object to generate colors using random.
		private static Random colorRandom = new Random();
		/// <summary>
		/// Helper function to generate color.
		/// </summary>
		/// <returns> the generated color </returns>
		public static Color AutogenerateColorHelper()
		{
			Color retColorLocal = Color.Black;

			// Random.Next takes an exclusive upper bound, so each channel falls between 0 and 254
			// and never reaches 255.
			int redLocal = colorRandom.Next(0, 255);
			int greenLocal = colorRandom.Next(0, 255);
			int blueLocal = colorRandom.Next(0, 255);
			// FromArgb with three components gives a fully opaque colour.
			retColorLocal = Color.FromArgb(redLocal, greenLocal, blueLocal);

			return retColorLocal;
		}

		/// <summary>
		/// Gets default chart settings for Column chart.
		/// </summary>
		/// <returns> chart settings </returns>
		public static OrthogonalChartSettings GetDefaultSettingsForColumnChart() 
		{			
			// The column chart uses categories on X and values on Y; the bar chart below swaps
			// these types.
			OrthogonalChartSettings colChartSettingsLocal = null;

			CategoriesAxisSettings xAxisSettingsLocal = new CategoriesAxisSettings();

			// Each axis gets its own ChartLabel, so the two axes do not share one label object.
			xAxisSettingsLocal.Label = new ChartLabel("");
			xAxisSettingsLocal.Label.HorizontalAlign = LabelHorizontalAlign.Center;
			xAxisSettingsLocal.Label.VerticalAlign = LabelVerticalAlign.Middle;
			xAxisSettingsLocal.Label.FontFamily = "Tahoma";
			xAxisSettingsLocal.Label.FontSize = 10F;
			xAxisSettingsLocal.Label.FontStyle = FontStyle.Bold;
			// Only the categories axis sets tick label orientation here; the values axis keeps the
			// base default, which is also Horizontal.
			xAxisSettingsLocal.TicksLabelsOrientationType = TicksLabelsOrientationType.Horizontal;

			ValuesAxisSettings yAxisSettingsLocal = new ValuesAxisSettings();

			yAxisSettingsLocal.Label = new ChartLabel("");
			yAxisSettingsLocal.Label.HorizontalAlign = LabelHorizontalAlign.Center;
			yAxisSettingsLocal.Label.VerticalAlign = LabelVerticalAlign.Middle;
			yAxisSettingsLocal.Label.FontFamily = "Tahoma";
			yAxisSettingsLocal.Label.FontSize = 10F;
			yAxisSettingsLocal.Label.FontStyle = FontStyle.Bold;

			colChartSettingsLocal = new OrthogonalChartSettings();
			colChartSettingsLocal.XAxisSettings = xAxisSettingsLocal;
			colChartSettingsLocal.YAxisSettings = yAxisSettingsLocal;

			return colChartSettingsLocal;
		}

		/// <summary>
		/// Gets default chart settings for Bar chart.
		/// </summary>
		/// <returns> chart settings </returns>
		public static OrthogonalChartSettings GetDefaultSettingsForBarChart() 
		{
			OrthogonalChartSettings barChartSettingsLocal = null;

			// In a bar chart the values run along X, so X gets ValuesAxisSettings and Y gets
			// CategoriesAxisSettings.
			ValuesAxisSettings xAxisSettingsLocal = new ValuesAxisSettings();

			// The four-argument constructor already passes the alignment, and the next two lines
			// set the same values again.
			xAxisSettingsLocal.Label = new ChartLabel("", Color.Black, 
				LabelHorizontalAlign.Center, LabelVerticalAlign.Middle);
			xAxisSettingsLocal.Label.HorizontalAlign = LabelHorizontalAlign.Center;
			xAxisSettingsLocal.Label.VerticalAlign = LabelVerticalAlign.Middle;
			xAxisSettingsLocal.Label.FontFamily = "Tahoma";
			xAxisSettingsLocal.Label.FontSize = 10F;
			xAxisSettingsLocal.Label.FontStyle = FontStyle.Bold;

			CategoriesAxisSettings yAxisSettingsLocal = new CategoriesAxisSettings();

			yAxisSettingsLocal.Label = new ChartLabel("");
			yAxisSettingsLocal.Label.HorizontalAlign = LabelHorizontalAlign.Center;
			yAxisSettingsLocal.Label.VerticalAlign = LabelVerticalAlign.Middle;
			yAxisSettingsLocal.Label.FontFamily = "Tahoma";
			yAxisSettingsLocal.Label.FontSize = 10F;
			yAxisSettingsLocal.Label.FontStyle = FontStyle.Bold;
			yAxisSettingsLocal.TicksLabelsOrientationType = TicksLabelsOrientationType.Horizontal;

			barChartSettingsLocal = new OrthogonalChartSettings();
			barChartSettingsLocal.XAxisSettings = xAxisSettingsLocal;
			barChartSettingsLocal.YAxisSettings = yAxisSettingsLocal;

			return barChartSettingsLocal;
		}
		
		/// <summary>
		/// Gets default chart settings for XY chart.
		/// </summary>
		/// <returns> chart settings </returns>
		public static XYChartSettings GetDefaultSettingsForXYChart() 
		{			
			XYChartSettings xyChartSettingsLocal = null;

			// An XY chart plots values on both axes, so neither axis is a categories axis.
			ValuesAxisSettings xAxisSettingsLocal = new ValuesAxisSettings();

			xAxisSettingsLocal.Label = new ChartLabel("");
			xAxisSettingsLocal.Label.HorizontalAlign = LabelHorizontalAlign.Center;
			xAxisSettingsLocal.Label.VerticalAlign = LabelVerticalAlign.Middle;
			xAxisSettingsLocal.Label.FontFamily = "Tahoma";
			xAxisSettingsLocal.Label.FontSize = 10F;
			xAxisSettingsLocal.Label.FontStyle = FontStyle.Bold;
			xAxisSettingsLocal.TicksLabelsOrientationType = TicksLabelsOrientationType.Horizontal;

			ValuesAxisSettings yAxisSettingsLocal = new ValuesAxisSettings();

			yAxisSettingsLocal.Label = new ChartLabel("");
			yAxisSettingsLocal.Label.HorizontalAlign = LabelHorizontalAlign.Center;
			yAxisSettingsLocal.Label.VerticalAlign = LabelVerticalAlign.Middle;
			yAxisSettingsLocal.Label.FontFamily = "Tahoma";
			yAxisSettingsLocal.Label.FontSize = 10F;
			yAxisSettingsLocal.Label.FontStyle = FontStyle.Bold;

			xyChartSettingsLocal = new XYChartSettings();
			xyChartSettingsLocal.XAxisSettings = xAxisSettingsLocal;
			xyChartSettingsLocal.YAxisSettings = yAxisSettingsLocal;
			// This matches the field default in XYChartSettings; the line is kept so the chosen
			// default is visible here.
			xyChartSettingsLocal.XYChartType = LineChartType.StraightLinesWithMarkers;

			return xyChartSettingsLocal;
		}
		
		/// <summary>
		/// Gets default chart settings for Line chart.
		/// </summary>
		/// <returns> chart settings </returns>
		public static LineChartSettings GetDefaultSettingsForLineChart() 
		{		
			LineChartSettings lineChartSettingsLocal = null;

			CategoriesAxisSettings xAxisSettingsLocal = new CategoriesAxisSettings();

			xAxisSettingsLocal.Label = new ChartLabel("");
			xAxisSettingsLocal.Label.HorizontalAlign = LabelHorizontalAlign.Center;
			xAxisSettingsLocal.Label.VerticalAlign = LabelVerticalAlign.Middle;
			xAxisSettingsLocal.Label.FontFamily = "Tahoma";
			xAxisSettingsLocal.Label.FontSize = 10F;
			xAxisSettingsLocal.Label.FontStyle = FontStyle.Bold;
			xAxisSettingsLocal.TicksLabelsOrientationType = TicksLabelsOrientationType.Horizontal;

			ValuesAxisSettings yAxisSettingsLocal = new ValuesAxisSettings();

			yAxisSettingsLocal.Label = new ChartLabel("");
			yAxisSettingsLocal.Label.HorizontalAlign = LabelHorizontalAlign.Center;
			yAxisSettingsLocal.Label.VerticalAlign = LabelVerticalAlign.Middle;
			yAxisSettingsLocal.Label.FontFamily = "Tahoma";
			yAxisSettingsLocal.Label.FontSize = 10F;
			yAxisSettingsLocal.Label.FontStyle = FontStyle.Bold;

			lineChartSettingsLocal = new LineChartSettings();
			lineChartSettingsLocal.XAxisSettings = xAxisSettingsLocal;
			lineChartSettingsLocal.YAxisSettings = yAxisSettingsLocal;
			// This matches the field default in LineChartSettings.
			lineChartSettingsLocal.LineChartType = LineChartType.StraightLinesWithMarkers;

			return lineChartSettingsLocal;
		}

		/// <summary>
		/// Gets default chart settings for Pie chart.
		/// </summary>
		/// <returns> chart settings </returns>
		public static PieChartSettings GetDefaultSettingsForPieChart() 
		{			
			PieChartSettings PieChartSettingsLocal = null;
			PieChartSettingsLocal = new PieChartSettings();
			// The Is3D setter also resets Depth3D to 0 and WToHScale to 1.
			PieChartSettingsLocal.Is3D = false;

			return PieChartSettingsLocal;
		}

		/// <summary>
		/// Gets default chart settings for 3D Pie chart.
		/// </summary>
		/// <returns> chart settings </returns>
		public static PieChartSettings GetDefaultSettingsFor3DPieChart() 
		{			
			PieChartSettings PieChartSettingsLocal = null;
			PieChartSettingsLocal = new PieChartSettings();
			// Setting Is3D first applies depth 40 and scale 0.4; the two lines after it then
			// override those values, and the order matters.
			PieChartSettingsLocal.Is3D = true;
			PieChartSettingsLocal.Depth3D = 40;
			// 0.45 lies inside the 0.3 to 1.0 range the WToHScale setter enforces, so no exception
			// is thrown.
			PieChartSettingsLocal.WToHScale = (float)0.45;

			return PieChartSettingsLocal;
		}
	}

}
