// Stands in for Microsoft SQL Server (see Program.cs): the TDS 7.4 protocol as System.Data.SqlClient speaks it:
// PRELOGIN (no encryption), LOGIN7 with a SQL login or a Windows login (SSPI: NTLM in SPNEGO), SQL batches,
// RPC requests (sp_executesql, sp_prepexec, sp_execute, stored procedures), attention; answers with COLMETADATA/ROW,
// DONE counts, RETURNSTATUS, RETURNVALUE, ERROR and INFO tokens.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Numerics;
using System.Text;

namespace SqlServerStandIn
{
	/// <summary>
	/// Serves one client connection on its own thread. Serve reads each TDS message and dispatches
	/// it by message type to the login, batch or RPC handlers. Those handlers append response
	/// tokens to the buffer behind w, and Flush then splits that buffer into reply packets. The
	/// Session holds the connection's database state and is given this object as its output,
	/// through which result sets, messages and done tokens are written.
	/// </summary>
	class Tds : IOut
	{
		readonly TcpClient client; readonly Stream ns; readonly Session S = new Session();
		/// <summary>
		/// The packet size stays 4096 in this stub, because the size a client requests in LOGIN7 is
		/// never read; SQL Server adopts the requested size and reports it in the packet-size
		/// ENVCHANGE.
		/// </summary>
		int pktSize = 4096; byte pid; string sspiDb;
		readonly MemoryStream buf = new MemoryStream(); readonly BinaryWriter w;
		static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
		static readonly DateTime Base = new DateTime(1900, 1, 1);

		public Tds(TcpClient c)
		{
			client = c; ns = c.GetStream(); w = new BinaryWriter(buf, Encoding.Unicode);
			S.Out = this;
			S.Kill = () => { try { client.Close(); } catch { } };
		}

		public void Serve()
		{
			try
			{
				while (true)
				{
					byte type, status;
					var data = ReadMsg(out type, out status);
					if (data == null) break;
					try
					{
						if ((status & 0x18) != 0 && S.Db != null) { S.Reset(); w.Write((byte)0xE3); w.Write((ushort)3); w.Write((byte)18); w.Write((byte)0); w.Write((byte)0); }
						switch (type)
						{
							case 0x12: PreLogin(); break;
							case 0x10: if (!Login(data)) { Flush(); return; } break;
							case 0x11: if (!Sspi(data)) { Flush(); return; } break;
							case 0x01: Batch(data); break;
							case 0x03: Rpc(data); break;
							case 0x06: DoneTok(0xFD, 0x20, 0, 0); break;
							default: throw new SqlError(40000, "TDS message type " + type + " is not supported by this SQL Server stand-in.");
						}
					}
					catch (Exception e) when (!(e is IOException || e is SocketException || e is ObjectDisposedException))
					{
						Error(e as SqlError ?? new SqlError(40000, e.Message));
						DoneTok(0xFD, 0x02, 0, 0);
					}
					Flush();
				}
			}
			catch (IOException) { }
			catch (SocketException) { }
			catch (ObjectDisposedException) { }
			catch (Exception e) { Console.Error.WriteLine("session " + S.Spid + ": " + e); }
			finally { S.Close(); client.Close(); }
		}

		byte[] ReadMsg(out byte type, out byte status)
		{
			type = 0; status = 0;
			var msg = new MemoryStream();
			var h = new byte[8];
			bool first = true;
			while (true)
			{
				if (!ReadFull(h, 8)) return null;
				if (first) { type = h[0]; status = h[1]; first = false; }
				int len = (h[2] << 8) | h[3];
				var p = new byte[len - 8];
				if (!ReadFull(p, p.Length)) return null;
				msg.Write(p, 0, p.Length);
				if ((h[1] & 1) != 0) return msg.ToArray();
			}
		}

		bool ReadFull(byte[] b, int n)
		{
			int o = 0;
			while (o < n) { int r = ns.Read(b, o, n - o); if (r <= 0) return false; o += r; }
			return true;
		}

		void Flush()
		{
			var data = buf.ToArray();
			buf.SetLength(0);
			int max = pktSize - 8, o = 0;
			do
			{
				int n = Math.Min(max, data.Length - o);
				var h = new byte[] { 4, (byte)(o + n >= data.Length ? 1 : 0), (byte)((n + 8) >> 8), (byte)(n + 8), (byte)(S.Spid >> 8), (byte)S.Spid, pid++, 0 };
				ns.Write(h, 0, 8);
				ns.Write(data, o, n);
				o += n;
			} while (o < data.Length);
			ns.Flush();
		}

		// ------------------------------------------------------------------ login
		void PreLogin()
		{
			// VERSION, ENCRYPTION (2 = not supported), INSTOPT, MARS
			var opts = new List<Tuple<byte, byte[]>> {
				Tuple.Create((byte)0, new byte[] { 11, 0, 0x08, 0x34, 0, 0 }), Tuple.Create((byte)1, new byte[] { 2 }),
				Tuple.Create((byte)2, new byte[] { 0 }), Tuple.Create((byte)4, new byte[] { 0 }) };
			int off = opts.Count * 5 + 1;
			foreach (var o in opts) { w.Write(o.Item1); w.Write((byte)(off >> 8)); w.Write((byte)off); w.Write((byte)0); w.Write((byte)o.Item2.Length); off += o.Item2.Length; }
			w.Write((byte)0xFF);
			foreach (var o in opts) w.Write(o.Item2);
		}

		static string Ucs(byte[] d, int off, int chars) { return Encoding.Unicode.GetString(d, off, chars * 2); }
		static string LoginStr(byte[] d, int at) { return Ucs(d, BitConverter.ToUInt16(d, at), BitConverter.ToUInt16(d, at + 2)); }

		bool Login(byte[] d)
		{
			S.Login = LoginStr(d, 40);
			S.App = LoginStr(d, 48);
			string db = LoginStr(d, 68);
			if (db == "") db = "master";
			if ((d[25] & 0x80) != 0) { sspiDb = db; Challenge(d); return true; }
			return Ack(db);
		}

		static readonly byte[] NtlmOid = { 0x2B, 0x06, 0x01, 0x04, 0x01, 0x82, 0x37, 0x02, 0x02, 0x0A };

		/// <summary>Offset of the NTLM message of the given type (1 NEGOTIATE, 3 AUTHENTICATE) inside an SSPI token, or -1.</summary>
		static int Ntlm(byte[] d, int type)
		{
			var sig = Encoding.ASCII.GetBytes("NTLMSSP\0");
			for (int i = 0; i + 12 <= d.Length; i++)
				if (d.AsSpan(i, 8).SequenceEqual(sig) && BitConverter.ToUInt32(d, i + 8) == type) return i;
			return -1;
		}

		static byte[] Der(byte tag, params byte[][] parts)
		{
			var c = parts.SelectMany(p => p).ToArray();
			var len = c.Length < 0x80 ? new[] { (byte)c.Length } : c.Length < 0x100 ? new byte[] { 0x81, (byte)c.Length } : new byte[] { 0x82, (byte)(c.Length >> 8), (byte)c.Length };
			return new[] { tag }.Concat(len).Concat(c).ToArray();
		}

		/// <summary>Answers the Windows login's NTLM NEGOTIATE with an SSPI token: SPNEGO accept-incomplete, mech NTLM, around an NTLM CHALLENGE.</summary>
		void Challenge(byte[] d)
		{
			int at = Ntlm(d, 1);
			uint flags = (at < 0 ? 0x1u : BitConverter.ToUInt32(d, at + 12) & ~0x2u) | 0x00810000;   // + TARGET_TYPE_DOMAIN, TARGET_INFO
			var name = Encoding.Unicode.GetBytes(Environment.MachineName.ToUpperInvariant());
			var info = new MemoryStream();
			foreach (ushort av in new ushort[] { 2, 1, 0 }) { info.Write(BitConverter.GetBytes(av)); info.Write(BitConverter.GetBytes((ushort)(av == 0 ? 0 : name.Length))); if (av != 0) info.Write(name); }
			var ch = new MemoryStream();
			ch.Write(Encoding.ASCII.GetBytes("NTLMSSP\0")); ch.Write(BitConverter.GetBytes(2));
			ch.Write(BitConverter.GetBytes((ushort)name.Length)); ch.Write(BitConverter.GetBytes((ushort)name.Length)); ch.Write(BitConverter.GetBytes(56));
			ch.Write(BitConverter.GetBytes(flags)); ch.Write(Guid.NewGuid().ToByteArray(), 0, 8); ch.Write(new byte[8]);   // server challenge, reserved
			ch.Write(BitConverter.GetBytes((ushort)info.Length)); ch.Write(BitConverter.GetBytes((ushort)info.Length)); ch.Write(BitConverter.GetBytes(56 + name.Length));
			ch.Write(new byte[] { 6, 1, 0xB1, 0x1D, 0, 0, 0, 0x0F }); ch.Write(name); ch.Write(info.ToArray());
			var token = Der(0xA1, Der(0x30, Der(0xA0, Der(0x0A, new byte[] { 1 })), Der(0xA1, Der(0x06, NtlmOid)), Der(0xA2, Der(0x04, ch.ToArray()))));
			w.Write((byte)0xED); w.Write((ushort)token.Length); w.Write(token);
		}

		/// <summary>The Windows login's SSPI message: signs the client in as DOMAIN\user from its NTLM AUTHENTICATE, as any SQL login is accepted.</summary>
		bool Sspi(byte[] d)
		{
			int at = Ntlm(d, 3);
			if (at < 0 || sspiDb == null) { Error(new SqlError(18452, "Login failed. The SSPI message holds no NTLM AUTHENTICATE.") { Class = 14 }); DoneTok(0xFD, 0x02, 0, 0); return false; }
			var enc = (BitConverter.ToUInt32(d, at + 60) & 1) != 0 ? Encoding.Unicode : Encoding.Latin1;
			Func<int, string> field = f => enc.GetString(d, at + BitConverter.ToInt32(d, at + f + 4), BitConverter.ToUInt16(d, at + f));
			S.Login = field(28) + "\\" + field(36);
			return Ack(sspiDb);
		}

		bool Ack(string db)
		{
			try { S.Use(db); }
			catch (SqlError)
			{
				Error(new SqlError(4060, "Cannot open database \"" + db + "\" requested by the login. The login failed.") { Class = 11 });
				Error(new SqlError(18456, "Login failed for user '" + S.Login + "'.") { Class = 14 });
				DoneTok(0xFD, 0x02, 0, 0);
				return false;
			}
			S.LoginDb = S.Db;
			EnvStr(1, S.Db, "master");
			w.Write((byte)0xE3); w.Write((ushort)(1 + 1 + 5 + 1)); w.Write((byte)7); w.Write((byte)5); w.Write(Collation); w.Write((byte)0);
			EnvStr(2, "us_english", "");
			// LOGINACK: interface SQL_TSQL, TDS 7.4, program name and version 8.0.2039 (SQL Server 2000, the version the product's setup requires)
			var name = "Microsoft SQL Server";
			w.Write((byte)0xAD); w.Write((ushort)(1 + 4 + 1 + name.Length * 2 + 4));
			w.Write((byte)1); w.Write(new byte[] { 0x74, 0, 0, 4 });
			BVar(name);
			w.Write(new byte[] { 8, 0, 0x07, 0xF7 });
			EnvStr(4, pktSize.ToString(), pktSize.ToString());
			DoneTok(0xFD, 0, 0, 0);
			return true;
		}

		void BVar(string s) { w.Write((byte)s.Length); w.Write(Encoding.Unicode.GetBytes(s)); }
		void UsVar(string s) { w.Write((ushort)s.Length); w.Write(Encoding.Unicode.GetBytes(s)); }
		void EnvStr(byte type, string nv, string ov)
		{
			w.Write((byte)0xE3); w.Write((ushort)(1 + 1 + nv.Length * 2 + 1 + ov.Length * 2)); w.Write(type); BVar(nv); BVar(ov);
		}

		// ------------------------------------------------------------------ requests
		void Batch(byte[] d)
		{
			int skip = (int)BitConverter.ToUInt32(d, 0);
			string sql = Ucs(d, skip, (d.Length - skip) / 2);
			ushort st = 0;
			try { S.RunBatch(sql); }
			catch (SqlError e) { Error(e); st = 2; }
			catch (Exception e) { Error(new SqlError(40000, e.Message)); st = 2; }
			DoneTok(0xFD, st, 0, 0);
		}

		void Rpc(byte[] d)
		{
			var r = new Reader(d) { Pos = (int)BitConverter.ToUInt32(d, 0) };
			while (r.Pos < d.Length)
			{
				ushort nl = r.U16();
				string name = null; int id = 0;
				if (nl == 0xFFFF) id = r.U16(); else name = Encoding.Unicode.GetString(r.Bytes(nl * 2));
				r.U16();
				var ps = new List<RpcParam>();
				while (r.Pos < d.Length && d[r.Pos] != 0xFF && d[r.Pos] != 0x80 && d[r.Pos] != 0xFE)
				{
					var p = new RpcParam { Name = Encoding.Unicode.GetString(r.Bytes(r.U8() * 2)) };
					if (p.Name == "") p.Name = null;
					p.Out = (r.U8() & 1) != 0;
					var ti = TypeInfo.Read(r);
					p.Type = ti.Type;
					p.Val = V.FromClr(ti.ReadValue(r));
					ps.Add(p);
				}
				if (r.Pos < d.Length) r.Pos++;
				ushort st = 0;
				try
				{
					Func<int, string> str = i => i < ps.Count ? V.ToStr(ps[i].Val) : null;
					int ret = 0, h;
					string[] prep;
					switch (id)
					{
						case 10: ret = S.ExecuteSql(str(0), str(1), ps.Skip(2).ToList()); break;
						case 11: h = S.NextHandle++; S.Prepared[h] = new[] { str(1), str(2) }; ps[0].Val = (long)h; ps[0].Type = SType.Int; break;
						case 13:
							h = S.NextHandle++; S.Prepared[h] = new[] { str(1), str(2) }; ps[0].Val = (long)h; ps[0].Type = SType.Int;
							ret = S.ExecuteSql(str(2), str(1), ps.Skip(3).ToList());
							break;
						case 12:
							if (!S.Prepared.TryGetValue(Convert.ToInt32(ps[0].Val), out prep)) throw new SqlError(8179, "Could not find prepared statement with handle " + ps[0].Val + ".");
							ret = S.ExecuteSql(prep[1], prep[0], ps.Skip(1).ToList());
							break;
						case 15: S.Prepared.Remove(Convert.ToInt32(ps[0].Val)); break;
						case 0: ret = S.Call(name, ps); break;
						default: throw new SqlError(40000, "RPC procedure id " + id + " is not supported by this SQL Server stand-in.");
					}
					w.Write((byte)0x79); w.Write(ret);
					for (int i = 0; i < ps.Count; i++)
						if (ps[i].Out)
						{
							var p = ps[i];
							var ty = p.Type ?? SType.Str;
							w.Write((byte)0xAC); w.Write((ushort)i); BVar(p.Name == null ? "" : "@" + p.Name.TrimStart('@')); w.Write((byte)1); w.Write(0); w.Write((ushort)1);
							object v = V.Clr(p.Val, ty);
							bool plp = TypeMeta(ty, new List<object> { v });
							Value(ty, v, plp);
						}
				}
				catch (SqlError e) { Error(e); st = 2; }
				catch (Exception e) { Error(new SqlError(40000, e.Message)); st = 2; }
				DoneTok(0xFE, st, 0, 0);
			}
		}

		// ------------------------------------------------------------------ tokens
		void DoneTok(byte tok, ushort status, ushort cmd, long count)
		{
			w.Write(tok); w.Write(status); w.Write(cmd); w.Write(count);
		}

		void Error(SqlError e)
		{
			Message(0xAA, e.Number, e.Class, e.Message, e.Line);
		}

		void Message(byte tok, int number, byte cls, string msg, int line)
		{
			string server = "localhost";
			w.Write(tok);
			// Every error and info message goes out with state 1, server name localhost and an
			// empty procedure name, whereas SQL Server sends the error's own state, its own server
			// name and the procedure that raised it.
			w.Write((ushort)(4 + 1 + 1 + 2 + msg.Length * 2 + 1 + server.Length * 2 + 1 + 4));
			w.Write(number); w.Write((byte)1); w.Write(cls);
			UsVar(msg); BVar(server); BVar(""); w.Write(Math.Max(1, line));
		}

		public void Info(string msg) { Message(0xAB, 0, 0, msg, 1); }
		public void EnvDb(string nv, string ov) { EnvStr(1, nv, ov); }
		public void Done(ushort curCmd, long count, bool hasCount, bool inProc) { DoneTok(inProc ? (byte)0xFF : (byte)0xFD, (ushort)(1 | (hasCount ? 0x10 : 0)), curCmd, count); }

		public void Result(List<Item> cols, List<SType> types, List<object[]> rows)
		{
			var clr = rows.Select(row => row.Select((v, i) => V.Clr(v, types[i])).ToArray()).ToList();
			w.Write((byte)0x81); w.Write((ushort)cols.Count);
			var plp = new bool[cols.Count];
			for (int i = 0; i < cols.Count; i++)
			{
				w.Write(types[i].Kind == T.RowVer ? 80 : 0);
				w.Write((ushort)(types[i].Kind == T.RowVer ? 0 : 1));
				plp[i] = TypeMeta(types[i], clr.Select(r => r[i]));
				BVar(cols[i].Name ?? "");
			}
			foreach (var row in clr)
			{
				w.Write((byte)0xD1);
				for (int i = 0; i < row.Length; i++) Value(types[i], row[i], plp[i]);
			}
		}

		/// <summary>Writes TYPE_INFO; strings and binaries longer than 4000 chars / 8000 bytes go as (max) types (PLP).</summary>
		bool TypeMeta(SType t, IEnumerable<object> vals)
		{
			switch (t.Kind)
			{
				case T.Int: w.Write((byte)0x26); w.Write((byte)4); return false;
				case T.BigInt: w.Write((byte)0x26); w.Write((byte)8); return false;
				case T.SmallInt: w.Write((byte)0x26); w.Write((byte)2); return false;
				case T.TinyInt: w.Write((byte)0x26); w.Write((byte)1); return false;
				case T.Bit: w.Write((byte)0x68); w.Write((byte)1); return false;
				case T.Float: w.Write((byte)0x6D); w.Write((byte)8); return false;
				// Decimal columns always report precision 38 here, whatever precision they were
				// declared with, unlike SQL Server, which reports the declared precision.
				case T.Decimal: w.Write((byte)0x6A); w.Write((byte)17); w.Write((byte)38); w.Write(t.Scale); return false;
				case T.DateTime: w.Write((byte)0x6F); w.Write((byte)8); return false;
				case T.Guid: w.Write((byte)0x24); w.Write((byte)16); return false;
				case T.RowVer: w.Write((byte)0xAD); w.Write((ushort)8); return false;
				case T.Bin:
					{
						bool big = vals.Any(v => v is byte[] && ((byte[])v).Length > 8000);
						w.Write((byte)0xA5); w.Write((ushort)(big ? 0xFFFF : 8000)); return big;
					}
				default:
					{
						bool big = vals.Any(v => v is string && ((string)v).Length > 4000);
						// Every remaining kind, strings included, goes out as nvarchar (8000
						// bytes) or nvarchar(max), so char, varchar and nchar values reach the
						// client as nvarchar; SQL Server reports each column's own type.
						w.Write((byte)0xE7); w.Write((ushort)(big ? 0xFFFF : 8000)); w.Write(Collation); return big;
					}
			}
		}

		void Value(SType t, object v, bool plp)
		{
			switch (t.Kind)
			{
				case T.Int: if (v == null) w.Write((byte)0); else { w.Write((byte)4); w.Write((int)v); } return;
				case T.BigInt: if (v == null) w.Write((byte)0); else { w.Write((byte)8); w.Write((long)v); } return;
				case T.SmallInt: if (v == null) w.Write((byte)0); else { w.Write((byte)2); w.Write((short)v); } return;
				case T.TinyInt: if (v == null) w.Write((byte)0); else { w.Write((byte)1); w.Write((byte)v); } return;
				case T.Bit: if (v == null) w.Write((byte)0); else { w.Write((byte)1); w.Write((bool)v ? (byte)1 : (byte)0); } return;
				case T.Float: if (v == null) w.Write((byte)0); else { w.Write((byte)8); w.Write((double)v); } return;
				case T.Decimal:
					{
						if (v == null) { w.Write((byte)0); return; }
						decimal m = (decimal)v;
						var bi = BigInteger.Parse(Math.Abs(m).ToString("F" + t.Scale, V.Inv).Replace(".", ""));
						var b = new byte[16];
						var raw = bi.ToByteArray();
						Array.Copy(raw, b, Math.Min(raw.Length, 16));
						w.Write((byte)17); w.Write((byte)(m < 0 ? 0 : 1)); w.Write(b);
						return;
					}
				case T.DateTime:
					{
						if (v == null) { w.Write((byte)0); return; }
						var d = (DateTime)v;
						int days = (d.Date - Base).Days;
						long ticks = (long)Math.Round(d.TimeOfDay.TotalMilliseconds * 0.3);
						if (ticks >= 25920000) { days++; ticks = 0; }
						w.Write((byte)8); w.Write(days); w.Write((uint)ticks);
						return;
					}
				case T.Guid: if (v == null) w.Write((byte)0); else { w.Write((byte)16); w.Write(((Guid)v).ToByteArray()); } return;
				case T.RowVer: case T.Bin:
					{
						var b = v as byte[];
						if (t.Kind == T.RowVer && b != null && b.Length != 8) { var x = new byte[8]; Array.Copy(b, 0, x, Math.Max(0, 8 - b.Length), Math.Min(8, b.Length)); b = x; }
						Var(b, plp);
						return;
					}
				default: Var(v == null ? null : Encoding.Unicode.GetBytes(V.ToStr(v)), plp); return;
			}
		}

		void Var(byte[] b, bool plp)
		{
			if (!plp) { if (b == null) w.Write((ushort)0xFFFF); else { w.Write((ushort)b.Length); w.Write(b); } return; }
			if (b == null) { w.Write(ulong.MaxValue); return; }
			w.Write((ulong)b.Length);
			if (b.Length > 0) { w.Write((uint)b.Length); w.Write(b); }
			w.Write(0u);
		}
	}

	class Reader
	{
		public readonly byte[] D; public int Pos;
		public Reader(byte[] d) { D = d; }
		public byte U8() { return D[Pos++]; }
		public ushort U16() { Pos += 2; return BitConverter.ToUInt16(D, Pos - 2); }
		public int I32() { Pos += 4; return BitConverter.ToInt32(D, Pos - 4); }
		public byte[] Bytes(int n) { var b = new byte[n]; Array.Copy(D, Pos, b, 0, n); Pos += n; return b; }
	}

	/// <summary>TYPE_INFO of an RPC parameter and how to read its value.</summary>
	class TypeInfo
	{
		public byte Tds; public int Max; public byte Prec, Scale; public SType Type;

		public static TypeInfo Read(Reader r)
		{
			var t = new TypeInfo { Tds = r.U8() };
			switch (t.Tds)
			{
				case 0x1F: t.Type = SType.Unknown; break;
				case 0x30: t.Max = 1; t.Type = SType.TinyInt; break;
				case 0x34: t.Max = 2; t.Type = SType.SmallInt; break;
				case 0x38: t.Max = 4; t.Type = SType.Int; break;
				case 0x7F: t.Max = 8; t.Type = SType.BigInt; break;
				case 0x32: t.Max = 1; t.Type = SType.Bit; break;
				case 0x3B: t.Max = 4; t.Type = SType.Float; break;
				case 0x3E: t.Max = 8; t.Type = SType.Float; break;
				case 0x3D: t.Max = 8; t.Type = SType.DateTime; break;
				case 0x3A: t.Max = 4; t.Type = SType.DateTime; break;
				case 0x3C: t.Max = 8; t.Type = new SType(T.Decimal) { Prec = 19, Scale = 4 }; break;
				case 0x7A: t.Max = 4; t.Type = new SType(T.Decimal) { Prec = 10, Scale = 4 }; break;
				case 0x26: t.Max = r.U8(); t.Type = t.Max == 1 ? SType.TinyInt : t.Max == 2 ? SType.SmallInt : t.Max == 8 ? SType.BigInt : SType.Int; break;
				case 0x68: t.Max = r.U8(); t.Type = SType.Bit; break;
				case 0x6D: t.Max = r.U8(); t.Type = SType.Float; break;
				case 0x6E: t.Max = r.U8(); t.Type = new SType(T.Decimal) { Prec = 19, Scale = 4 }; break;
				case 0x6F: t.Max = r.U8(); t.Type = SType.DateTime; break;
				case 0x24: t.Max = r.U8(); t.Type = SType.Guid; break;
				case 0x6A: case 0x6C: t.Max = r.U8(); t.Prec = r.U8(); t.Scale = r.U8(); t.Type = new SType(T.Decimal) { Prec = t.Prec, Scale = t.Scale }; break;
				// Parameters sent as date, time, datetime2 or datetimeoffset all become datetime
				// here, so output values built from them go back as datetime with its 1/300-second
				// precision, whereas SQL Server keeps each of these types.
				case 0x28: t.Type = SType.DateTime; break;
				case 0x29: case 0x2A: case 0x2B: t.Scale = r.U8(); t.Type = SType.DateTime; break;
				case 0xE7: case 0xEF: case 0xA7: case 0xAF:
					t.Max = r.U16(); r.Bytes(5);
					t.Type = new SType(T.Str) { Len = t.Max == 0xFFFF ? -1 : (t.Tds >= 0xE7 ? t.Max / 2 : t.Max), Fixed = t.Tds == 0xEF || t.Tds == 0xAF };
					break;
				case 0xA5: case 0xAD: t.Max = r.U16(); t.Type = new SType(T.Bin) { Len = t.Max == 0xFFFF ? -1 : t.Max }; break;
				case 0x23: case 0x63: t.Max = r.I32(); r.Bytes(5); t.Type = SType.Str; break;
				case 0x22: t.Max = r.I32(); t.Type = SType.Bin; break;
				default: throw new SqlError(40000, "Parameter type 0x" + t.Tds.ToString("X2") + " is not supported by this SQL Server stand-in.");
			}
			return t;
		}

		static readonly DateTime Base = new DateTime(1900, 1, 1);

		public object ReadValue(Reader r)
		{
			bool fixedLen = Tds == 0x30 || Tds == 0x34 || Tds == 0x38 || Tds == 0x7F || Tds == 0x32 || Tds == 0x3B || Tds == 0x3E || Tds == 0x3D || Tds == 0x3A || Tds == 0x3C || Tds == 0x7A;
			switch (Tds)
			{
				case 0x1F: return null;
				case 0xE7: case 0xEF: case 0xA7: case 0xAF: case 0xA5: case 0xAD: case 0x23: case 0x63: case 0x22:
					{
						byte[] b;
						if (Max == 0xFFFF)
						{
							ulong total = BitConverter.ToUInt64(r.D, r.Pos); r.Pos += 8;
							if (total == ulong.MaxValue) return null;
							var ms = new MemoryStream();
							while (true) { int n = r.I32(); if (n == 0) break; ms.Write(r.Bytes(n), 0, n); }
							b = ms.ToArray();
						}
						else if (Tds == 0x23 || Tds == 0x63 || Tds == 0x22) { int n = r.I32(); if (n == -1) return null; b = r.Bytes(n); }
						else { int n = r.U16(); if (n == 0xFFFF) return null; b = r.Bytes(n); }
						if (Tds == 0xE7 || Tds == 0xEF || Tds == 0x63) return Encoding.Unicode.GetString(b);
						if (Tds == 0xA7 || Tds == 0xAF || Tds == 0x23) return Encoding.Latin1.GetString(b);
						return b;
					}
			}
			int len = fixedLen ? Max : r.U8();
			if (len == 0) return null;
			var d = r.Bytes(len);
			switch (Tds)
			{
				case 0x30: case 0x34: case 0x38: case 0x7F: case 0x26:
					return len == 1 ? d[0] : len == 2 ? BitConverter.ToInt16(d, 0) : len == 4 ? BitConverter.ToInt32(d, 0) : (object)BitConverter.ToInt64(d, 0);
				case 0x32: case 0x68: return d[0] != 0;
				case 0x3B: case 0x3E: case 0x6D: return len == 4 ? BitConverter.ToSingle(d, 0) : BitConverter.ToDouble(d, 0);
				case 0x3C: case 0x7A: case 0x6E:
					return len == 4 ? BitConverter.ToInt32(d, 0) / 10000m : (((long)BitConverter.ToInt32(d, 0) << 32) | BitConverter.ToUInt32(d, 4)) / 10000m;
				case 0x3D: case 0x3A: case 0x6F:
					return len == 4 ? Base.AddDays(BitConverter.ToUInt16(d, 0)).AddMinutes(BitConverter.ToUInt16(d, 2))
						: Base.AddDays(BitConverter.ToInt32(d, 0)).AddMilliseconds(Math.Round(BitConverter.ToUInt32(d, 4) / 0.3));
				case 0x24: return new Guid(d);
				case 0x6A: case 0x6C:
					{
						var mag = new BigInteger(d.Skip(1).Concat(new byte[] { 0 }).ToArray());
						decimal m = (decimal)mag;
						for (int i = 0; i < Scale; i++) m /= 10;
						return d[0] == 1 ? m : -m;
					}
				case 0x28: return new DateTime(1, 1, 1).AddDays(d[0] | d[1] << 8 | d[2] << 16);
				case 0x29: case 0x2A: case 0x2B:
					{
						int tl = Scale <= 2 ? 3 : Scale <= 4 ? 4 : 5;
						long units = 0;
						for (int i = tl - 1; i >= 0; i--) units = (units << 8) | d[i];
						var time = TimeSpan.FromTicks(units * (long)Math.Pow(10, 7 - Scale));
						if (Tds == 0x29) return new DateTime(1900, 1, 1) + time;
						var date = new DateTime(1, 1, 1).AddDays(d[tl] | d[tl + 1] << 8 | d[tl + 2] << 16) + time;
						if (Tds == 0x2B) date = date.AddMinutes(BitConverter.ToInt16(d, tl + 3));
						return date;
					}
			}
			return null;
		}
	}
}
