/*
 * Yields the class name of a configured instance as a string. An inner ThisValue built on the same
 * node supplies the instance id at calculation time, and the configuration resolves that id to an
 * instance. The value exists only for calculation, so SQL building throws.
 */
using System;
using System.Xml;

using Belronor.WiFiOwl.RepEngine.Dataset;
using Belronor.WiFiOwl.Model;
using Type = System.Type;

namespace Belronor.WiFiOwl.RepEngine.Values
{
    internal class ClassNameValue : Value
    {
        private IValue m_value;
        
        public ClassNameValue(ParseContext ctx, XmlNode node)
            : base(ctx, node)
        {
            m_value = new ThisValue(ctx, node);
        }

        protected override ModelMember inner_getMember(CalculateContext ctx)
        {
            return null;
        }

        protected override Type inner_getType(CalculateContext ctx)
        {
            return typeof(string);
        }

        protected override object inner_getValue(CalculateContext cctx)
        {
            // The cast unboxes, so the inner value must produce a boxed int.
            int instId = (int)m_value.getValue(cctx);

            Config.ICfgContext ctx = cctx.getAppCtx();
            Config.Instance inst = ctx.Cfg.getInstance(ctx, instId);

            return inst.Class.Name;
        }

        protected override string inner_toSql(BuildContext ctx)
        {
            throw new InvalidTermException("toSql", "class-name value");
        }

        protected override bool inner_isNeedCalculate()
        {
            return true;
        }
    }
}
