/*
 * Export blocker whose block method returns false for every instance.
 */
namespace Belronor.WiFiOwl.Config
{
	internal class NullExportBlocker : IExportBlocker
	{
		public bool block( Instance instance )
		{
			return false;
		}
	}
}
