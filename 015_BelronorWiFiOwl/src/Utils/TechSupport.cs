/*
 * Provides static support and licensing helpers: log file paths, per-call temporary directories,
 * and a dump of recent Windows event-log errors into event.log. It also hands a file to the
 * SendMail page and tracks license state. License data is loaded once, lazily, from
 * bin\license.txt into static fields while the type is locked. It is accepted only when the
 * decrypted license is valid and its installation ID hash matches the one built from the registry.
 * The trial start date comes from an encrypted registry value, trusted only while its recorded
 * date equals the key's modification date. reloadLicence or the LicenseText setter drops the
 * cached state and loads it again.
 */
using System;
using System.IO;
using System.Web;
using System.Diagnostics;
using System.Configuration;
using System.Security.Cryptography;
using Belronor.WiFiOwl;
using Belronor.WiFiOwl.Agent;
using Belronor.WiFiOwl.DbApi;
using Belronor.WiFiOwl.InstallTools;
using Belronor.WiFiOwl.License;
using Belronor.WiFiOwl.CommonTools;
using Belronor.WiFiOwl.Utils;
using Belronor.WiFiOwl.UI;
using static Belronor.WiFiOwl.UI.Common.SendMail;

namespace Belronor.WiFiOwl.Utils
{
	using global::Controller;
	public class TechSupport
	{
		public static string EventLogFilePath
		{
			get
			{
				return TraceEx.LogsPath + "event.log";
			}
		}

		public static string InstallLogFilePath
		{
			get
			{
				return TraceEx.LogsPath + "install.log";
			}
		}

		/// <summary>
		/// Stores the file as an attachment of a cached message and redirects to SendMail with the
		/// cache guid. The previous page goes in _pp as Base64, and the header flag in _sh.
		/// Response.Redirect ends the current request.
		/// </summary>
		public static void redirectToSendMail(System.Web.UI.Page page, string subject,
			string filename, string title, bool deleteAfterSent, bool showHeader, string prevPage)
		{
			Belronor.WiFiOwl.UI.Common.SendMail.MessageInfo msg = new Belronor.WiFiOwl.UI.Common.SendMail.MessageInfo();
			msg.Body = null;
			msg.Subject = subject;
			msg.addAttachment(filename, title, deleteAfterSent);
			string guid = msg.saveToCache();
			Url url = new Url(Belronor.WiFiOwl.UI.SiteLayout.SendMail);
			url["_pp"] = Str.toBase64(prevPage);
			url["_sh"] = showHeader;
			url["guid"] = guid;

			page.Response.Redirect(url.build());
		}

		public static string createTempFilesDir()
		{
			string tempDirPath = TraceEx.LogsPath + "tmp/";
			if (!Directory.Exists(tempDirPath))
			{
				Directory.CreateDirectory(tempDirPath);
			}

			// The subfolder is named after the current UTC time as a Windows file time, so calls
			// that read the same clock value share one directory.
			tempDirPath = tempDirPath + DateTime.UtcNow.ToFileTime().ToString() + "/";
			if (!Directory.Exists(tempDirPath))
			{
				Directory.CreateDirectory(tempDirPath);
			}
			return tempDirPath;
		}

		public static string AppWebSite
		{
			get
			{
				return ConfigurationSettings.AppSettings["ProductWebSite"];
			}
		}

		public static string SupportEMail
		{
			get
			{
				return ConfigurationSettings.AppSettings["MailTechSupport_To"];
			}
		}


		/*
		 * Dumps System and Application log errors and warnings to event.log file
		 * 
		*/

		public static void dumpErrorsToLogFile()
		{
			string fileName = EventLogFilePath;

			// Only entries newer than the last matching System boot entry are dumped, and never
			// anything older than 24 hours.
			DateTime bootTime = GetBootTime(DateTime.Now - TimeSpan.FromHours(24));

			FileStream stream = new FileStream(fileName, FileMode.Append, FileAccess.Write);

			StreamWriter wr = new StreamWriter(stream);

			DumpErrors(wr, "Application", bootTime);
			DumpErrors(wr, "System", bootTime);

			wr.Close();
		}

		/// <summary>
		/// Scans every System entry and keeps the last match in enumeration order. If there is no
		/// match, or the log cannot be read, it returns minTime.
		/// </summary>
		private static DateTime GetBootTime(DateTime minTime)
		{
			DateTime bootTime = minTime;
			try
			{
				EventLog el = new EventLog("System");
				foreach (EventLogEntry entry in el.Entries)
				{
					if (entry.TimeWritten > minTime && entry.EventID == 6009)
						bootTime = entry.TimeWritten;
				}
			}
			catch
			{}
			return bootTime;
		}

		/// <summary>
		/// Writes a header line and then each error or warning newer than bootTime. A failure
		/// writes the exception message into the file instead, so the second log is still dumped.
		/// </summary>
		private static void DumpErrors(StreamWriter wr, string logName, DateTime bootTime)
		{
			try
			{
				EventLog el = new EventLog(logName);
				wr.WriteLine("Event Log: {0}", logName);
				foreach (EventLogEntry entry in el.Entries)
				{
					if (entry.TimeWritten > bootTime)
					{
						if (entry.EntryType == EventLogEntryType.Error ||
							entry.EntryType == EventLogEntryType.Warning)
						{
							wr.WriteLine("Time: {0}\r\nID: {1}\r\nSource: {2}\r\nDescription:{3}\r\n",
								entry.TimeWritten, entry.EventID, entry.Source, entry.Message);
						}
					}
				}
			}
			catch (Exception exxxx)
			{
				wr.WriteLine(exxxx.Message + "\r\n");
				return;
			}
		}
		

		private static string m_installationID = null;
		/// <summary>
		/// The registry default value is Base64-decoded and hashed once, then cached. A missing
		/// key, an empty value, bad Base64 or a hashing error all raise the same exception, and
		/// nothing is cached, so the next call tries again.
		/// </summary>
		public static string InstallationID
		{
			get
			{
				// The lock on the type is re-entrant, so loadLicense can read this property while
				// it already holds the same lock.
				lock (typeof(TechSupport))
				{
					if (m_installationID == null)
					{
						string installationIdBase64;

						Microsoft.Win32.RegistryKey rkId = Microsoft.Win32.Registry.ClassesRoot.OpenSubKey(
							@"CLSID\{6D23063C-C675-4AC1-BE75-6E8D6914BC2F}");

						if (rkId == null)
							throw new Exception("Corrupted installation. Please, reinstall the product.");

						installationIdBase64 = rkId.GetValue("") as string;
						rkId.Close();

						if (installationIdBase64 == null || installationIdBase64 == string.Empty)
							throw new Exception("Corrupted installation. Please, reinstall the product.");

						try
						{
							m_installationID = InstallTools.InstallTools.installationIDToHash(
								Convert.FromBase64String(installationIdBase64));
						}
						catch (System.Exception)
						{
							throw new Exception("Corrupted installation. Please, reinstall the product.");
						}
					}

					return m_installationID;
				}
			}
		}

		public static int daysLeft()
		{
			lock (typeof(TechSupport))
			{
				// Only trials with Quote -1 expire, after 30 days counted from the license start
				// date: 10 days in leaves 20, and 30 or more leaves 0. Every other license reports
				// 100. It reads m_linfo directly, so the license must already be loaded, as
				// LicenseInf does first.
				if (LicenseInf.Trial && LicenseInf.Quote == -1)
				{
					int deltaDay = DateTime.Now.Date.Subtract(m_linfo.StartDate.Date).Days;
					return deltaDay < 30 ? 30 - deltaDay : 0;
				}
				return 100;
			}
		}

		/// <summary>
		/// null means not loaded yet; an empty string means loading was tried and found no valid
		/// license.
		/// </summary>
		private static string m_license = null;
		private static bool m_isLicenseValid = false;
		private static void loadLicense()
		{
			lock (typeof(TechSupport))
			{
				if (m_license != null)
					return;

				m_isLicenseValid = false;
				// Marking the license as loaded before anything can fail means a missing or broken
				// file is not read again until reloadLicence.
				m_license = "";

				try
				{
					string licFile = HttpRuntime.AppDomainAppPath + "bin\\license.txt";
					if (!File.Exists(licFile))
						return;
					StreamReader rd = File.OpenText(licFile);
					string licenseEncrypted = rd.ReadToEnd();
					rd.Close();

					String license = Belronor.WiFiOwl.License.License.Instance.decryptLicenseText(licenseEncrypted);

					DateTime startDate = getStartDate(InstallTools.InstallTools.getDateFromInstallationIDHash(
						InstallationID), InstallationID);
					// m_linfo is set before the validity and installation checks, so LicenseInf
					// can return data for a license that LicenseValid reports as invalid.
					m_linfo = Belronor.WiFiOwl.License.License.Instance.decryptLicense(licenseEncrypted, startDate);

					if (!m_linfo.Valid)
						return;

					if (!InstallTools.InstallTools.compareInstallationIDHashs(m_linfo.InstallationID, InstallationID, true))
						return;

					m_license = license;
					m_isLicenseValid = m_linfo.Valid;
				}
				catch (Exception)
				{
				}
			}
		}

		/// <summary>
		/// The decrypted value holds three space-separated parts: the key's modification date, the
		/// start date, and the installation ID hash. The stored start date is returned only when
		/// the hash equals installationId and the first date equals the key's current modification
		/// date. Otherwise, or on any read or parse error, the date taken from the installation ID
		/// is returned.
		/// </summary>
		public static DateTime getStartDate(DateTime installationIdDateTime, string installationId)
		{
			lock (typeof(TechSupport))
			{
				try
				{
					String keyName = @"CLSID\{114591F1-4A47-4212-8B4C-9ED9FB0A0D8F}";
					DateTime keyModifyDt = InstallTools.InstallTools.getKeyModifyDate(keyName).Date;
					Microsoft.Win32.RegistryKey rk = Microsoft.Win32.Registry.ClassesRoot.OpenSubKey(keyName);
					if (rk != null && rk.GetValue("") != null)
					{
						try
						{
							string val = (string)rk.GetValue("");
							string[] strParts = InstallTools.InstallTools.decrypt(val).Split(" ".ToCharArray());
							DateTime keyModifyDateEnc = InstallTools.InstallTools.getDateFromTimeSpan(
								long.Parse(strParts[0]));
							DateTime startDate = InstallTools.InstallTools.getDateFromTimeSpan(
								long.Parse(strParts[1]));
							string installationIdHash = strParts[2];

							if (installationIdHash == installationId && keyModifyDateEnc == keyModifyDt)
								return startDate.Date;
						}
						catch
						{
						}
					}
					if (rk != null)
						rk.Close();
				}
				catch { }

				return installationIdDateTime;
			}
		}


		/// <summary>
		/// Stores today's date together with the start date, so the first part matches the key's
		/// modification date that getStartDate checks. The write goes through the controller rather
		/// than the registry API.
		/// </summary>
		public static void setStartDate(string installationId, DateTime startDate)
		{
			lock (typeof(TechSupport))
			{
				String keyName = @"CLSID\{114591F1-4A47-4212-8B4C-9ED9FB0A0D8F}";
				string val = InstallTools.InstallTools.encrypt(string.Format("{0} {1} {2}",
					InstallTools.InstallTools.getTimeSpanFromDate(DateTime.Now.Date),
					InstallTools.InstallTools.getTimeSpanFromDate(startDate.Date),
					installationId));

				Controller ctrl = Manager.getController();
				ctrl.writeRegistryValue("ClassesRoot", keyName, "", val);
			}
		}

		/// <summary>
		/// Overwrites the license file as UTF-8; it does not refresh the cached state, which the
		/// LicenseText setter does next.
		/// </summary>
		private static void writeLicense(string license)
		{
			lock (typeof(TechSupport))
			{
				string licFile = HttpRuntime.AppDomainAppPath + "bin\\license.txt";
				StreamWriter rd = new StreamWriter(licFile, false, System.Text.Encoding.UTF8);
				rd.Write(license);
				rd.Close();
			}
		}

		public static bool LicenseValid
		{
			get 
			{
				lock (typeof(TechSupport))
				{
					loadLicense();
					return m_isLicenseValid;
				}
			}
		}

		public static string LicenseText
		{
			get
			{
				lock (typeof(TechSupport))
				{
					loadLicense();
					return m_license;
				}
			}
			set
			{
				lock (typeof(TechSupport))
				{
					// Writing and then reloading keeps the cached text, validity and info in line
					// with the new file.
					writeLicense(value);
					reloadLicence();
				}
			}
		}

		private static Belronor.WiFiOwl.License.LicenseInfo m_linfo;

		public static Belronor.WiFiOwl.License.LicenseInfo LicenseInf
		{
			get
			{
				lock (typeof(TechSupport))
				{
					loadLicense();
					return m_linfo;
				}
			}
		}

		public static void reloadLicence()
		{
			lock (typeof(TechSupport))
			{
				// Clearing m_license forces loadLicense to read the file again; m_linfo keeps its
				// old value unless decryption is reached.
				m_license = null;
				m_isLicenseValid = false;
				loadLicense();
			}
		}
	}
}
