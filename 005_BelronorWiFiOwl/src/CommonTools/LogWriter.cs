namespace Belronor.WiFiOwl.CommonTools
{
	/// <summary>
	/// Higher values mean more detail; none is 0.
	/// </summary>
	public enum LogLevel
	{
		none	=	0,
		alarm	=	1,
		warning	=	2,
		info	=	3,
		debug	=	4
	}

	public interface ILogWriter
	{
		void write(string text);
		void close();
	}
}
