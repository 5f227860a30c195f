// Stands in for Microsoft SQL Server (see Program.cs): one client session. Runs T-SQL batches, procedures and
// sp_executesql over a SQLite database file per SQL Server database; control flow, variables, cursors, EXEC and
// transactions are run here, every statement that touches data is translated (Translate.cs) and run by SQLite.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn
{
	interface IOut
	{
		void Result(List<Item> cols, List<SType> types, List<object[]> rows);
		void Done(ushort curCmd, long count, bool hasCount, bool inProc);
		void Info(string msg);
		void EnvDb(string newDb, string oldDb);
	}

	class Var { public SType Type; public object Val; public Cursor Cur; }
	class Cursor { public Batch B; public int S0, S1; public List<object[]> Rows; public int Pos = -1; public List<Item> Cols; public List<SType> Types; }
	class Frame
	{
		public Dictionary<string, Var> Vars = new Dictionary<string, Var>(StringComparer.OrdinalIgnoreCase);
		public Dictionary<string, Cursor> Cursors = new Dictionary<string, Cursor>(StringComparer.OrdinalIgnoreCase);
		public bool InProc; public int Ret, Depth;
	}
	class RpcParam { public string Name; public SType Type; public object Val; public bool Out; }
	enum Flow { Next, Break, Continue, Return }

	partial class Session : ISchema
	{
		public static string DataDir;
		public static readonly ConcurrentDictionary<int, Session> All = new ConcurrentDictionary<int, Session>();
		static readonly ConcurrentDictionary<string, ProcDef> ProcCache = new ConcurrentDictionary<string, ProcDef>();
		static int nextSpid = 50, schemaVersion;
		int cacheVersion;
		const int MaxSteps = 5000000;
		public const string Version = "Microsoft SQL Server 2000 - 8.00.2039 (SQL Server stand-in on SQLite)";

		public int Spid; public string Login = "sa", Db, LoginDb, App = "";
		public IOut Out; public Action Kill;
		SqliteConnection Conn;
		readonly Dictionary<string, List<Col>> cache = new Dictionary<string, List<Col>>(StringComparer.OrdinalIgnoreCase);
		string Trig; object Identity; long RowCount; long FetchStatus = -1; int TranCount; bool NoCount;
		readonly Dictionary<string, Cursor> Global = new Dictionary<string, Cursor>(StringComparer.OrdinalIgnoreCase);
		Frame F = new Frame();
		public readonly Dictionary<int, string[]> Prepared = new Dictionary<int, string[]>();
		public int NextHandle = 1;
		int steps;

		public Session() { Spid = Interlocked.Increment(ref nextSpid); All[Spid] = this; }
		public void Close() { Session s; All.TryRemove(Spid, out s); if (Conn != null) Conn.Dispose(); Conn = null; }

		// ------------------------------------------------------------------ databases
		public static string DbPath(string name)
		{
			foreach (var f in Directory.GetFiles(DataDir, "*.sqlite"))
				if (Path.GetFileNameWithoutExtension(f).Equals(name, StringComparison.OrdinalIgnoreCase)) return f;
			return null;
		}

		public static void CreateDb(string name)
		{
			if (name.Length == 0 || name.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0) throw new SqlError(15151, "Cannot create the database '" + name + "': the name is not valid here.");
			if (DbPath(name) != null) throw new SqlError(1801, "Database '" + name + "' already exists. Choose a different database name.");
			using (var c = Connect(Path.Combine(DataDir, name + ".sqlite"))) { }
		}

		static SqliteConnection Connect(string path)
		{
			var c = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = path, Pooling = false, DefaultTimeout = 60 }.ToString());
			c.Open();
			int dqs;
			SQLitePCL.raw.sqlite3_db_config(c.Handle, 1013, 0, out dqs); // SQLITE_DBCONFIG_DQS_DML off: "x" is always a name
			SQLitePCL.raw.sqlite3_db_config(c.Handle, 1014, 0, out dqs); // SQLITE_DBCONFIG_DQS_DDL off
			Functions.Register(c);
			using (var cmd = c.CreateCommand())
			{
				cmd.CommandText = @"PRAGMA journal_mode=WAL; PRAGMA synchronous=OFF; PRAGMA foreign_keys=ON; PRAGMA busy_timeout=60000;
CREATE TABLE IF NOT EXISTS __procs(name TEXT PRIMARY KEY COLLATE NOCASE, src TEXT);
CREATE TEMP VIEW sysobjects AS SELECT m.rowid AS id, m.name AS name, CASE m.type WHEN 'view' THEN 'V' ELSE 'U' END AS xtype,
 CASE m.type WHEN 'view' THEN 'V' ELSE 'U' END AS type, 1 AS uid, 0 AS parent_obj, '2000-01-01 00:00:00.000' AS crdate
 FROM main.sqlite_master m WHERE m.type IN ('table','view') AND m.name NOT LIKE 'sqlite!_%' ESCAPE '!' AND m.name NOT LIKE '!_!_%' ESCAPE '!'
 UNION ALL SELECT 1000000 + p.rowid, p.name, 'P', 'P', 1, 0, '2000-01-01 00:00:00.000' FROM main.__procs p;
CREATE TEMP TABLE sysdatabases(name nvarchar(128), dbid smallint, sid varbinary, mode smallint, status int, crdate datetime, cmptlevel tinyint, filename nvarchar(260));
CREATE TEMP TABLE sysprocesses(spid smallint, kpid smallint, blocked smallint, dbid smallint, uid smallint, loginame nvarchar(128), hostname nvarchar(128),
 program_name nvarchar(128), status nvarchar(30), cmd nvarchar(16), login_time datetime, last_batch datetime);";
				cmd.ExecuteNonQuery();
			}
			return c;
		}

		public void Use(string name)
		{
			string path = DbPath(name);
			if (path == null) throw new SqlError(911, "Database '" + name + "' does not exist. Make sure that the name is entered correctly.");
			if (TranCount > 0) throw new SqlError(40000, "USE inside an open transaction is not supported by this SQL Server stand-in.");
			var c = Connect(path);
			if (Conn != null) Conn.Dispose();
			Conn = c;
			string old = Db;
			Db = Path.GetFileNameWithoutExtension(path);
			cache.Clear();
			if (old != null && Out != null) Out.EnvDb(Db, old);
		}

		/// <summary>The client's pool hands the connection to a new user: back to the login database, no open transaction.</summary>
		public void Reset()
		{
			if (TranCount > 0) NonQuery("ROLLBACK", null);
			TranCount = 0; Global.Clear(); Prepared.Clear(); NoCount = false; Identity = null; F = new Frame();
			if (!string.Equals(Db, LoginDb, StringComparison.OrdinalIgnoreCase)) { var o = Out; Out = null; Use(LoginDb); Out = o; }
		}

		void RefreshSys()
		{
			var names = new List<string> { "master", "tempdb", "model", "msdb" };
			names.AddRange(Directory.GetFiles(DataDir, "*.sqlite").Select(f => Path.GetFileNameWithoutExtension(f)).Where(n => !n.Equals("master", StringComparison.OrdinalIgnoreCase)).OrderBy(n => n, StringComparer.OrdinalIgnoreCase));
			Func<string, int> id = n => names.FindIndex(x => x.Equals(n, StringComparison.OrdinalIgnoreCase)) + 1;
			NonQuery("DELETE FROM temp.sysdatabases; DELETE FROM temp.sysprocesses", null);
			foreach (var n in names)
				Run("INSERT INTO temp.sysdatabases(name, dbid, mode, status, crdate, cmptlevel, filename) VALUES (@a, @b, 0, 0, '2000-01-01 00:00:00.000', 110, @c)", n, id(n), Path.Combine(DataDir, n + ".sqlite"));
			// Unlike SQL Server's sysprocesses, each session shows the same fixed host, status and
			// command text, and its login and last-batch times are the moment of the refresh.
			foreach (var s in All.Values)
				Run("INSERT INTO temp.sysprocesses(spid, kpid, blocked, dbid, uid, loginame, hostname, program_name, status, cmd, login_time, last_batch) VALUES (@a, 0, 0, @b, 1, @c, 'localhost', @d, 'sleeping', 'AWAITING COMMAND', tsql_now(0), tsql_now(0))", s.Spid, id(s.Db ?? "master"), s.Login, s.App);
		}

		void Run(string sql, params object[] args)
		{
			using (var c = Conn.CreateCommand())
			{
				c.CommandText = sql;
				for (int i = 0; i < args.Length; i++) c.Parameters.AddWithValue("@" + (char)('a' + i), args[i] ?? DBNull.Value);
				c.ExecuteNonQuery();
			}
		}

		// ------------------------------------------------------------------ ISchema
		public List<Col> Columns(string table)
		{
			if (Trig != null && (table.Equals("inserted", StringComparison.OrdinalIgnoreCase) || table.Equals("deleted", StringComparison.OrdinalIgnoreCase))) table = Trig;
			string schema = "main", name = table;
			if (table.StartsWith("temp.", StringComparison.OrdinalIgnoreCase)) { schema = "temp"; name = table.Substring(5); }
			else if (table.StartsWith("#")) schema = "temp";
			List<Col> cols;
			if (cacheVersion != schemaVersion) { cache.Clear(); cacheVersion = schemaVersion; }
			if (cache.TryGetValue(schema + "." + name, out cols)) return cols;
			cols = new List<Col>();
			string sql = null;
			using (var c = Conn.CreateCommand())
			{
				c.CommandText = "SELECT sql FROM " + schema + ".sqlite_master WHERE name = @a COLLATE NOCASE";
				c.Parameters.AddWithValue("@a", name);
				sql = c.ExecuteScalar() as string;
				c.CommandText = "PRAGMA " + schema + ".table_info(" + Tr.Q(name) + ")";
				using (var r = c.ExecuteReader())
					while (r.Read())
					{
						string ty = r.GetString(2);
						cols.Add(new Col { Name = r.GetString(1), Type = SType.Parse(ty) ?? SType.Unknown, Identity = r.GetInt32(5) > 0 && ty.Equals("INTEGER", StringComparison.OrdinalIgnoreCase) && sql != null && sql.Contains("AUTOINCREMENT") });
					}
			}
			if (cols.Count == 0) return null;
			cache[schema + "." + name] = cols;
			return cols;
		}

		public SType VarType(string name)
		{
			Var v;
			if (!F.Vars.TryGetValue(name, out v)) throw new SqlError(137, "Must declare the scalar variable \"@" + name + "\".");
			if (v.Type.Kind == T.Cursor) throw new SqlError(137, "Must declare the scalar variable \"@" + name + "\".");
			return v.Type;
		}

		object Param(string n)
		{
			if (n.StartsWith("v_")) { Var v; return F.Vars.TryGetValue(n.Substring(2), out v) ? v.Val : null; }
			switch (n.Substring(2))
			{
				case "identity": return Identity;
				case "rowcount": return RowCount;
				case "fetch_status": return FetchStatus;
				case "spid": return (long)Spid;
				case "version": return Version;
				case "trancount": return (long)TranCount;
				// These globals return fixed values, whatever the server's real name or SET
				// DATEFIRST. For example, @@datefirst is always 7 here.
				case "servername": return "localhost";
				case "servicename": return "MSSQLSERVER";
				case "language": return "us_english";
				case "dbname": return Db;
				case "login": return Login;
				case "dbts": return Functions.CurrentRv();
				case "datefirst": return 7L;
				case "nestlevel": return (long)F.Depth;
			}
			// Any global this switch does not list reads as 0.
			return 0L;
		}

		SqliteCommand Cmd(string sql, IEnumerable<string> pars)
		{
			var c = Conn.CreateCommand();
			c.CommandText = sql;
			c.CommandTimeout = 0;
			if (pars != null) foreach (var n in pars) c.Parameters.AddWithValue("@" + n, Param(n) ?? DBNull.Value);
			return c;
		}

		int NonQuery(string sql, IEnumerable<string> pars)
		{
			using (var c = Cmd(sql, pars)) return Sqlite(() => c.ExecuteNonQuery());
		}

		/// <summary>SQLite's errors are reported as SQL Server reports the same fault.</summary>
		static R Sqlite<R>(Func<R> f)
		{
			Functions.Pending = null;
			try { return f(); }
			catch (SqliteException e)
			{
				if (Functions.Pending != null) throw Functions.Pending;
				string m = e.Message;
				int i = m.IndexOf("'"), j = m.LastIndexOf("'");
				if (i >= 0 && j > i) m = m.Substring(i + 1, j - i - 1);
				Func<string, string> after = k => m.Substring(m.IndexOf(k) + k.Length).Trim();
				if (m.StartsWith("no such table:")) throw new SqlError(208, "Invalid object name '" + after("no such table:").Replace("main.", "") + "'.");
				if (m.StartsWith("no such column:")) throw new SqlError(207, "Invalid column name '" + after("no such column:").Split('.').Last() + "'.");
				if (m.StartsWith("UNIQUE constraint failed:")) throw new SqlError(2627, "Violation of UNIQUE KEY constraint. Cannot insert duplicate key in object '" + after("failed:").Split('.')[0] + "'.");
				if (m.StartsWith("NOT NULL constraint failed:")) { var tc = after("failed:").Split('.'); throw new SqlError(515, "Cannot insert the value NULL into column '" + tc.Last() + "', table '" + tc[0] + "'; column does not allow nulls. INSERT fails."); }
				if (m.StartsWith("FOREIGN KEY constraint failed")) throw new SqlError(547, "The statement conflicted with a FOREIGN KEY constraint.");
				if (m.Contains("already exists")) { var nm = m.Split(' ').Reverse().Skip(2).FirstOrDefault() ?? ""; throw new SqlError(2714, "There is already an object named " + nm.Replace("\"", "'") + " in the database."); }
				if (m.StartsWith("database is locked")) throw new SqlError(1222, "Lock request time out period exceeded.");
				throw new SqlError(40000, m);
			}
		}

		// ------------------------------------------------------------------ batches
		public void RunBatch(string sql)
		{
			var b = Parser.Parse(sql);
			var fr = new Frame();
			Hoist(b, fr);
			RunFrame(b, b.Body, fr);
		}

		void Hoist(Batch b, Frame fr)
		{
			foreach (var d in b.Decls) if (!fr.Vars.ContainsKey(d.Key)) fr.Vars[d.Key] = new Var { Type = d.Value };
		}

		Flow RunFrame(Batch b, List<Stmt> body, Frame fr)
		{
			var saved = F;
			if (fr.Depth == 0) fr.Depth = saved.Depth + 1;
			if (fr.Depth > 33) throw new SqlError(217, "Maximum stored procedure, function, trigger, or view nesting level exceeded (limit 32).");
			F = fr;
			if (fr.Depth == 1) steps = 0;
			try { return Run(b, body); }
			finally { F = saved; }
		}

		Flow Run(Batch b, List<Stmt> list)
		{
			foreach (var s in list) { var f = Run(b, s); if (f != Flow.Next) return f; }
			return Flow.Next;
		}

		Flow Run(Batch b, Stmt s)
		{
			if (++steps > MaxSteps) throw new SqlError(40000, "The batch ran more than " + MaxSteps + " statements; the SQL Server stand-in stops it.");
			try { return Run1(b, s); }
			catch (SqlError e) { if (e.Line == 0) e.Line = s.Line; throw; }
		}

		Flow Run1(Batch b, Stmt s)
		{
			switch (s)
			{
				case Block k: return Run(b, k.Body);
				case Dml d: RunDml(b, d.S0, d.S1); return Flow.Next;
				case IfS i: return Cond(b, i.C0, i.C1) ? Run(b, i.Then) : i.Else != null ? Run(b, i.Else) : Flow.Next;
				case WhileS w:
					while (Cond(b, w.C0, w.C1))
					{
						var f = Run(b, w.Body);
						if (f == Flow.Break) break;
						if (f == Flow.Return) return f;
					}
					return Flow.Next;
				case DeclareS dc:
					foreach (var v in dc.Vars)
					{
						Var x;
						if (!F.Vars.TryGetValue(v.Item1, out x)) F.Vars[v.Item1] = x = new Var { Type = v.Item2 };
						if (v.Item3 >= 0) x.Val = V.Conv(Eval(b, v.Item3, v.Item4), x.Type);
					}
					return Flow.Next;
				case CursorDecl cd:
					{
						var c = new Cursor { B = b, S0 = cd.S0, S1 = cd.S1 };
						if (cd.Var != null) { Var v; if (!F.Vars.TryGetValue(cd.Var, out v) || v.Type.Kind != T.Cursor) throw new SqlError(137, "Must declare the scalar variable \"@" + cd.Var + "\"."); v.Cur = c; }
						else
						{
							var dict = cd.Local ? F.Cursors : Global;
							if (dict.ContainsKey(cd.Name)) throw new SqlError(16915, "A cursor with the name '" + cd.Name + "' already exists.");
							dict[cd.Name] = c;
						}
						return Flow.Next;
					}
				case SetS st:
					{
						VarType(st.Var);
						var v = F.Vars[st.Var];
						object val = Eval(b, st.E0, st.E1);
						if (st.Op != "=") val = Functions.Add(v.Val, st.Op == "+=" ? val : Functions.Neg(val));
						v.Val = V.Conv(val, v.Type);
						RowCount = 1;
						return Flow.Next;
					}
				case SetOpt so:
					// Only SET NOCOUNT has an effect here. Every other SET option is accepted and
					// ignored, whereas SQL Server applies them.
					if (so.Opt == "NOCOUNT") NoCount = so.Val == "ON";
					return Flow.Next;
				case ExecStr es:
					{
						foreach (var k in es.Pieces) if (k.Kind == K.Var) VarType(k.Text);
						string sql = string.Concat(es.Pieces.Select(k => k.Kind == K.Str ? k.Text : V.ToStr(F.Vars[k.Text].Val ?? "")));
						var nb = Parser.Parse(sql);
						var fr = new Frame { InProc = F.InProc };
						Hoist(nb, fr);
						RunFrame(nb, nb.Body, fr);
						return Flow.Next;
					}
				case ExecProc ep: Exec(b, ep); return Flow.Next;
				case CursorOp co: CursorOp(b, co); return Flow.Next;
				case CreateProc cp:
					{
						if (cp.Trigger) { CreateTrigger(cp.Src); return Flow.Next; }
						var def = Parser.ParseProc(cp.Src);
						bool exists = Scalar("SELECT count(*) FROM __procs WHERE name = @a", def.Name) is long n && n > 0;
						if (exists && !cp.Alter) throw new SqlError(2714, "There is already an object named '" + def.Name + "' in the database.");
						if (!exists && cp.Alter) throw new SqlError(208, "Invalid object name '" + def.Name + "'.");
						if (!exists && Columns(def.Name) != null) throw new SqlError(2714, "There is already an object named '" + def.Name + "' in the database.");
						Run("INSERT OR REPLACE INTO __procs(name, src) VALUES (@a, @b)", def.Name, cp.Src);
						return Flow.Next;
					}
				case Simple sm: return Simple(b, sm);
			}
			throw new SqlError(40000, "Statement not supported by this SQL Server stand-in.");
		}

		/// <summary>CREATE TRIGGER name ON table {INSTEAD OF | AFTER | FOR} events AS statements: a SQLite trigger per event that runs
		/// the statements for each row, with inserted / deleted standing for that row (NEW / OLD).</summary>
		void CreateTrigger(string src)
		{
			var t = Lexer.Lex(src);
			int i = 2;
			Func<string> name = () => { while (t[i + 1].Is(".")) i += 2; return t[i++].Text; };
			string trig = name();
			if (!t[i++].Is("ON")) throw Tr.Syntax(t[i - 1]);
			string table = name(), timing = t[i].Is("INSTEAD") ? "INSTEAD OF" : "AFTER";
			i += t[i].Is("INSTEAD") ? 2 : 1;
			var events = new List<string>();
			while (!t[i].Is("AS")) { if (!t[i].Is(",")) events.Add(t[i].Text.ToUpperInvariant()); if (t[i++].Kind == K.End) throw Tr.Syntax(t[i - 1]); }
			var cols = Columns(table);
			if (cols == null) throw new SqlError(208, "Invalid object name '" + table + "'.");
			var b = Parser.Parse(src.Substring(t[i].Pos + 2));
			foreach (var ev in events)
			{
				var sqls = new List<string>();
				var pseudo = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
				if (ev != "DELETE") pseudo["inserted"] = "(SELECT " + string.Join(", ", cols.Select(c => "NEW." + Tr.Q(c.Name) + " AS " + Tr.Q(c.Name))) + ")";
				if (ev != "INSERT") pseudo["deleted"] = "(SELECT " + string.Join(", ", cols.Select(c => "OLD." + Tr.Q(c.Name) + " AS " + Tr.Q(c.Name))) + ")";
				Trig = table;
				try
				{
					foreach (var s in b.Body)
					{
						var d = s as Dml;
						var plan = d == null ? null : new Tr(b.T, d.S0, d.S1, this) { Pseudo = pseudo }.Statement();
						if (plan == null || plan.Params.Count > 0 || plan.Kind == 'S') throw new SqlError(40000, "Only INSERT, UPDATE and DELETE without variables are supported in a trigger by this SQL Server stand-in.");
						sqls.Add(plan.Sql);
					}
				}
				finally { Trig = null; }
				// SQL Server fires a trigger once per statement, with inserted and deleted holding
				// every affected row. Here a SQLite trigger runs once for each row, so a statement
				// that changes 3 rows runs the body 3 times, each time with a one-row inserted or
				// deleted.
				NonQuery("CREATE TRIGGER " + Tr.Q(trig + "__" + ev) + " " + timing + " " + ev + " ON " + Tr.Q(table) + " FOR EACH ROW BEGIN " + string.Join("; ", sqls) + "; END", null);
			}
			Interlocked.Increment(ref schemaVersion);
			RowCount = 0;
		}

		object Scalar(string sql, params object[] args)
		{
			using (var c = Conn.CreateCommand())
			{
				c.CommandText = sql;
				for (int i = 0; i < args.Length; i++) c.Parameters.AddWithValue("@" + (char)('a' + i), args[i] ?? DBNull.Value);
				return c.ExecuteScalar();
			}
		}

		object Eval(Batch b, int e0, int e1)
		{
			var tr = new Tr(b.T, e0, e1, this);
			var x = tr.Expr();
			tr.Done();
			if (tr.P.Sys) RefreshSys();
			using (var c = Cmd("SELECT " + x.Sql, tr.P.Params))
			{
				var r = Sqlite(() => c.ExecuteScalar());
				return r is DBNull ? null : r;
			}
		}

		bool Cond(Batch b, int c0, int c1)
		{
			var tr = new Tr(b.T, c0, c1, this);
			var x = tr.Expr();
			tr.Done();
			if (tr.P.Sys) RefreshSys();
			using (var c = Cmd("SELECT CASE WHEN " + x.Sql + " THEN 1 ELSE 0 END", tr.P.Params))
				return (long)Sqlite(() => c.ExecuteScalar()) == 1;
		}

		void Done(ushort cmd, long n, bool count) { if (Out != null) Out.Done(cmd, n, count && !NoCount, F.InProc); }

		void RunDml(Batch b, int s0, int s1)
		{
			var plan = new Tr(b.T, s0, s1, this).Statement();
			if (plan.Sys) RefreshSys();
			if (plan.Sql == null) { RowCount = 0; return; }
			switch (plan.Kind)
			{
				case 'S':
					{
						if (plan.Assign && plan.Cols.Any(c => c.Var == null)) throw new SqlError(141, "A SELECT statement that assigns a value to a variable must not be combined with data-retrieval operations.");
						List<SType> types;
						var rows = Query(plan.Sql, plan.Params, plan.Cols, out types);
						RowCount = rows.Count;
						if (plan.Assign)
						{
							foreach (var row in rows)
								for (int i = 0; i < row.Length; i++) { var v = F.Vars[plan.Cols[i].Var]; v.Val = V.Conv(row[i], v.Type); }
						}
						else { Out.Result(plan.Cols, types, rows); Done(0xC1, rows.Count, true); }
						return;
					}
				case 'I': case 'U': case 'D':
					{
						int n = NonQuery(plan.Sql, plan.Params);
						RowCount = n;
						if (plan.Kind == 'I')
						{
							var cols = Columns(plan.Table);
							Identity = n > 0 && cols != null && cols.Any(c => c.Identity) ? Scalar("SELECT last_insert_rowid()") : null;
						}
						Done((ushort)(plan.Kind == 'I' ? 0xC3 : plan.Kind == 'U' ? 0xC5 : 0xC4), n, true);
						return;
					}
				default:
					NonQuery(plan.Sql, plan.Params);
					foreach (var a in plan.After) NonQuery(a, null);
					Interlocked.Increment(ref schemaVersion);
					RowCount = 0;
					return;
			}
		}

		static readonly HashSet<string> Storage = new HashSet<string> { "INTEGER", "REAL", "TEXT", "BLOB" };

		List<object[]> Query(string sql, IEnumerable<string> pars, List<Item> items, out List<SType> types)
		{
			var rows = new List<object[]>();
			string[] decl = null;
			using (var c = Cmd(sql, pars))
				Sqlite(() =>
				{
					using (var r = c.ExecuteReader())
					{
						decl = new string[r.FieldCount];
						while (r.Read())
						{
							var row = new object[r.FieldCount];
							for (int i = 0; i < row.Length; i++) row[i] = r.IsDBNull(i) ? null : r.GetValue(i);
							if (rows.Count == 0) for (int i = 0; i < row.Length; i++) try { decl[i] = r.GetDataTypeName(i); } catch { }
							rows.Add(row);
						}
					}
					return 0;
				});
			types = new List<SType>();
			for (int i = 0; i < decl.Length; i++)
			{
				SType ty = items != null && i < items.Count ? items[i].Type : null;
				if (ty == null || ty.Kind == T.Unknown) ty = decl[i] != null && !Storage.Contains(decl[i]) ? SType.Parse(decl[i]) : null;
				if (ty == null || ty.Kind == T.Unknown)
				{
					ty = SType.Int;
					foreach (var row in rows)
					{
						var vt = V.Of(row[i]);
						if (vt.Kind == T.Str || (vt.Kind == T.Float && ty.Kind != T.Str) || (vt.Kind == T.BigInt && ty.Kind == T.Int) || (vt.Kind == T.Bin && ty.Kind == T.Int)) ty = vt;
					}
				}
				types.Add(ty);
			}
			return rows;
		}

		// ------------------------------------------------------------------ cursors
		Cursor FindCursor(string name, string var)
		{
			if (var != null)
			{
				Var v;
				if (!F.Vars.TryGetValue(var, out v)) throw new SqlError(137, "Must declare the scalar variable \"@" + var + "\".");
				if (v.Cur == null) throw new SqlError(16950, "The variable '@" + var + "' does not currently have a cursor allocated to it.");
				return v.Cur;
			}
			Cursor c;
			if (F.Cursors.TryGetValue(name, out c) || Global.TryGetValue(name, out c)) return c;
			throw new SqlError(16916, "A cursor with the name '" + name + "' does not exist.");
		}

		void CursorOp(Batch b, CursorOp co)
		{
			var c = FindCursor(co.Name, co.Var);
			switch (co.Op)
			{
				case "OPEN":
					{
						if (c.Rows != null) throw new SqlError(16905, "The cursor is already open.");
						var plan = new Tr(c.B.T, c.S0, c.S1, this).Statement();
						if (plan.Sys) RefreshSys();
						// The cursor reads all of its rows at OPEN and then works from that copy.
						// Later changes to the tables are not seen, as they can be with SQL
						// Server's default cursors.
						c.Rows = Query(plan.Sql, plan.Params, plan.Cols, out c.Types);
						c.Cols = plan.Cols; c.Pos = -1;
						RowCount = 0;
						return;
					}
				case "FETCH":
					{
						if (c.Rows == null) throw new SqlError(16917, "Cursor is not open.");
						int n = co.N1 > co.N0 ? Convert.ToInt32(Eval(b, co.N0, co.N1)) : 0;
						int pos = co.Dir == "NEXT" ? c.Pos + 1 : co.Dir == "PRIOR" ? c.Pos - 1 : co.Dir == "FIRST" ? 0 : co.Dir == "LAST" ? c.Rows.Count - 1
							: co.Dir == "ABSOLUTE" ? (n >= 0 ? n - 1 : c.Rows.Count + n) : c.Pos + n;
						bool ok = pos >= 0 && pos < c.Rows.Count;
						c.Pos = Math.Max(-1, Math.Min(c.Rows.Count, pos));
						FetchStatus = ok ? 0 : -1;
						RowCount = ok ? 1 : 0;
						if (co.Into != null)
						{
							if (co.Into.Count != c.Cols.Count) throw new SqlError(16924, "Cursorfetch: The number of variables declared in the INTO list must match that of selected columns.");
							if (ok) for (int i = 0; i < co.Into.Count; i++) { VarType(co.Into[i]); var v = F.Vars[co.Into[i]]; v.Val = V.Conv(c.Rows[c.Pos][i], v.Type); }
						}
						else { Out.Result(c.Cols, c.Types, ok ? new List<object[]> { c.Rows[c.Pos] } : new List<object[]>()); Done(0xC1, ok ? 1 : 0, true); }
						return;
					}
				case "CLOSE":
					if (c.Rows == null) throw new SqlError(16917, "Cursor is not open.");
					c.Rows = null; RowCount = 0;
					return;
				case "DEALLOCATE":
					if (co.Var != null) F.Vars[co.Var].Cur = null;
					else if (!F.Cursors.Remove(co.Name)) Global.Remove(co.Name);
					RowCount = 0;
					return;
			}
		}

		// ------------------------------------------------------------------ other statements
		Flow Simple(Batch b, Simple s)
		{
			switch (s.Op)
			{
				// BEGIN IMMEDIATE takes SQLite's write lock on the whole database file as soon as
				// the outermost BEGIN TRANSACTION runs. SQL Server locks only the rows and pages
				// that are used, and only when they are used.
				case "BEGINTRAN": if (TranCount++ == 0) NonQuery("BEGIN IMMEDIATE", null); RowCount = 0; break;
				case "COMMIT":
					if (TranCount == 0) throw new SqlError(3902, "The COMMIT TRANSACTION request has no corresponding BEGIN TRANSACTION.");
					if (--TranCount == 0) NonQuery("COMMIT", null);
					RowCount = 0; break;
				case "ROLLBACK":
					if (TranCount == 0) throw new SqlError(3903, "The ROLLBACK TRANSACTION request has no corresponding BEGIN TRANSACTION.");
					TranCount = 0; NonQuery("ROLLBACK", null); RowCount = 0; break;
				case "RETURN": F.Ret = s.E1 > s.E0 ? (int)(long)V.Conv(Eval(b, s.E0, s.E1) ?? 0L, SType.Int) : 0; return Flow.Return;
				case "BREAK": return Flow.Break;
				case "CONTINUE": return Flow.Continue;
				case "PRINT": Out.Info(V.ToStr(Eval(b, s.E0, s.E1) ?? "")); RowCount = 0; break;
				case "KILL":
					{
						int id = (int)(long)V.Conv(Eval(b, s.E0, s.E1), SType.Int);
						Session o;
						if (id == Spid) throw new SqlError(6104, "Cannot use KILL to kill your own process.");
						if (!All.TryGetValue(id, out o)) throw new SqlError(6106, "Process ID " + id + " is not an active process ID.");
						if (o.Kill != null) o.Kill();
						break;
					}
				case "WAITFOR":
					{
						TimeSpan ts;
						if (s.Arg == null && TimeSpan.TryParse(V.ToStr(Eval(b, s.E0, s.E1)).Trim(), V.Inv, out ts)) Thread.Sleep(TimeSpan.FromMilliseconds(Math.Min(ts.TotalMilliseconds, 60000)));
						break;
					}
				case "RAISERROR": Raiserror(b, s); break;
				case "USE": Use(s.Arg); RowCount = 0; break;
				case "CREATEDB": CreateDb(s.Arg); break;
				case "DROPDB": case "DROPDB?":
					{
						string path = DbPath(s.Arg);
						if (path == null) { if (s.Op == "DROPDB") throw new SqlError(3701, "Cannot drop the database '" + s.Arg + "', because it does not exist or you do not have permission."); break; }
						if (All.Values.Any(x => string.Equals(x.Db, s.Arg, StringComparison.OrdinalIgnoreCase)) || s.Arg.Equals("master", StringComparison.OrdinalIgnoreCase))
							throw new SqlError(3702, "Cannot drop database \"" + s.Arg + "\" because it is currently in use.");
						foreach (var f in new[] { path, path + "-wal", path + "-shm" }) if (File.Exists(f)) File.Delete(f);
						break;
					}
				case "DROPPROC": case "DROPPROC?":
					{
						int n;
						using (var c = Conn.CreateCommand()) { c.CommandText = "DELETE FROM __procs WHERE name = @a"; c.Parameters.AddWithValue("@a", s.Arg); n = c.ExecuteNonQuery(); }
						if (n == 0 && s.Op == "DROPPROC") throw new SqlError(3701, "Cannot drop the procedure '" + s.Arg + "', because it does not exist or you do not have permission.");
						break;
					}
			}
			return Flow.Next;
		}

		void Raiserror(Batch b, Simple s)
		{
			var tr = new Tr(b.T, s.E0, s.E1, this);
			var xs = new List<X> { tr.Expr() };
			while (tr.Pos < s.E1) { if (!b.T[tr.Pos].Is(",")) throw tr.Syntax(); var t2 = new Tr(b.T, tr.Pos + 1, s.E1, this); xs.Add(t2.Expr()); foreach (var n in t2.P.Params) tr.P.Params.Add(n); tr = t2; }
			var ps = new HashSet<string>();
			var sqls = new List<string>();
			for (int i = 0; i < xs.Count; i++) sqls.Add(xs[i].Sql);
			foreach (var k in b.T.Skip(s.E0).Take(s.E1 - s.E0)) if (k.Kind == K.Var) ps.Add("v_" + k.Text.ToLowerInvariant()); else if (k.Kind == K.GVar) ps.Add("g_" + k.Text.ToLowerInvariant());
			List<SType> types;
			var row = Query("SELECT " + string.Join(", ", sqls), ps, null, out types)[0];
			string fmt = V.ToStr(row[0] ?? ""), msg = "";
			int a = 3;
			for (int i = 0; i < fmt.Length; i++)
			{
				if (fmt[i] != '%' || i + 1 >= fmt.Length) { msg += fmt[i]; continue; }
				if (fmt[i + 1] == '%') { msg += '%'; i++; continue; }
				int j = i + 1;
				while (j < fmt.Length && !char.IsLetter(fmt[j])) j++;
				// Every % placeholder takes the next argument as text, and the flags, width and
				// precision between % and the type letter are skipped. SQL Server honours these;
				// here '%5d' with 7 gives "7", not "    7". Missing arguments print "(null)".
				msg += a < row.Length ? V.ToStr(row[a++] ?? "(null)") : "(null)";
				i = j;
			}
			int sev = row.Length > 1 ? Convert.ToInt32(row[1]) : 16;
			// Severity 10 or lower becomes an informational message. A higher severity raises
			// error 50000 with its class capped at 18, so severities above 18 do not end the
			// connection as SQL Server does.
			if (sev <= 10) Out.Info(msg);
			else throw new SqlError(50000, msg) { Class = (byte)Math.Min(sev, 18) };
		}

		// ------------------------------------------------------------------ procedures
		void Exec(Batch b, ExecProc ep)
		{
			string name = ep.Proc;
			if (ep.ProcVar != null) { VarType(ep.ProcVar); name = V.ToStr(F.Vars[ep.ProcVar].Val); }
			var args = new List<RpcParam>();
			foreach (var a in ep.Args)
			{
				var p = new RpcParam { Name = a.Name, Out = a.Out };
				if (a.Default) p.Val = Default;
				else if (a.Val.Kind == K.Var) { p.Type = VarType(a.Val.Text); p.Val = F.Vars[a.Val.Text].Val; }
				else if (a.Val.Kind == K.GVar) p.Val = Param("g_" + a.Val.Text.ToLowerInvariant());
				else if (a.Val.Kind == K.Num) { long l; p.Val = long.TryParse(a.Val.Text, out l) ? (object)l : V.ToDouble(a.Val.Text); }
				else if (a.Val.Is("NULL")) p.Val = null;
				else p.Val = a.Val.Text;
				if (a.Neg) p.Val = Functions.Neg(p.Val);
				args.Add(p);
			}
			int ret = Call(name, args);
			for (int i = 0; i < args.Count; i++)
				if (ep.Args[i].Out && ep.Args[i].Val != null && ep.Args[i].Val.Kind == K.Var) { var v = F.Vars[ep.Args[i].Val.Text]; v.Val = V.Conv(args[i].Val, v.Type); }
			if (ep.Ret != null) { VarType(ep.Ret); F.Vars[ep.Ret].Val = (long)ret; }
		}

		static readonly object Default = new object();
		static readonly HashSet<string> NoOps = new HashSet<string>(StringComparer.OrdinalIgnoreCase) {
			"sp_grantlogin", "sp_revokelogin", "sp_denylogin", "sp_grantdbaccess", "sp_revokedbaccess", "sp_adduser", "sp_dropuser", "sp_addrolemember",
			"sp_droprolemember", "sp_addsrvrolemember", "sp_dropsrvrolemember", "sp_addlogin", "sp_droplogin", "sp_defaultdb", "sp_changedbowner", "sp_password" };

		/// <summary>Runs a procedure (a system one, or one made by CREATE PROCEDURE); output values are put back into args.</summary>
		public int Call(string name, List<RpcParam> args)
		{
			// These login, user and role procedures return 0 and change nothing, unlike SQL
			// Server, where they create, drop or alter logins, users and memberships.
			if (NoOps.Contains(name)) return 0;
			Func<int, object> arg = i => i < args.Count && args[i].Val != Default ? args[i].Val : null;
			var sv = new SType(T.Str) { Len = 128 };
			switch (name.ToLowerInvariant())
			{
				case "sp_executesql": return ExecuteSql(V.ToStr(arg(0)), args.Count > 1 ? V.ToStr(arg(1)) : null, args.Skip(2).ToList());
				case "xp_msver":
					{
						var rows = new List<object[]> {
							new object[] { 1L, "ProductName", null, "Microsoft SQL Server" }, new object[] { 2L, "ProductVersion", 524288L, "8.00.2039" },
							new object[] { 3L, "Language", 1033L, "English (United States)" }, new object[] { 4L, "Platform", null, "NT x64" } };
						Out.Result(new[] { "Index", "Name", "Internal_Value", "Character_Value" }.Select(n => new Item { Name = n }).ToList(), new List<SType> { SType.SmallInt, sv, SType.Int, sv }, rows);
						Done(0xC1, rows.Count, true);
						return 0;
					}
				case "sp_helpuser":
					{
						// SQL Server lists every user of the database; this returns only one fixed
						// dbo row in the db_owner role for the current login.
						var names = new[] { "UserName", "RoleName", "LoginName", "DefDBName", "DefSchemaName", "UserID", "SID" };
						Out.Result(names.Select(n => new Item { Name = n }).ToList(), new List<SType> { sv, sv, sv, sv, sv, SType.SmallInt, SType.Bin },
							new List<object[]> { new object[] { "dbo", "db_owner", Login, "master", "dbo", 1L, new byte[] { 1 } } });
						Done(0xC1, 1, true);
						return 0;
					}
			}
			var src = Scalar("SELECT src FROM __procs WHERE name = @a", name) as string;
			if (src == null) throw new SqlError(2812, "Could not find stored procedure '" + name + "'.");
			var def = ProcCache.GetOrAdd(src, Parser.ParseProc);
			var fr = new Frame { InProc = true };
			Hoist(def.B, fr);
			var given = new bool[def.Params.Count];
			for (int i = 0; i < args.Count; i++)
			{
				int k = args[i].Name == null ? i : def.Params.FindIndex(x => x.Item1.Equals(args[i].Name.TrimStart('@'), StringComparison.OrdinalIgnoreCase));
				if (k < 0 || k >= def.Params.Count)
					throw new SqlError(8145, args[i].Name == null ? "Procedure or function " + def.Name + " has too many arguments specified." : args[i].Name + " is not a parameter for procedure " + def.Name + ".");
				if (args[i].Val == Default) continue;
				fr.Vars[def.Params[k].Item1].Val = V.Conv(args[i].Val, def.Params[k].Item2);
				given[k] = true;
			}
			var saved = F;
			F = fr;
			try
			{
				for (int k = 0; k < def.Params.Count; k++)
					if (!given[k])
					{
						if (def.Params[k].Item4 < 0) throw new SqlError(201, "Procedure or function '" + def.Name + "' expects parameter '@" + def.Params[k].Item1 + "', which was not supplied.");
						fr.Vars[def.Params[k].Item1].Val = V.Conv(Eval(def.B, def.Params[k].Item4, def.Params[k].Item5), def.Params[k].Item2);
					}
			}
			finally { F = saved; }
			RunFrame(def.B, def.B.Body, fr);
			for (int i = 0; i < args.Count; i++)
			{
				int k = args[i].Name == null ? i : def.Params.FindIndex(x => x.Item1.Equals(args[i].Name.TrimStart('@'), StringComparison.OrdinalIgnoreCase));
				if (args[i].Out && def.Params[k].Item3) { args[i].Val = fr.Vars[def.Params[k].Item1].Val; args[i].Type = def.Params[k].Item2; }
			}
			return fr.Ret;
		}

		/// <summary>sp_executesql: the statement runs with the declared parameters as its variables.</summary>
		public int ExecuteSql(string stmt, string decl, List<RpcParam> args)
		{
			var fr = new Frame { InProc = true };
			var declared = new List<Tuple<string, SType>>();
			if (!string.IsNullOrWhiteSpace(decl))
			{
				var toks = Lexer.Lex(decl);
				int p = 0;
				while (toks[p].Kind == K.Var)
				{
					string n = toks[p++].Text;
					if (toks[p].Is("AS")) p++;
					var tr = new Tr(toks, p, toks.Count, null);
					var ty = tr.TypeSpec(); p = tr.Pos;
					if (toks[p].Is("OUTPUT") || toks[p].Is("OUT")) p++;
					declared.Add(Tuple.Create(n, ty));
					fr.Vars[n] = new Var { Type = ty };
					if (!toks[p].Is(",")) break;
					p++;
				}
			}
			for (int i = 0; i < args.Count; i++)
			{
				string n = args[i].Name != null ? args[i].Name.TrimStart('@') : i < declared.Count ? declared[i].Item1 : null;
				Var v;
				if (n == null || !fr.Vars.TryGetValue(n, out v)) throw new SqlError(8145, "@" + n + " is not a parameter for procedure sp_executesql.");
				v.Val = args[i].Val == Default ? null : V.Conv(args[i].Val, v.Type);
			}
			var b = Parser.Parse(stmt);
			Hoist(b, fr);
			RunFrame(b, b.Body, fr);
			foreach (var a in args) if (a.Out && a.Name != null) { var v = fr.Vars[a.Name.TrimStart('@')]; a.Val = v.Val; a.Type = v.Type; }
			return 0;
		}
	}
}
