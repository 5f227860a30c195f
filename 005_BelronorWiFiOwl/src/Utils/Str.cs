/*
 * Static helpers for strings: emptiness tests, joining with a delimiter that skips null and empty
 * parts, hex text for SQL timestamps, culture-invariant conversion to and from typed values, UTF-8
 * Base64, and case-insensitive comparison.
 */
using System;
using System.Collections;
using System.Data.SqlTypes;

namespace Belronor.WiFiOwl.Utils
{
	/// <summary>
	/// This class contains different utility functions to work with strings
	/// </summary>
	public class Str
	{
		public static bool isEmpty( string str)
		{
			return (str == null) || (str.Trim() == String.Empty);
		}

		/// <summary>
		/// Returns null for a null or empty collection. ToString is called on each element, so the
		/// elements must not be null.
		/// </summary>
		public static string concat( IEnumerable coll, string delim)
		{
			if( coll == null)
			{
				return null;
			}
            string res = null;
			foreach( object o in coll )
			{
				concat( ref res, o.ToString(), delim);
			}
			return res;
		}

		public static string concat(string op1, string op2, string delim)
		{
			string res = op1;
			concat( ref res, op2, delim);
			return res;
		}

		/// <summary>
		/// Null and empty parts are skipped, so no doubled delimiters appear. For example, ("a",
		/// "b", ",") gives "a,b", ("a", "", ",") keeps "a", and ("", "b", ",") gives "b".
		/// </summary>
		public static void concat(ref string op1, string op2, string delim)
		{
			if( op1 == null)
			{
				op1 = op2;
				return;
			}
			if( op2 == null)
			{// just leave op1 as is
				return;
			}
			
			if( op1.Length > 0)
			{
				if( op2.Length > 0)
				{
					op1 += (delim + op2);
				}
			}
			else 
			{
				op1 = op2;
			}
		}

		public static string concat(string op1, string op2)
		{
			return concat(op1, op2, String.Empty);
		}

		/// <summary>
		/// Each byte becomes two lowercase hex digits after the 0x prefix, so the bytes 0x00 and
		/// 0x1A give "0x001a".
		/// </summary>
		public static string timestamp2string( SqlBinary timestamp )
		{
			string res = "0x";
			foreach( byte b in timestamp.Value )
			{
				string h = b.ToString("x");
				if( h.Length < 2 )
					h = "0" + h;
				res += h;
			}
			return res;

		}
		
		public static string toString(object obj)
		{
            return Convert.ToString(obj, System.Globalization.CultureInfo.InvariantCulture);
		}
		/// <summary>
		/// Type names are matched exactly and in lowercase. Numbers and dates are parsed with the
		/// invariant culture.
		/// </summary>
		public static object fromString(string val, string type)
		{
			switch( type )
			{
				case "string":
					return val;
				case "int":
					return Convert.ToInt32(val, System.Globalization.CultureInfo.InvariantCulture);
				case "double":
					return Convert.ToDouble(val, System.Globalization.CultureInfo.InvariantCulture);
				case "datetime":
					return Convert.ToDateTime(val, System.Globalization.CultureInfo.InvariantCulture);
				case "boolean":
					// Booleans accept "0" or "1", or the words True and False in any case.
					if( val == "0" || String.Compare( val, bool.FalseString, true ) == 0 )
					{
						return false;
					}
					else if( val == "1" || String.Compare( val, bool.TrueString, true ) == 0)
					{
						return true;
					}
					else
					{
						throw new Utils.GenericException("Invalid bool value - {0}", val );
					}
					 
				default:
					throw new Utils.GenericException("Invalid type to convert - {0}", type);
			}
		}
		
		public static string toBase64(string text)
		{
			System.Text.Encoding enc = new System.Text.UTF8Encoding();
			return Convert.ToBase64String(enc.GetBytes(text));
		}

        public static string fromBase64(string text)
		{
			System.Text.Encoding enc = new System.Text.UTF8Encoding();
            return enc.GetString(Convert.FromBase64String(text));
		}

		public static bool ciCompare( string op1, string op2 )
		{
			return String.Compare( op1, op2, true) == 0;
		}
	}
}
