/*
 * Computes an aggregate over related instances as a separate grouped subquery, not as a column of
 * the outer select. Parsing pushes each change-context class so the value, where and period
 * expressions resolve against the aggregated class, then pops them again. inner_toSql must run
 * before inner_getValue: it adds the outer row's iid as a field, builds the subquery with one
 * parameter for that iid, and registers it with the outer select context. At calculation time that
 * parameter is set to the current row's iid and the subquery returns the aggregate.
 */
using System;
using System.Data;
using System.Xml;
using System.Collections;
using Belronor.WiFiOwl.Model;
using Belronor.WiFiOwl.RepEngine.Dataset;
using Belronor.WiFiOwl.RepEngine.Where;
using Belronor.WiFiOwl.Utils;
using SummaryType = Belronor.WiFiOwl.Utils.Calc.SummaryType;
using Type = System.Type;

namespace Belronor.WiFiOwl.RepEngine.Values
{
    /// <summary>
    /// Implements an external SELECT aggregate function (eg "group sum of bla bla")
    /// </summary>
    internal class GroupingValueEx : Value, IValue
    {		
        private GroupingSubQuery m_query;
        private string m_alias;
        private ModelClass m_cls;
        private object[] m_pars;
        private SummaryType m_type;

        private WhereClause m_where;
        private IValue m_value;
        private IValue m_period;
        
        private SummaryType typeFromString(string type)
        {
            // Matching is case-sensitive, so "Sum" throws InvalidTermException.
            switch (type)
            {
                case "avg":
                    return SummaryType.avg;
                case "sum":
                    return SummaryType.sum;
                case "count":
                    return SummaryType.count;
                case "max":
                    return SummaryType.max;
                case "min":
                    return SummaryType.min;
            }

            throw new InvalidTermException("grouping function", type);
        }

        private string getGroupFunction(SummaryType type)
        {
            switch (type)
            {
                case SummaryType.avg:
                    return "AVG";
                case SummaryType.sum:
                    return "SUM";
                case SummaryType.count:
                    return "COUNT";
                case SummaryType.max:
                    return "MAX";
                case SummaryType.min:
                    return "MIN";
                default:
                    throw new InvalidTermException("grouping function", type.ToString());
            }
        }
        private ArrayList m_groupChangeCtxList = new ArrayList();

        #region parsing

        public GroupingValueEx(ParseContext ctx, XmlNode grNode)
            : base(ctx, grNode)
        {
            m_cls = ctx.CurrentClass;
            m_type = typeFromString(grNode.Attributes["type"].Value);
            // Paired with restoreContext at the end of the constructor.
            changeContext(ctx);
            
            foreach (XmlNode e in grNode.SelectNodes("change-context"))
            {
                ChangeContext cc = new ChangeContext(ctx, e);
                m_groupChangeCtxList.Add(cc);
                // Each pushed class is popped once by the loop below, so pushes and pops balance.
                ctx.pushClass(cc.Class);
            }
			
            XmlNode valExpr = grNode.SelectSingleNode("value");
            m_value = ctx.parseValueNode(valExpr);
            
            XmlNode whereNode = grNode.SelectSingleNode("where");
            if (whereNode != null)
                m_where = new WhereClause(whereNode, ctx);
            
            // Only the value element inside period is parsed; it is evaluated later in
            // inner_toSql.
            XmlNode periodNode = grNode.SelectSingleNode("period/value");
            if (periodNode != null)
                m_period = ctx.parseValueNode(periodNode);
            
            for(int i = 0; i < m_groupChangeCtxList.Count; ++i)
                ctx.popClass();
            restoreContext(ctx);        
        }
		
        #endregion
    	
        #region calculation
        protected override Type inner_getType(CalculateContext ctx)
        {
            return Belronor.WiFiOwl.Utils.Calc.createCounter(m_type).getResultType(m_value.getType(ctx));
        }
    	
        protected override object inner_getValue(CalculateContext ctx)
        {
            // Slot 0 is the parameter added by addSqlParameter(0) in inner_toSql; it is
            // overwritten for each row with that row's iid, read through m_alias. Before
            // inner_toSql has run, m_pars is null.
            m_pars[0] = ctx.getThisValue(null, m_alias);		
            return m_query.getValue(m_type, ctx.ReportContext.AppContext.Cfg.Db, m_pars);
        }

        protected override string inner_toSql(BuildContext outerBldCtx)
        {
            // The outer query selects the iid so every row can later feed the subquery; the
            // returned alias is kept for inner_getValue.
            m_alias = outerBldCtx.Query.addField(outerBldCtx.SelectContext.getIIDSql(), "iid");

            SelectContext outerSelCtx = outerBldCtx.SelectContext;
            
            BuildContext bldCtx = new BuildContext(outerBldCtx.CalculateContext.DataSet, outerBldCtx.ReportContext, m_cls);
            // Restricts the subquery to one instance of m_cls through parameter 0, whose value is
            // replaced per row in inner_getValue.
            bldCtx.Query.addWhere(bldCtx.SelectContext.getIIDSql() + "=@" + bldCtx.addSqlParameter(0));
            
            // Change contexts are applied in parse order, moving the select from m_cls to the
            // aggregated class.
            foreach (ChangeContext cc in m_groupChangeCtxList)
                bldCtx.SelectContext = bldCtx.SelectContext.changeTo(cc);
            
            // The period is evaluated once at build time and must be a DateTimePeriod, otherwise
            // the cast throws.
            string valExpr = m_value.toSql(bldCtx, m_period != null ? (DateTimePeriod)m_period.getValue(bldCtx.CalculateContext) : null);
            if (m_where != null)
                bldCtx.Query.addWhere(m_where.toSql(bldCtx));
            
            BuildContext.SelectQuery q = bldCtx.popSelectQuery();
            // The text has no select list; the aggregate expression valExpr is passed separately
            // to addGroupingSubQuery together with the where and group-by parts.
            string sql = " from " + q.getFrom();
            Str.concat(ref sql, q.getWhere(), " where ");
            Str.concat(ref sql, bldCtx.SelectContext.getIIDSql(), " group by ");
            sql += ";";
            
            m_pars = (object[])bldCtx.SqlParameters.ToArray(typeof(object));
            m_query = outerSelCtx.addGroupingSubQuery(m_type, sql, valExpr, m_pars);
            
            // Null is returned because the value is not a column of the outer query; it is fetched
            // through m_query in inner_getValue.
            return null;
        }        

        protected override bool inner_isNeedCalculate()
        {
            return m_value.isNeedCalculate();
        }

        protected override Belronor.WiFiOwl.Model.ModelMember inner_getMember(Belronor.WiFiOwl.RepEngine.Dataset.CalculateContext ctx)
        {
            return m_value.getMember(ctx);
        }


        #endregion


    }
}
