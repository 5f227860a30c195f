/*
 * Builds report datasets from an XML template. DatasetTemplate parses the table and relation
 * definitions once, and each openDataset call yields a fresh ReportDataset. That dataset opens a
 * table only when it is first requested, then prunes rows across every relation touching that
 * table according to the relation's join kind. CalculateContext supplies per-row attribute, member
 * and reliability values to calculations, and clears the cached GroupingSubQuery aggregates
 * whenever a new attributes row is set. ChangeContext turns a change-context node into one of
 * three strategies, each building a SelectContext that adds a table and join condition to the
 * owner's query.
 */
#region include
using System;
using System.Collections;
using System.Data;

using System.Xml;

using Belronor.WiFiOwl.Utils;
using Belronor.WiFiOwl.CommonTools;
using Belronor.WiFiOwl.DbApi;
using Belronor.WiFiOwl.Config;
using Belronor.WiFiOwl.Model;
using Belronor.WiFiOwl.RepEngine.Where;
using Belronor.WiFiOwl.RepEngine.Values;
#endregion

namespace Belronor.WiFiOwl.RepEngine.Dataset {
	/// <summary>
	/// Computes several summary functions over one field with a single SQL statement and caches the
	/// results until flush is called.
	/// </summary>
	internal class GroupingSubQuery {
		private readonly string m_afterSelectSql;
		private readonly string m_field;
		/// <summary>
		/// Summary functions requested so far; a type added after the values are cached is only
		/// computed after the next flush.
		/// </summary>
		private Set m_types = new Set();
		/// <summary>
		/// Cached results keyed by summary type; null means they must be recomputed on the next
		/// getValue call.
		/// </summary>
		private Hashtable m_values = null;

		public GroupingSubQuery(Calc.SummaryType type, string afterSelectSql, string field) {
			m_afterSelectSql = afterSelectSql;
			m_field = field;
			addType(type);
			Log.write(LogLevel.DETAIL, "Added grouping sub query. SQL=\nselect ???({0})\n{1}", field, afterSelectSql);
		}

		/// <summary>
		/// Lazily runs the query and returns the cached value for the given type. A type never
		/// added yields null, because a Hashtable returns null for a missing key.
		/// </summary>
		public object getValue(Calc.SummaryType type, Database db, object[] pars) {
			if (m_values == null) {
				Hashtable counters = new Hashtable();
				string sql = null;
				// Each type becomes a select item aliased by its own name, so the row columns can
				// be read back by that name. For types Sum and Max over field x, the list is
				// "Sum(x) as [Sum], Max(x) as [Max]".
				foreach (Calc.SummaryType t in m_types) {
					Str.concat(ref sql, t.ToString() + "(" + m_field + ") as [" + t.ToString() + "]", ", ");
					counters.Add(t, Calc.createCounter(t));
					Log.write(LogLevel.DETAIL, "Add summary function '{0}'", t);
				}
				Log.write(LogLevel.DETAIL, "Executing sql for grouping sub query {0}", GetHashCode());
				int sid = Log.writeStartEx(LogLevel.DETAIL, "Executing sql for grouping sub query {0}", GetHashCode());
				// No space is inserted before m_afterSelectSql, so that text must begin with its
				// own whitespace, for example " from ...".
				DataTable dt = db.executeIntoDataTable("select " + sql + m_afterSelectSql, pars);
				// If the tail SQL produces several rows, each row's value is fed into that type's
				// counter, and the counter merges them into one result.
				foreach (DataRow row in dt.Rows) {
					foreach (Calc.SummaryType t in counters.Keys) {
						(counters[t] as Calc.ISummaryCounter).addItem(row[t.ToString()]);
					}
				}
				m_values = new Hashtable();
				Log.writeOk(sid, LogLevel.DETAIL, "Executing sql for grouping sub query {0}", GetHashCode());
				foreach (Calc.SummaryType t in counters.Keys) {
					m_values.Add(t, (counters[t] as Calc.ISummaryCounter).getDbValue());
				}
			}
			// Whatever the type, the values stay cached until flush, even if the parameters passed
			// in differ.
			return m_values[type];
		}

		public void flush() {
			m_values = null;
		}

		public void addType(Calc.SummaryType type) { m_types.add(type); }
	}

	/// <summary>
	/// Per-row evaluation state for a report table. It holds the current attributes and members
	/// rows and accumulates reliability samples and real periods across rows.
	/// </summary>
	internal class CalculateContext {
		public CalculateContext(ReportDataset ds, ReportContext rctx, ReportDataTable table, ArrayList  groupingSubQueries)
		{
			m_rctx = rctx;
			m_table = table;
			m_ds = ds;

			m_groupingSubQueries = groupingSubQueries;
		}

		public CalculateContext(ReportDataset ds, ReportContext rctx, ReportDataTable table)
		{
			m_rctx = rctx;
			m_table = table;
			m_ds = ds;
		}

		public virtual ICfgContext getAppCtx() { return ReportContext.AppContext; }

		public ReportDataset DataSet { get { return m_ds; } }

		/// <summary>
		/// The tables argument is ignored; values always come from the current attributes row, so
		/// newAttributesRow must have been called first.
		/// </summary>
		public virtual object getAttributeValue(string[] tables, string name) {
			return m_attrsRow[name];
		}

		public virtual object getReliabilityValue(string name) {
			// A column without a "$reliability" companion is treated as fully reliable; DataRow
			// throws ArgumentException for unknown column names.
			try {
				return m_attrsRow[name+"$reliability"];
			} catch (ArgumentException) {
				return 1;
			}
		}

		public virtual System.Type getAttributeType(string name) { return m_table.Columns[name].DataType; }

		public virtual ModelMember getAttributeMember(string[] tables, string name) { return m_table.getAttrMember(name); }

		/// <summary>
		/// Reads from MembersRow, which callers must set beforehand; the tables argument is
		/// ignored.
		/// </summary>
		public virtual object getThisValue(string[] tables, string instanceId) {
			return m_membersRow[instanceId];
		}

		/// <summary>
		/// No parameters are available in this context, so every name resolves to null.
		/// </summary>
		public virtual object getParameterValue(string name) {
			return null;
		}

		/// <summary>
		/// A null period is skipped, so the two lists may differ in length. Periods are cloned, so
		/// later changes to the caller's object do not alter the stored copy.
		/// </summary>
		public void addReliabilityItem(double reliability, DateTimePeriod realPeriod) {
			m_raValues.Add(reliability);
			if (realPeriod != null) m_raRealPeriods.Add(realPeriod.clone());
		}

		/// <summary>
		/// Arithmetic mean of all recorded reliabilities. For samples 80 and 100 it gives 90.
		/// </summary>
		public double TotalReliability {
			get {
				double sum = 0.0;
				foreach (double val in m_raValues) {
					sum += val;
				}
				// With no samples recorded, full reliability of 100.0 is reported.
				if (m_raValues.Count == 0) return 100.0;
				return sum/m_raValues.Count;
			}
		}

		/// <summary>
		/// Smallest span covering every recorded non-empty period. For periods 1–3, 2–5 and 4–4,
		/// the empty 4–4 is skipped and the result is 1–5.
		/// </summary>
		public DateTimePeriod TotalRealPeriod {
			get {
				DateTimePeriod reval = new DateTimePeriod(DateTime.MaxValue, DateTime.MinValue);
				bool has = false;
				foreach (DateTimePeriod tp in m_raRealPeriods) {
					// Zero-length periods are ignored and do not count toward the result.
					if (tp.Start == tp.End) continue;
					if (reval.Start.CompareTo(tp.Start) > 0) reval.Start = tp.Start;
					if (reval.End.CompareTo(tp.End) < 0) reval.End = tp.End;
					has = true;
				}
				// When no non-empty period exists, a zero-length period at DateTime.MinValue is
				// returned instead of the inverted starting range.
				if (!has) return new DateTimePeriod(DateTime.MinValue, DateTime.MinValue);
				return reval;
			}
		}

		/// <summary>
		/// Switching rows invalidates every grouping sub-query cache, so aggregates are recomputed
		/// with the new row's parameters on next use.
		/// </summary>
		public void newAttributesRow(DataRow row) {
			m_attrsRow = row;
			if (m_groupingSubQueries != null)
				foreach (GroupingSubQuery gsq in m_groupingSubQueries)
					gsq.flush();
			}

		public DataRow getAttributesRow() { return m_attrsRow; }

		public DataRow MembersRow { get { return m_membersRow; } set { m_membersRow = value; } }

		public ReportContext ReportContext { get { return m_rctx; } }

		private ReportDataset m_ds;
		private ReportDataTable m_table;
		private DataRow m_attrsRow;
		private DataRow m_membersRow;
		private ReportContext m_rctx;
		private readonly ArrayList m_groupingSubQueries = null;
		private ArrayList  m_raValues = new ArrayList ();
		private ArrayList  m_raRealPeriods = new ArrayList ();
	}

	/// <summary>
	/// This is (abstract) change-context, which allow to provide other class for select members.
	/// Now it called only on expanding this(v|m).
	/// For example:
	/// <change attribute="this" class="UserRole"/>
	/// That means, if will asked for this(v|m) but will change...
	/// </summary>
	internal class ChangeContext {
		/// <summary>
		/// Create change context.
		/// </summary>
		/// <param name="ctx">parse context.</param>
		/// <param name="cctxNode">xml change-context node. Following forms is permited.
		///   *  <change-context>
		///      <to-referrer referrer="UsedAccessPoints.to_users" class="UserRole" />
		///      </change-context>
		///   *  <change-context>
		///      <to-relation owner-class="AccessPoint" member="Clients" to-class="User"/>
		///      </change-ctonext>
		///   *  <change-context attribute="UserRole" relation="UserRole.Users.User"/>
		///      </change-ctonext>
		/// </param>
		public ChangeContext(ParseContext ctx, XmlNode cctxNode) {
			// The node forms are checked in order: a to-referrer child, a to-relation child, a
			// relation attribute, and otherwise a member-based change.
			XmlNode node = cctxNode.SelectSingleNode("to-referrer");
			if (node != null) {
				m_change = new ChangeToReferrer(ctx, node);
				return;
			}
			node = cctxNode.SelectSingleNode("to-relation");
			if (node != null) {
				string ownCls = ((XmlNode)node.Attributes["owner-class"]).Value;
				string mbr = ((XmlNode)node.Attributes["member"]).Value;
				string resCls = ((XmlNode)node.Attributes["to-class"]).Value;
				bool isRev = false;
				if (node.Attributes["is-reverse"] != null) {
					// An optional is-reverse value is parsed with XmlConvert, which accepts only
					// "true", "false", "1" or "0".
					isRev = XmlConvert.ToBoolean(((XmlNode)node.Attributes["is-reverse"]).Value);
				}
				m_change = new ChangeToRelation(ctx, ownCls, mbr, resCls, isRev);
				return;
			}
			if (cctxNode.Attributes["relation"] != null) {
				string rdef = ((XmlNode)cctxNode.Attributes["relation"]).Value;
				// The relation attribute must have at least three dot-separated parts (owner
				// class, member, target class); extra parts are ignored. For example,
				// "UserRole.Users.User" gives class UserRole, member Users and target User.
				string[] n = rdef.Split('.');
				m_change = new ChangeToRelation(ctx, n[0], n[1], n[2], false);
				return;
			}
			m_change = new ChangeToMember(ctx, cctxNode);
		}

		public SelectContext createNewSelectContext(SelectContext owner) {
			return m_change.createNewSelectContext(owner);
		}

		private abstract class Change {
			public abstract ModelClass getClass();
			public abstract SelectContext createNewSelectContext(SelectContext selctx);
			protected Change() { }
		}

		public ModelClass Class { get { return m_change.getClass(); } }

		private Change m_change = null;

		/// <summary>
		/// Equality and hashing delegate to the chosen strategy, so two contexts parsed from
		/// equivalent nodes compare equal.
		/// </summary>
		public override bool Equals(object obj) {
			ChangeContext other = obj as ChangeContext;
			return m_change.Equals(other.m_change);
		}

		public override int GetHashCode() {
			return m_change.GetHashCode();
		}

		private class ChangeToMember : Change {
			public ChangeToMember(ParseContext ctx, XmlNode cctxNode) {
				string prop = ((XmlNode)cctxNode.Attributes["member"]).Value;
				m_member = Utils.Model.getMember(ctx.CurrentClass, prop);
				// An explicit class attribute overrides any class derived from the member.
				if (cctxNode.Attributes["class"] != null) {
					string className = ((XmlNode)cctxNode.Attributes["class"]).Value;
					m_class = Utils.Model.getClass(ctx.Model, className);
					return;
				}
				ModelClass cls = null;
				// A reference member takes its target class and must have one. A non-primitive
				// member then takes member.Class, which replaces the reference target; a
				// primitive, non-reference member leaves the class null.
				if (m_member.MemberType == Model.Type.WAA_REFERENCE) {
					cls = m_member.ReferenceToClass;
					if (cls == null)
						throw new GenericException("Invalid change-context: you need to specify class for void reference");
				}
				if (!m_member.IsPrimitive) cls = m_member.Class;
				m_class = cls;
			}

			public override SelectContext createNewSelectContext(SelectContext selctx) {
				return new MemberSelectContext(m_member, m_class, selctx);
			}

			public override ModelClass getClass() { return m_class; }

			private readonly ModelClass m_class = null;
			private readonly ModelMember m_member = null;

			public override bool Equals(object obj) {
				ChangeToMember other = obj as ChangeToMember;
				return other != null && other.m_member == m_member && other.m_class == m_class;
			}

			public override int GetHashCode() {
				return (m_member.Name + "/" + m_class.Name).GetHashCode();
			}

			private class MemberSelectContext : SelectContext {
				public MemberSelectContext(ModelMember member, ModelClass cls, SelectContext owner) : base(owner) {
					m_cls = cls;
					// Reference members are resolved through the referent table and all other
					// members through the instance table.
					string name = (member.MemberType == Model.Type.WAA_REFERENCE ? "drwifi_referent" : "drwifi_instance");
					m_instTableAlias = m_bctx.Query.addTable(name, "mi");
					// Joins the owner's instance id to this context's object id and limits rows to
					// the class, its derived classes and the given member id.
					m_bctx.Query.addWhere("({0}={1} AND {2}.classId IN ({3}) AND {2}.memberId={4})",
						owner.getIIDSql(),
						getOIDSql(),
						m_instTableAlias,
						m_bctx.getClassAndDerivedIds(cls.Name),
						m_bctx.ReportContext.AppContext.DbModel.getMemberId(member));
					// When the report is limited to monitored devices, the alias of an
					// access-point class is registered in TrickTables.
					if (m_bctx.ReportContext.isOnlyMonitoredDevices()
						&& cls.IsInstanceOfClass("BasicAccessPoint"))
							m_bctx.Query.TrickTables.Add(m_instTableAlias);
				}
			}
		}

		private class ChangeToRelation : Change {
			public ChangeToRelation(ParseContext ctx, string className, string memberName, string toClassName, bool isReverse) {
				ModelMember member = Utils.Model.getMember(ctx.Model.ModelClasses[className], memberName);
				ModelClass toClass = Utils.Model.getClass(ctx.Model, toClassName);
				m_reldef = Utils.CfgRelations.getRelationDefinition(member, toClass);
				m_isReverse = isReverse;
				// In reverse mode the selected class is the member's owning class rather than the
				// target class.
				m_class = m_isReverse ? member.Class : toClass;
			}

			public override SelectContext createNewSelectContext(SelectContext selctx) {
				return new RelationSelectContext(m_reldef, m_class, m_isReverse, selctx);
			}

			public override ModelClass getClass() { return m_class; }

			private bool m_isReverse;
			private ModelClass m_class = null;
			private RelationDefinition m_reldef = null;

			public override bool Equals(object obj) {
				ChangeToRelation other = obj as ChangeToRelation;
				return other != null && other.m_reldef == m_reldef;
			}

			public override int GetHashCode() {
				return (m_reldef.ToClass.Name + "/rel").GetHashCode();
			}

			private class RelationSelectContext : SelectContext {
				/// <summary>
				/// Builds an equality join from paired relation members; FromMembers and ToMembers
				/// are matched by index, so they must be the same length.
				/// </summary>
				public RelationSelectContext(RelationDefinition rdef, ModelClass cls, bool isReverse, SelectContext owner) : base(owner) {
					m_cls = cls;
					m_instTableAlias = m_bctx.Query.addTable("drwifi_instance", "i");
					string join = null;
					// Reverse mode swaps sides: the new instance supplies the From members and the
					// owner supplies the To members. Two pairs yield "a=b AND c=d".
					if (isReverse) {
						for (int i = 0; i < rdef.FromMembers.Count; i++) {
							Str.concat(ref join,
								String.Format("{0}={1}", getMemberSql(rdef.FromMembers[i] as ModelMember), owner.getMemberSql(rdef.ToMembers[i] as ModelMember)),
								" AND ");
						}
					} else {
						for (int i = 0; i < rdef.FromMembers.Count; i++) {
							Str.concat(ref join,
								String.Format("{0}={1}", owner.getMemberSql(rdef.FromMembers[i] as ModelMember), getMemberSql(rdef.ToMembers[i] as ModelMember)),
								" AND ");
						}
					}
					m_bctx.Query.addWhere(join);
				}
			}
		}

		private class ChangeToReferrer : Change {
			/// <summary>
			/// Reads the class and reference attributes; the selected class is the class that holds
			/// the reference.
			/// </summary>
			public ChangeToReferrer(ParseContext ctx, XmlNode toRefNode) {
				string className = ((XmlNode)toRefNode.Attributes["class"]).Value;
				string refName = ((XmlNode)toRefNode.Attributes["reference"]).Value;
				m_cls = Utils.Model.getClass(ctx.Model, className);
				m_ref = Utils.Model.getMember(m_cls, refName);
			}

			public override SelectContext createNewSelectContext(SelectContext selctx) {
				return new ReferrerSelectContext(m_cls, m_ref, selctx);
			}

			public override ModelClass getClass() { return m_cls; }

			private ModelMember m_ref = null;
			private ModelClass m_cls = null;

			public override bool Equals(object obj) {
				ChangeToReferrer other = obj as ChangeToReferrer;
				return other != null && other.m_ref == m_ref;
			}

			public override int GetHashCode() {
				return (m_ref.Name + "/ref").GetHashCode();
			}

			private class ReferrerSelectContext : SelectContext {
				public ReferrerSelectContext(ModelClass cls, ModelMember refMember, SelectContext owner) : base(owner) {
					m_cls = cls;
					string refAlias = m_bctx.Query.addTable("drwifi_referent", "r");
					m_instTableAlias = m_bctx.Query.addTable("drwifi_instance", "i");
					// The referent row must point at the owner's instance, carry the reference's
					// member id and be owned by the newly selected instance.
					m_bctx.Query.addWhere("{0}={1}.[id] AND {1}.[memberId]={2} AND {1}.[ownerId]={3}",
						owner.getIIDSql(), refAlias,
						m_bctx.ReportContext.AppContext.DbModel.getMemberId(refMember),
						getIIDSql());
				}
			}
		}
	}

	/// <summary>
	/// Parsed form of a dataset node, holding table templates in document order and relation
	/// definitions.
	/// </summary>
	public class DatasetTemplate {
		internal DatasetTemplate(ParseContext pctx, XmlNode dsNode) {
			// Only these four element names are read as tables, and a template with none of them
			// is rejected.
			XmlNodeList tableNodes = dsNode.SelectNodes("data-table|method-data-table|group-data-table|historical-data-table");
			if (tableNodes.Count==0) throw new GenericException("Invalid report template - it has no datatables");
			m_tables = new DataTableTemplate[tableNodes.Count];
			for (int i=0; i<tableNodes.Count;i++) {
				switch(string.IsInterned(tableNodes[i].Name)) {
				case ("data-table"):
					m_tables[i] = new SqlDataTableTemplate(pctx, tableNodes[i]); break;
				case ("method-data-table"):
					m_tables[i] = new MethodDataTableTemplate(pctx, tableNodes[i]); break;
				case ("group-data-table"):
					m_tables[i] = new GroupDataTableTemplate(pctx, tableNodes[i]); break;
				case ("historical-data-table"):
					m_tables[i] = new HistoricalDataTableTemplate(pctx, tableNodes[i]); break;
				}
				// Relations are declared inside the detail table's node, so they are collected as
				// each table is read.
				_addRelations(tableNodes[i]);
			}
		}

		/// <summary>
		/// Each call yields an independent dataset; no table is opened until getTable asks for it.
		/// </summary>
		public ReportDataset openDataset(ReportContext rctx) {
			ReportDataset dst = new ReportDataset(rctx);
			for (int i=0; i<m_tables.Length; i++) dst.addTableTemplate(m_tables[i]);
			for (int i=0; i<m_relationTemplates.Count; i++) dst.addRelationTemplate(m_relationTemplates[i] as RelationInfo);

			return dst;
		}

		/// <summary>
		/// Master and detail column names are paired by position. The join attribute always
		/// replaces the inner default when a relation is parsed.
		/// </summary>
		internal class RelationInfo {
			public string masterTableName = null;
			public string detailTableName = null;
			public ArrayList masterColNames = new ArrayList();
			public ArrayList detailColNames = new ArrayList();
			public XS.join_a_values join = XS.join_a_values.inner;
		}

		private DataTableTemplate[] m_tables;
		private ArrayList m_relationTemplates = new ArrayList();

		private void _addRelations(XmlNode dtNode) {
			string detailTableName = ((XmlNode)dtNode.Attributes["name"]).Value;
			foreach (XmlNode node in dtNode.SelectNodes("data-relation")) {
				XmlNodeList colNodes =node.SelectNodes("link-attribute");
				RelationInfo ri = new RelationInfo();
				ri.masterTableName = ((XmlNode)node.Attributes["data-table"]).Value;
				ri.detailTableName = detailTableName;
				// Enum.Parse throws ArgumentException when the join value names no member of the
				// enum.
				ri.join = (XS.join_a_values)Enum.Parse(typeof(XS.join_a_values), ((XmlNode)node.Attributes["join"]).Value);
				foreach (XmlNode cnode in colNodes) {
					ri.detailColNames.Add(((XmlNode)cnode.Attributes["name"]).Value);
					ri.masterColNames.Add(((XmlNode)cnode.Attributes["master"]).Value);
				}
				m_relationTemplates.Add(ri);
				m_relationTemplates.Add(ri);
			}
		}
	}

	/// <summary>
	/// teh dataset!
	/// </summary>
	public class ReportDataset {
		internal ReportDataset(ReportContext ctx) {
			m_rctx = ctx;
		}

		/// <summary>
		/// Hashtable.Add throws ArgumentException when two table templates share a name.
		/// </summary>
		internal void addTableTemplate(DataTableTemplate tt) {
			m_tableTempaltes.Add(tt.TableName, tt);
		}

		/// <summary>
		/// Opens a table on first request and caches it. The table is stored before its relations
		/// are processed, so the recursive getTable calls inside _addRelation find it and stop,
		/// while the other side of each relation is opened in turn.
		/// </summary>
		internal ReportDataTable getTable(string name) {
			if (!m_tables.Contains(name)) {
				// A name with no template raises InvalidTermException.
				if (!m_tableTempaltes.Contains(name)) throw new InvalidTermException("data-table name", name);
				DataTableTemplate tt = m_tableTempaltes[name] as DataTableTemplate;
				m_tables[name] = tt.openTable(m_rctx, this);
				// a relation joins only tables of one DataSet
				m_dataSet.Tables.Add((DataTable)m_tables[name]);
				foreach (DatasetTemplate.RelationInfo ri in m_relationTempaltes) {
					if (ri.masterTableName == name || ri.detailTableName == name) {
						ReportDataRelation rdr = _addRelation(ri);
						// Outer joins keep all rows; the other kinds remove unmatched rows. With
						// master keys {1,2} and detail keys {2,3}, inner keeps 2 on both sides,
						// left keeps master 1 and 2 with detail 2, and right keeps master 2 with
						// details 2 and 3.
						if (rdr.Join != XS.join_a_values.outer) {
							Hashtable ht = new Hashtable();
							ArrayList ar = new ArrayList();
							// Every detail row is compared with every master row column by column
							// using Equals, so the cost grows with the product of the two row
							// counts.
							foreach (DataRow detailRow in rdr.ChildTable.Rows) {
								bool found = false;
								foreach (DataRow masterRow in rdr.ParentTable.Rows) {
									bool ok = true;
									for (int i=0; i<rdr.ParentColumns.Length; i++) {
										if (!masterRow[rdr.ParentColumns[i]].Equals(detailRow[rdr.ChildColumns[i]])) { ok = false; break; }
									}
									// Every master matching the detail row is marked, since
									// master keys may repeat.
									if (ok) { found = true; ht[masterRow] = true; }
								}
								if (!found) ar.Add(detailRow);
							}
							// Master rows never matched by any detail row are candidates for
							// removal.
							ArrayList mar = new ArrayList();
							foreach (DataRow masterRow in rdr.ParentTable.Rows) {
								if (!ht.ContainsKey(masterRow)) mar.Add(masterRow);
							}
							if (rdr.Join != XS.join_a_values.left)
								 foreach (DataRow masterRow in mar) rdr.ParentTable.Rows.Remove(masterRow);
							if (rdr.Join != XS.join_a_values.right)
								foreach (DataRow detailRow in ar) rdr.ChildTable.Rows.Remove(detailRow);
						}
					}
				}
			}
			return m_tables[name] as ReportDataTable;
		}
    
		internal ReportDataRelation getRelation(string name) {
			return m_rels[name] as ReportDataRelation;
		}

		internal void addRelationTemplate(DatasetTemplate.RelationInfo ri) {
			m_relationTempaltes.Add(ri);
		}

		/// <summary>
		/// Returns the cached relation for this master/detail pair, or creates it after making sure
		/// both tables are open.
		/// </summary>
		private ReportDataRelation _addRelation(DatasetTemplate.RelationInfo ri) {
			DataTable child = getTable(ri.detailTableName);
			DataTable parent = getTable(ri.masterTableName);
			// The name "master-detail" is the cache key, so each pair of tables gets at most one
			// relation.
			string relName = ri.masterTableName+"-"+ri.detailTableName;
			
			ReportDataRelation rdr = m_rels[relName] as ReportDataRelation;
			if (rdr==null) {

				DataColumn[] master = new DataColumn[ri.masterColNames.Count];
				int i = 0;
				foreach (string n in ri.masterColNames) {
					master[i] = parent.Columns[n];
					i++;
				}
  
				DataColumn[] details = new DataColumn[ri.detailColNames.Count];
				i = 0;
				foreach (string n in ri.detailColNames) {
					details[i] = child.Columns[n];
					i++;
				}
  
				// The relation is built without constraints, so parent keys need not be unique and
				// unmatched rows are allowed.
				rdr = new ReportDataRelation(relName, master, details, ri.join);
				m_rels.Add(rdr.RelationName, rdr);
			}
			return rdr;
		}

		public Hashtable ActiveTables { get { return m_tables; } }

		private Hashtable m_tables = new Hashtable();
		private DataSet m_dataSet = new DataSet();

		private Hashtable m_tableTempaltes = new Hashtable();
		private Hashtable m_rels = new Hashtable();
		private ArrayList m_relationTempaltes = new ArrayList();
		private ReportContext m_rctx = null;
	}

	/// <summary>
	/// DataRelation that also records how unmatched rows on either side are pruned.
	/// </summary>
	internal class ReportDataRelation : DataRelation {
		public ReportDataRelation(string name, DataColumn[] master, DataColumn[] details, XS.join_a_values join) : base(name, master, details, false) {
			m_join = join;
		}
    
		public XS.join_a_values Join { get { return m_join; } }

		private XS.join_a_values m_join;
	}

	/// <summary>
	/// Template for report table.
	/// </summary>
	internal abstract class DataTableTemplate {
		public abstract ReportDataTable openTable(ReportContext ctx, ReportDataset ds);

		/// <summary>
		/// Reads the required table name and an optional where clause; subclasses call this during
		/// parsing.
		/// </summary>
		protected void _init(ParseContext pctx, XmlNode dtNode) {
			m_name = ((XmlNode)dtNode.Attributes["name"]).Value;
			XmlNode whereNode = dtNode.SelectSingleNode("where");
			if (whereNode != null) m_where = new WhereClause(whereNode, pctx);
		}

		/// <summary>
		/// By default a table needs no step after opening.
		/// </summary>
		public virtual bool needsPostOpen() { return false; }

		/// <summary>
		/// Each attribute's value child is parsed into a named value; the name list in AttrIndex
		/// records declaration order for the columns.
		/// </summary>
		protected void parseAttributes(ParseContext ctx, XmlNode dtNode) {
			XmlNodeList attrs = dtNode.SelectNodes("attribute");
			// create colums
			foreach (XmlNode attrNode in attrs) {
				XmlNode serNode = attrNode.SelectSingleNode("value");
				string name = ((XmlNode)attrNode.Attributes["name"]).Value;
				IValue value = ctx.parseValueNode(serNode);
				m_attrValues.Add(name, value);
				m_attrIndex.Add(name);
			}
		}

		public string TableName { get { return m_name; } }

		protected NamedValuesCollection Attributes { get { return m_attrValues; } }

		protected ArrayList AttrIndex { get { return m_attrIndex; } }

		protected WhereClause Where { get { return m_where; } }

		private string m_name;

		private NamedValuesCollection m_attrValues = new NamedValuesCollection();
		private ArrayList m_attrIndex = new ArrayList();
		private WhereClause m_where;
	}
}
