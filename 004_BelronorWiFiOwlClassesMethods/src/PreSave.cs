/*
 * Keeps stored interface octet counters continuous when the raw device counter drops. Each
 * incoming sample is saved twice in the same table: the raw reading goes under its timestamp
 * shifted by a fixed span into a far-future range, and an adjusted value goes under the real
 * timestamp. The adjusted value is computed from the previous real sample's stored value and its
 * raw copy. OnPreSave sends the four in/out octet save types to processInOutOctets, which also
 * re-adjusts any later samples. migrateOctets runs a stored procedure over every network and VLAN
 * interface instance for both counters.
 */
using System;
using System.Collections;
using System.Data;
using Belronor.WiFiOwl.CommonTools;
using Belronor.WiFiOwl.Config;
using Belronor.WiFiOwl.DbApi;

namespace Belronor.WiFiOwl.ClassesMethods
{
	internal class PreSave
	{
		private ICfgContext m_ctx;
		/// <summary>
		/// Per-call state copied from the hashtable in OnPreSave; the helpers read these fields
		/// instead of taking parameters, so they are valid only after OnPreSave has set them.
		/// </summary>
		private int m_instId;
		private int m_attrId;
		private DateTime m_timestamp;
		private DateTime m_timestampOfLastOctets;
		private TimeSpan m_timespanOfLastOctets;
		private object m_value;
		private string m_type;
		private bool m_bDebug;

		internal PreSave(ICfgContext ctx)
		{
			m_ctx = ctx;
			// Raw counter copies are kept at timestamp + m_timespanOfLastOctets, all of them at or
			// after m_timestampOfLastOctets, far past any real sample.
			m_timestampOfLastOctets = new DateTime(5000, 1, 1);
			// Computed once, so every method maps a sample's timestamp to its raw-copy slot in the
			// same way.
			m_timespanOfLastOctets = m_timestampOfLastOctets - new DateTime(1900, 1, 1);
			// Extra logging in processInOutOctets is on only when the debug app setting is exactly
			// "true".
			m_bDebug = System.Configuration.ConfigurationSettings.AppSettings["debug"] == "true";
		}

		/// <summary>
		/// Looks up the in and out octet member ids for each class and transforms both counters for
		/// every instance; VLAN interfaces are handled after network interfaces.
		/// </summary>
		internal void migrateOctets()
		{
			int inOctetsId = m_ctx.DbModel.getMemberId(ModelClassNames.NetworkInterface, ModelAttrNames.NetworkInterface.InOctets);
			int outOctetsId = m_ctx.DbModel.getMemberId(ModelClassNames.NetworkInterface, ModelAttrNames.NetworkInterface.OutOctets);

			Instance[] instarray = m_ctx.Cfg.getClassInstances(m_ctx, m_ctx.Model.ModelClasses[ModelClassNames.NetworkInterface], true);

			foreach (Instance inst in instarray)
			{
				migrateInstanceOctets2(inst, inOctetsId);
				migrateInstanceOctets2(inst, outOctetsId);
			}

			inOctetsId = m_ctx.DbModel.getMemberId(ModelClassNames.VlanInterface, ModelAttrNames.VlanInterface.InOctets);
			outOctetsId = m_ctx.DbModel.getMemberId(ModelClassNames.VlanInterface, ModelAttrNames.VlanInterface.OutOctets);

			instarray = m_ctx.Cfg.getClassInstances(m_ctx, m_ctx.Model.ModelClasses[ModelClassNames.VlanInterface], true);

			foreach (Instance inst in instarray)
			{
				migrateInstanceOctets2(inst, inOctetsId);
				migrateInstanceOctets2(inst, outOctetsId);
			}
		}

		private void migrateInstanceOctets(int instId, int attrId, DateTime fromTimestamp)
		{
			String strSql = @"SELECT i.[timestamp], i.[value] FROM [drwifi_bigint] i 
				WHERE i.instanceId = @1 AND i.attributeId = @0 AND 
                i.[timestamp] IS NOT NULL AND i.[value] IS NOT NULL AND 
                i.[timestamp] < @2";

			if(DateTime.MinValue != fromTimestamp)
				strSql += " AND i.[timestamp] > @3 ";

			strSql += " ORDER BY i.[timestamp] ASC;";

			DataTable tblOctets;

			if (DateTime.MinValue != fromTimestamp)
			{
				tblOctets = m_ctx.Cfg.Db.executeIntoDataTable(strSql, attrId, instId, m_timestampOfLastOctets, fromTimestamp);
			}
			else
			{
				tblOctets = m_ctx.Cfg.Db.executeIntoDataTable(strSql, attrId, instId, m_timestampOfLastOctets);
			}
			
			long prevOrigValue = 0;
			long prevModifValue = 0;

			bool bFirst = true;
			DateTime minTimestamp = DateTime.MinValue;
			long minOrigOctets = 0;

			foreach (DataRow row in tblOctets.Rows)
			{
				long origOctets = Convert.ToInt64(row["value"]);

				minOrigOctets = origOctets;

				long toStoreOctets = origOctets;
				DateTime timestamp = Convert.ToDateTime(row["timestamp"]);

				minTimestamp = timestamp;

				if (!bFirst)
				{
					toStoreOctets = getOctetsToStore(origOctets, prevOrigValue, prevModifValue);
					if (origOctets != toStoreOctets)
					{
						strSql = @"UPDATE [drwifi_bigint]
	                        SET [value] = @0 
					        WHERE instanceId = @2 AND attributeId = @1 AND
	                        [timestamp] = @3;";

						m_ctx.Cfg.Db.executeNonQuery(strSql, toStoreOctets, attrId, instId, timestamp);
					}
				}

				prevOrigValue = origOctets;
				prevModifValue = toStoreOctets;

				bFirst = false;
			}

			if (DateTime.MinValue != minTimestamp && DateTime.MinValue == fromTimestamp)
			{
				strSql = @"DELETE FROM [drwifi_bigint]
				    WHERE instanceId = @1 AND attributeId = @0 AND [timestamp] = @2;";
				m_ctx.Cfg.Db.executeNonQuery(strSql, attrId, instId, m_timestampOfLastOctets);

				strSql = @"INSERT [drwifi_bigint] 
                        ([timestamp], [attributeId], [instanceId], [value])
                        VALUES (@0, @1, @2, @3);";
				m_ctx.Cfg.Db.executeNonQuery(strSql, minTimestamp + m_timespanOfLastOctets, attrId, instId, minOrigOctets);
			}
		}

		private void migrateInstanceOctets2(Instance inst, int attrId)
		{
			int lgInd = Log.writeStartEx(LogLevel.Debug, "Migrate instance octets aid={1} for {0}", inst, attrId);
			// The stored procedure returns a count, which is logged as the number of counter
			// resets.
			int nUpdated = m_ctx.Cfg.Db.executeInt(1200, "exec sp_drwifi_transform_octets @0, @1, @2", inst.Id, attrId, m_timestampOfLastOctets);
			Log.write(LogLevel.Debug, "Counter has been reset {0} times", nUpdated);
			Log.writeOk(lgInd, LogLevel.Debug, "Migrate instance octets aid={1} for {0}", inst, attrId);
		}

		/// <summary>
		/// Maps a raw reading to a stored value using the previous raw and stored values. A drop
		/// means a reset, so the previous stored value is added: previous raw 900 and stored 900
		/// with a new 100 give 1000. Otherwise any existing offset is carried: previous raw 100 and
		/// stored 1000 with a new 150 give 1050, and a repeat of 100 gives 1000. With no offset and
		/// no drop, the raw value is returned.
		/// </summary>
		private long getOctetsToStore(
			long val,
			long prevOrigValue,
			long prevModifValue)
		{
			long retVal = val;

			if (val < prevOrigValue)
				retVal += prevModifValue;
			else if (val == prevOrigValue && prevOrigValue != prevModifValue)
				retVal = prevModifValue;
			else if (val > prevOrigValue && prevOrigValue != prevModifValue)
				retVal = retVal + prevModifValue - prevOrigValue;

			return retVal;
		}

		/// <summary>
		/// A missing or wrongly typed entry makes the casts throw; types other than the four octet
		/// cases are ignored.
		/// </summary>
		internal void OnPreSave(
			Hashtable inTable)
		{
			m_instId = (int)inTable["instanceId"];
			m_attrId = (int)inTable["attributeId"];
			m_timestamp = (DateTime)inTable["timestamp"];
			m_value = inTable["value"];
			m_type = (string)inTable["type"];
			switch (m_type)
			{
				case "NetworkInterface_InOctets_OnPreSave":
				case "NetworkInterface_OutOctets_OnPreSave":
				case "VlanInterface_InOctets_OnPreSave":
				case "VlanInterface_OutOctets_OnPreSave":
					processInOutOctets();
					break;
			}
		}

		private void processInOutOctets()
		{
			// Finds the latest real sample before this one with a non-null value; raw copies sit
			// in the far-future range, so the timestamp bound keeps them out while the new
			// timestamp is below that range.
			String strSql = @"SELECT TOP 1 i.[timestamp], i.[value] FROM [drwifi_bigint] i 
				WHERE i.instanceId = @1 AND i.attributeId = @0 AND
                i.[timestamp] < @2 AND i.[value] IS NOT NULL
                ORDER BY i.[timestamp] DESC;";

			DataTable tblOctets = m_ctx.Cfg.Db.executeIntoDataTable(strSql, m_attrId, m_instId, m_timestamp);

			// These placeholders of 1 are what the debug log reports when there is no value or no
			// previous sample.
			long curOrigOctets = 1;
			long prevValue = 1;
			long prevOrigValue = 1;
			long toStoreOctets = 1;

			if (!(m_value is DBNull))
			{
				curOrigOctets = Convert.ToInt64(m_value);
				toStoreOctets = curOrigOctets;

				if (tblOctets.Rows.Count != 0 && !tblOctets.Rows[0].IsNull(0))
				{
					DateTime prevTimestamp = Convert.ToDateTime(tblOctets.Rows[0][0]);
					prevValue = Convert.ToInt64(tblOctets.Rows[0][1]);
					prevOrigValue = 0;

					bool bPrevOrigValueExists;
					long prevOrigValue2 = getOriginalOctetsValue(prevTimestamp, out bPrevOrigValueExists);

					// When the previous raw copy is found, the new value is adjusted against it,
					// and all raw copies older than the previous sample's are deleted, so only
					// that copy and later ones remain.
					if (bPrevOrigValueExists)
					{
						prevOrigValue = prevOrigValue2;

						toStoreOctets = getOctetsToStore(curOrigOctets, prevOrigValue, prevValue);

						strSql = 
@"DELETE FROM [drwifi_bigint]
                    	WHERE instanceId = @0 AND attributeId = @1 AND 
                        [timestamp] >= @2 AND [timestamp] < @3;";

						m_ctx.Cfg.Db.executeNonQuery(strSql, m_instId, m_attrId, m_timestampOfLastOctets, prevTimestamp + m_timespanOfLastOctets);
					}
					else if (toStoreOctets < prevValue)
						toStoreOctets = prevValue;
				}
			}

			// The raw reading is kept as the copy that the next sample will compare against.
			if (!(m_value is DBNull))
			{
				strSql = @"INSERT [drwifi_bigint] 
                    ([timestamp], [attributeId], [instanceId], [value])
                    VALUES (@0, @1, @2, @3);";
				m_ctx.Cfg.Db.executeNonQuery(strSql, m_timestamp + m_timespanOfLastOctets, m_attrId, m_instId, m_value);
			}

			object octets = m_value is DBNull ? DBNull.Value : (object)toStoreOctets;
			strSql = @"INSERT [drwifi_bigint] 
                        ([timestamp], [attributeId], [instanceId], [value])
                        VALUES (@0, @1, @2, @3);";
			
			// A null reading is stored as null and skips the adjustment of later samples.
			if (m_value is DBNull)
				m_ctx.Cfg.Db.executeNonQuery(strSql, m_timestamp, m_attrId, m_instId, DBNull.Value);
			else
				m_ctx.Cfg.Db.executeNonQuery(strSql, m_timestamp, m_attrId, m_instId, toStoreOctets);
			
			// Samples already stored after this timestamp were adjusted without it, so they are
			// recomputed starting from its stored value.
			if (!(m_value is DBNull) && !(octets is DBNull))
				transformLeftOctets(toStoreOctets);

			if (m_bDebug)
				Log.write(LogLevel.OpDetails, 
				          "Octets transformed. InstId={0}, AttrId={1}, InputValue={2}, LastOrigValue={3}, LastValue={4}, SavedValue={5}",
				          m_instId, m_attrId, m_value, prevOrigValue, prevValue, octets);
		}

		/// <summary>
		/// Walks real samples after m_timestamp in time order, chaining getOctetsToStore from this
		/// sample's raw and stored values. A sample without a raw copy is skipped and does not
		/// advance the chain. A row is rewritten only when its new stored value differs from its
		/// raw value.
		/// </summary>
		private void transformLeftOctets(long prevModifValue)
		{
			String strSql = @"SELECT i.[timestamp], i.[value] FROM [drwifi_bigint] i 
				WHERE i.instanceId = @1 AND i.attributeId = @0 AND 
                i.[timestamp] IS NOT NULL AND i.[value] IS NOT NULL AND 
                i.[timestamp] > @2 AND i.[timestamp] < @3 ORDER BY i.[timestamp] ASC;";

			DataTable tblOctets = m_ctx.Cfg.Db.executeIntoDataTable(strSql, m_attrId, m_instId, m_timestamp, m_timestampOfLastOctets);

			long prevOrigValue = Convert.ToInt64(m_value);
			bool bPrevOrigValueExists = true;
			
			foreach (DataRow row in tblOctets.Rows)
			{
				DateTime timestamp = Convert.ToDateTime(row["timestamp"]);

				long origValue = getOriginalOctetsValue(timestamp, out bPrevOrigValueExists);

				if (bPrevOrigValueExists)
				{
					long curValue = getOctetsToStore(origValue, prevOrigValue, prevModifValue);
					if (origValue != curValue)
					{
						strSql = @"UPDATE [drwifi_bigint]
	                        SET [value] = @0 
					        WHERE instanceId = @2 AND attributeId = @1 AND
	                        [timestamp] = @3;";

						m_ctx.Cfg.Db.executeNonQuery(strSql, curValue, m_attrId, m_instId, timestamp);
					}
					prevModifValue = curValue;
					prevOrigValue = origValue;
				}
			}
		}

		/// <summary>
		/// Reads the raw copy saved for real timestamp dt; a missing row or a null value returns 0
		/// with the flag false, so callers must check the flag, not the value.
		/// </summary>
		private long getOriginalOctetsValue(DateTime dt, out bool prevOrigValueExists)
		{
			long retVal = 0;
			String strSql = @"SELECT i.[value] FROM [drwifi_bigint] i 
				        WHERE i.instanceId = @1 AND i.attributeId = @0 AND
                        i.[timestamp] = @2;";

			DataTable tblOctets = m_ctx.Cfg.Db.executeIntoDataTable(strSql, m_attrId, m_instId, dt + m_timespanOfLastOctets);
			if (tblOctets.Rows.Count != 0 && !tblOctets.Rows[0].IsNull(0))
			{
				retVal = Convert.ToInt64(tblOctets.Rows[0]["value"]);
				prevOrigValueExists = true;
			}
			else
				prevOrigValueExists = false;

			return retVal;
		}
	}
}
