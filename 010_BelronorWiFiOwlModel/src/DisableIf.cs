/*
 * Holds two lists, vectorEmptyList and vectorNonEmptyList, which the constructor creates empty so
 * callers can add to them without null checks.
 */
using System.Collections;

namespace Belronor.WiFiOwl.Model
{
	/// <summary>
	/// Summary description for DisableIf.
	/// </summary>
	public class DisableIf
	{
		public ArrayList vectorEmptyList = null;
		public ArrayList vectorNonEmptyList = null;

		public DisableIf()
		{
			vectorEmptyList = new ArrayList();
			vectorNonEmptyList = new ArrayList();
		}
	}
}
