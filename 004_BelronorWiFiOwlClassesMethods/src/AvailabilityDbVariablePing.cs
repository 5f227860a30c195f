/*
 * Reads one availability and reliability pair for a BasicAccessPoint over a period from a stored
 * procedure. It clamps both to at most 1 and scales availability by reliability.
 * AvailabilityDbVariableEx builds one of these for each SNMP gap it finds.
 */
using System;
using Belronor.WiFiOwl.CommonTools;
using Belronor.WiFiOwl.Config;
using System.Data.SqlClient;

using Belronor.WiFiOwl.Model;
using Belronor.WiFiOwl.DbApi;
using Belronor.WiFiOwl.Utils;


namespace Belronor.WiFiOwl.ClassesMethods
{
    // AvailabilityDbVariablePing.cs -- file containing the methods for the AvailabilityDbVariablePing class
    internal class AvailabilityDbVariablePing : BaseDbVariable
    {
        // Availability & ReliabilityAverage
        private double m_availabilityAvg = 0.0;
        private double m_reliabilityAvg = 0.0;

        internal AvailabilityDbVariablePing(ICfgContext ctx, int in_id, DateTime in_dt1, DateTime in_dt2)
            : base(ctx, in_id, in_dt1, in_dt2, -1){
            // Value from id
            // The iid object should be a BasicAccessPoint

            checkInObject("BasicAccessPoint");

            // Collecting attributes from the rows.

            string strq = "EXECUTE sp_drwifi_availability_db_variable_ex @0, @1, @2, @3, @4, @5;";

            // Passes the procedure a window covering the last four minutes up to now, in UTC,
            // alongside the requested period.
            DateTime LastUpdate = System.DateTime.UtcNow;
            DateTime Before4MinutesFromLastUpdate = LastUpdate.AddMinutes(-4);

            using (SqlDataReader sdr = m_conf.Db.createCommandEx(1200, strq, new object[6] { m_id, m_idStatus, m_dt1, m_dt2, Before4MinutesFromLastUpdate, LastUpdate }).ExecuteReader()) {

                // Retrieving counters
                if (sdr.Read())
                {
                    // Only the first result row is read; a NULL column leaves its value at 0.
                    if (sdr["avalability"] != System.DBNull.Value)
                        m_availabilityAvg = System.Convert.ToDouble(sdr["avalability"]);

                    if (sdr["reliability"] != System.DBNull.Value)
                        m_reliabilityAvg = System.Convert.ToDouble(sdr["reliability"]);
                }

            }

            if (m_reliabilityAvg > 1)
                m_reliabilityAvg = 1;
            if (m_availabilityAvg > 1)
                m_availabilityAvg = 1;

            // Weights availability by how much data backs it: e.g. 0.9 availability with 0.5
            // reliability gives 0.45.
            m_availabilityAvg *= m_reliabilityAvg;
        }

        public double Availability  { get { return m_availabilityAvg; } }

        public double Reliability   { get { return m_reliabilityAvg; } }

    }
}
