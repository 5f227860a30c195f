/*
 * Fatal error that names a required page parameter and puts its explanation in the message in
 * lower case.
 */
using System;

using Belronor.WiFiOwl.CommonTools;

namespace Belronor.WiFiOwl.Utils
{
	public class PageParameterMissingException : FatalException
	{
		public PageParameterMissingException(string parExplanation, string parName)
			: base("Missing necessary parameter '{0}' - '{1}'", parName, parExplanation.ToLower())
		{
		}
	}
}
