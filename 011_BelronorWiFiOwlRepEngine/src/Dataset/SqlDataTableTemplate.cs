using System;
using System.Collections;
using System.Data;
using System.Xml;

using Belronor.WiFiOwl.Model;
using Belronor.WiFiOwl.Utils;
using static Belronor.WiFiOwl.Utils.Calc;
using Belronor.WiFiOwl.CommonTools;
using Belronor.WiFiOwl.RepEngine.Values;
using Belronor.WiFiOwl.RepEngine.Templates;
using Belronor.WiFiOwl.RepEngine.Templates.Parameters;

namespace Belronor.WiFiOwl.RepEngine.Dataset {
	internal class SqlDataTableTemplate:DataTableTemplate {
		private ModelClass	m_dtClass;
		private Hashtable	m_htVal2Alias=new Hashtable();
		private bool		m_hasScope=false;

		/// <summary>
		/// constructs DataTableTemplate
		/// </summary>
		public SqlDataTableTemplate(ParseContext pctx, XmlNode dtNode) {
			string className=((XmlNode)dtNode.Attributes["class"]).Value;
			ModelClass dtClass=pctx.Model.ModelClasses[className] as ModelClass;
			if(dtClass==null) {
				throw new GenericException("Invalid class name - '{0}'", className);				
			}
			m_dtClass=dtClass;
			m_hasScope=(dtNode.SelectSingleNode("scope")!=null);

			// The class stays pushed while attributes are parsed so they resolve against this
			// model class.
			pctx.pushClass(m_dtClass);
				_init(pctx, dtNode);

				// standard attributes instanceId & ownerId
				Attributes.Add("instanceId", new ThisValue(pctx, null));
				AttrIndex.Add("instanceId");
				Attributes.Add("ownerId", new OwnerValue(pctx, null));
				AttrIndex.Add("ownerId");

				// attributes of the current template
				parseAttributes(pctx, dtNode);
			pctx.popClass();
		}

		public override ReportDataTable openTable(ReportContext ctx, ReportDataset ds) {
			int ln=Log.writeStartEx(LogLevel.Dbg5, "Open data-table '{0}'(sql)", TableName);

			// create parameters array
			ArrayList pars=new ArrayList();
			ArrayList groupingSubTables=null;

			// get query
			string sql=_buildSql(ds, ctx, ref pars, ref groupingSubTables);

			// query sql server
			object[] sqlParams=new object[pars.Count];
			pars.CopyTo(sqlParams);

			int ln1=Log.writeStartEx(LogLevel.Dbg5, "Querying sql");
			// Query timeout passed as 1200.
			DataTable dt1=ctx.AppContext.Db.executeIntoDataTable(
								1200,
								sql, sqlParams);
			Log.writeOk(ln1, LogLevel.Dbg5, "Querying sql");

			// create output table
			ReportDataTable rt=new ReportDataTable();
			rt.TableName=TableName;
			CalculateContext cctx=new CalculateContext(ds, ctx, rt, groupingSubTables);

			// add columns
			bool hasReliabilityAttrs=false;
			foreach(string name in AttrIndex) {
				IValue value=Attributes[name] as IValue;
				rt.Columns.Add(name, value.getType(cctx));
				if(value.hasReliability()) {
					hasReliabilityAttrs=true;
					rt.Columns.Add(name+"$reliability", typeof(double));
				}
				rt.setAttrMember(name, value.getMember(cctx));
			}

			if(hasReliabilityAttrs) {
				rt.Columns.Add("$reliability", typeof(double));
			}

			// fill output table
			for(int j=0; j<dt1.Rows.Count; j++) {
				cctx.MembersRow=dt1.Rows[j];	// keep the db-row for source members

				// calculate attributes
				DataRow row=rt.NewRow();
				cctx.newAttributesRow(row);

				ISummaryCounter c=Calc.createCounter("avg");

				// Loops over all columns, including "$reliability" ones; those have no attribute,
				// so the lookup yields null and they are skipped.
				for(int k=0; k<rt.Columns.Count; k++) {
					string name=rt.Columns[k].ColumnName;
					IValue value=Attributes[name] as IValue;

					// it is a calculated attribute
					// for value it's needed know it's alias in dt1
					if(value!=null) {
						if(value.hasReliability()) {
							object r=0;
							// The alias is null for values skipped in the select list, such as
							// those needing calculation.
							row[name]=value.getValue(cctx, m_htVal2Alias[value] as string, out r);

							// save value reliability
							row[name+"$reliability"]=r;
							// Row reliability is the average of the per-attribute reliabilities, e.g.
							// 0.5 and 0.25 give 0.375.
							c.addItem(r);
						}
						else {
							row[name]=value.getValue(cctx, m_htVal2Alias[value] as string);
						}
					}
				}

				if(hasReliabilityAttrs) {
					row["$reliability"]=c.getDbValue();
				}

				// the row must satisfy the where clause
				if(Where==null || Where.getValue(cctx)) {
					rt.Rows.Add(row);
				}
			}

			// copy the table-reliability for the entire report and the real period to the ReportContext
			ctx.ReportReliablility=cctx.TotalReliability;
			ctx.RealDateTimePeriod=cctx.TotalRealPeriod;

			dt1.Dispose();

			Log.writeOk(ln, LogLevel.Dbg5, "Open data-table '{0}'(sql)", TableName);
			return rt;
		}

		private string _buildSql(ReportDataset ds, ReportContext rctx, ref ArrayList pars, ref ArrayList groupingSubTables) {
			// clear context
			m_htVal2Alias.Clear();

			// create initial build context
			BuildContext bctx=new BuildContext(ds, rctx, m_dtClass);

			// add the table's where
			if(Where!=null) {
				bctx.Query.addWhere(Where.toSql(bctx));
			}

			// modify where (scope)
			if(m_hasScope) {
				_addScopeWhere(rctx, bctx);
			}

			// build the sql fields
			foreach(IValue value in Attributes.Values) {
				if(	value.isNeedCalculate()) {
					continue;
				}

				string val=value.toSql(bctx);
				if(val==null) {
					// no sql is generated (not to be calculated from db)
					continue;
				}

				// remove the "members" part, expression is like: members.[attribute]
				string baseTableFldName=val.Split('.')[1];
				if(baseTableFldName[0]=='[') {
					baseTableFldName=baseTableFldName.Substring(1, baseTableFldName.Length-2);
				}

				// add the field to the select clause, giving it a unique alias
				string alias=bctx.Query.addField(val, baseTableFldName);

				// save alias of value (for later use)
				m_htVal2Alias.Add(value, alias);
			}

			// create sql
			string sql="SELECT\n\t"+ bctx.Query.getSelect();
			sql+=String.Format("\nFROM\n\t {0}", bctx.Query.getFrom());

			string where=bctx.Query.getWhere();
			if(where!=null && where!=String.Empty) {
				sql+="\nWHERE\n\t"+where;
			}

			sql+=";";

			Log.write(LogLevel.Dbg5, "SQL query:\n{0}", sql);

			// return parameter
			pars=bctx.SqlParameters;
			groupingSubTables=bctx.GroupingSubQueries;

			return sql;
		}

		private void _addScopeWhere(ReportContext rctx, BuildContext bctx) {
			// create where clause
			string scopeWhere=null;
			Scope scope=rctx.ParametersValues.Scope;
			ScopeDef scopeDef=rctx.ReportTemplate.ParametersDefinition.ScopeDef;

			// report without pickup
			if(!scopeDef.HasPickUp) {
				// Without pickup, rows are limited to the instance id equal to the actual owner.
				scopeWhere=String.Format("{0}={1}",
					bctx.SelectContext.getIIDSql(),
					scope.ActualOwner);
			}
			else {
				// with pickup
				string sIIDs=null;
				foreach(int i in scope.ActualItems) {
					Str.concat(ref sIIDs, i.ToString(), ",");
				}

				// An empty item list becomes IN (-1) so the SQL stays valid and matches no rows.
				if(Str.isEmpty(sIIDs)) {
					sIIDs="-1";
				}

				scopeWhere=String.Format("{0} IN ({1})", bctx.SelectContext.getIIDSql(), sIIDs);
			}

			// modify the query where clause
			bctx.Query.addWhere(scopeWhere);
		}
	}
}
