/*
 * Fetches update information from register.asp on the product web site and passes it into the
 * response, starting with an HTML comment opener. If the first line read is exactly "Update Info",
 * each later non-blank line is Base64-decoded, unscrambled byte by byte with DecChar and written
 * raw; otherwise lines are written as received. The response ends once the stream has been read,
 * and errors are only logged.
 */
namespace Belronor.WiFiOwl.UI
{
	using System;
	using System.Data;
	using System.Web;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
	using System.Net;
	using System.IO;
	using Belronor.WiFiOwl.CommonTools;

	/// <summary>
	///		Summary description for UpdatePage.
	/// </summary>
	public class UpdatePage : GenericPage
	{

		public string WebSite;

		private byte[] KeyB = System.Text.Encoding.ASCII.GetBytes(Key);

		/// <summary>
		/// KeyB and KeyPos form one repeating XOR key stream shared by all lines of a response, so
		/// the position carries over from line to line.
		/// </summary>
		private int KeyPos=0;

		/// <summary>
		/// XORs one byte with the current key byte and advances the position, wrapping to 0 at the
		/// key length; with a 3-byte key the positions run 0, 1, 2, 0, 1 and so on.
		/// </summary>
		private byte  DecChar(byte c)
		{
			byte key = (byte) (KeyB[KeyPos] ^ c);
			KeyPos++;
			if (KeyPos>=Key.Length) 
				KeyPos=0;
			return key;
		}

		private void Page_Load(object sender, System.EventArgs e)
		{
			int id;
			Log.writeStart(out id , LogLevel.DATA, "Start Page loading...");
			
			try
			{
				WebClient wc = new WebClient();
				// A null production class name falls back to "Beta", and the name is lower-cased
				// into the update query.
				string UpdateType = ProductionClass.Name;
				if (UpdateType==null) UpdateType="Beta";
				WebSite = System.Configuration.ConfigurationSettings.AppSettings["ProductWebSite"];
				if (WebSite==null || WebSite=="") WebSite="http://www.vendor.example";
				Stream stream = wc.OpenRead(string.Format("{0}/register.asp?update={1}", WebSite, UpdateType.ToLower()));
				StreamReader sr = new StreamReader(stream);
				bool flag = false;
				string data = "<!--";
				Response.Write(data);
				data = sr.ReadLine();
				if(data!=null) if(data=="Update Info") flag = true;
				// Any non-null value works here; it only lets the loop start.
				data = string.Format("{0}/register.asp?update={1}", WebSite, UpdateType.ToLower());
				while (data != null)
				{
					data = sr.ReadLine();
					if (flag && data != null)
					{
						if (data.Trim() != string.Empty)
						{
							byte[] b = Convert.FromBase64String(data);
							for (int i = 0; i < b.Length; i++)
							{
								b[i] = DecChar(b[i]);
							}
							Response.OutputStream.Write(b, 0, b.Length);
						}
					}
					else
					{
						Response.Write(data);
					}
				}
				stream.Close();
				Response.End();
			}
			catch (Exception ex)
			{
				Log.writeFailed(LogLevel.ERROR, "Page failed with the exception : " + ex.ToString());
			}

			Log.writeOk(id, LogLevel.DATA, "End Page loading.");
		}
		const string Key = "UPDATE_KEY_PLACEHOLDER";

		#region Web Form Designer generated code
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			IsAutoDisconnect = true;
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		///		Required method for Designer support - do not modify
		///		the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion
	}
}
