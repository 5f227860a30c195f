using System;
using System.Collections;
using System.Data.SqlClient;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace Belronor.WiFiOwl.InstallTools
{
    /// <summary>
    /// Managed counterpart of the native WiFiOwlModule helpers that InstallTools calls.
    /// </summary>
    internal class WiFiOwlModule
    {
        /// <summary>
        /// IPv4 address and mask of every interface of this machine, as consecutive strings.
        /// </summary>
        public static ArrayList ListAviableNetW()
        {
            ArrayList list = new ArrayList();
            foreach (NetworkInterface ni in NetworkInterface.GetAllNetworkInterfaces())
            {
                foreach (UnicastIPAddressInformation ua in ni.GetIPProperties().UnicastAddresses)
                {
                    if (ua.Address.AddressFamily == AddressFamily.InterNetwork)
                    {
                        list.Add(ua.Address.ToString());
                        list.Add(ua.IPv4Mask.ToString());
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// Names of the databases on the SQL Server, through a trusted connection.
        /// </summary>
        public static ArrayList ListSQLServerDatabasesW(string SqlServerName)
        {
            ArrayList list = new ArrayList();
            SqlConnectionStringBuilder csb = new SqlConnectionStringBuilder();
            csb.DataSource = SqlServerName;
            csb.InitialCatalog = "master";
            csb.IntegratedSecurity = true;
            using (SqlConnection con = new SqlConnection(csb.ConnectionString))
            {
                con.Open();
                using (SqlDataReader reader = new SqlCommand("SELECT name FROM sysdatabases", con).ExecuteReader())
                {
                    while (reader.Read())
                    {
                        list.Add(reader.GetString(0));
                    }
                }
            }
            return list;
        }
    }
}
