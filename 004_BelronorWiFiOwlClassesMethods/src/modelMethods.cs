/*
 * Answers model-variable requests by type string, reading inputs from a Hashtable and returning a
 * scalar, DBNull, null or a DataTable. value() reads id, period, _acuracy, periods and scopeItems,
 * writes a debug start entry keyed by type, and builds a database helper object for the type. Many
 * branches then clear the same Hashtable and write realPeriod and reliability into it, so it is
 * both input and output. Site and enterprise aggregates go to siteValue, which loops over member
 * instances and sums reliability-weighted results in m_results through processHistoricalAvgResults
 * and finishHistoricalAvgResults; enterprise types call siteValue again for each site. The task-id
 * table, m_methodType, m_results and m_values live on the instance and carry over between calls.
 */
namespace Belronor.WiFiOwl.ClassesMethods
{
    using Belronor.WiFiOwl.Config;
    using Belronor.WiFiOwl.Model;
    using Belronor.WiFiOwl.Utils;
    using System;
    using System.Collections;
    using System.Data;
    using Type = System.Type;

    /// <summary>
    /// Holds per-call working state in fields, so nested calls (siteValue calling itself or value)
    /// share the same m_results, m_values and log task ids.
    /// </summary>
    public class ModelMethods : IModelMethods
    {
        /// <summary>
        /// Output key written into inTable after a call, holding the period the helper actually
        /// covered.
        /// </summary>
        private const string OUT_REAL_PERIOD = "realPeriod";
        /// <summary>
        /// Used both as the output key in inTable and as the reliability column name in the
        /// historical result tables and in the sp_drwifi_get_rel result rows.
        /// </summary>
        private const string OUT_RELIABILITY = "reliability";
        /// <summary>
        /// Passed by ref to every AvailabilityHistoricalDbVariable that siteValue builds, so the
        /// same table object is carried from one access point to the next and from one call to the
        /// next.
        /// </summary>
        private Hashtable m_values = null;
        /// <summary>
        /// Table that siteValue builds or adopts; for the client-work-time and historical site and
        /// enterprise types it is the returned value, so callers get this field's current table.
        /// </summary>
        private DataTable m_results = null;
        //
        // Task id list
        //
        private Hashtable m_taskIdTable = new Hashtable();
        /// <summary>
        /// Type whose task id logReturn uses. It is not changed for averageAvailability or the
        /// OnPreSave types, so the nested averageAvailability call in siteValue leaves the outer
        /// site type in place.
        /// </summary>
        private string m_methodType = null;
        public ModelMethods()
        {
        }

        /// <summary>
        /// Returns type of model variable
        /// </summary>
        /// <param name="type">string containing type name</param>
        /// <returns>type</returns>
        public System.Type valueType(string type)
        {
            // Only "agentsDeployed" maps to Int32; "availability", any other name and an unknown
            // name all map to Double through the default.
            switch (type)
            {
                case "availability":
                    return System.Type.GetType("System.Double");
                case "agentsDeployed":
                    return System.Type.GetType("System.Int32");
                default:
                    return System.Type.GetType("System.Double");
            }
        }
        /// <summary>
        /// Dispatches on inTable["type"]. A type that no case returns for falls through to the
        /// ApplicationException at the end of the method.
        /// </summary>
        public object value(ICfgContext ctx, Hashtable inTable)
        {
            // Without a "period" entry, start and end stay DateTime.MinValue and are handed to the
            // helpers unchanged.
            DateTime start = DateTime.MinValue;
            DateTime end = DateTime.MinValue;
            
            DateTimePeriod period = inTable["period"] as DateTimePeriod;
            if (period != null)
            {
                start = period.Start;
                end = period.End;
            }

            // Stays -1 when "_acuracy" is absent; otherwise a percentage becomes a fraction, e.g.
            // 95 gives 95 / 100.0 = 0.95. Convert.ToInt16 throws OverflowException for values
            // outside the Int16 range.
            Double confidence = -1;

            if (inTable["_acuracy"] != null)
                confidence = Convert.ToInt16(inTable["_acuracy"]) / 100.0;

            // The cast throws InvalidCastException when the entry is not a string. A null type
            // reaches the Hashtable store below and throws there, because Hashtable keys cannot be
            // null.
            string type = (string)inTable["type"];
            #region Log
            // These five types return without calling logReturn, so they get no start entry
            // either; averageAvailability is the one siteValue calls from inside another logged
            // call.
            if (type != "averageAvailability"
                && type != "NetworkInterface_InOctets_OnPreSave"
                && type != "NetworkInterface_OutOctets_OnPreSave"
                && type != "VlanInterface_InOctets_OnPreSave"
                && type != "VlanInterface_OutOctets_OnPreSave")
            {
                int taskId;
                CommonTools.Log.writeStart(out taskId, CommonTools.LogLevel.Debug, "Model method called: {0}", type);  
                // One task id per type: a second call of the same type overwrites the stored id,
                // and logReturn then closes the latest one.
                m_taskIdTable[type] = taskId;
                m_methodType = type;
            }
            #endregion
            switch (type)
            {
                case "availability":
                    {
                        // Unboxing with (int) needs a boxed Int32; a long or a string under "id"
                        // throws InvalidCastException.
                        int id = (int)inTable["id"];
                        if (inTable["minimalReliability"] != null)
                        {
                            double minimalRel = (double)inTable["minimalReliability"];
                        }
                        // The helper computes availability for the period and confidence; m_dt1
                        // and m_dt2 give the period its data actually covers.
                        AvailabilityDbVariableEx avdb = new AvailabilityDbVariableEx(ctx, id, start, end, confidence);
                        // Clearing first means that after return inTable holds only realPeriod and
                        // reliability, so callers cannot read their inputs back from it.
                        inTable.Clear();
                        inTable[OUT_REAL_PERIOD] = new DateTimePeriod(avdb.m_dt1, avdb.m_dt2);
                        inTable[OUT_RELIABILITY] = avdb.Reliability;
                        double Ret = avdb.Availability;
                        // Availability is copied into Ret before Dispose so the value does not
                        // depend on the disposed helper.
                        avdb.Dispose();
                        return logReturn(Ret);
                    }
                case "availabilityHistorical":
                    {
                        int id = (int)inTable["id"];
                        // -1 marks "periods not given" and is passed on to the helper as is.
                        int periods = inTable["periods"] != null ? (int)inTable["periods"] : -1;
                        Hashtable scopeItems = null;
                        if (inTable["minimalReliability"] != null)
                        {
                            double minimalRel = (double)inTable["minimalReliability"];
                        }
                        AvailabilityHistoricalDbVariable ahdb = 
                            new AvailabilityHistoricalDbVariable(ctx, id, start, end, periods, ref scopeItems, confidence);
                        // The table is read before Dispose. This branch does not clear inTable or
                        // write realPeriod, so the caller's inputs stay in place.
                        DataTable Ret = ahdb.m_results;
                        ahdb.Dispose();
                        m_methodType = "availabilityHistorical";
                        return logReturn(Ret);
                    }
                case "throughput":
                case "siteThroughput":
                    {
                        int id = (int)inTable["id"];
                        ArrayList apFilter = null;
                        // Only siteThroughput narrows the access points through scopeItems and
                        // checkApRestrictions; plain throughput passes a null filter.
                        if (type == "siteThroughput")
                            apFilter = getAPsForThroughput(ctx, id, (Hashtable)inTable["scopeItems"]);
                        try
                        {
                            // Inside the try so an unknown id is reported as DBNull rather than an
                            // exception.
                            ThroughputDbVariable tdb = new ThroughputDbVariable(ctx, id, start, end, apFilter, confidence);

                            inTable.Clear();
                            inTable[OUT_REAL_PERIOD] = new DateTimePeriod(tdb.m_dt1, tdb.m_dt2);
                            inTable[OUT_RELIABILITY] = tdb.m_reliability;
                            object ret1 = tdb.m_retThroughput;
                            // When the helper reports m_restricted, DBNull is returned in place of
                            // the figure, while realPeriod and reliability are still written.
                            if (tdb.m_restricted)
                                ret1 = DBNull.Value;
                            tdb.Dispose();
                            return logReturn(ret1);
                        }
                        catch (IncorrectIdException)
                        {
                            // An IncorrectIdException gives DBNull with null outputs, and returns
                            // without logReturn, so the start entry written above gets no
                            // completion entry.
                            inTable.Clear();
                            inTable[OUT_REAL_PERIOD] = null;
                            inTable[OUT_RELIABILITY] = null;
                            return DBNull.Value;
                        }
                        catch
                        {
                            // Any other exception propagates; a bare throw keeps its original
                            // stack trace.
                            throw;
                        }
                    }
                case "throughputVlan":
                    {
                        int id = (int)inTable["id"];
                        DataTable table = null;
                        VlanThroughputDbVariable vtdb =
                            new VlanThroughputDbVariable(ctx, id, start, end, (Hashtable)inTable["scopeItems"], confidence);
                        // The using disposes the helper once its results table is read; the table
                        // reference itself is kept and returned.
                        using (vtdb)
                        {
                            table = vtdb.m_tableResults;
                        }
                        return logReturn(table);
                    }
                case "throughputHistorical":
                case "utilizationHistorical":
                case "throughputVlanHistorical":
                case "siteThroughputHistorical":
                case "enterpriseThroughputHistorical":
                    {
                        int id = (int)inTable["id"];
                        int periods = inTable["periods"] != null ? (int)inTable["periods"] : -1;
                        // Query code chosen by type: 0 for throughputHistorical and the site and
                        // enterprise throughput types, 1 for utilizationHistorical, 3 for
                        // throughputVlanHistorical, and 1 becomes 2 below when the instance is a
                        // BasicAccessPoint.
                        int query = 0;
                        if (type.CompareTo("utilizationHistorical") == 0)
                            query = 1;
                        if (type.CompareTo("throughputVlanHistorical") == 0)
                            query = 3;
                        // Because of the && short-circuit, inst.Class is only read when query is
                        // 1.
                        Instance inst = ctx.Cfg.getInstance(ctx, id);
                        if (1 == query && inst.Class.IsInstanceOfClass("BasicAccessPoint"))
                            query = 2;
                        ArrayList apsForThroughput = null;
                        // Site and enterprise historical types restrict the helper to access
                        // points in scope that pass checkApRestrictions; other types pass a null
                        // list.
                        if (type == "siteThroughputHistorical" || type == "enterpriseThroughputHistorical")
                            apsForThroughput = getAPsForThroughput(ctx, id, (Hashtable)inTable["scopeItems"]);
                        DataTable ret = null;
                        using (ThroughputHistoricalDbVariable throughHistDbVars =
                        new ThroughputHistoricalDbVariable(ctx, id, start, end, periods, apsForThroughput, query, (Hashtable)inTable["scopeItems"], confidence))
                        {
                            // A table is returned only when its row count matches periods, or for
                            // query 3 when it has any rows; otherwise null. E.g. periods 12 with
                            // 11 rows gives null, and when periods is absent (-1) only query 3 can
                            // return a table.
                            if ((query == 3 && throughHistDbVars.m_results.Rows.Count != 0) || periods == throughHistDbVars.m_results.Rows.Count)
                                ret = throughHistDbVars.m_results;
                        }
                        return logReturn(ret);
                    }
                case "utilizationHistorical2":
                    {
                        int id = (int)inTable["id"];
                        int periods = inTable["periods"] != null ? (int)inTable["periods"] : -1;
                        DataTable ret = null;
                        using (ThroughputHistoricalDbVariable throughHistDbVars =
                            new ThroughputHistoricalDbVariable(ctx, id, start, end, periods, null, 4, (Hashtable)inTable["scopeItems"], confidence))
                        {
                            ret = throughHistDbVars.m_results;
                            // One row whose value is exactly -1 empties the whole table (columns
                            // are kept) and stops the scan. The (double) unboxing needs the value
                            // column to hold doubles.
                            foreach (DataRow row in ret.Rows)
                            {
                                if (!row.IsNull("value") && -1 == (double)row["value"])
                                {
                                    ret.Clear();
                                    break;
                                }
                            }
                        }
                        return logReturn(ret);
                    }
                case "utilization":
                    {
                        int id = (int)inTable["id"];
                        BandwidthDbVariable bdv = new BandwidthDbVariable(ctx, id, start, end, confidence);

                        inTable.Clear();
                        inTable[OUT_REAL_PERIOD] = new DateTimePeriod(bdv.m_dt1, bdv.m_dt2);
                        inTable[OUT_RELIABILITY] = bdv.m_reliability;
                        double ret1 = bdv.m_retBandwidth;
                        // A zero speed from the helper replaces the bandwidth with -1, after
                        // realPeriod and reliability have already been written.
                        if (bdv.m_speed == 0) ret1 = -1;
                        bdv.Dispose();
                        return logReturn(ret1);
                    }
                case "clientWorkTime":
                    {
                        int id = (int)inTable["id"];
                        // Site id 0 and a null table make the helper build its own results;
                        // siteValue instead passes the site id and its shared m_results so rows
                        // from many clients land in one table.
                        ClientWorkTime cwt = new ClientWorkTime(ctx, id, start, end, 0, null);
                        inTable.Clear();
                        inTable[OUT_REAL_PERIOD] = new DateTimePeriod(cwt.m_dt1, cwt.m_dt2);
                        inTable[OUT_RELIABILITY] = cwt.m_reliability;
                        DataTable ret = cwt.m_results;
                        cwt.Dispose();
                        return logReturn(ret);
                    }
                case "firstSeenLastSeen":
                    {
                        int id = (int)inTable["id"];
                        // Unlike the throughput branch, an IncorrectIdException here propagates to
                        // the caller.
                        FirstSeenLastSeenDbVariable fsls = new FirstSeenLastSeenDbVariable(ctx, id, start, end);
                        DataTable ret = fsls.m_results;
                        fsls.Dispose();
                        return logReturn(ret);
                    }
                case "firstSeenLastSeenOnlyMonitoried":
                    {
                        // The context flag is saved so the finally block can restore it even when
                        // the helper throws.
                        bool onlyMonitoried = ctx.isOnlyMonitoredDevices();
                        DataTable ret = null;

                        try
                        {
                            // Set on the shared context before the helper is built, so the helper
                            // runs with only monitored devices.
                            ctx.setOnlyMonitoredDevices(true);
                            int id = (int)inTable["id"];
                            FirstSeenLastSeenDbVariable fsls = new FirstSeenLastSeenDbVariable(ctx, id, start, end);
                            ret = fsls.m_results;
                            fsls.Dispose();
                        }
                        catch (IncorrectIdException)
                        {
                            // An unknown id is turned into the one-row "not monitored" table below
                            // instead of an exception.
                            ret = null;
                        }
                        finally
                        {
                            ctx.setOnlyMonitoredDevices(onlyMonitoried);
                        }
                        if (ret == null)
                        {
                            // Shape returned when nothing was found: one column "monitoried" and
                            // one row holding false.
                            ret = new DataTable();
                            ret.Columns.Add("monitoried", typeof(bool));
                            DataRow row = ret.NewRow();
                            row["monitoried"] = false;
                            ret.Rows.Add(row);
                        }
                        else
                        {
                            // Found results get the extra column, set to true on every row;
                            // DataColumnCollection.Add throws DuplicateNameException if the table
                            // already has that column.
                            ret.Columns.Add("monitoried", typeof(bool));
                            foreach (DataRow row in ret.Rows)
                                row["monitoried"] = true;
                        }
                        return logReturn(ret);
                    }
                case "instances":
                    {
                        int id = (int)inTable["id"];
                        InstancesDbVariable idbv = new InstancesDbVariable(ctx, id);
                        // The results table is read straight from the helper.
                        DataTable results = idbv.m_results;
                        return logReturn(results);
                    }

                case "siteAvailability":
                case "siteUtilization":
                case "siteClientWorkTime":
                case "siteAvailabilityHistorical":
                case "enterpriseAvailabilityHistorical":
                case "siteUtilizationHistorical":
                case "enterpriseUtilizationHistorical":
                case "siteThroughputVlanHistorical":
                case "enterpriseThroughputVlanHistorical":
                    // siteValue handles these aggregates. siteThroughput, siteThroughputHistorical
                    // and enterpriseThroughputHistorical are routed to the cases above instead.
                    int itemsCount = 0;
                    return logReturn(siteValue(ctx, inTable, out itemsCount));

                case "agentStatus":
                    {
                        int id = (int)inTable["id"];
                        AgentVariables av = new AgentVariables(ctx, id);
                        return logReturn(av.status());
                    }
                case "alerts":
                    {
                        return logReturn(Alerts.execute(ctx, inTable));
                    }
                case "averageAvailability":
                    {
                        // Returns without logReturn; the reliability is added to inTable without
                        // clearing it, so the caller's inputs remain alongside it.
                        double reliability = 0;
                        object ret = averageAvailability(inTable, out reliability);
                        inTable[OUT_RELIABILITY] = reliability;
                        return ret;
                    }
                case "accessPointsUpDown":
                    {
                        // General reads its own inputs from inTable; only its m_results is
                        // returned here.
                        General gen = new General(ctx, inTable);
                        gen.accessPointsUpDown();
                        return logReturn(gen.m_results);
                    }
                case "accessPointsUpDownOnlyMonitoried":
                    {
                        // Same save, set and restore of the only-monitored flag as the
                        // firstSeenLastSeen variant, around the General call.
                        bool onlyMonitoried = ctx.isOnlyMonitoredDevices();
                        General gen = null;
                        try
                        {
                            ctx.setOnlyMonitoredDevices(true);
                            gen = new General(ctx, inTable);
                            gen.accessPointsUpDown();
                        }
                        finally
                        {
                            ctx.setOnlyMonitoredDevices(onlyMonitoried);
                        }
                        // If the General constructor or call throws, the finally restores the flag
                        // and the exception propagates, so gen is not null when this line runs.
                        return logReturn(gen.m_results);
                    }
                case "timeSinceAccessPointIsUpDown":
                    {
                        General gen = new General(ctx, inTable);
                        gen.timeSinceAccessPointIsUpDown();
                        return logReturn(gen.m_results);
                    }
                case "timeSinceAccessPointIsUpDownOnlyMonitoried":
                    {
                        General gen = null;
                        bool onlyMonitoried = ctx.isOnlyMonitoredDevices();
                        try
                        {
                            ctx.setOnlyMonitoredDevices(true);
                            gen = new General(ctx, inTable);
                            gen.timeSinceAccessPointIsUpDown();
                        }
                        finally
                        {
                            ctx.setOnlyMonitoredDevices(onlyMonitoried);
                        }
                        return logReturn(gen.m_results);
                    }
                case "accessPointAssociatedClientsBuiltInReport":
                    {
                        General gen = new General(ctx, inTable);
                        // With argument 0 the report is read back from gen.m_results; the
                        // countOfAssociatedClients case passes 1 and returns the method's own
                        // return value instead.
                        gen.accessPointAssociatedClientsBuiltInReport(0);
                        return logReturn(gen.m_results);
                    }
                case "countOfAssociatedClients":
                    {
                        General gen = new General(ctx, inTable);
                        return logReturn(gen.accessPointAssociatedClientsBuiltInReport(1));
                    }
                case "clientState":
                    {
                        General gen = new General(ctx, inTable);
                        gen.clientState();
                        return logReturn(gen.m_results);
                    }
                case "accessPointsListToBuildBings":
                    {
                        General gen = new General(ctx, inTable);
                        gen.accessPointsListToBuildBings();
                        return logReturn(gen.m_results);
                    }
                case "agentsDeployed":
                    {
                        int id = (int)inTable["id"];
                        AgentVariables av = new AgentVariables(ctx, id);
                        return logReturn(av.agentsDeployed());
                    }
                case "migrateOctets":
                    {
                        PreSave gen = new PreSave(ctx);
                        gen.migrateOctets();
                        // Returns null, which logReturn records as a null value.
                        return logReturn(null);
                    }
                case "NetworkInterface_InOctets_OnPreSave":
                case "NetworkInterface_OutOctets_OnPreSave":
                case "VlanInterface_InOctets_OnPreSave":
                case "VlanInterface_OutOctets_OnPreSave":
                    {
                        // Hands inTable to PreSave and returns null directly, with no log entries.
                        PreSave gen = new PreSave(ctx);
                        gen.OnPreSave(inTable);
                        return null;
                    }

                case "getClientBandwidthReliability":
                    {
                        int id = (int)inTable["id"];
                        // The id picks the instance list: an Association uses its owner's id, a
                        // Site uses all its WiFiClients joined by ";" (e.g. "12;15;18"), and any
                        // other class returns null without querying.
                        Instance inst = ctx.Cfg.getInstance(ctx, id);
                        string instanceIds = "";
                        if (inst.Class.IsInstanceOfClass("Association"))
                        {
                            instanceIds = (inst.OwnerId).ToString();
                        }
                        else if (inst.Class.IsInstanceOfClass("Site"))
                        {
                            Instance[] apInsts = ctx.Cfg.getMemberInstances(ctx, inst, ctx.Model.ModelClasses["Site"].AllMembers["WiFiClients"]);
                            foreach (Instance apInst in apInsts)
                            {
                                if (instanceIds.Length > 0)
                                    instanceIds += ";";
                                instanceIds += apInst.Id;
                            }
                        }
                        else
                        {
                            return logReturn(null);
                        }
                        // Member id of WiFiClient.AssociationList, passed to the stored procedure
                        // together with the instance list.
                        int memberId = ctx.DbModel.getMemberId(ctx.Model.ModelClasses["WiFiClient"].AllMembers["AssociationList"]);
                        // UtcNow is read once so both ends of the window passed as the last two
                        // arguments, four minutes before now and now, come from the same instant.
                        DateTime Now = DateTime.UtcNow;
                        DataTable results = ctx.Cfg.Db.executeIntoDataTable
                            ("exec [sp_drwifi_get_rel] @0, @1, @2, @3, @4, @5;", instanceIds.ToString(), memberId, start, end, Now.AddMinutes(-4), Now);
                        double rel = 0;
                        // Each non-null reliability is checked against confidence; one below it
                        // throws NotEnoughDataException. With no "_acuracy" confidence is -1, so
                        // no non-negative value fails.
                        foreach (DataRow row in results.Rows)
                        {
                            if (row[OUT_RELIABILITY] != DBNull.Value)
                            {
                                if(Convert.ToDouble(row[OUT_RELIABILITY]) < confidence)
                                {
                                    throw new NotEnoughDataException(null);
                                }
                                rel += Convert.ToDouble(row[OUT_RELIABILITY]);
                            }
                        }
                        // Divides by every row, including those with DBNull, so DBNull rows count
                        // as zero: rows 0.9, DBNull, 0.8 give 1.7 / 3 ≈ 0.567. With no rows the
                        // double division gives NaN.
                        rel = rel / results.Rows.Count;
                        return logReturn(rel);
                    }

                case "getAssociatedClientsReliability":
                    {
                        int id = (int)inTable["id"];
                        Instance inst = ctx.Cfg.getInstance(ctx, id);
                        string instanceIds = "";
                        // An AssociatedClient uses its owner, an AccessPoint uses itself, a Site
                        // uses its CiscoAccessPoint members, and a WiFiClient uses the
                        // CiscoAccessPoint owners of its related AssociatedClients; other classes
                        // return null.
                        if (inst.Class.IsInstanceOfClass("AssociatedClient"))
                        {
                            instanceIds = (inst.OwnerId).ToString();
                        }
                        else if (inst.Class.IsInstanceOfClass("AccessPoint"))
                        {
                            instanceIds = id.ToString();
                        }
                        else if (inst.Class.IsInstanceOfClass("Site"))
                        {
                            Instance[] apInsts = ctx.Cfg.getMemberInstances(ctx, inst, ctx.Model.ModelClasses["Site"].AllMembers["AccessPoints"]);
                            foreach (Instance apInst in apInsts)
                            {
                                if (apInst.Class.IsInstanceOfClass("CiscoAccessPoint"))
                                {
                                    if (instanceIds.Length > 0)
                                        instanceIds += ";";
                                    instanceIds += apInst.Id;
                                }
                            }
                        }
                        else if (inst.Class.IsInstanceOfClass("WiFiClient"))
                        {
                            // The relation definition is taken from the Site class's WiFiClients
                            // member; an access point is appended once for each matching related
                            // AssociatedClient, so the same id can appear more than once.
                            RelationDefinition rd = ctx.Model.ModelClasses["Site"].AllMembersEx["WiFiClients"].RelationList["BasicAssociatedClient"] as RelationDefinition;
                            Instance[] wifi = ctx.Cfg.getRelatedInstances(ctx, inst, rd);
                            foreach (Instance wifiitem in wifi)
                            {
                                if (wifiitem.Class.IsInstanceOfClass("AssociatedClient"))
                                {
                                    Instance apInst = wifiitem.getOwner(ctx);
                                    if (apInst.Class.IsInstanceOfClass("CiscoAccessPoint"))
                                    {
                                        if (instanceIds.Length > 0)
                                            instanceIds += ";";
                                        instanceIds += apInst.Id;
                                    }
                                }
                                
                            }
                        }
                        else
                        {
                            return logReturn(null);
                        }
                        // No matching access points (e.g. a Site with no CiscoAccessPoint members)
                        // returns 1 without running the query.
                        if (instanceIds == string.Empty)
                        {
                            return logReturn(1);
                        }
                        // Member id of AccessPoint.AssociatedClientList, passed to the same stored
                        // procedure the client branch uses.
                        int memberId = ctx.DbModel.getMemberId(ctx.Model.ModelClasses["AccessPoint"].AllMembers["AssociatedClientList"]);
                        DateTime Now = DateTime.UtcNow;
                        DataTable results = ctx.Cfg.Db.executeIntoDataTable
                            ("exec [sp_drwifi_get_rel] @0, @1, @2, @3, @4, @5;", instanceIds.ToString(), memberId, start, end, Now.AddMinutes(-4), Now);
                        double rel = 0;
                        foreach (DataRow row in results.Rows)
                        {
                            if (row[OUT_RELIABILITY] != DBNull.Value)
                            {
                                // A confidence of 1 or more is lowered to 0.995 for the
                                // comparison: "_acuracy" 100 gives 1.0 and compares against 0.995,
                                // while 0.9 is used as is.
                                double localconfidence = confidence >= 1 ? 0.995 : confidence;
                                if (Convert.ToDouble(row[OUT_RELIABILITY]) < localconfidence)
                                {
                                    throw new NotEnoughDataException(null);
                                }
                                rel += Convert.ToDouble(row[OUT_RELIABILITY]);
                            }
                        }
                        // Same averaging as the client branch: DBNull rows count in the divisor,
                        // and zero rows give NaN.
                        rel = rel / results.Rows.Count;
                        return logReturn(rel);
                    }

            }
            // Reached only when no case returned; the message carries the unknown type string.
            ApplicationException	ex = new ApplicationException(string.Format("ClassesMethods: An error occured while retrieving a variable: incorrect input parameter \"{0}\" of \"value\" method.", type));
			throw ex;
		}

        /// <summary>
        /// Aggregates a value over the members of one site or over all sites. It returns a scalar
        /// for siteAvailability, siteThroughput and siteUtilization and m_results for the table
        /// types, and leaves inTable holding only realPeriod, reliability and dataPeriod.
        /// itemsCount is set to 0.
        /// </summary>
        private object siteValue(ICfgContext ctx, Hashtable inTable, out int itemsCount)
        {
            // Same percentage-to-fraction conversion as in value: 80 becomes 0.8, and absence
            // leaves -1.
            double confidence = -1;
            if (inTable["_acuracy"] != null)
                confidence = Convert.ToInt16(inTable["_acuracy"]) / 100.0;
            
            itemsCount = 0;
            // Unlike value, a period is required here: without one the as-cast gives null and
            // reading Start throws NullReferenceException.
            DateTimePeriod period = inTable["period"] as DateTimePeriod;
            DateTime start = period.Start;
            DateTime end = period.End;

            int id = (int)inTable["id"];
            string type = (string)inTable["type"];
            Hashtable scopeItems = (Hashtable)inTable["scopeItems"];
            // periods and _acuracy are kept so the enterprise branches can put them back after a
            // nested call has cleared inTable.
            object periodsValue = inTable["periods"];
            object acuracyValue = inTable["_acuracy"];

            ApplicationException ex = null;
            // A missing instance throws ApplicationException before any member list is read.
            Instance instance = ctx.Cfg.getInstance(ctx, id);
            if (instance == null)
            {
                ex = new ApplicationException("An error occured while retrieving a variable: incorrect object instance.");
                throw ex;
            }
			ModelClass cls = instance.Class;

            // Boxed 0 that siteUtilization adds to; siteThroughput replaces it after the loop, and
            // siteAvailability sets it from averageAvailability.
            object ret = 0;
            // Start at the extremes so the first helper's dates replace them; if no instance
            // contributes, realPeriod is reported as (MaxValue, MinValue).
            DateTime tmp_dt1 = DateTime.MaxValue;
            DateTime tmp_dt2 = DateTime.MinValue;
            double reliability = 0;

            // Counts instances that reach the end of the loop body; every continue skips the
            // increment, so skipped instances do not dilute the averages.
            int count = 0;
            ArrayList apFilter = null;

            Instance[] instances = null;
            // Every type value routes here has a case, so instances is set; any other type would
            // leave it null and the foreach would throw.
            switch (type)
            {
                case "siteAvailability":
                case "siteThroughput":
                case "siteUtilization":
                    instances = ctx.Cfg.getMemberInstances(ctx, instance, ctx.Model.ModelClasses["Site"].AllMembersEx["AccessPoints"]);
                    // Filled by the siteThroughput branch with access points that pass
                    // checkApRestrictions; throughput is computed once over the whole list after
                    // the loop.
                    apFilter = new ArrayList();
                    break;
                case "siteClientWorkTime":
                    instances = ctx.Cfg.getMemberInstances(ctx, instance, ctx.Model.ModelClasses["Site"].AllMembersEx["WiFiClients"]);
                    // The same table is handed to each ClientWorkTime in the loop, so the rows for
                    // all clients of the site build up in it.
                    m_results = new DataTable("Results");
                    m_results.Columns.Add("SiteId", typeof(int));
                    m_results.Columns.Add("AssociatedClientId", typeof(int));
                    m_results.Columns.Add("AssociatedClientMac", typeof(string));
                    m_results.Columns.Add("AccessPointId", typeof(int));
                    m_results.Columns.Add("StartTime", typeof(DateTime));
                    m_results.Columns.Add("EndTime", typeof(DateTime));
                    m_results.Columns.Add("MB", typeof(double));
                    m_results.Columns.Add("Hours", typeof(TimeSpan));
                    m_results.Columns.Add("Percent", typeof(double));
                    break;
                case "siteAvailabilityHistorical":
                case "siteThroughputHistorical":
                case "siteUtilizationHistorical":
                case "siteThroughputVlanHistorical":
                    instances = ctx.Cfg.getMemberInstances(ctx, instance, ctx.Model.ModelClasses["Site"].AllMembersEx["AccessPoints"]);
                    // Each call starts its own table, so a table handed out by an earlier call is
                    // not returned again or changed.
                    m_results = new DataTable("Results");
                    addColumn("instanceId", typeof(int));
                    addColumn("start", typeof(DateTime));
                    addColumn("end", typeof(DateTime));
                    addColumn("value", typeof(double));
                    addColumn(OUT_RELIABILITY, typeof(double));
                    break;
                case "enterpriseAvailabilityHistorical":
                case "enterpriseThroughputHistorical":
                case "enterpriseUtilizationHistorical":
                case "enterpriseThroughputVlanHistorical":
                    // All Site instances in the configuration, whatever the id; scopeItems, when
                    // given, filters them by site id in the loop.
                    instances = ctx.Cfg.getClassInstances(ctx, ctx.Model.ModelClasses["Site"], false);
                    m_results = new DataTable("Results");
                    m_results.Columns.Add("instanceId", typeof(int));
                    m_results.Columns.Add("start", typeof(DateTime));
                    m_results.Columns.Add("end", typeof(DateTime));
                    m_results.Columns.Add("value", typeof(double));
                    m_results.Columns.Add(OUT_RELIABILITY, typeof(double));
                    break;
            }

            #region For Each Instance
             // Collects one availability/reliability pair per access point for siteAvailability;
             // the pairs are averaged after the loop through value and averageAvailability.
             DataTable dtValueTable = new DataTable("availabilities");
                dtValueTable.Columns.Add("avail", typeof(double));
                dtValueTable.Columns.Add("rel", typeof(double));

            foreach (Instance inst in instances)
            {
                int instId = inst.Id;
                // scopeItems is looked up by boxed int id; a boxed long key with the same number
                // does not match, so such an instance would be skipped.
                if (scopeItems != null && scopeItems[instId] == null)
                    continue;

                switch (type)
                {
                    case "siteAvailability":
                        #region siteAvailability
                        {
                            if (inTable["minimalReliability"] != null)
                            {
                                double minimalRel = (double)inTable["minimalReliability"];
                            }
                            AvailabilityDbVariableEx avdb =
                                new AvailabilityDbVariableEx(ctx, instId, start, end, confidence);
                            // The first access point sets dataPeriod; later ones raise its start
                            // and lower its end, giving the overlap, e.g. 01:00–05:00 and
                            // 02:00–06:00 give 02:00–05:00. A dataPeriod passed in by the caller
                            // is changed in place.
                            if (inTable["dataPeriod"] == null)
                            {
                                inTable["dataPeriod"] = new DateTimePeriod(avdb.m_dt1, avdb.m_dt2);
                            }
                            else
                            {
                                DateTimePeriod timeperiod = (DateTimePeriod)inTable["dataPeriod"];
                                if (timeperiod.Start < avdb.m_dt1)
                                    timeperiod.Start = avdb.m_dt1;
                                if (timeperiod.End > avdb.m_dt2)
                                    timeperiod.End = avdb.m_dt2;
                            }
                            // realPeriod is the union instead: the same two periods give
                            // 01:00–06:00.
                            tmp_dt1 = avdb.m_dt1 < tmp_dt1 ? avdb.m_dt1 : tmp_dt1;
                            tmp_dt2 = avdb.m_dt2 > tmp_dt2 ? avdb.m_dt2 : tmp_dt2;
                            reliability += avdb.Reliability;
                            DataRow nrow = dtValueTable.NewRow();
                            nrow["avail"] = avdb.Availability;
                            nrow["rel"] = avdb.Reliability;
                            dtValueTable.Rows.Add(nrow);
                            avdb.Dispose();
                            break;
                        }
                        #endregion siteAvailability
                    case "siteThroughput":
                        #region siteThroughput
                        {
                            // Members that are not access points or fail the HTTP/SNMP and
                            // interface checks are skipped and not counted.
                            if (!checkApRestrictions(ctx, inst))
                                continue;
                            try
                            {
                                apFilter.Add(inst);
                            }
                            catch (IncorrectIdException)
                            {
                                continue;
                            }
                            catch (System.Exception exep)
                            {
                                throw exep;
                            }
                            break;
                        }
                        #endregion siteThroughput
                    case "siteUtilization":
                        #region siteUtilization
                        {
                            if (!checkApRestrictions(ctx, inst))
                                continue;
                            // Averages bandwidth over the AP's NetworkInterface members and adds
                            // that average to ret, e.g. interfaces at 10 and 20 add 15, with
                            // reliabilities 0.8 and 1.0 adding 0.9. An AP with no such interfaces
                            // gives 0/0, which is NaN.
                            Instance[] nis = ctx.Cfg.getMemberInstances(ctx, inst, ctx.Model.ModelClasses["AccessPoint"].AllMembersEx["NetworkInterfaces"]);
                            int numberOfIntefaces = 0;
                            double sumBandwidth = 0;
                            double rel = 0;
                            foreach (Instance ni in nis)
                            {
                                if (ni.Class.IsInstanceOfClass("NetworkInterface"))
                                {
                                    using (BandwidthDbVariable bdv = new BandwidthDbVariable(ctx, ni.Id, start, end, confidence))
                                    {
                                        sumBandwidth += bdv.m_retBandwidth;
                                        tmp_dt1 = bdv.m_dt1 < tmp_dt1 ? bdv.m_dt1 : tmp_dt1;
                                        tmp_dt2 = bdv.m_dt2 > tmp_dt2 ? bdv.m_dt2 : tmp_dt2;
                                        rel += bdv.m_reliability;
                                    }
                                    numberOfIntefaces++;
                                }
                            }
                            ret = Convert.ToDouble(ret) + Math.Round((sumBandwidth / numberOfIntefaces), 4);
                            reliability += Math.Round(rel / numberOfIntefaces, 4);
                            break;
                        }
                        #endregion siteUtilization
                    case "siteClientWorkTime":
                        #region siteClientWorkTime
                        {
                            // The site id and the shared m_results are passed so each client's
                            // rows are added to the one site table.
                            ClientWorkTime cwt = new ClientWorkTime(ctx, instId, start, end, id, m_results);
                            tmp_dt1 = cwt.m_dt1 < tmp_dt1 ? cwt.m_dt1 : tmp_dt1;
                            tmp_dt2 = cwt.m_dt2 > tmp_dt2 ? cwt.m_dt2 : tmp_dt2;
                            reliability += cwt.m_reliability;
                            cwt.Dispose();
                            break;
                        }
                        #endregion siteClientWorkTime
				    case "siteAvailabilityHistorical":
                        #region siteAvailabilityHistorical
                        {
                            int periods = inTable["periods"] != null ? (int)inTable["periods"] : -1;
                            if (inTable["minimalReliability"] != null)
                            {
                                double minimalRel = (double)inTable["minimalReliability"];
                            }
                            // m_values is passed by ref, so whatever table the helper leaves there
                            // is reused for the next access point.
                            using (AvailabilityHistoricalDbVariable ahdb =
                                new AvailabilityHistoricalDbVariable(ctx, instId, start, end, periods, ref m_values, confidence))
                            {
                                // Same accumulation as processHistoricalAvgResults: the first
                                // counted AP's table becomes m_results with value times
                                // reliability, and later APs add value × reliability and
                                // reliability row by row. Rows past the length of m_results are
                                // ignored.
                                if (count == 0)
                                {
                                    m_results = ahdb.m_results;

                                    foreach (DataRow row in m_results.Rows)
                                    {
                                        row["value"] = Convert.ToDouble(row["value"]) * Convert.ToDouble(row[OUT_RELIABILITY]);
                                    }
                                }
                                else
                                {
                                    for (int j = 0; j < ahdb.m_results.Rows.Count; j++)
                                    {
                                        if (j < m_results.Rows.Count)
                                        {
                                            m_results.Rows[j]["value"] =
                                                Convert.ToDouble(m_results.Rows[j]["value"]) +
                                                Convert.ToDouble(ahdb.m_results.Rows[j]["value"]) * Convert.ToDouble(ahdb.m_results.Rows[j][OUT_RELIABILITY]);
                                            m_results.Rows[j][OUT_RELIABILITY] =
                                               Convert.ToDouble(m_results.Rows[j][OUT_RELIABILITY]) +
                                               Convert.ToDouble(ahdb.m_results.Rows[j][OUT_RELIABILITY]);
                                        }
                                    }
                                }
                            }
                            break;
                        }
                        #endregion siteAvailabilityHistorical
                    case "enterpriseAvailabilityHistorical":
                        #region enterpriseAvailabilityHistorical
                        {
                            // Same "periods absent" convention of -1 as the other historical
                            // branches.
                            int periods = inTable["periods"] != null ? (int)inTable["periods"] : -1;
                            // Rewrites inTable into a site request for this site. The nested call
                            // clears inTable on return, so period, periods, scopeItems and _acuracy must
                            // be put back before the next site. id is restored after the loop.
                            inTable["type"] = "siteAvailabilityHistorical";
                            inTable["id"] = instId;
                            int itCount = 0;
                            // The nested call replaces m_results with the site's table; the site
                            // tables are merged into the enterprise table like the APs of a site.
                            DataTable enterpriseResults = m_results;
                            DataTable siteResults = (DataTable)siteValue(ctx, inTable, out itCount);
                            m_results = enterpriseResults;
                            inTable["period"] = period;
                            inTable["periods"] = periodsValue;
                            inTable["scopeItems"] = scopeItems;
                            inTable["_acuracy"] = acuracyValue;
                            // A site without access points has no rows and is not counted.
                            if (siteResults.Rows.Count == 0)
                                continue;
                            // Each site's finished averages are combined again, weighted by that
                            // site's averaged reliability, then finished after the loop.
                            processHistoricalAvgResults(count, siteResults);
                            break;
                        }
                        #endregion enterpriseAvailabilityHistorical
                    case "siteThroughputHistorical":
                    case "siteUtilizationHistorical":
                    case "siteThroughputVlanHistorical":
                        #region siteThroughputHistorical
                        {
                            // Only access points that pass checkApRestrictions are aggregated; the
                            // rest are skipped without counting.
                            if (!checkApRestrictions(ctx, inst) || !inst.Class.IsInstanceOfClass("AccessPoint"))
                                continue;
                            // Same query codes as in value: 0 throughput, 1 utilization, 2
                            // utilization on a BasicAccessPoint, 3 VLAN throughput.
                            int query = 0;
                            if (type.CompareTo("siteUtilizationHistorical") == 0)
                                query = 1;
                            if (type.CompareTo("siteThroughputVlanHistorical") == 0)
                                query = 3;
                            if (1 == query && inst.Class.IsInstanceOfClass("BasicAccessPoint"))
                                query = 2;
                            try
                            {
                                int periods = inTable["periods"] != null ? (int)inTable["periods"] : -1;
                                // The null AP list and the scopeItems are passed so the helper
                                // works on this one access point.
                                using (ThroughputHistoricalDbVariable tdb =
                                        new ThroughputHistoricalDbVariable(ctx, instId, start, end, periods, null, query, scopeItems, confidence))
                                {
                                    processHistoricalAvgResults(count, tdb.m_results);
                                }
                                break;
                            }
                            catch (IncorrectIdException)
                            {
                                // An access point with an unknown id is skipped and not counted.
                                continue;
                            }
                        }
                        #endregion siteThroughputHistorical
                    case "enterpriseThroughputHistorical":
                    case "enterpriseUtilizationHistorical":
                    case "enterpriseThroughputVlanHistorical":
                        #region enterpriseThroughputHistorical
                        {
                            int periods = inTable["periods"] != null ? (int)inTable["periods"] : -1;
                            // Each enterprise type is rewritten to its site counterpart so the
                            // nested siteValue call aggregates one site's access points.
                            if (type.CompareTo("enterpriseThroughputHistorical") == 0)
                                inTable["type"] = "siteThroughputHistorical";
                            if (type.CompareTo("enterpriseUtilizationHistorical") == 0)
                                inTable["type"] = "siteUtilizationHistorical";
                            if (type.CompareTo("enterpriseThroughputVlanHistorical") == 0)
                                inTable["type"] = "siteThroughputVlanHistorical";
                            inTable["id"] = instId;
                            int itCount = 0;
                            // As in the availability branch, m_results is saved around the nested
                            // call because that call sets it to the site's table.
                            DataTable enterpriseResults = m_results;
                            DataTable siteResults = (DataTable)siteValue(ctx, inTable, out itCount);
                            m_results = enterpriseResults;
                            inTable["period"] = period;
                            inTable["periods"] = periodsValue;
                            inTable["scopeItems"] = scopeItems;
                            inTable["_acuracy"] = acuracyValue;
                            // A site without access points has no rows and is not counted.
                            if (siteResults.Rows.Count == 0)
                                continue;
                            processHistoricalAvgResults(count, siteResults);
                            break;
                        }
                        #endregion enterpriseThroughputHistorical
                }

                // Reached only after a branch's break, so count is the number of instances that
                // contributed.
                count++;
            }

            #endregion For Each Instance

            // Restores the caller's id, which the enterprise branches overwrote with each site id.
            inTable["id"] = id;

            switch (type)
            {
                case "siteAvailability":
                    {
                        // The per-AP pairs are passed to value as an averageAvailability request,
                        // giving the reliability-weighted mean; the reliability that call writes
                        // into execTable is not used, and reliability here is the plain mean over
                        // counted APs.
                        DataView dvTemp = new DataView(dtValueTable);

                        Hashtable execTable = new Hashtable();
                        execTable["type"] = "averageAvailability";
                        execTable["firstTitle"] = "avail";
                        execTable["secondTitle"] = "rel";
                        execTable["dataView"] = dvTemp;

                        ret = Convert.ToDouble(value(ctx, execTable));
                        if (count != 0)
                            reliability = reliability / count;
                    }
                    break;

                case "siteAvailabilityHistorical":
                    // Same as finishHistoricalAvgResults: a value sum divided by the reliability
                    // sum is the weighted mean, e.g. sums 1.15 and 1.5 over 2 APs give 0.767 and a
                    // reliability of 0.75. Rows with zero reliability keep their value.
                    foreach (DataRow row in m_results.Rows)
                    {
                        double rel = Convert.ToDouble(row[OUT_RELIABILITY]);
                        if (rel > 0)
                        {
                            double newValue = Convert.ToDouble(row["value"]) / Convert.ToDouble(row[OUT_RELIABILITY]);
                            row["value"] = newValue;
                        }
                        double newRel = Convert.ToDouble(row[OUT_RELIABILITY]) / count;
                        row[OUT_RELIABILITY] = newRel;
                    }
                    break;

                case "siteThroughput":
                    // One throughput helper over all collected access points, then divided by
                    // their count, e.g. 300 over 3 APs gives 100; with no APs the result is
                    // DBNull.
                    ThroughputDbVariable thrdb = new ThroughputDbVariable(ctx, id, start, end, apFilter, confidence);
                    ret = Convert.ToDouble(thrdb.m_retThroughput);
                    if (count != 0)
                        ret = Convert.ToDouble(ret) / count;
                    else
                        ret = DBNull.Value;
                    // Reliability comes from the single helper, not from an average over APs.
                    reliability = thrdb.m_reliability;
                    thrdb.Dispose();
                    break;

                case "siteThroughputVlanHistorical":
                case "siteThroughputHistorical":
                case "siteUtilizationHistorical":
                case "enterpriseAvailabilityHistorical":
                case "enterpriseThroughputHistorical":
                case "enterpriseUtilizationHistorical":
                case "enterpriseThroughputVlanHistorical":
                    finishHistoricalAvgResults(count);
                    break;

                default:
                    // siteUtilization and siteClientWorkTime: sums become means over counted
                    // instances; for siteClientWorkTime ret stays 0 and m_results is returned
                    // instead.
                    if (count != 0)
                    {
                        ret = Convert.ToDouble(ret) / count;
                        reliability = (double)(reliability / count);
                    }
                    break;

            }
            // The reported period is the union of the helpers' periods collected in the loop.
            start = tmp_dt1;
            end = tmp_dt2;

            DateTimePeriod dataPeriod = null;
            // Read before the Clear below; only siteAvailability sets it here, otherwise it is
            // whatever the caller passed in, or null.
            if (inTable["dataPeriod"] != null)
                dataPeriod = (DateTimePeriod)inTable["dataPeriod"];

            // Clearing drops all inputs, which is why the enterprise branches restore them after
            // each nested call.
            inTable.Clear();
            inTable[OUT_REAL_PERIOD] = new DateTimePeriod(start, end);
            inTable[OUT_RELIABILITY] = reliability;
            inTable["dataPeriod"] = dataPeriod;
            // Table types return the shared m_results, so a later call on this instance that
            // reuses or replaces it does not affect the reference already returned.
            switch (type)
            {
                case "siteClientWorkTime":
                case "siteAvailabilityHistorical":
                case "enterpriseAvailabilityHistorical":
                case "siteThroughputHistorical":
                case "siteUtilizationHistorical":
                case "enterpriseThroughputHistorical":
                case "enterpriseUtilizationHistorical":
                case "siteThroughputVlanHistorical":
                case "enterpriseThroughputVlanHistorical":
                    return m_results;
            }
            return ret;
        }
        /// <summary>
        /// Adds a column only if it is not already present in m_results.
        /// </summary>
        private void addColumn(string name, Type type)
        {
            // The guard keeps a second Add of the same name from throwing DuplicateNameException.
            if (m_results.Columns[name] == null)
            {
                m_results.Columns.Add(name, type);
            }
        }

        /// <summary>
        /// Computes the mean of the first column weighted by the second, and returns the plain mean
        /// of the second through reliability, e.g. rows (0.9, 1.0) and (0.5, 0.5) give 1.15 / 1.5 ≈
        /// 0.767 and reliability 0.75.
        /// </summary>
        private double averageAvailability(Hashtable inTable, out double reliability)
        {
            double newValue = 0;
            DataView dwInput = (DataView)inTable["dataView"];
            string firstTitle = (string)inTable["firstTitle"];
            string secondTitle = (string)inTable["secondTitle"];
            bool first = true;

            // Sorts the view by value, then reliability, both descending. The sums below depend on
            // the order only through floating-point rounding.
            dwInput.Sort = firstTitle + " DESC, " + secondTitle + " DESC";

            reliability = 0;
            for (int i = 0; i < dwInput.Count; i++)
            {
                double first_val = Convert.ToDouble(dwInput[i][firstTitle]);
                double second_val = Convert.ToDouble(dwInput[i][secondTitle]);
                reliability = reliability + second_val;
                // The first row assigns and later rows add; since newValue starts at 0 the result
                // is the same as adding every row.
                if (first)
                {
                    newValue = first_val * second_val;
                }
                else
                {
                    newValue += first_val * second_val;
                }
                first = false;
            }
            // With no positive total weight the value is 0 rather than a division by zero or a
            // negative sum.
            if (reliability > 0)
            {
                newValue = newValue / reliability;
            }
            else
                newValue = 0;

            // An empty view makes this 0 / 0, so reliability comes out as NaN.
            reliability = reliability / dwInput.Count;

            return newValue;
        }
        public void onPostSave(ICfgContext ctx, Instance inst, Attributes attrs)
        {
            // Only the PostSave constructor runs; the object is not kept or called again.
            PostSave gen = new PostSave(ctx, inst, attrs);
        }

        private object logReturn(object ob)
        {
            #region log
            // Writes a completion entry for the task id stored under m_methodType: one message for
            // null or DBNull, a row count for a DataTable, and ToString() for anything else. The
            // (int) unboxing throws when no id is stored for that type.
            if (ob == null || DBNull.Value == ob)
                CommonTools.Log.writeOk((int)m_taskIdTable[m_methodType], CommonTools.LogLevel.Debug, "Model method called. Value = null");
            else if (ob is DataTable)
                CommonTools.Log.writeOk((int)m_taskIdTable[m_methodType], CommonTools.LogLevel.Debug, "Model method succeeded. {0} records is being returned.", ((DataTable)ob).Rows.Count);
            else
                CommonTools.Log.writeOk((int)m_taskIdTable[m_methodType], CommonTools.LogLevel.Debug, "Model method succeeded. Value = {0}", ob.ToString());
            #endregion
            // Returns its argument unchanged so each case can wrap its return expression.
            return ob;
        }

        private bool checkApRestrictions(ICfgContext ctx, Instance inst)
        {
            // True only for an AccessPoint with HttpEnabled or SnmpEnabled nonzero and at least
            // one NetworkInterface member that is not a PerformanceInfolessMib2NetworkInterface.
            if (!inst.Class.IsInstanceOfClass("AccessPoint"))
                return false;
            int httpEnabled = 0;
            int snmpEnabled = 0;
            Attributes attrs = ctx.Cfg.getAttributes(ctx, inst);
            try
            {
                // A missing or unconvertible attribute is caught and leaves the flag at 0, which
                // counts as disabled.
                httpEnabled = Convert.ToInt32(attrs["HttpEnabled"].Value);
            }
            catch { }
            try
            {
                snmpEnabled = Convert.ToInt32(attrs["SnmpEnabled"].Value);
            }
            catch { }
            if(httpEnabled == 0 && snmpEnabled == 0)
                return false;
           
            // Uses the AP's own class member definition of NetworkInterfaces, not the AccessPoint
            // base class entry that siteUtilization reads.
            Instance[] nis = ctx.Cfg.getMemberInstances(ctx, inst, inst.Class.AllMembersEx["NetworkInterfaces"]);
            bool flag = false;
            foreach (Instance ni in nis)
            {
                if (ni.Class.IsInstanceOfClass("NetworkInterface")
                    && !ni.Class.IsInstanceOfClass("PerformanceInfolessMib2NetworkInterface"))
                {
                    flag = true;
                    break;
                }
            }
            return flag;
        }

        private ArrayList getAPsForThroughput(ICfgContext ctx, int id, Hashtable scopeItems)
        {
            // Keeps only the scoped access points that pass checkApRestrictions.
            ArrayList apFilter = new ArrayList();
            Instance[] apInstances = getAPsFromScopeItems(ctx, id, scopeItems);
            foreach (Instance apInstance in apInstances)
            {
                if (checkApRestrictions(ctx, apInstance))
                    apFilter.Add(apInstance);
            }
            return apFilter;
        }

        private Instance[] getAPsFromScopeItems(ICfgContext ctx, int id, Hashtable scopeItems)
        {
            // An OrganizationalUnit gives the APs of every in-scope Site, with scopeItems keyed by
            // site id. A Site gives its APs filtered by AP id, and a BasicAccessPoint gives
            // itself; any other class gives an empty array.
            ArrayList dt = new ArrayList();
            Instance instance = ctx.Cfg.getInstance(ctx, id);
            if (instance.Class.IsInstanceOfClass("OrganizationalUnit"))
            {
                Instance[] instances = ctx.Cfg.getClassInstances(ctx, ctx.Model.ModelClasses["Site"], false);
                foreach (Instance inst in instances)
                {
                    if (scopeItems != null && scopeItems[inst.Id] == null)
                        continue;
                    Instance[] tmp = ctx.Cfg.getMemberInstances(ctx, inst, ctx.Model.ModelClasses["Site"].AllMembersEx["AccessPoints"]);
                    dt.AddRange(tmp);
                }
            }
            else if (instance.Class.IsInstanceOfClass("Site"))
            {
                Instance[] apInstances =
                    ctx.Cfg.getMemberInstances(ctx, instance, ctx.Model.ModelClasses["Site"].AllMembersEx["AccessPoints"]);
                foreach (Instance apInstance in apInstances)
                {
                    if (scopeItems != null && scopeItems[apInstance.Id] == null)
                        continue;
                    dt.Add(apInstance);
                }
            }
            else if (instance.Class.IsInstanceOfClass("BasicAccessPoint"))
            {
                dt.Add(instance);
            }
            // Converts to a typed array; the ArrayList holds only Instance objects, so the cast
            // succeeds.
            return (Instance[])dt.ToArray(typeof(Instance));
        }

        private void processHistoricalAvgResults(int numberOfDevices, DataTable results)
        {
            // The first device's table is adopted, not copied, so its rows are scaled in place and
            // it becomes m_results.
            if (numberOfDevices == 0)
            {
                m_results = results;

                foreach (DataRow row in m_results.Rows)
                {
                    row["value"] = Convert.ToDouble(row["value"]) * Convert.ToDouble(row[OUT_RELIABILITY]);
                }
            }
            else
            {
                // Rows are matched by index. A shorter table leaves the remaining sums as they
                // were, and rows beyond m_results are ignored.
                for (int j = 0; j < results.Rows.Count; j++)
                {
                    if (j < m_results.Rows.Count)
                    {
                        m_results.Rows[j]["value"] =
                            Convert.ToDouble(m_results.Rows[j]["value"]) +
                            Convert.ToDouble(results.Rows[j]["value"]) * Convert.ToDouble(results.Rows[j][OUT_RELIABILITY]);
                        m_results.Rows[j][OUT_RELIABILITY] =
                           Convert.ToDouble(m_results.Rows[j][OUT_RELIABILITY]) +
                           Convert.ToDouble(results.Rows[j][OUT_RELIABILITY]);
                    }
                }
            }
        }
        /// <summary>
        /// Turns the sums into results: value becomes the reliability-weighted mean and reliability
        /// the mean over numberOfDevices, e.g. value sum 1.15, reliability sum 1.5 and 2 devices
        /// give 0.767 and 0.75.
        /// </summary>
        private void finishHistoricalAvgResults(int numberOfDevices)
        {
            foreach (DataRow row in m_results.Rows)
            {
                double rel = Convert.ToDouble(row[OUT_RELIABILITY]);
                // Rows whose summed reliability is zero keep their summed value, which avoids
                // dividing by zero.
                if (rel > 0)
                {
                    double newValue = Convert.ToDouble(row["value"]) / Convert.ToDouble(row[OUT_RELIABILITY]);
                    row["value"] = newValue;
                }
                double newRel = Convert.ToDouble(row[OUT_RELIABILITY]) / numberOfDevices;
                row[OUT_RELIABILITY] = newRel;
            }
        }
    }

}
