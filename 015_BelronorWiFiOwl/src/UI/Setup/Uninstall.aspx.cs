/*
 * Serves the uninstall page. On load it disables the uninstall button unless the request's
 * AccessLevel equals write access, and it disables the database checkbox when a test connection
 * fails. On click it repeats the access check, impersonates the Windows user, undeploys the local
 * agent, waits, and, if asked, drops the configured database through RemoveDB. It then runs the
 * installer's uninstall and swaps the command panel for the message panel. A database error is
 * kept in Warning and shown in wrnMsg without stopping the uninstall; other exceptions end up in
 * errMsg.
 */
namespace Belronor.WiFiOwl.UI.Setup
{
	using System;
	using System.Web;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
	
	using System.Web.UI;
	
	using System.Configuration;
	using System.Data.SqlClient;
	using Belronor.WiFiOwl.CommonTools;


	/// <summary>
	///		Summary description for Uninstall.
	///	</summary>
	public class Uninstall : System.Web.UI.Page
	{
		public const string PageName = "Uninstall.aspx";
		public const string PageNameL = "uninstall.aspx";

		protected System.Web.UI.WebControls.Label Label2;
		protected System.Web.UI.WebControls.Label errMsg;
		protected System.Web.UI.WebControls.Panel pnlCmd;
		protected System.Web.UI.WebControls.Panel pnlMessage;
		protected System.Web.UI.WebControls.CheckBox chkDeleteDataBase;
		protected System.Web.UI.WebControls.Label wrnMsg;


		private void Page_Load(object sender, System.EventArgs e)
		{
			int id;
			Log.writeStart(out id , LogLevel.DATA, "Start Page loading...");
			
			
			// A missing AccessLevel item is treated the same as a lower level.
			if(Context.Items["AccessLevel"] == null || (int)Context.Items["AccessLevel"] != GenericPage.AccessLevelWrite )
			{
				Button1.Enabled = false;
			}

			// The panels are reset only on the first request, so after a postback the visibility
			// set by Button1_Click comes back from view state.
			if (!IsPostBack)
			{
				pnlMessage.Visible = false;
				pnlCmd.Visible = true;
				
			}
			// The checkbox is enabled again on every request and then disabled below if the
			// database cannot be reached, so its state follows the current connection.
			chkDeleteDataBase.Enabled = true;

			try
			{
				// Opening and closing the connection only tests whether the database can be
				// reached. Any exception disables the checkbox, including the one thrown when the
				// connectionString setting is missing and ToString is called on null.
				string connStr =ConfigurationSettings.AppSettings["connectionString"].ToString();
				SqlConnection conn = new SqlConnection(connStr);
				conn.Open();
				conn.Close();						
			}
			catch
			{
				chkDeleteDataBase.Enabled = false;
			}

			Log.writeOk(id, LogLevel.DATA, "End Page loading.");
		}
		/// <summary>
		/// Holds the database error message from Button1_Click; an empty value means no warning is
		/// shown.
		/// </summary>
		public string Warning="";
		#region Web Form Designer generated code
		protected override void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		///		Required method for Designer support - do not modify
		///		the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			this.Button1.Click += new System.EventHandler(this.Button1_Click);
			this.Load += new System.EventHandler(this.Page_Load);

		}
		#endregion
		/// <summary>
		/// If ProductWebSite is not set, string.Format treats the null as empty and the result is
		/// "/uninstall.asp".
		/// </summary>
		public string AfterUninstallUrl
		{
			get 
			{
				return string.Format("{0}/uninstall.asp", ConfigurationSettings.AppSettings["ProductWebSite"]);
			}
		}


		/// <summary>
		/// T-SQL template where {0} is the database name as a quoted literal and {1} is the name
		/// inside square brackets. It kills every session on that database except its own, waits
		/// three seconds, then drops the database.
		/// </summary>
		private const string DropDataBaseSql = 
@"
DECLARE @DatabaseName char(80)
SET @DatabaseName = '{0}'
--Cursor for all the spids running against this database
DECLARE SysProc CURSOR LOCAL FORWARD_ONLY DYNAMIC READ_ONLY FOR
SELECT spid
	FROM master.dbo.sysprocesses
	WHERE dbid =
		(SELECT dbid FROM master.dbo.sysdatabases
		WHERE name = @DatabaseName) AND spid <> @@spid
DECLARE @SysProcId smallint
OPEN SysProc --kill all the processes running against the database
FETCH NEXT FROM SysProc INTO @SysProcId
DECLARE @KillStatement char(30)
WHILE @@FETCH_STATUS = 0
	BEGIN
		SET @KillStatement = 'KILL ' + CAST(@SysProcId AS char(30))
		EXEC (@KillStatement)
		FETCH NEXT FROM SysProc INTO @SysProcId
	END
WAITFOR DELAY '000:00:03'
DROP DATABASE [{1}]
";

		

		/// <summary>
		/// Reads the database name from the configured connection and switches that same connection
		/// to master, so the connection is not using the database being dropped. Quotes are doubled
		/// for the literal and closing brackets for the identifier: a name O'Db]1 becomes 'O''Db]1'
		/// and [O'Db]]1].
		/// </summary>
		private void RemoveDB()
		{
			string connStr =ConfigurationSettings.AppSettings["connectionString"].ToString();
			SqlConnection conn = new SqlConnection(connStr);
			
			conn.Open();
			string dbName = conn.Database;
			conn.ChangeDatabase("master");

			SqlCommand command = new SqlCommand(string.Format(DropDataBaseSql, dbName.Replace("'", "''"), dbName.Replace("]", "]]")) , conn);

			command.ExecuteNonQuery();
			conn.Close();

			
		}

		public const string P_msi = "_msi";
		protected System.Web.UI.WebControls.Button Button1;


		private void Button1_Click(object sender, System.EventArgs e)
		{
			Log.write(LogLevel.DATA, "Button 'Button1' was pressed.");

			// Repeats the Page_Load access check so the uninstall does not run without write
			// access.
			if(Context.Items["AccessLevel"] == null || (int)Context.Items["AccessLevel"] != GenericPage.AccessLevelWrite )
				return;

			try
			{

				// If the identity is not a WindowsIdentity, wi is null and the call throws; any
				// failure here stops the handler with an error message.
				System.Security.Principal.WindowsIdentity wi=User.Identity as System.Security.Principal.WindowsIdentity;
				wi.Impersonate();
			}
			catch 
			{
				errMsg.Text ="Cannot perfrorm impersonation";
				return;
			}

			try
			{	

				try
				{
					// Undeploy failures are only logged, so the uninstall goes on.
					Agent.Manager.UndeployAgentLocally(null, null, true/* throw exeptions */, false/* don't check admin */, true); // undeploy
				}
				catch (Exception ex)
				{
					Log.writeException(LogLevel.WARNING, ex);
				}

				System.Threading.Thread.Sleep(6000);
				try
				{
					// Drops the database only if the Page_Load probe succeeded and the box is
					// ticked. A failed attempt is retried once, and a second failure goes into
					// Warning instead of aborting.
					if (chkDeleteDataBase.Enabled && chkDeleteDataBase.Checked)
					{
						try
						{
							RemoveDB();
						}
						catch
						{
							RemoveDB();
						}
					}
				}
				catch (Exception ex1)
				{
					Log.writeFailed(LogLevel.ERROR, "Error occured while deleting database. Details: " + ex1.Message);
					Warning="Error occured while deleting database. <br> &nbsp; &nbsp;Details: " + ex1.Message;
				}

				// Runs whether or not the database drop succeeded.
				Agent.Installer.UninstallMain(false);
				pnlMessage.Visible = true;
				pnlCmd.Visible = false;

				if(Warning==string.Empty)
				{
					wrnMsg.Visible = false;
				}
				else
				{
					wrnMsg.Visible = true;
					wrnMsg.Text=string.Format("Warning: {0}", Warning);
				}

			}
			catch (Exception ex)
			{
				// Failures from the installer step land here, and the panels stay as they were.
				Log.writeFailed( LogLevel.ERROR, "Exception was caught: " + ex.ToString());
				errMsg.Text = ex.Message;
			}
		}
	}
}
