using System;
using System.Collections;

namespace Belronor.Common.Charting
{
	/// <summary>
	/// This class is used to control the settings on Categories Axis.
	/// </summary>
	[Serializable]
	public class CategoriesAxisSettings : AxisSettingsBase
	{
		#region Fields

		/// <summary>
		/// Overlap and gap are plain floats here and have no range check.
		/// </summary>
		float overlapValue					= 0;		
		float gapValue							= 10; 								

		/// <summary>
		/// Defaults to Multiple, where ticks go between groups rather than between single
		/// categories.
		/// </summary>
		CategoriesAxisType categoriesAxisType						= CategoriesAxisType.Multiple;
		CategoriesAxisTickPositionType categoriesAxisTickPosition = CategoriesAxisTickPositionType.Edge;

		/// <summary>
		/// The setter swaps in the given list reference; null is stored as is.
		/// </summary>
		ArrayList categoryLabels = new ArrayList();

		#endregion

		#region Public members

		/// <summary>
		/// Gets or sets the overlap value.
		/// </summary>
		/// <value>The overlap value.</value>
		public float OverlapValue
		{
			get
			{
				return this.overlapValue;
			}
			set
			{
				this.overlapValue = value;
			}
		}

		/// <summary>
		/// Gets or sets the gap value between categories groups.
		/// </summary>
		/// <value>The gap value.</value>
		public float GapValue
		{
			get
			{
				return this.gapValue;
			}
			set
			{
				this.gapValue = value;
			}
		}

		/// <summary>
		/// Gets or sets the type of the categories axis.
		/// </summary>
		/// <value>The type of the categories axis.</value>
		public CategoriesAxisType CategoriesAxisType
		{
			get
			{
				return this.categoriesAxisType;
			}
			set
			{
				this.categoriesAxisType = value;
			}
		}

		/// <summary>
		/// Gets or sets the type of the axis on which ticks should be placed.
		/// </summary>
		/// <value>
		/// The type of the axis center.
		/// </value>
		public CategoriesAxisTickPositionType CategoriesAxisTickPosition 
		{
			get
			{
				return categoriesAxisTickPosition;
			}
			set
			{
				categoriesAxisTickPosition = value;
			}
		}
		
		/// <summary>
		/// Gets or sets the list of categories labels.
		/// </summary>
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

		#endregion
	}
}
