using System;
using System.Collections;

namespace Belronor.Common.Charting
{
	/// <summary>
	/// This class is used to control the settings on Values Axis.
	/// </summary>
	[Serializable]
	public class ValuesAxisSettings : AxisSettingsBase
	{	
		#region Fields

		/// <summary>
		/// With an auto flag true, the matching fixed value beside it is taken as not in use.
		/// </summary>
		bool isAutoScaleMinValue		= true;
		float minValue					= 0;

		bool isAutoScaleMaxValue		= true;
		float maxValue					= 0;

		bool isAutoScaleMajorScale		= true;
		float majorScale				= 0;	

		bool isAutoScaleMinorScale		= true;
		float minorScale				= 0;
		
		// ticksNumber = (max - min)/majorTickScale + 1
		int majorTicksNumber			= 1;

		ArrayList customValuesLabels	= new ArrayList();

		#endregion

		#region Public members

		/// <summary>
		/// Gets or sets a value indicating whether [is auto scale min value].
		/// </summary>
		/// <value><c>true</c> if [is auto scale min value]; otherwise, <c>false</c>.</value>
		public bool IsAutoScaleMinValue
		{
			get
			{
				return this.isAutoScaleMinValue;
			}
			set
			{
				this.isAutoScaleMinValue = value;
			}
		}

		/// <summary>
		/// Gets or sets the min value.
		/// </summary>
		/// <value>The min value.</value>
		public float MinValue
		{
			get
			{
				return this.minValue;
			}
			set
			{
				this.minValue = value;
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether [is auto scale max value].
		/// </summary>
		/// <value><c>true</c> if [is auto scale max value]; otherwise, <c>false</c>.</value>
		public bool IsAutoScaleMaxValue
		{
			get
			{
				return this.isAutoScaleMaxValue;
			}
			set
			{
				this.isAutoScaleMaxValue = value;
			}
		}

		/// <summary>
		/// Gets or sets the max value.
		/// </summary>
		/// <value>The max value.</value>
		public float MaxValue
		{
			get
			{
				return this.maxValue;
			}
			set
			{
				this.maxValue = value;
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether [is auto scale major scale].
		/// </summary>
		/// <value>
		/// 	<c>true</c> if [is auto scale major scale]; otherwise, <c>false</c>.
		/// </value>
		public bool IsAutoScaleMajorScale
		{
			get
			{
				return this.isAutoScaleMajorScale;
			}
			set
			{
				this.isAutoScaleMajorScale = value;
			}
		}

		/// <summary>
		/// Gets or sets the major scale.
		/// </summary>
		/// <value>The major scale.</value>
		public float MajorScale
		{
			get
			{
				return this.majorScale;
			}
			set
			{
				this.majorScale = value;
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether [is auto scale minor scale].
		/// </summary>
		/// <value>
		/// 	<c>true</c> if [is auto scale minor scale]; otherwise, <c>false</c>.
		/// </value>
		public bool IsAutoScaleMinorScale
		{
			get
			{
				return this.isAutoScaleMinorScale;
			}
			set
			{
				this.isAutoScaleMinorScale = value;
			}
		}

		/// <summary>
		/// Gets or sets the minor scale.
		/// </summary>
		/// <value>The minor scale.</value>
		public float MinorScale
		{
			get
			{
				return this.minorScale;
			}
			set
			{
				this.minorScale = value;
			}
		}

		/// <summary>
		/// Gets or sets the major ticks number.
		/// </summary>
		/// <value>The major ticks number.</value>
		public int MajorTicksNumber
		{
			get
			{
				return this.majorTicksNumber;
			}
			set
			{
				// No check ties this to min, max and major scale; a range of 0 to 100 with major
				// scale 20 gives (100 - 0) / 20 + 1 = 6 ticks.
				this.majorTicksNumber = value;
			}
		}

		/// <summary>
		/// Gets or sets the custom values labels.
		/// </summary>
		/// <value>The custom values labels.</value>
		public ArrayList CustomValuesLabels
		{
			get
			{
				return this.customValuesLabels;
			}
			set
			{
				// The reference is stored directly; null is allowed.
				this.customValuesLabels = value;
			}
		}
		#endregion
	}
}
