/*
 * Yields a reliability figure as a double, for calculation only. With a data-table attribute it
 * returns that report table's total reliability; otherwise it asks the calculation context for the
 * reliability of the named attribute. SQL building throws.
 */
using System;
using System.Xml;
using Belronor.WiFiOwl.Model;
using Belronor.WiFiOwl.RepEngine.Dataset;
using Type = System.Type;

namespace Belronor.WiFiOwl.RepEngine.Values
{
    internal class ReliabilityValue : Value
    {
        /// <summary>
        /// Both names are optional; either stays null if its attribute is missing from the node.
        /// </summary>
        private string m_attrname = null;
        private string m_dtname = null;

        public ReliabilityValue(ParseContext ctx, XmlNode attrNode)
            : base(ctx, attrNode)
        {
            if(attrNode.Attributes["attribute"] != null)
            {
                m_attrname = attrNode.Attributes["attribute"].Value;
            }

            if(attrNode.Attributes["data-table"] != null)
            {
                m_dtname = attrNode.Attributes["data-table"].Value;
            }
        }

        protected override Type inner_getType(CalculateContext ctx)
        {
            return typeof(double);
        }

        protected override object inner_getValue(CalculateContext ctx)
        {
            // The data-table attribute wins when both are given; if neither is,
            // getReliabilityValue is called with a null name.
            if(m_dtname != null)
            {
                ReportDataTable table = ctx.ReportContext.DataSet.getTable(m_dtname);
                return table.TotalReliability;
            }

            return ctx.getReliabilityValue(m_attrname);
        }

        protected override string inner_toSql(BuildContext ctx)
        {
            throw new Utils.GenericException("Invalid context: using reliablity in SQL");
        }

        protected override bool inner_isNeedCalculate()
        {
            return true;
        }

        protected override ModelMember inner_getMember(CalculateContext ctx)
        {
            return null;
        }
    }
}
