/*
 * Builds a report table in which each row covers one of periodsCount equal, back-to-back slices of
 * a period. The constructor reads the period value, the periods-count attribute and one creator
 * child element, and openTable evaluates the period and hands it to that creator. The
 * measurements-statistics creator runs one aggregate SQL query per slice and averages reliability
 * rows from a stored procedure. The method-call creator calls a model method once per slice and
 * collects its single result row. Both creators stamp each row with the slice midpoint in a
 * "period_middle" column.
 */
using System;
using System.Data;
using System.Collections;
using System.Collections.Generic;
using System.Data.SqlClient;
using Belronor.WiFiOwl.Utils;
using Belronor.WiFiOwl.Model;
using Belronor.WiFiOwl.Config;
using Belronor.WiFiOwl.RepEngine.Templates;
using Belronor.WiFiOwl.CommonTools;
using XmlNode = System.Xml.XmlNode;
using XmlConvert = System.Xml.XmlConvert;
namespace Belronor.WiFiOwl.RepEngine.Dataset {
	//------------------------------------------------------------------
	internal class HistoricalDataTableTemplate : DataTableTemplate {

		/// <summary>
		/// Implementations return one row per slice, in time order, after splitting the period into
		/// periodsCount equal parts.
		/// </summary>
		private interface IHistoricalTableCreator {
			ReportDataTable createTable(ReportContext ctx, DateTimePeriod period, int periodsCount);
		}

		private IHistoricalTableCreator m_creator;
		private Values.IValue m_periodValue;
		private int m_periodsCount;

		//------------------------------------------------------------------
		public HistoricalDataTableTemplate(ParseContext ctx, XmlNode dtNode) {
			_init(ctx, dtNode);
			m_periodValue = ctx.parseValueNode(dtNode.SelectSingleNode("period/value"));
			// The union path matches whichever of the two child elements comes first in document
			// order, and that element's name chooses the creator.
			switch (dtNode.SelectSingleNode("measurements-statistics|method-call").Name) {
				case "measurements-statistics": m_creator = new MeasurementsStatictics(ctx, dtNode.SelectSingleNode("measurements-statistics")); break;
				case "method-call": m_creator = new MethodCall(ctx, dtNode.SelectSingleNode("method-call")); break;
				default: throw new NotSupportedException();
			}
			// The periods-count attribute is required, and XmlConvert throws if its text is not an
			// integer.
			m_periodsCount = XmlConvert.ToInt32(dtNode.Attributes["periods-count"].Value);
		}

		//------------------------------------------------------------------
		public override ReportDataTable openTable(ReportContext ctx, ReportDataset ds) {

			int log_start = Log.writeStartEx(LogLevel.Debug3, "Open data-table '{0}'(historical)", TableName);
			CalculateContext calcCtx = new CalculateContext(ds, ctx, null);

			// The "as" cast passes null when the period value evaluates to something other than a
			// DateTimePeriod.
			ReportDataTable rows = m_creator.createTable(ctx, m_periodValue.getValue(calcCtx) as DateTimePeriod, m_periodsCount);
			// Creators return an unnamed table, so the template's table name is applied here.
			rows.TableName = TableName;

			Log.writeOk(log_start, LogLevel.Debug3, "Open data-table '{0}'(historical)", TableName);
			return rows;
		}
		//------------------------------------------------------------------
		private class MeasurementsStatictics : IHistoricalTableCreator {

			/// <summary>
			/// Action is written into the SQL as an aggregate function name, for example "avg"
			/// becomes "avg(v.value)". Name is the result column, and it defaults to Action when
			/// the name attribute is absent.
			/// </summary>
			private class StatisticsValue {
				public string Action;
				public string Name;
				public StatisticsValue(XmlNode node) {
					this.Action = node.Attributes["action"].Value;
					this.Name = node.Attributes["name"] != null ? node.Attributes["name"].Value : this.Action;
				}
			}

			private readonly ScopeDef m_scopeDef = null;
			private string m_memberName = null;
			/// <summary>
			/// Holds the StatisticsValue entries in document order. Each one becomes both a SQL
			/// column and an output column.
			/// </summary>
			private ArrayList m_svalues = new ArrayList();

			/// <summary>
			/// Filled by _buildInClause and read afterwards by createTable. It holds the distinct
			/// owner ids, plus the member id in _relAttrId, that feed the reliability procedure
			/// when the measured instances have a positive gathering interval.
			/// </summary>
			private ArrayList _relInstances = new ArrayList();
			private int _relAttrId = 0;

			//------------------------------------------------------------------
			public MeasurementsStatictics(ParseContext ctx, XmlNode node) {
				XmlNode scope = node.SelectSingleNode("scope");
				if (scope != null) {
					// A local scope is parsed against the items class of the report's global scope
					// definition.
					m_scopeDef = new ScopeDef(ctx.ReportTemplate.ParametersDefinition.ScopeDef.ItemsClass, scope);
				}
				foreach (XmlNode sv in node.SelectNodes("statistics-value")) {
					m_svalues.Add(new StatisticsValue(sv));
				}
				m_memberName = node.Attributes["member"].Value;
			}

			//------------------------------------------------------------------
			private string _buildInClause(ReportContext ctx) {

				// Resolves the instance ids to measure and joins them into a comma-separated list.
				// The cases are tried in order: local scope, explicitly selected items, no pick-up
				// (the owner alone), and an owner that is not the root class. When no case adds an
				// id, the loop below never runs and null is returned.
				ScopeDef scopeDef = ctx.ReportTemplate.ParametersDefinition.ScopeDef;
				ArrayList instanceIds = new ArrayList();

				if (m_scopeDef != null) {
					// Selected items are turned into instances. If none are selected, the fallback
					// is the owner's children found through the last global scope item.
					ArrayList instances = Instance.ids2instances(ctx.AppContext, ctx.ParametersValues.Scope.ActualItems);
					if (instances.Count == 0) {
						instances = _getInstances(ctx, scopeDef.ScopeItems[scopeDef.ScopeItems.Length - 1],
							ArrayList.Repeat(ctx.AppContext.Cfg.getInstance(ctx.AppContext, ctx.ParametersValues.Scope.ActualOwner), 1)
						);
					}
					// Each local scope item replaces the set with the instances reached from the
					// previous set, walking down one level per item.
					foreach (ScopeDef.ScopeItem si in m_scopeDef.ScopeItems) {
						instances = _getInstances(ctx, si, instances);
					}
					// Only the first instance's member is checked. A positive gathering interval
					// makes the owners of the instances, together with that member's id, the input
					// of the reliability query.
					if (instances.Count > 0 && ((Instance)instances[0]).Member.DefaulGatheringInterval > 0) {
						foreach (Instance inst in instances) {
							int oid = inst.getOwner(ctx.AppContext).Id;
							if (!_relInstances.Contains(oid)) {
								_relInstances.Add(oid);
							}
						}
						_relAttrId = ctx.AppContext.DbModel.getMemberId(((Instance)instances[0]).Member);
					}
					foreach (Instance inst in instances) {
						instanceIds.Add(inst.Id);
					}
				} else if (ctx.ParametersValues.Scope.Items.Count > 0) {
					// This assignment shares the scope's items list rather than copying it.
					instanceIds = ctx.ParametersValues.Scope.Items;
					if (instanceIds.Count > 0) {
						Instance iinst = ctx.AppContext.Cfg.getInstance(ctx.AppContext, (int)instanceIds[0]);
						if (iinst.Member.DefaulGatheringInterval > 0) {
							_relAttrId = ctx.AppContext.DbModel.getMemberId(iinst.Member);
							foreach (int iid in instanceIds) {
								iinst = ctx.AppContext.Cfg.getInstance(ctx.AppContext, iid);
								// This branch reads OwnerId directly, while the other branches
								// call getOwner.
								int oid = iinst.OwnerId;
								if (!_relInstances.Contains(oid)) {
									_relInstances.Add(oid);
								}
							}
						}
					}
				} else if (!scopeDef.HasPickUp) {
					instanceIds.Add(ctx.ParametersValues.Scope.ActualOwner);
				} else if (scopeDef.ActualOwnerClass != ctx.AppContext.Model.RootObject.Class) {
					ArrayList instances = _getInstances(ctx, scopeDef.ScopeItems[scopeDef.ScopeItems.Length - 1],
						ArrayList.Repeat(ctx.AppContext.Cfg.getInstance(ctx.AppContext, ctx.ParametersValues.Scope.ActualOwner), 1)
					);
					if (instances.Count > 0 && ((Instance)instances[0]).Member.DefaulGatheringInterval > 0) {
						foreach (Instance inst in instances) {
							int oid = inst.getOwner(ctx.AppContext).Id;
							if (!_relInstances.Contains(oid)) {
								_relInstances.Add(oid);
							}
						}
						_relAttrId = ctx.AppContext.DbModel.getMemberId(((Instance)instances[0]).Member);
					}
					foreach (Instance inst in instances) {
						instanceIds.Add(inst.Id);
					}
				}

				string inClause = null;
				foreach (int id in instanceIds) {
					Str.concat(ref inClause, id.ToString(), ",");
				}
				return inClause;
			}
			//------------------------------------------------------------------
			private ArrayList _getInstances(ReportContext ctx, ScopeDef.ScopeItem si, ArrayList owners) {
				// For every owner, it either follows the configuration relation to the item class
				// and keeps instances castable to it (no member), selects all instances of the
				// class (root owner), or takes the owner's children through the member. Results
				// are appended, so overlapping owners can yield repeated instances.
				ArrayList instances = new ArrayList();
				foreach (Instance owner in owners) {
					if (si.Member == null) {
						RelationDefinition rel = CfgRelations.getRelationDefinition(owner.Member, si.Class);
						Instance[] related = ctx.AppContext.Cfg.getRelatedInstances(ctx.AppContext, owner, rel);
						foreach (Instance ri in related) {
							if (ri.castTo(si.Class)) {
								instances.Add(ri);
							}
						}
					} else if (owner.Class == ctx.AppContext.Model.RootObject.Class) {
						instances.AddRange(ctx.AppContext.Cfg.selectInstances(ctx.AppContext, null, null, si.Class));
					} else {
						instances.AddRange(ctx.AppContext.Cfg.selectInstances(ctx.AppContext, owner, si.Member, si.Class));
					}
				}
				return instances;
			}

			//------------------------------------------------------------------
			public ReportDataTable createTable(ReportContext ctx, DateTimePeriod period, int periodsCount) {

				ScopeDef scopeDef = ctx.ReportTemplate.ParametersDefinition.ScopeDef;
				ModelClass mclass = m_scopeDef != null ? m_scopeDef.ActualClass : scopeDef.ItemsClass;
				ModelMember member = Utils.Model.getMember(mclass, m_memberName);
				// A gathering interval of -1 is replaced by the interval of the last scope item's
				// member, with the local scope preferred over the global one.
				long statInterval = member.DefaulGatheringInterval;
				if (statInterval == -1) {
					ModelMember lastMem = m_scopeDef != null ?
						m_scopeDef.ScopeItems[m_scopeDef.ScopeItems.Length - 1].Member :
						scopeDef.ScopeItems[scopeDef.ScopeItems.Length - 1].Member;
					if (lastMem == null) {
						throw new WiFiOwl.Utils.GenericException("Couldn't calc DefaultGatheringInterval");
					}
					statInterval = lastMem.DefaulGatheringInterval;
				}
				string inClause = _buildInClause(ctx);

				SqlCommand cmdRows = null, cmdRel = null;
				// With no ids, no commands are built. Every row then keeps null statistics, with
				// zero count and zero reliability.
				if (!Str.isEmpty(inClause)) {
					BuildContext bctx = new BuildContext(null, ctx, null);
					string alias = bctx.Query.addTable(Utils.Model.getTableForMeasurement(member), "v");
					bctx.Query.addField("instanceId", "instanceId");
					foreach (StatisticsValue sv in m_svalues) {
						bctx.Query.addField(string.Format("{0}({1}.value)", sv.Action, alias), sv.Name);
					}
					bctx.Query.addField("count(*)", "$count");
					bctx.Query.addWhere("{0}.[attributeId]={1}", alias, ctx.AppContext.DbModel.getMemberId(member));
					bctx.Query.addWhere("{0}.[timestamp] BETWEEN @start AND @end", alias);
					// The ids are inlined into the SQL text, so the IN list is fixed when the
					// command is prepared. Only the slice bounds are parameters.
					bctx.Query.addWhere("{0}.[instanceId] IN ({1})", alias, inClause);
					string sql = bctx.Query.getSql();
					Log.write(LogLevel.Debug3, "Sql for data-table '{0}':\n'{1}'", "<historical>", sql);

					// WITH ROLLUP adds a grand-total row whose instanceId is NULL. The slice loop
					// reads only that row, giving statistics over all instances together.
					cmdRows = ctx.AppContext.Db.createCommandEx(sql + string.Format(" GROUP BY {0}.[instanceId] WITH ROLLUP", alias));
					cmdRows.Parameters.Add("@start", SqlDbType.DateTime);
					cmdRows.Parameters.Add("@end", SqlDbType.DateTime);
					cmdRows.Prepare();

					// Reliability is asked for the collected owners with their member id when
					// there are any. Otherwise it is asked for the measured instances themselves
					// with the measured member's id.
					string irInClause = null;
					int ar_id = 0;
					if (_relInstances.Count > 0) {
						foreach (int ir in _relInstances) {
							Str.concat(ref irInClause, ir.ToString(), ",");
						}
						ar_id = _relAttrId;
					} else {
						irInClause = inClause;
						ar_id = ctx.AppContext.DbModel.getMemberId(member);
					}

					// The attribute id is inlined, and the rest are parameters. nowStart and
					// nowEnd cover the four minutes before the current UTC time.
					cmdRel = ctx.AppContext.Db.createCommandEx(string.Format("exec [sp_drwifi_get_rel] @instanceIDs, {0}, @start, @end, @nowStart, @nowEnd;", ar_id));
					cmdRel.Parameters.Add("@instanceIDs", SqlDbType.NVarChar);
					cmdRel.Parameters.Add("@start", SqlDbType.DateTime);
					cmdRel.Parameters.Add("@end", SqlDbType.DateTime);
					cmdRel.Parameters["@instanceIDs"].Size = inClause.Length + 10;
					cmdRel.Parameters.Add("@nowStart", SqlDbType.DateTime);
					cmdRel.Parameters.Add("@nowEnd", SqlDbType.DateTime);
					cmdRel.Prepare();
					cmdRel.Parameters["@instanceIDs"].Value = irInClause;
					DateTime now = DateTime.UtcNow;
					cmdRel.Parameters["@nowStart"].Value = now.AddMinutes(-4);
					cmdRel.Parameters["@nowEnd"].Value = now;
				} else {
					Log.write(LogLevel.Debug3, "There are no instances for historical data-table, filling with nulls");
				}
				// periodsCount must be positive. For example, a 24-hour period with 4 periods
				// gives 6-hour slices whose midpoints fall at 3, 9, 15 and 21 hours.
				TimeSpan pStep = TimeSpan.FromMilliseconds((period.End - period.Start).TotalMilliseconds / periodsCount);

				DateTime fromDate = period.Start;
				ReportDataTable rows = new ReportDataTable();

				rows.Columns.Add("period_middle", typeof(DateTime));
				rows.Columns.Add("$count", typeof(int));
				rows.Columns.Add("rel", typeof(double));
				foreach (StatisticsValue sv in m_svalues) {
					// A statistic column's type is the result type of its counter for the member's
					// base type. For example, a count can differ in type from the measured value.
					rows.Columns.Add(sv.Name, Utils.Calc.createCounter(sv.Action).getResultType(Utils.Types.string2type(Utils.Model.baseType2string(member))));
				}

				// The accuracy parameter is a percentage, so 90 becomes 0.9. A null parameter
				// converts to 0, which skips the whole-period check.
				double accuracy = (double)Convert.ToInt16(ctx.getParameterValue("acuracy"))/100;
				// Before any row is filled, one check covers the whole period: any reliability row
				// below the threshold aborts the table with NotEnoughDataException.
				if (accuracy > 0 && cmdRel != null) {
					cmdRel.Parameters["@start"].Value = period.Start;
					cmdRel.Parameters["@end"].Value = period.End;
					using (SqlDataReader dataReader = cmdRel.ExecuteReader()) {
						while (dataReader.Read()) {
							// An accuracy of 100% or more is relaxed to 0.995, so full accuracy
							// does not demand perfect reliability.
							double reliabilityCheck = accuracy >= 1 ? 0.995 : accuracy;
							if (Convert.ToDouble(dataReader["reliability"]) < reliabilityCheck) {
								throw new NotEnoughDataException(null);
							}
						}
					}
				}

				for (int p = 0; p < periodsCount; p++) {
					DateTime toDate = fromDate + pStep;

					DataRow row = rows.NewRow();
					row["period_middle"] = fromDate.AddMilliseconds(pStep.TotalMilliseconds / 2);

					if (!Str.isEmpty(inClause)) {
						cmdRows.Parameters["@start"].Value = fromDate;
						cmdRows.Parameters["@end"].Value = toDate;
						int cnt = 0;
						using (SqlDataReader dataReader = cmdRows.ExecuteReader()) {
							while (dataReader.Read()) {
								// If no row has a NULL instanceId, the statistics stay DBNull and
								// the count stays 0.
								if (dataReader["instanceId"] == DBNull.Value) {
									foreach (StatisticsValue sv in m_svalues) {
										row[sv.Name] = dataReader[sv.Name];
									}
									cnt = (int)dataReader["$count"];
								}
							}
						}


						cmdRel.Parameters["@start"].Value = fromDate;
						cmdRel.Parameters["@end"].Value = toDate;
						double rel = 0;
						using (SqlDataReader dataReader = cmdRel.ExecuteReader()) {
							int cou = 0;
							while (dataReader.Read()) {
								// The slice reliability is the plain average of all rows that the
								// procedure returns.
								rel += Convert.ToDouble(dataReader["reliability"]);
								cou++;
							}
							rel /= cou;
						}

						row["$count"] = cnt;
						double _rel = rel;
						// The averaged reliability is capped at 1 before it is stored.
						if (_rel > 1) {
							_rel = 1;
						}
						row["rel"] = _rel;
					} else {
						row["$count"] = 0;
						row["rel"] = 0;
					}
					// The next slice starts exactly where this one ended, so together the slices
					// cover the period with no gaps.
					fromDate = toDate;
					rows.Rows.Add(row);
				}
				return rows;
			}
		}
		//------------------------------------------------------------------
		private class MethodCall : IHistoricalTableCreator {
			private readonly Values.NamedValuesCollection m_pars;
			private readonly string m_methodName;

			//------------------------------------------------------------------
			public MethodCall(ParseContext ctx, XmlNode node) {
				// The method-name attribute is required, and the remaining parameters are parsed
				// from the same node.
				m_methodName = node.Attributes["method-name"].Value;
				m_pars = new Values.NamedValuesCollection(ctx, node);
			}

			//------------------------------------------------------------------
			private ReportDataTable m_table = null;
			/// <summary>
			/// The hashtable keeps the same currPeriod object under "period", so updating its Start
			/// and End before each call changes what the method sees. Cloning leaves the caller's
			/// period untouched.
			/// </summary>
			public ReportDataTable createTable(ReportContext ctx, DateTimePeriod period, int periodsCount) {
				TimeSpan pStep = TimeSpan.FromMilliseconds((period.End - period.Start).TotalMilliseconds / periodsCount);
				DateTimePeriod currPeriod = period.clone();
				Hashtable ht = m_pars.getObjectsHashtable(new CalculateContext(null, ctx, null));
				// Hashtable.Add throws if the parsed parameters already contain "_acuracy",
				// "period" or "type".
				ht.Add("_acuracy", ctx.getParameterValue("acuracy"));
				ht.Add("period", currPeriod);
				ht.Add("type", m_methodName);
				for (int p = 0; p < periodsCount; p++) {
					currPeriod.End = currPeriod.Start + pStep;
					DataTable restbl = ctx.AppContext.ModelMethods.value(ctx.AppContext, ht) as DataTable;
					// Each slice must produce exactly one row. Any other count aborts the whole
					// table.
					if (restbl.Rows.Count != 1) {
						throw new FatalException("Method-call: Method '{0}' has returned {1} rows. Method for historical method-call must return 1 row.", m_methodName, restbl.Rows.Count);
					}
					_addRowToTable(restbl.Rows[0], currPeriod);
					currPeriod.Start = currPeriod.End;
				}
				return _getTable();
			}
			//------------------------------------------------------------------
			private ReportDataTable _getTable() {
				// The table exists only after at least one row was added, so a non-positive
				// periodsCount ends here with a FatalException.
				if (m_table == null) {
					throw new FatalException("Method-call: resulting data-table in null");
				}
				return m_table;
			}
			private void _addRowToTable(DataRow row, DateTimePeriod dtp) {
				// The columns come from the first result row, with "period_middle" placed first.
				// Later rows are copied by column name, so every later result must have those
				// columns.
				if (m_table == null) {
					m_table = new ReportDataTable();
					m_table.Columns.Add("period_middle", typeof(DateTime));
					foreach (DataColumn c in row.Table.Columns) {
						m_table.Columns.Add(c.ColumnName, c.DataType);
					}
				}
				DataRow newRow = m_table.NewRow();
				newRow["period_middle"] = dtp.Start.AddMilliseconds((dtp.End - dtp.Start).TotalMilliseconds / 2);
				foreach (DataColumn c in row.Table.Columns) {
					newRow[c.ColumnName] = row[c.ColumnName];
				}
				m_table.Rows.Add(newRow);
			}
		}
	}
}
