/*
 * Signals index errors as a FatalException, passing format and arguments to the base.
 */
using Belronor.WiFiOwl.CommonTools;
using Belronor.WiFiOwl.RepEngine.Templates.Impl2;


namespace Belronor.WiFiOwl.RepEngine.Templates
{
	public class RTIndexException: FatalException {
		public RTIndexException(string fmt, params object[] objs):base(fmt, objs) { }
	}
}
