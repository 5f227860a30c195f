/*
 * Performs one synchronous GET in the constructor with the process's default credentials and keeps
 * the status, body or connection error. It then attaches the Error and Warning entries that the
 * Application and System event logs recorded after the latest event 6009 of the last 24 hours.
 * Error stays true unless a response with status 200 arrived.
 */
using System;
using System.Net;
using System.IO;

namespace WebChecker
{
	public class BrowserResponse
	{
		public HttpStatusCode StatusCode { 
			get { return m_statusCode; } 
		}
		HttpStatusCode m_statusCode;

		public string StatusDescription
		{ 
			get { return m_statusDescription; }
		}
		string m_statusDescription;

		public string Response
		{
			get { return m_response; }
		}
		string m_response;

		public string ConnectionError
		{
			get { return m_connectionError; }
		}
		string m_connectionError;

		public bool Error
		{
			get { return m_error; }
		}
		bool m_error;

		public string Url
		{
			get { return m_url; }
		}
		string m_url;

		public string Events
		{
			get { return m_events; }
		}
		string m_events;

		public BrowserResponse(string url)
		{
			m_events = "";
			m_url = url;
			// Starts as failed with StatusCode OK; a connection failure leaves StatusCode at OK,
			// so callers must test Error rather than the code.
			m_error = true;
			m_statusDescription = "";
			m_statusCode = HttpStatusCode.OK;
			
			try
			{
				HttpWebRequest req = (HttpWebRequest)HttpWebRequest.Create(url);
				req.Method = "GET";
				req.KeepAlive = true;
				req.PreAuthenticate = true;
				req.Credentials = CredentialCache.DefaultCredentials;
				HttpWebResponse res = null;
				try
				{
					res = (HttpWebResponse)req.GetResponse();
				}
				catch(WebException ex)
				{
					// A protocol error still carries a response, which is read below like a normal
					// one; any other WebException only records its message.
					if (ex.Status == WebExceptionStatus.ProtocolError)
						res = (HttpWebResponse)ex.Response;
					else
						m_connectionError = ex.Message;
				}

				if (res != null)
				{
					Stream receiveStream = res.GetResponseStream();
					StreamReader readStream = new StreamReader(receiveStream);
					m_response = readStream.ReadToEnd();
					readStream.Close();
					receiveStream.Close();
					res.Close();
					m_statusCode = res.StatusCode;
					m_statusDescription = res.StatusDescription;
					// Only exactly 200 counts as success, so 201 or 204 also set Error.
					m_error = ((int)res.StatusCode != 200);
				}
			}
			catch(Exception ex)
			{
				m_connectionError = ex.Message;
			}

			// With no event 6009 in the last 24 hours, the dump starts from 24 hours back.
			DateTime bootTime = GetBootTime(DateTime.Now - TimeSpan.FromHours(24));
			m_events = DumpErrors("Application", bootTime) + "\r\n" + DumpErrors("System", bootTime);
		}

		private static DateTime GetBootTime(DateTime minTime)
		{
			DateTime res = minTime;
			try
			{
				System.Diagnostics.EventLog log = new System.Diagnostics.EventLog("System");
				// Each matching entry overwrites res, so the last one enumerated wins; an
				// exception keeps whatever was found so far.
				foreach(System.Diagnostics.EventLogEntry logEntry in log.Entries)
				{
					if (logEntry.TimeWritten > minTime && logEntry.EventID == 6009)
						res = logEntry.TimeWritten;
				}
			}
			catch 
			{
			}
			return res;
		}

		/// <summary>
		/// Returns a header line plus one block per Error or Warning entry written strictly after
		/// bootTime; if the log can't be read, the exception message is appended instead.
		/// </summary>
		private static string DumpErrors(string logName, DateTime bootTime)
		{
			System.Text.StringBuilder builder = new System.Text.StringBuilder();
			try
			{
				System.Diagnostics.EventLog log = new System.Diagnostics.EventLog(logName);
				builder.AppendFormat("Event Log: {0}\r\n", logName);
				foreach(System.Diagnostics.EventLogEntry logEntry in log.Entries)
				{
					if (logEntry.TimeWritten > bootTime)
					{
						if (logEntry.EntryType == System.Diagnostics.EventLogEntryType.Error || 
							logEntry.EntryType == System.Diagnostics.EventLogEntryType.Warning)
							builder.AppendFormat("Time: {0}\r\nID: {1}\r\nSource: {2}\r\nDescription:{3}\r\n\r\n",
								logEntry.TimeWritten, logEntry.EventID, logEntry.Source, logEntry.Message);
					}
				}
			}
			catch(Exception ex)
			{
				builder.Append(ex.Message + "\r\n");
			}
			return builder.ToString();
		}
	}
}
