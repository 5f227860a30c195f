/*
 * Accumulates running totals from a render context and clears them when reset.
 */
namespace Belronor.WiFiOwl.RepEngine.Layout
{
	internal interface ITotals
	{
		void doCount(RenderContext ctx);
		void resetCounters();
	}
}
