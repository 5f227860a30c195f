using System;
using System.Collections;
using System.Drawing;

namespace Belronor.Common.Charting
{
	/// <summary>
	/// This class is used to control the settings on Pie chart (Pie, Doughnut).
	/// </summary>
	[Serializable]
	public class PieChartSettings : CommonChartSettings
	{
		#region Fields

		private bool isShowLeaderLines			= false;
		private bool is3D							= false;
		private int depth3D						= 0;
		private float w2hScale					= 1.0F;
		private float fixedIndent				= 0;
		private bool drawLiderLine				= false;
		private Color drawLiderLineColor		= Color.Gray;
		private ArrayList categoryLabels		= new ArrayList();

		#endregion

		#region Public members

		/// <summary>
		/// Gets or sets a value indicating whether [show leader lines].
		/// </summary>
		/// <value>
		/// 	<c>true</c> if [show leader lines]; otherwise, <c>false</c>.
		/// </value>
		public bool IsShowLeaderLines
		{
			get
			{
				return isShowLeaderLines;
			}
			set
			{
				isShowLeaderLines = value;
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether this instance is 3D.
		/// </summary>
		/// <value><c>true</c> if this instance is 3D; otherwise, <c>false</c>.</value>
		public bool Is3D
		{
			get
			{
				return this.is3D;
			}
			set
			{
				// Turning 3D on or off also resets depth and scale, so set Depth3D and WToHScale
				// after Is3D, never before.
				is3D = value;

				if (!this.is3D)
				{
					this.Depth3D			= 0;
					this.WToHScale		= 1;
				}
				else
				{
					this.Depth3D			= 40;
					// 0.4 falls within the 0.3 to 1.0 range, so this assignment does not throw.
					this.WToHScale		= (float)0.4;
				}
			}
		}

		/// <summary>
		/// Gets or sets the depth3 D.
		/// </summary>
		/// <value>The depth3 D.</value>
		public int Depth3D 
		{
			get
			{
				return this.depth3D;
			}
			set
			{
				depth3D = value;
			}
		}

		/// <summary>
		/// Gets or sets the width to height scale.
		/// </summary>
		/// <value>The width to height scale.</value>
		/// <exception cref="System.ArgumentException">The height scale value is beyond allowed zone</exception>
		public float WToHScale
		{
			get
			{
				return this.w2hScale;
			}
			set
			{
				// The value is stored before the check, so an out-of-range value stays in the
				// field even though the setter throws.
				this.w2hScale = value;

				// The allowed range is inclusive: 0.3 and 1.0 pass, while 0.29 and 1.01 throw.
				if (this.w2hScale < 0.3 || this.w2hScale > 1 )
				{
					throw new ArgumentException("Scale must be between 0.3 and 1.0.", "WToHScale");
				}
			}
		}

		/// <summary>
		/// Gets or sets the category labels.
		/// </summary>
		/// <value>The category labels.</value>
		public ArrayList CategoryLabels
		{
			get
			{
				return this.categoryLabels;
			}
			set
			{
				this.categoryLabels = value;
			}
		}

		/// <summary>
		/// We use this, for Pseudo-Donut charts (internal chart), where we may need to apply
		/// content specific indentations.
		/// </summary>
		/// <value>The fixed indent.</value>
		public float FixedIndent
		{
			get
			{
				return this.fixedIndent;
			}
			set
			{
				this.fixedIndent = value;
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether to draw lider line.
		/// </summary>
		/// <value>
		/// 	<c>true</c> if draw lider line; otherwise, <c>false</c>.
		/// </value>
		public bool DrawLiderLine
		{
			get
			{
				return this.drawLiderLine;
			}
			set
			{
				this.drawLiderLine = value;
			}
		}

		/// <summary>
		/// Gets or sets the lider line color.
		/// </summary>
		/// <value>
		/// color
		/// </value>
		public Color DrawLiderLineColor
		{
			get
			{
				return this.drawLiderLineColor;
			}
			set
			{
				this.drawLiderLineColor = value;
			}
		}
		#endregion	
	}
}
