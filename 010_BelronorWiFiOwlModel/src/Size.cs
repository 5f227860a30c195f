/*
 * Width and height, each with its own measurement unit, starting at 0 and muNone; the fields are
 * set internally and the properties only read them.
 */
namespace Belronor.WiFiOwl.Model
{
	/// <summary>
	/// Summary description for Size.
	/// </summary>
	public class Size
	{
		internal MeasurementUnits typeOfWidth = MeasurementUnits.muNone;
		internal MeasurementUnits typeOfHeight = MeasurementUnits.muNone;
		internal int width = 0;
		internal int height = 0;


		public Size()
		{
		}

		public MeasurementUnits TypeOfWidth { get { return typeOfWidth; } }
		public MeasurementUnits TypeOfHeight { get { return typeOfHeight; } }
		public int Width { get { return width; } }
		public int Height { get { return height; } }
	}
}
