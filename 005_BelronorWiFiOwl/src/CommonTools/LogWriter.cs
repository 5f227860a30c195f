/*
 * Declares the five logging levels, from none to debug, and a minimal writer interface.
 */
namespace Belronor.WiFiOwl.CommonTools
{
	/// <summary>
	/// Aliases share numeric values with the five base levels, so ToString on a level may print any
	/// alias of that value; Types.enum2string looks a name up by scanning the declared fields
	/// instead.
	/// </summary>
	public enum LogLevel
	{
		/// <summary>
		/// Higher numbers mean more detail, from none at 0 to debug at 4.
		/// </summary>
		none	=	0,
		alarm	=	1,
		warning	=	2,
		info	=	3,
		debug	=	4,

		// Other names that callers use for the same five levels
		CRITICAL = alarm, FATAL = alarm, ERROR = alarm, ERROR_01 = alarm, ERROR_02 = alarm, Error = alarm,
		Error_1 = alarm, Errors = alarm, LError = alarm, LOG_ERROR = alarm, LVL_ERR = alarm, L1_CRITICAL = alarm,
		L1_CriticalErrors = alarm, WebError = alarm, l1 = alarm,
		WARNING = warning, Warning = warning, Warn = warning, ApplicationWarning = warning, NOTIFY = warning,
		Notice = warning,
		INFO = info, Info = info, Information = info, ApplicationInformation = info, LVL_INFO = info,
		Normal = info, NORMAL = info, _Normal_ = info, Management = info, UiManagement = info, Production = info,
		Events = info, WebEvent = info, Messages = info, Simple = info, Short = info, Report = info,
		Routine = info, Actions = info, ActionsResult = info, NavigationActions = info, L3_USER_ACTION = info,
		la_Admin = info, Analyze = info, LowDetails = info, OPTIONAL = info, Functions = info,
		PageEnterExit = info,
		DEBUG = debug, Debug = debug, DEBUG3 = debug, Debug3 = debug, Dbg5 = debug, LDebug = debug,
		LOG_DEBUG = debug, FULL_DEBUG = debug, L4_Debug = debug, ApplicationDebug = debug, Detail = debug,
		DETAIL = debug, Details = debug, Detailed = debug, _Detail_ = debug, HighDetails = debug,
		OpDetails = debug, DATA = debug, Trace = debug, TRACE = debug, Trace1 = debug, Trace2 = debug,
		Trace4 = debug, Verbose = debug, Fine = debug, fine = debug, Finest = debug, Layout = debug,
		User_4 = debug, L3 = debug, l7 = debug
	}

	/// <summary>
	/// An output target that receives text through write and is released through close.
	/// </summary>
	public interface ILogWriter
	{
		void write(string text);
		void close();
	}
}
