/*
 * Computes the throughput and bandwidth use of a network interface over a period.
 * ThroughputBaseVariable.calculate gathers the network interfaces of one or more access points and
 * sends their ids as a semicolon-separated list to a stored procedure. The returned rows are kept
 * in m_tableResults. BandwidthDbVariable runs this for its instance's owner, picks its own row and
 * checks its reliability. It then turns the larger of the in and out octet totals into bits per
 * second and into a fraction of the interface's Speed attribute.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;

using Belronor.WiFiOwl.Config;
using Belronor.WiFiOwl.DbApi;
using Belronor.WiFiOwl.CommonTools;


namespace Belronor.WiFiOwl.ClassesMethods
{
    // containing the methods for the ThroughputBaseVariable class
    internal partial class ThroughputBaseVariable : BaseDbVariable
    {
        protected int m_idIfInOctets;
        protected int m_idIfOutOctets;

        protected SqlConnection m_tempConn;
        protected TimeSpan m_upTime;

        internal DataTable m_tableResults;

        /// <summary>
        /// Wraps one instance in a list so that both overloads share the same query path.
        /// </summary>
        protected virtual bool calculate(int id){
            Instance inst = m_conf.getInstance(m_ctx, id);

            ArrayList arr = new ArrayList();
            arr.Add(inst);

            return calculate(arr);
        }

        protected virtual bool calculate(ArrayList arr)
        {
            // The following querys should be done on the DataCollector DB.

            string DCIds = String.Empty;
            bool onlyPerfInfoless = true;

            foreach(Instance inst in arr)
            {
                // Member ids of the octet counters; they do not depend on the loop instance, so
                // each pass stores the same values.
                m_idIfInOctets = m_ctx.DbModel.getMemberId("NetworkInterface", "InOctets");
                m_idIfOutOctets = m_ctx.DbModel.getMemberId("NetworkInterface", "OutOctets");


                Instance[] objList = m_conf.getMemberInstances(m_ctx, inst,
                    m_model.ModelClasses["AccessPoint"].AllMembersEx["NetworkInterfaces"]
                    );

                // An interface that fails the NetworkInterface check is skipped rather than
                // failing the whole calculation.
                foreach (Instance attobj in objList)
                {
                    // Get the instance of the Network Interface

                    try
                    {
                        checkInObject(attobj, "NetworkInterface");
                    }
                    catch (IncorrectIdException)
                    {
                        continue;
                    }

                    //If it's not a perfinfoless DC, then we can't use SP_sysUpTime
                    if (attobj.Class.Name != "PerformanceInfolessMib2NetworkInterface")
                    {
                        onlyPerfInfoless = false;
                        // Builds the id list, e.g. ids 12 and 15 give "12;15;".
                        // Performance-infoless interfaces are left out of it.
                        DCIds += string.Format("{0};", attobj.Id);
                    }
                }
            }

            // With no usable interface the procedure is not run, and m_tableResults keeps whatever
            // value it had before.
            if (String.Empty == DCIds)
            {
                return false;
            }
            
            // Passes the default gathering interval of InOctets twice, once scaled by
            // BaseDbVariable.MagicNumberToSecureMeasurements and once unscaled, plus a window of
            // the last four minutes in UTC.
            m_tableResults = m_conf.Db.executeIntoDataTable(
                1200, 
                "EXECUTE sp_drwifi_throughput_db_variable @0, @1, @2, @3, @4, @5, @6, @7, @8",
                    DCIds, m_idIfInOctets, m_idIfOutOctets, m_dt1, m_dt2, m_model.ModelClasses["NetworkInterface"].AllMembers["InOctets"].DefaulGatheringInterval * BaseDbVariable.MagicNumberToSecureMeasurements, m_model.ModelClasses["NetworkInterface"].AllMembers["InOctets"].DefaulGatheringInterval, System.DateTime.UtcNow.AddMinutes(-4), System.DateTime.UtcNow);

            // Reaching here means at least one id was added, which also cleared onlyPerfInfoless,
            // so this path returns true.
            return !onlyPerfInfoless; // Returns true if sp_sysuptime has been used.
        }
    }

    // BandWidth.cs -- containing the methods for the BandWidthDbVariable class
    internal class BandwidthDbVariable : ThroughputBaseVariable
    {

        // Bandwidth
        internal uint m_speed = 0; // In bits/s
        private bool disposed = false;

        internal double m_retThroughput = 0.0;
        internal double m_retBandwidth = 0.0;

        internal BandwidthDbVariable(ICfgContext ctx, int in_id, DateTime in_dt1, DateTime in_dt2, double minReliability)
            : base(ctx, in_id, in_dt1, in_dt2, minReliability)
        {

            // A false result leaves throughput and bandwidth at 0 and skips reading Speed.
            if (!calculate(m_instance.OwnerId))
                return;

            Attributes attrs = m_conf.getAttributes(m_ctx, m_conf.getInstance(m_ctx, m_id));
            Belronor.WiFiOwl.Config.Attribute attrSpeed = attrs["Speed"];

            // A Speed value that cannot be converted to an unsigned 32-bit number gives 0, which
            // later forces bandwidth to 0.
            try
            {
                // This needs to be a DataCollector

                m_speed = System.Convert.ToUInt32(attrSpeed.Value);
            }catch{
                m_speed = 0;
            }

            double BytesIn = 0.0;
            double BytesOut = 0.0;

            foreach (DataRow row in m_tableResults.Rows)
            {
                // Only the row whose id equals this instance is used, and the break stops after
                // it, so the sums hold a single row. If no row matches, both totals stay 0.
                if (m_id == System.Convert.ToInt32(row["id"]))
                {
                    // A requested minimum of 1.0 or more is relaxed to 0.995; a negative minimum
                    // such as -1 never throws.
                    double minRel = (minReliability >= 1.0 ? 0.995 : minReliability);
                    if (System.Convert.ToDouble(row["rawRel"]) < minRel)
                        throw new NotEnoughDataException(null);

                    BytesIn += System.Convert.ToDouble(row["inOctets"]);
                    BytesOut += System.Convert.ToDouble(row["outOctets"]);

                    this.m_reliability =  System.Convert.ToDouble(row["reliability"]);
                    
                    // NULL measurement bounds are stored as DateTime.MinValue.
                    if (System.DBNull.Value == row["dt1"])
                        this.m_minMeasuredTime = System.DateTime.MinValue;
                    else
                        this.m_minMeasuredTime = System.Convert.ToDateTime(row["dt1"]);
                    if (System.DBNull.Value == row["dt2"])
                        this.m_maxMeasuredTime = System.DateTime.MinValue;
                    else
                        this.m_maxMeasuredTime = System.Convert.ToDateTime(row["dt2"]);

                    break;
                }
             }

            // Example: 3,000,000 bytes in and 1,500,000 out over 60 s give 3,000,000 × 8 / 60 =
            // 400,000 bit/s; with Speed 1,000,000 the bandwidth is 0.4. An empty period leaves
            // throughput at 0.
            if (m_dt1 != m_dt2)
                m_retThroughput =  Math.Max(BytesIn, BytesOut) * 8 / (m_dt2 - m_dt1).TotalSeconds;

            if (m_speed == 0)
                m_retBandwidth = 0;
            else
                m_retBandwidth = m_retThroughput / m_speed;
        }

        /// <summary>
        /// The disposed flag makes repeated calls do nothing. The finally block still runs
        /// base.Dispose if closing m_tempConn throws.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Check to see if Dispose has already been called.
            if (!this.disposed)
            {
                try
                {
                    // If disposing equals true, dispose all managed
                    // and unmanaged resources.
                    if (disposing)
                    {
                        if (m_tempConn != null)
                            m_tempConn.Close();
                    }

                    // Note disposing has been done.
                    disposed = true;
                }
                finally
                {
                    // Call base class Dispose().
                    base.Dispose(disposing);
                }
            }
        }
    }
}
