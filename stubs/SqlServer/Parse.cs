// Stands in for Microsoft SQL Server (see Program.cs): splits a T-SQL batch into statements and control flow
// (DECLARE, SET, IF/ELSE, WHILE, BEGIN...END, cursors, EXEC, CREATE PROCEDURE, transactions, ...).
// Statements that SQLite runs (SELECT, INSERT, ...) keep their token range and are translated when they run.
using System;
using System.Collections.Generic;
using System.Linq;

namespace SqlServerStandIn
{
	abstract class Stmt { public int Line; }
	class Block : Stmt { public List<Stmt> Body = new List<Stmt>(); }
	class Dml : Stmt { public int S0, S1; }
	class IfS : Stmt { public int C0, C1; public Stmt Then, Else; }
	class WhileS : Stmt { public int C0, C1; public Stmt Body; }
	class DeclareS : Stmt { public List<Tuple<string, SType, int, int>> Vars = new List<Tuple<string, SType, int, int>>(); }
	class CursorDecl : Stmt { public string Name, Var; public bool Local; public int S0, S1; }
	class SetS : Stmt { public string Var, Op; public int E0, E1; }
	class SetOpt : Stmt { public string Opt, Val; }
	class ExecStr : Stmt { public List<Tok> Pieces = new List<Tok>(); }
	class Arg { public string Name; public Tok Val; public bool Neg, Out, Default; }
	class ExecProc : Stmt { public string Ret, Proc, ProcVar; public List<Arg> Args = new List<Arg>(); }
	class CursorOp : Stmt { public string Op, Name, Var, Dir; public int N0, N1; public List<string> Into; }
	class Simple : Stmt { public string Op, Arg; public int E0, E1; }
	class CreateProc : Stmt { public string Src; public bool Alter, Trigger; }

	class Batch
	{
		public List<Tok> T; public string Text; public List<Stmt> Body = new List<Stmt>();
		public Dictionary<string, SType> Decls = new Dictionary<string, SType>(StringComparer.OrdinalIgnoreCase);
	}

	/// <summary>A stored procedure's header: its name and parameters; the body starts at token Body.</summary>
	class ProcDef
	{
		public string Name; public Batch B; public List<Tuple<string, SType, bool, int, int>> Params = new List<Tuple<string, SType, bool, int, int>>();
	}

	class Parser
	{
		readonly List<Tok> t; int p; readonly Batch b;
		Parser(Batch batch, int start) { b = batch; t = batch.T; p = start; }

		public static Batch Parse(string text)
		{
			var b = new Batch { Text = text, T = Lexer.Lex(text) };
			var ps = new Parser(b, 0);
			ps.Body(b.Body, 0);
			return b;
		}

		/// <summary>Parses CREATE/ALTER PROCEDURE source into its header and body.</summary>
		public static ProcDef ParseProc(string src)
		{
			var b = new Batch { Text = src, T = Lexer.Lex(src) };
			var ps = new Parser(b, 0);
			var d = new ProcDef { B = b };
			if (!ps.Accept("CREATE")) ps.Expect("ALTER");
			if (!ps.Accept("PROC")) ps.Expect("PROCEDURE");
			d.Name = ps.ObjName();
			// A procedure number after ';' is skipped and not kept, so name;2 defines the same
			// procedure as name, unlike SQL Server's numbered procedures.
			if (ps.Is(";")) ps.p += 2;
			bool paren = ps.Accept("(");
			while (ps.Cur.Kind == K.Var)
			{
				string n = ps.t[ps.p++].Text;
				ps.Accept("AS");
				var ty = ps.TypeSpec();
				ps.Accept("VARYING");
				int d0 = -1, d1 = -1;
				if (ps.Accept("=")) { d0 = ps.p; if (ps.Is("-")) ps.p++; ps.p++; d1 = ps.p; }
				bool o = ps.Accept("OUTPUT") || ps.Accept("OUT");
				ps.Accept("READONLY");
				d.Params.Add(Tuple.Create(n, ty, o, d0, d1));
				b.Decls[n] = ty;
				if (!ps.Accept(",")) break;
			}
			if (paren) ps.Expect(")");
			// Procedure options after WITH are skipped one token each and have no effect, as are
			// FOR REPLICATION and READONLY.
			if (ps.Accept("WITH")) { do ps.p++; while (ps.Accept(",")); }
			if (ps.Accept("FOR")) ps.Expect("REPLICATION");
			ps.Expect("AS");
			ps.Body(b.Body, ps.p);
			return d;
		}

		void Body(List<Stmt> list, int start)
		{
			p = start;
			bool first = true;
			while (true)
			{
				while (Accept(";")) { }
				if (Cur.Kind == K.End) break;
				list.Add(Statement(first));
				first = false;
			}
		}

		Tok Cur { get { return t[Math.Min(p, t.Count - 1)]; } }
		Tok Peek(int k) { return t[Math.Min(p + k, t.Count - 1)]; }
		bool Is(string w) { return Cur.Is(w); }
		bool Accept(string w) { if (Is(w)) { p++; return true; } return false; }
		void Expect(string w) { if (!Accept(w)) throw Tr.Syntax(Cur); }
		string Name() { if (Cur.Kind != K.Word && Cur.Kind != K.QName) throw Tr.Syntax(Cur); return t[p++].Text; }
		string ObjName() { string n = Name(); while (Is(".")) { p++; if (Is(".")) continue; n = Name(); } return n; }
		SType TypeSpec() { var tr = new Tr(t, p, t.Count, null); var ty = tr.TypeSpec(); p = tr.Pos; return ty; }
		string CursorName(out string var) { var = null; Accept("GLOBAL"); if (Cur.Kind == K.Var) { var = t[p++].Text; return null; } return Name(); }

		Stmt Statement(bool first)
		{
			var k = Cur;
			int line = k.Line;
			Stmt s = Stmt1(first);
			s.Line = line;
			return s;
		}

		Stmt Stmt1(bool first)
		{
			var k = Cur;
			if (k.Is("(")) return Dml();
			if (k.Kind != K.Word) throw Tr.Syntax(k);
			switch (k.Text.ToUpperInvariant())
			{
				case "SELECT": case "INSERT": case "UPDATE": case "DELETE": case "TRUNCATE": return Dml();
				case "CREATE": case "ALTER":
					{
						var n = Peek(1);
						// The rest of the batch becomes the procedure even when other statements
						// came first, where SQL Server requires CREATE or ALTER PROCEDURE to be
						// the batch's first statement.
						if (n.Is("PROC") || n.Is("PROCEDURE")) { var cp = new CreateProc { Src = b.Text.Substring(k.Pos), Alter = k.Is("ALTER") }; p = t.Count - 1; return cp; }
						if (n.Is("DATABASE"))
						{
							p += 2; string name = Name();
							// ALTER DATABASE is parsed and skipped, so its settings never change
							// anything here.
							if (k.Is("ALTER")) { SkimTo(); return new Simple { Op = "NOOP" }; }
							SkimTo();
							return new Simple { Op = "CREATEDB", Arg = name };
						}
						if (n.Is("TRIGGER") && k.Is("CREATE")) { var ct = new CreateProc { Src = b.Text.Substring(k.Pos), Trigger = true }; p = t.Count - 1; return ct; }
						if (n.Is("FUNCTION") || n.Is("TRIGGER") || n.Is("SCHEMA") || n.Is("TYPE")) throw new SqlError(40000, "CREATE " + n.Text.ToUpperInvariant() + " is not supported by this SQL Server stand-in.");
						return Dml();
					}
				case "DROP":
					{
						var n = Peek(1);
						if (n.Is("PROC") || n.Is("PROCEDURE") || n.Is("DATABASE") || n.Is("FUNCTION") || n.Is("TRIGGER"))
						{
							p += 2;
							bool ie = false;
							if (Is("IF") && Peek(1).Is("EXISTS")) { p += 2; ie = true; }
							string name = ObjName();
							return new Simple { Op = (n.Is("DATABASE") ? "DROPDB" : "DROPPROC") + (ie ? "?" : ""), Arg = name };
						}
						return Dml();
					}
				case "DECLARE": p++; return Declare();
				case "SET": p++; return Set();
				case "IF":
					{
						p++;
						var s = new IfS();
						Expr(out s.C0, out s.C1, false);
						s.Then = Statement(false);
						int save = p;
						while (Accept(";")) { }
						if (Accept("ELSE")) s.Else = Statement(false); else p = save;
						return s;
					}
				case "WHILE":
					{
						p++;
						var s = new WhileS();
						Expr(out s.C0, out s.C1, false);
						s.Body = Statement(false);
						return s;
					}
				case "BEGIN":
					{
						p++;
						if (Accept("TRAN") || Accept("TRANSACTION")) { if (Cur.Kind == K.Word && !Tr.StmtStart.Contains(Cur.Text) || Cur.Kind == K.Var) p++; return new Simple { Op = "BEGINTRAN" }; }
						// A distributed transaction becomes an ordinary BEGINTRAN.
						if (Is("DISTRIBUTED")) { p += 2; return new Simple { Op = "BEGINTRAN" }; }
						if (Is("TRY") || Is("CATCH")) throw new SqlError(40000, "BEGIN TRY/CATCH is not supported by this SQL Server stand-in.");
						var blk = new Block();
						while (true)
						{
							while (Accept(";")) { }
							if (Accept("END")) break;
							if (Cur.Kind == K.End) throw Tr.Syntax(Cur);
							blk.Body.Add(Statement(false));
						}
						return blk;
					}
				case "COMMIT": case "ROLLBACK":
					{
						p++;
						// A transaction or savepoint name is skipped and not recorded, so ROLLBACK
						// TRAN to a savepoint gives the same statement as a full ROLLBACK, unlike
						// SQL Server.
						if (Accept("TRAN") || Accept("TRANSACTION") || Accept("WORK")) { if (Cur.Kind == K.Word && !Tr.StmtStart.Contains(Cur.Text) || Cur.Kind == K.Var) p++; }
						return new Simple { Op = k.Text.ToUpperInvariant() };
					}
				case "EXEC": case "EXECUTE": p++; return Exec();
				case "OPEN": case "CLOSE": case "DEALLOCATE":
					{
						p++;
						var s = new CursorOp { Op = k.Text.ToUpperInvariant() };
						s.Name = CursorName(out s.Var);
						return s;
					}
				case "FETCH":
					{
						p++;
						var s = new CursorOp { Op = "FETCH", Dir = "NEXT" };
						if (Is("NEXT") || Is("PRIOR") || Is("FIRST") || Is("LAST")) s.Dir = t[p++].Text.ToUpperInvariant();
						else if (Is("ABSOLUTE") || Is("RELATIVE")) { s.Dir = t[p++].Text.ToUpperInvariant(); s.N0 = p; if (Is("-")) p++; p++; s.N1 = p; }
						Accept("FROM");
						s.Name = CursorName(out s.Var);
						if (Accept("INTO")) { s.Into = new List<string>(); do { if (Cur.Kind != K.Var) throw Tr.Syntax(Cur); s.Into.Add(t[p++].Text); } while (Accept(",")); }
						return s;
					}
				case "RETURN":
					{
						p++;
						var s = new Simple { Op = "RETURN", E0 = p, E1 = p };
						if (!(Cur.Kind == K.End || Is(";") || (Cur.Kind == K.Word && Tr.StmtStart.Contains(Cur.Text)))) Expr(out s.E0, out s.E1, false);
						return s;
					}
				case "BREAK": case "CONTINUE": case "CHECKPOINT": p++; return new Simple { Op = k.Text.ToUpperInvariant() };
				case "PRINT": case "KILL": { p++; var s = new Simple { Op = k.Text.ToUpperInvariant() }; Expr(out s.E0, out s.E1, false); return s; }
				case "WAITFOR":
					{
						p++;
						var s = new Simple { Op = "WAITFOR" };
						if (!Accept("DELAY")) { Expect("TIME"); s.Arg = "TIME"; }
						Expr(out s.E0, out s.E1, false);
						return s;
					}
				case "RAISERROR":
					{
						p++;
						var s = new Simple { Op = "RAISERROR" };
						Expect("(");
						s.E0 = p;
						int d = 1;
						while (d > 0 && Cur.Kind != K.End) { if (Is("(")) d++; else if (Is(")")) d--; p++; }
						s.E1 = p - 1;
						// RAISERROR options such as LOG or NOWAIT are skipped, one token each, and
						// not recorded.
						if (Accept("WITH")) { do p++; while (Accept(",")); }
						return s;
					}
				case "USE": p++; return new Simple { Op = "USE", Arg = Name() };
				// Permission statements are skipped, so grants and denials have no effect here.
				case "GRANT": case "REVOKE": case "DENY": p++; SkimTo(); return new Simple { Op = "NOOP" };
				case "WITH": throw new SqlError(40000, "Common table expressions (WITH) are not supported by this SQL Server stand-in.");
			}
			if (first && !Tr.StmtStart.Contains(k.Text)) return Exec();
			throw Tr.Syntax(k);
		}

		Stmt Dml()
		{
			var s = new Dml { S0 = p };
			string kw = Cur.Text.ToUpperInvariant();
			int d = 0, cs = 0;
			bool insertSelect = kw == "INSERT", updSet = kw == "UPDATE";
			p++;
			for (; Cur.Kind != K.End; p++)
			{
				var k = Cur;
				if (k.Is("(")) { d++; continue; }
				if (k.Is(")")) { if (--d < 0) break; continue; }
				if (d > 0) continue;
				if (k.Is(";")) break;
				if (k.Is("CASE")) { cs++; continue; }
				if (cs > 0) { if (k.Is("END")) cs--; continue; }
				if (k.Kind != K.Word || !Tr.StmtStart.Contains(k.Text)) continue;
				var prev = t[p - 1];
				if (prev.Is("ON")) continue;
				if (k.Is("SELECT") && (prev.Is("UNION") || prev.Is("ALL") || prev.Is("EXCEPT") || prev.Is("INTERSECT") || prev.Is("AS") || insertSelect)) { insertSelect = false; continue; }
				if (k.Is("SET") && updSet) { updSet = false; continue; }
				if (k.Is("IF") && (prev.Is("TABLE") || prev.Is("VIEW") || prev.Is("INDEX"))) continue;
				break;
			}
			s.S1 = p;
			return s;
		}

		void SkimTo() { while (Cur.Kind != K.End && !Is(";") && !(Cur.Kind == K.Word && Tr.StmtStart.Contains(Cur.Text))) p++; }

		/// <summary>An expression that ends where the next statement starts (or at a comma when asked).</summary>
		void Expr(out int e0, out int e1, bool comma)
		{
			e0 = p;
			int d = 0, cs = 0;
			for (; Cur.Kind != K.End; p++)
			{
				var k = Cur;
				if (k.Is("(")) { d++; continue; }
				if (k.Is(")")) { if (d == 0) break; d--; continue; }
				if (d > 0) continue;
				if (k.Is(";") || (comma && k.Is(","))) break;
				if (k.Is("CASE")) { cs++; continue; }
				if (cs > 0) { if (k.Is("END")) cs--; continue; }
				if (k.Kind == K.Word && Tr.StmtStart.Contains(k.Text)) break;
			}
			e1 = p;
			if (e1 == e0) throw Tr.Syntax(Cur);
		}

		Stmt Declare()
		{
			if (Cur.Kind != K.Var)
			{
				var c = new CursorDecl { Name = Name() };
				while (!Is("CURSOR") && Cur.Kind != K.End) p++;
				Expect("CURSOR");
				// Cursor options other than LOCAL, such as STATIC or SCROLL, are passed over and
				// not recorded, while SQL Server applies them.
				while (!Is("FOR") && Cur.Kind != K.End) { if (Is("LOCAL")) c.Local = true; p++; }
				Expect("FOR");
				var sel = (Dml)Dml();
				c.S0 = sel.S0; c.S1 = sel.S1;
				return c;
			}
			var s = new DeclareS();
			do
			{
				if (Cur.Kind != K.Var) throw Tr.Syntax(Cur);
				string n = t[p++].Text;
				Accept("AS");
				if (Is("TABLE")) throw new SqlError(40000, "Table variables are not supported by this SQL Server stand-in.");
				var ty = TypeSpec();
				int e0 = -1, e1 = -1;
				if (Accept("=")) Expr(out e0, out e1, true);
				s.Vars.Add(Tuple.Create(n, ty, e0, e1));
				b.Decls[n] = ty;
			} while (Accept(","));
			return s;
		}

		Stmt Set()
		{
			if (Cur.Kind == K.Var)
			{
				string v = t[p++].Text;
				var op = Cur;
				if (op.Kind != K.Op || (op.Text != "=" && op.Text != "+=" && op.Text != "-=")) throw Tr.Syntax(op);
				p++;
				if (Is("CURSOR"))
				{
					var c = new CursorDecl { Var = v, Local = true };
					while (!Is("FOR") && Cur.Kind != K.End) p++;
					Expect("FOR");
					var sel = (Dml)Dml();
					c.S0 = sel.S0; c.S1 = sel.S1;
					return c;
				}
				var s = new SetS { Var = v, Op = op.Text };
				Expr(out s.E0, out s.E1, false);
				return s;
			}
			string opt = Name().ToUpperInvariant();
			int st = p;
			SkimTo();
			return new SetOpt { Opt = opt, Val = p > st ? t[p - 1].Text.ToUpperInvariant() : "" };
		}

		Stmt Exec()
		{
			if (Accept("("))
			{
				var s = new ExecStr();
				do
				{
					if (Cur.Kind != K.Str && Cur.Kind != K.Var) throw Tr.Syntax(Cur);
					s.Pieces.Add(t[p++]);
				} while (Accept("+"));
				Expect(")");
				return s;
			}
			var e = new ExecProc();
			if (Cur.Kind == K.Var && Peek(1).Is("=")) { e.Ret = Cur.Text; p += 2; }
			if (Cur.Kind == K.Var) e.ProcVar = t[p++].Text; else e.Proc = ObjName();
			while (!(Cur.Kind == K.End || Is(";") || (Cur.Kind == K.Word && Tr.StmtStart.Contains(Cur.Text))))
			{
				var a = new Arg();
				if (Cur.Kind == K.Var && Peek(1).Is("=")) { a.Name = Cur.Text; p += 2; }
				if (Is("-")) { a.Neg = true; p++; }
				if (Is("DEFAULT")) { a.Default = true; p++; }
				else if (Cur.Kind == K.Str || Cur.Kind == K.Num || Cur.Kind == K.Var || Cur.Kind == K.GVar || Cur.Kind == K.Word || Cur.Kind == K.QName) a.Val = t[p++];
				else throw Tr.Syntax(Cur);
				if (Accept("OUTPUT") || Accept("OUT")) a.Out = true;
				e.Args.Add(a);
				if (!Accept(",")) break;
			}
			return e;
		}
	}
}
