/*
 * Fatal error for report template parsing that names the kind of bad term and its text.
 */
using Belronor.WiFiOwl.CommonTools;

namespace Belronor.WiFiOwl.RepEngine
{
	class InvalidTermException : FatalException
	{
		public InvalidTermException(string context, string term)
			: base("Report template parsing error - invalid {0} '{1}'", context, term)
		{
		}
	}
}
