/*
 * Splits a WiFi client's associations into periods spent on one access point and writes one row
 * per period with its access point, start, end, traffic in MB, duration and share of the total
 * time. It reads the client's related instances, loads their true OperStatus samples newest first,
 * and walks them backwards in time. A new period starts when the owning access point changes, when
 * UpTime places the sample before the current period began, or, without UpTime, when two samples
 * lie too far apart. The same walk records the span actually covered by samples, which sets the
 * reliability values.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using Belronor.WiFiOwl.Config;
using Belronor.WiFiOwl.DbApi;
using Belronor.WiFiOwl.Model;
using Belronor.WiFiOwl.Utils;

namespace Belronor.WiFiOwl.ClassesMethods
{
	internal class ClientWorkTime : BaseDbVariable
	{
		/// <summary>
		/// Running state for one association period; bytesIn and bytesOut stay -1 when no counters
		/// were read, and assTime stays MinValue until an UpTime sample gives the start.
		/// </summary>
		private class Association
		{
			internal DateTime start;
			internal DateTime end;
			
			internal int assClientId = 0;
			internal int apId = 0;
			internal long bytesIn = -1;
			internal long bytesOut = -1;

			internal DateTime assTime = DateTime.MinValue;
		}

		/// <summary>
		/// With siteId 0 the result columns are created in m_results; otherwise rows go into
		/// resTable, which must already have SiteId and the other written columns.
		/// </summary>
		internal ClientWorkTime( ICfgContext ctx, int in_id, DateTime in_dt1, DateTime in_dt2, int siteId, DataTable resTable )
			: base( ctx,  in_id,  in_dt1,  in_dt2, -1 )
		{
			base.checkInObject( "WiFiClient" );
			
			// Gap threshold in seconds: the access point's gathering interval scaled by
			// MagicNumberToSecureMeasurements, so a late sample does not split a period.
			long timeInterval = m_model.ModelClasses["AccessPoint"].AllMembers["AssociatedClientList"].DefaulGatheringInterval;
			timeInterval *= BaseDbVariable.MagicNumberToSecureMeasurements;
			TimeSpan ts = new TimeSpan( 0, 0, (int)timeInterval );

			m_idClientUpTime = m_ctx.DbModel.getMemberId( "TimedAssociatedClient", "UpTime" );
			m_idBitesIn = m_ctx.DbModel.getMemberId( "AssociatedClient", "BytesReceived" );
			m_idBitesOut = m_ctx.DbModel.getMemberId( "AssociatedClient", "BytesSent" );
			m_idOperStatus = m_ctx.DbModel.getMemberId( "BasicAssociatedClient", "OperStatus" );

			var def1 = m_model.ModelClasses["AssociatedClient"];
			var def2 = m_model.ModelClasses["BasicAssociatedClient"];
			var def3 = m_model.ModelClasses["TimedAssociatedClient"];
			
			var atts = m_conf.getAttributes( m_ctx, m_instance );
			var att = atts["MacAddress"];
			string associatedClientMac = att.Value;
			
			
			var a_Site_WifiClients = m_model.ModelClasses["Site"].AllMembersEx["WiFiClients"];

			RelationDefinition r = a_Site_WifiClients.RelationList["BasicAssociatedClient"] as RelationDefinition;
			Instance[] relInst = this.m_conf.getRelatedInstances( m_ctx, m_instance, r );
			// Returning here leaves m_results without columns and resTable untouched.
			if ( relInst.Length == 0 )
				return;
			
			// Comma-separated ids that fill the IN clause, plus an id-to-Instance map used to
			// fetch UpTime and byte counters per row.
			string idList = "";
			int loopCount = 0;
			Hashtable instanceList = new Hashtable( );
			foreach ( Instance ii in relInst )
			{
				if ( loopCount++ != 0 )
					idList += ",";
				idList += Convert.ToString( ii.Id );
				
				instanceList.Add( ii.Id, ii );
			}
			
			// DESC ordering matters: the walk below starts at the newest sample, so each new
			// period's end is the first row it sees.
			string sqlQuuery =
				@"SELECT b.[value] AS status, b.[timestamp] AS mesTime, 
				b.[instanceId], inst.[ownerId]
				FROM [drwifi_boolean] b, [drwifi_instance] inst
				WHERE 
					b.[instanceId] = inst.[id] AND
					b.instanceId IN ({0}) AND 
					b.attributeId = @0 AND 
					b.[timestamp] BETWEEN @1 AND @2 AND 
                    b.[value] = 1
				ORDER BY b.[timestamp] DESC";
			
			sqlQuuery = string.Format( sqlQuuery, idList );
			
			// m_dt1 and m_dt2 still hold the requested window here; they are overwritten further
			// down.
			DataTable dt = m_conf.Db.executeIntoDataTable( sqlQuuery, m_idOperStatus, m_dt1, m_dt2 );
						
			ArrayList array = new ArrayList( );
			// Rows whose owner can't be resolved by getInstance are removed in a second pass,
			// because removing rows while enumerating dt.Rows throws.
			foreach ( DataRow row in dt.Rows )
			{
				int questionedApId = Convert.ToInt32( row["ownerId"] );
				if ( ( ctx.Cfg.getInstance( ctx, questionedApId ) ) == null )
				{
					array.Add( row );
				}
			}
			foreach ( DataRow row in array )
			{
				dt.Rows.Remove( row );
			}
			
			int rowsCount = 0;
			int apId = -1; //associated to this AP
			DateTime associationTimeStamp = new DateTime( );
			long bytesInPast = 0;
			long bytesOutPast = 0;
			Association ass = null;
			int uptime = -1;
			long bytesIn = -1;
			long bytesOut = -1;

            var associationList = new ArrayList();
			bool change = false;

			// From here on m_dt1 and m_dt2 track the oldest and newest sample actually used.
			m_dt1 = DateTime.MinValue;
			m_dt2 = DateTime.MinValue;

			DateTime previousTime = DateTime.MinValue;
			foreach ( DataRow row in dt.Rows )
			{
				if ( row.IsNull( "mesTime" ) )
					continue;
				
				DateTime mesTime = (DateTime)row["mesTime"];

				if ( row.IsNull( "instanceId" ) || row.IsNull( "ownerId" ) )
					continue;

				Instance latestSTATEmeasurement = instanceList[(int)row["instanceId"]] as Instance;

				int ownerApId = (int)row["ownerId"];

                uptime = -1;
                object o = m_ctx.Cfg.getInstanceCollectableAttribute(m_ctx, latestSTATEmeasurement, "UpTime", mesTime);
				
                if ( o != null )
                    uptime = Convert.ToInt32( o );
				
				bytesIn = -1; bytesOut = -1;

                o = m_ctx.Cfg.getInstanceCollectableAttribute(m_ctx, latestSTATEmeasurement, "BytesReceived", mesTime);
                if (o != null)
                    bytesIn = Convert.ToInt64(o);

                o = m_ctx.Cfg.getInstanceCollectableAttribute(m_ctx, latestSTATEmeasurement, "BytesSent", mesTime);
				if ( o != null )
                    bytesOut = Convert.ToInt64(o);
				
				change = false;
				
				// The first usable row always starts a period, because apId begins at -1.
				if ( ownerApId != apId )
					change = true;
				
				if ( -1 != uptime )
				{
					// With UpTime, a sample older than the current period's start belongs to an
					// earlier period: a row at 10:00 with UpTime 3600 gives assTime 09:00, so a
					// row at 08:55 starts a new period.
					if ( ass != null && mesTime < ass.assTime )
						change = true;
				}
				else
					if ( DateTime.MinValue == previousTime || previousTime - ts > mesTime )
						change = true;
				
				if ( -1 != apId )
				{
					if ( change )
					{
						// The closing period starts at its UpTime-derived time if known, else at
						// the oldest sample it absorbed.
						if ( DateTime.MinValue != ass.assTime )
							ass.start = ass.assTime;
						else
							ass.start = previousTime;
						associationList.Add( ass );
					}
				}
				
				if (change)
				{
					//change of AP association or a gap between two measurements
					//longer than the gathering interval
					
					apId = ownerApId;

					associationTimeStamp = mesTime;
					ass = new Association( );
					ass.assClientId = (int)row["instanceId"];
					ass.apId = ownerApId;
					ass.end = associationTimeStamp;
					if ( -1 != bytesIn && -1 != bytesOut )
					{
						ass.bytesIn = bytesIn;
						ass.bytesOut = bytesOut;
					}
				}
				
				if ( -1 != uptime )
				{
					//time span of association
					TimeSpan tsUp = new TimeSpan( 0, 0, uptime );
					//add the uptimeof association interval
					ass.assTime = mesTime - tsUp;
					// The UpTime-derived start is clamped to the window start so no period reaches
					// before in_dt1.
					if ( ass.assTime < in_dt1 )
						ass.assTime = in_dt1;
				}
				
				// remember the last byte counters of this AP.
				// The AP sends the cumulative values of bytes
				if ( -1 != bytesIn && -1 != bytesOut )
				{
					bytesInPast = bytesIn;
					bytesOutPast = bytesOut;
				}
				
				if (DateTime.MinValue == m_dt2)
					m_dt2 = mesTime;
				
				if (DateTime.MinValue == m_dt1)
					m_dt1 = mesTime;
				
				if ( m_dt1 > mesTime )
					m_dt1 = mesTime;
				
				previousTime = mesTime;
				++rowsCount;
			}
			
			if ( 0 != rowsCount )
			{
				if ( !change && -1 != uptime ) //no timestamp change in the measurements, so there is only one row
				{
					// will be updated from previous value by the calculated difference
					if ( ass.assTime < in_dt1 )
					{
						ass.assTime = in_dt1;
						if ( -1 != bytesIn && -1 != bytesOut )
						{
							ass.bytesIn -= bytesInPast;
							ass.bytesOut -= bytesOutPast;
						}
					}
				}

				// The last period is closed after the loop; uptime here is from the last row
				// processed, so its start comes from assTime only if that row had UpTime.
				if ( -1 != uptime )
				{
					// An UpTime start older than the oldest sample widens the covered span used
					// for reliability.
					if ( ass.assTime < m_dt1 && m_dt1 != DateTime.MinValue )
						m_dt1 = ass.assTime;

					ass.start = ass.assTime;
				}
				else
					ass.start = previousTime;
                associationList.Add(ass);
			}

			//we shall return one line per time interval that this association to AP is the same
			//we keep track by: AP Id, assClientId, StartTime, EndTime, timeSpan:
			DataTable res = null;
			if ( 0 == siteId )
			{
			    m_results.Columns.Add( "AssociatedClientId", typeof( Int32 ) );
			    m_results.Columns.Add( "AssociatedClientMac", typeof( string ) );
			    m_results.Columns.Add( "AccessPointId", typeof( Int32 ) );
			    m_results.Columns.Add( "StartTime", typeof( DateTime ) );
			    m_results.Columns.Add( "EndTime", typeof( DateTime ) );
			    m_results.Columns.Add( "MB", typeof( Double ) );
			    m_results.Columns.Add( "Hours", typeof( TimeSpan ) );
				m_results.Columns.Add( "Percent", typeof( Double ) );
				
				res = m_results;
			}
			else
				res = resTable;
			
			TimeSpan sumAwTime = new TimeSpan( 0 );
			foreach ( Association e in associationList )
			{
				//it gives us the accumulated time
				sumAwTime += ( ( e.end - e.start ) );
			}
			
			foreach ( Association e in associationList )
			{
					DataRow dr = res.NewRow( );
					if ( 0 != siteId )
						dr["SiteId"] = siteId;

					dr["AssociatedClientId"] = e.assClientId;
					dr["AssociatedClientMac"] = associatedClientMac;
					dr["AccessPointId"] = e.apId;
					dr["StartTime"] = e.start;
					dr["EndTime"] = e.end;
					if ( -1 != e.bytesIn && -1 != e.bytesOut )
					{
						// The larger counter is converted to MB: 2,097,152 bytes gives 2.0; MB
						// stays DBNull when counters are missing.
						double mb = System.Math.Max( e.bytesIn, e.bytesOut ); //calculated from the higher of the two counters
						mb = mb / 1048576.0; //bytes to something readable: MBytes
						dr["MB"] = mb;
					}
					dr["Hours"] = (e.end - e.start);
					double percent = 0.0;
					// Percent is a fraction of the summed period durations, not scaled to 100:
					// periods of 1 h and 3 h give 0.25 and 0.75.
					if ( 0 != sumAwTime.TotalMilliseconds )
						percent = ( e.end - e.start ).TotalMilliseconds / sumAwTime.TotalMilliseconds;
					dr["Percent"] = percent;
					
					res.Rows.Add( dr );
			}
			
			// Reliability is the covered span over the requested window: 6 h of samples in a 24 h
			// window gives 0.25.
			if ( m_dt1 != m_dt2 )
			{
				m_reliabilityTime = m_dt2 - m_dt1;
				m_reliability = 0.0;
				if ( 0 != ( ( in_dt2 - in_dt1 ).TotalMilliseconds ) )
					m_reliability = ( m_reliabilityTime.TotalMilliseconds / ( in_dt2 - in_dt1 ).TotalMilliseconds );
			}
		}
		
		
		
		
		/// <summary>
		/// Member ids looked up in the constructor; only m_idOperStatus is used, as the query's
		/// attributeId.
		/// </summary>
		int m_idClientUpTime = 0;
		int m_idBitesIn = 0;
		int m_idBitesOut = 0;
		int m_idOperStatus = 0;
		
		private bool disposed = false;
		/// <summary>
		/// Only the first call sets the flag and passes disposal to the base class; the finally
		/// block runs the base call even if the flag step throws.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (!this.disposed)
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
