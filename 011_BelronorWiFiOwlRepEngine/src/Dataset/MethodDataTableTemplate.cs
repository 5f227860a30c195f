/*
 * Fills a report table from one model-method call. The evaluated parameters, the method name, the
 * scope items and the accuracy go into a hashtable, and the method returns a DataTable and may
 * write "reliability" and "realPeriod" back into that hashtable. The method's columns are copied
 * first, then each template attribute is computed per row with the method row as input. Rows
 * failing the Where condition are dropped, and the reliability totals are stored on the report
 * context.
 */
using System;
using System.Collections;
using System.Data;
using Belronor.WiFiOwl.Config;
using Belronor.WiFiOwl.DataReceiver;
using Belronor.WiFiOwl.RepEngine.Templates;
using Belronor.WiFiOwl.Utils;
using Belronor.WiFiOwl.CommonTools;
using Belronor.WiFiOwl.RepEngine.Layout;
using Belronor.WiFiOwl.RepEngine.Values;
using Belronor.WiFiOwl.RepEngine.Functions;
using XmlNode = System.Xml.XmlNode;
namespace Belronor.WiFiOwl.RepEngine.Dataset {
	//----------------------------------------------------------------------------------------
	internal class MethodDataTableTemplate : DataTableTemplate {

		private Values.NamedValuesCollection m_pars = new Values.NamedValuesCollection();
		private string m_methodName = null;

		//------------------------------------------------------------------
		public MethodDataTableTemplate(ParseContext ctx, XmlNode dtNode) {
			_init(ctx, dtNode);
			m_methodName = dtNode.Attributes["method-name"].Value;
			parseAttributes(ctx, dtNode);
			foreach(XmlNode parNode in dtNode.SelectNodes("with-parameter")) {
				m_pars.Add(parNode.Attributes["name"].Value, ctx.parseValueNode(parNode.SelectSingleNode("value")));
			}			
		}

		//------------------------------------------------------------------
		public override ReportDataTable openTable(ReportContext ctx, ReportDataset ds) {
			int log_start = Log.writeStartEx(LogLevel.Debug3, "Open data-table '{0}'(method)", TableName);
			CalculateContext calcCtx = new CalculateContext(ds, ctx, null);

			Hashtable ht = m_pars.getObjectsHashtable(calcCtx);
			// Indexer assignment overwrites any parameter with the same name instead of throwing.
			ht["type"] = m_methodName;
			ht["scopeItems"] = ctx.ParametersValues.Scope.ItemsForMethodCall;
			ht["_acuracy"] = ctx.getParameterValue("acuracy");
			System.Data.DataTable methodRows = ctx.AppContext.ModelMethods.value(ctx.AppContext, ht) as System.Data.DataTable;
			ReportDataTable totalRows = new ReportDataTable();
			
			CalculateContext tableCalcCtx = new CalculateContext(ds, ctx, totalRows);
			// The method may write the reliability into the same hashtable. It must be a boxed
			// double for the cast to succeed.
			if (ht["reliability"] != null) {
				double tableReliability = (double)ht["reliability"];
				tableCalcCtx.addReliabilityItem(tableReliability, ht["realPeriod"] as DateTimePeriod);
				totalRows.m_totalRel = tableReliability;
			}
	
			totalRows.TableName = TableName;
			// The method columns come first and in their original order. The copy loop below
			// relies on the first methodRows.Columns.Count columns being exactly these.
			for(int c = 0; c< methodRows.Columns.Count; c++) {
				DataColumn methodRows_c = methodRows.Columns[c];
				totalRows.Columns.Add(methodRows_c.ColumnName, methodRows_c.DataType);
			}
			foreach(string attrName in AttrIndex) {
				IValue attr = Attributes[attrName];
				totalRows.Columns.Add(attrName, attr.getType(tableCalcCtx));
				totalRows.setAttrMember(attrName, attr.getMember(tableCalcCtx));
			}
			for(int r = 0; r < methodRows.Rows.Count; r++) {
				// MembersRow is set before the attributes are evaluated, so attribute values can
				// read the current method row.
				tableCalcCtx.MembersRow = methodRows.Rows[r];

				DataRow newRow = totalRows.NewRow();
				tableCalcCtx.newAttributesRow(newRow);
				int c = 0;
				for(; c < methodRows.Columns.Count; c++) {
					string columnName = totalRows.Columns[c].ColumnName;
					newRow[columnName] = tableCalcCtx.MembersRow[columnName];
				}
				for(; c < totalRows.Columns.Count; c++) {
					string columnName = totalRows.Columns[c].ColumnName;
					IValue attr = Attributes[columnName];
					newRow[columnName] = attr.getValue(tableCalcCtx);
				}
				// Rows that fail Where are built and evaluated but never added.
				if(this.Where == null || this.Where.getValue(tableCalcCtx)) {
					totalRows.Rows.Add(newRow);
				}
			}
			ctx.ReportReliablility = tableCalcCtx.TotalReliability;
			ctx.RealDateTimePeriod = tableCalcCtx.TotalRealPeriod;
			// The method's table is disposed only after all of its rows have been copied.
			methodRows.Dispose();
			Log.writeOk(log_start, LogLevel.Debug3, "Open data-table '{0}'(method)", TableName);
			return totalRows;
		}

	}
}
