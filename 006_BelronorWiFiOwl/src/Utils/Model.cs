/*
 * Static helpers over the model. They map member types to their value tables, classify members by
 * definition type, walk class hierarchies, put class members in display order, and convert MAC and
 * IP address text between stored and entered forms.
 */
using System;
using System.Collections;
using System.Text.RegularExpressions;
using Belronor.WiFiOwl.CommonTools;
using Belronor.WiFiOwl.Model;
using ModelType = Belronor.WiFiOwl.Model.Type;

namespace Belronor.WiFiOwl.Utils{
	/// <summary>
	/// Утилиты для работы с моделью
	/// </summary>
	public static class Model{
		/// <summary>
		/// Each name maps to a value table drwifi_&lt;name&gt;, and ModelStatistics sums counts
		/// over exactly this list.
		/// </summary>
		public static string[] PrimitiveTypes = new string[]{"boolean", "string", "double", "datetime", "int", "tinyint", "smallint", "bigint"};
		public static string AgentialClassName = "Site";

		public static string getTableForPrimitiveType(string type){
			return "drwifi_" + type;
		}

		public static ModelClass getClass(ModelProduct model, string classname){
			ModelClass cls = model.ModelClasses[classname];
			// Casting to object forces a reference null check and bypasses any == overload on
			// ModelClass.
			if ((object)cls == null)
				throw new GenericException("Invalid class '{0}'", classname);
			return cls;
		}

		public static ModelMember getMember(ModelClass cls, string membername){
			ModelMember member = cls.AllMembers[membername];
			if ((object)member == null)
				throw new GenericException("Invalid member '{1}' for class '{0}'", cls, membername);
			return member;
		}

		public static string baseType2string(ModelMember member){
			switch (member.MemberType){
				// ipaddress and macaddress are kept as strings, so they report "string". Every
				// other type reports its type name in lower case.
				case ModelType.ipaddress:
				case ModelType.macaddress:
					return "string";
				default:
					return member.MemberTypeToString.ToLower();
			}
		}

		/// <summary>
		/// Maps a member type to the suffix of its value table. ipaddress and macaddress share the
		/// string table, and any unlisted type, such as reference, throws.
		/// </summary>
		public static string getTableSuffix(this ModelMember member){
			switch (member.MemberType){
				case ModelType.boolean:
					return "boolean";
				case ModelType.@int:
					return "int";
				case ModelType.bigint:
					return "bigint";
				case ModelType.tinyint:
					return "tinyint";
				case ModelType.smallint:
					return "smallint";
				case ModelType.@string:
				case ModelType.ipaddress:
				case ModelType.macaddress:
					return "string";
				case ModelType.datetime:
					return "datetime";
				case ModelType.@double:
					return "double";
				default:
					throw new GenericException("Invalid member passed for table name - {0}", member);
			}
		}

		public static string getTableForMeasurement(ModelMember member){
			return "drwifi_" + getTableSuffix(member);
		}

		public static ModelType getBaseType(ModelMember member){
			switch (member.MemberType){
				case ModelType.ipaddress:
				case ModelType.macaddress:
					return ModelType.@string;
				default:
					return member.MemberType;
			}
		}

		/// <summary>
		/// Appends all descendants in depth-first order, with each heir followed at once by its own
		/// heirs.
		/// </summary>
		public static void getAllDerived(ModelClass cls, ArrayList derivedList){
			foreach(ModelClass heir in cls.Heirs){
				derivedList.Add(heir);
				getAllDerived(heir, derivedList);
			}
		}

		/// <summary>
		/// Appends ancestors nearest first: for C deriving from B deriving from A, it adds B, then
		/// A.
		/// </summary>
		public static void getAllBase(ModelClass cls, ArrayList baseList){
			if ((object)cls.BaseClass != null){
				baseList.Add(cls.BaseClass);
				getAllBase(cls.BaseClass, baseList);
			}
		}

		public static bool isEmbedded(ModelMember member){
			// Embedded means a single, non-primitive member of shown configuration. Arrays and
			// hidden configuration members are excluded.
			return member.DefinitionType == MemberDefinitionType.configuration && !member.IsArray && !member.IsPrimitive;
		}

		public static bool isCfgAttribute(ModelMember member){
			// Only primitive, non-reference members of shown or hidden configuration count as
			// configuration attributes.
			if (member.DefinitionType == MemberDefinitionType.configuration || member.DefinitionType == MemberDefinitionType.hiddenConfiguration){
				if (member.IsPrimitive)
					return member.MemberType != ModelType.reference;
			}
			return false;
		}

		public static bool isComposite(ModelMember member){
			return !member.IsPrimitive || member.MemberType == ModelType.reference;
		}

		public static bool isPrimitive(ModelMember member){
			return member.IsPrimitive;
		}

		public static bool isShownCfgMember(ModelMember member){
			return isCfgMember(member) && member.DefinitionType == MemberDefinitionType.configuration;
		}

		public static bool isCfgMember(ModelMember member){
			return !member.IsPrimitive && (member.DefinitionType == MemberDefinitionType.configuration || member.DefinitionType == MemberDefinitionType.hiddenConfiguration);
		}

		public static bool isCfgReference(ModelMember member){
			return member.MemberType == ModelType.reference && (member.DefinitionType == MemberDefinitionType.configuration || member.DefinitionType == MemberDefinitionType.hiddenConfiguration);
		}

		public static bool isCollAttribute(this ModelMember member){
			return member.DefinitionType == MemberDefinitionType.collection && member.IsPrimitive;
		}

		/// <summary>
		/// Упорядочивает члены класса по абсолютному и относительному порядку
		/// </summary>
		public static ArrayList orderMembers(ModelMembersCollection members){
			// Members are split into three groups: fixed positions, followers of a predecessor,
			// and the rest. Relative members whose predecessor is not in this collection join the
			// rest.
			Hashtable absolute = new Hashtable();	// номер позиции -> список членов
			Hashtable relative = new Hashtable();	// член -> список следующих за ним членов
			ArrayList unordered = new ArrayList();
			foreach(ModelMember m in members){
				switch (m.order.MemberOrderType){
					case OrderType.absolute:
						if (!absolute.ContainsKey(m.order.AbsoluteOrder))
							absolute.Add(m.order.AbsoluteOrder, new ArrayList());
						(absolute[m.order.AbsoluteOrder] as ArrayList).Add(m);
						break;
					case OrderType.relative:
						ModelMember prev = members[m.order.RelativeOrder];
						if ((object)prev == null)
							unordered.Add(m);
						else {
							if (!relative.ContainsKey(prev))
								relative.Add(prev, new ArrayList());
							(relative[prev] as ArrayList).Add(m);
						}
						break;
					case OrderType.none:
						unordered.Add(m);
						break;
				}
			}

			ArrayList res = new ArrayList();
			int pos = 1;
			// pos walks upward until every member is placed. Example: A at absolute 1, B at
			// absolute 2, C relative after A and D with no order. A and B fill positions 1 and 2.
			// At position 3, A releases C. At position 4, D fills the gap.
			while (members.Count != res.Count){
				if (absolute.ContainsKey(pos)){
					ArrayList list = absolute[pos] as ArrayList;
					res.AddRange(list);
					absolute.Remove(pos);
					// A shared absolute position takes several slots, so pos skips past all of
					// them.
					pos += list.Count;
				}
				else {
					bool found = false;
					foreach(ModelMember m in res){
						if (relative.ContainsKey(m)){
							ArrayList next = relative[m] as ArrayList;
							res.Add(next[0]);
							next.RemoveAt(0);
							if (next.Count == 0)
								relative.Remove(m);
							found = true;
							break;
						}
					}
					// Unordered members fill positions that no absolute or relative member claims,
					// in their original order.
					if (!found && unordered.Count > 0){
						res.Add(unordered[0]);
						unordered.RemoveAt(0);
					}
					pos++;
				}
			}
			return res;
		}

		public static string mac2string(string mac){
			if (mac == null || mac.Trim() == string.Empty)
				return null;
			string res = "";
			// Stored MAC text is split into two-character pairs joined with "-", so "001A2B3C4D5E"
			// becomes "00-1A-2B-3C-4D-5E".
			for (int i = 0; i < mac.Length; i += 2)
				Str.concat(ref res, mac.Substring(i, 2), "-");
			return res;
		}

		public static string string2mac(string str){
			if (Str.isEmpty(str))
				return null;
			// Accepts twelve bare hex digits, six hyphen-separated pairs, or three dot-separated
			// groups of four, with optional trailing whitespace.
			if (!Regex.Match(str, @"\A([\dA-Fa-f]{12}|([\dA-Fa-f]{2}-){5}[\dA-Fa-f]{2}|([\dA-Fa-f]{4}\.){2}[\dA-Fa-f]{4})\s*\z").Success)
				throw new GenericException("Invalid MAC address format - '{0}'. Following formats are allowed - XX-XX-XX-XX-XX-XX, XXXX.XXXX.XXXX, XXXXXXXXXXXXX, where X is a hexadecimal digit", str);
			return Regex.Replace(str, @"[\s-.]", "");
		}

		public static string ip2string(string ip){
			return ip;
		}

		public static string string2ip(string str){
			if (Str.isEmpty(str))
				return str;
			bool valid = false;
			string[] parts = str.Split('.');
			try {
				if (parts.Length == 4){
					byte[] bytes = new byte[4];
					for (int i = 0; i < 4; i++)
						bytes[i] = Convert.ToByte(parts[i]);
					valid = true;
				}
			}
			catch {
				valid = false;
			}
			if (!valid)
				throw new GenericException("Invalid IP address format - '{0}'", str);
			return str;
		}
	}
}
