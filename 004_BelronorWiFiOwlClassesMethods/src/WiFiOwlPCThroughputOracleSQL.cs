/*
 * Computes throughput figures from database results. ThroughputDbVariable covers one time range
 * for an organizational unit, site or access point: it runs its base class's calculate, then sums
 * the octet columns of m_tableResults into a rate. Any row below the raw reliability threshold
 * aborts with NotEnoughDataException. ThroughputHistoricalDbVariable splits a range into equal
 * slices and, depending on mode, fills result rows per slice, per interface or per VLAN entry from
 * ThroughputDbVariable, BandwidthDbVariable or VlanThroughputDbVariable. With a positive minimum
 * reliability, the whole range is first checked at that threshold, and the per-slice objects are
 * then built with -1.
 */
using System;
using System.Collections;
using System.Data;
using Belronor.WiFiOwl.Config;

namespace Belronor.WiFiOwl.ClassesMethods
{
	internal class ThroughputDbVariable : ThroughputBaseVariable
	{
		private ArrayList m_apList;
		private bool disposed = false;
		/// <summary>
		/// Holds the result in units of 2^20 bits per second; it stays 0 when the range is empty or
		/// there are no results.
		/// </summary>
		internal double m_retThroughput = 0;
		/// <summary>
		/// Set when calculate returns false; units and sites are still built, while access points
		/// then throw IncorrectIdException.
		/// </summary>
		internal bool m_restricted = false;

		internal ThroughputDbVariable(
		ICfgContext ctx,
		int        in_id,
		DateTime   in_dt1,
		DateTime   in_dt2,
		ArrayList  apList,
		double     minReliability)
		:
		base(ctx, in_id, in_dt1, in_dt2, minReliability)
		{
			m_apList = apList;
			if (m_instance.Class.IsInstanceOfClass(ModelClassNames.OrganizationalUnit) || m_instance.Class.IsInstanceOfClass(ModelClassNames.Site))
			{
				if (!calculate(apList))
				{
					m_restricted = true;
				}
			}
			else
			{
				if (m_instance.Class.IsInstanceOfClass(ModelClassNames.AccessPoint))
				{
					if (!calculate(m_id))
					{
						m_restricted = true;
						throw new IncorrectIdException(m_id);
					}
				}
				else
				{
					throw new IncorrectIdException(m_id);
				}
			}

			double inOctets = 0;
			double outOctets = 0;

			if (m_tableResults != null)
			{
				foreach (DataRow eachRow in m_tableResults.Rows)
				{
					inOctets += Convert.ToDouble(eachRow["inOctets"]);
					outOctets += Convert.ToDouble(eachRow["outOctets"]);

					// A minimum of 1.0 or more is relaxed to 0.995 for this check; the -1 passed
					// for per-slice objects lets any rawRel of -1 or above through.
					double rawRel = m_minReliability >= 1.0 ? 0.995 : m_minReliability;

					if (Convert.ToDouble(eachRow["rawRel"]) < rawRel)
						throw new NotEnoughDataException((Hashtable)null);

					// Reliability and the measured times are overwritten on each row, so the last
					// row's values remain.
					m_reliability = Convert.ToDouble(eachRow["reliability"]);

					if (DBNull.Value == eachRow["dt1"])
						m_minMeasuredTime = DateTime.MinValue;
					else
						m_minMeasuredTime = Convert.ToDateTime(eachRow["dt1"]);

					if (DBNull.Value == eachRow["dt2"])
						m_maxMeasuredTime = DateTime.MinValue;
					else
						m_maxMeasuredTime = Convert.ToDateTime(eachRow["dt2"]);
				}

				// Example: the larger direction at 7,864,320 octets over 60 seconds gives
				// 62,914,560 bits / 60 = 1,048,576 bits per second, which the next division turns
				// into 1.0.
				if (m_dt1 != m_dt2)
					m_retThroughput = (Math.Max(inOctets, outOctets) * 8) / (m_dt2 - m_dt1).TotalSeconds;

				m_retThroughput = m_retThroughput / (1024.0 * 1024.0);
			}
		}

		protected override void Dispose(bool disposing)
		{
			// The flag keeps repeated calls from reaching the base Dispose more than once through
			// this override.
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

	/*********************************************************************
	************************ ThroughputHistoricalDbVariable ***************
	*********************************************************************/
	internal class ThroughputHistoricalDbVariable : BaseDbVariable
	{
		public ThroughputHistoricalDbVariable(
			ICfgContext ctx,
			int        in_id,
			DateTime   in_dt1,
			DateTime   in_dt2,
			int        periodsCount,
			ArrayList  aps,
			int        mode,
			Hashtable  scopeItems,
			double     minReliability)
			:
			base(ctx, in_id, in_dt1, in_dt2, minReliability)
		{
			addColumn("instanceId", typeof(int));
			addColumn("start", typeof(DateTime));
			addColumn("end", typeof(DateTime));
			addColumn("value", typeof(double));
			addColumn("reliability", typeof(double));

			// -1 requests the default of 30 slices, so a 30-day range gives one-day slices, each
			// starting where the previous one ended.
			if (periodsCount == -1)
				periodsCount = 30;

			TimeSpan period = (in_dt2 - in_dt1);
			TimeSpan calcPeriod = TimeSpan.FromMilliseconds(period.TotalMilliseconds/periodsCount);

			DateTime curStart = in_dt1;

			if (4 == mode)
			{
				if (m_minReliability > 0)
				{
					// Built over the whole range with the caller's threshold and then discarded,
					// so only its constructor's effects, such as an exception, matter.
					Instance[] nwiInstances = m_conf.getMemberInstances(m_ctx,  
						m_instance,
						m_model.ModelClasses[ModelClassNames.AccessPoint].AllMembersEx[ModelAttrNames.AccessPoint.NetworkInterfaces]);

					foreach (Instance nwiInstance in nwiInstances)
					{
						if (nwiInstance.Class.IsInstanceOfClass(ModelClassNames.NetworkInterface))
						{
							new BandwidthDbVariable(ctx, nwiInstance.Id, in_dt1, in_dt2, m_minReliability);
						}
					}
				}

				// Adds one row per network interface per slice before its values are set; an
				// access point with no network interfaces throws IncorrectIdException.
				for (int period_count = 0; period_count < periodsCount; period_count++)
				{
					DateTime curEnd = curStart + calcPeriod;

					Instance[] nwiInstances = m_conf.getMemberInstances(m_ctx, 
						m_instance, 
						m_model.ModelClasses[ModelClassNames.AccessPoint].AllMembersEx[ModelAttrNames.AccessPoint.NetworkInterfaces]);

					int ifsCount = 0;
					foreach (Instance nwiInstance in nwiInstances)
					{
						if (nwiInstance.Class.IsInstanceOfClass(ModelClassNames.NetworkInterface))
						{
							ifsCount++;

							DataRow row = m_results.NewRow();
							row["start"] = curStart;
							row["end"] = curEnd;
							row["instanceId"] = nwiInstance.Id;

							m_results.Rows.Add(row);

							using (BandwidthDbVariable bw = new BandwidthDbVariable(ctx, nwiInstance.Id, curStart, curEnd, -1))
							{
								row["value"] = bw.m_retBandwidth;
								row["reliability"] = bw.m_reliability;
							}
						}
					}

					if (ifsCount == 0)
						throw new IncorrectIdException(m_instance.Id);

					curStart = curEnd;
				}
			}
			else if (3 == mode)
			{
				if (m_minReliability > 0)
				{
					new VlanThroughputDbVariable(ctx, in_id, in_dt1, in_dt2, scopeItems, m_minReliability);
				}

				for (int period_count = 0; period_count < periodsCount; period_count++)
				{
					DateTime curEnd = curStart + calcPeriod;

					// Copies each row the VLAN object produces, taking instanceId from its id
					// column and value from its throughput column.
					using(VlanThroughputDbVariable vtp = new VlanThroughputDbVariable(ctx, in_id, curStart, curEnd, scopeItems, -1))
					{
						foreach (DataRow vtpRow in vtp.m_tableResults.Rows)
						{
							DataRow row = m_results.NewRow();
							row["start"] = curStart;
							row["end"] = curEnd;
							row["reliability"] = vtpRow["reliability"];
							row["value"] = vtpRow["throughput"];
							row["instanceId"] = vtpRow["id"];

							m_results.Rows.Add(row);
						}
					}

					curStart = curEnd;
				}
			}
			else
			{
				if (m_minReliability > 0)
				{
					// In mode 0, the constructor shown above throws NotEnoughDataException here
					// when any row's rawRel is below the threshold.
					if (mode == 0)
						new ThroughputDbVariable(ctx, in_id, in_dt1, in_dt2, aps, m_minReliability);
					else if (1 == mode)
						new BandwidthDbVariable(ctx, in_id,in_dt1, in_dt2, m_minReliability);
					else if (2 == mode)
					{
						Instance[] nwiInstances = m_conf.getMemberInstances(m_ctx, 
							m_instance, 
							m_model.ModelClasses[ModelClassNames.AccessPoint].AllMembersEx[ModelAttrNames.AccessPoint.NetworkInterfaces]);

						foreach (Instance nwiInstance in nwiInstances)
						{
							if (nwiInstance.Class.IsInstanceOfClass(ModelClassNames.NetworkInterface))
							{
								new BandwidthDbVariable(ctx, nwiInstance.Id, in_dt1, in_dt2, m_minReliability);
							}
						}
					}
				}

				// Modes other than 0 through 4 still add a row per slice, with only start and end
				// set.
				for (int period_count = 0; period_count < periodsCount; period_count++)
				{
					DateTime curEnd = curStart + calcPeriod;

					DataRow row = m_results.NewRow();

					row["start"] = curStart;
					row["end"] = curEnd;

					m_results.Rows.Add(row);

					if (mode == 0)
					{
						using (ThroughputDbVariable thd = new ThroughputDbVariable(ctx, in_id, curStart, curEnd, aps, -1))
						{
							row["value"] = thd.m_retThroughput;
							row["reliability"] = thd.m_reliability;
						}
					}
					else if(1 == mode)
					{
						using(BandwidthDbVariable bw = new BandwidthDbVariable(ctx, in_id, curStart, curEnd, -1))
						{
							// Zero speed is reported as a value of -1.
							if (bw.m_speed == 0)
								bw.m_retBandwidth = -1;

							row["value"] = bw.m_retBandwidth;
							row["reliability"] = bw.m_reliability;
						}
					}
					else if (2 == mode)
					{
						Instance[] nwiInstances = m_conf.getMemberInstances(m_ctx, 
							m_instance, 
							m_model.ModelClasses[ModelClassNames.AccessPoint].AllMembersEx[ModelAttrNames.AccessPoint.NetworkInterfaces]);

						int ifsCount = 0;
						double bandwidthSum = 0;
						double relSum = 0;

						foreach (Instance nwiInstance in nwiInstances)
						{
							if (nwiInstance.Class.IsInstanceOfClass(ModelClassNames.NetworkInterface))
							{
								ifsCount++;
								using(BandwidthDbVariable bw = new BandwidthDbVariable(ctx, nwiInstance.Id, curStart, curEnd, -1))
								{
									bandwidthSum += bw.m_retBandwidth;
									relSum += bw.m_reliability;
								}
							}
						}

						if (ifsCount == 0)
							throw new IncorrectIdException(m_instance.Id);

						// Value and reliability are averages over the interfaces: two interfaces
						// at 10 and 30 give 20.
						row["value"] = bandwidthSum/ifsCount;
						row["reliability"] = relSum/ifsCount;
					}

					curStart = curEnd;
				}
			}
		}
	}
}
