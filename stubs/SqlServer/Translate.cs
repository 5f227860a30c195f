// Stands in for Microsoft SQL Server (see Program.cs): translates one T-SQL statement (SELECT, INSERT, UPDATE,
// DELETE, CREATE TABLE/INDEX/VIEW, ...) or expression into SQLite SQL, and works out the SQL Server type of every
// result column. Variables become SQLite parameters named @v_<name>, @@ globals @g_<name>.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace SqlServerStandIn
{
	class Col { public string Name; public SType Type; public bool Identity; }
	class Src { public string Alias, Table; public List<Col> Cols; }
	class Scope { public List<Src> Srcs = new List<Src>(); public Scope Outer; }
	class X { public string Sql; public SType Type = SType.Unknown; public string Name = ""; public X(string s, SType t) { Sql = s; Type = t ?? SType.Unknown; } }
	class Item { public string Name, Sql, Var; public SType Type; }
	class Core { public string Head, Items, Rest, From, Where, Top; public List<Item> List; public List<X> Group; public bool Rollup; public Scope Sc; }

	interface ISchema
	{
		List<Col> Columns(string table);
		SType VarType(string name);
	}

	/// <summary>What one translated statement needs to run.</summary>
	class Plan
	{
		public string Sql; public char Kind; public string Table; public List<Item> Cols; public bool Assign, Sys;
		public HashSet<string> Params = new HashSet<string>();
		public List<string> After = new List<string>();
	}

	class Tr
	{
		static readonly HashSet<string> Reserved = new HashSet<string>(StringComparer.OrdinalIgnoreCase) {
			"FROM","WHERE","GROUP","HAVING","ORDER","UNION","EXCEPT","INTERSECT","INTO","ON","JOIN","INNER","LEFT","RIGHT","FULL","CROSS",
			"OUTER","WITH","OPTION","FOR","SET","AND","OR","NOT","AS","VALUES","BY","WHEN","THEN","CASE","IS","NULL","LIKE","IN","BETWEEN",
			"EXISTS","ASC","DESC","DISTINCT","TOP","ALL","APPLY","ELSE","END" };
		public static readonly HashSet<string> StmtStart = new HashSet<string>(StringComparer.OrdinalIgnoreCase) {
			"SELECT","INSERT","UPDATE","DELETE","DECLARE","SET","IF","ELSE","WHILE","BEGIN","END","EXEC","EXECUTE","OPEN","FETCH","CLOSE",
			"DEALLOCATE","CREATE","DROP","ALTER","USE","RETURN","PRINT","BREAK","CONTINUE","TRUNCATE","WAITFOR","KILL","CHECKPOINT",
			"COMMIT","ROLLBACK","GRANT","REVOKE","DENY","RAISERROR","GOTO","SAVE" };
		static readonly HashSet<string> SysTables = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { "sysdatabases", "sysprocesses" };

		readonly List<Tok> t; int p; readonly int end; readonly ISchema S; Scope Sc = new Scope();
		/// <summary>In a trigger: the SQL that stands for the inserted / deleted tables.</summary>
		public Dictionary<string, string> Pseudo;
		public readonly Plan P = new Plan();
		static readonly Tok EndTok = new Tok { Kind = K.End, Text = "" };

		public Tr(List<Tok> toks, int start, int end, ISchema s) { t = toks; p = start; this.end = end; S = s; }
		public int Pos { get { return p; } }

		Tok Cur { get { return p < end ? t[p] : EndTok; } }
		Tok Peek(int k) { return p + k < end ? t[p + k] : EndTok; }
		bool Is(string w) { return Cur.Is(w); }
		bool Accept(string w) { if (Is(w)) { p++; return true; } return false; }
		void Expect(string w) { if (!Accept(w)) throw Syntax(); }
		public SqlError Syntax() { return Syntax(Cur); }
		public static SqlError Syntax(Tok k) { return k.Kind == K.End ? new SqlError(102, "Incorrect syntax near the end of the statement.") : new SqlError(102, "Incorrect syntax near '" + k + "'."); }
		public static string Q(string name) { return "\"" + name.Replace("\"", "\"\"") + "\""; }
		public static string Lit(string s) { return "'" + s.Replace("'", "''") + "'"; }
		bool IsName { get { return Cur.Kind == K.QName || (Cur.Kind == K.Word && !Reserved.Contains(Cur.Text) && !StmtStart.Contains(Cur.Text)); } }
		string Name() { if (Cur.Kind != K.QName && Cur.Kind != K.Word) throw Syntax(); return t[p++].Text; }

		/// <summary>A possibly qualified object name (db.schema.name, db..name); returns the last part, sets sys for master's tables.</summary>
		string ObjName(out bool sys) { string prev; return ObjName(out sys, out prev); }
		string ObjName(out bool sys, out string prev)
		{
			var parts = new List<string> { Name() };
			while (Is(".")) { p++; if (Is(".")) { parts.Add(""); continue; } parts.Add(Name()); }
			string n = parts[parts.Count - 1];
			prev = parts.Count > 1 ? parts[parts.Count - 2] : null;
			sys = SysTables.Contains(n) || n.Equals("sysobjects", StringComparison.OrdinalIgnoreCase);
			return n;
		}
		string TableRef(string n) { string ps; if (Pseudo != null && Pseudo.TryGetValue(n, out ps)) return ps; if (SysTables.Contains(n)) { P.Sys = true; return "temp." + Q(n.ToLowerInvariant()); } return n.Equals("sysobjects", StringComparison.OrdinalIgnoreCase) ? "temp.sysobjects" : Q(n); }

		public void Done() { if (p < end) throw Syntax(); }

		// ------------------------------------------------------------------ statements
		public Plan Statement()
		{
			if (Is("SELECT") || Is("("))
			{
				var sel = Select(null, true);
				P.Sql = sel.Sql; P.Kind = 'S'; P.Cols = sel.List; P.Assign = sel.List.Any(i => i.Var != null);
				if (Into != null)
				{
					// SELECT ... INTO: the new table takes the SQL Server types of the selected columns
					if (S.Columns(Into) != null) throw new SqlError(2714, "There is already an object named '" + Into + "' in the database.");
					P.Kind = 'X';
					P.After.Add("INSERT INTO " + Q(Into) + " " + sel.Sql);
					P.Sql = "CREATE " + (Into.StartsWith("#") ? "TEMP " : "") + "TABLE " + Q(Into) + " (" + string.Join(", ", sel.List.Select(i => Q(i.Name) + " " + (i.Type.Kind == T.Unknown ? "" : i.Type.SqliteName()))) + ")";
				}
			}
			else if (Accept("INSERT")) Insert();
			else if (Accept("UPDATE")) Update();
			else if (Accept("DELETE")) Delete();
			else if (Accept("TRUNCATE")) { Expect("TABLE"); bool sys; P.Table = ObjName(out sys); P.Sql = "DELETE FROM " + Q(P.Table); P.Kind = 'X'; }
			else if (Accept("CREATE")) Create();
			else if (Accept("ALTER")) AlterTable();
			else if (Accept("DROP")) Drop();
			else throw Syntax();
			Accept(";");
			Done();
			return P;
		}

		void Insert()
		{
			Accept("INTO");
			bool sys; P.Table = ObjName(out sys); P.Kind = 'I';
			var cols = S.Columns(P.Table);
			var sb = new StringBuilder("INSERT INTO " + Q(P.Table));
			List<string> names = null;
			if (Is("(") && !Peek(1).Is("SELECT"))
			{
				p++; names = new List<string>();
				do names.Add(Name()); while (Accept(","));
				Expect(")");
				sb.Append(" (" + string.Join(", ", names.Select(Q)) + ")");
			}
			else if (cols != null) names = cols.Where(c => !c.Identity && c.Type.Kind != T.RowVer).Select(c => c.Name).ToList();
			if (cols != null && names != null)
				foreach (var n in names)
				{
					var c = cols.FirstOrDefault(x => x.Name.Equals(n, StringComparison.OrdinalIgnoreCase));
					if (c == null) throw new SqlError(207, "Invalid column name '" + n + "'.");
					if (c.Identity) throw new SqlError(544, "Cannot insert explicit value for identity column in table '" + P.Table + "' when IDENTITY_INSERT is set to OFF.");
					if (c.Type.Kind == T.RowVer) throw new SqlError(273, "Cannot insert an explicit value into a timestamp column. Use INSERT with a column list to exclude the timestamp column, or insert a DEFAULT into the timestamp column.");
				}
			if (Accept("DEFAULT")) { Expect("VALUES"); sb.Append(" DEFAULT VALUES"); }
			else if (Accept("VALUES"))
			{
				sb.Append(" VALUES ");
				bool first = true;
				do
				{
					Expect("(");
					var vals = new List<string>();
					do vals.Add(Wrap(Expr(), ColType(cols, names, vals.Count))); while (Accept(","));
					Expect(")");
					if (names != null && vals.Count != names.Count) throw new SqlError(110, "There are fewer columns in the INSERT statement than values specified in the VALUES clause. The number of values in the VALUES clause must match the number of columns specified in the INSERT statement.");
					sb.Append((first ? "" : ", ") + "(" + string.Join(", ", vals) + ")");
					first = false;
				} while (Accept(","));
			}
			else if (Is("SELECT") || Is("("))
			{
				var sel = Select(null, true);
				sb.Append(" " + sel.Sql);
			}
			else throw Syntax();
			P.Sql = sb.ToString();
		}

		static SType ColType(List<Col> cols, List<string> names, int i)
		{
			if (cols == null || names == null || i >= names.Count) return null;
			var c = cols.FirstOrDefault(x => x.Name.Equals(names[i], StringComparison.OrdinalIgnoreCase));
			return c == null ? null : c.Type;
		}

		/// <summary>Values written to datetime / uniqueidentifier / bit columns are brought to their stored form.</summary>
		static string Wrap(X x, SType target)
		{
			if (target == null || target.Kind == x.Type.Kind) return x.Sql;
			if (target.Kind == T.DateTime || target.Kind == T.Guid || target.Kind == T.Bit || (target.IsInt && x.Type.Kind == T.Float) || (target.Kind == T.Str && target.Fixed))
				return "tsql_conv(" + x.Sql + ", " + Lit(target.Name) + ")";
			return x.Sql;
		}

		void Update()
		{
			bool sys;
			string target = ObjName(out sys);
			Hints();
			Expect("SET");
			int setStart = p;
			SkipTo("FROM", "WHERE", "OPTION");
			int setEnd = p;
			Scope sc = new Scope();
			string from = null;
			string tref = null;
			if (Accept("FROM")) { from = From(sc); }
			string table = target;
			if (from != null)
			{
				var m = sc.Srcs.FirstOrDefault(s => s.Alias.Equals(target, StringComparison.OrdinalIgnoreCase));
				if (m != null) { tref = Q(m.Alias); table = m.Table; }
				else { from += ", " + Q(target); sc.Srcs.Add(MakeSrc(target, target)); tref = Q(target); }
			}
			else sc.Srcs.Add(MakeSrc(target, target));
			P.Table = table; P.Kind = 'U';
			var cols = S.Columns(table);
			int save = p;
			string where = null;
			Sc = sc;
			if (Accept("WHERE")) where = Expr().Sql;
			int after = p;
			p = setStart;
			var sets = new List<string>();
			do
			{
				var parts = new List<string> { Name() };
				while (Accept(".")) parts.Add(Name());
				string col = parts[parts.Count - 1];
				var c = cols == null ? null : cols.FirstOrDefault(x => x.Name.Equals(col, StringComparison.OrdinalIgnoreCase));
				if (cols != null && c == null) throw new SqlError(207, "Invalid column name '" + col + "'.");
				string op = Cur.Text; p++;
				if (op != "=" && op != "+=" && op != "-=") throw Syntax();
				X v = Expr();
				string val = op == "=" ? Wrap(v, c == null ? null : c.Type) : "(" + Q(col) + (op == "+=" ? " + " : " - ") + v.Sql + ")";
				if (from != null) val = "(SELECT " + val + " FROM " + from + " WHERE " + (where != null ? "(" + where + ") AND " : "") + tref + ".rowid = \"__u\".rowid)";
				sets.Add(Q(col) + " = " + val);
			} while (Accept(","));
			if (p != setEnd) throw Syntax();
			p = after;
			if (from != null)
				P.Sql = "UPDATE " + Q(table) + " AS \"__u\" SET " + string.Join(", ", sets) + " WHERE \"__u\".rowid IN (SELECT " + tref + ".rowid FROM " + from + (where != null ? " WHERE " + where : "") + ")";
			else
				P.Sql = "UPDATE " + Q(table) + " SET " + string.Join(", ", sets) + (where != null ? " WHERE " + where : "");
			Options();
		}

		void Delete()
		{
			Accept("FROM");
			bool sys;
			string target = ObjName(out sys);
			Hints();
			var sc = new Scope();
			string from = null;
			if (Accept("FROM")) from = From(sc);
			string table = target, tref = null;
			if (from != null)
			{
				var m = sc.Srcs.FirstOrDefault(s => s.Alias.Equals(target, StringComparison.OrdinalIgnoreCase));
				if (m != null) { tref = Q(m.Alias); table = m.Table; }
				else { from += ", " + Q(target); sc.Srcs.Add(MakeSrc(target, target)); tref = Q(target); }
			}
			else sc.Srcs.Add(MakeSrc(target, target));
			Sc = sc;
			string where = Accept("WHERE") ? Expr().Sql : null;
			P.Table = table; P.Kind = 'D';
			if (from != null) P.Sql = "DELETE FROM " + Q(table) + " WHERE rowid IN (SELECT " + tref + ".rowid FROM " + from + (where != null ? " WHERE " + where : "") + ")";
			else P.Sql = "DELETE FROM " + Q(table) + (where != null ? " WHERE " + where : "");
			Options();
		}

		void Options() { if (Accept("OPTION")) Skip(); }
		/// <summary>
		/// Table hints and OPTION clauses are skipped whole, so locking and query hints change
		/// nothing here, unlike in SQL Server.
		/// </summary>
		void Skip() { if (!Is("(")) throw Syntax(); int d = 0; do { if (Is("(")) d++; else if (Is(")")) d--; p++; } while (d > 0 && p < end); }
		void Hints() { if (Is("WITH") && Peek(1).Is("(")) { p++; Skip(); } }

		/// <summary>Moves to the first depth-0 token that is one of the given words (or a statement end).</summary>
		void SkipTo(params string[] words)
		{
			int d = 0, cs = 0;
			while (p < end)
			{
				var k = Cur;
				if (k.Is("(")) d++;
				else if (k.Is(")")) { if (d == 0) return; d--; }
				else if (d == 0 && k.Is("CASE")) cs++;
				else if (d == 0 && cs > 0 && k.Is("END")) cs--;
				else if (d == 0 && cs == 0 && (k.Is(";") || words.Any(w => k.Is(w)))) return;
				p++;
			}
		}

		// ------------------------------------------------------------------ SELECT
		public class Sel { public string Sql; public List<Item> List; }
		string Into;

		public Sel Select(Scope outer, bool top)
		{
			var cores = new List<Core>();
			var ops = new List<string>();
			cores.Add(CoreOrParen(outer));
			while (Is("UNION") || Is("EXCEPT") || Is("INTERSECT"))
			{
				string op = Cur.Text.ToUpperInvariant(); p++;
				if (Accept("ALL")) op += " ALL";
				ops.Add(op);
				cores.Add(CoreOrParen(outer));
			}
			string order = null;
			if (Is("ORDER"))
			{
				p++; Expect("BY");
				var saved = Sc; Sc = cores[0].Sc;
				var parts = new List<string>();
				do
				{
					var x = Expr();
					string dir = Accept("DESC") ? " DESC" : (Accept("ASC") ? " ASC" : "");
					parts.Add(x.Sql + dir);
				} while (Accept(","));
				Sc = saved;
				order = " ORDER BY " + string.Join(", ", parts);
			}
			// The FOR clause (FOR XML, FOR BROWSE and the like) is skipped, so the rows come back
			// as plain result rows; SQL Server would instead shape them, for example as XML for
			// FOR XML.
			if (Accept("FOR")) { while (p < end && !Is(";") && !Is(")")) p++; }
			var sb = new StringBuilder();
			string limit = null;
			for (int i = 0; i < cores.Count; i++)
			{
				var c = cores[i];
				string sql = CoreSql(c);
				if (c.Top != null)
				{
					if (cores.Count == 1) limit = " LIMIT " + c.Top;
					else sql = "SELECT * FROM (" + sql + " LIMIT " + c.Top + ")";
				}
				if (i > 0) sb.Append(" " + ops[i - 1] + " ");
				sb.Append(sql);
			}
			if (cores[0].Rollup && order != null) sb.Insert(0, "SELECT * FROM (").Append(")");
			sb.Append(order).Append(limit);
			return new Sel { Sql = sb.ToString(), List = cores[0].List };
		}

		Core CoreOrParen(Scope outer)
		{
			if (Is("(") && Peek(1).Is("SELECT"))
			{
				p++;
				var s = Select(outer, false);
				Expect(")");
				return new Core { Head = "SELECT * FROM (" + s.Sql + ")", Items = "", List = s.List, Sc = new Scope { Outer = outer } };
			}
			return ParseCore(outer);
		}

		static string CoreSql(Core c)
		{
			if (!c.Rollup) return c.Head + c.Items + c.From + c.Where + c.Rest;
			// WITH ROLLUP: the grouped rows, then one level less per grouping column down to the grand total.
			var parts = new List<string>();
			for (int n = c.Group.Count; n >= 0; n--)
			{
				var kept = c.Group.Take(n).Select(g => g.Sql).ToList();
				var gone = c.Group.Skip(n).Select(g => g.Sql).ToList();
				string items = string.Join(", ", c.List.Select(i => (gone.Contains(i.Sql) ? "NULL" : i.Sql) + " AS " + Q(i.Name)));
				parts.Add(c.Head + items + c.From + c.Where + (n > 0 ? " GROUP BY " + string.Join(", ", kept) : "") + c.Rest);
			}
			return string.Join(" UNION ALL ", parts);
		}

		Core ParseCore(Scope outer)
		{
			Expect("SELECT");
			var c = new Core { Head = "SELECT " };
			if (Accept("DISTINCT")) c.Head += "DISTINCT "; else Accept("ALL");
			if (Accept("TOP"))
			{
				if (Is("(")) { p++; c.Top = Expr().Sql; Expect(")"); }
				else if (Cur.Kind == K.Num || Cur.Kind == K.Var) c.Top = Primary().Sql;
				else throw Syntax();
				// TOP ... PERCENT fails here with error 40000, while SQL Server returns that
				// percentage of the rows.
				if (Is("PERCENT")) throw new SqlError(40000, "TOP ... PERCENT is not supported by this SQL Server stand-in.");
				// WITH TIES is accepted but has no effect, so the LIMIT cuts off rows that tie
				// with the last one; SQL Server returns those tied rows as well.
				if (Accept("WITH")) Expect("TIES");
			}
			int itemsStart = p;
			SkipTo("FROM", "WHERE", "GROUP", "HAVING", "ORDER", "UNION", "EXCEPT", "INTERSECT", "INTO", "OPTION", "FOR");
			int itemsEnd = p;
			if (Accept("INTO")) { bool sys; if (Into != null) throw Syntax(); Into = ObjName(out sys); }
			var sc = new Scope { Outer = outer };
			c.Sc = sc;
			var saved = Sc;
			Sc = sc;
			c.From = Accept("FROM") ? " FROM " + From(sc) : "";
			int after = p;
			p = itemsStart;
			c.List = new List<Item>();
			var sqls = new List<string>();
			while (true)
			{
				Items(c.List, sqls);
				if (!Accept(",")) break;
			}
			if (p != itemsEnd) throw Syntax();
			p = after;
			c.Items = string.Join(", ", sqls);
			c.Where = Accept("WHERE") ? " WHERE " + Expr().Sql : "";
			var rest = new StringBuilder();
			if (Is("GROUP"))
			{
				p++; Expect("BY");
				c.Group = new List<X>();
				do c.Group.Add(Expr()); while (Accept(","));
				if (Is("WITH") && Peek(1).Is("ROLLUP")) { p += 2; c.Rollup = true; }
				else if (Is("WITH") && Peek(1).Is("CUBE")) throw new SqlError(40000, "WITH CUBE is not supported by this SQL Server stand-in.");
				if (!c.Rollup) rest.Append(" GROUP BY " + string.Join(", ", c.Group.Select(g => g.Sql)));
			}
			if (Accept("HAVING")) rest.Append(" HAVING " + Expr().Sql);
			c.Rest = rest.ToString();
			Sc = saved;
			return c;
		}

		void Items(List<Item> list, List<string> sqls)
		{
			if (Is("*")) { p++; foreach (var s in Sc.Srcs) Expand(s, list, sqls); return; }
			if ((Cur.Kind == K.Word || Cur.Kind == K.QName) && Peek(1).Is(".") && Peek(2).Is("*"))
			{
				string a = Cur.Text; p += 3;
				var s = Sc.Srcs.FirstOrDefault(x => x.Alias.Equals(a, StringComparison.OrdinalIgnoreCase));
				if (s == null) throw new SqlError(4104, "The multi-part identifier \"" + a + "\" could not be bound.");
				Expand(s, list, sqls);
				return;
			}
			var it = new Item();
			if (Cur.Kind == K.Var && (Peek(1).Is("=") || Peek(1).Is("+=")))
			{
				it.Var = Cur.Text; string op = Peek(1).Text; p += 2;
				S.VarType(it.Var);
				var x = Expr();
				if (op == "+=") { P.Params.Add("v_" + it.Var.ToLowerInvariant()); x = new X("tsql_add(@v_" + it.Var.ToLowerInvariant() + ", " + x.Sql + ")", x.Type); }
				it.Sql = x.Sql; it.Type = x.Type; it.Name = "";
			}
			else if ((Cur.Kind == K.Word || Cur.Kind == K.QName || Cur.Kind == K.Str) && Peek(1).Is("=") && !Reserved.Contains(Cur.Text))
			{
				it.Name = Cur.Text; p += 2;
				var x = Expr(); it.Sql = x.Sql; it.Type = x.Type;
			}
			else
			{
				var x = Expr();
				it.Sql = x.Sql; it.Type = x.Type; it.Name = x.Name;
				if (Accept("AS") || Cur.Kind == K.QName || Cur.Kind == K.Str || (Cur.Kind == K.Word && !Reserved.Contains(Cur.Text) && !StmtStart.Contains(Cur.Text)))
				{
					if (Cur.Kind != K.Word && Cur.Kind != K.QName && Cur.Kind != K.Str) throw Syntax();
					it.Name = t[p++].Text;
				}
			}
			list.Add(it);
			sqls.Add(it.Sql + " AS " + Q(it.Var != null ? "@" + it.Var : it.Name));
		}

		void Expand(Src s, List<Item> list, List<string> sqls)
		{
			if (s.Cols == null) throw new SqlError(208, "Invalid object name '" + s.Table + "'.");
			foreach (var c in s.Cols)
			{
				var it = new Item { Name = c.Name, Type = c.Type, Sql = Q(s.Alias) + "." + Q(c.Name) };
				list.Add(it); sqls.Add(it.Sql + " AS " + Q(c.Name));
			}
		}

		Src MakeSrc(string table, string alias)
		{
			return new Src { Table = table, Alias = alias, Cols = S.Columns(table) };
		}

		string From(Scope sc)
		{
			var sb = new StringBuilder(TableSource(sc));
			while (Accept(",")) sb.Append(", " + TableSource(sc));
			return sb.ToString();
		}

		string TableSource(Scope sc)
		{
			var sb = new StringBuilder(PrimarySource(sc));
			while (true)
			{
				string j;
				if (Is("JOIN")) j = "JOIN";
				else if (Is("INNER") && Peek(1).Is("JOIN")) { p++; j = "INNER JOIN"; }
				else if ((Is("LEFT") || Is("RIGHT") || Is("FULL")) && (Peek(1).Is("JOIN") || Peek(1).Is("OUTER")))
				{ j = Cur.Text.ToUpperInvariant(); p++; if (Accept("OUTER")) j += " OUTER"; j += " JOIN"; if (!Is("JOIN")) throw Syntax(); }
				else if (Is("CROSS") && Peek(1).Is("JOIN")) { p++; j = "CROSS JOIN"; }
				else break;
				p++;
				sb.Append(" " + j + " " + PrimarySource(sc));
				if (Accept("ON"))
				{
					var saved = Sc; Sc = sc;
					sb.Append(" ON " + Expr().Sql);
					Sc = saved;
				}
			}
			return sb.ToString();
		}

		string PrimarySource(Scope sc)
		{
			if (Is("(") && Peek(1).Is("SELECT"))
			{
				p++;
				var saved = Sc;
				var sel = Select(sc.Outer, false);
				Sc = saved;
				Expect(")");
				Accept("AS");
				string alias = Name();
				sc.Srcs.Add(new Src { Alias = alias, Table = alias, Cols = sel.List.Select(i => new Col { Name = i.Name, Type = i.Type }).ToList() });
				return "(" + sel.Sql + ") AS " + Q(alias);
			}
			if (Is("(")) { p++; string inner = TableSource(sc); Expect(")"); return "(" + inner + ")"; }
			bool sys;
			string name = ObjName(out sys);
			string a = name;
			if (Accept("AS")) a = Name();
			else if (IsName) a = Name();
			Hints();
			if (Is("(") && (Peek(1).Is("NOLOCK") || Peek(1).Is("ROWLOCK") || Peek(1).Is("UPDLOCK") || Peek(1).Is("HOLDLOCK"))) Skip();
			var src = MakeSrc(sys ? "temp." + name : name, a);
			src.Table = name;
			if (sys) src.Cols = S.Columns("temp." + name.ToLowerInvariant());
			sc.Srcs.Add(src);
			string tref = TableRef(name);
			return tref + (a != name || tref.StartsWith("(") ? " AS " + Q(a) : "");
		}

		// ------------------------------------------------------------------ expressions
		public X Expr()
		{
			var a = And();
			while (Accept("OR")) a = new X("(" + a.Sql + " OR " + And().Sql + ")", SType.Bit);
			return a;
		}
		X And()
		{
			var a = Not();
			while (Accept("AND")) a = new X("(" + a.Sql + " AND " + Not().Sql + ")", SType.Bit);
			return a;
		}
		X Not()
		{
			if (Accept("NOT")) return new X("(NOT " + Not().Sql + ")", SType.Bit);
			return Pred();
		}
		X Pred()
		{
			if (Accept("EXISTS"))
			{
				Expect("(");
				var s = Select(Sc, false);
				Expect(")");
				return new X("EXISTS (" + s.Sql + ")", SType.Bit);
			}
			var a = Add();
			while (true)
			{
				var k = Cur;
				if (k.Kind == K.Op && (k.Text == "=" || k.Text == "<>" || k.Text == "!=" || k.Text == "<" || k.Text == ">" || k.Text == "<=" || k.Text == ">=" || k.Text == "!<" || k.Text == ">!" || k.Text == "!>"))
				{
					p++;
					string op = k.Text == "!<" ? ">=" : k.Text == "!>" ? "<=" : k.Text;
					// Comparisons with ALL, ANY or SOME raise error 40000 here, while SQL Server
					// compares against every row of the subquery.
					if ((Is("ALL") || Is("ANY") || Is("SOME")) && Peek(1).Is("(")) throw new SqlError(40000, "ALL/ANY/SOME are not supported by this SQL Server stand-in.");
					var b = Add();
					a = new X("(" + Cmp(a, b.Sql, b.Type) + " " + op + " " + Cmp(b, a.Sql, a.Type) + ")", SType.Bit);
					continue;
				}
				bool not = false;
				if (Is("NOT") && (Peek(1).Is("LIKE") || Peek(1).Is("IN") || Peek(1).Is("BETWEEN"))) { p++; not = true; }
				string n = not ? "NOT " : "";
				if (Accept("LIKE"))
				{
					var b = Add();
					string esc = Accept("ESCAPE") ? " ESCAPE " + Add().Sql : "";
					a = new X("(" + a.Sql + " " + n + "LIKE " + b.Sql + esc + ")", SType.Bit);
				}
				else if (Accept("IN"))
				{
					Expect("(");
					string inner;
					if (Is("SELECT")) inner = Select(Sc, false).Sql;
					else { var l = new List<string>(); do l.Add(Cmp(Expr(), null, a.Type)); while (Accept(",")); inner = string.Join(", ", l); }
					Expect(")");
					a = new X("(" + a.Sql + " " + n + "IN (" + inner + "))", SType.Bit);
				}
				else if (Accept("BETWEEN"))
				{
					var lo = Add(); Expect("AND"); var hi = Add();
					a = new X("(" + a.Sql + " " + n + "BETWEEN " + Cmp(lo, null, a.Type) + " AND " + Cmp(hi, null, a.Type) + ")", SType.Bit);
				}
				else if (Is("IS"))
				{
					p++;
					bool isnot = Accept("NOT");
					Expect("NULL");
					a = new X("(" + a.Sql + (isnot ? " IS NOT NULL)" : " IS NULL)"), SType.Bit);
				}
				else return a;
			}
		}

		/// <summary>A string compared with a datetime/uniqueidentifier value is first brought to the stored form; a char(n)
		/// value is compared without its padding, as SQL Server ignores trailing spaces.</summary>
		static string Cmp(X x, string other, SType ot)
		{
			if (ot != null && x.Type.Kind == T.Str && (ot.Kind == T.DateTime || ot.Kind == T.Guid) && x.Sql.StartsWith("'"))
				return "tsql_conv(" + x.Sql + ", " + Lit(ot.Name) + ")";
			if (x.Type.Kind == T.Str && x.Type.Fixed)
				return "(rtrim(" + x.Sql + ") COLLATE NOCASE)";
			return x.Sql;
		}

		static SType Promote(SType a, SType b)
		{
			if (a.Kind == T.Unknown) return b; if (b.Kind == T.Unknown) return a;
			T[] order = { T.Float, T.Decimal, T.BigInt, T.Int, T.SmallInt, T.TinyInt, T.Bit };
			foreach (var k in order) if (a.Kind == k || b.Kind == k) return a.Kind == k ? a : b;
			return a;
		}

		X Add()
		{
			var a = Mul();
			while (Cur.Kind == K.Op && (Cur.Text == "+" || Cur.Text == "-" || Cur.Text == "&" || Cur.Text == "|" || Cur.Text == "^"))
			{
				string op = t[p++].Text;
				var b = Mul();
				if (op == "+")
				{
					bool sa = a.Type.Kind == T.Str, sb = b.Type.Kind == T.Str;
					if (sa && sb) a = new X("(" + a.Sql + " || " + b.Sql + ")", SType.Str);
					else if (a.Type.IsNum && b.Type.IsNum) a = new X("(" + a.Sql + " + " + b.Sql + ")", Promote(a.Type, b.Type));
					else a = new X("tsql_add(" + a.Sql + ", " + b.Sql + ")", a.Type.Kind == T.DateTime ? a.Type : sa && sb ? SType.Str : (a.Type.IsNum || b.Type.IsNum) ? Promote(a.Type.IsNum ? a.Type : SType.Unknown, b.Type.IsNum ? b.Type : SType.Unknown) : a.Type.Kind != T.Unknown ? a.Type : b.Type);
				}
				else if (op == "-" && a.Type.Kind == T.DateTime) a = new X("tsql_dateadd('day', -(" + b.Sql + "), " + a.Sql + ")", SType.DateTime);
				else if (op == "^") a = new X("((" + a.Sql + " | " + b.Sql + ") - (" + a.Sql + " & " + b.Sql + "))", Promote(a.Type, b.Type));
				else a = new X("(" + a.Sql + " " + op + " " + b.Sql + ")", Promote(a.Type, b.Type));
			}
			return a;
		}

		X Mul()
		{
			var a = Unary();
			while (Cur.Kind == K.Op && (Cur.Text == "*" || Cur.Text == "/" || Cur.Text == "%"))
			{
				string op = t[p++].Text;
				var b = Unary();
				var ty = Promote(a.Type, b.Type);
				a = new X(op == "/" ? "tsql_div(" + a.Sql + ", " + b.Sql + ")" : "(" + a.Sql + " " + op + " " + b.Sql + ")", ty);
			}
			return a;
		}

		X Unary()
		{
			if (Cur.Kind == K.Op && (Cur.Text == "-" || Cur.Text == "+" || Cur.Text == "~"))
			{
				string op = t[p++].Text;
				var x = Unary();
				return new X("(" + op + x.Sql + ")", x.Type);
			}
			return Primary();
		}

		X Primary()
		{
			var k = Cur;
			switch (k.Kind)
			{
				case K.Num:
					p++;
					if (k.Text.StartsWith("0x", StringComparison.OrdinalIgnoreCase)) return new X("X'" + (k.Text.Length % 2 == 1 ? "0" : "") + k.Text.Substring(2) + "'", SType.Bin);
					if (k.Text.Contains(".") || k.Text.Contains("e") || k.Text.Contains("E"))
						return new X(k.Text.StartsWith(".") ? "0" + k.Text : k.Text, k.Text.Contains("e") || k.Text.Contains("E") ? SType.Float : new SType(T.Decimal) { Scale = (byte)(k.Text.Length - k.Text.IndexOf('.') - 1) });
					long l;
					// An integer literal above int's range is typed bigint here, while SQL Server
					// types such a constant as decimal; a literal too long to parse as a long also
					// falls to bigint.
					return new X(k.Text, long.TryParse(k.Text, out l) && l <= int.MaxValue ? SType.Int : SType.BigInt);
				case K.Str: p++; return new X(Lit(k.Text), new SType(T.Str) { Len = Math.Max(1, k.Text.Length) });
				case K.Var:
					{
						p++;
						var ty = S.VarType(k.Text);
						string n = "v_" + k.Text.ToLowerInvariant();
						P.Params.Add(n);
						return new X("@" + n, ty) { Name = "" };
					}
				case K.GVar: p++; return Global(k.Text);
				case K.Op:
					if (k.Text == "(")
					{
						p++;
						X x;
						if (Is("SELECT")) { var s = Select(Sc, false); x = new X("(" + s.Sql + ")", s.List.Count > 0 ? s.List[0].Type : null); }
						else { var e = Expr(); x = new X("(" + e.Sql + ")", e.Type) { Name = e.Name }; }
						Expect(")");
						return x;
					}
					break;
				case K.Word:
				case K.QName:
					if (k.Kind == K.Word)
					{
						if (k.Is("NULL")) { p++; return new X("NULL", SType.Unknown); }
						if (k.Is("CASE")) return Case();
						if (k.Is("CURRENT_TIMESTAMP")) { p++; return new X("tsql_now(0)", SType.DateTime); }
						// USER, SESSION_USER and CURRENT_USER always give 'dbo' here, while SQL
						// Server gives the name of the current database user.
						if (k.Is("USER") || k.Is("SESSION_USER") || k.Is("CURRENT_USER")) { p++; return new X("'dbo'", SType.Str); }
						if (k.Is("SYSTEM_USER")) { p++; P.Params.Add("g_login"); return new X("@g_login", SType.Str); }
						if (Peek(1).Is("(")) return Func();
						if (Reserved.Contains(k.Text) || StmtStart.Contains(k.Text)) break;
					}
					return Column();
			}
			throw Syntax();
		}

		X Global(string name)
		{
			string n = name.ToLowerInvariant();
			SType ty;
			switch (n)
			{
				case "identity": ty = SType.Ident; break;
				case "rowcount": case "fetch_status": case "trancount": case "error": case "procid": case "nestlevel": ty = SType.Int; break;
				case "spid": ty = SType.SmallInt; break;
				case "version": case "servername": case "servicename": case "language": ty = new SType(T.Str) { Len = 300 }; break;
				case "dbts": ty = SType.RowVer; break;
				case "datefirst": ty = SType.TinyInt; break;
				default: throw new SqlError(137, "Must declare the scalar variable \"@@" + name + "\".");
			}
			P.Params.Add("g_" + n);
			return new X("@g_" + n, ty);
		}

		X Case()
		{
			p++;
			var sb = new StringBuilder("CASE");
			X subject = null;
			if (!Is("WHEN")) { subject = Expr(); sb.Append(" " + subject.Sql); }
			SType ty = null;
			while (Accept("WHEN"))
			{
				var w = Expr();
				sb.Append(" WHEN " + (subject != null ? Cmp(w, null, subject.Type) : w.Sql));
				Expect("THEN");
				var th = Expr();
				sb.Append(" THEN " + th.Sql);
				if (ty == null || ty.Kind == T.Unknown) ty = th.Type;
				else ty = th.Type.IsNum && ty.IsNum ? Promote(ty, th.Type) : ty;
			}
			if (Accept("ELSE")) { var e = Expr(); sb.Append(" ELSE " + e.Sql); if (ty == null || ty.Kind == T.Unknown) ty = e.Type; else if (e.Type.IsNum && ty.IsNum) ty = Promote(ty, e.Type); }
			Expect("END");
			return new X(sb.Append(" END").ToString(), ty);
		}

		X Column()
		{
			var parts = new List<string> { Name() };
			while (Is(".") && (Peek(1).Kind == K.Word || Peek(1).Kind == K.QName)) { p++; parts.Add(Name()); }
			if (Is("(")) throw new SqlError(4121, "Cannot find either column \"" + parts[0] + "\" or the user-defined function or aggregate \"" + string.Join(".", parts) + "\", or the name is ambiguous.");
			string col = parts[parts.Count - 1];
			string qual = parts.Count > 1 ? parts[parts.Count - 2] : null;
			SType ty = null;
			string srcAlias = null;
			for (var sc = Sc; sc != null && ty == null; sc = sc.Outer)
				foreach (var s in sc.Srcs)
				{
					if (qual != null && !s.Alias.Equals(qual, StringComparison.OrdinalIgnoreCase)) continue;
					var c = s.Cols == null ? null : s.Cols.FirstOrDefault(x => x.Name.Equals(col, StringComparison.OrdinalIgnoreCase));
					if (c != null) { ty = c.Type; srcAlias = s.Alias; break; }
				}
			if (qual != null && qual.Equals("sysobjects", StringComparison.OrdinalIgnoreCase)) qual = null;
			string sql = (qual != null ? Q(qual) + "." : "") + Q(col);
			return new X(sql, ty) { Name = col };
		}

		X Func()
		{
			string name = Cur.Text.ToUpperInvariant();
			p += 2;
			var args = new List<X>();
			Func<string> Part = () => { string w = Name().ToLowerInvariant(); Expect(","); return Lit(w); };
			switch (name)
			{
				case "CAST":
					{
						var e = Expr(); Expect("AS"); var ty = TypeSpec(); Expect(")");
						return new X("tsql_conv(" + e.Sql + ", " + Lit(ty.Name) + ")", ty);
					}
				case "CONVERT":
					{
						var ty = TypeSpec(); Expect(","); var e = Expr();
						// CONVERT's style argument is parsed and thrown away, so date and number
						// formatting does not follow the style code as it does in SQL Server.
						if (Accept(",")) Expr();
						Expect(")");
						return new X("tsql_conv(" + e.Sql + ", " + Lit(ty.Name) + ")", ty);
					}
				case "COUNT": case "COUNT_BIG":
					{
						string inner;
						if (Accept("*")) inner = "*";
						else { string d = Accept("DISTINCT") ? "DISTINCT " : ""; Accept("ALL"); inner = d + Expr().Sql; }
						Expect(")");
						return new X("count(" + inner + ")", name == "COUNT" ? SType.Int : SType.BigInt);
					}
				case "DATEADD": { string part = Part(); var n = Expr(); Expect(","); var d = Expr(); Expect(")"); return new X("tsql_dateadd(" + part + ", " + n.Sql + ", " + d.Sql + ")", SType.DateTime); }
				case "DATEDIFF": { string part = Part(); var a = Expr(); Expect(","); var b = Expr(); Expect(")"); return new X("tsql_datediff(" + part + ", " + a.Sql + ", " + b.Sql + ")", SType.Int); }
				case "DATEPART": { string part = Name().ToLowerInvariant(); Expect(","); var d = Expr(); Expect(")"); return new X("tsql_datepart(" + Lit(part) + ", " + d.Sql + ")", SType.Int); }
			}
			string distinct = "";
			if (!Is(")"))
			{
				if (Accept("DISTINCT")) distinct = "DISTINCT "; else Accept("ALL");
				do args.Add(Expr()); while (Accept(","));
			}
			Expect(")");
			string a0 = args.Count > 0 ? args[0].Sql : null;
			SType t0 = args.Count > 0 ? args[0].Type : SType.Unknown;
			string all = string.Join(", ", args.Select(x => x.Sql));
			switch (name)
			{
				case "ISNULL": return new X("ifnull(" + all + ")", t0.Kind != T.Unknown ? t0 : args[1].Type);
				case "COALESCE": return new X("coalesce(" + all + ")", args.Select(x => x.Type).FirstOrDefault(x => x.Kind != T.Unknown));
				case "NULLIF": return new X("nullif(" + all + ")", t0);
				case "SUM": case "AVG":
					{
						var ty = t0.Kind == T.TinyInt || t0.Kind == T.SmallInt || t0.Kind == T.Bit ? SType.Int : t0.Kind == T.Decimal ? new SType(T.Decimal) { Scale = name == "AVG" ? (byte)Math.Max((int)t0.Scale, 6) : t0.Scale } : t0;
						string f = name.ToLowerInvariant() + "(" + distinct + a0 + ")";
						return new X(ty.IsInt ? "CAST(" + f + " AS INTEGER)" : f, ty);
					}
				case "MIN": case "MAX": return new X(name.ToLowerInvariant() + "(" + distinct + a0 + ")", t0);
				case "ABS": case "ROUND": case "SIGN": return new X(name.ToLowerInvariant() + "(" + all + ")", t0);
				case "FLOOR": case "CEILING": case "POWER": case "SQRT": case "LOG": case "EXP": case "LOG10": case "PI": case "RAND":
					return new X("tsql_math(" + Lit(name) + (args.Count > 0 ? ", " : "") + all + ")", name == "FLOOR" || name == "CEILING" ? t0 : SType.Float);
				case "LEN": return new X("length(rtrim(" + a0 + "))", SType.Int);
				case "DATALENGTH": return new X("tsql_datalength(" + a0 + ")", SType.Int);
				case "UPPER": case "LOWER": case "LTRIM": case "RTRIM": case "REPLACE": return new X(name.ToLowerInvariant() + "(" + all + ")", SType.Str);
				case "SUBSTRING": return new X("substr(" + all + ")", SType.Str);
				case "LEFT": return new X("substr(" + a0 + ", 1, " + args[1].Sql + ")", SType.Str);
				case "RIGHT": return new X("tsql_right(" + all + ")", SType.Str);
				case "CHARINDEX": return new X("tsql_charindex(" + all + ")", SType.Int);
				case "REPLICATE": case "SPACE": case "STR": case "REVERSE": return new X("tsql_str(" + Lit(name) + ", " + all + ")", SType.Str);
				// SYSDATETIME is typed datetime and gives the same value as GETDATE, while SQL
				// Server returns a datetime2 with finer precision; SYSUTCDATETIME likewise matches
				// GETUTCDATE here.
				case "GETDATE": case "SYSDATETIME": return new X("tsql_now(0)", SType.DateTime);
				case "GETUTCDATE": case "SYSUTCDATETIME": return new X("tsql_now(1)", SType.DateTime);
				case "YEAR": case "MONTH": case "DAY": return new X("tsql_datepart(" + Lit(name.ToLowerInvariant()) + ", " + a0 + ")", SType.Int);
				case "NEWID": return new X("tsql_newid()", SType.Guid);
				case "DB_NAME": P.Params.Add("g_dbname"); return new X("@g_dbname", new SType(T.Str) { Len = 128 });
				// USER_NAME and SCHEMA_NAME ignore any argument and always give 'dbo', while SQL
				// Server looks up the user or schema for the given id, or the current one.
				case "USER_NAME": case "SCHEMA_NAME": return new X("'dbo'", new SType(T.Str) { Len = 128 });
				case "SUSER_SNAME": case "SUSER_NAME": P.Params.Add("g_login"); return new X("@g_login", new SType(T.Str) { Len = 128 });
				case "IS_SRVROLEMEMBER": return new X("1", SType.Int);   // every login may do everything here
				// HOST_NAME is fixed to 'localhost' here, while SQL Server reports the client
				// workstation's name.
				case "HOST_NAME": return new X("'localhost'", SType.Str);
				// APP_NAME is always an empty string here, while SQL Server gives the application
				// name the session connected with.
				case "APP_NAME": return new X("''", SType.Str);
				// DB_ID ignores its argument and always gives 1, while SQL Server returns the id
				// of the named database, or of the current one when no name is given.
				case "DB_ID": return new X("1", SType.SmallInt);
				case "OBJECT_ID": return new X("(SELECT id FROM temp.sysobjects WHERE name = tsql_objname(" + a0 + "))", SType.Int);
				case "OBJECTPROPERTY":
					return new X("(SELECT CASE lower(" + args[1].Sql + ") WHEN 'isprocedure' THEN xtype = 'P' WHEN 'isusertable' THEN xtype = 'U' WHEN 'isview' THEN xtype = 'V' WHEN 'istable' THEN xtype = 'U' ELSE 0 END FROM temp.sysobjects WHERE id = " + a0 + ")", SType.Int);
				case "OBJECT_NAME": return new X("(SELECT name FROM temp.sysobjects WHERE id = " + a0 + ")", SType.Str);
				case "DATABASEPROPERTYEX": case "DATABASEPROPERTY": P.Params.Add("g_dbname"); return new X("tsql_dbprop(" + all + ")", SType.Unknown);
				case "SCOPE_IDENTITY": P.Params.Add("g_identity"); return new X("@g_identity", SType.Ident);
				case "ISNUMERIC": return new X("tsql_isnumeric(" + a0 + ")", SType.Int);
			}
			throw new SqlError(195, "'" + name + "' is not a recognized built-in function name.");
		}

		/// <summary>A type name as written after AS in CAST, in DECLARE or in a column definition.</summary>
		public SType TypeSpec()
		{
			string n = Name();
			if (n.Equals("double", StringComparison.OrdinalIgnoreCase) && Is("precision")) { p++; n = "float"; }
			if (Is(".")) { p++; n = Name(); }
			int a = -1, b = -1;
			if (Is("("))
			{
				p++;
				if (Accept("MAX")) a = -1;
				else { a = int.Parse(Cur.Text); p++; if (Accept(",")) { b = int.Parse(Cur.Text); p++; } }
				Expect(")");
			}
			var ty = SType.Parse(n, a, b);
			if (ty == null) throw new SqlError(2715, "Column, parameter, or variable: Cannot find data type " + n + ".");
			return ty;
		}

		// ------------------------------------------------------------------ DDL
		void Create()
		{
			bool unique = Accept("UNIQUE");
			Accept("CLUSTERED"); Accept("NONCLUSTERED");
			if (Accept("INDEX"))
			{
				string ix = Name(); Expect("ON"); bool sys; string table = ObjName(out sys);
				Expect("(");
				var cols = new List<string>();
				do { string c = Name(); string dir = Accept("DESC") ? " DESC" : (Accept("ASC") ? " ASC" : ""); cols.Add(Q(c) + dir); } while (Accept(","));
				Expect(")");
				// INCLUDE columns are skipped, so the SQLite index holds only the key columns.
				if (Accept("INCLUDE")) Skip();
				// Index options after WITH and the filegroup after ON are skipped, so they have no
				// effect on the SQLite index.
				if (Accept("WITH")) { if (Is("(")) Skip(); else while (p < end && !Is("ON") && !Is(";")) p++; }
				if (Accept("ON")) { Name(); if (Is("(")) Skip(); }
				P.Kind = 'X'; P.Sql = "CREATE " + (unique ? "UNIQUE " : "") + "INDEX " + Q(table + "__" + ix) + " ON " + Q(table) + " (" + string.Join(", ", cols) + ")";
				return;
			}
			if (unique) throw Syntax();
			if (Accept("TABLE")) { CreateTable(); return; }
			if (Accept("VIEW"))
			{
				bool sys; string name = ObjName(out sys);
				string cols = "";
				if (Is("(")) { p++; var l = new List<string>(); do l.Add(Q(Name())); while (Accept(",")); Expect(")"); cols = " (" + string.Join(", ", l) + ")"; }
				if (Accept("WITH")) Name();
				Expect("AS");
				var sel = Select(null, true);
				if (P.Params.Count > 0) throw new SqlError(1049, "Variables are not allowed in a view definition.");
				P.Kind = 'X'; P.Sql = "CREATE VIEW " + Q(name) + cols + " AS " + sel.Sql;
				return;
			}
			throw Syntax();
		}

		void CreateTable()
		{
			bool sys; string table = ObjName(out sys);
			Expect("(");
			var defs = new List<string>();
			var extra = new List<string>();
			string identity = null; List<string> pk = null; var rowvers = new List<string>();
			do
			{
				if (Is(")")) break;
				string cname = null;
				if (Accept("CONSTRAINT")) cname = Name();
				if (Is("PRIMARY") || Is("UNIQUE") || Is("FOREIGN") || Is("CHECK"))
				{
					string c = Constraint(true, out var cols);
					if (c == "PK") pk = cols; else if (c != null) extra.Add(c);
					continue;
				}
				string col = Name();
				var ty = TypeSpec();
				var sb = new StringBuilder(Q(col) + " " + ty.SqliteName());
				bool isId = false;
				while (p < end && !Is(",") && !Is(")"))
				{
					// The IDENTITY seed and increment in parentheses are skipped, and the column
					// becomes an SQLite autoincrement key; a seed or step other than one is not
					// honoured, unlike in SQL Server.
					if (Accept("IDENTITY")) { isId = true; if (Is("(")) Skip(); }
					else if (Is("NOT") && Peek(1).Is("NULL")) { p += 2; sb.Append(" NOT NULL"); }
					else if (Is("NOT") && Peek(1).Is("FOR")) { p += 3; }
					else if (Accept("NULL")) { }
					else if (Accept("CONSTRAINT")) Name();
					else if (Accept("DEFAULT")) { var x = Expr(); sb.Append(" DEFAULT (" + Wrap(x, ty) + ")"); }
					else if (Accept("COLLATE")) Name();
					else if (Accept("ROWGUIDCOL")) { }
					else if (Is("PRIMARY") || Is("UNIQUE") || Is("REFERENCES") || Is("CHECK"))
					{
						string c = Constraint(false, out var cols);
						if (c == "PK") pk = new List<string> { col }; else if (c != null) sb.Append(" " + c);
					}
					else throw Syntax();
				}
				if (isId)
				{
					if (identity != null) throw new SqlError(2744, "Multiple identity columns specified for table '" + table + "'. Only one identity column per table is allowed.");
					identity = col;
					sb = new StringBuilder(Q(col) + " INTEGER PRIMARY KEY AUTOINCREMENT");
				}
				if (ty.Kind == T.Str) sb.Append(" COLLATE NOCASE");
				if (ty.Kind == T.RowVer) rowvers.Add(col);
				defs.Add(sb.ToString());
			} while (Accept(","));
			Expect(")");
			while (Accept("ON") || Accept("TEXTIMAGE_ON")) Name();
			if (pk != null && !(identity != null && pk.Count == 1 && pk[0].Equals(identity, StringComparison.OrdinalIgnoreCase)))
				defs.Add((identity != null ? "UNIQUE (" : "PRIMARY KEY (") + string.Join(", ", pk.Select(Q)) + ")");
			defs.AddRange(extra);
			P.Kind = 'X'; P.Table = table;
			P.Sql = "CREATE " + (table.StartsWith("#") ? "TEMP " : "") + "TABLE " + Q(table) + " (" + string.Join(", ", defs) + ")";
			foreach (var rv in rowvers) P.After.AddRange(RowVersionTriggers(table, rv));
		}

		/// <summary>rowversion columns get a new value from the database's counter on every insert and update.</summary>
		public static IEnumerable<string> RowVersionTriggers(string table, string col)
		{
			yield return "CREATE TRIGGER " + Q("__rvi_" + table + "_" + col) + " AFTER INSERT ON " + Q(table) + " BEGIN UPDATE " + Q(table) + " SET " + Q(col) + " = tsql_rv() WHERE rowid = NEW.rowid; END";
			yield return "CREATE TRIGGER " + Q("__rvu_" + table + "_" + col) + " AFTER UPDATE ON " + Q(table) + " BEGIN UPDATE " + Q(table) + " SET " + Q(col) + " = tsql_rv() WHERE rowid = NEW.rowid; END";
		}

		string Constraint(bool table, out List<string> cols)
		{
			cols = null;
			if (Accept("PRIMARY") || Accept("UNIQUE"))
			{
				bool pkey = t[p - 1].Is("PRIMARY");
				if (pkey) Expect("KEY");
				Accept("CLUSTERED"); Accept("NONCLUSTERED");
				if (Is("("))
				{
					p++; cols = new List<string>();
					do { cols.Add(Name()); Accept("ASC"); Accept("DESC"); } while (Accept(","));
					Expect(")");
				}
				if (Accept("WITH")) Skip();
				if (Accept("ON")) Name();
				if (pkey) return "PK";
				return table ? "UNIQUE (" + string.Join(", ", cols.Select(Q)) + ")" : "UNIQUE";
			}
			// CHECK constraints are parsed and dropped, so their conditions are never enforced,
			// while SQL Server rejects rows that break them.
			if (Accept("CHECK")) { Skip(); return null; }
			string fk = "";
			if (Accept("FOREIGN"))
			{
				Expect("KEY"); Expect("(");
				var l = new List<string>(); do l.Add(Q(Name())); while (Accept(","));
				Expect(")");
				fk = "FOREIGN KEY (" + string.Join(", ", l) + ") ";
			}
			Expect("REFERENCES");
			bool sys; string rt = ObjName(out sys);
			fk += "REFERENCES " + Q(rt);
			if (Is("(")) { p++; var l = new List<string>(); do l.Add(Q(Name())); while (Accept(",")); Expect(")"); fk += " (" + string.Join(", ", l) + ")"; }
			while (Is("ON") && (Peek(1).Is("DELETE") || Peek(1).Is("UPDATE")))
			{
				string what = Peek(1).Text.ToUpperInvariant(); p += 2;
				// SET NULL or SET DEFAULT is passed on as written; after NO ACTION, or when no
				// action word follows, NO ACTION is used.
				string act = Accept("CASCADE") ? "CASCADE" : Accept("NO") && Accept("ACTION") ? "NO ACTION" : Accept("SET") ? "SET " + Name().ToUpperInvariant() : "NO ACTION";
				fk += " ON " + what + " " + act;
			}
			if (Is("NOT") && Peek(1).Is("FOR")) p += 3;
			return fk;
		}

		void AlterTable()
		{
			Expect("TABLE");
			bool sys; string table = ObjName(out sys);
			P.Kind = 'X'; P.Table = table;
			if (Accept("ADD"))
			{
				// ALTER TABLE ... ADD of a constraint is consumed whole and produces no SQL, so
				// the constraint is never added, while SQL Server creates and enforces it.
				if (Is("CONSTRAINT") || Is("PRIMARY") || Is("UNIQUE") || Is("FOREIGN") || Is("CHECK")) { p = end; P.Sql = null; return; }
				var stmts = new List<string>();
				do
				{
					Accept("COLUMN");
					string col = Name(); var ty = TypeSpec();
					var sb = new StringBuilder("ALTER TABLE " + Q(table) + " ADD COLUMN " + Q(col) + " " + ty.SqliteName());
					while (p < end && !Is(",") && !Is(";"))
					{
						if (Is("NOT") && Peek(1).Is("NULL")) { p += 2; }
						else if (Accept("NULL")) { }
						else if (Accept("CONSTRAINT")) Name();
						else if (Accept("DEFAULT")) { var x = Expr(); sb.Append(" DEFAULT (" + Wrap(x, ty) + ")"); }
						else if (Accept("IDENTITY")) throw new SqlError(40000, "Adding an IDENTITY column is not supported by this SQL Server stand-in.");
						else throw Syntax();
					}
					if (ty.Kind == T.Str) sb.Append(" COLLATE NOCASE");
					stmts.Add(sb.ToString());
					if (ty.Kind == T.RowVer) { P.After.AddRange(RowVersionTriggers(table, col)); P.After.Add("UPDATE " + Q(table) + " SET " + Q(col) + " = tsql_rv()"); }
				} while (Accept(","));
				P.Sql = stmts[0];
				P.After.InsertRange(0, stmts.Skip(1));
				return;
			}
			if (Accept("DROP"))
			{
				// ALTER TABLE ... DROP CONSTRAINT is consumed and produces no SQL, so nothing is
				// removed, while SQL Server drops the named constraint.
				if (Accept("CONSTRAINT")) { p = end; P.Sql = null; return; }
				Expect("COLUMN");
				string col = Name();
				P.Sql = "ALTER TABLE " + Q(table) + " DROP COLUMN " + Q(col);
				return;
			}
			// Any other ALTER TABLE form, ALTER COLUMN included, raises error 40000 here, while
			// SQL Server carries it out.
			throw new SqlError(40000, "This form of ALTER TABLE is not supported by this SQL Server stand-in.");
		}

		void Drop()
		{
			P.Kind = 'X';
			string what = Name().ToUpperInvariant();
			bool ifExists = false;
			if (Is("IF") && Peek(1).Is("EXISTS")) { p += 2; ifExists = true; }
			var sqls = new List<string>();
			do
			{
				bool sys; string prev;
				string name = ObjName(out sys, out prev);
				if (what == "INDEX")
				{
					string table = prev;
					if (Accept("ON")) table = ObjName(out sys);
					if (table == null) throw Syntax();
					sqls.Add("DROP INDEX " + (ifExists ? "IF EXISTS " : "") + Q(table + "__" + name));
				}
				else if (what == "TABLE" || what == "VIEW")
				{
					if (S.Columns(name) == null && !ifExists) throw new SqlError(3701, "Cannot drop the " + what.ToLowerInvariant() + " '" + name + "', because it does not exist or you do not have permission.");
					// The SQLite statement always carries IF EXISTS. The existence check above
					// applies only when the statement has no IF EXISTS, and it checks S.Columns
					// alone, so a table and a view are not told apart.
					sqls.Add("DROP " + what + " IF EXISTS " + Q(name));
				}
				else throw Syntax();
			} while (Accept(","));
			P.Sql = sqls[0];
			P.After.AddRange(sqls.Skip(1));
		}
	}
}
