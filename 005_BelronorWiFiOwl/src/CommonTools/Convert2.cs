/*
 * Parses and formats DateTime values with the invariant culture, so the text form does not depend
 * on the machine's regional settings.
 */
using System;
using System.Globalization;

namespace Belronor.WiFiOwl.CommonTools
{
	public class Convert2
	{
		public Convert2()
		{
		}


		public	static DateTime str2datetime(string text) { return DateTime.Parse(text, CultureInfo.InvariantCulture); }
		public static string datetime2str(DateTime dt) { return dt.ToString(CultureInfo.InvariantCulture); }
	}
}
