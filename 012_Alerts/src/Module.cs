/*
 * Lets managed code work with native structures by reading and writing fields at fixed byte
 * offsets through raw pointers, alongside a large set of extern entry points whose bodies live in
 * unmanaged code. Several block types keep three pointers at offsets 4, 8 and 12 for begin, end
 * and end of storage. Reserve helpers allocate a count times a fixed stride of 40, 44 or 56 bytes,
 * and teardown helpers walk [begin, end) at that stride, clean each element, free the block and
 * zero all three pointers. Other helpers keep managed objects in GCHandle slots, spin on an
 * interlocked word as a lock, and tear down a linked node structure recursively.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;
using System.Xml;
using Microsoft.VisualC;
using Belronor.WiFiOwl.Model;
using std;
using boost;
using boost.detail;
using boost.mpl;
using boost.spirit;

[SuppressUnmanagedCodeSecurity]
internal static partial class Module
{
	/// <summary>
	/// None of these extern methods has a managed body. MethodImplOptions.Unmanaged routes each
	/// call into native code, and PreserveSig hands the native return value back without
	/// translating it. The helpers further down rely on several of them, mainly
	/// InterlockedExchange, Sleep, new and delete.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe int _DllMainCRTStartup(void* p0, uint p1, void* p2);

	/// <summary>
	/// Only us calls Sleep, always with 1, between failed attempts to take the lock word.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern void Sleep(uint p0);

	/// <summary>
	/// Returns the value the int held before the exchange. us and ut use that prior value to tell a
	/// free lock word from a held one.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe int InterlockedExchange(int* p0, int p1);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern uint GetCurrentThreadId();

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe int ada(w* p0);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SpecialName]
	public static extern unsafe w* adb(w* p0, char* p1);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe void adc(aa* p0);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe aa* ade(an* p0);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe void adf(ac* p0);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe ac* adg(ao* p0);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe void adh(aa* p0);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe void adi(ac* p0);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe void adj(_Lockit* p0);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe void adk(locale.facet* p0);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe void adl(locale.facet* p0);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe void _CxxThrowException(void* p0, _s__ThrowInfo* p1);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SpecialName]
	public static extern unsafe bad_cast* adm(bad_cast* p0, sbyte* p1);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe uint adn(locale.facet** p0);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe locale.facet* ado(locale* p0, uint p1);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe uint adp(locale.id* p0);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SpecialName]
	public static extern unsafe _Lockit* adq(_Lockit* p0, int p1);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe uint adr(locale.facet** p0);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe void ads(h* p0);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe h* adt(h* p0, h* p1);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SpecialName]
	public static extern unsafe h* adu(h* p0, h* p1);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SpecialName]
	public static extern unsafe h* adu(h* p0, sbyte* p1);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SpecialName]
	public static extern unsafe h* adu(h* p0, uint p1, sbyte p2);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe h* adt(h* p0, sbyte* p1);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe h* adt(h* p0, sbyte p1);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe void adv(w* p0);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe w* adw(w* p0, w* p1);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SpecialName]
	public static extern unsafe w* adb(w* p0, w* p1);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SpecialName]
	public static extern unsafe w* adb(w* p0, uint p1, char p2);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe w* adw(w* p0, char* p1);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe w* adw(w* p0, char p1);

	/// <summary>
	/// The U1 return marshalling reads the native bool as a single byte, so any nonzero byte comes
	/// back as true.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[return: MarshalAs(UnmanagedType.U1)]
	public static extern unsafe bool adx(u* p0, bool p1);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[return: MarshalAs(UnmanagedType.U1)]
	public static extern unsafe bool ady(v* p0, bool p1);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe p* adz(p* p0);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe p* aea(an* p0);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[return: MarshalAs(UnmanagedType.U1)]
	public static extern unsafe bool aeb(ios_base* p0);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe void aec(p* p0);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[return: MarshalAs(UnmanagedType.U1)]
	public static extern bool aed();

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe q* aee(q* p0);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe q* aef(ao* p0);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe void aeg(q* p0);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe int aeh(ios_base* p0, int p1);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe void __CxxUnregisterExceptionObject(void* p0, int p1);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe void aei(an* p0, int p1, bool p2);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe int __CxxRegisterExceptionObject(void* p0, void* p1);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe int aej(aa* p0);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe h* aek(h* p0, uint p1, sbyte p2);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe sbyte ael(int* p0);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[return: MarshalAs(UnmanagedType.U1)]
	public static extern unsafe bool aem(l* p0, short p1, sbyte p2);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[return: MarshalAs(UnmanagedType.U1)]
	public static extern unsafe bool aen(int* p0, int* p1);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe int aeo(aa* p0);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe uint aep(h* p0);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe int aeh(ios_base* p0);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe h* aeq(h* p0, uint p1, uint p2);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe void aer(locale* p0);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe locale* aes(ios_base* p0, locale* p1);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern int __CxxQueryExceptionSize();

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe int __CxxDetectRethrow(void* p0);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe int __CxxExceptionFilter(void* p0, void* p1, int p2, void* p3);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe uint aet(h* p0);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe int aeu(aa* p0);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe int aev(sbyte* p0);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe sbyte* aew(h* p0, uint p1);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe sbyte aex(an* p0);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe int aey(aa* p0, sbyte p1);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe int aez(ios_base* p0);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe void afa(ao* p0, int p1, bool p2);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe ushort afb(ac* p0);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe w* afc(w* p0, uint p1, char p2);

	/// <summary>
	/// U2 marshals the native 16-bit result as a .NET char.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[return: MarshalAs(UnmanagedType.U2)]
	public static extern unsafe char afd(ushort* p0);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[return: MarshalAs(UnmanagedType.U1)]
	public static extern unsafe bool afe(n* p0, short p1, char p2);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[return: MarshalAs(UnmanagedType.U1)]
	public static extern unsafe bool aff(ushort* p0, ushort* p1);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe ushort afg(ac* p0);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe uint afh(w* p0);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe w* afi(w* p0, uint p1, uint p2);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe uint afj(w* p0);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe ushort afk(ac* p0);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe ushort afl(char* p0);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe char* afm(w* p0, uint p1);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[return: MarshalAs(UnmanagedType.U2)]
	public static extern unsafe char afn(ao* p0);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe ushort afo(ac* p0, char p1);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe sbyte afp(an* p0, sbyte p1);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[return: MarshalAs(UnmanagedType.U2)]
	public static extern unsafe char afq(ao* p0, sbyte p1);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SpecialName]
	public static extern unsafe exception* afr(exception* p0);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe void afs(exception* p0);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe sbyte* aft(h* p0);

	/// <summary>
	/// All the teardown helpers free their element blocks through this, as do yc, yi, ym and yx,
	/// and so do acn, aco and acp when bit 0 of their flag is set.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe void delete(void* p0);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe void afu(void* p0);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SpecialName]
	public static extern unsafe exception* afr(exception* p0, exception* p1);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SpecialName]
	public static extern unsafe w* adb(w* p0);

	/// <summary>
	/// Every allocator in this class calls this with the element count times the stride: 40 for yd
	/// and aam, 44 for zc and aar, 56 for yn and aap, 24 for zx and aav.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe void* @new(uint p0);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe w* afv(w* p0, w* p1);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe w* afv(w* p0, char* p1);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe char* afw(w* p0);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[return: MarshalAs(UnmanagedType.U1)]
	public static extern unsafe bool afx(w* p0, char* p1);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe w* afy(w* p0, w* p1, uint p2, uint p3);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe uint afz(w* p0, char* p1, uint p2);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe void aga(cp.const_iterator p0, cp.const_iterator p1, co* p2);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public static extern unsafe void agb(cp* p0, RuleParser.TypeCheckContext* p1, ct* p2, co* p3, cq* p4);

	/// <summary>
	/// Gives back f unchanged and ignores the second pointer. sb and most other SpecialName helpers
	/// that only return f work the same way and hold no state.
	/// </summary>
	[SpecialName]
	public static unsafe d* sa(d* f, d* __unnamed000)
	{
		return f;
	}

	[SpecialName]
	public static unsafe g* sb(g* f, g* __unnamed000)
	{
		return f;
	}

	/// <summary>
	/// Returns true when the byte at offset 4 of the object is nonzero. sg, sm and sp read the same
	/// offset from their own types.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	public unsafe static bool sd(u.sentry* f)
	{
		return *((byte*)f + 4) != 0;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	public unsafe static bool sg(v.sentry* f)
	{
		return *((byte*)f + 4) != 0;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	public unsafe static bool sm(p.sentry* f)
	{
		return *((byte*)f + 4) != 0;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	public unsafe static bool sp(q.sentry* f)
	{
		return *((byte*)f + 4) != 0;
	}

	/// <summary>
	/// Allocates nothing and returns _Where unchanged, so the caller builds its object in memory it
	/// already owns.
	/// </summary>
	public static unsafe void* @new(uint __unnamed000, void* _Where)
	{
		return _Where;
	}

	/// <summary>
	/// Matches the two-argument new above; there is nothing to free because nothing was allocated.
	/// </summary>
	public static unsafe void delete(void* __unnamed000, void* __unnamed001)
	{
	}

	/// <summary>
	/// Passes the address 12 bytes into the object to aft and returns whatever aft gives back. tq
	/// does the same for its type.
	/// </summary>
	public unsafe static sbyte* tg(std.logic_error* f)
	{
		return aft((h*)((int)f + 12));
	}

	public unsafe static sbyte* tq(std.runtime_error* f)
	{
		return aft((h*)((int)f + 12));
	}

	/// <summary>
	/// Reads the int stored in the first four bytes of the token. tv compares against that same
	/// int.
	/// </summary>
	public unsafe static int tt(RuleParser.Token* f)
	{
		return *(int*)f;
	}

	/// <summary>
	/// Returns the address of the field at offset 4, which aaz later hands to adv when the token is
	/// cleaned up.
	/// </summary>
	public unsafe static w* tu(RuleParser.Token* f)
	{
		return (w*)((byte*)f + 4);
	}

	/// <summary>
	/// Returns true only when the int at offset 0 equals type. For example, a stored 3 with type 3
	/// gives true.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	public unsafe static bool tv(RuleParser.Token* f, int type)
	{
		return *(int*)f == type;
	}

	/// <summary>
	/// Passes i and the field at offset 40 of f to adb, then returns i so the call can be chained.
	/// </summary>
	public unsafe static w* tx(RuleParser.ScannerException* f, w* i)
	{
		adb(i, (w*)((byte*)f + 40));
		return i;
	}

	/// <summary>
	/// Like sa, this and the other parser helpers down to ur, as well as vb, return f unchanged and
	/// write nothing.
	/// </summary>
	[SpecialName]
	public unsafe static nothing_parser* ua(nothing_parser* f)
	{
		return f;
	}

	[SpecialName]
	public unsafe static anychar_parser* ub(anychar_parser* f)
	{
		return f;
	}

	[SpecialName]
	public unsafe static alnum_parser* uc(alnum_parser* f)
	{
		return f;
	}

	[SpecialName]
	public unsafe static alpha_parser* ud(alpha_parser* f)
	{
		return f;
	}

	[SpecialName]
	public unsafe static cntrl_parser* ue(cntrl_parser* f)
	{
		return f;
	}

	[SpecialName]
	public unsafe static digit_parser* uf(digit_parser* f)
	{
		return f;
	}

	[SpecialName]
	public unsafe static graph_parser* ug(graph_parser* f)
	{
		return f;
	}

	[SpecialName]
	public unsafe static lower_parser* uh(lower_parser* f)
	{
		return f;
	}

	[SpecialName]
	public unsafe static print_parser* ui(print_parser* f)
	{
		return f;
	}

	[SpecialName]
	public unsafe static punct_parser* uj(punct_parser* f)
	{
		return f;
	}

	[SpecialName]
	public unsafe static blank_parser* uk(blank_parser* f)
	{
		return f;
	}

	[SpecialName]
	public unsafe static space_parser* ul(space_parser* f)
	{
		return f;
	}

	[SpecialName]
	public unsafe static upper_parser* um(upper_parser* f)
	{
		return f;
	}

	[SpecialName]
	public unsafe static xdigit_parser* un(xdigit_parser* f)
	{
		return f;
	}

	[SpecialName]
	public unsafe static eol_parser* uo(eol_parser* f)
	{
		return f;
	}

	[SpecialName]
	public unsafe static end_parser* up(end_parser* f)
	{
		return f;
	}

	[SpecialName]
	public unsafe static inhibit_case_parser_gen* uq(inhibit_case_parser_gen* f)
	{
		return f;
	}

	[SpecialName]
	public unsafe static sign_parser* ur(sign_parser* f)
	{
		return f;
	}

	/// <summary>
	/// Acts as a spin lock. It first records m in the first four bytes of f, so that ut can later
	/// find the same lock word.
	/// </summary>
	[SpecialName]
	public unsafe static lightweight_mutex.scoped_lock* us(lightweight_mutex.scoped_lock* f, lightweight_mutex* m)
	{
		*(int*)f = (int)m;

		// A prior value of 0 means the word was free and this call now holds it. Any other value
		// means another holder has it, so the loop below retries.
		if (Module.InterlockedExchange((int*)m, 1) != 0)
		{
			do
			{
				// Pauses between attempts. Each retry reloads the lock address from f rather than
				// using m.
				Module.Sleep(1u);
			}
			while (Module.InterlockedExchange((int*)*(int*)f, 1) != 0);
		}

		return f;
	}

	/// <summary>
	/// Releases the lock by writing 0 back into the word recorded by us. Each successful us needs
	/// exactly one ut on the same f, or the word stays at 1 and later callers spin without end.
	/// </summary>
	public unsafe static void ut(lightweight_mutex.scoped_lock* f)
	{
		Module.InterlockedExchange((int*)*(int*)f, 0);
	}

	/// <summary>
	/// Passes the object, cast to the exception type, on to afs.
	/// </summary>
	public unsafe static void ux(bad_weak_ptr* f)
	{
		Module.afs((exception*)f);
	}
	
	/// <summary>
	/// Copies the int at r into f. When that int is nonzero it is also passed to uv; a zero value
	/// is copied and nothing else happens. va follows the same pattern with uw.
	/// </summary>
	[SpecialName]
	public unsafe static shared_count* uz(shared_count* f, shared_count* r)
	{
		var num = *(int*)r;
		*(int*)f = num;
		if (num != 0)
		{
			Module.uv(num);
		}

		return f;
	}

	[SpecialName]
	public unsafe static weak_count* va(weak_count* f, weak_count* r)
	{
		var num = *(int*)r;
		*(int*)f = num;
		if (num != 0)
		{
			Module.uw(num);
		}

		return f;
	}

	[SpecialName]
	public unsafe static epsilon_parser* vb(epsilon_parser* f)
	{
		return f;
	}

	/// <summary>
	/// Returns the address four bytes into the iterator. ach and abo return the same offset for
	/// their own types.
	/// </summary>
	public unsafe static std.ce* ve(a.XmlPairIterator* f)
	{
		return (std.ce*)((byte*)f + 4);
	}

	/// <summary>
	/// Returns true only when the byte at offset 60 is zero in both iterators. When either byte is
	/// nonzero the result is false, and act computes the same test.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	public unsafe static bool vf(a.XmlPairIterator* f, a.XmlPairIterator* other)
	{
		int result;
		if (*((byte*)f + 60) == 0 && *((byte*)other + 60) == 0)
		{
			result = 1;
		}
		else
		{
			result = 0;
		}

		return result != 0;
	}

	/// <summary>
	/// Forwards to vc. aci does the same, and abp does it too but also returns the iterator.
	/// </summary>
	public unsafe static void vg(a.XmlPairIterator* f)
	{
		Module.vc(f);
	}

	/// <summary>
	/// Works on the three-pointer block that starts 12 bytes into f, so the begin pointer sits at
	/// f+16 and the end pointer at f+20.
	/// </summary>
	public unsafe static void vp(ct* f)
	{
		// ptr points at the embedded block. The offsets 4, 8 and 12 below are relative to it, not
		// to f.
		var ptr = (byte*)f + 12;
		var num = (uint)(*(int*)(ptr + 4));
		if (num != 0u)
		{
			var local = default(std._Nonscalar_ptr_iterator_tag);
			// Runs acr on each 44-byte element in [begin, end) before the storage is freed. Once
			// deleted, the elements cannot be reached for cleanup.
			Module.aan((dv*)num, (dv*)*(int*)(ptr + 8), (dt*)ptr, local);
			Module.delete((void*)(*(int*)(ptr + 4)));
		}

		*(int*)(ptr + 4) = 0;
		*(int*)(ptr + 8) = 0;
		*(int*)(ptr + 12) = 0;
	}

	/// <summary>
	/// Stores the two ints at offsets 0 and 4 and returns f.
	/// </summary>
	[SpecialName]
	public unsafe static bh* vq(bh* f, int* _Val1, int* _Val2)
	{
		*(int*)f = *_Val1;
		*(int*)((byte*)f + 4) = *_Val2;
		return f;
	}

	[SpecialName]
	public unsafe static cv* vr(cv* f)
	{
		return f;
	}

	[SpecialName]
	public unsafe static cw* vs(cw* f)
	{
		return f;
	}

	[SpecialName]
	public unsafe static cx* vt(cx* f)
	{
		return f;
	}

	[SpecialName]
	public unsafe static cy* vu(cy* f)
	{
		return f;
	}

	/// <summary>
	/// Zeroes the begin, end and capacity pointers but leaves offset 0 as it was. wk and xi do the
	/// same for their types.
	/// </summary>
	[SpecialName]
	public unsafe static co* vv(co* f)
	{
		*(int*)((byte*)f + 4) = 0;
		*(int*)((byte*)f + 8) = 0;
		*(int*)((byte*)f + 12) = 0;
		return f;
	}

	/// <summary>
	/// When begin is nonzero, cleans each 40-byte token with aaz, frees the block and zeroes all
	/// three pointers. A second call then finds begin zero and deletes nothing. xf and acs follow
	/// the same steps.
	/// </summary>
	public unsafe static void vw(co* f)
	{
		var num = (uint)(*(int*)((byte*)f + 4));
		if (num != 0u)
		{
			var local = default(std._Nonscalar_ptr_iterator_tag);
			aal((RuleParser.Token*)num, (RuleParser.Token*)*(int*)((byte*)f + 8), (cz*)f, local);
			delete((void*)*(int*)((byte*)f + 4));
		}

		*(int*)((byte*)f + 4) = 0;
		*(int*)((byte*)f + 8) = 0;
		*(int*)((byte*)f + 12) = 0;
	}

	/// <summary>
	/// Copies the begin pointer at offset 4 into i. The vy overloads copy the end pointer at offset
	/// 8 instead, so vx and vy together give a half-open range.
	/// </summary>
	public unsafe static co.iterator* vx(co* f, co.iterator* i)
	{
		*(int*)i = *(int*)((byte*)f + 4);
		return i;
	}

	public unsafe static co.const_iterator* vx(co* f, co.const_iterator* i)
	{
		*(int*)i = *(int*)((byte*)f + 4);
		return i;
	}

	public unsafe static co.iterator* vy(co* f, co.iterator* i)
	{
		*(int*)i = *(int*)((byte*)f + 8);
		return i;
	}

	public unsafe static co.const_iterator* vy(co* f, co.const_iterator* i)
	{
		*(int*)i = *(int*)((byte*)f + 8);
		return i;
	}

	/// <summary>
	/// Same teardown as vw, but with a 44-byte stride and acr as the per-element cleanup. xk is
	/// identical.
	/// </summary>
	public unsafe static void vz(cn* f)
	{
		var num = (uint)(*(int*)((byte*)f + 4));
		if (num != 0u)
		{
			var local = default(std._Nonscalar_ptr_iterator_tag);
			aan((dv*)num, (dv*)*(int*)((byte*)f + 8), (dt*)f, local);
			Module.delete((void*)*(int*)((byte*)f + 4));
		}

		*(int*)((byte*)f + 4) = 0;
		*(int*)((byte*)f + 8) = 0;
		*(int*)((byte*)f + 12) = 0;
	}

	public unsafe static cn.const_iterator* wa(cn* f, cn.const_iterator* i)
	{
		*(int*)i = *(int*)((byte*)f + 4);
		return i;
	}

	public unsafe static cn.const_iterator* wb(cn* f, cn.const_iterator* i)
	{
		*(int*)i = *(int*)((byte*)f + 8);
		return i;
	}

	/// <summary>
	/// Returns true when the block holds no elements, and also when begin is zero.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	public unsafe static bool wc(cn* f)
	{
		var num = (uint)(*(int*)((byte*)f + 4));
		int result;
		if (num == 0u)
		{
			result = 0;
		}
		else
		{
			// The element count is the byte distance divided by 44. For example, begin 2000 and
			// end 2088 give 2, so wc returns false.
			result = (*(int*)((byte*)f + 8) - (int)num) / 44;
		}

		return result == 0;
	}

	public unsafe static co.const_iterator* wd(da* f, co.const_iterator* i)
	{
		*(int*)i = *(int*)((byte*)f + 4);
		return i;
	}

	public unsafe static co.const_iterator* we(da* f, co.const_iterator* i)
	{
		*(int*)i = *(int*)((byte*)f + 8);
		return i;
	}

	/// <summary>
	/// Returns the token address held by the iterator. wg and abd do the same.
	/// </summary>
	public unsafe static RuleParser.Token* wf(co.const_iterator* f)
	{
		return (RuleParser.Token*)*(int*)f;
	}

	public unsafe static RuleParser.Token* wg(co.const_iterator* f)
	{
		return (RuleParser.Token*)*(int*)f;
	}

	/// <summary>
	/// Moves the iterator forward one 40-byte token, so 1000 becomes 1040. abe does the same for
	/// the mutable iterator.
	/// </summary>
	public unsafe static co.const_iterator* wh(co.const_iterator* f)
	{
		*(int*)f += 40;
		return f;
	}

	/// <summary>
	/// Moves the iterator back one token, from 1040 to 1000.
	/// </summary>
	public unsafe static co.const_iterator* wi(co.const_iterator* f)
	{
		*(int*)f += -40;
		return f;
	}

	/// <summary>
	/// Returns true when the two iterators hold different addresses. xm is its opposite.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	public unsafe static bool wj(co.const_iterator* f, co.const_iterator* _Right)
	{
		int result;
		if (*(int*)f == *(int*)_Right)
		{
			result = 0;
		}
		else
		{
			result = 1;
		}

		return result != 0;
	}

	[SpecialName]
	public unsafe static cp* wk(cp* f)
	{
		*(int*)((byte*)f + 4) = 0;
		*(int*)((byte*)f + 8) = 0;
		*(int*)((byte*)f + 12) = 0;
		return f;
	}

	/// <summary>
	/// Same teardown pattern, using a 56-byte stride and vh on each element. xo is identical.
	/// </summary>
	public unsafe static void wl(cp* f)
	{
		var num = (uint)(*(int*)((byte*)f + 4));
		if (num != 0u)
		{
			var local = default(std._Nonscalar_ptr_iterator_tag);
			aao((ce*)num, (ce*)*(int*)((byte*)f + 8), (db*)f, local);
			delete((void*)*(int*)((byte*)f + 4));
		}

		*(int*)((byte*)f + 4) = 0;
		*(int*)((byte*)f + 8) = 0;
		*(int*)((byte*)f + 12) = 0;
	}

	public unsafe static cp.iterator* wm(cp* f, cp.iterator* i)
	{
		*(int*)i = *(int*)((byte*)f + 4);
		return i;
	}

	public unsafe static cp.iterator* wn(cp* f, cp.iterator* i)
	{
		*(int*)i = *(int*)((byte*)f + 8);
		return i;
	}

	/// <summary>
	/// Stores a new GCHandle with no target in the first four bytes. A later set of Target can fill
	/// it without allocating a new handle.
	/// </summary>
	[SpecialName]
	public unsafe static dk* wp(dk* f)
	{
		*(int*)f = ((IntPtr)GCHandle.Alloc(null)).ToInt32();
		return f;
	}

	/// <summary>
	/// Allocates a handle that keeps t reachable until wq frees it. The handle's value is stored as
	/// an int at offset 0.
	/// </summary>
	[SpecialName]
	public unsafe static dk* wp(dk* f, XmlReader t)
	{
		*(int*)f = ((IntPtr)GCHandle.Alloc(t)).ToInt32();
		return f;
	}

	/// <summary>
	/// Frees the handle and zeroes the slot. Calling wr or wq afterwards would read a zeroed slot,
	/// so wq must come last.
	/// </summary>
	public unsafe static void wq(dk* f)
	{
		var h = (GCHandle)new IntPtr(*(int*)f);
		h.Free();
		*(int*)f = 0;
	}

	/// <summary>
	/// Rebuilds the GCHandle from the stored int and returns its target as an XmlReader.
	/// </summary>
	public unsafe static XmlReader wr(dk* f)
	{
		var handle = (GCHandle)new IntPtr(*(int*)f);
		return (XmlReader)handle.Target;
	}

	/// <summary>
	/// Same empty-handle setup as wp without a reader; wt frees it and zeroes the slot.
	/// </summary>
	[SpecialName]
	public unsafe static dl* ws(dl* f)
	{
		*(int*)f = ((IntPtr)GCHandle.Alloc(null)).ToInt32();
		return f;
	}

	public unsafe static void wt(dl* f)
	{
		var h = (GCHandle)new IntPtr(*(int*)f);
		h.Free();
		*(int*)f = 0;
	}

	/// <summary>
	/// Replaces the target of the existing handle instead of allocating a new one. ws must
	/// therefore have run on f first.
	/// </summary>
	public unsafe static dl* wu(dl* f, ModelProduct t)
	{
		var handle = (GCHandle)new IntPtr(*(int*)f);
		handle.Target = t;
		return f;
	}

	/// <summary>
	/// Reads the handle target back as a ModelProduct. It returns null while ws's empty handle has
	/// not yet been given a target.
	/// </summary>
	public unsafe static ModelProduct wv(dl* f)
	{
		var handle = (GCHandle)new IntPtr(*(int*)f);
		return (ModelProduct)handle.Target;
	}

	public unsafe static dv* ww(cn.const_iterator* f)
	{
		return (dv*)*(int*)f;
	}

	/// <summary>
	/// Returns the distance between two iterators in 56-byte elements. For example, 1168 minus 1000
	/// is 168, which gives 3.
	/// </summary>
	public unsafe static int wy(cp.const_iterator* f, cp.const_iterator* _Right)
	{
		return (*(int*)f - *(int*)_Right) / 56;
	}

	/// <summary>
	/// Zeroes the int at 0, the bytes at 4 and 5, the int at 8, and the three pointers of the block
	/// embedded at 12, which is the same block vp later tears down.
	/// </summary>
	[SpecialName]
	public unsafe static ct* xb(ct* f)
	{
		*(int*)f = 0;
		*((sbyte*)f + 4) = 0;
		*((sbyte*)f + 5) = 0;
		*(int*)((byte*)f + 8) = 0;
		// Offsets below are relative to f+12, so these stores clear f+16, f+20 and f+24.
		var ptr = (byte*)f + 12;
		*(int*)(ptr + 4) = 0;
		*(int*)(ptr + 8) = 0;
		*(int*)(ptr + 12) = 0;
		return f;
	}

	/// <summary>
	/// Passes i and the field at offset 48 of f to adb and returns i. xd returns the address at
	/// offset 40 of the same object.
	/// </summary>
	public unsafe static w* xc(RuleParser.cu* f, w* i)
	{
		Module.adb(i, (w*)((byte*)f + 48));
		return i;
	}

	public unsafe static cn.const_iterator* xd(RuleParser.cu* f)
	{
		return (cn.const_iterator*)((byte*)f + 40);
	}

	/// <summary>
	/// Sets up empty storage sized for _Capacity tokens of 40 bytes. It returns false, with all
	/// pointers zero, when nothing needs allocating.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	public unsafe static bool xe(co* f, uint _Capacity)
	{
		*(int*)((byte*)f + 4) = 0;
		*(int*)((byte*)f + 8) = 0;
		*(int*)((byte*)f + 12) = 0;
		// A zero capacity leaves the block empty and allocates nothing.
		if (_Capacity == 0u)
		{
			return false;
		}

		// This is the same limit xz returns. Above it, yb is called with f, and if yb returns,
		// allocation continues below.
		if (107374182u < _Capacity)
		{
			Module.yb(f);
		}

		// For a capacity of 3 this allocates 120 bytes at B, sets begin and end to B and the
		// capacity pointer to B+120, so the block is reserved but holds no elements.
		var arg = (int)Module.@new(_Capacity * 40u);
		*(int*)((byte*)f + 4) = arg;
		*(int*)((byte*)f + 8) = arg;
		*(int*)((byte*)f + 12) = (int)(_Capacity * 40u) + arg;
		return true;
	}

	public unsafe static void xf(co* f)
	{
		var num = (uint)(*(int*)((byte*)f + 4));
		if (num != 0u)
		{
			var local = default(std._Nonscalar_ptr_iterator_tag);
			aal((RuleParser.Token*)num, (RuleParser.Token*)*(int*)((byte*)f + 8), (cz*)f, local);
			Module.delete((void*)*(int*)((byte*)f + 4));
		}

		*(int*)((byte*)f + 4) = 0;
		*(int*)((byte*)f + 8) = 0;
		*(int*)((byte*)f + 12) = 0;
	}

	[SpecialName]
	public unsafe static ds* xg(ds* f, cz* _Al)
	{
		return f;
	}

	[SpecialName]
	public unsafe static cz* xh(cz* f)
	{
		return f;
	}

	[SpecialName]
	public unsafe static cn* xi(cn* f)
	{
		*(int*)((byte*)f + 4) = 0;
		*(int*)((byte*)f + 8) = 0;
		*(int*)((byte*)f + 12) = 0;
		return f;
	}

	/// <summary>
	/// Returns the element count (end minus begin) divided by 44, or 0 when begin is zero.
	/// </summary>
	public unsafe static uint xj(cn* f)
	{
		var num = (uint)(*(int*)((byte*)f + 4));
		int result;
		if (num == 0u)
		{
			result = 0;
		}
		else
		{
			result = (*(int*)((byte*)f + 8) - (int)num) / 44;
		}

		return (uint)result;
	}

	public unsafe static void xk(cn* f)
	{
		var num = (uint)(*(int*)((byte*)f + 4));
		if (num != 0u)
		{
			var local = default(std._Nonscalar_ptr_iterator_tag);
			aan((dv*)num, (dv*)*(int*)((byte*)f + 8), (dt*)f, local);
			Module.delete((void*)*(int*)((byte*)f + 4));
		}

		*(int*)((byte*)f + 4) = 0;
		*(int*)((byte*)f + 8) = 0;
		*(int*)((byte*)f + 12) = 0;
	}

	/// <summary>
	/// The one-argument form sets the iterator to a null address, and the second overload sets it
	/// to _Ptr.
	/// </summary>
	[SpecialName]
	public unsafe static co.const_iterator* xl(co.const_iterator* f)
	{
		*(int*)f = 0;
		return f;
	}

	[SpecialName]
	public unsafe static co.const_iterator* xl(co.const_iterator* f, RuleParser.Token* _Ptr)
	{
		*(int*)f = (int)_Ptr;
		return f;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	public unsafe static bool xm(co.const_iterator* f, co.const_iterator* _Right)
	{
		return *(int*)f == *(int*)_Right;
	}

	/// <summary>
	/// Same reservation as xe with a 56-byte stride. The limit matches yj and zd, and yl is called
	/// above it.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	public unsafe static bool xn(cp* f, uint _Capacity)
	{
		*(int*)((byte*)f + 4) = 0;
		*(int*)((byte*)f + 8) = 0;
		*(int*)((byte*)f + 12) = 0;
		if (_Capacity == 0u)
		{
			return false;
		}

		if (76695844u < _Capacity)
		{
			Module.yl(f);
		}

		// For a capacity of 2 this allocates 112 bytes at B, sets begin and end to B and the
		// capacity pointer to B+112.
		var arg = (int)Module.@new(_Capacity * 56u);
		*(int*)((byte*)f + 4) = arg;
		*(int*)((byte*)f + 8) = arg;
		*(int*)((byte*)f + 12) = (int)(_Capacity * 56u) + arg;
		return true;
	}

	public unsafe static void xo(cp* f)
	{
		var num = (uint)(*(int*)((byte*)f + 4));
		if (num != 0u)
		{
			var local = default(std._Nonscalar_ptr_iterator_tag);
			aao((ce*)num, (ce*)*(int*)((byte*)f + 8), (db*)f, local);
			Module.delete((void*)*(int*)((byte*)f + 4));
		}

		*(int*)((byte*)f + 4) = 0;
		*(int*)((byte*)f + 8) = 0;
		*(int*)((byte*)f + 12) = 0;
	}

	[SpecialName]
	public unsafe static du* xp(du* f, db* _Al)
	{
		return f;
	}

	[SpecialName]
	public unsafe static db* xq(db* f)
	{
		return f;
	}

	[SpecialName]
	public unsafe static cn.const_iterator* xr(cn.const_iterator* f, dv* _Ptr)
	{
		*(int*)f = (int)_Ptr;
		return f;
	}

	public unsafe static dv* xs(cn.const_iterator* f)
	{
		return (dv*)*(int*)f;
	}

	/// <summary>
	/// Advances by _Off elements of 56 bytes; a negative _Off moves backward. acc does the same on
	/// the mutable iterator.
	/// </summary>
	public unsafe static cp.const_iterator* xt(cp.const_iterator* f, int _Off)
	{
		*(int*)f += _Off * 56;
		return f;
	}

	[SpecialName]
	public unsafe static dm* xw(dm* f)
	{
		return f;
	}

	[SpecialName]
	public unsafe static co.iterator* xx(co.iterator* f, RuleParser.Token* _Ptr)
	{
		*(int*)f = (int)_Ptr;
		return f;
	}

	[SpecialName]
	public unsafe static cp.iterator* xy(cp.iterator* f, ce* _Ptr)
	{
		*(int*)f = (int)_Ptr;
		return f;
	}

	/// <summary>
	/// Returns a constant equal to the limit xe tests. yz returns the same value.
	/// </summary>
	public unsafe static uint xz(co* f)
	{
		return 107374182u;
	}

	/// <summary>
	/// Cleans tokens in [_First, _Last) through aal without freeing their storage.
	/// </summary>
	public unsafe static void ya(co* f, RuleParser.Token* _First, RuleParser.Token* _Last)
	{
		var local = default(std._Nonscalar_ptr_iterator_tag);
		Module.aal(_First, _Last, (cz*)f, local);
	}

	[SpecialName]
	public unsafe static cz* xh(cz* f, cz* __unnamed000)
	{
		return f;
	}

	/// <summary>
	/// Frees _Ptr and ignores the count. yi, ym and yx behave the same for their element types.
	/// </summary>
	public unsafe static void yc(cz* f, RuleParser.Token* _Ptr, uint __unnamed001)
	{
		Module.delete(_Ptr);
	}

	/// <summary>
	/// Allocates raw storage for _Count tokens at 40 bytes each and does not initialize it.
	/// </summary>
	public unsafe static RuleParser.Token* yd(cz* f, uint _Count)
	{
		return (RuleParser.Token*)Module.@new(_Count * 40u);
	}

	/// <summary>
	/// Same reservation as xe with a 44-byte stride. The limit matches za and zp, and zb is called
	/// above it.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	public unsafe static bool ye(cn* f, uint _Capacity)
	{
		*(int*)((byte*)f + 4) = 0;
		*(int*)((byte*)f + 8) = 0;
		*(int*)((byte*)f + 12) = 0;
		if (_Capacity == 0u)
		{
			return false;
		}

		if (97612893u < _Capacity)
		{
			Module.zb(f);
		}

		// For a capacity of 4 this allocates 176 bytes, with the capacity pointer at B+176.
		var arg = (int)Module.@new(_Capacity * 44u);
		*(int*)((byte*)f + 4) = arg;
		*(int*)((byte*)f + 8) = arg;
		*(int*)((byte*)f + 12) = (int)(_Capacity * 44u) + arg;
		return true;
	}

	public unsafe static void yf(cn* f, dv* _First, dv* _Last)
	{
		var local = default(std._Nonscalar_ptr_iterator_tag);
		Module.aan(_First, _Last, (dt*)f, local);
	}

	[SpecialName]
	public unsafe static dx* yg(dx* f, dt* _Al)
	{
		return f;
	}

	[SpecialName]
	public unsafe static dt* yh(dt* f)
	{
		return f;
	}

	public unsafe static void yi(dt* f, dv* _Ptr, uint __unnamed001)
	{
		Module.delete(_Ptr);
	}

	public unsafe static uint yj(cp* f)
	{
		return 76695844u;
	}

	public unsafe static void yk(cp* f, ce* _First, ce* _Last)
	{
		var local = default(std._Nonscalar_ptr_iterator_tag);
		Module.aao(_First, _Last, (db*)f, local);
	}

	[SpecialName]
	public unsafe static db* xq(db* f, db* __unnamed000)
	{
		return f;
	}

	public unsafe static void ym(db* f, ce* _Ptr, uint __unnamed001)
	{
		Module.delete(_Ptr);
	}

	public unsafe static ce* yn(db* f, uint _Count)
	{
		return (ce*)Module.@new(_Count * 56u);
	}

	[SpecialName]
	public unsafe static cp.const_iterator* yo(cp.const_iterator* f, ce* _Ptr)
	{
		*(int*)f = (int)_Ptr;
		return f;
	}

	/// <summary>
	/// Return the addresses of the node's link fields at offsets 0, 4 and 8. zr follows the links
	/// at 0 and 8.
	/// </summary>
	public unsafe static dy._Node** yp(dy._Node* _Pnode)
	{
		return (dy._Node**)_Pnode;
	}

	public unsafe static dy._Node** yq(dy._Node* _Pnode)
	{
		return (dy._Node**)((byte*)_Pnode + 4);
	}

	public unsafe static dy._Node** yr(dy._Node* _Pnode)
	{
		return (dy._Node**)((byte*)_Pnode + 8);
	}

	/// <summary>
	/// Copies the pointer at offset 4 of f into the iterator. zg returns that same pointer as a
	/// link address.
	/// </summary>
	public unsafe static dp.iterator* yt(dp* f, dp.iterator* i)
	{
		*(int*)i = *(int*)((byte*)f + 4);
		return i;
	}

	[SpecialName]
	public unsafe static dz* yw(dz* f, dn* _Parg, dm* _Al)
	{
		return f;
	}

	[SpecialName]
	public unsafe static dm* xw(dm* f, dm* __unnamed000)
	{
		return f;
	}

	public unsafe static void yx(ea* f, dy._Node* _Ptr, uint __unnamed001)
	{
		Module.delete(_Ptr);
	}

	public unsafe static void yy(eb* f, dy._Node** _Ptr)
	{
	}

	public unsafe static uint yz(cz* f)
	{
		return 107374182u;
	}

	public unsafe static uint za(cn* f)
	{
		return 97612893u;
	}

	[SpecialName]
	public unsafe static dt* yh(dt* f, dt* __unnamed000)
	{
		return f;
	}

	public unsafe static dv* zc(dt* f, uint _Count)
	{
		return (dv*)Module.@new(_Count * 44u);
	}

	public unsafe static uint zd(db* f)
	{
		return 76695844u;
	}

	/// <summary>
	/// Returns the address of the byte at offset 21, which zr checks to know where to stop. zq
	/// returns the byte at offset 20.
	/// </summary>
	public unsafe static sbyte* ze(dy._Node* _Pnode)
	{
		return (sbyte*)_Pnode + 21;
	}

	/// <summary>
	/// zg, zh and zi all start from the node pointer stored at offset 4 of f. They return its link
	/// fields at offsets 0, 8 and 4.
	/// </summary>
	public unsafe static dy._Node** zg(dp* f)
	{
		return (dy._Node**)*(int*)((byte*)f + 4);
	}

	public unsafe static dy._Node** zh(dp* f)
	{
		return (dy._Node**)(*(int*)((byte*)f + 4) + 8);
	}

	public unsafe static dy._Node** zi(dp* f)
	{
		return (dy._Node**)(*(int*)((byte*)f + 4) + 4);
	}

	[SpecialName]
	public unsafe static ed* zk(ed* f, dn* _Parg, dm* _Al)
	{
		return f;
	}

	[SpecialName]
	public unsafe static dp.iterator* zl(dp.iterator* f, dy._Node* _Pnode)
	{
		*(int*)f = (int)_Pnode;
		return f;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	public unsafe static bool zn(dp.const_iterator* f, dp.const_iterator* _Right)
	{
		return *(int*)f == *(int*)_Right;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	public unsafe static bool zo(dp.const_iterator* f, dp.const_iterator* _Right)
	{
		int result;
		if (*(int*)f == *(int*)_Right)
		{
			result = 0;
		}
		else
		{
			result = 1;
		}

		return result != 0;
	}

	public unsafe static uint zp(dt* f)
	{
		return 97612893u;
	}

	public unsafe static sbyte* zq(dy._Node* _Pnode)
	{
		return (sbyte*)_Pnode + 20;
	}

	/// <summary>
	/// Deletes every node reachable from _Rootnode through the links at offsets 8 and 0. It stops
	/// at any node whose byte at offset 21 is nonzero, and that node itself is not deleted.
	/// </summary>
	public unsafe static void zr(dp* f, dy._Node* _Rootnode)
	{
		var ptr = _Rootnode;
		// If the starting node already has its byte at 21 set, nothing is freed.
		if (*((sbyte*)ptr + 21) == 0)
		{
			do
			{
				// Recursion only follows the link at offset 8. The link at offset 0 is handled by
				// this loop, so stack depth grows with one chain of links rather than the whole
				// count.
				Module.zr(f, (dy._Node*)*(int*)((byte*)ptr + 8));
				// The next node is read before the current one is deleted, because its link field
				// is gone once the delete runs.
				ptr = (dy._Node*)(*(int*)ptr);
				Module.delete(_Rootnode);
				_Rootnode = ptr;
			}
			while (*((sbyte*)ptr + 21) == 0);
		}
	}

	[SpecialName]
	public unsafe static dy* zw(dy* f, dn* _Parg, dm* _Al)
	{
		return f;
	}

	/// <summary>
	/// Allocates _Count nodes of 24 bytes each without initializing them. aav does the same.
	/// </summary>
	public unsafe static dy._Node* zx(ea* f, uint _Count)
	{
		return (dy._Node*)Module.@new(_Count * 24u);
	}

	public unsafe static void zy(ea* f, dy._Node* _Ptr)
	{
	}

	/// <summary>
	/// Copies *_Val into *_Ptr only when _Ptr is not null; a null target is skipped silently. aax
	/// behaves the same way.
	/// </summary>
	public unsafe static void zz(eb* f, dy._Node** _Ptr, dy._Node** _Val)
	{
		if (_Ptr != null)
		{
			*(int*)_Ptr = *(int*)_Val;
		}
	}

	/// <summary>
	/// Passes the iterator, cast to the const form, to aae and returns it. aad does the same for
	/// the const iterator.
	/// </summary>
	public unsafe static dp.iterator* zm(dp.iterator* f)
	{
		Module.aae((dp.const_iterator*)f);
		return f;
	}

	[SpecialName]
	public unsafe static dp.const_iterator* aaa(dp.const_iterator* f, dy._Node* _Pnode)
	{
		*(int*)f = (int)_Pnode;
		return f;
	}

	public unsafe static dy._Node* aab(dp.const_iterator* f)
	{
		return (dy._Node*)*(int*)f;
	}

	[SpecialName]
	public unsafe static ee* aac(ee* f, dn _Parg)
	{
		return f;
	}

	public unsafe static dp.const_iterator* aad(dp.const_iterator* f)
	{
		Module.aae(f);
		return f;
	}

	public unsafe static cr* aai(cr* f, cp* _Cont)
	{
		*(int*)f = (int)_Cont;
		return f;
	}

	public unsafe static void aal(RuleParser.Token* _First, RuleParser.Token* _Last, cz* _Al)
	{
		var local = default(std._Nonscalar_ptr_iterator_tag);
		Module.aal(_First, _Last, _Al, local);
	}

	public unsafe static RuleParser.Token* aam(uint _Count, RuleParser.Token* __unnamed001)
	{
		return (RuleParser.Token*)Module.@new(_Count * 40u);
	}

	public unsafe static void aan(dv* _First, dv* _Last, dt* _Al)
	{
		var local = default(std._Nonscalar_ptr_iterator_tag);
		Module.aan(_First, _Last, _Al, local);
	}

	public unsafe static void aao(ce* _First, ce* _Last, db* _Al)
	{
		var local = default(std._Nonscalar_ptr_iterator_tag);
		Module.aao(_First, _Last, _Al, local);
	}

	public unsafe static ce* aap(uint _Count, ce* __unnamed001)
	{
		return (ce*)Module.@new(_Count * 56u);
	}

	public unsafe static void aaq(dy._Node** _Ptr)
	{
	}

	public unsafe static dv* aar(uint _Count, dv* __unnamed001)
	{
		return (dv*)Module.@new(_Count * 44u);
	}

	/// <summary>
	/// Swaps the two bytes.
	/// </summary>
	public unsafe static void aas(sbyte* _Left, sbyte* _Right)
	{
		var b = *_Left;
		*_Left = *_Right;
		*_Right = b;
	}

	[SpecialName]
	public unsafe static eb* aat(eb* f, dm* __unnamed000)
	{
		return f;
	}

	[SpecialName]
	public unsafe static ea* aau(ea* f, dm* __unnamed000)
	{
		return f;
	}

	public unsafe static dy._Node* aav(uint _Count, dy._Node* __unnamed001)
	{
		return (dy._Node*)Module.@new(_Count * 24u);
	}

	public unsafe static void aaw(dy._Node* _Ptr)
	{
	}

	public unsafe static void aax(dy._Node** _Ptr, dy._Node** _Val)
	{
		if (_Ptr != null)
		{
			*(int*)_Ptr = *(int*)_Val;
		}
	}

	/// <summary>
	/// Cleans one token by passing its field at offset 4 to adv. The int at offset 0 is left as it
	/// was.
	/// </summary>
	public unsafe static void aaz(RuleParser.Token* f)
	{
		Module.adv((w*)((byte*)f + 4));
	}
	
	/// <summary>
	/// Allocates a second handle to the same target as r, so f and r each own a handle and wq on
	/// one leaves the other valid.
	/// </summary>
	[SpecialName]
	public unsafe static dk* wp(dk* f, dk* r)
	{
		var handle = (GCHandle)new IntPtr(*(int*)r);
		*(int*)f = ((IntPtr)GCHandle.Alloc(handle.Target)).ToInt32();
		return f;
	}

	/// <summary>
	/// Steps back one 44-byte element.
	/// </summary>
	public unsafe static cn.const_iterator* abc(cn.const_iterator* f)
	{
		*(int*)f += -44;
		return f;
	}

	public unsafe static RuleParser.Token* abd(co.iterator* f)
	{
		return (RuleParser.Token*)*(int*)f;
	}

	public unsafe static co.iterator* abe(co.iterator* f)
	{
		*(int*)f += 40;
		return f;
	}

	/// <summary>
	/// Stores the container address in the first four bytes; abq reads it back. aai is identical.
	/// </summary>
	[SpecialName]
	public unsafe static cr* abf(cr* f, cp* _Cont)
	{
		*(int*)f = (int)_Cont;
		return f;
	}

	/// <summary>
	/// Returns a default tag whatever the arguments are; abi, abj and abk do the same.
	/// </summary>
	public unsafe static std._Nonscalar_ptr_iterator_tag abg(a.XmlPairIterator* __unnamed000, cr* __unnamed001)
	{
		var result = default(std._Nonscalar_ptr_iterator_tag);
		return result;
	}

	public unsafe static std._Nonscalar_ptr_iterator_tag abi(RuleParser.Token** __unnamed000, RuleParser.Token** __unnamed001)
	{
		var result = default(std._Nonscalar_ptr_iterator_tag);
		return result;
	}

	/// <summary>
	/// Calls aaz on each 40-byte token from _First up to but not including _Last. An empty range
	/// makes no call. _Last must be reachable from _First in whole 40-byte steps.
	/// </summary>
	public unsafe static void aal(RuleParser.Token* _First, RuleParser.Token* _Last, cz* _Al, std._Nonscalar_ptr_iterator_tag __unnamed003)
	{
		if (_First != _Last)
		{
			do
			{
				Module.aaz(_First);
				// For tokens at 1000 with _Last at 1080, this cleans 1000 and 1040 and then stops.
				_First = (RuleParser.Token*)((byte*)_First + 40);
			}
			while (_First != _Last);
		}
	}

	public unsafe static std._Nonscalar_ptr_iterator_tag abj(dv** __unnamed000, dv** __unnamed001)
	{
		var result = default(std._Nonscalar_ptr_iterator_tag);
		return result;
	}

	/// <summary>
	/// Same walk with a 44-byte stride and acr as the cleanup.
	/// </summary>
	public unsafe static void aan(dv* _First, dv* _Last, dt* _Al, std._Nonscalar_ptr_iterator_tag __unnamed003)
	{
		if (_First != _Last)
		{
			do
			{
				Module.acr(_First);
				_First = (dv*)((byte*)_First + 44);
			}
			while (_First != _Last);
		}
	}

	public unsafe static std._Nonscalar_ptr_iterator_tag abk(ce** __unnamed000, ce** __unnamed001)
	{
		var result = default(std._Nonscalar_ptr_iterator_tag);
		return result;
	}

	/// <summary>
	/// Same walk with a 56-byte stride and vh as the cleanup.
	/// </summary>
	public unsafe static void aao(ce* _First, ce* _Last, db* _Al, std._Nonscalar_ptr_iterator_tag __unnamed003)
	{
		if (_First != _Last)
		{
			do
			{
				Module.vh(_First);
				_First = (ce*)((byte*)_First + 56);
			}
			while (_First != _Last);
		}
	}

	/// <summary>
	/// Cleans a single token without freeing it. abm and abn do the same for their types with acr
	/// and vh.
	/// </summary>
	public unsafe static void abl(cz* f, RuleParser.Token* _Ptr)
	{
		Module.aaz(_Ptr);
	}

	public unsafe static void abm(dt* f, dv* _Ptr)
	{
		Module.acr(_Ptr);
	}

	public unsafe static void abn(db* f, ce* _Ptr)
	{
		Module.vh(_Ptr);
	}

	public unsafe static ce* abo(ef* f)
	{
		return (ce*)((byte*)f + 4);
	}

	public unsafe static a.XmlPairIterator* abp(ef* f)
	{
		Module.vc((a.XmlPairIterator*)f);
		return (a.XmlPairIterator*)f;
	}

	/// <summary>
	/// Passes the container stored in f by abf or aai, together with _Val, to abt, so one of those
	/// must have run first.
	/// </summary>
	public unsafe static cr* abq(cr* f, ce* _Val)
	{
		Module.abt((cp*)*(int*)f, _Val);
		return f;
	}

	public unsafe static cr* abr(cr* f)
	{
		return f;
	}

	public unsafe static cr* abs(cr* f)
	{
		return f;
	}

	public unsafe static a.XmlPairIterator* abu(ef* f)
	{
		return (a.XmlPairIterator*)f;
	}

	public unsafe static a.XmlPairIterator* agd(ef* f)
	{
		return (a.XmlPairIterator*)f;
	}

	/// <summary>
	/// Returns capacity in 56-byte elements, measured from begin to the pointer at offset 12. abw
	/// measures to offset 8 for the element count instead.
	/// </summary>
	public unsafe static uint abv(cp* f)
	{
		var num = (uint)(*(int*)((byte*)f + 4));
		int result;
		if (num == 0u)
		{
			result = 0;
		}
		else
		{
			result = (*(int*)((byte*)f + 12) - (int)num) / 56;
		}

		return (uint)result;
	}

	public unsafe static uint abw(cp* f)
	{
		var num = (uint)(*(int*)((byte*)f + 4));
		int result;
		if (num == 0u)
		{
			result = 0;
		}
		else
		{
			result = (*(int*)((byte*)f + 8) - (int)num) / 56;
		}

		return (uint)result;
	}

	/// <summary>
	/// Hands the fill of _Count copies of _Val at _Ptr to acu, then returns the address just past
	/// them. For example, _Count 3 gives _Ptr+168.
	/// </summary>
	public unsafe static ce* aby(cp* f, ce* _Ptr, uint _Count, ce* _Val)
	{
		var local = default(std._Nonscalar_ptr_iterator_tag);
		Module.acu(_Ptr, _Count, _Val, (db*)f, local);
		return (ce*)((byte*)_Ptr + _Count * 56u);
	}

	public unsafe static cp.iterator* acc(cp.iterator* f, int _Off)
	{
		*(int*)f += _Off * 56;
		return f;
	}

	/// <summary>
	/// Returns the negation of act, so it is true when the byte at offset 60 is nonzero in either
	/// iterator.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	public unsafe static bool acd(ef* lhs, ef* rhs)
	{
		var local = default(eh);
		return !Module.act((a.XmlPairIterator*)lhs, (a.XmlPairIterator*)rhs, local);
	}

	public unsafe static void ace(RuleParser.Token* _Ptr)
	{
		Module.aaz(_Ptr);
	}

	public unsafe static void acf(dv* _Ptr)
	{
		Module.acr(_Ptr);
	}

	public unsafe static void acg(ce* _Ptr)
	{
		Module.vh(_Ptr);
	}

	public unsafe static ce* ach(a.XmlPairIterator* f)
	{
		return (ce*)((byte*)f + 4);
	}

	public unsafe static void aci(a.XmlPairIterator* f)
	{
		Module.vc(f);
	}

	/// <summary>
	/// Forwards to acu with a default tag.
	/// </summary>
	public unsafe static void acj(ce* _First, uint _Count, ce* _Val, db* _Al)
	{
		var local = default(std._Nonscalar_ptr_iterator_tag);
		Module.acu(_First, _Count, _Val, _Al, local);
	}

	public unsafe static ce* ack(cp* f, ce* _First, ce* _Last, ce* _Ptr)
	{
		var local = default(std._Nonscalar_ptr_iterator_tag);
		return Module.acy(_First, _Last, _Ptr, (db*)f, local);
	}

	/// <summary>
	/// Assigns _Val to every 56-byte element in [_First, _Last) with afv, once for the field at 0
	/// and once for the field at 28.
	/// </summary>
	public unsafe static void acl(ce* _First, ce* _Last, ce* _Val)
	{
		if (_First != _Last)
		{
			// The second field of _Val is computed once, because _Val does not move during the
			// loop.
			var pt = (w*)((byte*)_Val + 28);
			do
			{
				afv((w*)_First, (w*)_Val);
				afv((w*)((byte*)_First + 28), pt);
				_First = (ce*)((byte*)_First + 56);
			}
			while (_First != _Last);
		}
	}

	public unsafe static ce* acm(ce* _First, ce* _Last, ce* _Dest)
	{
		var local = default(std._Nonscalar_ptr_iterator_tag);
		return Module.acw(_First, _Last, _Dest, local);
	}

	/// <summary>
	/// Cleans the token with aaz, then frees it only when bit 0 of i is set, so 1 destroys and
	/// frees while 0 only destroys. aco and acp follow the same rule.
	/// </summary>
	public unsafe static void* acn(RuleParser.Token* f, uint i)
	{
		Module.aaz(f);
		if ((i & 1u) != 0u)
		{
			Module.delete(f);
		}

		return f;
	}

	public unsafe static void* aco(dv* f, uint i)
	{
		Module.acr(f);
		if ((i & 1u) != 0u)
		{
			Module.delete(f);
		}

		return f;
	}

	public unsafe static void* acp(ce* f, uint i)
	{
		Module.vh(f);
		if ((i & 1u) != 0u)
		{
			Module.delete(f);
		}

		return f;
	}

	/// <summary>
	/// Assigns both 28-byte halves of i into f with afv and returns f.
	/// </summary>
	public unsafe static ce* acq(ce* f, ce* i)
	{
		afv((w*)f, (w*)i);
		afv((w*)((byte*)f + 28), (w*)((byte*)i + 28));
		return f;
	}

	/// <summary>
	/// Same teardown as vw, but it reads begin through ptr at f+4.
	/// </summary>
	public unsafe static void acs(da* f)
	{
		var ptr = (byte*)f + 4;
		var num = (uint)(*(int*)ptr);
		if (num != 0u)
		{
			var local = default(std._Nonscalar_ptr_iterator_tag);
			Module.aal((RuleParser.Token*)num, (RuleParser.Token*)*(int*)((byte*)f + 8), (cz*)f, local);
			Module.delete((void*)*(int*)ptr);
		}

		*(int*)ptr = 0;
		*(int*)((byte*)f + 8) = 0;
		*(int*)((byte*)f + 12) = 0;
	}

	/// <summary>
	/// The third argument plays no part in the result; only the offset-60 bytes of f1 and f2 are
	/// compared.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	public unsafe static bool act(a.XmlPairIterator* f1, a.XmlPairIterator* f2, eh __unnamed002)
	{
		int result;
		if (*((byte*)f1 + 60) == 0 && *((byte*)f2 + 60) == 0)
		{
			result = 1;
		}
		else
		{
			result = 0;
		}

		return result != 0;
	}

	public unsafe static ce* acv(ce* _First, ce* _Last, ce* _Dest, db* _Al)
	{
		var local = default(std._Nonscalar_ptr_iterator_tag);
		return Module.acy(_First, _Last, _Dest, _Al, local);
	}

	/// <summary>
	/// Copies [_First, _Last) so that it ends at _Dest, working from the last element back. This
	/// order means a destination that overlaps the source higher up is written after its source
	/// bytes have been read.
	/// </summary>
	public unsafe static ce* acw(ce* _First, ce* _Last, ce* _Dest, std._Nonscalar_ptr_iterator_tag __unnamed003)
	{
		if (_First != _Last)
		{
			do
			{
				// For two elements at S and a destination end D, the first pass writes D-56 from
				// S+56 and the second writes D-112 from S.
				_Last = (ce*)((byte*)_Last - 56);
				_Dest = (ce*)((byte*)_Dest - 56);
				afv((w*)_Dest, (w*)_Last);
				afv((w*)((byte*)_Dest + 28), (w*)((byte*)_Last + 28));
			}
			while (_Last != _First);
		}

		// Returns the start of the written range, which is D-112 in that example.
		return _Dest;
	}

	/// <summary>
	/// Forwards _Ptr and _Val to acz and ignores f.
	/// </summary>
	public unsafe static void acx(db* f, ce* _Ptr, ce* _Val)
	{
		Module.acz(_Ptr, _Val);
	}
}
