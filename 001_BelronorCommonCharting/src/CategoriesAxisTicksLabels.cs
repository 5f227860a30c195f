/*
 * Copies the category labels from the axis settings, capped at the category count, and passes them
 * to the shared measuring helper.
 */
namespace Belronor.Common.Charting
{
	using System;
	using System.Drawing;

	internal partial class CategoriesAxis
	{
		/// <summary>
		/// Measures the category labels that CollectTicksLabelsPositions draws, one per category.
		/// </summary>
		public override void InitializeTicksLabels(Graphics grfxIn, float maxLengthIn)
		{
			CategoriesAxisSettings settings = (CategoriesAxisSettings)AxisSettings;
			// Taking the smaller count drops extra labels and leaves trailing categories
			// unlabelled; for example, 5 categories with 3 labels measures 3.
			string[] labels = new string[Math.Min(categoriesCount, settings.CategoryLabels.Count)];
			for (int i = 0; i < labels.Length; i++)
			{
				labels[i] = (string)settings.CategoryLabels[i];
			}
			MeasureTicksLabelsHelper(grfxIn, maxLengthIn, labels);
		}
	}
}
