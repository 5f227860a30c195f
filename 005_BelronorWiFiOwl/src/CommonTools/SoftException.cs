using System;
using System.Runtime.Serialization;
using Belronor.WiFiOwl.Utils;

namespace Belronor.WiFiOwl.CommonTools
{
	/// <summary>
	/// An error meant for the user (a wrong input, a conflict); its message is shown as it is.
	/// </summary>
	[Serializable]
	public class SoftException : GenericException
	{
		protected SoftException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}
		public SoftException(string msg) : base(msg)
		{
		}
		public SoftException(string msg, params object[] par) : base(msg, par)
		{
		}
	}
}
