using System;
using System.Collections;
using Belronor.WiFiOwl.CommonTools;
using Belronor.WiFiOwl.Config;
using System.Data.SqlClient;

using Belronor.WiFiOwl.Model;
using Belronor.WiFiOwl.DbApi;
using Belronor.WiFiOwl.Utils;

namespace Belronor.WiFiOwl.ClassesMethods
{
    // AvailabilityDbVariableEx.cs -- file containing the methods for the AvailabilityDbVariableEx class
    internal class AvailabilityDbVariableEx : BaseDbVariable
    {
        // Returns the values for availability and Reliability.

        // The dates are UTC
                
        private const int m_maxSnmpGap = 3 * 60;    // 3 minutes

        private DateTimePeriod[] m_snmpGaps;

        // Availability & ReliabilityAverage
        private double m_availabilityAvg = 0.0;
        private double m_reliabilityAvg = 0.0;

        private TimeSpan m_availperiod = TimeSpan.FromSeconds(0);

        /// <summary>
        /// Availability is the SNMP uptime share of the period, plus ping results for each SNMP gap
        /// weighted by the gap's share. Reliability starts at 1 and loses each gap's unreliable
        /// share.
        /// </summary>
        internal AvailabilityDbVariableEx(ICfgContext ctx, int in_id, DateTime in_dt1, DateTime in_dt2, double minReliability)
            : base(ctx, in_id, in_dt1, in_dt2, minReliability){

            checkInObject("BasicAccessPoint");

            // Firstly we need to check when the snmp was working or not
            calcThroughtSnmp();
            // This calculation differs from the one on the database, because the DB arithmosis is confuse (and it's not very efficient in terms of speed)

            m_availabilityAvg = m_availperiod.TotalSeconds / (m_dt2 - m_dt1).TotalSeconds;
            m_reliabilityAvg = 1.0;

            // Use the ping measurements for the intervals where snmp was not working
            for (int i = 0; i < m_snmpGaps.Length; i++)
            {
                DateTimePeriod interval = m_snmpGaps[i];

                AvailabilityDbVariablePing aux = new AvailabilityDbVariablePing(m_ctx, m_id, interval.Start, interval.End);

                // For example a 600 s gap in a 3600 s period with ping reliability 0.4 takes 0.6 *
                // 600 / 3600 = 0.1 off reliability.
                m_reliabilityAvg -= (1-aux.Reliability)*(interval.End - interval.Start).TotalSeconds / (m_dt2 - m_dt1).TotalSeconds;
                m_availabilityAvg += aux.Availability * (interval.End - interval.Start).TotalSeconds / (m_dt2 - m_dt1).TotalSeconds;
            }

            if (m_reliabilityAvg < 0)
                m_reliabilityAvg = 0;
            if (m_availabilityAvg < 0)
                m_availabilityAvg = 0;

            // The DB does round this way
            // Round this to 1.0000 for human readable purposes if more than x.xx9999
            if (m_reliabilityAvg > 0.9999)
                m_reliabilityAvg = 1.0;
            if (m_availabilityAvg > 0.9999)
                m_availabilityAvg = 1.0;

            // Only after rounding is the minimum checked; -1 never throws.
            if (m_reliabilityAvg < m_minReliability){
                throw new NotEnoughDataException(null);
            }
        }

        public double Availability { get { return m_availabilityAvg; } }

        public double Reliability { get { return m_reliabilityAvg; } }

        /// <summary>
        /// Walks the uptime intervals in order, clipping each to the period. A gap longer than
        /// m_maxSnmpGap seconds since the last covered time is recorded.
        /// </summary>
        private void calcThroughtSnmp()
        {

            string strq = "EXEC sp_drwifi_sysuptime_db_variable @0, @1, @2, @3;";

            SqlCommand sc = m_conf.Db.createCommandEx(1200, strq, new object[4]{ m_id, m_idSysUpTime, m_dt1, m_dt2});

            DateTime currentDate = m_dt1;

            ArrayList gaps = new ArrayList();

            // Retrieving counters
            using (SqlDataReader sdr = sc.ExecuteReader())
            {
                while (sdr.Read())
                {
                    if (sdr["from"] != System.DBNull.Value && sdr["to"] != System.DBNull.Value)
                    {
                        DateTime min = (DateTime)sdr["from"];
                        DateTime max = (DateTime)sdr["to"];

                        if (min < currentDate)
                            min = currentDate;

                        if (max > m_dt2)
                            max = m_dt2;

                        // Intervals that vanish after clipping, or lie entirely before
                        // currentDate, are skipped so overlaps are not counted twice.
                        if (max <= min)
                            continue;

                        TimeSpan sp = min - currentDate;
                        if (sp.TotalSeconds > m_maxSnmpGap)
                            gaps.Insert(0, new DateTimePeriod(currentDate, min));

                       
                        m_availperiod = m_availperiod.Add(max - min);
                        currentDate = max;
                    }

                }
            }

            DateTime LastUpdate = System.DateTime.UtcNow;
            DateTime Before4MinutesFromLastUpdate = LastUpdate.AddMinutes(-4);


            // The tail is a gap when there was no data at all, when the period reaches into the
            // last four minutes and is not fully covered, or when the uncovered tail exceeds the
            // limit.
            if (currentDate == m_dt1 || (m_dt2 > Before4MinutesFromLastUpdate && currentDate < m_dt2) ||
                (m_dt2 - currentDate).TotalSeconds > m_maxSnmpGap)
            {
                gaps.Insert(0, new DateTimePeriod(currentDate, m_dt2));
            }

            m_snmpGaps = (DateTimePeriod[])gaps.ToArray(typeof(DateTimePeriod));
        }

    }
}
