/*
 * Static install-time helpers: the two list methods return whatever the matching WiFiOwlModule
 * call returns, and the date pair converts between DateTime and a tick count measured from 1
 * January 1980.
 */
using System;
using System.Collections;
using Belronor.WiFiOwl.CommonTools;


using System.Security.Cryptography;

namespace Belronor.WiFiOwl.InstallTools
{
    public partial class InstallTools
    {
        // Static Variables
        public static string s_test;
        public static object _cipher = null;

        // ListAvailableNetworks
        #region ListAvailableNetworks

        public static ArrayList ListAvailableNetworks()
        {
            return WiFiOwlModule.ListAviableNetW();

        }

        #endregion // ListAvailableNetworks

        // ListSQLServerDatabases
        #region ListSQLServerDatabases

        public static ArrayList ListSQLServerDatabases(string SqlServerName)
        {
            // The server name passes through unchanged.
            return WiFiOwlModule.ListSQLServerDatabasesW(SqlServerName);

        }

        #endregion // ListSQLServerDatabases

        // getDateFromTimeSpan
        #region getDateFromTimeSpan

        public static DateTime getDateFromTimeSpan(long ts)
        {
            // Ticks are 100-nanosecond units from midnight on 1 January 1980, so 864000000000
            // gives 2 January 1980, and negative values move earlier.
            DateTime date = new DateTime(1980, 1, 1);
            return date.AddTicks(ts);
        }

        #endregion // getDateFromTimeSpan

        // getTimeSpanFromDate
        #region getTimeSpanFromDate

        public static long getTimeSpanFromDate(DateTime dt)
        {
            DateTime date = new DateTime(1980, 1, 1);
            // Inverse of getDateFromTimeSpan, so dates before 1980 give negative ticks; Subtract
            // ignores DateTimeKind.
            TimeSpan ts = dt.Subtract(date);
            return ts.Ticks;
        }

        #endregion // getTimeSpanFromDate
    }
}
