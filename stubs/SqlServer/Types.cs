// Stands in for Microsoft SQL Server (see Program.cs): the SQL Server data types and how values are kept in SQLite.
// Values are kept as long, double, string or byte[]; datetime as text "yyyy-MM-dd HH:mm:ss.fff",
// uniqueidentifier as upper-case text, bit as 0/1.
using System;
using System.Globalization;
using System.Text;

namespace SqlServerStandIn
{
	/// <summary>
	/// Kept as a rounded double, unlike SQL Server's exact decimal of up to 38 digits.
	/// </summary>
	enum T { Unknown, Int, BigInt, SmallInt, TinyInt, Bit, Float, Decimal, Str, DateTime, Guid, Bin, RowVer, Cursor }

	class SType
	{
		public T Kind; public int Len = -1; public bool Fixed; public byte Prec = 38, Scale;
		public SType(T k) { Kind = k; }
		public static readonly SType Unknown = new SType(T.Unknown), Int = new SType(T.Int), BigInt = new SType(T.BigInt), Bit = new SType(T.Bit),
			Float = new SType(T.Float), Str = new SType(T.Str), DateTime = new SType(T.DateTime), Guid = new SType(T.Guid), Bin = new SType(T.Bin),
			SmallInt = new SType(T.SmallInt), TinyInt = new SType(T.TinyInt), RowVer = new SType(T.RowVer), Ident = new SType(T.Decimal) { Scale = 0 };
		public bool IsInt { get { return Kind == T.Int || Kind == T.BigInt || Kind == T.SmallInt || Kind == T.TinyInt || Kind == T.Bit; } }
		public bool IsNum { get { return IsInt || Kind == T.Float || Kind == T.Decimal; } }

		/// <summary>A T-SQL type name (as declared in CREATE TABLE / DECLARE / CAST), or null when the name is not one.</summary>
		public static SType Parse(string name, int a = -1, int b = -1)
		{
			if (name == null) return null;
			int p = name.IndexOf('(');
			if (p >= 0)
			{
				var args = name.Substring(p + 1).TrimEnd(')', ' ').Split(',');
				name = name.Substring(0, p).Trim();
				if (args[0].Trim().ToLowerInvariant() == "max") a = -1; else int.TryParse(args[0], out a);
				if (args.Length > 1) int.TryParse(args[1], out b);
			}
			switch (name.ToLowerInvariant())
			{
				case "int": case "integer": return Int;
				case "bigint": return BigInt;
				case "smallint": return SmallInt;
				case "tinyint": return TinyInt;
				case "bit": return Bit;
				case "float": case "real": case "double": case "double precision": return Float;
				case "decimal": case "numeric": case "dec": return new SType(T.Decimal) { Prec = (byte)(a > 0 ? a : 18), Scale = (byte)(b > 0 ? b : 0) };
				case "money": case "smallmoney": return new SType(T.Decimal) { Prec = 19, Scale = 4 };
				case "char": case "nchar": case "character": return new SType(T.Str) { Fixed = true, Len = a > 0 ? a : 1 };
				// A varchar or nvarchar with no length gets Len -1 and is never cut here, unlike
				// SQL Server, where the length defaults to 1 in a declaration and to 30 in CAST.
				case "varchar": case "nvarchar": return new SType(T.Str) { Len = a };
				case "sysname": return new SType(T.Str) { Len = 128 };
				case "text": case "ntext": case "xml": return Str;
				// All six date and time types share one type, kept to milliseconds with a date
				// part. In SQL Server, date and time keep only their own part, datetime2 keeps up
				// to 100 ns and datetime rounds to steps of about 3 ms.
				case "datetime": case "smalldatetime": case "date": case "datetime2": case "time": case "datetimeoffset": return DateTime;
				case "uniqueidentifier": return Guid;
				case "binary": case "varbinary": case "image": return new SType(T.Bin) { Len = a };
				case "rowversion": case "timestamp": return RowVer;
				case "sql_variant": case "unknown": return Unknown;
				case "cursor": return new SType(T.Cursor);
			}
			return null;
		}

		/// <summary>The type name kept in SQLite's schema for a column of this type.</summary>
		public string SqliteName()
		{
			switch (Kind)
			{
				case T.Decimal: return "decimal(" + Prec + "," + Scale + ")";
				case T.Str: return Fixed ? "nchar(" + Len + ")" : Len > 0 ? "nvarchar(" + Len + ")" : "ntext";
				case T.Bin: return "varbinary";
				default: return Kind.ToString().ToLowerInvariant().Replace("str", "nvarchar").Replace("guid", "uniqueidentifier").Replace("rowver", "rowversion");
			}
		}

		public string Name { get { return SqliteName(); } }
	}

	static class V
	{
		public const string DtFormat = "yyyy-MM-dd HH:mm:ss.fff";
		static readonly DateTime Base = new DateTime(1900, 1, 1);
		public static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

		public static bool IsNull(object v) { return v == null || v is DBNull; }

		public static string Dt(DateTime d) { return d.ToString(DtFormat, Inv); }

		public static DateTime ParseDt(object v)
		{
			if (v is long || v is double) return Base.AddDays(Convert.ToDouble(v, Inv));
			string s = Convert.ToString(v, Inv).Trim();
			DateTime d;
			if (DateTime.TryParse(s, Inv, DateTimeStyles.AllowWhiteSpaces | DateTimeStyles.RoundtripKind, out d)) return d.Kind == DateTimeKind.Utc ? d.ToLocalTime() : d;
			if (s.Length == 8 && DateTime.TryParseExact(s, "yyyyMMdd", Inv, DateTimeStyles.None, out d)) return d;
			throw new SqlError(241, "Conversion failed when converting date and/or time from character string.");
		}

		static long ToLong(object v, SType t)
		{
			if (v is long) return (long)v;
			if (v is double) return (long)Math.Truncate((double)v);
			if (v is byte[])
			{
				long r = 0;
				foreach (byte x in (byte[])v) r = (r << 8) | x;
				return r;
			}
			string s = Convert.ToString(v, Inv).Trim();
			long l;
			if (long.TryParse(s, NumberStyles.AllowLeadingSign, Inv, out l)) return l;
			if (t.Kind == T.Bit && (s.Equals("true", StringComparison.OrdinalIgnoreCase) || s.Equals("false", StringComparison.OrdinalIgnoreCase))) return s.Length == 4 ? 1 : 0;
			throw new SqlError(245, "Conversion failed when converting the varchar value '" + s + "' to data type " + t.Name + ".");
		}

		public static double ToDouble(object v)
		{
			if (v is long) return (long)v;
			if (v is double) return (double)v;
			double d;
			string s = Convert.ToString(v, Inv).Trim();
			if (double.TryParse(s, NumberStyles.Float, Inv, out d)) return d;
			throw new SqlError(8114, "Error converting data type varchar to numeric.");
		}

		public static string ToStr(object v)
		{
			if (v is string) return (string)v;
			if (v is double) return ((double)v).ToString("0.##############", Inv);
			if (v is byte[]) return Encoding.UTF8.GetString((byte[])v);
			return Convert.ToString(v, Inv);
		}

		/// <summary>Converts a stored value to the stored form of type t (CAST, assignment to a variable).</summary>
		public static object Conv(object v, SType t)
		{
			if (IsNull(v)) return null;
			switch (t.Kind)
			{
				case T.Int: case T.BigInt: case T.SmallInt: case T.TinyInt:
					{
						long l = ToLong(v, t);
						long lo = t.Kind == T.Int ? int.MinValue : t.Kind == T.SmallInt ? short.MinValue : t.Kind == T.TinyInt ? 0 : long.MinValue;
						long hi = t.Kind == T.Int ? int.MaxValue : t.Kind == T.SmallInt ? short.MaxValue : t.Kind == T.TinyInt ? 255 : long.MaxValue;
						if (l < lo || l > hi) throw new SqlError(8115, "Arithmetic overflow error converting expression to data type " + t.Name + ".");
						return l;
					}
				case T.Bit: return ToLong(v, t) != 0 ? 1L : 0L;
				case T.Float: return ToDouble(v);
				// Math.Round here rounds a midpoint to even (2.5 to 2), unlike SQL Server, which
				// rounds it away from zero (2.5 to 3).
				case T.Decimal: return Math.Round(ToDouble(v), t.Scale);
				case T.Str:
					{
						string s = ToStr(v);
						if (t.Len > 0 && s.Length > t.Len) s = s.Substring(0, t.Len);
						if (t.Fixed && s.Length < t.Len) s = s.PadRight(t.Len);
						return s;
					}
				case T.DateTime: return Dt(ParseDt(v));
				case T.Guid:
					{
						if (v is byte[] && ((byte[])v).Length == 16) return new Guid((byte[])v).ToString().ToUpperInvariant();
						Guid g;
						if (!System.Guid.TryParse(ToStr(v), out g)) throw new SqlError(8169, "Conversion failed when converting from a character string to uniqueidentifier.");
						return g.ToString().ToUpperInvariant();
					}
				case T.Bin: case T.RowVer:
					{
						if (v is byte[]) return v;
						if (v is long) { var b = BitConverter.GetBytes((long)v); Array.Reverse(b); return b; }
						return Encoding.UTF8.GetBytes(ToStr(v));
					}
			}
			return v;
		}

		/// <summary>The CLR value the client gets for a stored value of type t.</summary>
		public static object Clr(object v, SType t)
		{
			if (IsNull(v)) return null;
			v = Conv(v, t);
			switch (t.Kind)
			{
				case T.Int: return (int)(long)v;
				case T.BigInt: return (long)v;
				case T.SmallInt: return (short)(long)v;
				case T.TinyInt: return (byte)(long)v;
				case T.Bit: return (long)v != 0;
				case T.Float: return (double)v;
				case T.Decimal: return Math.Round((decimal)(double)v, t.Scale);
				case T.DateTime: return ParseDt(v);
				case T.Guid: return System.Guid.Parse((string)v);
			}
			return v;
		}

		/// <summary>The type of a value whose column type is not known.</summary>
		public static SType Of(object v)
		{
			if (v is long) return (long)v >= int.MinValue && (long)v <= int.MaxValue ? SType.Int : SType.BigInt;
			if (v is double) return SType.Float;
			if (v is byte[]) return SType.Bin;
			if (v is string) return SType.Str;
			return SType.Unknown;
		}

		/// <summary>Stored form of a CLR value from a client parameter.</summary>
		public static object FromClr(object v)
		{
			if (IsNull(v)) return null;
			if (v is DateTime) return Dt((DateTime)v);
			if (v is Guid) return v.ToString().ToUpperInvariant();
			if (v is bool) return (bool)v ? 1L : 0L;
			if (v is int || v is short || v is byte || v is long) return Convert.ToInt64(v);
			if (v is decimal || v is float) return Convert.ToDouble(v);
			return v;
		}
	}
}
