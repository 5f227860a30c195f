using System;
using System.Diagnostics;
using System.IO;

namespace Belronor.WiFiOwl.InstallTools
{
    public partial class InstallTools
    {
        // GetSPInfo
        #region GetSPInfo

        public static string GetSPInfo()
        {
            // "ERROR" tells the callers that there is no service pack to show.
            string sp = Environment.OSVersion.ServicePack;
            return String.IsNullOrEmpty(sp) ? "ERROR" : sp;
        }

        #endregion // GetSPInfo

        // grantAccessRightsOnFile
        #region grantAccessRightsOnFile

        /// <summary>
        /// Gives the user read and write access to the file or folder, through POSIX ACLs (setfacl,
        /// Debian package acl); a folder also passes it on to what is later created in it.
        /// </summary>
        public static void grantAccessRightsOnFile(string path, string user)
        {
            path = path.Replace('\\', '/').TrimEnd('/');
            // as on Windows, the name matches whatever its case, and what isn't there has nothing to grant
            string dir = Path.GetDirectoryName(path);
            string[] found = Directory.Exists(dir) ? Array.FindAll(Directory.GetFileSystemEntries(dir),
                e => String.Equals(Path.GetFileName(e), Path.GetFileName(path), StringComparison.OrdinalIgnoreCase)) : new string[0];
            if (found.Length == 0)
                return;
            path = Array.IndexOf(found, path) >= 0 ? path : found[0];
            string args = String.Format("-R -m u:{0}:rwX{1} \"{2}\"", user,
                Directory.Exists(path) ? ",d:u:" + user + ":rwX" : "", path);
            Process p = Process.Start(new ProcessStartInfo("setfacl", args) { UseShellExecute = false, RedirectStandardError = true });
            string err = p.StandardError.ReadToEnd();
            p.WaitForExit();
            if (p.ExitCode != 0)
                throw new ApplicationException(String.Format("Access rights on '{0}' were not granted: {1}", path, err));
        }

        #endregion // grantAccessRightsOnFile

        // Licence, installation ID and trial
        #region Licence

        // The licence, installation-ID and trial routines were native code that these sources do
        // not hold. They refuse, so that no licence validates and none is generated.
        private static Exception licenceRefused()
        {
            return new NotSupportedException("The licence routines are not available.");
        }

        public static string encrypt(string text) { throw licenceRefused(); }

        public static string decrypt(string text) { throw licenceRefused(); }

        public static DateTime getKeyModifyDate(string hkcrKey) { throw licenceRefused(); }

        public static string installationIDToHash(byte[] installationID) { throw licenceRefused(); }

        public static DateTime getDateFromInstallationID(byte[] installationID) { throw licenceRefused(); }

        public static DateTime getDateFromInstallationIDHash(string installationIDHash) { throw licenceRefused(); }

        public static byte[] getCurrentInstallationID(DateTime date) { throw licenceRefused(); }

        public static bool compareInstallationIDs(byte[] id1, byte[] id2, bool checkDate) { throw licenceRefused(); }

        public static bool compareInstallationIDHashs(string hash1, string hash2, bool checkDate) { throw licenceRefused(); }

        public static string generateLicense(bool trial, int number, int quote, DateTime startDate, string installationIDHash) { throw licenceRefused(); }

        public static string getLicenseInfo(string data, DateTime startDate) { throw licenceRefused(); }

        #endregion // Licence
    }
}
