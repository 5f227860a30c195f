// Stand-in, not product code, for the COM libraries CDO (Collaboration Data Objects) and ADODB, which cannot be had here.
// Only what 015's RepSavedResults calls: CDO.MessageClass.CreateMHTMLBody fetches a web page and the
// files its src/background/link-href attributes name, and GetStream gives the page as an MHTML
// (multipart/related MIME) message in an ADODB.Stream.
using System;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

namespace CDO
{
	public enum CdoMHTMLFlags
	{
		cdoSuppressNone = 0
	}

	public class MessageClass
	{
		public bool MimeFormatted = true;
		private string m_mime;

		public void CreateMHTMLBody(string url, CdoMHTMLFlags flags, string userName, string password)
		{
			WebClient client = new WebClient();
			if (userName != "")
				client.Credentials = new NetworkCredential(userName, password);
			string html = client.DownloadString(url);
			string boundary = "----=_NextPart_" + Guid.NewGuid().ToString("N");
			StringBuilder mime = new StringBuilder();
			mime.Append("MIME-Version: 1.0\r\nContent-Type: multipart/related; type=\"text/html\"; boundary=\"" + boundary + "\"\r\n\r\n");
			appendPart(mime, boundary, "text/html; charset=\"utf-8\"", url, Encoding.UTF8.GetBytes(html));
			Regex refs = new Regex("(?:src|background|<link[^>]*href)\\s*=\\s*[\"']([^\"'#]+)[\"']", RegexOptions.IgnoreCase);
			foreach (Match m in refs.Matches(html))
			{
				try
				{
					Uri file = new Uri(new Uri(url), m.Groups[1].Value);
					byte[] data = client.DownloadData(file);
					appendPart(mime, boundary, client.ResponseHeaders["Content-Type"] ?? "application/octet-stream", file.AbsoluteUri, data);
				}
				catch (Exception)
				{
					// a file that cannot be fetched is left out, as a browser shows the page without it
				}
			}
			mime.Append("--" + boundary + "--\r\n");
			m_mime = mime.ToString();
		}

		private static void appendPart(StringBuilder mime, string boundary, string type, string location, byte[] data)
		{
			mime.Append("--" + boundary + "\r\nContent-Type: " + type + "\r\nContent-Transfer-Encoding: base64\r\nContent-Location: " + location + "\r\n\r\n");
			mime.Append(Convert.ToBase64String(data, Base64FormattingOptions.InsertLineBreaks) + "\r\n\r\n");
		}

		public ADODB.Stream GetStream()
		{
			return new ADODB.Stream(m_mime);
		}
	}
}

namespace ADODB
{
	public class Stream
	{
		private string m_text;
		private int m_position;

		public Stream(string text)
		{
			m_text = text;
		}

		public int Size { get { return m_text.Length; } }

		public string ReadText(int count)
		{
			string part = m_text.Substring(m_position, Math.Min(count, m_text.Length - m_position));
			m_position += part.Length;
			return part;
		}

		public void Close() {}
	}
}
