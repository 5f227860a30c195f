using System;
using System.Data;
using System.Collections;
using Belronor.WiFiOwl.Utils;
using Belronor.WiFiOwl.Config;
using Belronor.WiFiOwl.CommonTools;
using System.Data.SqlClient;

using Belronor.WiFiOwl.Model;
using Belronor.WiFiOwl.DbApi;

namespace Belronor.WiFiOwl.ClassesMethods
{
    // AvailabilityHistoricalDbVariable.cs -- file containing the methods for the AvailabilityHistoricalDbVariable class
    internal class AvailabilityHistoricalDbVariable : BaseDbVariable
    {
        /// <summary>
        /// Splits the period into periodsCount equal slices and adds one row per slice, oldest
        /// first. A periodsCount of 0 divides by zero.
        /// </summary>
        public AvailabilityHistoricalDbVariable(ICfgContext ctx, int in_id, DateTime in_dt1, DateTime in_dt2, int periodsCount, ref System.Collections.Hashtable values, double minReliability)
            : base(ctx, in_id, in_dt1, in_dt2, minReliability)
        {
            checkInObject("BasicAccessPoint");

            // First of all we will create the table to put the results of the query
            this.addColumn("instanceId", typeof(int));
            this.addColumn("start", typeof(DateTime));
            this.addColumn("end", typeof(DateTime));
            this.addColumn("value", typeof(double));
            this.addColumn("reliability", typeof(double));

            // -1 means the default of 30 slices.
            if (periodsCount == -1)
                periodsCount = 30;

            TimeSpan interval = TimeSpan.FromMilliseconds((in_dt2 - in_dt1).TotalMilliseconds / periodsCount);
            DateTime date2 = in_dt2;

            if (values == null)
                values = new Hashtable();

            // Computes the whole period once only so NotEnoughDataException is thrown before any
            // slice is built. The per-slice values use -1 and never throw.
            if (m_minReliability > 0)
            {
                // Check only:
                new AvailabilityDbVariableEx(ctx, in_id, in_dt1, in_dt2, m_minReliability);
            }

            for (int i=0;i<periodsCount; i++)
            {
                // Works backwards from in_dt2; for example 30 days in 30 slices gives one-day
                // slices ending at in_dt2.
                DateTime date1 = date2 - interval;
                

                using (AvailabilityDbVariableEx AvailabilityValue = new AvailabilityDbVariableEx(ctx, in_id, date1, date2, -1))
                {
                    DataRow row = m_results.NewRow();

                    // We fill each row with the result values,
                    // the in_id the date and the p percentile.
                    row["instanceId"] = in_id;
                    row["start"] = date1;
                    row["end"] = date2;
                    row["value"] = AvailabilityValue.Availability;
                    row["reliability"] = AvailabilityValue.Reliability;

                    // and at the end we add the current row to the current table.
                    m_results.Rows.InsertAt(row, 0);
                }

                // We substract the date by one interval
                date2 = date1;
            }
        }
    }
}
