/*
 * Represents a model member resolved at parse time, optionally reached through change-context
 * elements that switch the class being queried. SQL building temporarily moves the select context
 * along the same chain, emits the member's column expression and restores the context. Parameter
 * members instead join their measurement table and can be limited to a time period. Calculation
 * reads the value back from the members row by name or alias.
 */
using System;
using System.Xml;

using Belronor.WiFiOwl.Model;
using Belronor.WiFiOwl.Utils;
using Belronor.WiFiOwl.RepEngine.Dataset;
using System.Collections;
using Type = System.Type;

namespace Belronor.WiFiOwl.RepEngine.Values
{
	internal class MemberValue : Value
	{
		private ModelMember m_member;
		private string m_name;

        /// <summary>
        /// Holds the ChangeContext entries in document order; SQL building replays them in this
        /// order.
        /// </summary>
        private ArrayList m_changeCtxList = new ArrayList();

		public MemberValue(ParseContext ctx, XmlNode node) : base(ctx, node)
		{
			m_name = node.Attributes["name"].Value;

            foreach(XmlNode chNode in node.SelectNodes("change-context"))
            {
                ChangeContext ch = new ChangeContext(ctx, chNode);
                m_changeCtxList.Add(ch);
                ctx.pushClass(ch.Class);
            }

			// The lookup runs while the change-context classes are pushed, and afterwards the same
			// number of classes is popped, so the parse context's class stack is left as it was.
			m_member = ctx.CurrentClass.AllMembers[m_name];
			if( m_member == null )
				throw new InvalidTermException( "member", ctx.CurrentClass.Name + "." + m_name );

            for (int i = 0; i < m_changeCtxList.Count; i++)
                ctx.popClass();
        }
		
		public bool hasReliablity()
		{
			return true;
		}

		protected override Type inner_getType(Belronor.WiFiOwl.RepEngine.Dataset.CalculateContext ctx)
		{
			return Types.string2type(Utils.Model.baseType2string( m_member ));
		}

		protected override bool inner_isNeedCalculate()
		{
			return false;
		}

		protected override object inner_getValue(CalculateContext ctx, string alias)
		{
			return ctx.MembersRow[alias];
		}

		protected override object inner_getValue(CalculateContext cctx)
		{
			return cctx.MembersRow[ m_name ];
		}

        protected override string inner_toSql(BuildContext ctx)
		{
            SelectContext oldCtx = ctx.SelectContext;
			// change context
            foreach(ChangeContext cCtx in m_changeCtxList)
            {
                ctx.SelectContext = ctx.SelectContext.changeTo(cCtx);
            }

            string memberSql = ctx.SelectContext.getMemberSql(m_member);
            ctx.SelectContext = oldCtx;
			return memberSql;
		}
        protected override string inner_toSql(BuildContext ctx, DateTimePeriod period)
		{
			// Only parameter members are read from a measurement table. Any other member throws
			// when a period is given and otherwise uses the plain column SQL.
			if( m_member.DefinitionType != MemberDefinitionType.parameter )
			{
				if( period != null )
					throw new InvalidTermException("using of non-collectable member in grouping with period", m_member.Name);
				else
					return inner_toSql(ctx);
			}

            SelectContext oldCtx = ctx.SelectContext;
			// change context
            foreach(ChangeContext cCtx in m_changeCtxList)
			{
				ctx.SelectContext = ctx.SelectContext.changeTo(cCtx);
			}

            // The measurement table is added with alias prefix "v" and tied to the current
            // instance id and the member's database id; the returned SQL is that alias's value
            // column.
            string aliasV = ctx.Query.addTable(Utils.Model.getTableForMeasurement(m_member), "v");
            ctx.Query.addWhere("{0}={1}.[instanceId] AND {1}.[attributeId]={2}",
                ctx.SelectContext.getIIDSql(), aliasV, ctx.ReportContext.AppContext.DbModel.getMemberId(m_member));

            if (period != null)
            {
                int pId1 = ctx.addSqlParameter(period.Start);
                int pId2 = ctx.addSqlParameter(period.End);

                ctx.Query.addWhere("{0}.[timestamp] BETWEEN @{1} AND @{2}",
                    aliasV, pId1, pId2);
            }
            
			// end change context
            string sql = aliasV + ".[value]";
            ctx.SelectContext = oldCtx;
			return sql;
		}

        protected override ModelMember inner_getMember(CalculateContext ctx)
		{
			return m_member;
		}
	}
}
