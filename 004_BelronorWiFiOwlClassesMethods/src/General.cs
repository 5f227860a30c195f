namespace Belronor.WiFiOwl.ClassesMethods
{
	using System;
	using System.Data;
	using System.Collections;
	using System.Data.SqlClient;
	using Belronor.WiFiOwl.Config;
	using Belronor.WiFiOwl.Model;

	/// <summary>
	/// Builds the tables behind the built-in reports. Every report method fills m_results, which
	/// the caller reads once the method returns.
	/// </summary>
	internal class General
	{
        #region private variables
        private Hashtable	m_inTable = null;
        private ICfgContext m_ctx = null;
		/// <summary>
		/// Set by siteAssociatedClients and copied into each client row only when the table has an
		/// idSite column.
		/// </summary>
		private int idSite = 0;             // Variable used to store the current site identifier (only for built-in reports for sites having access points)
        /// <summary>
        /// Set before each access point is processed and copied into each client row only when the
        /// table has an idAp column.
        /// </summary>
        private int idAp = 0;               // Variable used to store the current AP identifier (necessary for built-in reports)
		#endregion private variables
    
		#region internal variables
		internal DataTable m_results = null;		
        #endregion internal variables

		#region Construction
        internal General(ICfgContext ctx, Hashtable inTable)
        {
            m_inTable = inTable;
            m_ctx = ctx;
            m_results = new DataTable();
        }
		#endregion Construction

		#region internal methods
		/// <summary>
		/// The input id must be a Site or an OrganizationalUnit; any other class throws
		/// IncorrectIdException. For a unit, the site counts are summed into one row, e.g. sites
		/// with up 3/1 and down 0/2 give up 4, down 2.
		/// </summary>
		internal void accessPointsUpDown()
		{
			int id = (int)m_inTable["id"];
			Instance inst = m_ctx.Cfg.getInstance(m_ctx, id);
            if (inst.Class.IsInstanceOfClass("Site"))
            {
                accessPointsUpDown(id);
            }
            else if (inst.Class.IsInstanceOfClass("OrganizationalUnit"))
            {
                InstancesDbVariable idbv = new InstancesDbVariable(m_ctx, id);
                // The row starts at zero so a unit with no sites still returns one row of zeros.
                DataTable dt = new DataTable();
                dt.Columns.Add("up", typeof(int));
                dt.Columns.Add("down", typeof(int));
                dt.Columns.Add("unknown", typeof(int));
			    DataRow dr = dt.NewRow();
			    dr["up"] = (int)0;
			    dr["down"] = (int)0;
			    dr["unknown"] = (int)0;
                dt.Rows.Add(dr);

                foreach (Instance iSite in idbv.m_sitesList)
                {
					// The single-site overload adds columns to m_results, so it needs a fresh
					// table on each pass; reusing one would fail on the duplicate "up" column.
					m_results = new DataTable();
                    accessPointsUpDown(iSite.Id);
                    // The single-site overload always adds exactly one row, so row 0 is always
                    // present here.
                    int up = (int)m_results.Rows[0]["up"];
                    int down = (int)m_results.Rows[0]["down"];
                    int unknown = (int)m_results.Rows[0]["unknown"];

                    dt.Rows[0]["up"] = (int)dt.Rows[0]["up"] + up;
                    dt.Rows[0]["down"] = (int)dt.Rows[0]["down"] + down;
                    dt.Rows[0]["unknown"] = (int)dt.Rows[0]["unknown"] + unknown;
                 }

                // Replaces the last site's table with the summed totals.
                m_results = dt;
            }
            else
                throw new IncorrectIdException(id);
		}

		// Count access points: up, down and not monitored for a single site
		internal void accessPointsUpDown(int siteId)
		{
			int id = siteId;
			Instance inst = m_ctx.Cfg.getInstance(m_ctx, id);
			// The member lookup goes through the Site class definition, so siteId is expected to
			// be a Site.
			Instance[] accessPoints = m_ctx.Cfg.getMemberInstances(m_ctx, inst, m_ctx.Model.ModelClasses["Site"].AllMembersEx["AccessPoints"]);

			int up = 0;
			int down = 0;
			int unknown = 0;

			// Reach status for each access point
			int idAPS = m_ctx.DbModel.getMemberId("BasicAccessPoint", "Status");
			// This value is computed here but is not used by the query below.
			DateTime start = DateTime.Now - new TimeSpan(0,0,BaseDbVariable.MagicNumberToSecureMeasurements * (int)m_ctx.Model.ModelClasses["BasicAccessPoint"].AllMembersEx["Status"].DefaulGatheringInterval);
			foreach(Instance accessPoint in accessPoints)
			{
                // Only the latest Status sample of each access point counts, however old it is.
                string sql = @"SELECT TOP 1 b.[value] AS up FROM [drwifi_boolean] b 
				WHERE b.attributeId = @0 AND b.instanceId = @1
                ORDER BY b.[timestamp] DESC";
                SqlCommand cmd = m_ctx.Cfg.Db.createCommandEx(sql, idAPS, accessPoint.Id);

				object res = cmd.ExecuteScalar();
				// An access point with no sample or a null sample counts as unknown rather than
				// down.
				if (res != null && System.DBNull.Value != res)
				{
					int statItem = Convert.ToInt32(res);
					if (1 == statItem)
						++up;
					else
						++down;
				}
				else
					++unknown;
			}

            // Columns are added to the current m_results, so the table must have none of these
            // columns yet.
            m_results.Columns.Add("up", typeof(int));
            m_results.Columns.Add("down", typeof(int));
            m_results.Columns.Add("unknown", typeof(int));
			DataRow dr = m_results.NewRow();
			dr["up"] = up;
			dr["down"] = down;
			dr["unknown"] = unknown;
			m_results.Rows.Add(dr);
		}

		// Get, for each sites or access points, the duration since the element is up or down
		internal void timeSinceAccessPointIsUpDown()
		{
			// When only monitored devices count, an id with no instance gives a single row with
			// monitoried set to false instead of running the procedure.
			int id = (int)m_inTable["id"];

			// Search for access points that are monitored, if onlyMonitoredDevices is true
            if (m_ctx.isOnlyMonitoredDevices())
            {
                Instance inst = m_ctx.Cfg.getInstance(m_ctx, id);
                if (inst == null)
                {
                    m_results.Columns.Add("monitoried", typeof(bool));
                    DataRow dr = m_results.NewRow();
                    dr["monitoried"] = false;
                    m_results.Rows.Add(dr);
					return;
                }
            }

			int idAPS = m_ctx.DbModel.getMemberId("BasicAccessPoint", "Status");
			int idAPU = m_ctx.DbModel.getMemberId("AccessPoint", "SysUpTime");

            string sql = "EXECUTE sp_drwifi_time_since_up_down_db_variable @0, @1, @2";
			m_results = m_ctx.Cfg.Db.executeIntoDataTable(sql, id, idAPS, idAPU);

            // The procedure's table replaces m_results, so this column is added fresh and every
            // returned row is marked as monitored.
            m_results.Columns.Add("monitoried", typeof(bool));
			foreach (DataRow dr in m_results.Rows)
			{
				dr["monitoried"] = true;
			}
		}

		/// <summary>
		/// Mode 0 builds one row per active client; mode 1 only counts them and leaves m_results
		/// untouched. The return value is the number of clients with OperStatus true.
		/// </summary>
		internal int accessPointAssociatedClientsBuiltInReport(int mode)	// mode -> 0 = create table ; 1 = size only
		{
			// initialize count
			int count = 0;

			// in case of sites with AP we will use createTableFor_accessPointAssociatedClientsBuiltInReport()
			// to create the mandatory m_results (when siteReport AssociationsFor Aps only
			// but also for siteReport ApAssociations
			if (mode == 0)
				createTableFor_accessPointAssociatedClientsBuiltInReport();

			// get the class of the object provided as input data
			int id = (int)m_inTable["id"];
			Instance inst = m_ctx.Cfg.getInstance(m_ctx, id);
			if (inst == null)
			{
                // An unknown id gives one row with monitoried false and a count of 0.
                m_results.Columns.Add("monitoried", typeof(bool));
                DataRow dr = m_results.NewRow();
                m_results.Rows.Add(dr);
				dr["monitoried"] = false;
				return 0;
			}
			
			// An id of another class adds no rows but still gets the monitoried column.
			if (inst.Class.IsInstanceOfClass("OrganizationalUnit"))
			{
				if (mode == 0)
					m_results.Columns.Add("idSite", typeof(int));

				// behave with this OU as overall, children per children ie per site
				InstancesDbVariable idbv = new InstancesDbVariable(m_ctx, id);
				foreach (Instance site in idbv.m_sitesList)
				{
					// Sites are taken from every unit nested under this one, as collected by
					// InstancesDbVariable.
					count += siteAssociatedClients(site, mode);
				}
			}
			else if (inst.Class.IsInstanceOfClass("Site"))
			{
				count += siteAssociatedClients(inst, mode);
			}
			else if (inst.Class.IsInstanceOfClass("AccessPoint"))
			{
				count += accessPointAssociatedClientsBuiltInReport(inst, mode);
			}
			m_results.Columns.Add("monitoried", typeof(bool));
			foreach (DataRow dr in m_results.Rows)
			{
				dr["monitoried"] = true;
			}
			return count;
		}

		// Compute associations for each access point of a site
		private int siteAssociatedClients(Instance instance, int mode)
		{
			int count = 0;
			// show id of AP including AP details in summary table ie add it for site summary table
			if (mode == 0 && m_results.Columns["idAp"] == null)
				m_results.Columns.Add("idAp", typeof(int));

			idSite = instance.Id;
			Instance[] accessPoints = m_ctx.Cfg.getMemberInstances(m_ctx, instance, instance.Class.AllMembersEx["AccessPoints"]);
			foreach(Instance inst in accessPoints)
			{
				if (inst.Class.IsInstanceOfClass("AccessPoint"))
				{
					idAp = inst.Id;
					count += accessPointAssociatedClientsBuiltInReport(inst, mode);
				}
			}
			return count;
		}

		// Compute clients associated with an access point ie create a summary table
		private int accessPointAssociatedClientsBuiltInReport(Instance instance, int mode)	// mode -> 0 = create table ; 1 = size only
		{
			int count = 0;

			if (!instance.Class.IsInstanceOfClass("AccessPoint"))
				throw new IncorrectIdException(instance.Id);

			// Get the cardinality and the time of the last collect
			int idAPAclCard = m_ctx.DbModel.getMemberId("AccessPoint", "AssociatedClientList$Cardinality");
			string sql = @"SELECT TOP 1 i.[value], i.[timestamp] FROM [drwifi_tinyint] i
				WHERE i.attributeId = @0 AND i.instanceId = @1
                ORDER BY i.[timestamp] DESC";
			DataTable dt = m_ctx.Cfg.Db.executeIntoDataTable(sql, idAPAclCard, instance.Id);
			// With no cardinality sample, a null one or a zero one, no client lookups are done.
			if (dt.Rows.Count == 0 || dt.Rows[0].IsNull(0) || (byte)dt.Rows[0][0] == 0)
				return 0;

			// If lastCollect time is outdated we consider the information not to be up to date
			DateTime lastCollect = (DateTime)dt.Rows[0][1];

			long duration = m_ctx.Model.ModelClasses["AccessPoint"].AllMembers["AssociatedClientList"].DefaulGatheringInterval;
			duration *= BaseDbVariable.MagicNumberToSecureMeasurements;

			TimeSpan diff = DateTime.UtcNow - lastCollect;
			// The last collect must be newer than interval times MagicNumberToSecureMeasurements
			// seconds, e.g. 60 s times 3 gives 180 s; older data counts as no clients.
			if (diff.TotalSeconds > duration)
				return 0;

			// get the clients
			Instance[] clients = m_ctx.Cfg.getMemberInstances(m_ctx, instance, instance.Class.AllMembersEx["AssociatedClientList"]);
			foreach (Instance client in clients)
			{
				// row for this instance
				object obj = m_ctx.Cfg.getInstanceCollectableAttribute(m_ctx, client, "OperStatus", lastCollect);
				// A client with no OperStatus, or with OperStatus false, is neither counted nor
				// listed.
				if (obj != null)
				{
					bool ok = Convert.ToBoolean(obj);
					if (ok)
					{
						++count;

						// get the info on this instance if wanted
						if (1 != mode)
						{
							// UpTime, SignalStrength, SignalQuality & Performance
							object objUpTime = null;
							object objSignalStrength = null, objSignalQuality = null, objPerformance = null;

							objUpTime = m_ctx.Cfg.getInstanceCollectableAttribute(m_ctx, client, "UpTime", lastCollect);
							objSignalStrength = m_ctx.Cfg.getInstanceCollectableAttribute(m_ctx, client, "SignalStrength", lastCollect);
							objSignalQuality = m_ctx.Cfg.getInstanceCollectableAttribute(m_ctx, client, "SignalQuality", lastCollect);
							objPerformance = m_ctx.Cfg.getInstanceCollectableAttribute(m_ctx, client, "Performance", lastCollect);

							// Get the client instances and attributes
							Attributes attrsClient = m_ctx.Cfg.getAttributes(m_ctx, client);

							DataRow dr = m_results.NewRow();

							// get WiFiClient if available
							RelationDefinition rd = m_ctx.Model.ModelClasses["AccessPoint"].AllMembersEx["AssociatedClientList"].RelationList["WiFiClient"] as RelationDefinition;
							Instance[] idWiFi = m_ctx.Cfg.getRelatedInstances(m_ctx, client, rd);

							// MacAddress if no WiFiClient
							string ip = attrsClient["IP"].Value;
							string name = attrsClient["HostName"].Value;

							// top descr
							dr["idAccociated"] = client.Id;

							// idWiFi if it exists
							if (idWiFi.Length > 0)
							{
								// When a WiFiClient is linked, its IP and HostName replace the
								// client's own; the MAC address always comes from the client.
								dr["idWiFi"] = idWiFi[0].Id;

								Attributes attrsWiFi = m_ctx.Cfg.getAttributes(m_ctx, idWiFi[0]);
								ip = attrsWiFi["IP"].Value;
								name = attrsWiFi["HostName"].Value;
							}

							// in both cases use the attributes of client if no wifiClient
							dr["ip"] = ip;
							dr["host"] = name;
							dr["mac"] = attrsClient["MacAddress"].Value;


							// display associationTime
							TimeSpan assotion;
							DateTime assoStart;
							// check if UpTime is available
							if (objUpTime != null)
							{
								assotion = new TimeSpan(0, 0, Convert.ToInt32(objUpTime));
								// UpTime is in seconds, e.g. 600 with a collect at 10:10 gives an
								// association start of 10:00.
								assoStart = lastCollect - assotion;
							}
							else
							{
								// look for start of association in history
								assoStart = getStartOfAssociation(client, lastCollect);
								assotion = lastCollect - assoStart;
							}
							dr["associationTime"] = assotion;

							dr["associatedFrom"] = assoStart;

							// All three signal values must be present or the signal columns stay
							// null.
							if (objSignalStrength != null
								&& objSignalQuality != null
								&& objPerformance != null)
							{
								// store the signal strength as a percentage
								double signalStrength = Convert.ToDouble(objSignalStrength);
								// Stored as a fraction, e.g. 85 becomes 0.85.
								dr["signalStrength"] = signalStrength / 100;

								// store the link quality as a percentage
								double linkQuality = Convert.ToDouble(objSignalQuality);
								dr["linkQuality"] = linkQuality / 100;

								double performance = Convert.ToDouble(objPerformance);
								dr["throughput"] = performance;
							}
							if (m_results.Columns["idSite"] != null)
							{
								dr["idSite"] = idSite;
							}
							if (m_results.Columns["idAp"] != null)
							{
								dr["idAp"] = idAp;
							}
							m_results.Rows.Add(dr);
						}
					}
				}
			}

			return count;
		}

		private void createTableFor_accessPointAssociatedClientsBuiltInReport()
		{
			m_results = new DataTable();
			m_results.Columns.Add("idAccociated", typeof(int));
			m_results.Columns.Add("idWiFi", typeof(int));
			m_results.Columns.Add("ip", typeof(string));
			m_results.Columns.Add("host", typeof(string));
			m_results.Columns.Add("mac", typeof(string));
			m_results.Columns.Add("associationTime", typeof(TimeSpan));
			m_results.Columns.Add("associatedFrom", typeof(DateTime));
			m_results.Columns.Add("signalStrength", typeof(double));
			m_results.Columns.Add("linkQuality", typeof(double));
			m_results.Columns.Add("throughput", typeof(double));
		}

		// Gets the start time of an association by looking for OperStatus in history
		private DateTime getStartOfAssociation(Instance inst, DateTime dt2)
		{
			string sql;

			DateTime utc2 = dt2;

			int idClientOS = m_ctx.DbModel.getMemberId("BasicAssociatedClient", "OperStatus");
			int duration = (int)m_ctx.Model.ModelClasses["AccessPoint"].AllMembers["AssociatedClientList"].DefaulGatheringInterval;
			duration *= BaseDbVariable.MagicNumberToSecureMeasurements;
			TimeSpan maxDuration = new TimeSpan(0,0,duration);

			bool gotUptimeAlready = true;
			DateTime assoStart = dt2;
			DateTime utc1;
			while (true)
			{
				utc1 = utc2 - new TimeSpan(1, 0, 0);

				sql = @"SELECT b.[value] AS status, b.[timestamp] AS mesTime
				        FROM [drwifi_boolean] b
				        WHERE 
					        b.[instanceId] = @0 AND
					        b.attributeId = @1 AND 
					        b.[timestamp] BETWEEN @2 AND @3
				        ORDER BY b.[timestamp] DESC";
				DataTable dt = m_ctx.Cfg.Db.executeIntoDataTable(sql, inst.Id, idClientOS, utc1, utc2);
				if (dt.Rows.Count == 0)
					return assoStart;
				foreach (DataRow dr in dt.Rows)
				{
					if (dr.IsNull(0) || dr.IsNull(1) || (byte)dr[0] == 0)
						return assoStart;

					DateTime when = (DateTime)dr[1];

					// UpTime is read only at the first history sample; if it is missing there, the
					// walk goes on using sample times only.
					if (gotUptimeAlready)
					{
						object x = m_ctx.Cfg.getInstanceCollectableAttribute(m_ctx, inst, "UpTime", when);
						if (x != null)
						{
							TimeSpan upTime = new TimeSpan(0, 0, Convert.ToInt32(x));
							assoStart = when - upTime;
							return assoStart;
						}
						else
							gotUptimeAlready = false;
					}
					// A gap between samples larger than maxDuration ends the association at the
					// sample taken after the gap.
					if (assoStart - maxDuration > when)
						return assoStart;

					assoStart = when;
				}

				// The next hour window ends where this one began. BETWEEN includes both ends, so a
				// sample exactly on the boundary is read twice.
				utc2 = utc1;
			}
		}
		
		/// <summary>
		/// Adds to the first row returned by the procedure details of the client's most recent
		/// association: its access point, its duration, its start and its signal values.
		/// </summary>
		internal void clientState()
		{
            int id = (int)m_inTable["id"];
            
			long duration = m_ctx.Model.ModelClasses["WiFiClient"].AllMembers["AssociationList"].DefaulGatheringInterval;
			duration *= BaseDbVariable.MagicNumberToSecureMeasurements;

			int id2 = m_ctx.DbModel.getMemberId("WiFiClient", "AssociationList$Cardinality");

            string sql = "EXECUTE sp_drwifi_time_since_client_up_down_db_variable @0, @1, @2";
            // The procedure is expected to return a "since" column, which is read and lowered
            // below.
            m_results = m_ctx.Cfg.Db.executeIntoDataTable(sql, id, id2, duration);

			m_results.Columns.Add("idAp", typeof(int));
			m_results.Columns.Add("associationTime", typeof(TimeSpan));
			m_results.Columns.Add("associatedFrom", typeof(DateTime));
			m_results.Columns.Add("signalStrength", typeof(double));
			m_results.Columns.Add("linkQuality", typeof(double));
			m_results.Columns.Add("throughput", typeof(double));

			if (m_results.Rows.Count == 0)
			{
				return;
			}

			RelationDefinition rel = m_ctx.Model.ModelClasses["Site"].AllMembersEx["WiFiClients"].RelationList["BasicAssociatedClient"] as RelationDefinition;
			Instance inst = m_ctx.Cfg.getInstance(m_ctx, id);
			Instance[] instances = m_ctx.Cfg.getRelatedInstances(m_ctx, inst, rel);

			if (instances.Length == 0)
				return;

			// even if deactivated
			int idosid = m_ctx.DbModel.getMemberId("BasicAssociatedClient", "OperStatus");
			DateTime last = DateTime.MinValue;
			Instance acInstWhichHostsLastOne = null;
			foreach (Instance instance in instances)
			{
				sql = @"SELECT TOP 1 b.[value] AS status, b.[timestamp] AS mesTime
				        FROM [drwifi_boolean] b
				        WHERE 
					        b.[instanceId] = @0 AND
					        b.attributeId = @1 
				        ORDER BY b.[timestamp] DESC";
				DataTable rez = m_ctx.Cfg.Db.executeIntoDataTable(sql, instance.Id, idosid);
				if (rez.Rows.Count == 0)
					continue;
				// Associations whose latest OperStatus is false or null are skipped, even when
				// deactivated.
				if (rez.Rows[0].IsNull(0) || (byte)rez.Rows[0][0] == 0)
					continue;

				if (DateTime.MinValue == last || last < (DateTime)rez.Rows[0][1])
				{
					last = (DateTime)rez.Rows[0][1];
					acInstWhichHostsLastOne = instance;
				}
			}

			if (DateTime.MinValue == last)
				return;

			// Apply the max delay algorithm to the last entry
			int dur = BaseDbVariable.MagicNumberToSecureMeasurements * (int)m_ctx.Model.ModelClasses["AccessPoint"].AllMembersEx["AssociatedClientList"].DefaulGatheringInterval;
			TimeSpan diff = DateTime.UtcNow - last;
			// The latest association is ignored if it is older than interval times
			// MagicNumberToSecureMeasurements seconds.
			if (dur < diff.TotalSeconds)
				return;
			
			// compute start of last association
			DateTime assoStart = getStartOfAssociation(acInstWhichHostsLastOne, last);

			// consider lowest since amongst all BasicAssociations rows
			DateTime since = (DateTime)m_results.Rows[0]["since"];
			if (assoStart < since)
			{
				since = assoStart;
				m_results.Rows[0]["since"] = assoStart;
			}

			// add infos to P&B 'Summary' table
			TimeSpan assotion = last - assoStart;
			// The access point is the owner of the association instance.
			m_results.Rows[0]["idAp"] = acInstWhichHostsLastOne.OwnerId;
			m_results.Rows[0]["associationTime"] = assotion;
			m_results.Rows[0]["associatedFrom"] = assoStart;

			// Signal, Quality & Performance
            object objSignalStrength = null, objSignalQuality = null, objPerformance = null;
            objSignalStrength = m_ctx.Cfg.getInstanceCollectableAttribute(m_ctx, acInstWhichHostsLastOne, "SignalStrength", last);
            objSignalQuality = m_ctx.Cfg.getInstanceCollectableAttribute(m_ctx, acInstWhichHostsLastOne, "SignalQuality", last);
            objPerformance = m_ctx.Cfg.getInstanceCollectableAttribute(m_ctx, acInstWhichHostsLastOne, "Performance", last);

            // If a association index still has a reference in the database, but the device can't be connected anymore
            // Then some value can be null
            if (objSignalStrength != null && DBNull.Value != objSignalStrength)
                m_results.Rows[0]["signalStrength"] = Convert.ToDouble(objSignalStrength);
            if (objSignalQuality != null && DBNull.Value != objSignalQuality)
                m_results.Rows[0]["linkQuality"] = Convert.ToDouble(objSignalQuality);
            if (objPerformance != null && DBNull.Value != objPerformance)
                m_results.Rows[0]["throughput"] = Convert.ToDouble(objPerformance);
		}

		/// <summary>
		/// Lists the access points of a site where no client has ever had OperStatus true. Any id
		/// that is not a Site throws IncorrectIdException.
		/// </summary>
		internal void accessPointsListToBuildBings()
		{
			int id = (int)m_inTable["id"];

            Instance inst = m_ctx.Cfg.getInstance(m_ctx, id);
            if (inst.Class.IsInstanceOfClass("Site"))
			{		
				m_results.Columns.Add("idAp", typeof(int));
			
				Instance[] accessPoints = m_ctx.Cfg.getMemberInstances(m_ctx, inst, inst.Class.AllMembersEx["AccessPoints"]);
				foreach(Instance accessPoint in accessPoints)
				{
					// if there is no associations, then can go for bing
					// look at the report, if there is at least one associated client will say not to identify bing
					// other case will say that the available bings are related to this aps or else
					bool isAtLeastOneClientAssociated = false;

					// Members that are not AccessPoint class instances are never checked, so they
					// are always listed.
					if (accessPoint.Class.IsInstanceOfClass("AccessPoint"))
					{
						Instance[] clients = m_ctx.Cfg.getMemberInstances(m_ctx, accessPoint, accessPoint.Class.AllMembersEx["AssociatedClientList"]);
						int idBas = m_ctx.DbModel.getMemberId("BasicAssociatedClient", "OperStatus");

						// Test every client associated to the current access point
						foreach(Instance client in clients)
						{
                            string sql = @"SELECT TOP 1 b.[value] AS status
        				                FROM [drwifi_boolean] b
		        				        WHERE 
			        				        b.[instanceId] = @0 AND
					                        b.attributeId = @1 AND
        				                    b.[value] = 1
                                        ORDER BY b.[timestamp] DESC";
							DataTable dt = m_ctx.Cfg.Db.executeIntoDataTable(sql, client.Id, idBas);
							if (dt.Rows.Count != 0 && !dt.Rows[0].IsNull(0))
							{
								isAtLeastOneClientAssociated = true;
								break;
							}
						}
					}
                    // If no client is associated to this access point,
                    // it means that all related bings are free
                    // We must add this access point to the report so the 
                    // application can test if all bing integrities are valid
                    if (!isAtLeastOneClientAssociated)
                    {
                        DataRow dr = m_results.NewRow();
                        dr["idAp"] = accessPoint.Id;
                        m_results.Rows.Add(dr);
                    }
				}
			}
			else
				throw new IncorrectIdException(id);
		}

		#endregion internal methods
	}
}
