using System;
using System.Runtime.Serialization;
using Belronor.WiFiOwl.Utils;

namespace Belronor.WiFiOwl.CommonTools
{
	/// <summary>
	/// An error that stops the current operation; it is logged as an alarm.
	/// </summary>
	[Serializable]
	public class FatalException : GenericException
	{
		protected FatalException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}
		public FatalException(string msg) : base(msg)
		{
			m_logLevel = LogLevel.alarm;
		}
		public FatalException(string msg, params object[] par) : base(msg, par)
		{
			m_logLevel = LogLevel.alarm;
		}
		public FatalException(Exception inner, string msg, params object[] par) : base(inner, msg, par)
		{
			m_logLevel = LogLevel.alarm;
		}
	}
}
