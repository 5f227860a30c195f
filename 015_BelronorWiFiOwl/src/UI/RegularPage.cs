/*
 * Page base whose isOnlyMonitoredDevices flag defaults to true and can be changed per instance
 * through setOnlyMonitoredDevices.
 */
namespace Belronor.WiFiOwl.UI
{
	public class RegularPage : GenericPage
	{
		private bool m_RegularPageisOnlyMonitoredDevices = true;

		override public bool isOnlyMonitoredDevices()
		{
			return m_RegularPageisOnlyMonitoredDevices;
		}

		override public void setOnlyMonitoredDevices(bool val)
		{
			m_RegularPageisOnlyMonitoredDevices =  val;
		}

	}
}
