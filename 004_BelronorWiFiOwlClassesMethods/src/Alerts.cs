/*
 * Counts alerts raised within a time period, grouped by the severity of the rule each alert
 * references, for an Organization, Site or WiFiObject instance. The instance class picks an extra
 * WHERE filter, and that filter is spliced into one grouped SQL query. The counts land in a
 * single-row table with one column per severity.
 */
using System.Collections;
using System.Data;
using System.Data.SqlClient;

using Belronor.WiFiOwl.DbApi;
using Belronor.WiFiOwl.Config;
using Belronor.WiFiOwl.CommonTools;
using Belronor.WiFiOwl.Utils;


namespace Belronor.WiFiOwl.ClassesMethods
{
    // Alerts.cs -- file containing the methods for the Alerts class

    // Methods

    //      execute()

    // Vars needed for the result
    // Organization, Site or WiFiObject

    //      id          -> instance id
    //      period      -> historic interval
    // ---------------------------------------------------
    internal class Alerts
    {
        public static DataTable execute(ICfgContext ctx, Hashtable pars)
        {
            // "id" must hold a boxed int, or the cast throws. "period" becomes null if the entry
            // is not a DateTimePeriod.
            int id = (int)pars["id"];
            DateTimePeriod period = pars["period"] as DateTimePeriod;

            Instance inst = ctx.Cfg.getInstance(ctx, id);

            if (inst == null)
                throw new FatalException("Instance doesn't exist");

            bool validInstance = false;

            // Stays null for an Organization, so the query then counts every alert in the period
            // with no instance filter.
            string addWhereAlert = null;

            // If wifiorganization
            if (inst.Class.IsInstanceOfClass("Organization"))
            {
                validInstance = true;
            }
            // If wifisite
            if (inst.Class.IsInstanceOfClass("Site"))
            {
                validInstance = true;

                // For a Site, keeps alerts whose Agent reference points at an instance owned by
                // this site.
                addWhereAlert = string.Format(@"AND a.instanceId IN (SELECT r0.ownerId
                        FROM [drwifi_reference] r0, [drwifi_instance] i0
                        WHERE i0.ownerId={0} AND r0.memberId={1} AND i0.id=r0.instanceId)",
                    id.ToString(),
                    ctx.DbModel.getMemberId("Alert", "Agent")
                    );
            }
            // If iswifiobject
            if (inst.Class.IsInstanceOfClass("WiFiObject"))
            {
                // These checks are not exclusive: if the class matches both Site and WiFiObject,
                // this later assignment replaces the Site filter.
                validInstance = true;

                // Keeps alerts whose ObjectiveEntity reference points directly at this instance.
                addWhereAlert = "AND a.instanceId IN (SELECT [ownerId] FROM [drwifi_reference] WHERE instanceId = "
                    + id.ToString() + " AND memberId = " + ctx.DbModel.getMemberId("Alert", "ObjectiveEntity") + ")";
            }


            if (!validInstance)
                throw new FatalException("Invalid instance was passed - {0}", inst);


            DataTable result = new DataTable();

            result.Columns.Add("iid", typeof(int));
            result.Columns.Add("Alarm", typeof(int));
            result.Columns.Add("Warning", typeof(int));
            result.Columns.Add("Information", typeof(int));

            // Counts start at zero, so a severity with no matching alerts still reports 0.
            DataRow row = result.NewRow();
            row["iid"] = id;
            row["Alarm"] = 0;
            row["Warning"] = 0;
            row["Information"] = 0;

            // Making the query...

            string alertTable = ctx.DbModel.getClassTable(ctx.Model.ModelClasses["Alert"]);
            string ruleTable = ctx.DbModel.getClassTable(ctx.Model.ModelClasses["Rule"]);
            // Joins each alert to its rule through drwifi_reference. @0 and @1 are bound to
            // period.Start and period.End, and BETWEEN includes both ends.
            string queryAlert = string.Format(
                @"SELECT r.Severity as [severity], count(*) as [count]
                            FROM [{0}] AS a, [{1}] AS r, [drwifi_reference] AS ref
                            WHERE ref.ownerId = a.instanceId AND ref.instanceId = r.instanceId
                                AND a.[Time] BETWEEN @0 AND @1 {2} 
                            GROUP BY r.Severity", alertTable, ruleTable, addWhereAlert);

            using (SqlDataReader sqlResult = ctx.Cfg.Db.executeReader(queryAlert, period.Start, period.End))
            {
                while (sqlResult.Read())
                {
                    // The Severity value is used as the column name, so only values equal to
                    // "Alarm", "Warning" or "Information" land in a column; e.g. a group row
                    // ("Warning", 4) sets Warning to 4.
                    row[sqlResult["severity"] as string] = sqlResult["count"];
                }
            }

            result.Rows.Add(row);

            return result;
        }
    }
}
