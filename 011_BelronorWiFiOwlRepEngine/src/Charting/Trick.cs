/*
 * Helper calculations for value-axis charts: finding the maximum the axis will show, rounding it
 * to a readable step, and estimating label widths and bar lengths in points for gap sizing.
 */
using System;
using Belronor.Common.Charting;
using Belronor.WiFiOwl.RepEngine.Dataset;
using Belronor.WiFiOwl.RepEngine.Layout;
using Belronor.WiFiOwl.RepEngine.Values;
using Belronor.WiFiOwl.RepEngine.Templates.Parameters;
using Log = Belronor.WiFiOwl.CommonTools.Log;
using LogLevel = Belronor.WiFiOwl.CommonTools.LogLevel;

namespace Belronor.WiFiOwl.RepEngine.Charting
{
	class Trick
	{

		//	This is a trick for setting custom max value for charts with
		//	values axis. It helps to recalculate max value for chart accordingly 
		//	with data from database
		public static float getMaxValueForValuesAxis( CommonChartSettings csets, ValuesAxisSettings vas )
		{
			// With autoscaling, takes the largest series maximum, starting from 1 so all-zero data
			// still gives at least 1, then rounds it up. Otherwise the configured MaxValue is
			// returned.
			if(vas.IsAutoScaleMaxValue)
			{
				float max = 1;
				foreach(ChartSeries cs in csets.ChartSeriesCollection)
				{
					max = max > cs.MaximumValueY ? max: cs.MaximumValueY;
				}
				return AutoscaleValueHelper( max, true);
			}
			return vas.MaxValue;
		}

		private static float AutoscaleValueHelper( float valueIn, bool isMaxIn )
		{
			if(valueIn == 0)
				return valueIn;

			// The decimal exponent of the value, e.g. 347 gives 2.
			int xPowerTen = (int)(Math.Floor( Math.Log10( Math.Abs(valueIn) ) ));

			float[] arrMaxValue = new float[] { 0.1f, 0.2f,0.3f,0.4f,0.5f,0.6f,0.7f,0.8f,0.9f,1.0f,1.5f,2.0f,
												2.5f,3,3.5f,4,4.5f,5,5.5f,6,6.5f,7,7.5f,8,8.5f,9,9.5f,10};
			for(int i=0; i< arrMaxValue.Length; i++) 
			{
				// Scales the steps to the value's magnitude; with exponent 2 they run from 10 to
				// 1000.
				arrMaxValue[i] = (float)( arrMaxValue[i]* Math.Pow(10, xPowerTen));
			}

			float maxValue = Math.Abs(valueIn);
			
			int index = 0;
			for(int i = 0; i < arrMaxValue.Length; i++) 
			{
				if(isMaxIn)
				{
					if(valueIn >= 0)
					{
						// For a positive maximum, picks the first step at or above the value, e.g.
						// 347 gives 350.
						if(arrMaxValue[i] >= maxValue)
						{
							index = i;
							break;
						}
					}
					else 
					{
						if(arrMaxValue[i] > maxValue)
						{
							index = i - 1;
							break;
						}
					}
				}
				else 
				{
					if(valueIn >= 0)
					{
						if(arrMaxValue[i] > maxValue)
						{
							index = i-1;
							break;
						}
					}
					else 
					{
						if(arrMaxValue[i] >= maxValue)
						{
							index = i;
							break;
						}
					}
				}
				
			}

			float fResult = arrMaxValue[index];
			fResult *= valueIn >= 0 ? 1 : -1;
			return fResult;
	
		}
	
		public static int getLabelWidth(string label)
		{
			if(Utils.Str.isEmpty(label))
				return 0;
			
			// Four points per character plus padding, e.g. "12.35" gives 22 and a 12-character
			// label gives 54.
			return label.Length*4 + (label.Length > 10 ? 6:2);
		}

		public static int detDeltaInPoints( OrthogonalChartSettings ocs, float percent, bool isVertical)
		{	
			// Scales a share of the axis to a span of 200 points horizontally or 150 vertically,
			// e.g. 0.5 horizontal gives 100.
			return System.Convert.ToInt32((isVertical ? 150 : 200) * percent) ;
		}
	}
}
