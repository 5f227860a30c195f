using System;
using System.Collections;
using System.Configuration;
using System.Data.SqlClient;
using System.Globalization;
using System.Xml;
using Belronor.WiFiOwl.CommonTools;
using Belronor.WiFiOwl.Config;
using Belronor.WiFiOwl.DbApi;
using Belronor.WiFiOwl.Model;
using Belronor.WiFiOwl.Rules;
using Belronor.WiFiOwl.Utils;

namespace Belronor.WiFiOwl.DataReceiver
{
	/// <summary>
	/// Represetation of measurements task.
	/// </summary>
	internal class MeasurementsTask : AgentTask, IProcessTaskResult
	{
		private bool m_wasNonCriticalError = false;
		private bool m_wasSuccess = false;
		private Hashtable m_guid2id = new Hashtable();

		private int	m_compositeArraysReceived = 0;
		private int	m_compositeArraysFailed = 0;
		private int	m_singleValuesReceived = 0;
		private int	m_singleValuesFailed = 0;

		public MeasurementsTask() : base("measurements", "", false) {}
		
		/// <summary>
		/// Save task results in the database and mark appropriate value intervals. 
		/// </summary>
		/// <param name="ctx">task context.</param>
		/// <param name="node">task result xml.</param>
		public ActionStatus processResult(IContext ctx, XmlNode node, out PostAction pact)
		{
			int startId = Log.writeStartEx(LogLevel.Info, "Process task {0} results", this);
			pact = PostAction.pactNone;

			try
			{
				// process single value measurements
				XmlNodeList nodes = node.SelectNodes("measurements/value");
				foreach(XmlNode valueNode in nodes)
				{
					processValueNode(ctx, valueNode);
				}

				// process composite arrays
				nodes = node.SelectNodes("measurements/instances");
				foreach(XmlNode valueNode in nodes)
				{
					processInstancesNode(ctx, valueNode);
				}
				Log.writeOk(startId, LogLevel.Info, "Process task {0} results", this);

				// set action details
				string details = "Received: ";
				if(this.m_compositeArraysReceived > 0)
				{
					details += m_compositeArraysReceived + " composite(s)";
					if(this.m_compositeArraysFailed > 0)
					{
						details += "(" + m_compositeArraysFailed + " failed)";
					}
				}
				if(this.m_singleValuesReceived > 0)
				{
					if(this.m_compositeArraysReceived > 0)
					{
						details += ", ";
					}
					details += m_singleValuesReceived + " primitive value(s)";
					if(this.m_singleValuesFailed > 0)
					{
						details += "(" + m_singleValuesFailed + " failed)";
					}
				}
				ctx.BTasks.updateActionDetails(ctx.Action, details);
				// Success needs at least one stored value; any logged failure with some success
				// gives Partial, and no stored value gives Failure even when nothing failed.
				return this.m_wasSuccess ? this.m_wasNonCriticalError ? ActionStatus.Partial : ActionStatus.Success : ActionStatus.Failure;
			}
			finally
			{
				// The raw task XML is attached as an event only in debug mode, and also when
				// processing threw.
				if(ConfigurationSettings.AppSettings["debug"] == "true")
					ctx.BTasks.addEvent(ctx.Action, new LogEvent(ctx.Action, EventType.info, "Xml", node.OuterXml, DateTime.Now));
			}
		}

		/// <summary>
		/// Writes beginning mark and stores measured value.
		/// </summary>
		/// <param name="ctx">task retrieval context.</param>
		/// <param name="valueNode">'value' xml node to process.</param>
		private void processValueNode(IContext ctx, XmlNode valueNode)
		{
			// retrieve data
			m_singleValuesReceived++;
			try
			{
				Guid instGuid = new Guid(valueNode.Attributes["guid"].Value);
				DateTime ts = DateTime.Parse(valueNode.Attributes["time"].Value, CultureInfo.InvariantCulture);
				Config.Instance inst = _getInstanceByGuid(ctx, instGuid);
				if(inst == null)
				{
					throw new Exception(string.Format("Instance not Found - {0}", instGuid));
				}
				this.insertValue(valueNode, inst, ts, ctx);
			}
			catch(GuidNotFoundException notFoundEx)
			{
				// just log that instance was deleted
                LogEvent evt = new LogEvent(ctx.Action, EventType.error, "Instance has been previously deleted", 
					string.Format("Measured data for instance with\n guid='{0}'\n can not be stored to the database because\n this instance was deleted from the configuration", notFoundEx.Guid), DateTime.Now);
				ctx.BTasks.addEvent(ctx.Action, evt); 
				m_wasNonCriticalError = true;
				m_singleValuesFailed++;
			}
			catch(Exception err)
			{
				LogEvent evt = new LogEvent(ctx.Action, EventType.error, "Measurements processing error", 
					string.Format("xml='{0}'\nmessage='{1}'", valueNode.OuterXml, err.Message), DateTime.Now);
				ctx.BTasks.addEvent(ctx.Action, evt); 
				m_wasNonCriticalError = true;
				m_singleValuesFailed++;
			}
		}

		/// <summary>
		/// Processes a measurement of sugraph .
		/// </summary>
		/// <param name="ctx">task retrieval context.</param>
		/// <param name="instancesNode">'instances' xml node to process.</param>
		private void processInstancesNode(IContext ctx, XmlNode instancesNode)
		{
			this.m_compositeArraysReceived++;
			try
			{
                // retrieve data for insert
                var ownerGuid = new Guid(instancesNode.Attributes["ownerGuid"].Value);
                var timestamp = DateTime.Parse(instancesNode.Attributes["time"].Value, CultureInfo.InvariantCulture);
				// get owner instance
				var owner = _getInstanceByGuid(ctx, ownerGuid);

				// merge structure
				var merge = new Merge(ctx) { CompareByDescendants = false };
				merge.execute(instancesNode, owner);

                // update attributes of owner instance
                if (instancesNode.SelectNodes("attribute").Count > 0)
				{
					Config.Attributes ownerAttrs = new Config.Attributes(owner.Class, instancesNode.CreateNavigator());
					Config.Attributes currentAttrs = owner.getAttributes(ctx);
					if(currentAttrs.willBeUpdatedWith(ownerAttrs))
					{
						bool success;
						ctx.Cfg.updateAttributes(ctx, owner, ownerAttrs, out success);
						ctx.BTasks.addEvent(ctx.Action, EventType.info, "Attribute(s) of owner instance were changed ($ClassName)", 
							"Owner instance = " + currentAttrs.DisplayAs);
						Log.write(LogLevel.Info, "Attribute(s) of owner instance {0} were changed", currentAttrs.DisplayAs);
					}
				}

				// process measurements
				var memberNodes = instancesNode.SelectNodes("member");
				foreach(XmlNode memberNode in memberNodes)
				{
					// get member
					var memberName = memberNode.Attributes["name"].Value;
					var member = owner.Class.AllMembers[memberName];

					// create gathering interval
					var isGatheringPrimitive = member.DefaulGatheringInterval > 0;
					DateTime prevTs = timestamp;
					bool hasPrevTs = false;
					bool isNullValue = false;
					double delay = 0;
					// This block computes delay but it is not used later in this loop; the period
					// marks below rely on prevTs and hasPrevTs.
					if(isGatheringPrimitive)
					{
						hasPrevTs = Cache.getPrevTimestamp(ctx, owner, member, ref prevTs);
						if(hasPrevTs)
						{
							// An out-of-order timestamp aborts the whole instances node; the catch
							// below counts it as a failed composite.
							if(timestamp < prevTs)
							{
								throw new Exception("Incorrect value timestamp");
							}
							var timeStep = timestamp.Subtract(prevTs);
							
							delay = timeStep.TotalSeconds;
							// limit if step is too big
							if (delay > (member.DefaulGatheringInterval * 3.1))
							{
								delay = member.DefaulGatheringInterval;
							}
						}
						else
						{
							delay = member.DefaulGatheringInterval;
						}
					}

					// retrieve value subgraph
					var subgraphInstances = ctx.Cfg.selectInstancesWithAttributes(ctx, owner, member, null);
					var memberInstanceNodes = memberNode.SelectNodes("instance");
					// The cardinality is the number of reported instance elements, so zero
					// instances stores a count of 0 rather than skipping.
					setCardinality(ctx, owner, member, memberInstanceNodes.Count, timestamp);

					// add measured values
					addMeasurementsToInstances(memberInstanceNodes, subgraphInstances, timestamp, ctx);

					// process value in plugins/rules
					CustomActions.processMeasuredInstances(ctx, this.AgentialId, memberNode.SelectNodes("instance"), member, timestamp);

					// insert marks
					if(isGatheringPrimitive)
					{
						// The previous timestamp is updated before marks are written, but the
						// marks use prevTs captured above, so the order of these calls matters
						// only for the cache.
						Cache.setPrevTimestamp(ctx, owner, member, timestamp);
						if(hasPrevTs == false)
						{
							_writeBeginMark(ctx, owner, member, timestamp, isNullValue);
						}
						else
						{
							bool topMarkIsNull = false;
							DateTime topMarkTs = DateTime.Now, topMarkToTs = DateTime.Now;
							if(Cache.getTopMarkTimestamp(ctx, owner, member, ref topMarkTs, ref topMarkIsNull, ref topMarkToTs))
							{
								// add mark or expand depending on if there is a long gap with no measurement
								var timeStep = timestamp.Subtract(prevTs);
								// A gap longer than 3.1 gathering intervals breaks the covered
								// period: a new mark starts instead of extending the previous one.
								// Example: with a 60 s interval, any step over 186 s opens a new
								// period.
								if(timeStep > TimeSpan.FromSeconds(member.DefaulGatheringInterval * 3.1))
								{
									_writeBeginMark(ctx, owner, member, timestamp, isNullValue);
								}
								else if(topMarkIsNull == isNullValue)
								{
									// Same null state and no long gap: the latest period is
									// extended so its end lies half an interval past this
									// timestamp.
									_writeEndMark(ctx, owner, member, topMarkTs, timestamp);
								}
								else
								{
									// The null state changed within a normal step, so a new period
									// spans from half an interval before the previous timestamp to
									// half an interval after this one.
									_writeBeginMark(ctx, owner,
													member,
													prevTs.AddSeconds(-member.DefaulGatheringInterval / 2),
													timestamp.AddSeconds(member.DefaulGatheringInterval / 2),
													isNullValue);
								}
							}
							else
							{
								_writeBeginMark(ctx, owner, member, timestamp, isNullValue);
							}
						}
					}
				}
			}
			catch (GuidNotFoundException notFoundEx)
			{
				// just log that instance was deleted
                LogEvent evt = new LogEvent(ctx.Action, EventType.error, "Instance has been previously deleted",
            string.Format("Measured data for instance with\n guid='{0}'\n can not be stored to the database because\n this instance was deleted from the configuration", notFoundEx.Guid), DateTime.Now);
				ctx.BTasks.addEvent(ctx.Action, evt); 
				m_wasNonCriticalError = true;
				m_compositeArraysFailed++;
			}
			catch (Exception err)
			{
				LogEvent evt = new LogEvent(ctx.Action, EventType.error, 
					"Measurements processing error", 
					string.Format("xml='{0}'\nmessage='{1}'", instancesNode.OuterXml, err.Message),
					DateTime.Now);
				ctx.BTasks.addEvent(ctx.Action, evt); 
				m_wasNonCriticalError = true;
				m_compositeArraysFailed++;
			}
		}

		private void addMeasurementsToInstances(XmlNodeList instanceNodes, Instance[] instances, DateTime timestamp, IContext ctx)
		{
			foreach(XmlNode instance in instanceNodes)
			{
				Instance inst = null;
				foreach(Instance instofmem in instances)
				{
					Attributes attr = instofmem.getAttributes(ctx);
					if(attr.compareUniques(instance) == UniquesComparisonResult.Identical)
					{
						inst = instofmem;
						break;
					}
				}
				// Reported instances with no configured match by unique attributes are skipped
				// without an error.
				if(inst == null)
					continue;

				var valueNodes = instance.SelectNodes("value");
				foreach(XmlNode valueNode in valueNodes)
				{
					this.insertValue(valueNode, inst, timestamp, ctx);
				}

				var memberNodes = instance.SelectNodes("members");
				foreach(XmlNode insts in memberNodes)
				{
					var memberName = insts.Attributes["name"].Value;
					var member = inst.Class.AllMembers[memberName];
					var nextInstances = ctx.Cfg.getMemberInstances(ctx, inst, member);
					// Nested members recurse with the same timestamp as the top-level instances
					// node.
					addMeasurementsToInstances(insts.SelectNodes("instance"), nextInstances, timestamp, ctx);
				}
			}
		}


		/// <summary>
		/// Insert data into the database
		/// </summary>
		/// <param name="valueNode">value element with attributes guid, time</param>
		private void insertValue(XmlNode valueNode, Config.Instance owner, DateTime timestamp, IContext ctx)
		{
			var attrName = valueNode.Attributes["attribute"].Value;
			var logNode = valueNode.SelectSingleNode("log");
			var isIgnore = valueNode.Attributes["ignore"] == null ? false : valueNode.Attributes["ignore"].Value == "true";
			
			ModelMember attr = owner.Class.AllMembers[attrName];		
			ModelMember rawAttribute = attr;

			// if attr was not found, check for cardinality hack; doing this only for nonprimitives for now
			// null rawAttribute means we are just inserting a scalar value OR inserting into gathering container directly
			if(attr == null || attr.DefinitionType != MemberDefinitionType.GatheringContainer || !attr.IsPrimitive)
			{
				// if the attribute we got was not null but maybe it is a hack, 
				// so take use the generated cardinality attribute to set the value into it
				// and store the current attribute for retrieval later
				if (attr != null)
				{
					// Values for a non-container member are stored as its cardinality, and the
					// ignore flag is reset so this count is always stored.
					attr = attr.CardinalityMember;
					isIgnore = false;
				}

				if (attr == null)
					throw new Exception(string.Format("Invalid attribute for measurements -{0}.{1}", owner.Class.Name, attrName));
			}

			
			XmlNodeList valueNodes = valueNode.SelectNodes("element");
			string[] vals = new string[valueNodes.Count];
			int index = 0;
			foreach(XmlNode node in valueNodes)
			{
				vals[index] = node.InnerText;
				++index;
			}
			_insertValue(ctx, owner, attr, vals, timestamp, logNode, isIgnore, rawAttribute);
		}

		/// <summary>
		/// Writes mark of period ending occured.
		/// </summary>
		/// <param name="owner">class owner instance</param>
		/// <param name="attr">attribute</param>
		/// <param name="topMarkTs">begin timestamp</param>
		/// <param name="prevTs">current timestamp</param>
		private void _writeEndMark(IContext ctx, Config.Instance owner, ModelMember attr, DateTime topMarkTs, DateTime prevTs)
		{
			// The period ends half an interval after the given timestamp.
			// DefaulGatheringInterval/2 is integer division when the interval is an integer, so 61
			// gives 30 seconds.
			DateTime endts = prevTs.AddSeconds(attr.DefaulGatheringInterval/2);
			// The period row is found by its start time, so topMarkTs must be the exact [from]
			// value stored for this instance and attribute.
			ctx.Db.executeNonQuery("UPDATE [drwifi_dataperiod] SET [to]=@0 WHERE [from]=@1 AND [instanceId]=@2 AND [attributeId]=@3",
				endts, topMarkTs, owner.Id, ctx.DbModel.getMemberId(attr));
		}

		/// <summary>
		/// Writes begin mark.
		/// </summary>
		/// <param name="owner">class owner instance</param>
		/// <param name="attr">attribute for whom mark is recording</param>
		/// <param name="from">mark's begin timestamp</param>
		/// <param name="to">mark's end timestamp</param>
		private void _writeBeginMark(IContext ctx, Config.Instance owner, ModelMember attr, DateTime from, DateTime to, bool isNullValue)
		{
			// insert start mark
			ctx.Db.executeNonQuery("INSERT INTO [drwifi_dataperiod] ([from], [to], [attributeId], [instanceId], [isNull]) VALUES (@0, @1, @2, @3, @4)",
				from, to, ctx.DbModel.getMemberId(attr), owner.Id, isNullValue);

			// Only the timestamp entry is cleared; the ";isNull" entry stays, but
			// getTopMarkTimestamp reloads from the database whenever either entry is missing.
			Cache.clearTopMarkTimestamp(ctx, owner, attr);
		}

		/// <summary>
		/// Writes begin mark.
		/// </summary>
		/// <param name="owner">class owner instance</param>
		/// <param name="attr">attribute for whom mark is recording</param>
		/// <param name="_from">start and end mark datetime</param>
		private void _writeBeginMark(IContext ctx, Config.Instance owner, ModelMember attr, DateTime _from, bool isNullValue)
		{
			// A single measurement covers one gathering interval centred on its timestamp.
			// Example: interval 60 at 10:00:00 gives 09:59:30 to 10:00:30.
			DateTime tsFrom = _from.AddSeconds(-attr.DefaulGatheringInterval/2);
			DateTime tsTo = _from.AddSeconds(attr.DefaulGatheringInterval/2);

			_writeBeginMark(ctx, owner, attr, tsFrom, tsTo, isNullValue);
		}

		private void _insertValue(IContext ctx, Config.Instance owner, ModelMember attr, string[] vals, DateTime timestamp, XmlNode logNode, bool isIgnore, ModelMember rawAttribute)
		{
			// Without a separate raw attribute the value's own member drives gathering intervals
			// and period marks.
			if (rawAttribute == null)
			{
				rawAttribute = attr;
			}
			bool isGatheringPrimitive = rawAttribute.DefaulGatheringInterval > 0;

			// handle gathering interval
			DateTime prevTs = timestamp;
			bool hasPrevTs = false;
			bool isNullValue = false;
			double delay = 0;
			if (isGatheringPrimitive)
			{
				hasPrevTs = Cache.getPrevTimestamp(ctx, owner, rawAttribute, ref prevTs);
				if (hasPrevTs)
				{
					// Values older than the last one stored for this instance and attribute are
					// rejected, since they would make the delay negative and corrupt the period
					// marks.
					if (timestamp < prevTs)
					{
						// this check is done here, instead of in the selecting criteria, 
						// in order to save on performance.
						throw new Exception("Incorrect value timestamp");
					}
					DateTime curTs = timestamp;
					TimeSpan timeStep = curTs.Subtract(prevTs);
					delay = timeStep.TotalSeconds;
					// limit if step is too big
					if (delay > (rawAttribute.DefaulGatheringInterval * 3.1))
					{
						delay = rawAttribute.DefaulGatheringInterval;
					}
				}
				else
				{
					delay = rawAttribute.DefaulGatheringInterval;
				}
			}

			// insert value
			string sql = "insert into [{0}](instanceId, attributeId, timestamp, value, delay) values(@0, @1, @2, @value, @delay)";
			sql = string.Format(sql, Utils.Model.getTableForMeasurement(attr));
			var cmd = ctx.Db.createCommandEx(sql, owner.Id, ctx.DbModel.getMemberId(attr), timestamp);

			// test for nulls, and insert null instead of actual blank string
			if (vals.Length == 0)
			{
				isNullValue = true;
				// log this as it should not really happen
				if (logNode != null)
				{
					DataReceiver.processLogNode(ctx.BTasks, ctx.Action, logNode);
					m_wasNonCriticalError = true;
				}

				// An ignored null value is not stored, but it still takes part in the period marks
				// below.
				if (!isIgnore)
				{
					if (attr.CustomSave != null)
					{
						Hashtable customParameters = new Hashtable();
						customParameters.Add("instanceId", owner.Id);
						customParameters.Add("attributeId", ctx.DbModel.getMemberId(attr));
						customParameters.Add("timestamp", timestamp);
						customParameters.Add("value", DBNull.Value);
						customParameters.Add("type", attr.CustomSave);
						ctx.ModelMethods.value(ctx, customParameters);
						m_wasSuccess = true;
					}
					else
					{
						// still commit null value
						var paramValue = new SqlParameter("@value", DBNull.Value);
						cmd.Parameters.Add(paramValue);
						cmd.Parameters.Add("@delay", delay);
						int res = cmd.ExecuteNonQuery();
						// Zero affected rows is treated as a key conflict and raised as fatal,
						// which escapes the per-node catch only if FatalException is not an
						// Exception.
						if(0 < res)
						{
							m_wasSuccess = true;
						}
						else
						{
							throw new FatalException("Primary key violated on table [{0}], instance={1}, attribute={2}, timestamp={3}, value={4}",
								Utils.Model.getTableForMeasurement(attr), owner, attr, timestamp, DBNull.Value);
						}
					}
				}
			}
			else
			{
				// insert 
				foreach(string val in vals)
				{
					if (val == null)
					{
						throw new Exception("element with null value passed");
					}
					if (attr.CustomSave != null)
					{
						Hashtable customParameters = new Hashtable();
						customParameters.Add("instanceId", owner.Id);
						customParameters.Add("attributeId", ctx.DbModel.getMemberId(attr));
						customParameters.Add("timestamp", timestamp);
						customParameters.Add("value", val);
						customParameters.Add("type", attr.CustomSave);
						ctx.ModelMethods.value(ctx, customParameters);
						this.m_wasSuccess = true;
					}
					else
					{
						// One command is reused for all elements; the first iteration adds @value
						// and @delay, later ones only replace the value.
						if (cmd.Parameters.Contains("@value"))
						{
							cmd.Parameters["@value"].Value = val;
						}
						else
						{
							cmd.Parameters.Add("@value", val);
							cmd.Parameters.Add("@delay", delay);
						}
						int res = cmd.ExecuteNonQuery();
						if(0 < res)
						{
							m_wasSuccess = true;
						}
						else
						{
							throw new FatalException("Primary key violated on table [{0}], instance={1}, attribute={2}, timestamp={3}, value={4}",
								Utils.Model.getTableForMeasurement(attr), owner, attr, timestamp, val);
						}
					}
				}
			}

			// Period marks are written once per call, after all elements of this value are stored.
			if (isGatheringPrimitive)
			{
				Cache.setPrevTimestamp(ctx, owner, rawAttribute, timestamp);
				if (hasPrevTs == false)
				{
					_writeBeginMark(ctx, owner, rawAttribute, timestamp, isNullValue);
				}
				else
				{
					bool topMarkIsNull = false;
					DateTime topMarkTs = DateTime.Now, topMarkTs2 = DateTime.Now;
					if (Cache.getTopMarkTimestamp(ctx, owner, rawAttribute, ref topMarkTs, ref topMarkIsNull, ref topMarkTs2))
					{
						// join mark or add new depending on if there is a long gap with no measurement
						TimeSpan timeStep = timestamp.Subtract(prevTs);
						// A gap longer than 3.1 gathering intervals starts a new period; a shorter
						// gap either extends the latest period or, when its null state differs,
						// opens one that overlaps back to half an interval before the previous
						// timestamp.
						if (timeStep > TimeSpan.FromSeconds(rawAttribute.DefaulGatheringInterval * 3.1))
						{
							_writeBeginMark(ctx, owner, rawAttribute, timestamp, isNullValue);
						}
						else if (topMarkIsNull == isNullValue)
						{
							// Same null state and no long gap: the latest period is stretched
							// rather than a new row inserted.
							_writeEndMark(ctx, owner, rawAttribute, topMarkTs, timestamp);
						}
						else
						{
							// The null state changed, so a new period is opened covering from half
							// an interval before the previous measurement to half an interval
							// after this one. Example: interval 60, prevTs 10:00:00, timestamp
							// 10:01:00 gives 09:59:30 to 10:01:30.
							_writeBeginMark(ctx, owner, rawAttribute, prevTs.AddSeconds(-rawAttribute.DefaulGatheringInterval/2), timestamp.AddSeconds(rawAttribute.DefaulGatheringInterval/2), isNullValue);
						}
					}
					else
					{
						_writeBeginMark(ctx, owner, rawAttribute, timestamp, isNullValue);
					}
				}
			}
		}

		/// <summary>
		/// Inserts cardinality measurement.
		/// </summary>
		/// <param name="ctx">task retrieval context.</param>
		/// <param name="inst">class instance.</param>
		/// <param name="member">member whose cardinality is measured.</param>
		/// <param name="cardinality">cardinality value.</param>
		/// <param name="timestamp">measurement timestamp.</param>
		private void setCardinality(IContext ctx, Config.Instance inst, ModelMember member, int cardinality, DateTime timestamp)
		{
			var cardMember = member.CardinalityMember;
			this._insertValue(ctx, inst, cardMember, new[] { cardinality.ToString() }, timestamp, null, false, null);
		}

		private Instance _getInstanceByGuid(ICfgContext ctx, Guid guid)
		{
			// Lookups are cached per task, including a null result, so a missing guid is queried
			// only once.
			if(m_guid2id.ContainsKey(guid) == false)
			{
				m_guid2id.Add(guid, ctx.Cfg.getInstance(ctx, guid));
			}
			return m_guid2id[guid] as Instance;
		}

	}

	/// <summary>
	/// Caches measured instance data.
	/// </summary>
	public class Cache
	{
		/// <summary>
		/// Returns previous measurement timestamp.
		/// </summary>
		/// <param name="ctx">task retrieval context.</param>
		/// <param name="owner">class instance.</param>
		/// <param name="attr">attribute.</param>
		/// <param name="prevts">out timestamp.</param>
		public static bool getPrevTimestamp(IContext ctx, Instance owner, ModelMember attr, ref DateTime prevts)
		{
			bool res = false;

			int OwnerId = owner.Id;
			int attrId = ctx.DbModel.getMemberId(attr);
			string key = string.Format("i:{0};a:{1};type:ts", OwnerId, attrId);
			object value = getHashValue(key);

			if (null == value)
			{
				// not in cache, retrieve from database
				DateTime then = DateTime.Now.AddDays(100);
				string tableName = ctx.DbModel.getMemberTable(attr);
				// Members without a measurement table take the end of their latest period as the
				// previous timestamp.
				if (tableName == null)
				{
					// if its not a gathering primitive, look up the top mark timestamp directly
					DateTime toTs = DateTime.MinValue, topmarkts = DateTime.MinValue;
					bool isnull = false;
					if (getTopMarkTimestamp(ctx, owner, attr, ref topmarkts, ref isnull, ref toTs))
					{
						// The end of the latest period, not its start, serves as the previous
						// timestamp here.
						prevts = toTs;
                        setHashValue(key, prevts);
						res = true;
					}
				}
				else
				{
					string sql = string.Format(
						"select top 1 [timestamp] as ts from {0} i where i.instanceId = @0 AND i.attributeId = @1 AND i.[timestamp] < @2 " +
						"order by [timestamp] desc"
					, tableName);

					using (var reader = ctx.Db.createCommandEx(sql, OwnerId, attrId, then).ExecuteReader())
					{
						if (reader.HasRows)
						{
							if (reader.Read())
							{
								prevts = (DateTime)reader["ts"];
                                setHashValue(key, prevts);
								res = true;
							}
						}
					}
				}
			}
			else
			{
				prevts = (DateTime)value;
				res = true;
			}

			return res;
		}

		/// <summary>
		/// Set value of previous value timestamp.
		/// </summary>
		/// <param name="ctx">task retrieval context.</param>
		/// <param name="owner">instance.</param>
		/// <param name="attr">attribute.</param>
		/// <param name="ts">timestamp to save.</param>
		public static void setPrevTimestamp(IContext ctx, Config.Instance owner, ModelMember attr, DateTime ts)
		{
			int OwnerId = owner.Id;
			int attrId = ctx.DbModel.getMemberId(attr);
			string key = string.Format("i:{0};a:{1};type:ts", OwnerId, attrId);
			setHashValue(key, ts);
		}

		/// <summary>
		/// Get value of top mark timestamp.
		/// </summary>
		/// <param name="ctx">task retrieval context.</param>
		/// <param name="owner">instance.</param>
		/// <param name="attr">attribute.</param>
		/// <param name="prevts">receives the mark's begin timestamp.</param>
		/// <returns>true if value exist false othervise.</returns>
		public static bool getTopMarkTimestamp(IContext ctx, Config.Instance owner, ModelMember attr, ref DateTime prevts, ref bool isNullValue, ref DateTime toTs)
		{
			bool res = false;

			int OwnerId = owner.Id;
			int attrId = ctx.DbModel.getMemberId(attr);
			string key = getTopMarkKey(ctx, owner, attr);
			object TsValue = getHashValue(key);
            object IsNullValue = getHashValue(key + ";isNull");

			// Both the start and the null flag must be cached; otherwise the latest period by
			// start time is read from the database.
			if (null == TsValue || null == IsNullValue)
			{
				// not in cache, retrieve from database
				string tableName = ctx.DbModel.getMemberTable(attr);
				string sql = 
					"select top 1 [from] as ts, [to] as ts2, [isNull] from [drwifi_dataperiod] i where i.instanceId = @0 AND i.attributeId = @1 " +
					"order by [from] desc";

                using (var reader = ctx.Db.createCommandEx(sql, OwnerId, attrId).ExecuteReader())
                {
					if (reader.HasRows)
					{
						if (reader.Read())
						{
							prevts = (DateTime)reader["ts"];
							toTs = (DateTime)reader["ts2"];
							isNullValue = System.Convert.ToBoolean(reader["isNull"]);
                            setHashValue(key, prevts);
                            setHashValue(key + ";isNull", isNullValue);
							res = true;
						}
					}
				}
			}
			else
			{
				prevts = (DateTime)TsValue;
				isNullValue = (bool)IsNullValue;
				res = true;
			}
            return res;
        }

		/// <summary>
		/// Get previous value delay.
		/// </summary>
		/// <param name="ctx">task retrieval context.</param>
		/// <param name="owner">instance.</param>
		/// <param name="attr">attribute.</param>
		/// <returns>delay</returns>
		public static long getPrevDelay(IContext ctx, Config.Instance owner, ModelMember attr)
		{
			object value = getHashValue(getDelayKey(ctx, owner, attr));
			if (null == value)
			{
				return 0;
			}
			else
			{
				// The stored value must be a boxed long; any other type makes this cast throw.
				return (long)value;
			}
		}

		/// <summary>
		/// Set previous value delay.
		/// </summary>
		/// <param name="ctx">task retrieval context.</param>
		/// <param name="owner">instance.</param>
		/// <param name="attr">attribute.</param>
		/// <param name="delay">value to save.</param>
		public static void setPrevDelay(IContext ctx, Config.Instance owner, ModelMember attr, long delay)
		{
			setHashValue(getDelayKey(ctx, owner, attr), delay);
		}

		/// <summary>
		/// Clears the top mark timestamp.
		/// </summary>
		/// <param name="ctx">task retrieval context.</param>
		/// <param name="owner">instance.</param>
		/// <param name="attr">attribute.</param>
		public static void clearTopMarkTimestamp(IContext ctx, Config.Instance owner, ModelMember attr)
		{
			setHashValue(getTopMarkKey(ctx, owner, attr), null);
		}
		
		#region private operations
		protected static string getDelayKey(IContext ctx, Config.Instance owner, ModelMember attr)
		{
			string key = string.Format("i:{0};a:{1};type:delay",
				owner.Id, 
				
				ctx.DbModel.getMemberId(attr));
			return key;
		}
		protected static string getTopMarkKey(IContext ctx, Config.Instance owner, ModelMember attr)
		{
			string key = string.Format("i:{0};a:{1};type:topMarkTs",
				owner.Id, 	
				ctx.DbModel.getMemberId(attr));
			return key;
		}

		/// <summary>
		/// Hashtable to pass values between tasks instances.
		/// </summary>
		protected static Hashtable m_cache = new Hashtable();

		/// <summary>
		/// Returns copy of value associated with specified key.
		/// </summary>
		/// <param name="name">key.</param>
		/// <returns>copy of value associated with specified key.</returns>
		protected static object getHashValue(string name)
		{
			object o;
			lock(m_cache)
			{
				o = m_cache[name];
				// Cloneable values are copied on read and write so callers never share the cached
				// object.
				if(o is ICloneable)
				{
					return ((ICloneable)o).Clone();
				} else
				{
					return o;
				}
			}
		}
		/// <summary>
		/// Stores copy of value under specified key.
		/// </summary>
		/// <param name="name">key.</param>
		protected static void setHashValue(string name, object val)
		{
			lock(m_cache)
			{
				if(val is ICloneable)
				{
					m_cache[name] = (((ICloneable)val).Clone());
				} else
				{
					m_cache[name] = val;
				}
			}
		}
		#endregion
	}
}
