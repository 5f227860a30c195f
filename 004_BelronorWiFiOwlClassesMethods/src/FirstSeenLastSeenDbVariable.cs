/*
 * Finds when an instance was first and last measured, as the earliest and latest timestamps over
 * all of its scalar measurement members. For a WiFiClient with a MacAddress, the first related
 * BasicAssociatedClient instance is also scanned, and the two ranges are merged. The result is a
 * single row with firstSeen and lastSeen; each is DBNull when no measurement was found.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using Belronor.WiFiOwl.Config;
using Belronor.WiFiOwl.DbApi;
using Belronor.WiFiOwl.Model;
using Belronor.WiFiOwl.Utils;

namespace Belronor.WiFiOwl.ClassesMethods
{
	internal class FirstSeenLastSeenDbVariable : BaseDbVariable
	{
		/// <summary>
		/// Sentinels: MaxValue and MinValue mean nothing found yet, so any real timestamp replaces
		/// them.
		/// </summary>
		private DateTime m_firstMeasuredTime = DateTime.MaxValue;
		private DateTime m_lastMeasuredTime = DateTime.MinValue;
				
		public FirstSeenLastSeenDbVariable( ICfgContext ctx, int in_id, DateTime in_dt1, DateTime in_dt2 )
			:base( ctx, in_id, in_dt1, in_dt2, -1 )
		{
			// Both calculate calls must finish before the row is built, since they only narrow the
			// two sentinel fields.
			this.calculate( m_instance );
			
			if ( m_instance.Class.Name.CompareTo( "WiFiClient" ) == 0 )
			{
				Attributes atts = ctx.Cfg.getAttributes( ctx, m_instance );
				if ( atts["MacAddress"].Value != null )
				{
					var a_Site_WifiClients = m_model.ModelClasses["Site"].AllMembersEx["WiFiClients"];
					
					RelationDefinition r = a_Site_WifiClients.RelationList["BasicAssociatedClient"] as RelationDefinition;
					Instance[] relInst = this.m_conf.getRelatedInstances( m_ctx, m_instance, r );
					if ( relInst.Length > 0 )
					{
						// Only the first related instance is scanned.
						this.calculate( relInst[0] );
					}
				}
			}

			m_results.Columns.Add( "firstSeen", typeof( DateTime ) );
			m_results.Columns.Add( "lastSeen", typeof( DateTime ) );
			DataRow dr = m_results.NewRow();
			if ( DateTime.MaxValue == m_firstMeasuredTime )
				dr["firstSeen"] = DBNull.Value;
			else
				dr["firstSeen"] = m_firstMeasuredTime;

			if ( DateTime.MinValue == m_lastMeasuredTime )
				dr["lastSeen"] = DBNull.Value;
			else
				dr["lastSeen"] = m_lastMeasuredTime;

			m_results.Rows.Add( dr );
		}
		
		/// <summary>
		/// Runs one MIN/MAX timestamp query per non-array measurement member of inst and merges
		/// each result into the running first and last times; a null inst is ignored.
		/// </summary>
		private void calculate(Instance inst )
		{
			if ( null == inst )
				return;
			
			foreach ( ModelMember m in inst.Class.AllMembersEx )
			{
				if ( MemberDefinitionType.measurement == m.DefinitionType && !m.IsArray )
				{
					ModelMember member = m;
					int memberId = m_ctx.DbModel.getMemberId( member );
					string type = Utils.Model.getTableSuffix( member );
					string table = Utils.Model.getTableForMeasurement( member );
				
					SqlCommand cmd = null;
					// If either window bound is MinValue, the whole stored history is searched
					// instead of the window.
					if ( DateTime.MinValue == this.m_dt1 || DateTime.MinValue == this.m_dt2 )
					{
						String sqlQuiery = "SELECT MIN([timestamp]) AS minDate, MAX([timestamp]) AS maxDate  FROM {0} \r\n\t\t\t\t\t\tWHERE attributeId = @0 AND instanceId = @1 \r\n\t\t\t\t\t\tAND [timestamp] IS NOT NULL AND [value] IS NOT NULL";
						
						// Without a window only boolean measurements drop zero values; with a
						// window, int measurements drop zero values as well.
						if ( type.CompareTo( "boolean" ) == 0 )
							sqlQuiery += " AND [value] != 0";
						
						sqlQuiery = string.Format( sqlQuiery, table );
						cmd = this.m_conf.Db.createCommandEx( sqlQuiery, memberId, inst.Id );
					}
					else
					{
						String sqlQuiery = "SELECT MIN([timestamp]) AS minDate, MAX([timestamp]) AS maxDate  FROM {0} \r\n\t\t\t\t\t\tWHERE attributeId = @0 AND instanceId = @1 \r\n\t\t\t\t\t\tAND [timestamp] BETWEEN @2 AND @3 \r\n\t\t\t\t\t\tAND [timestamp] IS NOT NULL AND [value] IS NOT NULL";

						if ( type.CompareTo( "int" ) == 0 || type.CompareTo( "boolean" ) == 0 )
							sqlQuiery += " AND [value] != 0";
						
						sqlQuiery = string.Format( sqlQuiery, table );
						cmd = this.m_conf.Db.createCommandEx( sqlQuiery, memberId, inst.Id, this.m_dt1, this.m_dt2 );
					}
			
					SqlDataReader reader = cmd.ExecuteReader();
		
					// MIN over no matching rows returns one NULL row, so a null first column means
					// the member has no data and is skipped.
					if ( reader.Read() && ! reader.IsDBNull( 0 ) )
					{
						DateTime x = (DateTime)reader.GetValue( 0 );
						
						if ( x < m_firstMeasuredTime )
							m_firstMeasuredTime = x;

						x = (DateTime)reader.GetValue( 1 );
						
						if ( x > m_lastMeasuredTime )
							m_lastMeasuredTime = x;
					}
			
					reader.Close();
				}
			}
		}
	}
}
