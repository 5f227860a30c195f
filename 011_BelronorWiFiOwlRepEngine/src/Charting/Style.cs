/*
 * Holds the shared look of the charts: fonts and sizes for data labels, legend, title, axis labels
 * and tick labels, the border and background colours, bar dimensions, grid line colour and the
 * default series palette. The consts are fixed at compile time, while the Color fields are static
 * and can be reassigned at run time, which changes them for every later reader.
 */
using System.Drawing;

namespace Belronor.WiFiOwl.RepEngine.Charting
{
	internal class Style
	{
	    public const string DataLabelsFontFamily = "Tahoma";
		public const int DataLabelsFontSize = 7;
        public static Color DataLabelsColor = Color.Navy;
        public const int ChartBorderWidth = 1;
        /// <summary>
        /// Border and grid lines use the same light gray, RGB 238, 238, 238.
        /// </summary>
        public static Color ChartBorderColor = Color.FromArgb( 238, 238, 238 );
	    public static Color ChartBkColor = Color.White;
        public const int LegendFontSize = 8;
        public const string LegendFontFamily = "Tahoma";
	    public const int TitleFontSize = 9;
	    public const string TitleFontFamily = "Verdana";
	    public static Color TitleFontColor = Color.Navy;
	    public const string AxisLabelFontFamily = "Verdana";
	    public const int AxisLabelFontSize = 8;
	    public const string TicksLabelsFontFamily = "Tahoma";
	    public const int TickLabelsFontSize = 7;
	    public const int BarWidth = 40;
	    public const int BarHeight = 15;
	    public const int LegendItemHeight = 0;
	    public const int LegendConst = 0;
        /// <summary>
        /// Holds twelve colours in a fixed order, so an index of 12 or more is out of range unless
        /// the caller wraps it.
        /// </summary>
        public static Color[] DefaultColors = new Color[] {
                                                              Color.DodgerBlue,
                                                              Color.LimeGreen,
                                                              Color.DarkGoldenrod,
                                                              Color.Salmon,
                                                              Color.SaddleBrown,
                                                              Color.DarkOrange,
                                                              Color.MediumBlue,
                                                              Color.Gold,
                                                              Color.DarkGreen,
                                                              Color.DeepPink,
                                                              Color.Peru,
                                                              Color.Khaki
                                                          };
        public static Color GridLinesColor = Color.FromArgb( 238, 238, 238 );
    } // Style
} // namespace
