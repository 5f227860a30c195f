/*
 * Installer helper with two modes chosen in Main. Run as "/customAction n", it records an
 * installation ID and an encrypted start-date record in HKCR CLSID keys, writes a license file if
 * none exists, and exits without a window. Otherwise it shows a progress dialog, probes candidate
 * base URLs on a worker thread with BrowserResponse, and hands the result to the UI thread through
 * BeginInvoke. On success it may store a new root URL, rewrite home.url and the controller service
 * config, restart that service and open the setup page. On failure SendMailForm shows the response
 * and can ask for a retry.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using Microsoft.Win32;
using System.Net;
using System.ServiceProcess;
using System.Threading;

using Belronor.WiFiOwl.InstallTools;

namespace WebChecker
{
	public class ProgressCheck : System.Windows.Forms.Form
	{
		#region CustomAction
		static string installationPath = "";

		/// <summary>
		/// Appends one line to logs/msi.install.log under installationPath; any I/O failure is
		/// swallowed so logging cannot abort the custom action.
		/// </summary>
		private static void WriteLineToMsiLog(string content)
		{
			System.IO.FileStream fs = null;
			try
			{
				fs = new System.IO.FileStream(
					System.IO.Path.Combine(installationPath, "logs/msi.install.log"),
					System.IO.FileMode.Append,
					System.IO.FileAccess.Write);
				System.IO.StreamWriter sWriter = new System.IO.StreamWriter(fs);
				sWriter.WriteLine(content);
				sWriter.Close();
				fs.Close();
			}
			catch
			{
			}
			finally
			{
				if(fs != null)
					fs.Close();
			}
		}

		/// <summary>
		/// Stores the encrypted text "&lt;today&gt; &lt;start date&gt; &lt;installation id&gt;",
		/// with both dates converted by getTimeSpanFromDate, as the key's default value.
		/// </summary>
		private static void setStartDate(RegistryKey key, string installationId, DateTime startDate)
		{
			key.SetValue("", InstallTools.encrypt(String.Format("{0} {1} {2}",
				InstallTools.getTimeSpanFromDate(DateTime.Now.Date),
				InstallTools.getTimeSpanFromDate(startDate.Date),
				installationId)));
		}

		/// <summary>
		/// Returns the trial start date and rewrites the record in the CheckCode CLSID key. With
		/// comFound false, a key without a value gets today when trialTime is set, else
		/// DateTime.MinValue, which is stored but returned as installationIdDate; a key that
		/// already has a value yields installationIdDate.
		/// </summary>
		private static DateTime getStartDate(DateTime installationIdDate, string installationId, bool comFound, bool trialTime)
		{
			string clsid = @"CLSID\" + Constants.CheckCode;
			DateTime startDate = DateTime.MinValue;
			if (!comFound)
			{
				RegistryKey clsidKey = Registry.ClassesRoot.CreateSubKey(clsid);
				if (clsidKey.GetValue("") == null)
				{
					if (trialTime)
						startDate = DateTime.Now.Date;
				}
				else
					startDate = installationIdDate;

				setStartDate(clsidKey, installationId, startDate);
				if (startDate == DateTime.MinValue)
					startDate = installationIdDate;
				clsidKey.Close();
			}
			else
			{
				// With comFound true, the stored record is used only if it decrypts, its id
				// matches, and its first date equals getKeyModifyDate for the key; otherwise the
				// record is rewritten with installationIdDate.
				startDate = installationIdDate;
				DateTime comDate = InstallTools.getKeyModifyDate(clsid).Date;
				RegistryKey clsidKey = Registry.ClassesRoot.CreateSubKey(clsid);
				bool foundStartDate = false;
				if (clsidKey.GetValue("") != null)
				{
					try
					{
						string kv = (string)clsidKey.GetValue("");
						string[] kvv = InstallTools.decrypt(kv).Split(" ".ToCharArray());
						DateTime kvDate = InstallTools.getDateFromTimeSpan(long.Parse(kvv[0]));
						DateTime keyDate = InstallTools.getDateFromTimeSpan(long.Parse(kvv[1]));
						if (kvv[2] == installationId)
						{
							if (kvDate == comDate)
							{
								foundStartDate = true;
								startDate = keyDate;
								// A stored MinValue means no start was fixed yet: in trial mode it
								// becomes today and is saved, otherwise installationIdDate is
								// returned without saving.
								if (startDate == DateTime.MinValue)
								{
									if (trialTime)
									{
										startDate = DateTime.Now.Date;
										setStartDate(clsidKey, installationId, startDate);
									}
									else
										startDate = installationIdDate;
								}
							}
						}
					}
					catch(Exception ex)
					{
						// Decrypt or parse failures are logged and then handled like a mismatch.
						WriteLineToMsiLog(ex.ToString());
					}
				}

				if (!foundStartDate)
					setStartDate(clsidKey, installationId, startDate);

				
				clsidKey.Close();
			}

			return startDate;
		}

		/// <summary>
		/// Returns false unless the arguments are exactly "/customAction &lt;n&gt;", so Main shows
		/// the dialog instead; returns true once the custom action has run. Errors are logged with
		/// a "!!! " prefix and rethrown to Main.
		/// </summary>
		static bool CustomAction()
		{
			string[] args = Environment.GetCommandLineArgs();
			if (args.Length != 3)
				return false;
			if (args[1] != "/customAction")
				return false;
			// This lookup is outside the try: a missing key or InstallationPath value throws
			// straight to Main, which shows it in a message box.
			RegistryKey controllerParameters = Registry.LocalMachine.OpenSubKey(
				String.Format(@"SOFTWARE\{0}\{1}", Constants.Manufacturer, Constants.RegKeyName), true);
			if (installationPath == string.Empty)
				installationPath = controllerParameters.GetValue("InstallationPath").ToString();
			bool componentIdFound = false;
			try
			{
				WriteLineToMsiLog("LCA start");
				RegistryKey upgradeCodeKey = Registry.ClassesRoot.CreateSubKey(
					String.Format(@"CLSID\{0}", Constants.UpgradeCode));
				string iu = null;

				// componentIdFound becomes true whenever a value existed, even if it fails
				// checkXCode and is replaced by an ID built from getDateFromTimeSpan(0). With no
				// value, a new ID dated today is stored.
				if (upgradeCodeKey.GetValue("") != null)
				{
					componentIdFound = true;
					WriteLineToMsiLog("Component was found");

					iu = (string)upgradeCodeKey.GetValue("");
					if (!checkXCode(iu))
					{
						iu = generateXCode(InstallTools.getDateFromTimeSpan(0));
						upgradeCodeKey.SetValue("", iu);
						WriteLineToMsiLog("Component was updated");
					}
				}
				else
				{
					iu = generateXCode();
					upgradeCodeKey.SetValue("", iu);
					WriteLineToMsiLog("Component was updated");
				}
				upgradeCodeKey.Close();

				string wifiOwlLicense = "";

				RegistryKey controllerParametersw = Registry.LocalMachine.OpenSubKey(
					String.Format(@"SOFTWARE\{0}\{1}", Constants.Manufacturer, Constants.RegKeyName), true);
				wifiOwlLicense = System.IO.Path.Combine(installationPath, @"bin\license.txt");
				bool webOwl = false;
				// Argument "2" turns on trial timing in getStartDate and makes generateLicense
				// receive -1 instead of 3.
				if (args[2] == "2")
					webOwl = true;
				string installationIdHash = InstallTools.installationIDToHash(Convert.FromBase64String(iu));
				DateTime installationIdDate = InstallTools.getDateFromInstallationID(Convert.FromBase64String(iu));
				// The start date is recorded before the license file check, so the registry
				// records are updated even when a license already exists, which is then left
				// untouched.
				DateTime startDate = getStartDate(installationIdDate, installationIdHash, componentIdFound, webOwl);

				if (System.IO.File.Exists(wifiOwlLicense))
				{
					WriteLineToMsiLog("LCA completed");
					return true;
				}
				WriteLineToMsiLog(String.Format("LCA argument - {0}", args[2]));
				string license = InstallTools.generateLicense(true, new Random().Next(1000), webOwl ? -1 : 3, startDate, installationIdHash);
				System.IO.StreamWriter textWriter = System.IO.File.CreateText(wifiOwlLicense);
				textWriter.Write(license);
				textWriter.Close();
			}
			catch(Exception ex)
			{
				WriteLineToMsiLog("!!! " + ex.ToString());
				throw;
			}
			WriteLineToMsiLog("LCA finish");
			return true;
		}

		private static string generateXCode()
		{
			return Convert.ToBase64String(InstallTools.getCurrentInstallationID(DateTime.Now.Date));
		}

		private static string generateXCode(DateTime dt)
		{
			return Convert.ToBase64String(InstallTools.getCurrentInstallationID(dt.Date));
		}

		/// <summary>
		/// Accepts a code only if it is valid base64, compareInstallationIDs matches it against
		/// today's installation ID, and its embedded date is not after today; any exception also
		/// rejects it.
		/// </summary>
		private static bool checkXCode(string code)
		{
			byte[] bCode;
			try
			{
				bCode = Convert.FromBase64String(code);

				if (!InstallTools.compareInstallationIDs(bCode, InstallTools.getCurrentInstallationID(DateTime.Now.Date), false))
					return false;
				DateTime installationIdDate = InstallTools.getDateFromInstallationID(bCode);
				if (installationIdDate > DateTime.Now.Date)
					return false;
			}
			catch
			{
				return false;
			}
			return true;
		}
		#endregion

		private System.Windows.Forms.Label labelChecking;
		private System.Windows.Forms.Label labelStarting;
		private System.Windows.Forms.Label labelMarkChecking;
		private System.Windows.Forms.Label labelMarkStarting;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		private ArrayList m_urls = new ArrayList();

		/// <summary>
		/// Arguments are: [1] probe path (default /SetupWizard.aspx), [2] setup path (defaults to
		/// [1]), [3] base URL (default http://localhost/), [4..] extra hosts. They are tried in
		/// order: base URL with host localhost, base URL as given, then each extra host.
		/// </summary>
		public ProgressCheck()
		{
			InitializeComponent();

			string[] args = Environment.GetCommandLineArgs();
			labelMarkChecking.Text = "●";
			labelMarkStarting.Text = "●";

			if (args.Length > 1)
				m_url = args[1];
			else
				m_url = "/SetupWizard.aspx";

			if (args.Length > 2)
				m_urlSetup = args[2];
			else
				m_urlSetup = m_url;

			if (args.Length > 3)
				m_baseUrl = new UriBuilder(args[3]);
			else
				m_baseUrl = new UriBuilder("http://localhost/");

			m_oldbaseUrl = m_baseUrl;

			UriBuilder b = new UriBuilder(m_baseUrl.Uri.AbsoluteUri);
			b.Host = "localhost";
			m_urls.Add(new UriBuilder(b.Uri.AbsoluteUri));
			m_urls.Add(m_baseUrl);

			for (int i=4; i<args.Length; i++)
			{
				UriBuilder url = new UriBuilder(m_baseUrl.Uri.AbsoluteUri);
				url.Host = args[i];
				m_urls.Add(new UriBuilder(url.Uri.AbsoluteUri));
			}
			Closing += new CancelEventHandler(this.ProgressCheck_Closing);
		}

		/// <summary>
		/// Asks for confirmation only while no response is stored; answering No cancels the close.
		/// </summary>
		public void ProgressCheck_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			if (m_response == null)
			{
				e.Cancel = MessageBox.Show(this, "Do you really want to break installation?", 
					String.Format("{0} Installation", Constants.AppName),
					MessageBoxButtons.YesNo,
					MessageBoxIcon.Question) == DialogResult.No;
			}
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.labelChecking = new System.Windows.Forms.Label();
			this.labelStarting = new System.Windows.Forms.Label();
			this.labelMarkChecking = new System.Windows.Forms.Label();
			this.labelMarkStarting = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// labelChecking
			// 
			this.labelChecking.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
			this.labelChecking.Location = new System.Drawing.Point(32, 16);
			this.labelChecking.Name = "labelChecking";
			this.labelChecking.Size = new System.Drawing.Size(216, 16);
			this.labelChecking.TabIndex = 0;
			this.labelChecking.Text = "Checking Web Interface Availability";
			// 
			// labelStarting
			// 
			this.labelStarting.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(204)));
			this.labelStarting.Location = new System.Drawing.Point(32, 40);
			this.labelStarting.Name = "labelStarting";
			this.labelStarting.Size = new System.Drawing.Size(216, 16);
			this.labelStarting.TabIndex = 1;
			this.labelStarting.Text = "Starting Configuration Wizard";
			// 
			// labelMarkChecking
			// 
			this.labelMarkChecking.ForeColor = System.Drawing.Color.Lime;
			this.labelMarkChecking.Location = new System.Drawing.Point(16, 16);
			this.labelMarkChecking.Name = "labelMarkChecking";
			this.labelMarkChecking.Size = new System.Drawing.Size(8, 16);
			this.labelMarkChecking.TabIndex = 2;
			this.labelMarkChecking.Text = ">";
			// 
			// labelMarkStarting
			// 
			this.labelMarkStarting.ForeColor = System.Drawing.Color.Lime;
			this.labelMarkStarting.Location = new System.Drawing.Point(16, 40);
			this.labelMarkStarting.Name = "labelMarkStarting";
			this.labelMarkStarting.Size = new System.Drawing.Size(8, 16);
			this.labelMarkStarting.TabIndex = 2;
			this.labelMarkStarting.Text = ">";
			this.labelMarkStarting.Visible = false;
			// 
			// ProgressCheck
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(272, 80);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.labelMarkChecking,
																		  this.labelStarting,
																		  this.labelChecking,
																		  this.labelMarkStarting});
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ProgressCheck";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Wifi-Owl Installation";
			this.Load += new System.EventHandler(this.ProgressCheck_Load);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Written by RequestThread and read on the UI thread after BeginInvoke; while it is null,
		/// ProgressCheck_Closing asks before closing.
		/// </summary>
		BrowserResponse m_response;
		UriBuilder m_baseUrl;
		UriBuilder m_oldbaseUrl;
		string m_url;
		string m_urlSetup;

		System.Windows.Forms.Timer m_timer;

		/// <summary>
		/// Starts the probe thread, then a one-shot timer that reactivates the window once after a
		/// second.
		/// </summary>
		private void ProgressCheck_Load(object sender, System.EventArgs e)
		{
			Thread thread = new Thread(new ThreadStart(RequestThread));
			thread.Start();
			m_timer = new System.Windows.Forms.Timer();
			m_timer.Tick += new EventHandler(this.Timer_Tick);
			m_timer.Interval = 1000;
			m_timer.Start();
			TopMost = true;
			Activate();
		}

		private void Timer_Tick(object myObject, EventArgs myEventArgs)
		{
			Activate();
			m_timer.Stop();
		}

		private void RequestThread()
		{
			try
			{
				foreach(UriBuilder b in m_urls)
				{
					// The probe path is appended by plain string concatenation: base path /app/
					// with argument SetupWizard.aspx gives /app/SetupWizard.aspx.
					UriBuilder b1 = new UriBuilder(b.Uri.AbsoluteUri);
					b1.Path = b1.Path + m_url;
					BrowserResponse response = new BrowserResponse(b1.Uri.AbsoluteUri);
					if (response != null)
					{
						// The first success wins and stops the loop. Among failures the first is
						// kept, but a 404 gives way to a later non-404 one. Because a connection
						// failure reports OK, the sequence 404, connection error, 500 keeps the
						// connection error.
						if (!response.Error)
						{
							m_baseUrl = b;
							m_response = response;
							break;
						}
						else
						{
							if (m_response == null || (m_response.StatusCode == HttpStatusCode.NotFound && response.StatusCode != HttpStatusCode.NotFound))
								m_response = response;
						}
					}
				}
			}
			catch{}
			// Controls may only be touched on their own thread, so completion is marshalled back
			// with BeginInvoke; it runs even if the loop threw.
			BeginInvoke(new MethodInvoker(CompleteRequest));
		}

		/// <summary>
		/// Takes the success path also when no response was recorded. On failure the dialog hides
		/// behind SendMailForm; Retry resets the labels, clears m_response and starts a new probe
		/// thread, and any other result exits the application.
		/// </summary>
		private void CompleteRequest()
		{
			if (m_response == null || !m_response.Error)
			{
				labelMarkChecking.Visible = false;
				labelChecking.Font = new Font(labelChecking.Font, labelStarting.Font.Style);
				labelMarkStarting.Visible = true;
				labelStarting.Font = new Font(labelStarting.Font, labelStarting.Font.Style | FontStyle.Bold);

				Application.Idle += new EventHandler(Application_Idle);
			}
			else 
			{
				SendMailForm f = new SendMailForm(m_response);
				Hide();
				f.Left = Left;
				f.Top = Top;
				if (f.ShowDialog() == DialogResult.Retry)
				{
					m_response = null;
					labelChecking.Font = new Font(labelChecking.Font, FontStyle.Bold);
					labelMarkChecking.Visible = true;
					labelMarkStarting.Visible = false;
					labelStarting.Font = new Font(labelStarting.Font, FontStyle.Regular);
					Thread thread = new Thread(new ThreadStart(RequestThread));
					thread.Start();
					Show();
					Activate();
				}
				else
					Application.Exit();
			}
		}

		private void Application_Idle(object sender, EventArgs e) 
		{
			// Unsubscribes at once so this runs a single time; removal works because delegates
			// compare by target and method.
			Application.Idle -= new EventHandler(Application_Idle);
			try
			{
				// Failures anywhere in this block, such as a missing key, a missing coreUrl node
				// or a service timeout, are swallowed, and the browser is still launched.
				if (m_oldbaseUrl != m_baseUrl)
				{
					RegistryKey controllerParameters = Registry.LocalMachine.OpenSubKey(
						String.Format(@"SOFTWARE\{0}\{1}", Constants.Manufacturer, Constants.RegKeyName), true);
					string installationPath = controllerParameters.GetValue("InstallationPath").ToString();

					System.IO.FileStream fs = System.IO.File.OpenWrite(System.IO.Path.Combine(installationPath, "bin/home.url"));
					string url = m_baseUrl.Uri.AbsoluteUri;
					// RootURL is stored first because the config update below reads it back from
					// the registry.
					controllerParameters.SetValue("RootURL", url);
					using(System.IO.TextWriter w = new System.IO.StreamWriter(fs))
					{
						w.WriteLine("[DEFAULT]");
						w.Write("BASEURL=//");
						w.WriteLine(url);
						w.WriteLine("[InternetShortcut]");
						w.Write("URL=");
						w.WriteLine(url);
					}

					string pth = System.IO.Path.Combine(installationPath, @"bin\ControllerService.exe.config");

					System.Xml.XmlDocument d = new System.Xml.XmlDocument();
					d.XmlResolver = null;
					d.Load(pth);
					System.Xml.XmlNode n = d.SelectSingleNode(@"configuration/appSettings/add[@key='coreUrl']");
					n.Attributes["value"].Value = controllerParameters.GetValue("RootURL").ToString();
					d.Save(pth);

					ServiceController sc = new ServiceController(Constants.ControllerServiceName);
					if (sc.Status != System.ServiceProcess.ServiceControllerStatus.Stopped)
					{
						sc.Stop();
					}
					// WaitForStatus throws when its 60-second timeout passes, which skips the
					// restart through the outer catch; the start wait below ignores its own
					// timeout.
					sc.WaitForStatus(System.ServiceProcess.ServiceControllerStatus.Stopped, new TimeSpan(0,0,0,60));
					if (sc.Status != System.ServiceProcess.ServiceControllerStatus.Running) 
					{
						sc.Start();
						try
						{
							sc.WaitForStatus(System.ServiceProcess.ServiceControllerStatus.Running, new TimeSpan(0,0,0,60));
						}
						catch
						{
						}
					}
				}
			}
			catch
			{
			}

			m_baseUrl.Path = m_baseUrl.Path + m_urlSetup.Trim();
			BrowserLauncher.Launch(m_baseUrl.Uri.AbsoluteUri);
			Close();
		}

		#region MainEntryPoint
		[STAThread]
		static void Main() 
		{
			// CustomAction returns true after the installer step, so the dialog runs only for
			// ordinary launches; any exception from either path is shown in a message box.
			try
			{
				if (!CustomAction())
					Application.Run(new ProgressCheck());
			}
			catch (Exception e)
			{
				MessageBox.Show(e.ToString());
			}
		}
		#endregion
	}
}
