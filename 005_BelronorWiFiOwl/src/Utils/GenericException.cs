/*
 * An exception with a formatted message that can log itself through Log and records that it has
 * done so, so Log.writeException does not log it twice.
 */
using System;
using System.Resources;
using System.Runtime.Serialization;

namespace Belronor.WiFiOwl.Utils
{
	/// <summary>
	/// Summary description for GenericException.
	/// </summary>
    [Serializable]
	public class GenericException : Exception
	{
        protected GenericException(SerializationInfo info, StreamingContext context) : base(info,context)
        {
        }
        public GenericException(string msg) : base(msg)
		{
		}
		/// <summary>
		/// Always passes msg through string.Format, even with no arguments, so braces in msg must
		/// be valid format items. The single-string constructor keeps msg as it is.
		/// </summary>
		public GenericException(string msg, params object[] par) : base(string.Format(msg,par))
		{
		}
		public GenericException(Exception inner, string msg, params object[] par) : base(string.Format(msg,par), inner)
		{
		}
		public bool IsAlreadyLogged { get { return m_isAlreadyLogged; } }
		/// <summary>
		/// Logs the full ToString text as failed at m_logLevel, which is warning unless a subclass
		/// changes it.
		/// </summary>
		public virtual void writeToLog()
		{
			CommonTools.Log.writeFailed( m_logLevel, ToString());
			m_isAlreadyLogged = true;
		}
		protected bool m_isAlreadyLogged = false;
		protected CommonTools.LogLevel m_logLevel = CommonTools.LogLevel.warning;
	}
}
