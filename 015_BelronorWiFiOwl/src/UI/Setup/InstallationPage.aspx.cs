/*
 * Carries out the server-side steps of a setup wizard page. It lists local networks and SQL Server
 * databases as HTML option markup, writes the chosen connection string into the config files,
 * creates or checks the database, and seeds the configuration model with an organization, site,
 * agent, SMTP server and alert receiver. It can also schedule a network rescan task. The install_*
 * methods report failure by returning false and leaving the message in ErrorMessage and the
 * exception in Exception, while progress goes out through the OnProgress event. ModelMigratorLog
 * gathers migration notes during database initialization and saves them once it ends.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.ServiceProcess;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Xml;
using System.IO;
using System.Configuration;
using Microsoft.Win32;
using Belronor.WiFiOwl.Config;
using Belronor.WiFiOwl.Config.ModelMigration;
using Belronor.WiFiOwl.Model;
using Belronor.WiFiOwl.Utils;
using Belronor.WiFiOwl.DbApi;
using Belronor.WiFiOwl.Rules;
using Belronor.WiFiOwl.UI;
using Belronor.WiFiOwl.InstallTools;
using Belronor.WiFiOwl.ScheduledTasks;
using Belronor.WiFiOwl.CommonTools;
using Belronor.WiFiOwl.Agent;
using Belronor.WiFiOwl.DataReceiver;
using Belronor.WiFiOwl.UI.CommonCtrls;
using Belronor.WiFiOwl.UI.SchTasks;

using Attribute = Belronor.WiFiOwl.Config.Attribute;

namespace Belronor.WiFiOwl.UI.Setup
{
    public class InstallationPage : GenericPage
    {
        /// <summary>
        /// Names of services whose names start with MSSQL and that were running when last gathered.
        /// _gatherRunningSqlServices and processLocalMSSQLInstances append to it, and
        /// _handleMsdeCrush reads it to restart any of them that have since stopped. Nothing clears
        /// it, so a name can appear more than once after repeated gathering.
        /// </summary>
        private ArrayList m_runningSqlServiceNames = new ArrayList();

        /// <summary>
        /// Filled by the install_* methods, createAlertReceiver and install_connectToDb when they
        /// fail, so a caller checks these after a false return; only install_connectToDb resets
        /// ErrorMessage to empty before it starts.
        /// </summary>
        public string ErrorMessage = "";
        public Exception Exception = null;

        /// <summary>
        /// Receives a percentage from the setup steps and from ModelMigratorLog;
        /// install_connectToDb also sends -1 once the connection string has been written to the
        /// controller config.
        /// </summary>
        public delegate void ClassProgressHandler(int progress);
        public event ClassProgressHandler OnProgress;

        /// <summary>
        /// Set to true by install_agent, together with m_siteId, when discovery was asked for and
        /// exactly one organization, site and agent were found.
        /// </summary>
        public bool m_discoveryRequested = false;
        public int m_siteId = 0;
		public int m_deploymentActionId = 0;
		public int m_discoveryActionId = 0;

        /// <summary>
        /// Windows account name the page runs under, captured in OnLoad and passed to database
        /// initialization.
        /// </summary>
        protected string aspUserName = "";

        /// <summary>
        /// Raises OnProgress only when something has subscribed, so steps can report progress
        /// without checking for listeners; the nested ModelMigratorLog calls it too.
        /// </summary>
        private void SetStepProgressRate(int progress)
        {
            if (OnProgress != null)
                OnProgress(progress);
        }

        /// <summary>
        /// Reads web.config as raw text and returns what follows the first occurrence of "VName="
        /// up to the next semicolon, e.g. a file containing "server=srv;database=db;" gives "db"
        /// for ReadConfig("database"). The match is a plain case-sensitive substring search
        /// anywhere in the file, not an XML lookup.
        /// </summary>
        public string ReadConfig(string VName)
        {
			string a = Request.PhysicalApplicationPath + "\\web.config";
            StreamReader sr = File.OpenText(a);
            string text;
            text = sr.ReadToEnd();
            sr.Close();
            VName += "=";
            int z = text.IndexOf(VName) + VName.Length;
            // The value ends at the first semicolon after the name, so a value that is last in the
            // string and has no trailing semicolon is not covered by this search.
            int k = text.IndexOf(";", z);

			return text.Substring(z, k - z);
        }

		[Obsolete("Use SetAppConfigKeys")]
        private void UpdateConfig(string VName, string Value)
        {
			string a = Request.PhysicalApplicationPath + "\\web.config";
            StreamReader sr = File.OpenText(a);
            string text;
            text = sr.ReadToEnd();
            VName += "=";
            int z = text.IndexOf(VName) + VName.Length;
            int k = text.IndexOf(";", z);
            sr.Close();
            StreamWriter sw = File.CreateText(a);
            text = text.Remove(z, k - z);
            text = text.Insert(z, Value);
            sw.Write(text);
            sw.Close();
        }

		[Obsolete("Use SetAppConfigKeys")]
        private void UpdateConfig(string file, string VName, string Value)
        {
			string a = Request.PhysicalApplicationPath + "\\" + file;
            StreamReader sr = File.OpenText(a);
            string text;
            text = sr.ReadToEnd();
            VName += "=";
            int z = text.IndexOf(VName) + VName.Length;
            int k = text.IndexOf(";", z);
            sr.Close();
            StreamWriter sw = File.CreateText(a);
            text = text.Remove(z, k - z);
            text = text.Insert(z, Value);
            sw.Write(text);
            sw.Close();
        }

        /// <summary>
        /// Add or update specified app settings in the application config file
        /// </summary>
        /// <param name="dictionary"></param>
        public void SetAppConfigKeys(IDictionary dictionary)
        {
            // In an ASP.NET application the AppDomain's configuration file is its web.config, so
            // this overload updates the running site's own settings.
            SetAppConfigKeys(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile,
                dictionary);
        }

        /// <summary>
        /// Updates the value of each appSettings "add" element whose key is in the dictionary and
        /// appends new "add" elements for the rest, then saves the file over itself. Keys are
        /// matched exactly and case-sensitively, and each value must be a string because of the
        /// casts. An appSettings element must exist whenever there are keys left to append.
        /// </summary>
        public static void SetAppConfigKeys(string configFileName, 
            IDictionary dictionary)
        {
            // Works on a copy so the removals below leave the caller's dictionary untouched.
            Hashtable ht = new Hashtable(dictionary);
            XmlDocument doc = new XmlDocument();
            doc.Load(configFileName);
            XmlNode root = doc.DocumentElement;
            XmlElement appSettingsElement = null;
            //Search the appSettings and update keys by Hashtable
            foreach(XmlNode node in root.ChildNodes)
            {
                if (node.Name == "appSettings")
                {
                    // If the file has several appSettings elements, the last one seen receives the
                    // appended keys.
                    appSettingsElement = (XmlElement)node;
                    foreach(XmlNode appSettingItem in node.ChildNodes)
                    {
                        if (appSettingItem.Name == "add")
                        {
                            XmlAttribute attr = (XmlAttribute)
                                appSettingItem.Attributes.GetNamedItem("key");
                            if (ht.Contains(attr.Value))
                            {
                                ((XmlElement)appSettingItem).
                                    SetAttribute("value", (string)ht[attr.Value]);
                                // Removing a matched key leaves only the keys not yet present in
                                // the file for the append loop below.
                                ht.Remove(attr.Value);
                            }
                        }
                    }
                }
            }
            IDictionaryEnumerator en = ht.GetEnumerator();
            while(en.MoveNext())
            {
                //add new keys
                XmlNode newKeyNode = doc.CreateElement("add");
                // One variable is reused for both the key and value attributes; each is created
                // fresh before it is appended.
                XmlAttribute keyAttribute = doc.CreateAttribute("key");
                keyAttribute.Value = (string)en.Key;
                newKeyNode.Attributes.Append(keyAttribute);
                keyAttribute = doc.CreateAttribute("value");
                keyAttribute.Value = (string)en.Value;
                newKeyNode.Attributes.Append(keyAttribute);
                appSettingsElement.AppendChild(newKeyNode);
            }
            // Saving rewrites the whole document, so any formatting XmlDocument does not keep is
            // lost.
            doc.Save(configFileName);
        }


        /// <summary>
        /// Reads the identity before base.OnLoad raises the Load event, so Load handlers already
        /// see aspUserName.
        /// </summary>
        override protected void OnLoad(EventArgs e)
        {
            aspUserName = System.Security.Principal.WindowsIdentity.GetCurrent().Name;
            base.OnLoad (e);
        }

        public ArrayList GetNetworksArray()
        {
            ArrayList networks = new ArrayList();
            ArrayList Ifs = InstallTools.InstallTools.ListAvailableNetworks();
            for( int i = 0; i < Ifs.Count; i += 2 )
            {
                string strAddress = Ifs[i] as string;
                string strMask = Ifs[i + 1] as string;
                byte[] ipadress = GetIPBytes( strAddress );
                byte[] ipmask = GetIPBytes( strMask );
                string network = "";
				if ( ipadress[0] != 0 && ipmask[0] != 0 )
				{
					for( int j = 0; j < 4; j ++ )
					{
						if ( j > 0 )
							network += ".";
						if ( ipmask[j] != 255 )
						{
							if ( ipmask[j] != 0 )
							{
								// Range for a partial mask: the network octet plus one up to the
								// broadcast octet minus one, e.g. 70 & 192 = 64, giving 65 to 64 +
								// 63 - 1 = 126.
								int n1 = ipadress[j] & ipmask[j];
								int n2 = n1 + 1;
								int n3 = n1 + ( 255 ^ ipmask[j] ) - 1;
								network += n2 + "-" + n3;
							}
							else
								network += "*";
						}
						else
							network += ipadress[j];
					}
					if ( networks.IndexOf( network ) < 0 )
						networks.Add( network );
				}
			}
			return networks;
        }

        /// <summary>
        /// Wraps each network pattern in an option element whose value and text are the same
        /// pattern, for a select list on the page.
        /// </summary>
        public string GetNetworks()
        {
            string inner = "";
            ArrayList networks = GetNetworksArray();
            foreach ( string network in networks )
                inner += String.Format( "<option value=\"{0}\">{0}</option>", network);
            return inner;
        }

        /// <summary>
        /// Fills SqlServers with an option per reachable instance and DataBases with one select per
        /// instance, named after the instance and listing its user databases alphabetically. It
        /// first tries to start the controller service and then asks the controller to discover SQL
        /// servers. Each instance is queried over Windows authentication against master, with a
        /// fallback to the SQL-DMO listing. An instance that cannot be connected to or is older
        /// than version 8 is left out of both outputs. Errors outside the per-instance handling are
        /// logged and rethrown.
        /// </summary>
        public void GetDataBases( out string SqlServers, out string DataBases )
        {
            SqlServers = "";
            DataBases = "";
            string progName = String.Concat( Environment.MachineName.ToLower(), "\\" );
            try
            {
                bool bSqlDmoIsRun = false;
                try
                {
                    // Waits up to 30 seconds for the controller service to start; any failure here
                    // is swallowed so discovery is still attempted.
                    ServiceController sc = new ServiceController( Belronor.WiFiOwl.CommonTools.ProductEnvironment.ControllerServiceName );
                    if( sc.Status != ServiceControllerStatus.Running )
                    {
                        Log.write(LogLevel.Info, "ControllerService is not running" );
                        sc.Start();
                        sc.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromSeconds(30) );
                        Log.write(LogLevel.Info, "ControllerService has been started" );
                    }
                }
                catch {}

                ArrayList sList = Belronor.WiFiOwl.Agent.Manager.getController().discoverSQLServers( true, ref bSqlDmoIsRun );
                foreach ( string instance in sList )
                {
                    Log.write(LogLevel.Info, String.Format( ".......Connect to SQLServer '{0}'", instance ) );

                    string dbl = "";
                    SortedList dbs = null;

                    // Becomes true only after the connection opens, so a failed connect skips the
                    // instance while a later failure falls back to the SQL-DMO listing; a version
                    // below 8 sets it back to false so that server is skipped.
                    bool tryToUseDmo = false;
                    
                    try 
                    {
                        dbs = new SortedList();
						
						string connectionString = String.Format( "server={0};database=master;integrated security=sspi", QuoteConnectionStringValue( instance ) );
						
						SqlConnection con = new SqlConnection( connectionString );
						con.Open();
						tryToUseDmo = true;
						
						DataSet resSet = new DataSet();
						SqlDataAdapter dataAdapter = 
							new SqlDataAdapter( string.Format( "exec xp_msver" ), con );
													
						dataAdapter.Fill(resSet, "Versions");
						// xp_msver returns one row per property; column 3 holds the text form of
						// the value, e.g. "8.00.2039", whose major part is 8.
						DataRow[] rows = resSet.Tables["Versions"].Select("Name = 'ProductVersion'");
						if (rows.Length > 0)
						{
							Version ver = new Version(rows[0][3].ToString());
							if (ver.Major < 8)
							{
								tryToUseDmo = false;
								throw new Exception("SQLServer version is lower than 8.0");
							}
						}
						else {
							// With no ProductVersion row the flag is still true, so this failure
							// leads to the SQL-DMO fallback instead of skipping the instance.
							throw new Exception("Cannot get SQLServer version");
						}

						SqlCommand cmd = new SqlCommand( "SELECT name FROM sysdatabases", con );
						SqlDataReader reader = cmd.ExecuteReader();
						while ( reader.Read() )
						{
							string database = reader.GetValue( 0 ) as String;
							// System databases and the pubs sample are left out of the list.
							if ( database != "master" && database != "model" && 
								database != "msdb" && database != "pubs" && 
								database != "tempdb" )
							{
								// A SortedList keyed by name makes the options come out in
								// alphabetical order.
								dbs.Add( database, database );
							}
						}
						con.Close();
                    
                    }

                    catch( Exception e )
                    {
                        Log.write(LogLevel.Warn, ".......Exception: " + e.Message );
						if (!tryToUseDmo)
							continue;
						
						Log.write(LogLevel.Info, ".......Try reconnect by SQLDMO" );
                        try
                        {
                            ArrayList alDmo = InstallTools.InstallTools.ListSQLServerDatabases( instance );
                            // A fresh list drops any names the direct query added before it
                            // failed.
                            dbs = new SortedList();
                            foreach( string db in alDmo )
                                dbs.Add( db, db );
                        }
                        catch( Exception e1 )
                        {
                            Log.write(LogLevel.Warn, ".......Exception: " + e1.Message );
                            continue;
                        }
                    }

                    for( int j = 0; j < dbs.Count; j++ )
                    {
                        string db = dbs.GetByIndex( j ) as String;
                        Log.write(LogLevel.Info, String.Format( "............Base : {0}", db ) );
                        dbl += String.Format( "<option value=\"{0}\">{0}</option>\n", db );
                    }
                    SqlServers += String.Format( "<option value=\"{0}\">{0}</option>\n", instance );
                    // The select is named after the instance, so the page can pair the database
                    // list with the server chosen from SqlServers.
                    DataBases += String.Format( "<select name=\"{0}\">\n{1}</select>", instance, dbl );
                }
            }

            catch( Exception e )
            {
                Log.write(LogLevel.Error, "GetDataBases FAILED: " + e.ToString() );
                throw;
            }
        }

        /// <summary>
        /// Quotes a connection-string value only when needed. "srv\inst" stays as it is, and "a;b"
        /// or a value with leading or trailing spaces becomes "\"a;b\"". A value containing a
        /// double quote but no single quote is wrapped in single quotes, and one containing both
        /// kinds is wrapped in double quotes with inner double quotes doubled. Null gives an empty
        /// string.
        /// </summary>
        private static string QuoteConnectionStringValue( string value )
        {
            if ( value == null )
                return "";
            if ( value.IndexOfAny( new char[] { ';', '\'', '"' } ) < 0 && value.Trim() == value )
                return value;
            if ( value.IndexOf( '"' ) < 0 )
                return "\"" + value + "\"";
            if ( value.IndexOf( '\'' ) < 0 )
                return "'" + value + "'";
            return "\"" + value.Replace( "\"", "\"\"" ) + "\"";
        }

        /// <summary>
        /// Expects a dotted IPv4 string with at least four parts; fewer parts, a non-numeric part
        /// or a part above 255 makes Split indexing or Byte.Parse throw.
        /// </summary>
        private byte[] GetIPBytes( string ip )
        {
            byte[] ipaddr = new byte[4];
            string[] addr = ip.Split( '.' );
            for( int i = 0; i < 4; i++ )
                ipaddr[i] = Byte.Parse( addr[i] );
            return ipaddr;
        }

        /// <summary>
        /// Runs one step per component by creating an instance and disposing it where the type is
        /// used in a using block; FingerprintsHelper is only created. Each step has its own try
        /// block, so a failure is logged and the next step still runs. The overall entry is logged
        /// as OK even when steps failed.
        /// </summary>
        public void registerComPlus()
        {
            string methodName = "Register COM+";
            Log.writeStart( LogLevel.Error, methodName );
            
            string stepName = "Register DbApi.Database";
            Log.writeStart( LogLevel.Error, stepName );

            try
            {
                using (new Belronor.WiFiOwl.DbApi.Database())
                {
                    Log.writeOk( LogLevel.Error, stepName );
                }
            }
            catch( Exception e )
            {
                Log.writeException( LogLevel.Error, e );
                Log.writeFailed( LogLevel.Error, stepName );
            }

            stepName = "Register Config.Configuration";
            Log.writeStart( LogLevel.Error, stepName );
            try
            {
                using (new Belronor.WiFiOwl.Config.Configuration())
                {
                    Log.writeOk( LogLevel.Error, stepName );
                }
            }
            catch( Exception e )
            {
                Log.writeException( LogLevel.Error, e );
                Log.writeFailed( LogLevel.Error, stepName );
            }

            stepName = "Register DataReceiver.TaskResultProcessor";
            Log.writeStart( LogLevel.Error, stepName );
            try
            {
                using (new Belronor.WiFiOwl.DataReceiver.TaskResultProcessor())
                {
                    Log.writeOk( LogLevel.Error, stepName );
                }
            }
            catch( Exception e )
            {
                Log.writeException( LogLevel.Error, e );
                Log.writeFailed( LogLevel.Error, stepName );
            }

            stepName = "Register DataReceiver.FingerprintsHelper";
            Log.writeStart( LogLevel.Error, stepName );
            try
            {
                new Belronor.WiFiOwl.DataReceiver.FingerprintsHelper();
                Log.writeOk( LogLevel.Error, stepName );
            }
            catch( Exception e )
            {
                Log.writeException( LogLevel.Error, e );
                Log.writeFailed( LogLevel.Error, stepName );
            }

            stepName = "Register DataReceiver.BackgroundTasks";
            Log.writeStart( LogLevel.Error, stepName );
            try
            {
                using (new Belronor.WiFiOwl.DataReceiver.BackgroundTasks())
                {
                    Log.writeOk( LogLevel.Error, stepName );
                }
            }
            catch( Exception e )
            {
                Log.writeException( LogLevel.Error, e );
                Log.writeFailed( LogLevel.Error, stepName );
            }

            Log.writeOk( LogLevel.Error, methodName );
        }

        /// <summary>
        /// Creates the reports folders and the log folder, then grants the given account rights on
        /// them and on urls.xml and bin\license.txt. Directory.CreateDirectory does nothing when a
        /// folder already exists, so the method can run again.
        /// </summary>
        public void grantFileAccessRights(string user) {

            string methodName = "Grant files access rights to ASPNET";
            Log.writeStart( LogLevel.Error, methodName );
	
			// Paths are built by plain concatenation, which relies on AppDomainAppPath ending with
			// a directory separator.
			string workdir = System.Web.HttpRuntime.AppDomainAppPath;
			
			//create reports directories
			Directory.CreateDirectory (workdir + "reports");
            InstallTools.InstallTools.grantAccessRightsOnFile( workdir + "reports", user );
            InstallTools.InstallTools.grantAccessRightsOnFile( workdir + "urls.xml", user );
            InstallTools.InstallTools.grantAccessRightsOnFile( workdir + @"bin\license.txt", user );
            
            Directory.CreateDirectory (workdir + @"reports\reports");
            InstallTools.InstallTools.grantAccessRightsOnFile( workdir + @"reports\reports", user );

            Directory.CreateDirectory (AppCfg.Logs_Path);
            InstallTools.InstallTools.grantAccessRightsOnFile( AppCfg.Logs_Path, user );
			
            Log.writeOk( LogLevel.Error, methodName );
        }
		
		/// <summary>
		/// Looks under HKLM\SOFTWARE\ plus the brand for application subkeys starting with the
		/// product prefix, excluding the key named exactly by that prefix. For each one it loads
		/// the web.config at its InstallationPath and reads the server and database from its
		/// connectionString setting. It returns false and sets appname to that subkey at the first
		/// case-insensitive match on both values, and returns true when none match.
		/// </summary>
		private bool _checkIfDbUsedByAnotherProductionClassForBrand( string brand, string dbname, string svrname, ref string appname )
		{
			RegistryKey isk = Registry.LocalMachine.OpenSubKey( "SOFTWARE\\" + brand );
			if( isk != null )
			{
				string[] sks = isk.GetSubKeyNames();
				foreach( string sk in sks )
				{
					if( sk.StartsWith( "Wifi-Owl" ) && sk != "Wifi-Owl" )
					{
						Log.write( LogLevel.Error, "Found '{0}' application key", sk );
						
						RegistryKey ask = isk.OpenSubKey( sk );
						string webSitePhysFolder = ask.GetValue( "InstallationPath" ) as string;
						if( webSitePhysFolder != null )
						{
							try {
								XmlDocument doc = new XmlDocument();
								doc.Load( Path.Combine( webSitePhysFolder, "web.config" ) );
								XmlNode rootNode = doc.DocumentElement;
								XmlNode settingNode = rootNode.SelectSingleNode( "//appSettings/add[@key='connectionString']" );
								if( settingNode != null )
								{
									string cstring = settingNode.Attributes[ "value" ].Value;
									Match match;
									string xdbname;
									// Takes the text after "database=" up to the next semicolon or
									// the end, when the key is at the start or right after a
									// semicolon; e.g. "server=srv;database=db;integrated
									// security=sspi" gives "db" here and "srv" below.
									match = Regex.Match( cstring, "(?<=(^|;)database=).*?(?=($|;))", RegexOptions.IgnoreCase );
									xdbname = match == Match.Empty ? "" : match.Value;
									match = Regex.Match( cstring, "(?<=(^|;)server=).*?(?=($|;))", RegexOptions.IgnoreCase );
									string xsvrname;
									xsvrname = match == Match.Empty ? "" : match.Value;
									Log.write( LogLevel.Error, "'{0}' uses svr='{1}' and 'db='{2}'", sk, xsvrname, xdbname );
									// Both server and database must match, ignoring case, for the
									// other application to count as using this database.
									if( String.Compare( xdbname, dbname, true ) == 0 && 
										String.Compare( xsvrname, svrname, true ) == 0 )
									{
										appname = sk;
										return false;
									}
								}
							}
							catch {
								// An unreadable config for one application is logged and that
								// application is skipped, so it cannot block the installation.
								Log.write( LogLevel.Error, "Unable to get db for '{0}'", sk );
							}
						}
					}
				}
			}
			return true;
		}
		
		private void checkIfDbUsedByAnotherProductionClass( string dbname, string svrname )
		{
			Log.writeStart( LogLevel.Error, "Check if DB used by another production classes" );
			
			string appname = null;
			
			// Velsafen is checked first. The Belronor keys are checked only when no Velsafen
			// application uses the same server and database, and appname holds the first match.
			bool res = _checkIfDbUsedByAnotherProductionClassForBrand( "Velsafen", dbname, svrname, ref appname ) &&
					   _checkIfDbUsedByAnotherProductionClassForBrand( "Belronor", dbname, svrname, ref appname );
			
			// True means no other installation was found on this server and database; otherwise
			// the FatalException names the first application found.
			if( res )
			{
				Log.writeOk( LogLevel.Error, "Check if DB used by another production classes" );
			}
			else
			{
				throw new FatalException( "You have {0} installed and connected to the '{1}' database. "+
					"You should either uninstall {0} or choose another database for the current installation", 
					appname, dbname );
			}
		}

		/// <summary>
		/// Requires major version 8 exactly, e.g. ServerVersion "08.00.2039" passes; this is
		/// stricter than the listing in GetDataBases, which accepts 8 or higher. The connection
		/// must already be open for ServerVersion to be read.
		/// </summary>
		private void checkSqlServerVersion( SqlConnection conn )
		{
			Version ver = new Version( conn.ServerVersion );
			if( ver.Major != 8 )
				throw new GenericException( "Incompatible SQLServer instance version {0}. "+
					"Only version 8 (2000) is supported. You must use another SQLServer instance or upgrade current before installation could proceed", ver );
		}

		/// <summary>
		/// Installs or migrates the database, allowing one retry. Running SQL services are recorded
		/// before each attempt, so the handler knows which ones were up before a failure. Only a
		/// first-attempt failure that _handleMsdeCrush accepts leads to a second pass, and each
		/// pass starts with a new ModelMigratorLog. Any other failure saves the log with the
		/// exception, ignoring errors while saving, and rethrows.
		/// </summary>
		private void _initDb(string aspUserName)
		{
			ModelMigratorLog migrationLog;
			for (int loop = 0; true; ++loop)
			{
				Log.writeStart( LogLevel.Error, "Initialize database" );
		
				_gatherRunningSqlServices();
				
				migrationLog = new ModelMigratorLog( this );
				
				try 
				{
					DatabaseInstaller.installIntoDatabase(this, migrationLog, aspUserName );
				}
				catch( Exception e ) 
				{
					Log.writeException( LogLevel.Error, e );
					
					// to handle MSDE (2000) crush problem when MSDE service can be stopped 
					// all time (it seems that due to our secure policies)
					//
					// the assumption is for first initial instance exception has been thrown
					// because database assumes that there are no jobs for account that we 
					//   failed to configure at the first attempt
					//
					// WORKAROUN: if exception has been thrown at the first attemts ( loop == 0 )
					//	and exception is what we expected _handleMsdeCrush returns true
					if( loop == 0 && _handleMsdeCrush( e ) )
						continue;
					
					try {
						migrationLog.save( BTasks, e );
					}
					catch {}
					
					throw;
				}
				// Reached only after a successful attempt, ending the retry loop.
				break;
			}

			try {
				// Saving the migration log is best effort; an error here does not fail the
				// initialization.
				migrationLog.save( BTasks );
			}
			catch {}

			Log.writeOk( LogLevel.Error, "Initialize database" );

		}

		/// <summary>
		/// Appends the names of running services whose names start with MSSQL, which covers the
		/// default and named SQL Server instances. Errors are logged and swallowed, so the list may
		/// be partial.
		/// </summary>
		public void _gatherRunningSqlServices()
		{
			try {
				
				foreach (ServiceController service in ServiceController.GetServices() ) 
				{
					if (service.ServiceName.StartsWith("MSSQL") && 
						service.Status == ServiceControllerStatus.Running) 
					{
						m_runningSqlServiceNames.Add(service.ServiceName);
					}
				}
			}
			catch( Exception e )
			{
				Log.writeException( LogLevel.Error, e );
				Log.writeFailed( LogLevel.Error, "Gather running MSSQL services" );
			}
		}
		
		// returns true if the exception was recognized as MSDE crush and a stopped SQL service was started,
		// otherwise returns false
		private bool _handleMsdeCrush(Exception ex)
		{
			// Only a COMException with this exact error code whose message begins with the
			// expected text is treated as the known failure; anything else returns false and
			// _initDb rethrows.
			COMException com_ex = ex as COMException;
			if( com_ex == null || com_ex.ErrorCode != unchecked((int)0x8004E002) || 
				!com_ex.Message.StartsWith("The root transaction want") ) 
			{
				return false;
			}
			
			try 
			{
				Log.writeStart( LogLevel.Error, "Handling MSDE crush" );
				
				bool startedAnySQLService = false;
				
				// Each recorded service that is no longer running is started with a wait of up to
				// 60 seconds; a failure on one service is logged and the loop moves on.
				foreach (string serviceName in m_runningSqlServiceNames) 
				{
					try {
						ServiceController service = new ServiceController(serviceName);
						if (service.Status != ServiceControllerStatus.Running) 
						{
							Log.write( LogLevel.Error, "Service {0} stopped, starting...", serviceName);
							service.Start();
							service.WaitForStatus(ServiceControllerStatus.Running,
								new TimeSpan(0, 0, 0, 60, 0));
							startedAnySQLService = true;
						}
					}
					catch( Exception e1 )
					{
						Log.writeException( LogLevel.Error, e1 );
					}
				}

				if (!startedAnySQLService)
				{
					Log.write( LogLevel.Error, "No one SQL service was started, handling was useless" );
				}
				
				Log.writeOk( LogLevel.Error, "Handling MSDE crush" );
				return startedAnySQLService;
			}
			catch( Exception e )
			{
				Log.writeException( LogLevel.Error, e );
				Log.writeFailed( LogLevel.Error, "Handling MSDE crush" );
				return false;
			}
		}


        /// <summary>
        /// Builds the connection string the same way install_connectToDb does and compares it as
        /// text with the stored connectionString setting, so any textual difference, including case
        /// or quoting, counts as changed.
        /// </summary>
        public bool dbChanged(string dbServer, string dbName)
        {
            string cs = "server=" + QuoteConnectionStringValue(dbServer)
                + ";database=" + QuoteConnectionStringValue(dbName)
                + ";integrated security=sspi";
            return cs != ConfigurationSettings.AppSettings["connectionString"];
        }
		
		/// <summary>
		/// Logs the name, status and type of every service starting with MSSQL and records the
		/// running ones in m_runningSqlServiceNames. Errors are logged and not rethrown.
		/// </summary>
		public void processLocalMSSQLInstances(string servername)
		{
			try {
				Log.writeStart( LogLevel.Error, "Check for running MSSQL instances" );

				foreach (ServiceController service in ServiceController.GetServices() ) 
				{
					if (service.ServiceName.StartsWith("MSSQL") ) 
					{
						if(service.Status == ServiceControllerStatus.Running) 
						{
							m_runningSqlServiceNames.Add(service.ServiceName);
						}
						Log.write( LogLevel.Error, "'{0}', {1}, {2}", 
							service.ServiceName, service.Status, service.ServiceType );
					}
				}
				
				Log.writeOk( LogLevel.Error, "Check for running MSSQL instances" );
			}
			catch( Exception e )
			{
				Log.writeException( LogLevel.Error, e );
				Log.writeFailed( LogLevel.Error, "Check for running MSSQL instances" );
			}
        }

        /// <summary>
        /// Checks or creates the database and then stores the connection string. For an existing
        /// database it refuses one another installation already uses and checks the server version.
        /// For a new one it connects without a database, checks the version, creates the database
        /// and switches to it. The string goes first into the controller service config, chosen by
        /// the _move_af setting, and then into this application's own config. After a four-second
        /// pause the response is ended.
        /// </summary>
        public bool install_connectToDb(string dbServer, string dbName, bool isCreate)
        {
            Log.writeStart( LogLevel.Error, "Connecting to database" );
			
            ErrorMessage = "";
            string cs = "server=" + QuoteConnectionStringValue(dbServer)
                + ";database=" + QuoteConnectionStringValue(dbName)
                + ";integrated security=sspi";
            SqlConnection m_cn;
            try
            {
                if (!isCreate)
                {
					checkIfDbUsedByAnotherProductionClass( dbName, dbServer );
					
                    m_cn = new SqlConnection(cs);
                    Log.write(LogLevel.Error, cs);

                    SetStepProgressRate(15);
                    m_cn.Open();

                    SetStepProgressRate(50);
					
					checkSqlServerVersion( m_cn );

                    SetStepProgressRate(75);
                    m_cn.Close();

                    SetStepProgressRate(90);
                }
                else
                {
                    // A semicolon would break the connection string built from the name, so it is
                    // refused before anything is created.
                    if (dbName.IndexOf(";") != -1)
                        throw new Belronor.WiFiOwl.Utils.GenericException(
                            "Invalid symbol ';' in the database name");
                    // No database is named here because the target database does not exist yet.
                    string csTemp = "server=" + QuoteConnectionStringValue(dbServer)
                        + ";integrated security=sspi";
                    SqlConnection cnTemp = new SqlConnection(csTemp);
                    Log.write(LogLevel.Error, csTemp);

                    SetStepProgressRate(15);
                    cnTemp.Open();

                    SetStepProgressRate(30);
		
					checkSqlServerVersion( cnTemp );

                    SetStepProgressRate(45);
					
					
                    DatabaseInstaller.createNewDatabase( cnTemp, dbName );
					
                    SetStepProgressRate(60);
					
                    SqlCommand cmd = cnTemp.CreateCommand();
                    // Doubling "]" keeps the bracketed name intact, e.g. "a]b" gives "USE [a]]b]".
                    cmd.CommandText = "USE [" + dbName.Replace("]", "]]") + "]";
                    cmd.ExecuteNonQuery();
                    SetStepProgressRate(75);

                    cnTemp.Close();
                    SetStepProgressRate(90);

                }


                Hashtable ht = new Hashtable();
                SetStepProgressRate(95);
                ht["connectionString"] = cs;
				if (ConfigurationSettings.AppSettings["_move_af"] == "true")
				{
					SetAppConfigKeys(Path.Combine( Request.PhysicalApplicationPath, @"af\ControllerService.exe.config" ), ht);
				}
				else
				{
                    SetAppConfigKeys(Path.Combine( Request.PhysicalApplicationPath, @"bin\ControllerService.exe.config" ), ht);
				}
                SetStepProgressRate(-1);
			
                Log.writeOk( LogLevel.Error, "Connecting to database" );

                // The application's own config is written last, since ASP.NET restarts the
                // application when its config file changes.
                SetAppConfigKeys(ht);

                System.Threading.Thread.Sleep(4000);
                Response.End();
                return true;
            }
            catch (Exception e)
            {
                ErrorMessage = e.Message;
                Exception = e;
                return false;
            }
        }

        /// <summary>
        /// Initializes the database through _initDb, sending 5 before and 95 after. When an
        /// existing database is reused, it also requires a root configuration instance, checks the
        /// stored rules, adds the predefined rules and checks the predefined fingerprints. Any
        /// exception is stored in ErrorMessage and Exception, and false is returned.
        /// </summary>
        public bool install_initDb(bool isNewBase)
        {
            SetStepProgressRate(5);
            try
            {
                _initDb( aspUserName );
	
				if( !isNewBase )
				{
                	// here we can get generic i.e. wifi-owl.dlls has been reinstalled but
					// database is what it was before, it is not empty, so we should
					// load and compare current rules with same set for new database as
					// for empty. if only sets differs we should return an error and a message
					// that such database has too different rule set (what me mean with "corrupted")
					
					// all this rules is _shared_ rules, i.e. they could be changed only if 
					// all containers has been upgraded and we're in "_updating wizard_" now
					
					Instance rootInst = Cfg.getRootInstance( this );
					if( rootInst == null )
						throw new FatalException("Existing database was selected to be used "+
							"but it appeared to be corrupted. Error details - 'There is no root cfg instance'.");
					
					Rules.Utils utils = new Rules.Utils( Cfg );
					utils.checkExistingRules( this );
					
					// and load new rules here
					CRI.addPredefinedRules(this);

					SetStepProgressRate(90);
					FingerprintsHelper.checkPredefined(this);
				}
				
                SetStepProgressRate(95);
				
            }
            catch (Exception e)
            {
                ErrorMessage = e.Message;
                Exception = e;
                return false;
            }
            return true;
        }


        /// <summary>
        /// Returns true only when a Windows-authenticated connection to that server and database
        /// opens; a missing database, an unreachable server or missing rights all give false.
        /// Calling Close on a connection that never opened is harmless.
        /// </summary>
        public bool isDbCreated(string dbServer, string dbName)
        {
            string cs = "server=" + QuoteConnectionStringValue(dbServer)
                + ";database=" + QuoteConnectionStringValue(dbName)
                + ";integrated security=sspi";
            bool res = true;
            SqlConnection m_cn;
            m_cn = new SqlConnection(cs);
            try
            {
                m_cn.Open();
            }
            catch (Exception)
            {
                res = false;
            }
            finally
            {
                m_cn.Close();
            }
            return res;
        }

        /// <summary>
        /// Creates or reuses the alert receiver with the given name and adds it to the rules. Both
        /// fields blank means there is nothing to do and true is returned, while an address without
        /// a name is an error. An existing receiver is matched by the first name that compares
        /// equal. A new one gets the name, the address as its only SMTP address, and a TAP child
        /// instance.
        /// </summary>
        private bool createAlertReceiver(string name, string address)
        {
            name = name.Trim();
            address = address.Trim();
            if ( String.Empty == name && String.Empty != address )
            {
                ErrorMessage = "ERROR: you didn't enter the name for " +
                    "the alert receiver. If you don't want to create " +
                    "an alert receiver during installation " +
                    "you should leave both fields blank.";
                return false;
            }
            if ( String.Empty != name ) {
                try
                {
                    //find alert receivers
                    ModelMember mmAlertReceivers = Model.ModelClasses["Organization"].
                        AllMembers["AlertReceivers"];
                    Instance[] iarAlertReceiversList =
                        Cfg.getMemberInstances( this,
                        Cfg.getRootInstance(this), mmAlertReceivers);
                    Instance iAlertReceiversInstance = null;
                    foreach (Instance i in iarAlertReceiversList)
                    {
                        Attributes attrs = Cfg.getAttributes(this, i);
                        if ( attrs["name"].Value.CompareTo( name ) == 0 )
                        {
                            iAlertReceiversInstance = i;
                            break;
                        }
                    }
                    if (iAlertReceiversInstance == null)
                    {
                        Attributes attrs = new Attributes(
                            Model.ModelClasses[ "AlertReceiver" ] );
                        attrs.Add( new Attribute(
                            Model.ModelClasses[ "AlertReceiver" ].AllMembers[ "Name" ],
                            name ) );
                        ArrayList al = new ArrayList();
                        al.Add( address );
                        attrs.Add( new Attribute(
                            Model.ModelClasses[ "AlertReceiver" ].
                            AllMembers[ "SmtpAddresses" ],
                            al ) );
                        iAlertReceiversInstance = Cfg.addMemberInstance(
                            this, Cfg.getRootInstance(this), mmAlertReceivers,
                            Model.ModelClasses[ "AlertReceiver" ], attrs );

                        attrs = new Attributes(
                            Model.ModelClasses[ "TAP" ] );
                        Cfg.addMemberInstance(
                            this, iAlertReceiversInstance,
                            Model.ModelClasses[ "AlertReceiver" ].
                            AllMembers[ "TAP" ],
                            Model.ModelClasses[ "TAP" ], attrs );
                    }
                    // Runs for both a found and a newly created receiver, so an existing receiver
                    // is also added to the rules.
                    RulesList rl = new RulesList();
                    rl.addAlertReceiver( this, iAlertReceiversInstance );
                }
                catch (Exception e)
                {
                    this.ErrorMessage = "ERROR: " + e.Message;
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Creates or updates the root organization with its name and license text, checks and
        /// seeds rules and fingerprints, and sets up the alert receiver. Only when no site exists
        /// does it build the "Main Office" organizational unit with one site holding the given
        /// networks, SNMP strings and optional web accounts. That site also gets an agent and an
        /// SMTP server on port 25, with login details only when authorization is required. With
        /// exactly one site present, the site part is skipped, and more than one site is an error.
        /// </summary>
        public bool install_overall(string org, string name,
            string address, string siteName,
            ArrayList SubNetworks, ArrayList snmpCommunityStrings,
            string smtpServer, string fromEmail, bool reqAuth,
            string smtpLogin, string smtpPassword, AccountsListControl acountsCntrl)
        {
            try
            {
                Attributes attrs = new Attributes(Model.RootObject.Class);


                attrs.setValue("Name", org);
                attrs.setValue("License", TechSupport.LicenseText);

                SetStepProgressRate(10);
                Instance rootInstance = Cfg.getRootInstance(this);
                if (rootInstance == null)
                {
                    rootInstance = Cfg.addRootInstance(this, attrs);
                }
                else // update
                {
                    bool needToClearParentReceiversCache = false;
                    Cfg.updateAttributes( this, rootInstance, attrs, out needToClearParentReceiversCache );
                }
                SetStepProgressRate(20);

				Rules.Utils utils = new Rules.Utils( Cfg );
				utils.checkExistingRules( this );
				
                SetStepProgressRate(30);
                CRI.addPredefinedRules(this);
				
                SetStepProgressRate(40);
				FingerprintsHelper.checkPredefined(this);


                createAlertReceiver( name, address );

                Instance[] sites = Cfg.getClassInstances(this,
                    Model.ModelClasses["Site"], false);
                if (sites.Length > 1)
                    throw new Belronor.WiFiOwl.Utils.GenericException("Too many sites.");
                Instance newSite = null;
                if (sites.Length == 0)
                {
                    ModelClass MC = Model.ModelClasses["OrganizationalUnit"];
                    attrs = new Attributes(MC);

                    attrs.setValue("Name", "Main Office");

                    Instance orgUnit = Cfg.addMemberInstance(this, rootInstance,
                        rootInstance.Class.AllMembers["OrganizationalUnits"], MC, attrs);

                    SetStepProgressRate(70);

                    MC = Model.ModelClasses["Site"];
                    attrs = new Attributes(MC);

                    attrs.Add(new Attribute(MC.AllMembers["Name"], siteName));

                    SetStepProgressRate(80);

                    attrs.Add(new Attribute(MC.AllMembers["Subnetworks"], SubNetworks));
                    attrs.Add(new Attribute(MC.AllMembers["SnmpCommunityStrings"],
                        snmpCommunityStrings));

                    // Web accounts and passwords come from the page's accounts control and are
                    // stored only when a control is passed.
                    if( acountsCntrl != null )
                    {
                        ArrayList reports_web_accounts;
                        ArrayList reports_web_passwords;
                        acountsCntrl.GetAccountsAndPasswords( out reports_web_accounts, out reports_web_passwords );
                        attrs.Add( new Attribute( MC.AllMembers["WebAccounts"], reports_web_accounts ) );
                        attrs.Add( new Attribute( MC.AllMembers["WebPasswords"], reports_web_passwords ) );
                    }

                    newSite = Cfg.addMemberInstance(this, orgUnit,
                        orgUnit.Class.AllMembers["Sites"], MC, attrs);
                    Cfg.addMemberInstance(this, newSite,
                        newSite.Class.AllMembers["WifiAgent"],
                        Model.ModelClasses["Agent"],
                        new Attributes(Model.ModelClasses["Agent"]));

                    ModelMember mm = newSite.Class.AllMembers["SmtpServer"];
                    ModelClass mc = Model.ModelClasses["SmtpServer"];

                    Attributes asmtp = new Attributes(mc);
                    asmtp.Add(new Attribute(
                        mc.AllMembers["SmtpServerAddress"],
                        smtpServer));
                    asmtp.Add(new Attribute(
                        mc.AllMembers["AlertsFromEmail"],
                        fromEmail));
                    asmtp.Add(new Attribute(
                        mc.AllMembers["SmtpServerPort"],
                        "25"));
                    if (reqAuth)
                    {
                        asmtp.Add(new Attribute(
                            mc.AllMembers["SmtpServerAuthorization"],
                            "1"));
                        asmtp.Add(new Attribute(
                            mc.AllMembers["SmtpServerLogin"],
                            smtpLogin));
                        asmtp.Add(new Attribute(
                            mc.AllMembers["SmtpServerPassword"],
                            smtpPassword));
                    }

                    Cfg.addMemberInstance(this,
                        newSite,
                        mm,
                        mc,
                        asmtp);
                    SetStepProgressRate(90);
                }
            }
            catch (Exception e)
            {
                ErrorMessage = e.Message;
                Exception = e;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Adds a site under the instance with the given id, with its networks and SNMP strings. It
        /// gives the site an agent whose Status is "3" and an SMTP server on port 25, storing the
        /// server address only when one was given and login details only when authorization is
        /// required. Returns the new site's id; exceptions are not caught here.
        /// </summary>
        protected int CreateSite(int ownerId, string siteName,
            string description, string location,
            ArrayList subnetworks, ArrayList snmpCommunityStrings,
            string smtpServer, bool reqAuth,
            string smtpLogin, string smtpPassword)
        {
            Instance owner = Cfg.getInstance(this, ownerId);

            ModelClass MC = Model.ModelClasses["Site"];
            Attributes attrs = new Attributes(MC);

            attrs.setValue("Description", description);
            attrs.setValue("Location", location);
            attrs.setValue("Name", siteName);
            attrs.Add(new Attribute(MC.AllMembers["Subnetworks"], subnetworks));
            attrs.Add(new Attribute(MC.AllMembers["SnmpCommunityStrings"], snmpCommunityStrings));

            Instance newSite = Cfg.addMemberInstance(this, owner,
                owner.Class.AllMembers["Sites"], MC, attrs);

            attrs = new Attributes(Model.ModelClasses["Agent"]);
            attrs.Add(new Attribute(Model.ModelClasses["Agent"].AllMembers["Status"],
                "3"));
            Cfg.addMemberInstance(this, newSite,
                newSite.Class.AllMembers["WifiAgent"],
                Model.ModelClasses["Agent"], attrs);

            ModelMember mm = newSite.Class.AllMembers["SmtpServer"];
            ModelClass mc = Model.ModelClasses["SmtpServer"];

            Attributes asmtp = new Attributes(mc);
            if (smtpServer != null && smtpServer != "")
                asmtp.Add(new Attribute(mc.AllMembers["SmtpServerAddress"], smtpServer));
            asmtp.Add(new Attribute(mc.AllMembers["SmtpServerPort"], "25"));
            if (reqAuth)
            {
                asmtp.Add(new Attribute(mc.AllMembers["SmtpServerAuthorization"],
                    "1"));
                asmtp.Add(new Attribute(mc.AllMembers["SmtpServerLogin"],
                    smtpLogin));
                asmtp.Add(new Attribute(mc.AllMembers["SmtpServerPassword"],
                    smtpPassword));
            }

            Cfg.addMemberInstance(this, newSite, mm, mc, asmtp);
            return newSite.Id;
        }


		/// <summary>
		/// Requires exactly one organization, one site and one WifiAgent under that site, failing
		/// with a FatalException otherwise. When discovery is requested it records the site id and,
		/// if a schedule control is given, adds the rescan task. A failure while adding the task is
		/// ignored so the agent step still succeeds.
		/// </summary>
		public bool install_agent(bool DoDiscover, ScheduleCtrl tCntl, string SLevel)
		{            
			try
            {
                SetStepProgressRate(30);
				
				// find Organization
				Instance[] orgs = Cfg.getRootInstancesEx(this);
				// Any count other than one fails, including zero, even though the message speaks
				// of too many.
				if (orgs.Length != 1)
					throw new FatalException("Too many organizations.");

				// find Site
				Instance[] sites = Cfg.getClassInstances(this,
					this.Model.ModelClasses["Site"], false);
				if (sites.Length > 1)
					throw new FatalException("Too many sites.");
				if (sites.Length == 0)
					throw new FatalException("Can not find site.");
				
				Instance site = null;

				site = sites[0];
				
				Instance[] was = Cfg.getMemberInstances(this, site, 
					site.Class.AllMembers["WifiAgent"]);
				if (was.Length != 1)
					throw new FatalException("There must be exactly one WifiAgent instance");
				
				if (DoDiscover)
				{
					m_discoveryRequested = true;
					m_siteId = site.Id;
					if (tCntl != null)
					{
						try
						{
							addUpdateSiteContentTask(site.Guid, tCntl, SLevel);
						}
						catch( Exception )
						{
						}
					}
				}
            }
            catch (Exception e)
            {
                ErrorMessage = "ERROR: " + e.Message;
                Exception = e;
                return false;
            }
            return true;
		}

		/// <summary>
		/// Adds an update-site-content task under a new task name built from "Rescan Network". It
		/// reuses the task's first trigger or adds one, and lets the schedule control fill it in.
		/// The task targets the site with the given GUID at the parsed security level and fast
		/// speed. The action is saved before the task itself, and the collection is disposed
		/// afterwards.
		/// </summary>
		public void addUpdateSiteContentTask(Guid ddlUscSiteGIUD, ScheduleCtrl tCntl, string SLevel)
		{
			Log.writeStart( LogLevel.Error, "Add 'Rescan Network' task to the schedule" );
			
			ScheduledTaskCollection taskCollection = new ScheduledTaskCollection();
			string taskName = taskCollection.buildNewTaskName( "Rescan Network" );
			UpdateSiteContentScheduledTask taskToSave = taskCollection.createNewTask(ScheduledTaskCategory.UpdateSiteContent, taskName) as UpdateSiteContentScheduledTask;
			taskToSave.Task.Comment = "This 'Rescan Network' task was added by Setup Wizard.";

			Belronor.WiFiOwl.ScheduledTasks.Trigger newTrig = taskToSave.Task.Triggers.Count == 0 ? taskToSave.Task.Triggers.add() : taskToSave.Task.Triggers[0];
				
			tCntl.saveTrigger(newTrig);
			newTrig.update();

			// The address looks like "host:80/app": the request's host and port and the
			// application path.
			taskToSave.BaseUrl = String.Concat( Request.Url.Host, ":", 
				Convert.ToString( Request.Url.Port ), Request.ApplicationPath );
			Instance si = Cfg.getInstance(this, ddlUscSiteGIUD);
			taskToSave.Site = si;
			// Enum.Parse needs SLevel to be a member name of SecurityLevel, matched
			// case-sensitively; any other string throws ArgumentException.
			taskToSave.SLevel = (UpdateSiteContentScheduledTask.SecurityLevel)System.Enum.Parse(typeof(UpdateSiteContentScheduledTask.SecurityLevel),SLevel);
			taskToSave.Speed = UpdateSiteContentScheduledTask.ConnectionSpeed.fast;
			taskToSave.saveAction(this);

			taskCollection.saveTask( taskToSave );
			taskCollection.Dispose();

			Log.writeOk( LogLevel.Error, "Add 'Rescan Network' task to the schedule" );
		}
		
		/// <summary>
		/// Binds each scheduled task to this page and removes those whose binding throws. Removal
		/// waits until the loop ends, so the collection is not changed while it is being
		/// enumerated. Any other error is logged and not rethrown.
		/// </summary>
		protected void install_checkScheduledTasks()
		{
			try 
			{
				Log.writeStart( LogLevel.Error, "Check scheduled tasks" );

				ScheduledTaskCollection tasksColl = new ScheduledTaskCollection();
				ArrayList deleteList = new ArrayList();
				
				string taskName;
				foreach( ScheduledTask task in tasksColl )
				{
					taskName = task.Name;
					try {
						
						task.bind(this);
						Log.write( LogLevel.Error, "Task '{0}' is valid", taskName );
					}
					catch {
						
						deleteList.Add( taskName );
						Log.write( LogLevel.Error, "Task '{0}' is invalid", taskName );
					}
				}
				
				foreach( string _taskName in deleteList )
				{
					tasksColl.removeTask( _taskName );
					Log.write( LogLevel.Error, "Task '{0}' was removed", _taskName );
				}
				
				Log.writeOk( LogLevel.Error, "Check scheduled tasks" );
			}
			catch( Exception e )
			{
				Log.writeException( LogLevel.Error, e );
				Log.writeFailed( LogLevel.Error, "Check scheduled tasks" );
			}
		}
		
		/// <summary>
		/// Only writes log entries for this step; nothing is checked yet.
		/// </summary>
		protected void install_checkUserReports()
		{
			try
			{
				Log.writeStart( LogLevel.Error, "Check user reports" );
				
				Log.write( LogLevel.Error, "It doesn't implemented yet" );
				
				Log.writeOk( LogLevel.Error, "Check user reports" );
			}
			catch( Exception e )
			{
				Log.writeException( LogLevel.Error, e );
				Log.writeFailed( LogLevel.Error, "Check user reports" );
			}
		}

		/// <summary>
		/// Collects the model migration's differences and skipped items with their times, turning
		/// step progress into page progress as it goes. Reported progress starts at 5, and each
		/// step counts for 80 percent of its given weight. After newStep(name, 50), progress(100)
		/// adds 100 / 100 * 40 = 40, giving 45. save writes a log action only if setModelVersions
		/// was called, meaning a migration actually took place.
		/// </summary>
		private class ModelMigratorLog: IModelMigrationCallback, IProgressCallback
		{
			private readonly InstallationPage m_ipage;

			Version m_oldv;
			Version m_newv;
			int m_currentStepWeight = 80;
			int m_totalProgress = 5;
			
			struct  TextAndTime {
				public string		text;
				public DateTime 	time;
			}
			
			ArrayList				m_skips = new ArrayList();
			ArrayList				m_diffs = new ArrayList();
			bool					m_wasMigration = false;

			public ModelMigratorLog( InstallationPage ipage )
			{
				m_ipage = ipage;
			}

			public void		newStep( string name, int weight )
			{
				// Convert.ToInt32 rounds half to even, e.g. a weight of 25 gives 20 and a weight
				// of 5 gives 4.
				m_currentStepWeight = Convert.ToInt32( weight * 0.8 );
			}
			
			public void		progress( int progress )
			{
				m_totalProgress += ( progress / 100 * m_currentStepWeight );
				m_ipage.SetStepProgressRate( m_totalProgress );
			}
			
			public void onFindModelDiff( string descr )
			{
				TextAndTime tt = new TextAndTime();
				tt.text = descr;
				tt.time = DateTime.Now;
				m_diffs.Add( tt );
			}
			
			public void onSkipItem( string descr )
			{
				TextAndTime tt = new TextAndTime();
				tt.text = descr;
				tt.time = DateTime.Now;
				m_skips.Add( tt );
			}
			
			public void setModelVersions( Version oldv, Version newv )
			{
				m_oldv = oldv;
				m_newv = newv;
				m_wasMigration = true;
			}
			
			public void		save( BackgroundTasks btasks )
			{
				if( m_wasMigration )
				{
					LogAction action = _saveInfo( btasks );
					btasks.setActionStatus( action, ActionStatus.Completed, DateTime.Now );
				}
			}

			/// <summary>
			/// Marks the action Completed first and then Failed after adding the error event, so
			/// the exception text is stored alongside the failed status.
			/// </summary>
			public void		save( BackgroundTasks btasks,  Exception ex )
			{
				if( m_wasMigration )
				{
					LogAction action = _saveInfo( btasks );
					btasks.setActionStatus( action, ActionStatus.Completed, DateTime.Now );
					btasks.addEvent( action, new LogEvent( action, EventType.Error, 
						"Unhandled exception", ex.ToString(), DateTime.Now ) );
					btasks.setActionStatus( action, ActionStatus.Failed, DateTime.Now );
				}
			}

			/// <summary>
			/// Creates one "Migrating model" action naming the old and new versions, then adds
			/// every difference and then every skipped item as info events, each keeping the time
			/// it was recorded.
			/// </summary>
			private LogAction	_saveInfo( BackgroundTasks btasks )
			{
				LogAction action = new LogAction( null,
					"Migrating model", string.Format( "from {0} to {1}", m_oldv, m_newv ), 
					DateTime.Now );
				btasks.createAction( action );
				
				foreach( TextAndTime tt in m_diffs )
				{
					btasks.addEvent( action, new LogEvent( action, EventType.Info, 
						"Models difference", tt.text, tt.time ) );
				}
				
				foreach( TextAndTime tt in m_skips )
				{
					btasks.addEvent( action, new LogEvent( action, EventType.Info,
						"Skipped", tt.text, tt.time ) );
				}
				
				return action;
			}
		}
    }
}
