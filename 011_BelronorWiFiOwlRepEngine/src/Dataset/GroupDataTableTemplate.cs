/*
 * Builds a summary table from another table in the same dataset. It sorts the rows, collapses each
 * run of equal grouping values into one output row, and folds every other attribute through its
 * own summary counter. The constructor turns the XML group-attribute nodes into grouping names,
 * counters and sort items. openTable then scans the sorted source once and flushes a row whenever
 * the grouping key changes, resetting the shared counters after each flush.
 */
using System;
using System.Collections;
using System.Data;
using System.Xml;

using Belronor.WiFiOwl.CommonTools;
using Belronor.WiFiOwl.Utils;
using Belronor.WiFiOwl.RepEngine.Values;
using static Belronor.WiFiOwl.Utils.Calc;

namespace Belronor.WiFiOwl.RepEngine.Dataset {
	internal class GroupDataTableTemplate:DataTableTemplate {
		/// <summary>
		/// Renders as "name asc" or "name desc"; openTable joins these with commas into the
		/// DataTable.Select sort clause.
		/// </summary>
		private class SortItem {
			public string	name;
			public bool		isAsc;
			public override string ToString() {
				return name+" "+(isAsc ? "asc" : "desc");
			}
		}

		private ArrayList m_sortItems=new ArrayList();		// ...of SortItem
		private ArrayList m_groupByAttrs=new ArrayList();	// ...of group attributes names
		private Hashtable m_calcAttrs=new Hashtable();		// <attrName,ISummaryCounter>
		private bool m_needsPostOpen=false;
		private string m_dataTableName=null;
		private int m_top=-1;

		public GroupDataTableTemplate(ParseContext ctx, XmlNode dtNode) {
			_init(ctx, dtNode);

			m_needsPostOpen=XmlConvert.ToBoolean(dtNode.Attributes["post-open"].Value);
			m_top=XmlConvert.ToInt32(dtNode.Attributes["top"].Value);
			m_dataTableName=dtNode.Attributes["data-table"].Value;

			foreach(XmlNode attrNode in dtNode.SelectNodes("group-attribute")) {
				// Any action other than "group" names the counter kind passed to
				// Calc.createCounter, and a repeated name throws from Hashtable.Add.
				if(attrNode.Attributes["action"].Value=="group") {
					m_groupByAttrs.Add(attrNode.Attributes["name"].Value);
				}
				else {
					m_calcAttrs.Add(attrNode.Attributes["name"].Value, Calc.createCounter(attrNode.Attributes["action"].Value));
				}

				// Grouping attributes are always added to the sort so that equal keys sit next to
				// each other; a sort of "none" on them still sorts ascending, since only "desc"
				// gives descending.
				if(attrNode.Attributes["sort"].Value!="none"
					|| attrNode.Attributes["action"].Value=="group") {
					SortItem sortItem=new SortItem();
					sortItem.name=attrNode.Attributes["name"].Value;
					sortItem.isAsc=(attrNode.Attributes["sort"].Value!="desc");
					m_sortItems.Add(sortItem);
				}
			}
		}

		public override ReportDataTable openTable(ReportContext ctx, ReportDataset ds) {
			int ln=Log.writeStartEx(LogLevel.Dbg5, "Open data-table '{0}'(group)", TableName);

			ReportDataTable srcTable=ds.getTable(m_dataTableName);

			// create result table
			ReportDataTable rt=new ReportDataTable();
			rt.TableName=TableName;

			// add grouping fields
			foreach(string s in m_groupByAttrs) {
				rt.Columns.Add(s, srcTable.Columns[s].DataType);
				rt.setAttrMember(s, srcTable.getAttrMember(s));
			}

			// add calculation fields
			foreach(string s in m_calcAttrs.Keys) {
				rt.Columns.Add(s, srcTable.Columns[s].DataType);
				rt.setAttrMember(s, srcTable.getAttrMember(s));
			}

			// add count field
			rt.Columns.Add("count", typeof(int));

			// sort
			string sortClause=null;
			foreach(SortItem sortItem in m_sortItems) {
				Str.concat(ref sortClause, sortItem.ToString(), ",");
			}

			DataRow[] rows=srcTable.Select(null, sortClause);
			// An empty source gives a table with all its columns but no rows.
			if(rows.Length==0) {
				return rt;
			}

			DataRow lastRow=rows[0];
			int count=0;

			// Example: sorted keys A, A, B. Rows 0 and 1 match A, giving count 2. Row 2 differs,
			// so A is flushed with count 2, lastRow becomes B and k-- revisits row 2, which now
			// matches and, as the last row, flushes B with count 1.
			for(int k=0; k<rows.Length; k++) {
				// check equal with left row
				bool isEqual=true;
				for(int j=0; isEqual&&j<m_groupByAttrs.Count; j++) {
					isEqual=rows[k][m_groupByAttrs[j] as string].Equals(
								lastRow[m_groupByAttrs[j] as string]);
				}

				if(isEqual) {
					count++;

					// calculate items
					foreach(string q in m_calcAttrs.Keys) {
						ISummaryCounter c=m_calcAttrs[q] as ISummaryCounter;
						c.addItem(rows[k][q]);
					}
				}

				if(!isEqual || k==rows.Length-1) {
					// flush row
					DataRow row=rt.NewRow();
					foreach(string q in m_groupByAttrs) {
						row[q]=lastRow[q];
					}

					foreach(string q in m_calcAttrs.Keys) {
						ISummaryCounter c=m_calcAttrs[q] as ISummaryCounter;
						row[q]=c.getDbValue();
						c.reset();
					}

					row["count"]=count;
					count=0;
					rt.Rows.Add(row);

					// next row
					if(rt.Rows.Count==m_top) {
						break;
					}

					lastRow=rows[k];
					if(!isEqual) {
						k--;
					}
				}
			}

			Log.writeOk(ln, LogLevel.Dbg5, "Open data-table '{0}'(group)", TableName);
			return rt;
		}

		public override bool needsPostOpen() {
			return m_needsPostOpen;
		}
	}
}
