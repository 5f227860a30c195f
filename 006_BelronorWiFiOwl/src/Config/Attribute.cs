/*
 * Holds one member's configured value, either a single string or a list of strings depending on
 * the member's IsArray flag, and checks each incoming string against the member's declared type
 * before storing it. The two-argument constructors and the Value and Values setters pass values
 * through checkTypeSafety, which parses each one with the matching converter and lets the parse
 * exception escape on bad input. serializeToXml writes the value as an attribute element named
 * after the member, with one element child per item, and encrypts protected members through
 * SimpleCipher; trace writes the same values to the diagnostics trace.
 */
using System;
using System.Xml;
using System.Globalization;

using Belronor.WiFiOwl.Model;
using Belronor.WiFiOwl.Utils;
using Belronor.WiFiOwl.CommonTools;

using Type = Belronor.WiFiOwl.Model.Type;

namespace Belronor.WiFiOwl.Config
{
	/// <summary>
	/// Contains instance's value for some model member (aka attribute).
	/// </summary>
	public class Attribute
	{
        /// <summary>
        /// XML names for the layout written by serializeToXml: an attribute element with a name
        /// attribute, wrapping one element child per stored item; Attributes builds its XPath
        /// lookups from the same constants.
        /// </summary>
        public class XS
        {
            public const string element = "attribute";
            public const string name_a = "name";
            public const string element_e = "element";
        }


        //
        //	Variables:
        //

        private ModelMember	m_member	= null;
        /// <summary>
        /// Scalar storage, read only when the member is not an array; null means no value.
        /// </summary>
        private string m_value	= null;
        /// <summary>
        /// Vector storage starts as an empty list, so a vector attribute built by the
        /// single-argument constructor reports zero items rather than null; the Values setter can
        /// still replace it with null.
        /// </summary>
        private System.Collections.ArrayList	m_values	= new System.Collections.ArrayList();
        
        
        
        //
        //	Constructors:
        //
        

        public Attribute(ModelMember member)
        {
            // Stores the member without any checks and leaves both value slots at their initial
            // state.
            m_member = member;
        }

		/// <summary>
		/// Constructs attribute with value.
		/// </summary>
		/// <param name="member">Invariable member of the model class.</param>
		/// <param name="_value">Attribute's value.</param>
		public Attribute(ModelMember member, string _value)
        {
            m_member = member;

            // These checks run before any value is assigned, so an unsuitable member throws before
            // anything is stored.
            if (member.IsPrimitive && member.DefinitionType != MemberDefinitionType.configurable && member.DefinitionType != MemberDefinitionType.constexpr)
            {
                throw new GenericException("Using of not primitive and configurable member for Attribute");
            }

            if (member.IsArray)
            {
                throw new GenericException("Using vector member for scalar Attribute");
            }

            // Assigning through the property rather than the field applies the setter's
            // empty-string rule and type check.
            Value = _value;            
        }

        public Attribute(ModelMember member, System.Collections.ArrayList _values)
        {
            m_member = member;

            if (member.IsPrimitive && member.DefinitionType != MemberDefinitionType.configurable && member.DefinitionType != MemberDefinitionType.constexpr)
            {
                throw new GenericException("Using of not primitive and configurable member for Attribute");
            }

            if (!member.IsArray)
            {
                throw new GenericException("Using scalar member for vector Attribute");
            }

            // Goes through the Values setter, so every item is type-checked and one bad item
            // rejects the whole list.
            Values = _values;            
        }
        
        
        //
        //	Interface:
        //


		/// <summary>
		/// Attribute's name (usually equals to member's one).
		/// </summary>
		public string Name 
		{
			get {return m_member.Name;}
		}

		/// <summary>
		/// Model's member for this attribute.
		/// </summary>
		public ModelMember Member 
		{
			get {return m_member;}
		}

        public string Value 
        {
            get
            {
                if (Member.IsArray)
                    throw new GenericException("Using vector member for scalar Attribute");

                return m_value;
            }
            set
            {
                if (Member.IsArray)
                    throw new GenericException("Using vector member for scalar Attribute");

                // For any non-string base type an empty string is stored as null without checking,
                // e.g. "" for an int32 member becomes null instead of failing Convert.ToInt32; a
                // string member keeps "" as it is.
                if (Utils.Model.getBaseType(Member) != Type.@string && value == string.Empty)
                    m_value = null;
                else
                {
                    checkTypeSafety(value);
                    m_value = value;
                }
            }
        }

        public System.Collections.ArrayList Values 
        {
            get
            {
                if (!Member.IsArray)
                    throw new GenericException("Using vector member for scalar Attribute");

                return m_values;
            }
            set
            {
                if (!Member.IsArray)
                    throw new GenericException("Using vector member for scalar Attribute");

                // The foreach casts each item to string, so a non-string entry throws
                // InvalidCastException; a null list is stored as null without checks.
                if (value != null)
                    foreach (string item in value)
                        checkTypeSafety(item);

                m_values = value;
            }
        }

		#region Xml

        internal void serializeToXml(XmlWriter writer)
        {
            writer.WriteStartElement(XS.element);
            
            writer.WriteAttributeString(XS.name_a, Name);
            
            // Branching on IsArray first means only the getter that matches the member's kind is
            // used, since the other one throws.
            if (Member.IsArray)
            {
                if (Values != null)
                {
                    foreach (string val in Values)
                    {
                        writer.WriteStartElement(XS.element_e);
                        // A null item still produces an empty element, so the item count survives
                        // a round trip through XML.
                        if (val != null)
						{
							string value = val;
							if (Member.IsStorageProtected)
								value = SimpleCipher.Instance.encrypt(value);
							writer.WriteString(value);
						}
                        writer.WriteEndElement();
                    }
                }
            }
            else
                if (Value != null)
                {
                    // A null scalar gets no element child at all, so reading it back finds no
                    // match and adds no attribute.
                    writer.WriteStartElement(XS.element_e);
					
					string value = Value;
					if (Member.IsStorageProtected)
						value = SimpleCipher.Instance.encrypt(value);
					
                    writer.WriteString(value);
                    writer.WriteEndElement();
                }


            writer.WriteEndElement();
        }

		#endregion

		#region Functions

		/// <summary>
		/// Validates by parsing: each converter throws FormatException or OverflowException on
		/// unusable text, e.g. "300" for a UInt8 member overflows Convert.ToByte. The parsed result
		/// is discarded, and the caller stores the original string. Null passes unchecked.
		/// </summary>
		private void checkTypeSafety(string _value)
		{
			if (_value != null)
			{
				switch (Member.MemberType)
				{
					case Type.@string:
					break;
					case Type.mac:
						Utils.Model.string2mac(_value);	// просто для случая, если будет прокинут exception
						return;
					case Type.ip:
						Utils.Model.string2ip(_value);	// просто для случая, если будет прокинут exception
						return;
					case Type.int32:
						Convert.ToInt32(_value);
						return;
					case Type.UInt8:
						Convert.ToByte(_value);
						return;
					case Type.int16:
						Convert.ToInt16(_value);
						return;
					case Type.int64:
						Convert.ToInt64(_value);
						return;
					case Type.dbl:
						// Invariant culture means "1.5" parses and "1,5" does not, whatever the
						// thread culture.
						Convert.ToDouble(_value, CultureInfo.InvariantCulture);
						return;
					case Type.dateTime:
						Convert.ToDateTime(_value, CultureInfo.InvariantCulture);
						return;
					case Type.boolean:
					{
						// Only the literal strings "0" and "1" are accepted; "true" or "True"
						// throws.
						if (_value != "0" && _value != "1")
							throw new InvalidCastException(string.Format("Can't convert from {0} to boolean", _value));
						break;
					}
					// Any member type outside this list cannot hold a configured value.
					default:
						throw new GenericException("Invalid member for configurable attributes - {0}", Member.Name);
				}
			}
		}

		/// <summary>
		/// Vector items are written quoted and comma-separated with no newline; the caller ends the
		/// line.
		/// </summary>
		public void trace()
		{
			if (Member.IsArray)
				foreach (string val in Values)
					System.Diagnostics.Trace.Write("'" + val + "', ");
			else
				System.Diagnostics.Trace.Write("'" + Value + "'");
		}

		#endregion
    }
}
