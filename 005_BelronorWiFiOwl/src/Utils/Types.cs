/*
 * Maps between type names and .NET types, finds a declared name for an enum value, and compares
 * boxed values with DBNull ordered lowest.
 */
using System;

namespace Belronor.WiFiOwl.Utils
{
	public class Types
	{
		public static Type string2type(string type)
		{
			// Matching ignores case; names not listed return null rather than throwing.
			switch (type.ToLower())
			{
				case "string" : return typeof(string);
				case "double" : return typeof(double);
				case "int" : return typeof(int);
				case "tinyint" : return typeof(byte);
				case "smallint" : return typeof(short);
				case "bigint" : return typeof(long);
				case "boolean" : return typeof(bool);
				case "datetime" : return typeof(DateTime);
			}

			return null;
		}

		// The name that an enum declares first for a value: ToString() gives any one of the names
		// that share it.
		public static string enum2string(Enum value)
		{
			// Scans the enum's public static fields, which are its members, and returns the name
			// of the first whose value equals the argument; the fallback covers values with no
			// named member, such as (LogLevel)7.
			foreach (System.Reflection.FieldInfo f in value.GetType().GetFields(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static))
				if (f.GetValue(null).Equals(value))
					return f.Name;
			return value.ToString();
		}

		public static string type2string(Type type)
		{
			if (type==typeof(string)) return "string";
			if (type==typeof(int)) return "int";
			if (type==typeof(bool)) return "boolean";
			if (type==typeof(byte)) return "boolean";
			if (type==typeof(DateTime)) return "datetime";
			// Types without a listed name throw.
			throw new Exception("Invalid context");
		}

		// Compares o0 and o1 using o0.CompareTo method. DBNull is counted as minimal value
		public static int compare(object o0, object o1)
		{
			if (o0 is DBNull && !(o1 is DBNull)) { return -1; }
			if (o1 is DBNull && !(o0 is DBNull)) { return 1; }
			if (o0 is DBNull && o1 is DBNull) { return 0; }

			// o1 is converted to o0's type, so o0 decides how the comparison is made; e.g.
			// compare(3, 2.9) converts 2.9 to the int 3 and returns 0.
			if (o0 is int) { return ((int)o0).CompareTo(Convert.ToInt32(o1)); }
			if (o0 is double) { return ((double)o0).CompareTo(Convert.ToDouble(o1)); }
			if (o0 is float) { return ((float)o0).CompareTo(Convert.ToSingle(o1)); }
			if (o0 is string) { return ((string)o0).CompareTo(o1); }
			if (o0 is bool) { return ((bool)o0).CompareTo(Convert.ToBoolean(o1)); }

			throw new Exception("Invalid context");
		}
	}
}
