/*
 * Sums the traffic of VLAN interfaces over the period m_dt1 to m_dt2 and turns it into throughput
 * per VLAN or per access point. The constructor does all of the work. filterInterfaces first picks
 * the VlanInterface instances that belong to the requested object and pass the optional scope set.
 * calculate then runs the stored procedure once for each interface, every returned row must meet
 * the reliability threshold, and the rows are merged. Finally prepareVlanList or prepareApList
 * groups the merged rows, and the grouped table replaces m_tableResults.
 */
using System;
using System.Data;
using System.Collections;
using Belronor.WiFiOwl.DbApi;
using Belronor.WiFiOwl.Model;
using Belronor.WiFiOwl.Config;

namespace Belronor.WiFiOwl.ClassesMethods
{
    internal class VlanThroughputDbVariable : ThroughputBaseVariable
    {
        bool  disposed = false;
        /// <summary>
        /// Holds the interfaces chosen by filterInterfaces, keyed by instance id. Hashtable.Add
        /// throws if the same id is added twice.
        /// </summary>
        Hashtable m_interfaces = new Hashtable();
        /// <summary>
        /// Ids used as keys to restrict the selection; only a key's presence matters. A null or
        /// empty table means no restriction at all.
        /// </summary>
        Hashtable m_scopeItems = null;
        internal double m_retThroughput = 0;

        internal VlanThroughputDbVariable(ICfgContext ctx, int in_id, DateTime in_dt1, DateTime in_dt2,
                Hashtable scopeItems, double minReliability):base(ctx, in_id, in_dt1, in_dt2, minReliability)
        {
            m_scopeItems = scopeItems;
            filterInterfaces();
                
            DataTable tbAll = null;
            foreach (Instance inst in m_interfaces.Values)
            {
                //retrieve interface's throughput
                calculate(inst.Id);
                //verify reliability and tolerance
                double expRel;
                // A minimum of 1 or more is lowered to 0.995, so 1.0 demands 0.995 while 0.9 stays
                // 0.9.
                if (m_minReliability >= 1)
                    expRel = 0.995;
                else
                    expRel = m_minReliability;
                // A single row below the threshold aborts construction of the whole object, not
                // just that interface.
                foreach (DataRow row in m_tableResults.Rows)
                {
                    if (Convert.ToDouble(row["rawRel"]) < expRel)
                        throw new NotEnoughDataException(null);
                }
                // Copying is required because the next calculate call replaces m_tableResults. The
                // copy also carries the schema, so later ImportRow calls land in matching columns.
                if (tbAll == null)
                    tbAll = m_tableResults.Copy();
                else
                {
                    foreach (DataRow row in m_tableResults.Rows)
                    {
                        tbAll.ImportRow(row);
                    }
                }
            }
            // With no interfaces this table has no columns, and the prepare methods then return an
            // empty table that has only id, throughput and reliability columns.
            if (tbAll == null)
                tbAll = new DataTable();
            // Organization, site, access point or no object groups the rows per VLAN; a VLAN
            // object groups them per access point.
            if (m_instance == null || m_instance.Class.IsInstanceOfClass("Organization") ||
                m_instance.Class.IsInstanceOfClass("Site")
                || m_instance.Class.IsInstanceOfClass("CiscoAccessPoint"))
            {
                prepareVlanList(tbAll);
            }
            else if (m_instance.Class.IsInstanceOfClass("VLAN"))
            {
                prepareApList(tbAll);
            }
        }

        private void filterInterfaces()
        {
            // The instances are fetched even when the early return below discards them.
            Instance[] ifaces = m_conf.getClassInstances(m_ctx, m_model.ModelClasses["VlanInterface"], true);
            // When there is no id or no object, m_interfaces stays empty and the result has no
            // rows.
            if (m_id == 0 || m_instance == null)
                return;
            // Interfaces are not matched to the organization id here; only the site scope filters
            // them.
            if (m_instance.Class.IsInstanceOfClass("Organization"))
            {
                foreach (Instance iface in ifaces)
                {
                    if (!checkSiteScope(iface))
                        continue;
                    m_interfaces.Add(iface.Id, iface);
                }
            }
            else if (m_instance.Class.IsInstanceOfClass("Site"))
            {
                foreach (Instance iface in ifaces)
                {
                    // The owner of an interface's owner is compared with the site id.
                    if (iface.getOwner(m_ctx).getOwner(m_ctx).Id != m_id)
                        continue;
                    if (!checkVlanScope(iface))
                        continue;
                    m_interfaces.Add(iface.Id, iface);
                }
            }
            else if (m_instance.Class.IsInstanceOfClass("CiscoAccessPoint"))
            {
                foreach (Instance iface in ifaces)
                {
                    // The interface's direct owner must be the requested access point.
                    if (iface.getOwner(m_ctx).Id != m_id)
                        continue;
                    if (!checkVirtualInterfaceScope(iface))
                        continue;
                    m_interfaces.Add(iface.Id, iface);
                }
            }
            else if (m_instance.Class.IsInstanceOfClass("VLAN"))
            {
                foreach (Instance iface in ifaces)
                {
                    // The interface's VLAN member must be the requested VLAN.
                    Instance vlan = m_ctx.Cfg.getMemberInstance(m_ctx, iface, iface.Class.AllMembersEx["VLAN"]);
                    if (vlan.Id != m_instance.Id)
                        continue;
                    if (!checkApScope(iface))
                        continue;
                    m_interfaces.Add(iface.Id, iface);
                }
            }
            else
                throw new IncorrectIdException(m_id);

        }
        /// <summary>
        /// Fills m_tableResults from the stored procedure for one interface and always returns
        /// true. curObj and curClass are not used further.
        /// </summary>
        protected override bool calculate(int id)
        {
            Instance curObj = m_conf.getInstance(m_ctx, id);
            ModelClass curClass = curObj.Class;

            m_idIfInOctets = m_ctx.DbModel.getMemberId("VlanInterface", "InOctets");
            m_idIfOutOctets = m_ctx.DbModel.getMemberId("VlanInterface", "OutOctets");
            string strIds = string.Format("{0}", id);
            long interval = m_model.ModelClasses["VlanInterface"].AllMembers["InOctets"].DefaulGatheringInterval;
            DateTime now = DateTime.UtcNow;

            // Passes the interface id as a string, the two counter member ids, the period, the
            // gathering interval multiplied by MagicNumberToSecureMeasurements, the raw interval,
            // and a window covering the last four minutes in UTC.
            m_tableResults = m_conf.Db.executeIntoDataTable("EXECUTE sp_drwifi_throughput_db_variable " +
                    "@0, @1, @2, @3, @4, @5, @6, @7, @8",
                    strIds, m_idIfInOctets, m_idIfOutOctets, m_dt1, m_dt2,
                    interval * MagicNumberToSecureMeasurements, interval,
                    now.AddMinutes(-4), now);
            return true;
        }
        private bool checkSiteScope(Instance inst)
        {
            if (m_scopeItems != null && m_scopeItems.Count != 0)
            {
                // The site is found as the owner of the interface's owner, the same path the Site
                // branch uses.
                Instance site = inst.getOwner(m_ctx).getOwner(m_ctx);
                if (m_scopeItems[site.Id] != null)
                    return true;
                else
                    return false;
            }
            return true;
        }
        private bool checkVlanScope(Instance inst)
        {
            if (m_scopeItems != null && m_scopeItems.Count != 0)
            {
                Instance vlan = m_ctx.Cfg.getMemberInstance(m_ctx, inst, inst.Class.AllMembersEx["VLAN"]);
                if (m_scopeItems[vlan.Id] != null)
                    return true;
                else
                    return false;
            }
            return true;
        }
        private bool checkVirtualInterfaceScope(Instance inst)
        {
            if (m_scopeItems != null && m_scopeItems.Count != 0)
            {
                if (m_scopeItems[inst.Id] != null)
                    return true;
                else
                    return false;
            }
            return true;
        }
        private bool checkApScope(Instance inst)
        {
            if (m_scopeItems != null && m_scopeItems.Count != 0)
            {
                // Keys must be boxed ints, or this cast throws. If any scope id is not an access
                // point, the scope is not treated as an access-point list and every interface
                // passes.
                foreach (int id in m_scopeItems.Keys)
                {
                    Instance curObj = m_conf.getInstance(m_ctx, id);
                    if (!curObj.Class.IsInstanceOfClass("CiscoAccessPoint"))
                    {
                        return true;
                    }
                }
                // Here every scope id is an access point, so the interface's owner must be among
                // them.
                if (m_scopeItems[inst.OwnerId] != null)
                    return true;
                else
                    return false;
            }
            return true;
        }
        private void prepareVlanList(DataTable resTable)
        {
            //group results Vlan by Vlan
            Hashtable tbResults = new Hashtable();
            Hashtable tbReliab = new Hashtable();
            Hashtable tbReliabRatio = new Hashtable();

            foreach (DataRow row in resTable.Rows)
            {
                // The direct casts need the procedure's id column to be int and the octet columns
                // to be long, or an InvalidCastException is raised.
                int ifaceId = (int)row["id"];
                Instance iface = m_conf.getInstance(m_ctx, ifaceId);
                Instance vlan = m_ctx.Cfg.getMemberInstance(m_ctx, iface, iface.Class.AllMembersEx["VLAN"]);
                int vlanId = vlan.Id;
                // Each row adds the larger of its in and out byte counts, so the total is not in
                // plus out.
                if (tbResults[vlanId] == null)
                    tbResults[vlanId] = Math.Max( (long)row["inOctets"], (long)row["outOctets"]);
                else
                    tbResults[vlanId] = (long)tbResults[vlanId] + Math.Max((long)row["inOctets"], (long)row["outOctets"]);

                // Reliabilities are summed here and divided by the row count in tbReliabRatio
                // afterwards, which gives an unweighted mean.
                if (tbReliab[vlanId] == null)
                    tbReliab[vlanId] = Convert.ToDouble(row["reliability"]);
                else
                    tbReliab[vlanId] = Convert.ToDouble(tbReliab[vlanId]) + Convert.ToDouble(row["reliability"]);

                if (tbReliabRatio[vlanId] == null)
                    tbReliabRatio[vlanId] = 1;
                else
                    tbReliabRatio[vlanId] = (int)tbReliabRatio[vlanId] + 1;

            }
            //create DataTable
            DataTable tbAll = new DataTable();
            tbAll.Columns.Add("id", typeof(int));
            tbAll.Columns.Add("throughput", typeof(double));
            tbAll.Columns.Add("reliability", typeof(double));

            // An empty period would divide by zero seconds, so in that case no rows are produced.
            if (m_dt2 != m_dt1)
            {
                foreach (int id in tbReliabRatio.Keys)
                {
                    DataRow row = tbAll.NewRow();
                    row["id"] = id;
                    // Bytes become megabits per second using 1024*1024. For example, 131,072,000
                    // bytes over 100 s gives 1,048,576,000 bits divided by 104,857,600, which is
                    // 10.
                    row["throughput"] = (long)tbResults[id] * 8 / ( (m_dt2 - m_dt1).TotalSeconds * 1024 * 1024);                    
                    // For example, rows with reliability 0.9 and 1.0 give (1.9)/2 = 0.95.
                    row["reliability"] = (double)tbReliab[id] / (int)tbReliabRatio[id];
                    tbAll.Rows.Add(row);
                }
            }
            m_tableResults = tbAll;
        }

        private void prepareApList(DataTable resTable)
        {
            //group results access point by access point
            Hashtable tbResults = new Hashtable();
            Hashtable tbReliab = new Hashtable();
            Hashtable tbReliabRatio = new Hashtable();

            foreach (DataRow row in resTable.Rows)
            {
                int ifaceId = (int)row["id"];
                Instance iface = m_conf.getInstance(m_ctx, ifaceId);
                // Grouping here uses the interface's owner id, which is the access point, instead
                // of the VLAN member.
                int AccessPointId = iface.OwnerId;
                if (tbResults[AccessPointId] == null)
                    tbResults[AccessPointId] = Math.Max((long)row["inOctets"], (long)row["outOctets"]);
                else
                    tbResults[AccessPointId] = (long)tbResults[AccessPointId] + Math.Max((long)row["inOctets"], (long)row["outOctets"]);

                if (tbReliab[AccessPointId] == null)
                    tbReliab[AccessPointId] = Convert.ToDouble(row["reliability"]);
                else
                    tbReliab[AccessPointId] = Convert.ToDouble(tbReliab[AccessPointId]) + Convert.ToDouble(row["reliability"]);

                if (tbReliabRatio[AccessPointId] == null)
                    tbReliabRatio[AccessPointId] = 1;
                else
                    tbReliabRatio[AccessPointId] = (int)tbReliabRatio[AccessPointId] + 1;

            }
            //create DataTable
            DataTable tbAll = new DataTable();
            tbAll.Columns.Add("id", typeof(int));
            tbAll.Columns.Add("throughput", typeof(double));
            tbAll.Columns.Add("reliability", typeof(double));

            // As in prepareVlanList, an empty period yields a table with columns but no rows.
            if (m_dt2 != m_dt1)
            {
                foreach (int id in tbReliabRatio.Keys)
                {
                    DataRow row = tbAll.NewRow();
                    row["id"] = id;
                    row["throughput"] = (long)tbResults[id] * 8 / ((m_dt2 - m_dt1).TotalSeconds * 1024 * 1024);
                    row["reliability"] = (double)tbReliab[id] / (int)tbReliabRatio[id];
                    tbAll.Rows.Add(row);
                }
            }
            m_tableResults = tbAll;
        }
        protected override void Dispose(bool disposing)
        {
            // The flag makes repeated calls harmless, and base.Dispose runs in finally so it is
            // still called once.
            if (!disposed)
            {
                try
                {                    
                    disposed = true;
                }
                finally
                {
                    base.Dispose(disposing);
                }
            }
        }
    }
}
