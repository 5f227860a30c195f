/*
 * Ordering settings for an element: an order type starting at otNone, an absolute position and a
 * relative-order string, with internal fields that the properties only read.
 */
namespace Belronor.WiFiOwl.Model
{
	/// <summary>
	/// Summary description for OrderDefinition.
	/// </summary>
	public class OrderDefinition
	{
		internal OrderType memberOrderType = OrderType.otNone;
		internal int absoluteOrder = 0;
		internal string relativeOrder = null;

		public OrderDefinition()
		{
		}

		public OrderType MemberOrderType { get { return memberOrderType; } }
		public int AbsoluteOrder { get { return absoluteOrder; } }
		public string RelativeOrder { get { return relativeOrder; } }
	}
}
