using System.Collections;
using System.Xml;
using Belronor.WiFiOwl.RepEngine.Dataset;

namespace Belronor.WiFiOwl.RepEngine.Values
{
    /// <summary>
    /// A collection of named values
    /// </summary>
    internal class NamedValuesCollection : Hashtable
    {
        public NamedValuesCollection()
        {
        }

        /// <summary>
        /// Each with-parameter needs a name attribute and a value child; a duplicate name throws
        /// from Hashtable.Add.
        /// </summary>
        public NamedValuesCollection(ParseContext ctx, XmlNode node)
        {
            foreach (XmlNode e in node.SelectNodes("with-parameter"))
                Add(e.Attributes["name"].Value, ctx.parseValueNode(e.SelectSingleNode("value")));
        }

        /// <summary>
        /// Default indexer (we add type cast and set access methods)
        /// </summary>
        public new IValue this[object key]
        {
            // Returns null rather than throwing when the stored entry is not an IValue.
            get
            {
                return base[key] as IValue;
            }
            set
            {
                base[key] = value;
            }
        }

        /// <summary>
        /// Calculates all values in the hashtable and returns a hashtable with calculated
        /// values (not expression).
        /// </summary>
        public Hashtable getObjectsHashtable(CalculateContext ctx)
        {            
            // Every value is recalculated on each call; no result is cached.
            Hashtable objs = new Hashtable();
            foreach(string key in this.Keys)
                objs.Add(key, this[key].getValue(ctx));            
            return objs;
        }
    }
}
