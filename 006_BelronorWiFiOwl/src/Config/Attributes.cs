/*
 * Keeps the configured values of one model-class instance in a Hashtable keyed by ModelMember,
 * with an Attribute as each entry. Values come in from an instance XML document through init, from
 * a database row through the SqlDataReader constructor, or one at a time through setValue and
 * setValues; protected members are decrypted on the way in and encrypted on the way out. The same
 * table is written back as XML by serializeToXml and buildXmlDocument, or as SQL SET and WHERE
 * fragments whose numbered parameters are appended to a list the caller passes in. compareUniques
 * and willBeUpdatedWith compare two instances, and checkValid enforces required members.
 */
using System;
using System.Collections;
using System.Xml;
using System.Data.SqlTypes;
using System.Data.SqlClient;
using System.Xml.XPath;
using System.IO;
using System.Text;
using System.Web;
using System.Globalization;
using System.Diagnostics;

using Belronor.WiFiOwl.Utils;
using Belronor.WiFiOwl.Model;
using Belronor.WiFiOwl.CommonTools;

using Type = Belronor.WiFiOwl.Model.Type;

namespace Belronor.WiFiOwl.Config
{
    /// <summary>
    /// Thrown by checkValid; the message names the member by its Title.
    /// </summary>
    internal class RequiredMemberIsEmptyException : GenericException
    {
        public RequiredMemberIsEmptyException (ModelMember member) : base ("Required value for member '{0}' is empty", member.Title)
        {
        }
    }

	/// <summary>
	/// Contains all attributes of some instance of class (that are hash-entries) stored in reference row.
    /// All values comes from attribute node in the instance XML document.
	/// </summary>
    public class Attributes : Hashtable
    {
        /// <summary>
        /// Element names for the wrapper and for the rowversion entry that comes before the
        /// attribute elements in the XML form.
        /// </summary>
        public class XS
        {
            public const string element = "attributes";
            public const string rowversion_e = "rowversion";
        }

        /// <summary>
        /// Null marks an instance that has no stored row version; checkValid picks its rules by
        /// this, and serializeToXml writes a rowversion element only when it is set.
        /// </summary>
        internal string m_rowversion = null;
        internal ModelClass m_class = null;

        public Attributes (ModelClass _class)
        {
            m_class = _class;
        }

        public Attributes (ModelClass _class, string rowversion)
        {
            m_class = _class;
            m_rowversion = rowversion;
        }

        /// <summary>
        /// Builds this object with data from instance XML data.
        /// </summary>
        public Attributes (ModelProduct model, XmlNode instNode)
        {
            // The class is looked up by the instance node's class attribute, and the node itself
            // is then read as the container of the attribute elements.
            m_class = model.ModelClasses[((XmlNode)instNode.Attributes["class"]).Value];
            init(instNode.CreateNavigator());
        }

        public Attributes (ModelClass cls, XPathNavigator inav)
        {
            m_class = cls;
            init(inav);
        }

        /// <summary>
        /// Builds object with data from current database row.
        /// </summary>
        public Attributes (ModelClass _class, SqlDataReader reader)
        {
            m_class = _class;

            // The row must carry a rowversion column plus one column per configurable member,
            // looked up by member name; GetOrdinal throws if any of them is missing.
            SqlBinary rowv = reader.GetSqlBinary(reader.GetOrdinal("rowversion"));
            m_rowversion = Str.timestamp2string(rowv);
            
            foreach (ModelMember member in Class.AllMembers)
            {
                if (Utils.Model.isCfgAttribute(member))
                {
                    Attribute att = null;

                    int num = reader.GetOrdinal(member.Name);
                    
                    if (member.IsArray)
                    {
                        // A NULL column gives an empty list rather than no attribute, so a row
                        // produces an entry for every configurable member.
                        ArrayList values = new ArrayList();
                        
                        if (!reader.IsDBNull(num))
                            values = vectorValuesFromStoredXml(member, reader.GetString(num));
                        
                        att = new Attribute(member, values);
                    }
                    else
                    {
                        string value = null;
                                                	
                        if (!reader.IsDBNull(num))
                        {
                            // Invariant culture keeps the text parseable by the invariant-culture
                            // checks in Attribute, e.g. a double 1.5 becomes "1.5" whatever the
                            // server culture.
                            value = Convert.ToString(reader.GetValue(num), CultureInfo.InvariantCulture);

                            if (member.IsStorageProtected)
                                value = SimpleCipher.Instance.decrypt(value);
                        }
                        
                        // A NULL column still adds an attribute with a null value, unlike init,
                        // which adds nothing for a missing element.
                        att = new Attribute(member, value);
                    }

                    Add(att);
                }
            }
        }

        private void init(XPathNavigator inav)
        {
            // Given a whole document, steps down to its root element, which is the layout
            // buildXmlDocument produces.
            if (inav.NodeType == XPathNodeType.Root)
                inav.MoveToFirstChild();    // this will be in <atributes> element

            foreach (ModelMember member in Class.AllMembers)
            {
                if (Utils.Model.isCfgAttribute(member))
                {
                    string path = string.Format(   "{0}[@{1}='{2}']/{3}", 
                                                    Attribute.XS.element, Attribute.XS.name_a, 
                                                    member.Name, Attribute.XS.element_e);
                    
                    if (member.IsArray)
                    {
                        XPathNodeIterator nodeIt = inav.Select(path);
                        
                        // A vector with no element nodes adds no entry at all, so isNull reports
                        // it as empty.
                        if (nodeIt.Count > 0)
                        {
                            ArrayList values = new ArrayList();
                                                
                            while (nodeIt.MoveNext())
                            {
                                // The Value of an element node is its decoded text content.
                                string value = nodeIt.Current.Value;

                                if (member.IsStorageProtected)
                                    value = SimpleCipher.Instance.decrypt(value);

                                values.Add(value);
                            }

                            Add(new Attribute(member, values));
                        }
                    }
                    else
                    {
                        XPathNodeIterator nodeIt = inav.Select(path);
                        
                        // Only the first matching element is used for a scalar; any duplicates
                        // after it are ignored.
                        if (nodeIt.MoveNext())
                        {
                            string value = nodeIt.Current.Value;

                            if (member.IsStorageProtected)
                                value = SimpleCipher.Instance.decrypt(value);

                            Add(new Attribute(member, value));
                        }
                    }
                }
            }
        }
        
        public bool IsEmpty
        {
            get {return (Count == 0);}
        }
        
        /// <summary>
        /// Builds a display label from Class.DisplayAsMembers, joining the parts through Str.concat
        /// with "-" as the separator argument; a part with a format string is skipped when its
        /// value is null or empty. If the class defines display members but none of them produced
        /// text, the label is "(unknown)"; if it defines none, result stays null and null is
        /// returned.
        /// </summary>
        public string DisplayAs
        {
            get
            {
                string result = null;

                foreach (ModelClass.descriptionItem item in Class.DisplayAsMembers)
                {
                    if (this[item.member] != null)
                    {
                        if (item.format == null)
                        {
                            result = Str.concat(result, this[item.member].Value, "-");
                        }
                        else
                        {
                            string val = this[item.memberName].Value;
                            if (val != null && string.Empty != val)
                                result = Str.concat(result, string.Format(item.format, val), "-");
                        }
                    }
                }

                if (!Str.isEmpty(result) || Class.DisplayAsMembers.Count == 0)
                    return result;

                return "(unknown)";
            }
        }

        /// <summary>
        /// Joins the DescriptionMembers values with an empty separator, applying each item's format
        /// when one is given, and falls back to the class name when nothing was produced, e.g. when
        /// every described member is absent.
        /// </summary>
        public string Description
        {
            get
            {
                string result = null;

                foreach (ModelClass.descriptionItem item in Class.DescriptionMembers)
                {
                    string format = item.format;
                    string memberName = item.memberName;
            
                    if (this[memberName] != null)
                    {
					    string val = this[memberName].Value;
                        if (format == null)
                        {
                            result = Str.concat(result, val, string.Empty);
                        }
                        else if (val != null && string.Empty != val)
                            result = Str.concat(result, string.Format(format, val), string.Empty);
                    }
                }

                if (result != null)
                    if (result.Length != 0)
                        return result;
                return Class.Name;
            }
        }

        public string Rowversion
        {
            get {return m_rowversion;}
        }

        public ModelClass Class
        {
            get {return m_class;}
        }

        internal string buildSqlSetClause (ArrayList pars)
        {
            string sqlsc = null;

            foreach (ModelMember memb in this.Keys)
            {
                Attribute att = this[memb];

                if (!memb.IsArray)
                {
                    if (att.Value != null) 
                    {
                        // The placeholder is formatted before the Add below; reversing the two
                        // would shift every parameter number by one.
                        Str.concat(ref sqlsc, string.Format("[{0}]=@{1}", memb.Name, (int)pars.Count), ", ");
                        
                        // Each value is converted to a typed parameter by its base type, e.g.
                        // boolean "1" becomes Int16 1 and dateTime text is parsed with the
                        // invariant culture.
                        switch (Utils.Model.getBaseType(memb))
                        {
                            case Type.@string:
                                // Strings pass through Configuration._removeNonXml before
                                // encryption, the same step the vector branch applies to each
                                // item.
                                if (memb.IsStorageProtected)
                                    pars.Add(SimpleCipher.Instance.encrypt(Configuration._removeNonXml(att.Value)));
                                else
                                    pars.Add(Configuration._removeNonXml(att.Value));
                                break;
                            case Type.boolean:
                                pars.Add(Convert.ToInt16(att.Value));
                                break;
                            case Type.dateTime:
                                pars.Add(Convert.ToDateTime(att.Value, CultureInfo.InvariantCulture));
                                break;
                            case Type.int32:
                                pars.Add(Convert.ToInt32(att.Value));
                                break;
                            case Type.UInt8:
                                pars.Add(Convert.ToByte(att.Value));
                                break;
                            case Type.int16:
                                pars.Add(Convert.ToInt16(att.Value));
                                break;
                            case Type.int64:
                                pars.Add(Convert.ToInt64(att.Value));
                                break;
                            case Type.dbl:
                                pars.Add(Convert.ToDouble(att.Value, CultureInfo.InvariantCulture));
                                break;
                            default:
                                throw new GenericException("Unknown primitive type {0}", memb.MemberTypeToString);
                        }
                    }
                    else
                    {
                        // A null scalar is written as a literal NULL with no parameter, so pars
                        // does not grow.
                        Str.concat(ref sqlsc, string.Format("[{0}]=NULL", memb.Name), ", ");
                    }
                }
                else
                {
                    // A null or empty vector is written as NULL; otherwise all items go into one
                    // string parameter made of concatenated element tags.
                    if (att.Values != null && att.Values.Count > 0)
                    {
                        string str = null;
                        foreach (string s in att.Values)
                        {
                            string res = Configuration._removeNonXml(s);
                            if (memb.IsStorageProtected)
                                res = SimpleCipher.Instance.encrypt(res);
                            // Each item is HTML-encoded inside an element tag.
                            // vectorValuesFromStoredXml reads InnerText, which undoes the
                            // encoding. Example: "a<b" is stored as "<element>a&lt;b</element>".
                            str += string.Format("<element>{0}</element>", HttpUtility.HtmlEncode(res));
                        }
                        Str.concat(ref sqlsc, string.Format("[{0}]=@{1}", memb.Name, (int)pars.Count), ", ");
                        pars.Add(str);
                    }
                    else
                    {
                        Str.concat(ref sqlsc, string.Format("[{0}]=NULL", memb.Name), ", ");
                    }
                }
            }

            return sqlsc;
        }

        internal string buildSqlWhereClause (ArrayList pars)
        {
            string sqlsc = null;

            foreach (ModelMember memb in this.Keys)
            {
                Attribute att = this[memb];

                if (!memb.IsArray)
                {
                    if (att.Value != null) 
                    {
                        Str.concat(ref sqlsc, string.Format("[{0}]=@{1}", memb.Name, (int)pars.Count), " AND ");
                        
                        switch (Utils.Model.getBaseType(memb))
                        {
                            case Type.@string:
                                if (memb.IsStorageProtected)
                                    pars.Add(SimpleCipher.Instance.encrypt(Configuration._removeNonXml(att.Value)));
                                else
                                    pars.Add(Configuration._removeNonXml(att.Value));
                                break;
                            case Type.boolean:
                                pars.Add(Convert.ToInt16(att.Value));
                                break;
                            case Type.dateTime:
                                // Dates here go through Convert2.str2datetime rather than
                                // Convert.ToDateTime.
                                pars.Add(Convert2.str2datetime(att.Value));
                                break;
                            case Type.int32:
                                pars.Add(Convert.ToInt32(att.Value));
                                break;
                            case Type.dbl:
                                pars.Add(Convert.ToDouble(att.Value, CultureInfo.InvariantCulture));
                                break;
                            case Type.UInt8:
                                pars.Add(Convert.ToByte(att.Value));
                                break;
                            case Type.int16:
                                pars.Add(Convert.ToInt16(att.Value));
                                break;
                            case Type.int64:
                                pars.Add(Convert.ToInt64(att.Value));
                                break;
                            default:
                                throw new GenericException("Unknown primitive type {0}", memb.MemberTypeToString);
                        }
                    }
                    else
                    {
                        Str.concat(ref sqlsc, string.Format("[{0}]=NULL", memb.Name), " AND ");
                    }
                }
                else
                {
                    // Vector values are encoded exactly as in the SET clause, so a match needs the
                    // same items in the same order.
                    if (att.Values != null && att.Values.Count > 0)
                    {
                        string str = null;
                        foreach (string s in att.Values)
                        {
                            string res = Configuration._removeNonXml(s);
                            if (memb.IsStorageProtected)
                                res = SimpleCipher.Instance.encrypt(res);
                            str += string.Format("<element>{0}</element>", HttpUtility.HtmlEncode(res));
                        }
                        Str.concat(ref sqlsc, string.Format("[{0}]=@{1}", memb.Name, (int)pars.Count), " AND ");
                        pars.Add(str);
                    }
                    else
                    {
                        Str.concat(ref sqlsc, string.Format("[{0}]=NULL", memb.Name), " AND ");
                    }
                }
            }

            return sqlsc;
        }

        /// <summary>
        /// Compares this instance's unique members with the values in an instance XML node. A
        /// member is compared only when it is present on both sides; a mismatch returns nonequal at
        /// once, while a member missing on either side leaves the result from earlier members
        /// unchanged. With UniqueMode above zero, that many matching members are enough: with
        /// UniqueMode 1, the first equal member returns equal. If no member could be compared, the
        /// result stays undefined.
        /// </summary>
        public UniquesComparisonResult compareUniques (XmlNode instNode)
        {
            // A class without unique members never matches anything.
            if (Class.UniqueMembers.Count == 0)
                return UniquesComparisonResult.nonequal;
            
            UniquesComparisonResult result = UniquesComparisonResult.undefined;
            int equals = 0;

            foreach (ModelMember memb in m_class.UniqueMembers)
            {
                string path = string.Format(   "{0}[@{1}='{2}']/{3}", 
                                                Attribute.XS.element, Attribute.XS.name_a, 
                                                memb.Name, Attribute.XS.element_e);
                XmlNode anode = instNode.SelectSingleNode(path);

                bool foundInXml = (anode != null);

                // The XML text is decrypted before comparing, because the document holds protected
                // members encrypted while this table holds the decrypted text.
                if (foundInXml && !isNull(memb))
                    result = (this[memb].Value == (memb.IsStorageProtected ? SimpleCipher.Instance.decrypt(anode.InnerText) : anode.InnerText)
                                ? UniquesComparisonResult.equal
                                : UniquesComparisonResult.nonequal);

                if (result == UniquesComparisonResult.nonequal)
                    return UniquesComparisonResult.nonequal;
                else if (result == UniquesComparisonResult.equal && foundInXml && !isNull(memb))
                    equals++;

                // equals counts only members that were actually compared, not members skipped
                // while the result stayed equal from an earlier one.
                if (Class.UniqueMode > 0 && equals == Class.UniqueMode)
                    return UniquesComparisonResult.equal;
            }

            return result;
        }

        /// <summary>
        /// Uses the same rules as the XML overload, but compares against another Attributes object
        /// whose values are already decrypted, so no decryption is needed; a member that isNull
        /// finds blank on either side is skipped.
        /// </summary>
        public UniquesComparisonResult compareUniques (Attributes attrs)
        {
            if (Class.UniqueMembers.Count == 0)
                return UniquesComparisonResult.nonequal;
            
            UniquesComparisonResult result = UniquesComparisonResult.undefined;
            int equals = 0;

            foreach (ModelMember memb in Class.UniqueMembers)
            {
                if (!isNull(memb)
                        && !attrs.isNull(memb))
                    result = (this[memb].Value == attrs[memb].Value 
                                ? UniquesComparisonResult.equal
                                : UniquesComparisonResult.nonequal);

                if (result == UniquesComparisonResult.nonequal)
                    return UniquesComparisonResult.nonequal;
                else if (result == UniquesComparisonResult.equal && !isNull(memb) && !attrs.isNull(memb))
                    equals++;

                if (Class.UniqueMode > 0 && equals == Class.UniqueMode)
                    return UniquesComparisonResult.equal;
            }

            return result;
        }

        /// <summary>
        /// Reports whether writing attrs over this state would change anything: true when a
        /// primitive member is missing here but present in attrs, when vector lengths differ, when
        /// any item differs at the same position, or when scalar values differ. A member present
        /// here but absent from attrs does not count as a change.
        /// </summary>
        public bool willBeUpdatedWith (Attributes attrs)
        {
            foreach (ModelMember memb in Class.AllMembers)
            {
                if (memb.IsPrimitive)
                {
                    if (this[memb] == null && attrs[memb] != null) // старое отсутствует в БД, а новое в конфиге
                        return true;

                    if (memb.IsArray)
                    {
                        if (this[memb] != null && attrs[memb] != null)
                        {
                            if (this[memb].Values.Count != attrs[memb].Values.Count)
                                return true;

                            // The as string casts make == compare string contents rather than
                            // object references.
                            for (int i = 0; i < this[memb].Values.Count; i++)
                                if (this[memb].Values[i] as string != attrs[memb].Values[i] as string)
                                    return true;
                        }
                    }
                    else if (this[memb] != null && attrs[memb] != null && this[memb].Value != attrs[memb].Value)
                        return true;
                    
                }
            }

            return false;
        }

        /// <summary>
        /// Makes some checks for attributes of new object.
        /// </summary>
        public void checkValid()
        {
            // A null rowversion means a new object: every IsNeededForNew member must be present
            // and non-blank, with whitespace counting as blank. For a stored object only
            // IsRequired members that are present get checked, so leaving one out passes but
            // setting it blank throws.
            if (Rowversion == null) 
            {
                foreach (ModelMember memb in Class.AllMembers)
                {
                    if (Utils.Model.isCfgAttribute(memb))
                    {
                        if (memb.IsNeededForNew)
                        {
                            if (ContainsKey(memb))
                            {
                                if (memb.IsArray)
                                {
                                    if (this[memb].Values.Count == 0)
                                        throw new RequiredMemberIsEmptyException(memb);
                                }
                                else
                                {
                                    if (this[memb].Value == null || this[memb].Value.Trim() == string.Empty)
                                        throw new RequiredMemberIsEmptyException(memb);
                                }
                            }
                            else
                                throw new RequiredMemberIsEmptyException(memb);
                        }
                    }
                }
            }
            else // Rowversion != null
            {
                foreach (ModelMember memb in Class.AllMembers)
                {
                    if (Utils.Model.isCfgAttribute(memb))
                    {
                        if (memb.IsRequired && ContainsKey(memb))
                        {
                            if (memb.IsArray)
                            {
                                if (this[memb].Values.Count == 0)
                                    throw new RequiredMemberIsEmptyException(memb);
                            }
                            else
                            {
                                if (this[memb].Value == null || this[memb].Value.Trim() == string.Empty)
                                    throw new RequiredMemberIsEmptyException(memb);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sets default values to the empty members.
        /// </summary>
        public void setDefaults (ICfgContext ctx, Instance inst)
        {
            // Only scalar configurable members are filled, and only when they are empty and their
            // default is of the constexpr kind; the default goes through setValue, so it is
            // type-checked like any other value.
            foreach (ModelMember member in Class.AllMembers)
            {
                if (Utils.Model.isCfgAttribute(member)
                        && !member.IsArray
                        && Str.isEmpty(getValue(member))
                        && member.DefaultValue != null
                        && member.TypeOfTheDefault == DefaultValueType.constexpr
                        && !member.IsArray)
                {
                    setValue(member, member.DefaultValue);
                }
            }
        }

		/// <summary>
		/// Adds pair of attribute's name and value to this collection.
		/// </summary>
		/// <param name="attr">Existing attribute.</param>
        public new void Add (Attribute attr)
        {
            // Keys are the member objects, not their names; Hashtable.Add throws ArgumentException
            // when the member is already present, which is why setValue and setValues test
            // ContainsKey first.
            base.Add(attr.Member, attr);
        }

		/// <summary>
		/// No value for primitive member, or no values for vector member.
		/// </summary>
		/// <param name="member">Specified model's member.</param>
        public bool isNull (ModelMember member)
        {
            // Covers both a missing entry and an entry with empty content; a scalar made only of
            // spaces counts as null.
            if (this[member] == null)
                return true;

            if (member.IsArray)
                return (this[member].Values == null || this[member].Values.Count == 0);
            else
                return (this[member].Value == null || this[member].Value.Trim() == string.Empty);
        }

		/// <summary>
		/// No value for primitive member, or no values for vector member.
		/// </summary>
		/// <param name="memberName">Name of the specified model's member.</param>
        public bool isNull (string memberName)
        {
            // Resolves the name through Class.AllMembers before doing the member check.
            return isNull(Class.AllMembers[memberName]);
        }

		/// <summary>
		/// The attribute for parameter, or null if parameter is primitive with no value set.
		/// </summary>
		/// <param name="member">Model's member.</param>
        public new Attribute this[ModelMember member]
        {
            // A member not in the table yields null, because the Hashtable indexer returns null
            // for an absent key.
            get {return base[member] as Attribute;}
        }

		/// <summary>
		/// The attribute, or null if scalar attribute has no value set.
		/// </summary>
		/// <param name="name">Name of the model's member.</param>
        public Attribute this[string name]
        {
            get
            {
                ModelMember member = Class.AllMembers[name];

                // An unknown name gives null rather than an exception.
                if (member == null)
                    return null;

                return this[member];
            }
        }

		/// <summary>
		/// Attribute's value if exists, or null.
		/// </summary>
		/// <param name="member">Model's member.</param>
        public string getValue(ModelMember member)
        {
            // Blank values are reported as null too, so a stored "  " comes back as null.
            if (isNull(member))
            {
                return null;
            }

            return this[member].Value;
        }
        
        /// <summary>
		/// Attribute's value if exists, or null.
		/// </summary>
		/// <param name="memberName">Name of the model's member.</param>
        public string getValue(string memberName)
        {
            return getValue(Class.AllMembers[memberName]);
        }

		/// <summary>
		/// Caches value for the scalar attribute. <para/>
		/// New attribute will be constructed when there is no attribute with name of given member.
		/// This method doesn't make any checks, including e.g. type safety.
		/// </summary>
		/// <param name="member">Model's member.</param>
		/// <param name="val">Setting up value.</param>
        public void setValue(ModelMember member, string val)
        {
            // Both paths go through Attribute's Value setter or scalar constructor, which apply
            // the empty-string rule and the type check, so "abc" for an int32 member throws
            // FormatException and "" for it is stored as null.
            if (ContainsKey(member))
                this[member].Value = val;
            else
                Add(new Attribute(member, val));                
        }
        
        /// <summary>
		/// Caches value for the scalar attribute. <para/>
		/// Method constructs new attribute when there is no attribute with name of given member.
		/// This method doesn't make any checks, including e.g. type safety.
		/// </summary>
		/// <param name="memberName">Name of the model's member.</param>
		/// <param name="val">Setting up value.</param>
        public void setValue(string memberName, string val)
        {
            setValue(Class.AllMembers[memberName], val);
        }

		/// <summary>
		/// All values for vector member.
		/// </summary>
		/// <param name="member">Model's member.</param>
		public ArrayList getValues(ModelMember member)
        {
            // An empty list is returned as null, the same as a missing entry.
            if (isNull(member))
            {
                return null;
            }

            return this[member].Values;
        }

		/// <summary>
		/// All values for vector member.
		/// </summary>
		/// <param name="memberName">Name of the model's member.</param>
        public ArrayList getValues(string memberName)
        {
            // Resolves the name with Utils.Model.getMember rather than Class.AllMembers.
            return getValues(Utils.Model.getMember(Class, memberName));
        }

		/// <summary>
		/// Caches values for vector attribute. <para/>
		/// Method constructs new attribute when there is no attribute with name of given member.
		/// This method doesn't make any checks, including e.g. type safety.
		/// </summary>
		/// <param name="member">Model's member.</param>
		/// <param name="vals">Setting up values.</param>
        public void setValues(ModelMember member, ArrayList vals)
        {
            // Both paths type-check each item through Attribute's Values setter or vector
            // constructor.
            if (ContainsKey(member))
                this[member].Values = vals;
            else
                Add(new Attribute(member, vals));                
        }

		/// <summary>
		/// Caches values for vector attribute. <para/>
		/// Method constructs new attribute when there is no attribute with name of given member.
		/// This method doesn't make any checks, including e.g. type safety.
		/// </summary>
		/// <param name="memberName">Name of the model's member.</param>
		/// <param name="vals">Setting up values.</param>
		public void setValues(string memberName, ArrayList vals)
        {
            setValues(Utils.Model.getMember(Class, memberName), vals);
        }

        /// <summary>
        /// Writes the rowversion element, if there is one, followed by one attribute element per
        /// entry in Hashtable order; the caller supplies the enclosing element.
        /// </summary>
        internal void serializeToXml(XmlWriter writer)
        {
            if (Rowversion != null)
            {
                writer.WriteStartElement(XS.rowversion_e);
                writer.WriteString(Rowversion);
                writer.WriteEndElement();
            }

            foreach (Attribute attr in Values)
            {
                attr.serializeToXml(writer);
            }
        }

        /// <summary>
        /// Wraps the serializeToXml output in an attributes element and loads it into a new
        /// XmlDocument; init reads this shape back after stepping down from the document root.
        /// </summary>
        internal XmlDocument buildXmlDocument()
        {
			// using memory stream to prevent entities serialization    
            MemoryStream stream = new MemoryStream();
            XmlTextWriter writer = new XmlTextWriter(stream, null);

            writer.WriteStartElement(XS.element);

            serializeToXml(writer);

            writer.WriteEndElement();
            // The writer buffers its output, so it is flushed and the stream is rewound before
            // loading; otherwise Load would start reading at the end of an incomplete stream.
            writer.Flush();
            stream.Position = 0;

            XmlDocument doc = new XmlDocument();
            doc.Load(stream);
            // Closing the writer also closes the stream, so it comes only after the document has
            // been loaded.
            writer.Close();
            
            return doc;
        }

        /// <summary>
        /// For debugging purposes.
        /// </summary>
        public void trace()
        {
            // Writes the class name, then one indented line per member with its quoted values.
            Trace.WriteLine("Class: " + Class.Name);
                Trace.Indent();
            foreach (ModelMember member in Keys)
            {
                Trace.Write(member.Name + "=");
                this[member].trace();
                Trace.WriteLine(string.Empty);
            }
                Trace.Unindent();       
        }

        /// <summary>
        /// Parses the fragment written by buildSqlSetClause, e.g.
        /// &lt;element&gt;a&amp;lt;b&lt;/element&gt;&lt;element&gt;c&lt;/element&gt; yields
        /// "a&lt;b" and "c". The fragment is set as the inner XML of a dummy root so that several
        /// top-level elements can parse, and malformed text throws XmlException. Input that
        /// Str.isEmpty rejects returns an empty list.
        /// </summary>
        internal static ArrayList vectorValuesFromStoredXml(ModelMember member, string xml)
        {
            ArrayList result = new ArrayList();

            if (!Str.isEmpty(xml))
            {
                XmlDocument doc = new XmlDocument();
                doc.LoadXml("<root/>");
                doc.DocumentElement.InnerXml = xml;

                // //element matches element nodes at any depth in document order, so the item
                // order is kept.
                foreach (XmlNode node in doc.SelectNodes("//element"))
                {
                    string val = node.InnerText;
                    if (member.IsStorageProtected)
                        val = SimpleCipher.Instance.decrypt(val);

                    result.Add(val);
                }
            }

            return result;
        }
    }
}
