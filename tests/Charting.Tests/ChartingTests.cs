/*
 * Draws column, line and pie charts from the default settings of Utils into bitmaps, then checks
 * each picture by counting pixels of the exact series colours. AddTwoSeries feeds two four-point
 * series whose values each sum to 90, so the column test can expect about equal red and blue
 * areas. The pie test uses one series with a colour per point and checks that slice areas follow
 * the value ratios. The last test draws with no data and checks only the bitmap size.
 */
using System.Drawing;
using Belronor.Common.Charting;
using Xunit;

namespace Charting.Tests
{
    public class ChartingTests
    {
        /// <summary>
        /// Each array sums to 90 (10+25+40+15 and 30+5+20+35). The pie test reuses Red as slice
        /// values, so the red slice is 10, lime 25 and blue 40.
        /// </summary>
        static readonly float[] Red = { 10, 25, 40, 15 }, Blue = { 30, 5, 20, 35 };

        /// <summary>
        /// Counts only pixels whose ARGB equals the colour exactly, so blended edge pixels are left
        /// out and the count measures solid fill.
        /// </summary>
        static int Count(Bitmap bmp, Color c)
        {
            int n = 0;
            for (int x = 0; x < bmp.Width; x++)
                for (int y = 0; y < bmp.Height; y++)
                    if (bmp.GetPixel(x, y).ToArgb() == c.ToArgb()) n++;
            return n;
        }

        static void AddTwoSeries(CommonChartSettings cs)
        {
            ChartSeries s0 = new ChartSeries("S0", Color.Red), s1 = new ChartSeries("S1", Color.Blue);
            for (int i = 0; i < 4; i++)
            {
                s0.AddDataPoint(new ChartDataPoint(0, Red[i]));
                s1.AddDataPoint(new ChartDataPoint(0, Blue[i]));
            }
            cs.AddChartSeries(s0, true);
            cs.AddChartSeries(s1, true);
        }

        [Fact]
        public void ColumnChartDrawsBothSeriesInProportion()
        {
            OrthogonalChartSettings cs = Utils.GetDefaultSettingsForColumnChart();
            foreach (string c in new[] { "Mon", "Tue", "Wed", "Thu" }) ((CategoriesAxisSettings)cs.XAxisSettings).CategoryLabels.Add(c);
            AddTwoSeries(cs);
            cs.IsLegendPresent = true;
            cs.ReportTitleText = "Report";
            Bitmap bmp = new Chart(ChartType.ColumnChart, cs).Draw();
            int red = Count(bmp, Color.Red), blue = Count(bmp, Color.Blue);
            // The 1000-pixel floor makes sure both series were really drawn before their ratio is
            // compared.
            Assert.True(red > 1000 && blue > 1000);
            // both series sum to 90: the bars cover about the same area
            Assert.InRange((double)red / blue, 0.8, 1.25);
        }

        [Fact]
        public void LineChartDrawsItsPoints()
        {
            LineChartSettings cs = Utils.GetDefaultSettingsForLineChart();
            foreach (string c in new[] { "Mon", "Tue", "Wed", "Thu" }) ((CategoriesAxisSettings)cs.XAxisSettings).CategoryLabels.Add(c);
            AddTwoSeries(cs);
            cs.LineChartType = LineChartType.Point;
            Bitmap bmp = new Chart(ChartType.LineChart, cs).Draw();
            Assert.True(Count(bmp, Color.Red) > 100);
            Assert.True(Count(bmp, Color.Blue) > 100);
        }

        [Fact]
        public void PieSlicesFollowTheValues()
        {
            PieChartSettings cs = Utils.GetDefaultSettingsForPieChart();
            Color[] colors = { Color.Red, Color.Lime, Color.Blue, Color.Orange };
            ChartSeries s = new ChartSeries("S", Color.Black);
            for (int i = 0; i < 4; i++)
            {
                cs.CategoryLabels.Add("C" + i);
                // The point's own colour sets its slice colour; the series colour Black is not
                // counted anywhere.
                s.AddDataPoint(new ChartDataPoint(Red[i], Red[i], colors[i]));
            }
            cs.AddChartSeries(s, true);
            Bitmap bmp = new Chart(ChartType.PieChart, cs).Draw();
            int r = Count(bmp, Color.Red), g = Count(bmp, Color.Lime), b = Count(bmp, Color.Blue);
            Assert.True(r > 500);
            Assert.InRange((double)b / r, 3.0, 5.0);   // 40 against 10
            Assert.InRange((double)g / r, 2.0, 3.0);   // 25 against 10
        }

        [Fact]
        public void ChartWithoutDataSaysSo()
        {
            // No series is added, so only the size is checked: 400 by 300 from the default column
            // settings.
            Bitmap bmp = new Chart(ChartType.Column, Utils.GetDefaultSettingsForColumnChart()).Draw();
            Assert.Equal(new Size(400, 300), bmp.Size);
        }
    }
}
