using System;

namespace Belronor.WiFiOwl.Agent
{
    /// <summary>
    /// serverName: The name of the database server.
    /// databaseName: The name of the master database
    /// trustedConnection: Whether the connection string have included the "Integrated Security=SSPI" or "Trusted_Connection=yes"
    /// </summary>
    public class DatabaseConnectionSettings
    {
        public string serverName;
        public string databaseName;
        public bool trustedConnection;

        public DatabaseConnectionSettings()
        {
        }

        /// <summary>
        /// Constructor of DatabaseConnectionSettings class.
        /// </summary>
        public DatabaseConnectionSettings(string connstring)
        {
            //Parse the server name from the connection string.
            string serverkeyWord = "server=";
            // The search ignores case, and a missing key gives an empty name; no error is raised.
            int serverKeyIndex = connstring.IndexOf(serverkeyWord, StringComparison.OrdinalIgnoreCase);
            int serverNameStart = serverKeyIndex < 0 ? connstring.Length : serverKeyIndex + serverkeyWord.Length;
            int serverNameEnd = connstring.IndexOf(";", serverNameStart);
            // With no ';' after the key, the value runs to the end of the string.
            if (serverNameEnd < 0)
                serverNameEnd = connstring.Length;
            this.serverName = connstring.Substring(serverNameStart, serverNameEnd - serverNameStart);

            //Parse the database name from the connection string.
            string databasekeyWord = "database=";
            int DatabaseKeyIndex = connstring.IndexOf(databasekeyWord, StringComparison.OrdinalIgnoreCase);
            int DatabaseNameStart = DatabaseKeyIndex < 0 ? connstring.Length : DatabaseKeyIndex + databasekeyWord.Length;
            int DatabaseNameEnd = connstring.IndexOf(";", DatabaseNameStart);
            if (DatabaseNameEnd < 0)
                DatabaseNameEnd = connstring.Length;
            this.databaseName = connstring.Substring(DatabaseNameStart, DatabaseNameEnd - DatabaseNameStart);

            // Read from the integrated security keywords in the string.
            this.trustedConnection = connstring.IndexOf("Integrated Security=SSPI", StringComparison.OrdinalIgnoreCase) >= 0
                || connstring.IndexOf("Trusted_Connection=yes", StringComparison.OrdinalIgnoreCase) >= 0;
        }

        public override bool Equals(object obj)
        {
            if (obj != null && obj is DatabaseConnectionSettings)
            {
                DatabaseConnectionSettings other = (DatabaseConnectionSettings)obj;

                return this.serverName == other.serverName && this.databaseName == other.databaseName && this.trustedConnection == other.trustedConnection;
            }
            else
            {
                return false;
            }
        }

        public override int GetHashCode()
        {
            // Throws when serverName or databaseName is null, which the empty constructor leaves
            // them as.
            return (this.serverName.GetHashCode() ^ this.databaseName.GetHashCode() ^ this.trustedConnection.GetHashCode());
        }
    }
}
