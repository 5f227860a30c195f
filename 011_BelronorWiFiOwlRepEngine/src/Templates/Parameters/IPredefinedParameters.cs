/*
 * Supplies a fixed set of parameter values as a hashtable.
 */
using System.Collections;

namespace Belronor.WiFiOwl.RepEngine.Templates.Parameters
{
	internal interface IPredefinedParameters
	{
		Hashtable getValues();
	}
}
