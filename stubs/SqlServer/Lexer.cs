// Stands in for Microsoft SQL Server (see Program.cs): splits T-SQL text into tokens.
using System;
using System.Collections.Generic;
using System.Text;

namespace SqlServerStandIn
{
	enum K { Word, QName, Str, Num, Var, GVar, Op, End }

	class Tok
	{
		public K Kind;
		public string Text;   // word/op text, unquoted name, string value, variable name without @
		public int Pos, Line;
		public bool Is(string w) { return (Kind == K.Word || Kind == K.Op) && string.Equals(Text, w, StringComparison.OrdinalIgnoreCase); }
		public override string ToString() { return Kind == K.Str ? "'" + Text + "'" : Kind == K.Var ? "@" + Text : Kind == K.GVar ? "@@" + Text : Text; }
	}

	static class Lexer
	{
		public static List<Tok> Lex(string s)
		{
			var r = new List<Tok>();
			int i = 0, line = 1, n = s.Length;
			while (true)
			{
				while (i < n)
				{
					char c = s[i];
					if (c == '\n') { line++; i++; }
					else if (char.IsWhiteSpace(c)) i++;
					else if (c == '-' && i + 1 < n && s[i + 1] == '-') { while (i < n && s[i] != '\n') i++; }
					else if (c == '/' && i + 1 < n && s[i + 1] == '*')
					{
						int depth = 0;
						while (i < n)
						{
							if (s[i] == '/' && i + 1 < n && s[i + 1] == '*') { depth++; i += 2; }
							else if (s[i] == '*' && i + 1 < n && s[i + 1] == '/') { i += 2; if (--depth == 0) break; }
							else { if (s[i] == '\n') line++; i++; }
						}
					}
					else break;
				}
				var t = new Tok { Pos = i, Line = line };
				if (i >= n) { t.Kind = K.End; t.Text = ""; r.Add(t); return r; }
				char ch = s[i];
				// The N prefix is dropped, so N'abc' and 'abc' give the same string token, whereas
				// SQL Server types the first nvarchar and the second varchar.
				if ((ch == 'N' || ch == 'n') && i + 1 < n && s[i + 1] == '\'') { i++; ch = '\''; }
				if (ch == '\'' || ch == '[' || ch == '"')
				{
					char close = ch == '[' ? ']' : ch;
					var sb = new StringBuilder();
					i++;
					while (true)
					{
						if (i >= n) throw new SqlError(105, "Unclosed quotation mark after the character string '" + sb + "'.");
						if (s[i] == close) { if (i + 1 < n && s[i + 1] == close) { sb.Append(close); i += 2; continue; } i++; break; }
						if (s[i] == '\n') line++;
						sb.Append(s[i++]);
					}
					t.Kind = ch == '\'' ? K.Str : K.QName; t.Text = sb.ToString();
				}
				else if (ch == '@')
				{
					int st = i; bool g = i + 1 < n && s[i + 1] == '@';
					i += g ? 2 : 1;
					while (i < n && (char.IsLetterOrDigit(s[i]) || s[i] == '_' || s[i] == '#' || s[i] == '$' || s[i] == '@')) i++;
					t.Kind = g ? K.GVar : K.Var; t.Text = s.Substring(st + (g ? 2 : 1), i - st - (g ? 2 : 1));
				}
				else if (char.IsDigit(ch) || (ch == '.' && i + 1 < n && char.IsDigit(s[i + 1])))
				{
					int st = i;
					if (ch == '0' && i + 1 < n && (s[i + 1] == 'x' || s[i + 1] == 'X')) { i += 2; while (i < n && Uri.IsHexDigit(s[i])) i++; }
					else
					{
						while (i < n && (char.IsDigit(s[i]) || s[i] == '.')) i++;
						if (i < n && (s[i] == 'e' || s[i] == 'E') && i + 1 < n && (char.IsDigit(s[i + 1]) || s[i + 1] == '-' || s[i + 1] == '+')) { i += 2; while (i < n && char.IsDigit(s[i])) i++; }
					}
					t.Kind = K.Num; t.Text = s.Substring(st, i - st);
				}
				else if (char.IsLetter(ch) || ch == '_' || ch == '#')
				{
					int st = i;
					while (i < n && (char.IsLetterOrDigit(s[i]) || s[i] == '_' || s[i] == '#' || s[i] == '$' || s[i] == '@')) i++;
					t.Kind = K.Word; t.Text = s.Substring(st, i - st);
				}
				else
				{
					string two = i + 1 < n ? s.Substring(i, 2) : "";
					t.Kind = K.Op;
					if (two == "<=" || two == ">=" || two == "<>" || two == "!=" || two == "!<" || two == "!>" || two == "+=" || two == "-=") { t.Text = two; i += 2; }
					else { t.Text = ch.ToString(); i++; }
				}
				r.Add(t);
			}
		}
	}

	/// <summary>An error that reaches the client as a TDS ERROR token (and so as a SqlException).</summary>
	class SqlError : Exception
	{
		public int Number, Line; public byte Class = 16;
		public SqlError(int number, string msg) : base(msg) { Number = number; }
	}
}
