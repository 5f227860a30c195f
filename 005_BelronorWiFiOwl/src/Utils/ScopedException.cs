/*
 * An exception whose message names the component, class and method where it arose. For example,
 * the arguments Core, Db, open, "failed {0}" and 5 give "Core.Db.open() - failed 5". The second
 * constructor reuses the inner exception's message and keeps that exception as InnerException.
 */
using System;

namespace Belronor.WiFiOwl.Utils
{
	/// <summary>
	/// Scoped exception for all 'public' functions.
	/// </summary>
	public class ScopedException: Exception
	{
		public ScopedException(string component, string _class, string method, string msg, params object[] par) : 
			base( string.Format("{0}.{1}.{2}() - {3}", component, _class, method, string.Format(msg, par)))
		{
		}
		public ScopedException(string component, string _class, string method, Exception inner) : 
			base( string.Format("{0}.{1}.{2}() - {3}", component, _class, method, inner.Message), inner)
		{
		}
	}
}
