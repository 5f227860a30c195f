/*
 * Runs as a setup step for an ASP.NET 1.x web application under IIS. On install it registers
 * ASP.NET, maps script handlers for the virtual directory, sets authentication bits and enables
 * the web service extension, then rewrites the installed config files. On uninstall it deletes
 * data folders and the COM+ application, stops the controller service and can drop the SQL Server
 * database. All file work is driven by the registry key named in the "key" context parameter,
 * whose InstallationPath, RootURL and Version values locate and fill the files. Install calls
 * OpenBackUp before writeDate: the first merges saved appSettings from the temp file into
 * web.config, and the second then stamps xcode and ProductVersion.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Configuration.Install;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.IO;
using System.Windows.Forms;
using System.DirectoryServices;
using System.Xml;
using System.ServiceProcess;
using System.Text.RegularExpressions;
using System.Data;
using Belronor.WiFiOwl.CommonTools;
using Interop.COMAdmin10;

namespace Belronor.WiFiOwl
{
	/// <summary>
	/// RunInstaller(true) makes the installer tools create this class and call Install or
	/// Uninstall, passing the setup parameters vdir, key and DBREMOVE through Context.
	/// </summary>
	[RunInstaller(true)]
	public class Installer : System.Configuration.Install.Installer
	{
		/// <summary>
		/// COM+ application name that removeComPlusApp deletes on both install and uninstall.
		/// </summary>
		private const string m_appName = "Wifi-Owl";//don't delete this line!
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// Combined with InstallationPath as a relative name. If the file exists the run is an
		/// update: OpenBackUp merges settings from it, and writeDate keeps the existing xcode.
		/// </summary>
		private string tempFile = "Updatefile.tmp"; //without "\" !!!
		private string mainFile = "web.config";
		/// <summary>
		/// ProductVersion and ProductionClass are skipped when backup settings are merged.
		/// ProductVersion is then written from the registry Version value instead.
		/// </summary>
		private string keyVers = "ProductVersion";
		private string keyProdClass = "ProductionClass";
		/// <summary>
		/// After a merge, setup_progress becomes update_process unless it already holds
		/// in_progress.
		/// </summary>
		private string valInProgress = "in_progress";
		private string valUpdateProgress = "update_process";
		private string keySetupProgress = "setup_progress";
		/// <summary>
		/// Filled by OpenBackUp from the registry Version value.
		/// </summary>
		private string valVers = "";

		public Installer()
		{
			InitializeComponent();
		}

		protected override void Dispose(bool disposing)
		{
			if(disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose (disposing);
		}

		public override void Install(IDictionary stateSaver)
		{
			string appDir="";
			// Turns the vdir parameter into an IIS path suffix: "owl" gives "/owl", and a missing
			// or empty value gives "/".
			appDir=Context.Parameters["vdir"];
			if(appDir == "" || appDir == null)
				appDir = "/";
			else
				appDir = "/"+appDir;

			string proc;	//full path to aspnet_regiis.exe

			//Register the current runtime
			proc=Path.Combine(RuntimeEnvironment.GetRuntimeDirectory(),"aspnet_regiis.exe");
			// "-i" registers the runtime this installer runs on. Waiting for exit makes sure the
			// registration is finished before the script maps are installed.
			ProcessStartInfo info = new ProcessStartInfo();
			info.FileName=proc;
			info.UseShellExecute=false;
			info.CreateNoWindow=true;
			info.Arguments="-i";
			Process.Start(info).WaitForExit();

			//Find the latest installed .NET 1.x
			DirectoryInfo currentFramework = new DirectoryInfo(RuntimeEnvironment.GetRuntimeDirectory());
			DirectoryInfo dotNetFrameworkDir = currentFramework.Parent;

			// Lists sibling framework folders such as "v1.1.4322", so the newest 1.x aspnet_regiis
			// is used for the script maps.
			DirectoryInfo[] versions = dotNetFrameworkDir.GetDirectories("v1.*");
			SortedList list=new SortedList();
			foreach(DirectoryInfo v in versions)
			{
				try
				{
					// "v1.1.4322" loses its leading "v" and parses as Version 1.1.4322. Folder
					// names that fail to parse, or duplicate versions, throw and are skipped.
					// SortedList keeps keys in ascending order.
					list.Add(new Version(v.Name.Remove(0,1)),v.FullName + "\\aspnet_regiis.exe");
				}
				catch{}
			}
			// The last entry is the highest version. If no folder parsed, proc still points at the
			// current runtime's tool.
			if(list.Count>0)
			{
				proc=list.GetByIndex(list.Count-1) as string;
			}

			// Metabase path under site 1. With vdir "owl" it is "W3SVC/1/ROOT/owl".
			string vd = "W3SVC/1/ROOT" + appDir;
			info = new ProcessStartInfo();
			info.FileName=proc;
			info.UseShellExecute = false;
			info.CreateNoWindow = true;
			// "-s" installs that version's script maps at the given metabase path.
			info.Arguments="-s " + vd;
			Process.Start(info).WaitForExit();
			DirectoryEntry root;
			if (Environment.OSVersion.Version >= new Version (5, 2))
			{
				// Only in Server 2003 and IIS 6.0, and only in IIS Native mode
				// enable the ASP.NET v1.1 Web service extension as Allowed rather than Prohibited
				root = new DirectoryEntry("IIS://localhost/W3SVC");
				foreach(object el in root.Properties["WebSvcExtRestrictionList"])
				{
					// Each restriction entry is a comma-separated list. The entry needed starts
					// with "0" and ends with the extension name, and only the first match is
					// enabled.
					string[] match = Regex.Split(el.ToString(),",");
					if (match.Length>=2)
						if(match[match.Length-1] == "ASP.NET v1.1.4322" && match[0] == "0")
						{
							root.Invoke("EnableWebServiceExtension","ASP.NET v1.1.4322");
							root.CommitChanges();
							break;
						}
				}
			}

			//Set authentication methods
			//and scriptmaps
			try
			{
				root = new DirectoryEntry("IIS://localhost/" + vd);
				// ORs bits 1 and 4 into the existing flags, so bits that are already set stay on.
				root.Properties["AuthFlags"].Value = Convert.ToInt32(root.Properties["AuthFlags"].Value) | 1 | 4;
				root.CommitChanges();
				// File entries under the directory can carry their own AuthFlags, so each
				// IIsWebFile child gets the same bits.
				foreach(DirectoryEntry child in root.Children)
				{
					if(child.SchemaClassName == "IIsWebFile")
					{
						child.Properties["AuthFlags"].Value = Convert.ToInt32(child.Properties["AuthFlags"].Value) | 1 | 4;
						child.CommitChanges();
					}
				}
			}
			catch(Exception)
			{
			}

			//Allow ASP.NET to run
			try
			{
				root = new DirectoryEntry("IIS://localhost/W3SVC");
				// Enables the "ASP.NET" application dependency on the web service. Failures are
				// ignored.
				root.Invoke("EnableApplication","ASP.NET");	
				root.CommitChanges();
			}
			catch(Exception)
			{}

            try
            {
                // Merges settings saved in the temp file into web.config. Its return code is
                // discarded and its exceptions are swallowed.
                OpenBackUp();
            }
            catch { }

            // Runs after the merge, so its xcode and ProductVersion values are written last.
            writeDate();

			//oldversion app
			removeComPlusApp(m_appName);

            // Single-argument OpenSubKey opens the key read-only, which is enough here because its
            // values are only read.
            Microsoft.Win32.RegistryKey m_key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(Context.Parameters["key"]);

            // A leftover urls.xml.tmp in the install folder is copied over urls.xml, replacing it.
            if (File.Exists(Path.Combine(m_key.GetValue("InstallationPath").ToString(), "urls.xml.tmp")))
            {
                // если в установочном каталоге остался файл urls.xml.tmp - восстановить его
                try
                {
                    File.Copy(Path.Combine(m_key.GetValue("InstallationPath").ToString(), "urls.xml.tmp"), Path.Combine(m_key.GetValue("InstallationPath").ToString(), "urls.xml"), true);
                }
                catch(Exception) { }
            }

			// Writes bin/home.url as an internet shortcut.
			FileStream fs=File.OpenWrite(Path.Combine(m_key.GetValue("InstallationPath").ToString(),"bin/home.url"));

			UriBuilder root_ = new UriBuilder(m_key.GetValue("RootURL").ToString());
			string shortut=root_.Uri.AbsoluteUri;
			
			TextWriter tw=new StreamWriter(fs);
			tw.WriteLine("[DEFAULT]");
			tw.Write("BASEURL=//");
			tw.WriteLine(m_key.GetValue("RootURL").ToString());
			tw.WriteLine("[InternetShortcut]");
			tw.Write("URL=");
			tw.WriteLine(shortut);
			tw.Close();

            // The controller service config must already contain an appSettings entry with key
            // coreUrl. Its value is replaced with RootURL.
            string keyFile = Path.Combine(m_key.GetValue("InstallationPath").ToString(), @"bin\ControllerService.exe.config");
            XmlDocument doc = new XmlDocument();
            doc.Load(keyFile);
            XmlNode node = doc.SelectSingleNode("configuration/appSettings/add[@key='coreUrl']");
            node.Attributes["value"].Value = m_key.GetValue("RootURL").ToString();
            doc.Save(keyFile);
		}
		
		public override void Uninstall(IDictionary stateSaver)
		{
			Microsoft.Win32.RegistryKey m_key=null;
			try
			{
				m_key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(Context.Parameters["key"]);
			}
			catch(Exception){ }

			// When UpdateFile.tmp exists the uninstall is part of an update, so the
			// reports\reports and logs folders are kept.
			if(!File.Exists(Path.Combine(m_key.GetValue("InstallationPath").ToString(), @"UpdateFile.tmp")))
            {

                try
                {
                    Directory.Delete(Path.Combine(m_key.GetValue("InstallationPath").ToString(), @"reports\reports"), true);
                }
                catch (Exception)
                {
                }
                try
                {
                    Directory.Delete(Path.Combine(m_key.GetValue("InstallationPath").ToString(), "logs"), true);
                }
                catch (Exception)
                {
                }
            }


            try
            {
                // Resolves to agent\win\wifiowlagent.msi.log under InstallationPath.
                File.Delete(Path.Combine(m_key.GetValue("InstallationPath").ToString(),
                    String.Format(@"agent\win\{0}.log", "wifiowlagent.msi")));
            }
            catch (Exception)
            {
            }


			removeComPlusApp(m_appName);

			try
			{
				// StopService logs its own errors and does not rethrow them, so uninstall
				// continues either way.
				StopService(ProductEnvironment.ControllerServiceName);
			}
			catch{}
            
            // drop database
			Context.LogMessage("Removing database:");

            try
            {
                // if connection is correct
                if (Context.Parameters["DBREMOVE"] != null && Context.Parameters["DBREMOVE"] != "")
                {
                    string ConnStr = Context.Parameters["DBREMOVE"];

                    string keyWord = "database";
                    string dbName = null;
                    // A case-insensitive search for "database" in the connection string. If it is
                    // absent, no connection is tried and "Can't find database name" is logged.
                    int iPosStart = ConnStr.ToLower().IndexOf(keyWord);

                    if (iPosStart >= 0)
                    {
                        // try remove database with sql
                        try
                        {
                            System.Data.SqlClient.SqlConnection myConnection = new System.Data.SqlClient.SqlConnection(ConnStr);
                            // Read from the connection string before the connection is opened.
                            dbName = myConnection.Database;
                            if (dbName != null)
                            {
                                Context.LogMessage(String.Format("\tStart removing database {0}", dbName));

                                myConnection.Open();
                                // Switches to master because a database cannot be dropped while
                                // the connection is using it.
                                myConnection.ChangeDatabase("master");

                                System.Data.SqlClient.SqlCommand cmd = myConnection.CreateCommand();
                                // Quotes the name as an identifier and doubles embedded quotes, so
                                // my"db becomes "my""db".
                                cmd.CommandText = String.Format("DROP DATABASE \"{0}\"", dbName.Replace("\"", "\"\""));
                                cmd.ExecuteNonQuery();

                                myConnection.Close();

                                Context.LogMessage("\tDatabase removed successfully");
                            }
                        }
                        catch (Exception ex)
                        {
                            Context.LogMessage("\tException: " + ex.Message);

                            Context.LogMessage("\tTry by SQLDMO");
                        } 
                    }

                    // Reached with null only when the keyword was missing. After a failure past
                    // this point the name is already set.
                    if (dbName == null)
                    {
                        Context.LogMessage("\tCan't find database name");
                    }
                }
                else
                {
                    Context.LogMessage("\tNo need.");
                }
            }
            catch (Exception ex)
            {
                Context.LogMessage("\tException: " + ex.Message);
                Context.LogMessage("\tRemoving failed.");
            }
		}

        private void StopService(string srvname)
        {
            try
            {
                ServiceController Controller = new ServiceController(srvname);
                Context.LogMessage(srvname + " now " + Controller.Status.ToString());
                if (Controller.Status != ServiceControllerStatus.Stopped)
				{
					// ContinuePending serves as a "no wait needed" marker. It cannot collide with
					// a real target, because a ContinuePending service is mapped to Running.
					ServiceControllerStatus NReqStatus = ServiceControllerStatus.ContinuePending;
					switch(Controller.Status)
					{
						case ServiceControllerStatus.StartPending:
						case ServiceControllerStatus.ContinuePending:
							NReqStatus = ServiceControllerStatus.Running;
							break;

						case ServiceControllerStatus.PausePending:
							NReqStatus = ServiceControllerStatus.Paused;
							break;

						case ServiceControllerStatus.StopPending:
							NReqStatus = ServiceControllerStatus.Stopped;
							break;
					}
					// A service in a pending state is given up to 10 seconds to settle before the
					// decision to stop it. WaitForStatus throws on timeout, and that exception is
					// logged by the catch below.
					if (NReqStatus != ServiceControllerStatus.ContinuePending)
					{
						Context.LogMessage(String.Format("Wait while status of {0} service is {1} (timeout 10 sec)", srvname, NReqStatus.ToString()));
						Controller.WaitForStatus(NReqStatus, TimeSpan.FromSeconds(10));
						Context.LogMessage(srvname + " now " + Controller.Status.ToString());
					}
					// Uses the status after any wait. A still-pending service aborts with an
					// error, Paused or Running is stopped, and Stopped needs nothing.
					switch(Controller.Status)
					{
						case ServiceControllerStatus.PausePending:
						case ServiceControllerStatus.StartPending:
						case ServiceControllerStatus.ContinuePending:
						case ServiceControllerStatus.StopPending:
							throw new Exception(String.Format("Service {0} pending longer than 10 sec", srvname));

						case ServiceControllerStatus.Paused:
						case ServiceControllerStatus.Running:
							Context.LogMessage(String.Format("Stopping service {0}", srvname));
							Controller.Stop();
							Context.LogMessage(String.Format("Waiting while status of {0} service is Stopped (timeout 10 sec)", srvname));
							Controller.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(10));
							if (Controller.Status != ServiceControllerStatus.Stopped)
							{
								throw new Exception(String.Format("Service {0} pending long than 10 sec", srvname));
							}
							break;
					}
				}
			}
			catch(Exception ex)
			{
				Context.LogMessage("Exception: " + ex.Message);
			}
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			components = new System.ComponentModel.Container();
		}
		#endregion
		
		private void removeComPlusApp(string appName)
		{
			try
			{
				ICOMAdminCatalog adminCatalog = new COMAdminCatalogClass();
				ICatalogCollection apps = adminCatalog.GetCollection("Applications") as ICatalogCollection;
				apps.Populate();
				// Removes only the first application whose Name matches. The loop breaks right
				// after Remove, so later indices are not read after they shift.
				for (int i=0; i<apps.Count; ++i)
				{
					String name=(apps[i] as ICatalogObject).Name as String;
					if (name == appName)
					{
						apps.Remove(i);                                     
						break;
					}   
				}                            
				// Commits the removal. With no match, nothing is changed. Any COM+ failure is
				// ignored.
				apps.SaveChanges();          
			}
			catch
			{
			}
		}

		private void writeDate()
		{
			Microsoft.Win32.RegistryKey m_key=null;
			try
			{
				m_key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(
					Context.Parameters["key"]);
			}
			catch(Exception)
			{
				// With no registry key, web.config is left untouched.
				return;
			}

			string tempFileName=Path.Combine(m_key.GetValue("InstallationPath").ToString(),tempFile);

			XmlDocument doc = new XmlDocument();
			string webConfig=Path.Combine(m_key.GetValue("InstallationPath").ToString(),"web.config"); 
			doc.Load(webConfig);

			// The XPath selects the value attribute node itself, so setting its Value rewrites the
			// attribute in place.
			XmlNode xcode= doc.SelectSingleNode("configuration/appSettings/add/@value[../@key='xcode']");
			// Ticks since 1980-01-01 UTC, in 100-nanosecond units. One day after that date gives
			// 864000000000.
			TimeSpan delta = DateTime.UtcNow - new DateTime(1980,01,01);
			// xcode is only written on a fresh install. On an update, the value merged from the
			// backup is kept.
			if (!File.Exists(tempFileName))
			{

				if (xcode ==null)
				{
					XmlNode appNode = doc.SelectSingleNode("configuration/appSettings");
					XmlElement appEl = doc.CreateElement("add");
					appEl.SetAttribute("key","xcode");
					appEl.SetAttribute("value",delta.Ticks.ToString());
					appNode.AppendChild(appEl);
				}
				else
				{
					xcode.Value=delta.Ticks.ToString();

				}
			}
			// ProductVersion is always written from the registry Version value, adding the entry
			// if it is missing.
			xcode= doc.SelectSingleNode("configuration/appSettings/add/@value[../@key='ProductVersion']");
			string vers= m_key.GetValue("Version").ToString();
			if (xcode ==null)
			{
				XmlNode appNode = doc.SelectSingleNode("configuration/appSettings");
				XmlElement appEl = doc.CreateElement("add");
				appEl.SetAttribute("key","ProductVersion");
				appEl.SetAttribute("value",vers);
				appNode.AppendChild(appEl);
			}
			else
			{
				xcode.Value=vers;

			}

			doc.Save(webConfig);
		}

		/// <summary>
		/// Returns 0 after a merge, 1 when there is no temp file, -2 when web.config is missing,
		/// and -1 when the registry key cannot be opened (after a message box).
		/// </summary>
		private int OpenBackUp()
		{
			int ret=0;
			Microsoft.Win32.RegistryKey m_key=null;
			try
			{
				m_key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(
					Context.Parameters["key"]);
			}
			catch(Exception)
			{
				MessageBox.Show("Could not open Sub_Key","OPEN_BACK_UP_ERROR");
				return -1;
			}

			string tempFileName=Path.Combine(m_key.GetValue("InstallationPath").ToString(),tempFile);

			string mainFileName=Path.Combine(m_key.GetValue("InstallationPath").ToString(),mainFile);

			valVers= m_key.GetValue("Version").ToString();

			if (File.Exists(tempFileName))
			{
				if (File.Exists(mainFileName))
				{
					XmlDocument tmpDoc = new XmlDocument();
					XmlDocument doc = new XmlDocument();
					tmpDoc.Load(tempFileName);
					doc.Load(mainFileName);

					XmlNodeList tmpAppSet= tmpDoc.SelectNodes("configuration/appSettings/add");
					XmlNode mainDocNode =doc.SelectSingleNode("configuration/appSettings"); 

					foreach (XmlNode item in tmpAppSet)
					{
						// Copies every add entry that has both key and value, except
						// ProductionClass and ProductVersion. Entries missing in web.config are
						// appended, and existing ones get their value overwritten or added.
						if (item.Attributes["key"]!=null && item.Attributes["value"]!=null && item.Attributes["key"].Value.ToString()!=keyProdClass
							&& item.Attributes["key"].Value.ToString()!= keyVers)
						{ //если рассматриваемы ключ не равен production class и версия продукта

							XmlNode tmp = mainDocNode.SelectSingleNode(
								string.Format("add[@key='{0}']",item.Attributes["key"].Value));
							if (tmp==null)
							{
								// создание ключа 
								XmlElement xmlElem = doc.CreateElement("add");
								xmlElem.SetAttribute("key",item.Attributes["key"].Value);
								xmlElem.SetAttribute("value",item.Attributes["value"].Value);
								mainDocNode.AppendChild(xmlElem);
							}
							else 
							{
								if (tmp.Attributes["value"] == null)
								{
									XmlAttribute attr=doc.CreateAttribute("value");
									attr.Value=item.Attributes["value"].Value.ToString();
									tmp.Attributes.Append(attr);	
								}
								else
								{
									tmp.Attributes["value"].Value=item.Attributes["value"].Value.ToString();
								}
							}

						}
					}

					// ProductVersion is set from the registry version, because the backup's
					// version was skipped in the loop.
					XmlNode xcode= mainDocNode.SelectSingleNode(
						string.Format("add[@key='{0}']",keyVers));

					//Update ProductVersion

					if (xcode ==null)
					{
		
						XmlElement xmlElem = doc.CreateElement("add");
						xmlElem.SetAttribute("key",keyVers);
						xmlElem.SetAttribute("value",valVers);
						mainDocNode.AppendChild(xmlElem);
					}
					else 
					{
						if (xcode.Attributes["value"] == null)
						{
							XmlAttribute attr=doc.CreateAttribute("value");
							attr.Value=valVers;
							xcode.Attributes.Append(attr);	
						}
						else
						{
							xcode.Attributes["value"].Value=valVers;
						}
					}

					//Set up progress state

					xcode= mainDocNode.SelectSingleNode(
						string.Format("add[@key='{0}']",keySetupProgress));

					if (xcode ==null)
					{
		
						XmlElement xmlElem = doc.CreateElement("add");
						xmlElem.SetAttribute("key",keySetupProgress);
						xmlElem.SetAttribute("value",valUpdateProgress);
						mainDocNode.AppendChild(xmlElem);
					}
					else 
					{
						if (xcode.Attributes["value"] == null)
						{
							XmlAttribute attr=doc.CreateAttribute("value");
							attr.Value=valUpdateProgress;
							xcode.Attributes.Append(attr);	
						}
						else
						{
							// Example: "done" becomes "update_process", while "in_progress" is
							// left as it is.
							if (xcode.Attributes["value"].Value.ToString()!=valInProgress)
							{
								xcode.Attributes["value"].Value=valUpdateProgress;
							}
						}
					}


					// The merged result overwrites web.config. The temp file itself is left in
					// place.
					doc.Save(mainFileName);
				}
				else
				{
					ret=-2;
				}
			}
			else
			{			
				ret=1;
			}

			return ret;
		}
	}
}
