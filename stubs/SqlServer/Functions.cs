// Stands in for Microsoft SQL Server (see Program.cs): the T-SQL built-in functions and operators that SQLite lacks,
// registered on every SQLite connection as tsql_* functions.
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn
{
	static class Functions
	{
		/// <summary>The SQL Server error raised inside a function; SQLite only passes its text on.</summary>
		[ThreadStatic] public static SqlError Pending;
		static long rv = DateTime.UtcNow.Ticks;
		static readonly ConcurrentDictionary<string, SType> Types = new ConcurrentDictionary<string, SType>();

		public static byte[] CurrentRv() { return Rv(Interlocked.Read(ref rv)); }
		static byte[] Rv(long v) { var b = BitConverter.GetBytes(v); Array.Reverse(b); return b; }
		static object N(object v) { return v is DBNull ? null : v; }
		static object Db(object v) { return v ?? DBNull.Value; }

		static void F1(SqliteConnection c, string name, Func<object, object> f) { c.CreateFunction<object, object>(name, a => Guard(() => f(N(a))), false); }
		static void F2(SqliteConnection c, string name, Func<object, object, object> f) { c.CreateFunction<object, object, object>(name, (a, b) => Guard(() => f(N(a), N(b))), false); }
		static void F3(SqliteConnection c, string name, Func<object, object, object, object> f) { c.CreateFunction<object, object, object, object>(name, (a, b, d) => Guard(() => f(N(a), N(b), N(d))), false); }
		static object Guard(Func<object> f)
		{
			try { return Db(f()); }
			catch (SqlError e) { Pending = e; throw; }
		}

		public static void Register(SqliteConnection c)
		{
			F2(c, "tsql_conv", (v, t) => V.Conv(v, Types.GetOrAdd((string)t, n => SType.Parse(n))));
			F2(c, "tsql_add", Add);
			F2(c, "tsql_div", (a, b) =>
			{
				if (a == null || b == null) return null;
				if (V.ToDouble(b) == 0) throw new SqlError(8134, "Divide by zero error encountered.");
				if (a is long && b is long) return (long)a / (long)b;
				return V.ToDouble(a) / V.ToDouble(b);
			});
			F1(c, "tsql_now", u => V.Dt(Convert.ToInt64(u) == 1 ? DateTime.UtcNow : DateTime.Now));
			F3(c, "tsql_dateadd", (part, n, d) => n == null || d == null ? null : V.Dt(DateAdd((string)part, (long)V.Conv(n, SType.BigInt), V.ParseDt(d))));
			F3(c, "tsql_datediff", (part, a, b) => a == null || b == null ? null : (object)DateDiff((string)part, V.ParseDt(a), V.ParseDt(b)));
			F2(c, "tsql_datepart", (part, d) => d == null ? null : (object)DatePart((string)part, V.ParseDt(d)));
			c.CreateFunction("tsql_newid", () => Guid.NewGuid().ToString().ToUpperInvariant(), false);
			c.CreateFunction("tsql_rv", () => Rv(Interlocked.Increment(ref rv)), false);
			F2(c, "tsql_right", (s, n) => s == null || n == null ? null : V.ToStr(s).Substring(Math.Max(0, V.ToStr(s).Length - (int)Math.Max(0, V.ToDouble(n)))));
			F2(c, "tsql_charindex", (a, s) => a == null || s == null ? null : (object)(long)(V.ToStr(s).IndexOf(V.ToStr(a), StringComparison.OrdinalIgnoreCase) + 1));
			F3(c, "tsql_charindex", (a, s, st) =>
			{
				if (a == null || s == null) return null;
				int from = Math.Max(0, (int)V.ToDouble(st ?? 1L) - 1);
				string str = V.ToStr(s);
				return from > str.Length ? 0L : (long)(str.IndexOf(V.ToStr(a), from, StringComparison.OrdinalIgnoreCase) + 1);
			});
			// A string counts its characters, where SQL Server counts bytes, two per character for
			// nvarchar; every other value that is not byte[] or double gives 4.
			F1(c, "tsql_datalength", v => v == null ? null : v is byte[] ? (long)((byte[])v).Length : v is string ? (long)((string)v).Length : v is double ? 8L : 4L);
			F1(c, "tsql_objname", v => v == null ? null : V.ToStr(v).Split('.').Last().Trim('[', ']', '"'));
			F1(c, "tsql_isnumeric", v => { double d; return v is long || v is double || (v is string && double.TryParse((string)v, System.Globalization.NumberStyles.Any, V.Inv, out d)) ? 1L : 0L; });
			F2(c, "tsql_dbprop", (db, prop) =>
			{
				// Every existing database reports the same fixed values here, unlike SQL Server,
				// which reports each database's own settings; an unknown property gives 0, where
				// SQL Server gives NULL.
				if (db == null || Session.DbPath(V.ToStr(db)) == null) return null;
				switch (V.ToStr(prop).ToLowerInvariant())
				{
					case "recovery": return "SIMPLE";
					case "status": return "ONLINE";
					case "updateability": return "READ_WRITE";
					case "useraccess": return "MULTI_USER";
					case "collation": return "SQL_Latin1_General_CP1_CI_AS";
					case "version": return 706L;
					case "isautoshrink": case "isautocreatestatistics": case "isautoupdatestatistics": return 1L;
				}
				return 0L;
			});
			F1(c, "tsql_math", a => Math1((string)a, 0));
			F2(c, "tsql_math", (a, x) => x == null ? null : Math1((string)a, V.ToDouble(x), x));
			F3(c, "tsql_math", (a, x, y) => x == null || y == null ? null : (object)Math.Pow(V.ToDouble(x), V.ToDouble(y)));
			F2(c, "tsql_str", (f, a) => Str((string)f, a, null));
			F3(c, "tsql_str", (f, a, b) => Str((string)f, a, b));
		}

		static object Math1(string f, double x, object orig = null)
		{
			switch (f)
			{
				case "FLOOR": return orig is long ? orig : Math.Floor(x);
				case "CEILING": return orig is long ? orig : Math.Ceiling(x);
				case "SQRT": return Math.Sqrt(x);
				case "LOG": return Math.Log(x);
				case "LOG10": return Math.Log10(x);
				case "EXP": return Math.Exp(x);
				case "PI": return Math.PI;
				// RAND ignores any seed and draws a fresh value on each call, unlike SQL Server,
				// where the same seed gives the same value.
				case "RAND": return new Random().NextDouble();
			}
			return null;
		}

		static object Str(string f, object a, object b)
		{
			if (a == null) return null;
			switch (f)
			{
				case "REPLICATE": return b == null ? null : string.Concat(Enumerable.Repeat(V.ToStr(a), Math.Max(0, (int)V.ToDouble(b))));
				case "SPACE": return new string(' ', Math.Max(0, (int)V.ToDouble(a)));
				case "REVERSE": return new string(V.ToStr(a).Reverse().ToArray());
				// STR never shortens its result, so a number wider than the length comes back
				// whole, where SQL Server returns asterisks.
				default: return Math.Round(V.ToDouble(a)).ToString(V.Inv).PadLeft(b == null ? 10 : (int)V.ToDouble(b));
			}
		}

		public static object Neg(object v) { return v == null ? null : v is long ? (object)(-(long)v) : -V.ToDouble(v); }

		/// <summary>T-SQL '+': strings concatenate; a string meeting a number is converted to a number.</summary>
		public static object Add(object a, object b)
		{
			if (a == null || b == null) return null;
			if (a is string && b is string) return (string)a + (string)b;
			if (a is byte[] && b is byte[]) return ((byte[])a).Concat((byte[])b).ToArray();
			if ((a is string || b is string) && !(a is double || b is double))
			{
				object s = a is string ? a : b;
				long l;
				if (!long.TryParse(((string)s).Trim(), out l)) throw new SqlError(245, "Conversion failed when converting the varchar value '" + s + "' to data type int.");
				return a is string ? l + Convert.ToInt64(b) : Convert.ToInt64(a) + l;
			}
			if (a is long && b is long) return (long)a + (long)b;
			return V.ToDouble(a) + V.ToDouble(b);
		}

		static DateTime DateAdd(string part, long n, DateTime d)
		{
			switch (part)
			{
				case "year": case "yy": case "yyyy": return d.AddYears((int)n);
				case "quarter": case "qq": case "q": return d.AddMonths((int)n * 3);
				case "month": case "mm": case "m": return d.AddMonths((int)n);
				case "week": case "wk": case "ww": return d.AddDays(7 * n);
				case "hour": case "hh": return d.AddHours(n);
				case "minute": case "mi": case "n": return d.AddMinutes(n);
				case "second": case "ss": case "s": return d.AddSeconds(n);
				case "millisecond": case "ms": return d.AddMilliseconds(n);
				default: return d.AddDays(n);
			}
		}

		static long DateDiff(string part, DateTime a, DateTime b)
		{
			switch (part)
			{
				case "year": case "yy": case "yyyy": return b.Year - a.Year;
				case "quarter": case "qq": case "q": return (b.Year * 4 + (b.Month - 1) / 3) - (a.Year * 4 + (a.Month - 1) / 3);
				case "month": case "mm": case "m": return (b.Year * 12 + b.Month) - (a.Year * 12 + a.Month);
				case "week": case "wk": case "ww": return ((b.Date.AddDays(-(int)b.DayOfWeek)) - a.Date.AddDays(-(int)a.DayOfWeek)).Days / 7;
				case "hour": case "hh": return (long)(Trunc(b, TimeSpan.TicksPerHour) - Trunc(a, TimeSpan.TicksPerHour)) / TimeSpan.TicksPerHour;
				case "minute": case "mi": case "n": return (long)(Trunc(b, TimeSpan.TicksPerMinute) - Trunc(a, TimeSpan.TicksPerMinute)) / TimeSpan.TicksPerMinute;
				case "second": case "ss": case "s": return (long)(Trunc(b, TimeSpan.TicksPerSecond) - Trunc(a, TimeSpan.TicksPerSecond)) / TimeSpan.TicksPerSecond;
				case "millisecond": case "ms": return (long)(b - a).TotalMilliseconds;
				default: return (b.Date - a.Date).Days;
			}
		}
		static long Trunc(DateTime d, long unit) { return d.Ticks - d.Ticks % unit; }

		static long DatePart(string part, DateTime d)
		{
			switch (part)
			{
				case "year": case "yy": case "yyyy": return d.Year;
				case "quarter": case "qq": case "q": return (d.Month - 1) / 3 + 1;
				case "month": case "mm": case "m": return d.Month;
				case "dayofyear": case "dy": case "y": return d.DayOfYear;
				case "week": case "wk": case "ww": return (d.DayOfYear + (int)new DateTime(d.Year, 1, 1).DayOfWeek - 1) / 7 + 1;
				// Weekday numbering is fixed with Sunday as 1, as under SQL Server's default
				// DATEFIRST 7 for us_english; SET DATEFIRST has no effect here.
				case "weekday": case "dw": return (int)d.DayOfWeek + 1;
				case "hour": case "hh": return d.Hour;
				case "minute": case "mi": case "n": return d.Minute;
				case "second": case "ss": case "s": return d.Second;
				case "millisecond": case "ms": return d.Millisecond;
				default: return d.Day;
			}
		}
	}
}
