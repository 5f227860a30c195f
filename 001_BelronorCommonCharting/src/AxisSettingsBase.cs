using System;
using System.Drawing;

namespace Belronor.Common.Charting
{
	/// <summary>
	/// This class is used to control the settings on both Categories axis and Values axis.
	/// </summary>
	[Serializable]
	public class AxisSettingsBase
	{		
		#region Fields

		/// <summary>
		/// The label starts as null; the default settings helpers in Utils assign one.
		/// </summary>
		private ChartLabel label;
		
		private bool isLabelVisible				= true;
		private bool isVisible						= true;
		private bool isMajorGridEnabled			= true;
		private bool isMinorGridEnabled			= false;

		private int majorTicksLength				= 10;
		private int minorTicksLength				= 5;

		private TicksPositionType majorTicksPositionType				= TicksPositionType.Cross;
		private TicksPositionType minorTicksPositionType				= TicksPositionType.None;
		private TicksLabelsPositionType ticksLabelsPositionType		= TicksLabelsPositionType.Low;		
		private TicksLabelsOrientationType ticksLabelsOrientationType = TicksLabelsOrientationType.Horizontal;
		private float maxTicksLabelsWidth			= 70;
		/// <summary>
		/// The angle is used with TicksLabelsOrientationType.Angle; the setter keeps it within -90
		/// to 90.
		/// </summary>
		private int ticksLabelsOrientationAngle	= -45;

		private AxisCrossValueType anotherAxisCrossValueType  = AxisCrossValueType.Value;
		/// <summary>
		/// Used when AnotherAxisCrossValueType is Value, which is the default.
		/// </summary>
		private float anotherAxisCrossValue				    = 0;
		
		private Color color					    = Color.Black;
		private Color ticksColor				 = Color.Black;
		private Color ticksLabelsColor		 = Color.Black;
		
		private string ticksLabelsFontFamily = "Tahoma";
		private float ticksLabelsFontSize    = 10;
		private FontStyle ticksLabelsFontStyle = FontStyle.Regular;

		private bool isReverseOrder = false;

		#endregion
		
		#region Constructors and Destructor

		/// <summary>
		/// Initializes a new instance of the <see cref="AxisSettingsBase"/> class.
		/// </summary>
		protected AxisSettingsBase(){}

		#endregion

		#region Public members
		/// <summary>
		/// Gets or sets a value indicating whether [axis is label visible].
		/// </summary>
		/// <value><c>true</c> if [is label visible]; otherwise, <c>false</c>.</value>
		public bool IsLabelVisible
		{
			get
			{
				return this.isLabelVisible;
			}
			set
			{
				this.isLabelVisible = value;
			}
		}

		/// <summary>
		/// Gets or sets the label.
		/// </summary>
		/// <value>The label.</value>
		public ChartLabel Label
		{
			get
			{
				return this.label;
			}
			set
			{
				this.label = value;
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether [axis is visible].
		/// </summary>
		/// <value>
		/// 	<c>true</c> if [axis is visible]; otherwise, <c>false</c>.
		/// </value>
		public bool IsVisible
		{
			get
			{
				return this.isVisible;
			}
			set
			{
				this.isVisible = value;
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether [major grid is enabled].
		/// </summary>
		/// <value>
		/// 	<c>true</c> if [major grid is enabled]; otherwise, <c>false</c>.
		/// </value>
		public bool IsMajorGridEnabled
		{
			get
			{
				return this.isMajorGridEnabled;
			}
			set
			{
				this.isMajorGridEnabled = value;
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether [minor grid is enabled].
		/// </summary>
		/// <value>
		/// 	<c>true</c> if [minor grid is enabled]; otherwise, <c>false</c>.
		/// </value>
		public bool IsMinorGridEnabled
		{
			get
			{
				return this.isMinorGridEnabled;
			}
			set
			{
				this.isMinorGridEnabled = value;
			}
		}

		/// <summary>
		/// Gets or sets the length of the major ticks.
		/// </summary>
		/// <value>The length of the major ticks.</value>
		public int MajorTicksLength
		{
			get
			{
				return this.majorTicksLength;
			}
			set
			{
				this.majorTicksLength = value;
			}
		}
		
		/// <summary>
		/// Gets or sets the length of the minor ticks.
		/// </summary>
		/// <value>The length of the minor ticks.</value>
		public int MinorTicksLength
		{
			get
			{
				return this.minorTicksLength;
			}
			set
			{
				this.minorTicksLength = value;
			}
		}

		/// <summary>
		/// Gets or sets the type of the major ticks position.
		/// </summary>
		/// <value>The type of the major ticks position.</value>
		public TicksPositionType MajorTicksPositionType
		{
			get
			{
				return this.majorTicksPositionType;
			}
			set
			{
				this.majorTicksPositionType = value;
			}
		}

		/// <summary>
		/// Gets or sets the type of the minor ticks position.
		/// </summary>
		/// <value>The type of the minor ticks position.</value>
		public TicksPositionType MinorTicksPositionType
		{
			get
			{
				return this.minorTicksPositionType;
			}
			set
			{
				this.minorTicksPositionType = value;
			}
		}

		/// <summary>
		/// Gets or sets the type of the ticks labels position.
		/// </summary>
		/// <value>The type of the ticks labels position.</value>
		public TicksLabelsPositionType TicksLabelsPositionType
		{
			get
			{
				return this.ticksLabelsPositionType;
			}
			set
			{
				this.ticksLabelsPositionType = value;
			}
		}

		/// <summary>
		/// Gets or sets the type of the ticks labels orientation.
		/// </summary>
		/// <value>The type of the ticks labels orientation.</value>
		public TicksLabelsOrientationType TicksLabelsOrientationType
		{
			get
			{
				return this.ticksLabelsOrientationType;
			}
			set
			{
				this.ticksLabelsOrientationType = value;
			}
		}

		/// <summary>
		/// Gets or sets the max width of the ticks labels.
		/// </summary>
		/// <value>The max width of the ticks labels.</value>
		public float MaxTicksLabelsWidth
		{
			get
			{
				return this.maxTicksLabelsWidth;
			}
			set
			{
				this.maxTicksLabelsWidth = value;
			}
		}

		/// <summary>
		/// Gets or sets the ticks labels orientation angle.
		/// </summary>
		/// <value>
		/// The ticks labels orientation angle.
		/// </value>
		public int TicksLabelsOrientationAngle
		{
			get
			{
				return this.ticksLabelsOrientationAngle;
			}
			set
			{
				// Values outside -90 to 90 fall back to -45 silently instead of throwing; -120 is
				// stored as -45.
				if(value >= -90 && value <= 90)
				{
					this.ticksLabelsOrientationAngle = value;
				}
				else
				{
					this.ticksLabelsOrientationAngle = -45;
				}
			}
		}

		/// <summary>
		/// Gets or sets the type of the another axis cross value.
		/// </summary>
		/// <value>The type of the another axis cross value.</value>
		public AxisCrossValueType AnotherAxisCrossValueType 
		{
			get
			{
				return this.anotherAxisCrossValueType;
			}
			set
			{
				this.anotherAxisCrossValueType = value;
			}
		}

		/// <summary>
		/// Gets or sets the another axis cross value.
		/// </summary>
		/// <value>The another axis cross value.</value>
		public float AnotherAxisCrossValue
		{
			get
			{
				return this.anotherAxisCrossValue;
			}
			set
			{
				this.anotherAxisCrossValue = value;
			}
		}

		/// <summary>
		/// Gets or sets the color of the axis.
		/// </summary>
		/// <value>The color of the axis.</value>
		public Color AxisColor
		{
			get
			{
				return this.color;
			}
			set
			{
				this.color = value;
			}
		}
		
		/// <summary>
		/// Gets or sets the color of the ticks.
		/// </summary>
		/// <value>The color of the ticks.</value>
		public Color TicksColor
		{
			get
			{
				return this.ticksColor;
			}
			set
			{
				this.ticksColor = value;
			}
		}

		/// <summary>
		/// Gets or sets the color of the ticks labels.
		/// </summary>
		/// <value>The color of the ticks labels.</value>
		public Color TicksLabelsColor
		{
			get
			{
				return this.ticksLabelsColor;
			}
			set
			{
				this.ticksLabelsColor = value;
			}
		}

		/// <summary>
		/// Gets or sets the name of the ticks labels font family.
		/// </summary>
		/// <value>The name of the ticks labels font family.</value>
		public string TicksLabelsFontFamily
		{
			get
			{
				return this.ticksLabelsFontFamily;
			}
			set
			{
				this.ticksLabelsFontFamily = value;
			}
		}

		/// <summary>
		/// Gets or sets the size of the ticks labels font.
		/// </summary>
		/// <value>The size of the ticks labels font.</value>
		public float TicksLabelsFontSize
		{
			get
			{
				return this.ticksLabelsFontSize;
			}
			set
			{
				this.ticksLabelsFontSize = value;
			}
		}
		
		/// <summary>
		/// Gets or sets the ticks labels font style.
		/// </summary>
		/// <value>The ticks labels font style.</value>
		public FontStyle TicksLabelsFontStyle
		{
			get
			{
				return this.ticksLabelsFontStyle;
			}
			set
			{
				this.ticksLabelsFontStyle = value;
			}
		}

		/// <summary> 
		/// Gets or sets a value indicating whether [axis is reverse order]. 
		/// </summary>	
		/// <value><c>true</c> if [is reserve order]; otherwise, <c>false</c>.</value>
		public bool IsReverseOrder
		{
			get
			{
				return this.isReverseOrder;
			}
			set
			{
				this.isReverseOrder = value;
			}
		}
		#endregion	
	}
}
