/*
 * Declares native entry points and managed helpers that work directly on native memory by fixed
 * byte offsets. The entry points cover C++ standard-library strings, streams, locales and
 * exceptions, Win32 security, registry, heap, network and COM calls, and a few C runtime
 * functions. The helpers below them build, walk and release several structures in place: doubly
 * linked lists of XML elements and text nodes, a red-black tree of attributes, and byte, char and
 * int vectors whose first, last and end pointers sit at offsets 4, 8 and 12. Every link is read
 * and written as a 4-byte int, so these layouts assume 4-byte pointers. Installation ID helpers at
 * the end compare such byte vectors and tolerate up to two differing fields.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;

internal unsafe partial class Module
{

    /// <summary>
    /// Each native constructor marked SpecialName builds into storage that the caller supplies as
    /// self and hands the same pointer back. The caller keeps ownership of that memory and must
    /// pair it with the matching destroy call, here destroyString, before freeing or reusing it.
    /// </summary>
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [System.Runtime.CompilerServices.SpecialName]
    public static extern std.i* constructString(std.i* self, std.i* other);

    /// <summary>
    /// Default-constructs a native exception object in caller-provided storage. The result must be
    /// released with destroyException below.
    /// </summary>
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [System.Runtime.CompilerServices.SpecialName]
    public static extern exception* constructException(exception* self);

    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    public static extern void destroyException(exception* self);

    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    public static extern void destroyString(std.i* self);

    /// <summary>
    /// Returns a pointer into the string's own buffer rather than a copy. It is read later by
    /// logicErrorWhat and wstringToInt-style callers, so it must not be used after the string is
    /// changed or destroyed.
    /// </summary>
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    public static extern sbyte* stringCStr(std.i* self);

    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    public static extern void delete(void* memory);

    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    public static extern void deleteArray(void* memory);

    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [System.Runtime.CompilerServices.SpecialName]
    public static extern std.u* constructWString(std.u* self, std.u* other);

    /// <summary>
    /// Destroys a wide string built by one of the constructWString overloads. destroyXmlText and
    /// destructTextNode call it on the string embedded at offset 4 of a text object.
    /// </summary>
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    public static extern void destroyWString(std.u* self);

    /// <summary>
    /// Builds a wide string from a pointer to 16-bit code units. The sequence is read as a C-style
    /// string, so it needs a terminating zero code unit.
    /// </summary>
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [System.Runtime.CompilerServices.SpecialName]
    public static extern std.u* constructWString(std.u* self, ushort* text);

    /// <summary>
    /// The lock calls bracket character-level work on a stream buffer. Each lockWideStreamBuffer or
    /// lockStreamBuffer needs a matching unlock on the same buffer.
    /// </summary>
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    public static extern void lockWideStreamBuffer(std.ac* self);

    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    public static extern std.ac* wideIosRdbuf(std.ao* self);

    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    public static extern void lockStreamBuffer(std.aa* self);

    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    public static extern std.aa* iosRdbuf(std.an* self);

    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    public static extern void unlockWideStreamBuffer(std.ac* self);

    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    public static extern void unlockStreamBuffer(std.aa* self);

    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [System.Runtime.CompilerServices.SpecialName]
    public static extern exception* constructException(exception* self, exception* other);

    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    public static extern void destroyLockit(std._Lockit* self);

    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    public static extern void facetIncref(std.locale.facet* self);

    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    public static extern void facetRegister(std.locale.facet* self);

    /// <summary>
    /// Raises a native C++ exception through the MSVC runtime. throwInfo describes the thrown type
    /// for the runtime's catch matching, and the call does not return normally.
    /// </summary>
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    public static extern void _CxxThrowException(void* exceptionObject, _s__ThrowInfo* throwInfo);

    /// <summary>
    /// Builds a bad_cast object in caller storage with a narrow C-string message.
    /// </summary>
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [System.Runtime.CompilerServices.SpecialName]
    public static extern bad_cast* constructBadCast(bad_cast* self, sbyte* message);

    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    public static extern uint ctypeGetCategory(std.locale.facet** facet);

    /// <summary>
    /// Looks up a facet by its numeric id index. The index comes from localeIdValue on the facet's
    /// id object.
    /// </summary>
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    public static extern std.locale.facet* localeGetFacet(std.locale* self, uint index);

    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    public static extern uint localeIdValue(std.locale.id* self);

    /// <summary>
    /// The kind argument selects which runtime lock is taken. The lock is held until destroyLockit
    /// runs on the same object, so the two calls must be paired.
    /// </summary>
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [System.Runtime.CompilerServices.SpecialName]
    public static extern std._Lockit* constructLockit(std._Lockit* self, int kind);

    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    public static extern uint wideCtypeGetCategory(std.locale.facet** facet);

    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    public static extern std.i* appendString(std.i* self, std.i* other);

    /// <summary>
    /// Narrow-string constructor from a zero-terminated byte sequence. Like the other constructors,
    /// it fills caller storage and returns it.
    /// </summary>
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [System.Runtime.CompilerServices.SpecialName]
    public static extern std.i* constructString(std.i* self, sbyte* text);

    /// <summary>
    /// Builds a string holding count copies of ch. With count 0 it builds an empty string.
    /// </summary>
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [System.Runtime.CompilerServices.SpecialName]
    public static extern std.i* constructString(std.i* self, uint count, sbyte ch);

    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    public static extern std.i* appendString(std.i* self, sbyte* text);

    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    public static extern std.i* appendString(std.i* self, sbyte ch);

    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    public static extern std.u* appendWString(std.u* self, std.u* other);

    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [System.Runtime.CompilerServices.SpecialName]
    public static extern std.u* constructWString(std.u* self, uint count, ushort ch);

    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    public static extern std.u* appendWString(std.u* self, ushort* text);

    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    public static extern std.u* appendWString(std.u* self, ushort ch);

    /// <summary>
    /// Single-object allocator that takes a 32-bit byte count. Every allocate helper below
    /// multiplies an element count by its element size before calling here, for example 3 element
    /// nodes become 3 × 76 = 228 bytes.
    /// </summary>
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    public static extern void* @new(uint size);

    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    public static extern std.p* wideOstreamFlush(std.p* self);

    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    public static extern std.p* wideIosTie(std.ao* self);

    /// <summary>
    /// The U1 return marshaling reads the native bool as a single byte. The same attribute appears
    /// on every bool-returning declaration here for that reason.
    /// </summary>
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [return: MarshalAs(UnmanagedType.U1)]
    public static extern bool iosGood(std.ios_base* self);

    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    public static extern void wideOstreamSuffix(std.p* self);

    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [return: MarshalAs(UnmanagedType.U1)]
    public static extern bool uncaughtException();

    /// <summary>
    /// Stream prefix check run before input. noSkip is forwarded as given and controls whether
    /// leading whitespace is skipped.
    /// </summary>
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [return: MarshalAs(UnmanagedType.U1)]
    public static extern bool istreamPrefix(std.r* self, bool noSkip);

    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [return: MarshalAs(UnmanagedType.U1)]
    public static extern bool wideIstreamPrefix(std.t* self, bool noSkip);

    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    public static extern std.q* ostreamFlush(std.q* self);

    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    public static extern std.q* iosTie(std.an* self);

    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    public static extern void ostreamSuffix(std.q* self);

    /// <summary>
    /// Sets the field width and returns the previous width. The overload at 257 only reads it.
    /// </summary>
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    public static extern int iosWidth(std.ios_base* self, int width);

    /// <summary>
    /// Unregistering must follow a matching __CxxRegisterExceptionObject on the same storage. The
    /// rethrow flag reports whether the exception is being rethrown.
    /// </summary>
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    public static extern void __CxxUnregisterExceptionObject(void* exceptionObject, int rethrow);

    /// <summary>
    /// Adds state bits to a narrow stream. reraise is forwarded to the runtime unchanged.
    /// </summary>
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    public static extern void iosSetState(std.an* self, int state, bool reraise);

    /// <summary>
    /// Registers the current exception for a catch block. Its storage must be at least the size
    /// reported by __CxxQueryExceptionSize.
    /// </summary>
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    public static extern int __CxxRegisterExceptionObject(void* exceptionPointers, void* storage);

    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    public static extern int streamBufferGetChar(std.aa* self);

    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    public static extern std.i* stringAppendCount(std.i* self, uint count, sbyte ch);

    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    public static extern sbyte toCharType(int* value);

    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [return: MarshalAs(UnmanagedType.U1)]
    public static extern bool ctypeIs(std.m* self, short mask, sbyte ch);

    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [return: MarshalAs(UnmanagedType.U1)]
    public static extern bool eqIntType(int* left, int* right);

    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    public static extern int streamBufferNextChar(std.aa* self);

    /// <summary>
    /// stringSize and stringLength both return a 32-bit count, so string sizes here are limited to
    /// 32 bits.
    /// </summary>
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    public static extern uint stringSize(std.i* self);

    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    public static extern int iosWidth(std.ios_base* self);

    /// <summary>
    /// Removes count characters starting at offset and returns the same string pointer, so calls
    /// can be chained.
    /// </summary>
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    public static extern std.i* stringErase(std.i* self, uint offset, uint count);

    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    public static extern void destroyLocale(std.locale* self);

    /// <summary>
    /// Copies the stream's locale into result and returns result. The copy must later be released
    /// with destroyLocale.
    /// </summary>
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    public static extern std.locale* iosGetLocale(std.ios_base* self, std.locale* result);

    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    public static extern int __CxxQueryExceptionSize();

    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    public static extern int __CxxDetectRethrow(void* exceptionPointers);

    /// <summary>
    /// Runtime filter used when matching a thrown object against a catch type. adjectives and
    /// buildObject are passed through unchanged.
    /// </summary>
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    public static extern int __CxxExceptionFilter(void* exceptionPointers, void* type, int adjectives, void* buildObject);

    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    public static extern uint stringLength(std.i* self);

    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    public static extern int streamBufferBumpChar(std.aa* self);

    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    public static extern int toIntType(sbyte* ch);

    /// <summary>
    /// Returns a pointer to the character at index rather than its value, so the caller can write
    /// through it.
    /// </summary>
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    public static extern sbyte* stringAt(std.i* self, uint index);

    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    public static extern sbyte iosFill(std.an* self);

    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    public static extern int streamBufferPutChar(std.aa* self, sbyte ch);

    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    public static extern int iosFlags(std.ios_base* self);

    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    public static extern void wideIosSetState(std.ao* self, int state, bool reraise);

    /// <summary>
    /// Wide stream-buffer reads return a ushort rather than an int like the narrow versions, so the
    /// end-of-file value is carried in 16 bits.
    /// </summary>
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    public static extern ushort wideStreamBufferGetChar(std.ac* self);

    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    public static extern std.u* wstringAppendCount(std.u* self, uint count, ushort ch);

    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    public static extern ushort wideToIntType(ushort* ch);

    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [return: MarshalAs(UnmanagedType.U1)]
    public static extern bool wideCtypeIs(std.n* self, short mask, ushort ch);

    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [return: MarshalAs(UnmanagedType.U1)]
    public static extern bool wideEqIntType(ushort* left, ushort* right);

    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    public static extern ushort wideStreamBufferNextChar(std.ac* self);

    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    public static extern uint wstringSize(std.u* self);

    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    public static extern std.u* wstringErase(std.u* self, uint offset, uint count);

    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    public static extern uint wstringLength(std.u* self);

    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    public static extern ushort wideStreamBufferBumpChar(std.ac* self);

    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    public static extern ushort wideToCharType(ushort* value);

    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    public static extern ushort* wstringAt(std.u* self, uint index);

    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    public static extern ushort wideIosFill(std.ao* self);

    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    public static extern ushort wideStreamBufferPutChar(std.ac* self, ushort ch);

    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    public static extern sbyte iosWiden(std.an* self, sbyte ch);

    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    public static extern ushort wideIosWiden(std.ao* self, sbyte ch);

    /// <summary>
    /// Wide counterpart of stringCStr. wstringToInt passes its result straight to _wtoi.
    /// </summary>
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    public static extern ushort* wstringCStr(std.u* self);

    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [System.Runtime.CompilerServices.SpecialName]
    public static extern std.u* constructWString(std.u* self);

    /// <summary>
    /// Replaces the contents of an existing wide string and returns self. setAttribute uses the
    /// overload at 549, which takes another wide string.
    /// </summary>
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    public static extern std.u* assignWString(std.u* self, ushort* text);

    /// <summary>
    /// Frees memory from LocalAlloc and the buffers that FormatMessageW, GetNamedSecurityInfoW and
    /// SetEntriesInAclW allocate for the caller. It returns null on success.
    /// </summary>
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    public static extern void* LocalFree(void* memory);

    /// <summary>
    /// When asked to allocate its buffer, FormatMessageW writes a pointer to a LocalAlloc block
    /// through buffer. That block must be released with LocalFree.
    /// </summary>
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    public static extern uint FormatMessageW(uint flags, void* source, uint messageId, uint languageId, ushort* buffer, uint size, sbyte** arguments);

    /// <summary>
    /// The thread's last-error value is overwritten by later Win32 calls. It has to be read right
    /// after the failing call, as throwFormattedError(string) does.
    /// </summary>
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    public static extern uint GetLastError();

    /// <summary>
    /// HeapFree and HeapAlloc work on the heap handle from GetProcessHeap. Memory from one heap
    /// must be freed on the same heap.
    /// </summary>
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    public static extern int HeapFree(void* heap, uint flags, void* memory);

    /// <summary>
    /// The BOOL-returning security calls from here to GetFileSecurityW return nonzero on success
    /// and zero on failure. The failure reason is available from GetLastError.
    /// </summary>
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    public static extern int SetFileSecurityW(ushort* fileName, uint securityInformation, void* securityDescriptor);

    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    public static extern int GetSecurityDescriptorControl(void* securityDescriptor, ushort* control, uint* revision);

    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    public static extern HINSTANCE__* GetModuleHandleW(ushort* moduleName);

    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    public static extern int SetSecurityDescriptorDacl(void* securityDescriptor, int daclPresent, _ACL* dacl, int daclDefaulted);

    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    public static extern int AddAccessAllowedAce(_ACL* acl, uint aceRevision, uint accessMask, void* sid);

    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    public static extern int AddAce(_ACL* acl, uint aceRevision, uint startingAceIndex, void* aceList, uint aceListLength);

    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    public static extern int EqualSid(void* firstSid, void* secondSid);

    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    public static extern int GetAce(_ACL* acl, uint aceIndex, void** ace);

    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    public static extern int InitializeAcl(_ACL* acl, uint aclLength, uint aclRevision);

    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    public static extern uint GetLengthSid(void* sid);

    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    public static extern int GetAclInformation(_ACL* acl, void* aclInformation, uint aclInformationLength, int aclInformationClass);

    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    public static extern int GetSecurityDescriptorDacl(void* securityDescriptor, int* daclPresent, _ACL** dacl, int* daclDefaulted);

    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    public static extern int InitializeSecurityDescriptor(void* securityDescriptor, uint revision);

    /// <summary>
    /// Called with a too-small or null buffer, GetFileSecurityW fails and writes the size it needs
    /// to lengthNeeded. That lets a caller allocate exactly that many bytes and call again.
    /// </summary>
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    public static extern int GetFileSecurityW(ushort* fileName, uint requestedInformation, void* securityDescriptor, uint length, uint* lengthNeeded);

    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    public static extern void* GetProcessHeap();

    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    public static extern void* HeapAlloc(void* heap, uint flags, uint bytes);

    /// <summary>
    /// sidSize and domainNameSize are in-out. On a too-small buffer they receive the sizes needed,
    /// so a first call can size the buffers for a second one.
    /// </summary>
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    public static extern int LookupAccountNameW(ushort* systemName, ushort* accountName, void* sid, uint* sidSize, ushort* domainName, uint* domainNameSize, int* use);

    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    public static extern int GetVersionExW(_OSVERSIONINFOW* versionInfo);

    /// <summary>
    /// Unlike the BOOL calls above, the named-security and SetEntriesInAclW calls return a Win32
    /// error code directly, with zero meaning success.
    /// </summary>
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    public static extern uint SetNamedSecurityInfoW(ushort* objectName, int objectType, uint securityInfo, void* owner, void* group, _ACL* dacl, _ACL* sacl);

    /// <summary>
    /// On success newAcl receives a freshly allocated ACL that the caller must release with
    /// LocalFree.
    /// </summary>
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    public static extern uint SetEntriesInAclW(uint count, _EXPLICIT_ACCESS_W* entries, _ACL* oldAcl, _ACL** newAcl);

    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    public static extern void* LocalAlloc(uint flags, uint bytes);

    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    public static extern int GetTokenInformation(void* token, int informationClass, void* information, uint length, uint* returnLength);

    /// <summary>
    /// The returned securityDescriptor is a single LocalAlloc block that owner, group, dacl and
    /// sacl point into. Only the descriptor is freed, with LocalFree, and those pointers become
    /// invalid afterwards.
    /// </summary>
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    public static extern uint GetNamedSecurityInfoW(ushort* objectName, int objectType, uint securityInfo, void** owner, void** group, _ACL** dacl, _ACL** sacl, void** securityDescriptor);

    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    public static extern void* GetCurrentProcess();

    /// <summary>
    /// The token handle written through token stays open until the caller closes it.
    /// </summary>
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    public static extern int OpenProcessToken(void* process, uint desiredAccess, void** token);

    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    public static extern int RegCloseKey(HKEY__* key);

    /// <summary>
    /// Registry functions return a Win32 error code, with zero meaning success. Every key opened
    /// with RegOpenKeyExW needs a RegCloseKey.
    /// </summary>
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    public static extern int RegQueryInfoKeyW(HKEY__* key, ushort* className, uint* classLength, uint* reserved, uint* subKeyCount, uint* maxSubKeyLength, uint* maxClassLength, uint* valueCount, uint* maxValueNameLength, uint* maxValueLength, uint* securityDescriptorLength, _FILETIME* lastWriteTime);

    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    public static extern int RegOpenKeyExW(HKEY__* key, ushort* subKey, uint options, uint desiredAccess, HKEY__** result);

    /// <summary>
    /// memmove allows source and destination to overlap. That lets the copy helpers below shift
    /// bytes and ints within a single buffer.
    /// </summary>
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    public static extern void* memmove(void* destination, void* source, uint count);

    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [System.Runtime.CompilerServices.SpecialName]
    public static extern exception* constructException(exception* self, sbyte** message);

    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    public static extern HINSTANCE__* LoadLibraryW(ushort* fileName);

    /// <summary>
    /// Returns an HRESULT, where negative values are failures. On success the interface pointer
    /// written through instance carries a reference the caller must release.
    /// </summary>
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    public static extern int CoCreateInstance(_GUID* classId, IUnknown* outer, uint context, _GUID* interfaceId, void** instance);

    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    public static extern uint wstringCharCount(std.u* self);

    /// <summary>
    /// rand produces the same sequence for the same srand seed. Seeding is typically done with
    /// values such as GetTickCount or time.
    /// </summary>
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    public static extern int rand();

    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    public static extern std.u* assignWString(std.u* self, std.u* other);

    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    public static extern uint GetTickCount();

    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    public static extern void srand(uint seed);

    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    public static extern void OutputDebugStringW(ushort* text);

    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [return: MarshalAs(UnmanagedType.U1)]
    public static extern bool wstringEmpty(std.u* self);

    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [return: MarshalAs(UnmanagedType.U1)]
    public static extern bool wstringEquals(std.u* left, ushort* right);

    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    public static extern int WideCharToMultiByte(uint codePage, uint flags, ushort* wideText, int wideLength, sbyte* multiByteText, int multiByteLength, sbyte* defaultChar, int* usedDefaultChar);

    /// <summary>
    /// Uses a 32-bit time value in this declaration.
    /// </summary>
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    public static extern int time(int* timer);

    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    public static extern std.u* wstringSubstr(std.u* self, std.u* result, uint offset, uint count);

    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    public static extern int wcscmp(ushort* left, ushort* right);

    /// <summary>
    /// Enumerates values by zero-based index. valueNameLength and dataLength are in-out sizes and
    /// must be reset before each call.
    /// </summary>
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    public static extern int RegEnumValueW(HKEY__* key, uint index, ushort* valueName, uint* valueNameLength, uint* reserved, uint* type, byte* data, uint* dataLength);

    /// <summary>
    /// On a too-small buffer GetIfTable returns an error and writes the required byte count to
    /// size.
    /// </summary>
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    public static extern uint GetIfTable(_MIB_IFTABLE* table, uint* size, int order);

    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    public static extern void* allocateMemory(uint size);

    /// <summary>
    /// Returns the NCB return code as a single byte, where zero is success.
    /// </summary>
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    public static extern byte Netbios(_NCB* controlBlock);

    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    public static extern void destroyWideStringStream(std.da* self);

    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    public static extern std.u* wideStringStreamStr(std.da* self, std.u* result);

    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    public static extern std.p* wideOstreamWriteInt(std.p* self, int value);

    /// <summary>
    /// Builds the wide string stream in caller storage. It must be released with
    /// destroyWideStringStream, and wideStringStreamStr copies its text into result.
    /// </summary>
    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [System.Runtime.CompilerServices.SpecialName]
    public static extern std.da* constructWideStringStream(std.da* self, int mode, int mostDerived);

    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    public static extern std.p* wideOstreamWriteText(std.p* self, ushort* text);

    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    public static extern int _wtoi(ushort* text);

    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [return: MarshalAs(UnmanagedType.U1)]
    public static extern bool wstringEquals(std.u* left, std.u* right);

    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    public static extern uint wstringFind(std.u* self, ushort ch, uint offset);

    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [return: MarshalAs(UnmanagedType.U1)]
    public static extern bool wstringLess(std.u* left, std.u* right);

    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [return: MarshalAs(UnmanagedType.U1)]
    public static extern bool wstringGreater(std.u* left, std.u* right);

    [SuppressUnmanagedCodeSecurity()]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    public static extern int nativeBufferCall(void* buffer, uint size, void* source);

    /// <summary>
    /// Placement form of new: it ignores the size and returns _Where, so an object is built in
    /// memory the caller already owns.
    /// </summary>
    public static void* @new(uint __unnamed000, void* _Where)
    {
        return _Where;
    }

    /// <summary>
    /// Placement delete has nothing to free, because placement new allocated nothing.
    /// </summary>
    public static void delete(void* __unnamed000, void* __unnamed001)
    {
    }

    /// <summary>
    /// Returns the C-string view of the message string stored 12 bytes into the logic_error object.
    /// </summary>
    public static sbyte* logicErrorWhat(std.logic_error* self)
    {
        return Module.stringCStr((std.i*)((nint)self + 12));
    }

    /// <summary>
    /// The first int of every XML object is its type tag. Text objects set it to 1 in
    /// constructXmlText.
    /// </summary>
    [System.Runtime.CompilerServices.SpecialName]
    public static XmlProvider.IXmlObject* constructXmlObject(XmlProvider.IXmlObject* self, int _type)
    {
        *(int*)self = _type;
        return self;
    }

    public static void destroyXmlObject(XmlProvider.IXmlObject* self)
    {
    }

    [System.Runtime.CompilerServices.SpecialName]
    public static XmlProvider.IXmlText* constructXmlText(XmlProvider.IXmlText* self, std.u* _text)
    {
        *(int*)self = 1;
        // The wide string sits right after the 4-byte tag. destroyXmlText and getXmlText use the
        // same offset 4.
        Module.constructWString((std.u*)((nint)self + 4), _text);
        return self;
    }

    public static void destroyXmlText(XmlProvider.IXmlText* self)
    {
        Module.destroyWString((std.u*)((nint)self + 4));
    }

    /// <summary>
    /// A document is laid out as an element. Its constructor and destructor just cast self and
    /// forward to nj and nk, which is also why documentAsElement can return self unchanged.
    /// </summary>
    [System.Runtime.CompilerServices.SpecialName]
    public static XmlProvider.IXmlDocument* constructXmlDocument(XmlProvider.IXmlDocument* self)
    {
        Module.nj((XmlProvider.IXmlElement*)self);
        return self;
    }

    public static void destroyXmlDocument(XmlProvider.IXmlDocument* self)
    {
        Module.nk((XmlProvider.IXmlElement*)self);
    }

    [System.Runtime.CompilerServices.SpecialName]
    public static XmlProvider.IXmlDocument* constructXmlDocument(XmlProvider.IXmlDocument* self, XmlProvider.IXmlDocument* other)
    {
        Module.nj((XmlProvider.IXmlElement*)self, (XmlProvider.IXmlElement*)other);
        return self;
    }

    /// <summary>
    /// Casts the attribute-map wrapper to its tree type at the same address, so the copy is done by
    /// oh on the tree.
    /// </summary>
    [System.Runtime.CompilerServices.SpecialName]
    public static std.w* copyAttributeMap(std.w* self, std.w* other)
    {
        Module.oh((std.x*)self, (std.x*)other);
        return self;
    }

    /// <summary>
    /// The allocator keeps no state, so constructing from another allocator just returns self
    /// without reading it.
    /// </summary>
    [System.Runtime.CompilerServices.SpecialName]
    public static std.e* constructCharAllocator(std.e* self, std.e* __unnamed000)
    {
        return self;
    }

    [System.Runtime.CompilerServices.SpecialName]
    public static std.g* constructAllocator(std.g* self, std.g* __unnamed000)
    {
        return self;
    }

    /// <summary>
    /// Each sentry stores its ok flag as the byte at offset 4. Any nonzero value counts as true.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    public static bool wideOstreamSentryOk(std.p.sentry* self)
    {
        return *(byte*)((nint)self + 4) != 0;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    public static bool istreamSentryOk(std.r.sentry* self)
    {
        return *(byte*)((nint)self + 4) != 0;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    public static bool wideIstreamSentryOk(std.t.sentry* self)
    {
        return *(byte*)((nint)self + 4) != 0;
    }

    /// <summary>
    /// An element list holds its head node pointer at offset 4 and its element count at offset 8.
    /// The head comes from oy, and the count starts at 0.
    /// </summary>
    [System.Runtime.CompilerServices.SpecialName]
    public static std.y* constructElementList(std.y* self)
    {
        *(int*)((nint)self + 4) = (int)Module.oy(self);
        *(int*)((nint)self + 8) = 0;
        return self;
    }

    /// <summary>
    /// Calls qb before freeing the head node, then zeroes the head field. After this,
    /// elementListEnd returns a null iterator.
    /// </summary>
    public static void destroyElementList(std.y* self)
    {
        Module.qb(self);
        Module.delete((void*)*(int*)((nint)self + 4));
        *(int*)((nint)self + 4) = 0;
    }

    /// <summary>
    /// The end iterator is the head node itself. The list is walked until the iterator returns to
    /// the head.
    /// </summary>
    public static std.y.iterator* elementListEnd(std.y* self, std.y.iterator* result)
    {
        *(int*)result = *(int*)((nint)self + 4);
        return result;
    }

    /// <summary>
    /// Text lists use the same header layout as element lists: the head from pe is stored at offset
    /// 4 and a zero count at offset 8.
    /// </summary>
    [System.Runtime.CompilerServices.SpecialName]
    public static std.au* constructTextList(std.au* self)
    {
        *(int*)((nint)self + 4) = (int)Module.pe(self);
        *(int*)((nint)self + 8) = 0;
        return self;
    }

    /// <summary>
    /// Same order as destroyElementList: qj runs first, then the head node is freed and cleared.
    /// </summary>
    public static void destroyTextList(std.au* self)
    {
        Module.qj(self);
        Module.delete((void*)*(int*)((nint)self + 4));
        *(int*)((nint)self + 4) = 0;
    }

    /// <summary>
    /// The count is kept in the header, so no nodes are walked to get the size.
    /// </summary>
    public static uint textListSize(std.au* self)
    {
        return (uint)*(int*)((nint)self + 8);
    }

    /// <summary>
    /// Like the lists, the attribute tree keeps its head node at offset 4, and that head serves as
    /// the end position.
    /// </summary>
    public static std.x.iterator* attributeMapEnd(std.x* self, std.x.iterator* result)
    {
        *(int*)result = *(int*)((nint)self + 4);
        return result;
    }

    /// <summary>
    /// Node values start 12 bytes in, after the left, parent and right links.
    /// </summary>
    public static std.bn* attributeConstIteratorValue(std.x.const_iterator* self)
    {
        return (std.bn*)(*(int*)self + 12);
    }

    /// <summary>
    /// Iterators hold just a node address, so two iterators are equal exactly when they point at
    /// the same node.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    public static bool attributeIteratorNotEqual(std.x.const_iterator* self, std.x.const_iterator* _Right)
    {
        int notEqual;
        if (*(int*)self == *(int*)_Right)
        {
            notEqual = 0;
        }
        else
        {
            notEqual = 1;
        }
        return notEqual != 0;
    }

    /// <summary>
    /// Element list nodes store next at 0, prev at 4 and the element value from offset 8.
    /// </summary>
    public static XmlProvider.IXmlElement* elementIteratorValue(std.y.iterator* self)
    {
        return (XmlProvider.IXmlElement*)(*(int*)self + 8);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    public static bool elementIteratorNotEqual(std.y.const_iterator* self, std.y.const_iterator* _Right)
    {
        int notEqual;
        if (*(int*)self == *(int*)_Right)
        {
            notEqual = 0;
        }
        else
        {
            notEqual = 1;
        }
        return notEqual != 0;
    }

    /// <summary>
    /// The next link is the first field, so the node address doubles as the address of its next
    /// pointer.
    /// </summary>
    public static std.ax._Node** elementNodeNext(std.ax._Node* _Pnode)
    {
        return (std.ax._Node**)_Pnode;
    }

    public static std.y.const_iterator* elementListEnd(std.y* self, std.y.const_iterator* result)
    {
        *(int*)result = *(int*)((nint)self + 4);
        return result;
    }

    /// <summary>
    /// Does exactly what destroyElementList does: cleanup through qb, free the head, zero the head
    /// field.
    /// </summary>
    public static void tidyElementList(std.y* self)
    {
        Module.qb(self);
        Module.delete((void*)*(int*)((nint)self + 4));
        *(int*)((nint)self + 4) = 0;
    }

    /// <summary>
    /// These constructors and their element and text counterparts keep no state of their own, so
    /// they only return self.
    /// </summary>
    [System.Runtime.CompilerServices.SpecialName]
    public static std.ay* constructElementListStorage(std.ay* self, std.ar* _Al)
    {
        return self;
    }

    [System.Runtime.CompilerServices.SpecialName]
    public static std.ar* constructElementAllocator(std.ar* self)
    {
        return self;
    }

    [System.Runtime.CompilerServices.SpecialName]
    public static std.ar* constructElementAllocator(std.ar* self, std.ar* __unnamed000)
    {
        return self;
    }

    public static std.au.const_iterator* textListEnd(std.au* self, std.au.const_iterator* result)
    {
        *(int*)result = *(int*)((nint)self + 4);
        return result;
    }

    public static void tidyTextList(std.au* self)
    {
        Module.qj(self);
        Module.delete((void*)*(int*)((nint)self + 4));
        *(int*)((nint)self + 4) = 0;
    }

    [System.Runtime.CompilerServices.SpecialName]
    public static std.ba* constructTextListStorage(std.ba* self, std.at* _Al)
    {
        return self;
    }

    [System.Runtime.CompilerServices.SpecialName]
    public static std.at* constructTextAllocator(std.at* self)
    {
        return self;
    }

    [System.Runtime.CompilerServices.SpecialName]
    public static std.at* constructTextAllocator(std.at* self, std.at* __unnamed000)
    {
        return self;
    }

    /// <summary>
    /// Attribute allocator and comparer hold no state. The accessors return the caller's result
    /// object as it is.
    /// </summary>
    public static std.av* attributeMapAllocator(std.x* self, std.av* result)
    {
        return result;
    }

    public static std.aw* attributeMapKeyCompare(std.x* self, std.aw* result)
    {
        return result;
    }

    /// <summary>
    /// The head node's left link, at offset 0, holds the leftmost, which is the smallest key.
    /// Casting the head pointer gives the address of that link.
    /// </summary>
    public static std.bc._Node** attributeMapLeftmost(std.x* self)
    {
        return (std.bc._Node**)*(int*)((nint)self + 4);
    }

    [System.Runtime.CompilerServices.SpecialName]
    public static std.bb* constructAttributeMapStorage(std.bb* self, std.aw* _Parg, std.av* _Al)
    {
        return self;
    }

    [System.Runtime.CompilerServices.SpecialName]
    public static std.av* constructAttributeAllocator(std.av* self)
    {
        return self;
    }

    public static std.bn* attributeConstIteratorPointer(std.x.const_iterator* self)
    {
        return (std.bn*)(*(int*)self + 12);
    }

    /// <summary>
    /// Moving to the in-order successor is done by rf. attributeIteratorIncrement reuses it for
    /// non-const iterators.
    /// </summary>
    public static std.x.const_iterator* attributeConstIteratorIncrement(std.x.const_iterator* self)
    {
        Module.rf(self);
        return self;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    public static bool attributeIteratorEqual(std.x.const_iterator* self, std.x.const_iterator* _Right)
    {
        return *(int*)self == *(int*)_Right;
    }

    /// <summary>
    /// An iterator is just the node address stored in its first 4 bytes.
    /// </summary>
    [System.Runtime.CompilerServices.SpecialName]
    public static std.x.iterator* constructAttributeIterator(std.x.iterator* self, std.bc._Node* _Pnode)
    {
        *(int*)self = (int)_Pnode;
        return self;
    }

    [System.Runtime.CompilerServices.SpecialName]
    public static std.y.iterator* constructElementIterator(std.y.iterator* self, std.ax._Node* _Pnode)
    {
        *(int*)self = (int)_Pnode;
        return self;
    }

    public static XmlProvider.IXmlElement* elementConstIteratorValue(std.y.const_iterator* self)
    {
        return (XmlProvider.IXmlElement*)(*(int*)self + 8);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    public static bool elementIteratorEqual(std.y.const_iterator* self, std.y.const_iterator* _Right)
    {
        return *(int*)self == *(int*)_Right;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    public static bool ostreamSentryOk(std.q.sentry* self)
    {
        return *(byte*)((nint)self + 4) != 0;
    }

    /// <summary>
    /// The prev link sits 4 bytes into an element node, right after next.
    /// </summary>
    public static std.ax._Node** elementNodePrev(std.ax._Node* _Pnode)
    {
        return (std.ax._Node**)((nint)_Pnode + 4);
    }

    public static XmlProvider.IXmlElement* elementNodeValue(std.ax._Node* _Pnode)
    {
        return (XmlProvider.IXmlElement*)((nint)_Pnode + 8);
    }

    [System.Runtime.CompilerServices.SpecialName]
    public static std.bd* constructElementListNodes(std.bd* self, std.ar* _Al)
    {
        return self;
    }

    /// <summary>
    /// Frees the node memory only. The element inside must already have been destroyed, for example
    /// by destroyElementNode.
    /// </summary>
    public static void deallocateElementNode(std.be* self, std.ax._Node* _Ptr, uint __unnamed001)
    {
        Module.delete(_Ptr);
    }

    /// <summary>
    /// Each element node takes 76 bytes: 8 bytes of links plus the element. Two nodes, for example,
    /// need 152 bytes.
    /// </summary>
    public static std.ax._Node* allocateElementNodes(std.be* self, uint _Count)
    {
        return (std.ax._Node*)Module.@new(_Count * 76u);
    }

    /// <summary>
    /// Writes the pointer value only when the target slot is not null. A null slot is silently
    /// skipped.
    /// </summary>
    public static void constructElementNodePointer(std.bf* self, std.ax._Node** _Ptr, std.ax._Node** _Val)
    {
        if (_Ptr != null)
        {
            *(int*)_Ptr = *(int*)_Val;
        }
    }

    /// <summary>
    /// Pointer slots need no cleanup, so this and the other destroy...Pointer helpers do nothing.
    /// </summary>
    public static void destroyElementNodePointer(std.bf* self, std.ax._Node** _Ptr)
    {
    }

    /// <summary>
    /// Text nodes use the same link layout as element nodes: next at 0 and prev at 4.
    /// </summary>
    public static std.az._Node** textNodeNext(std.az._Node* _Pnode)
    {
        return (std.az._Node**)_Pnode;
    }

    public static std.az._Node** textNodePrev(std.az._Node* _Pnode)
    {
        return (std.az._Node**)((nint)_Pnode + 4);
    }

    [System.Runtime.CompilerServices.SpecialName]
    public static std.bg* constructTextListNodes(std.bg* self, std.at* _Al)
    {
        return self;
    }

    public static void deallocateTextNode(std.bh* self, std.az._Node* _Ptr, uint __unnamed001)
    {
        Module.delete(_Ptr);
    }

    /// <summary>
    /// Each text node takes 40 bytes: 8 bytes of links plus the text object.
    /// </summary>
    public static std.az._Node* allocateTextNodes(std.bh* self, uint _Count)
    {
        return (std.az._Node*)Module.@new(_Count * 40u);
    }

    public static void constructTextNodePointer(std.bi* self, std.az._Node** _Ptr, std.az._Node** _Val)
    {
        if (_Ptr != null)
        {
            *(int*)_Ptr = *(int*)_Val;
        }
    }

    public static void destroyTextNodePointer(std.bi* self, std.az._Node** _Ptr)
    {
    }

    /// <summary>
    /// Tree nodes keep their color byte at offset 68 and the is-nil flag at offset 69. Nonzero at
    /// 69 marks the head, or sentinel, node that ends every walk.
    /// </summary>
    public static sbyte* attributeNodeIsNil(std.bc._Node* _Pnode)
    {
        return (sbyte*)((nint)_Pnode + 69);
    }

    /// <summary>
    /// Tree links are left at 0, parent at 4 and right at 8. The head node reuses them as leftmost,
    /// root and rightmost.
    /// </summary>
    public static std.bc._Node** attributeNodeLeft(std.bc._Node* _Pnode)
    {
        return (std.bc._Node**)_Pnode;
    }

    public static std.bc._Node** attributeNodeParent(std.bc._Node* _Pnode)
    {
        return (std.bc._Node**)((nint)_Pnode + 4);
    }

    public static std.bc._Node** attributeNodeRight(std.bc._Node* _Pnode)
    {
        return (std.bc._Node**)((nint)_Pnode + 8);
    }

    public static std.bn* attributeNodeValue(std.bc._Node* _Pnode)
    {
        return (std.bn*)((nint)_Pnode + 12);
    }

    /// <summary>
    /// The tree header keeps the node count at offset 8, next to the head pointer at 4.
    /// </summary>
    public static uint attributeMapSize(std.x* self)
    {
        return (uint)*(int*)((nint)self + 8);
    }

    /// <summary>
    /// Reads through the head node: its right link is the rightmost node, which holds the largest
    /// key.
    /// </summary>
    public static std.bc._Node** attributeMapRightmost(std.x* self)
    {
        return (std.bc._Node**)(*(int*)((nint)self + 4) + 8);
    }

    /// <summary>
    /// The head's parent link is the tree root. The const variant below does the same read.
    /// </summary>
    public static std.bc._Node** attributeMapRoot(std.x* self)
    {
        return (std.bc._Node**)(*(int*)((nint)self + 4) + 4);
    }

    public static std.bc._Node** attributeMapRootConst(std.x* self)
    {
        return (std.bc._Node**)(*(int*)((nint)self + 4) + 4);
    }

    [System.Runtime.CompilerServices.SpecialName]
    public static std.bj* constructAttributeMapNodes(std.bj* self, std.aw* _Parg, std.av* _Al)
    {
        return self;
    }

    [System.Runtime.CompilerServices.SpecialName]
    public static std.av* constructAttributeAllocator(std.av* self, std.av* __unnamed000)
    {
        return self;
    }

    /// <summary>
    /// Frees only the node memory. Its value must already have been torn down by tp, as
    /// destroyAttributeNode does.
    /// </summary>
    public static void deallocateAttributeNode(std.bk* self, std.bc._Node* _Ptr, uint __unnamed001)
    {
        Module.delete(_Ptr);
    }

    public static void destroyAttributeNodePointer(std.bl* self, std.bc._Node** _Ptr)
    {
    }

    [System.Runtime.CompilerServices.SpecialName]
    public static std.x.const_iterator* constructAttributeConstIterator(std.x.const_iterator* self, std.bc._Node* _Pnode)
    {
        *(int*)self = (int)_Pnode;
        return self;
    }

    [System.Runtime.CompilerServices.SpecialName]
    public static std.y.const_iterator* constructElementConstIterator(std.y.const_iterator* self, std.ax._Node* _Pnode)
    {
        *(int*)self = (int)_Pnode;
        return self;
    }

    [System.Runtime.CompilerServices.SpecialName]
    public static std.au.iterator* constructTextIterator(std.au.iterator* self, std.az._Node* _Pnode)
    {
        *(int*)self = (int)_Pnode;
        return self;
    }

    [System.Runtime.CompilerServices.SpecialName]
    public static std.au.const_iterator* constructTextConstIterator(std.au.const_iterator* self, std.az._Node* _Pnode)
    {
        *(int*)self = (int)_Pnode;
        return self;
    }

    [System.Runtime.CompilerServices.SpecialName]
    public static std.ax* constructElementListBase(std.ax* self, std.ar* _Al)
    {
        return self;
    }

    /// <summary>
    /// Destroys the element inside the node in place. The node memory itself stays allocated until
    /// deallocateElementNode.
    /// </summary>
    public static void destroyElementNode(std.be* self, std.ax._Node* _Ptr)
    {
        Module.destructElementNode(_Ptr);
    }

    [System.Runtime.CompilerServices.SpecialName]
    public static std.az* constructTextListBase(std.az* self, std.at* _Al)
    {
        return self;
    }

    public static void destroyTextNode(std.bh* self, std.az._Node* _Ptr)
    {
        Module.destructTextNode(_Ptr);
    }

    public static sbyte* attributeNodeColor(std.bc._Node* _Pnode)
    {
        return (sbyte*)((nint)_Pnode + 68);
    }

    /// <summary>
    /// Frees a whole subtree without rebalancing. It recurses into each right child, then continues
    /// the loop with the left child, so recursion depth follows right links only. Each node is
    /// passed to tp and then deleted. An is-nil start node frees nothing.
    /// </summary>
    public static void eraseAttributeSubtree(std.x* self, std.bc._Node* _Rootnode)
    {
        std.bc._Node* node = _Rootnode;
        // Checking the is-nil byte first leaves the shared sentinel alone when the subtree is
        // empty.
        if (*(sbyte*)((nint)_Rootnode + 69) == 0)
        {
            do
            {
                // The right subtree is erased first, and the left link is read before the node is
                // deleted, because the node's memory is gone after delete.
                Module.eraseAttributeSubtree(self, (std.bc._Node*)*(int*)((nint)node + 8));
                node = (std.bc._Node*)*(int*)node;
                Module.tp(_Rootnode);
                Module.delete(_Rootnode);
                _Rootnode = node;
            } while (*(sbyte*)((nint)node + 69) == 0);
        }
    }

    [System.Runtime.CompilerServices.SpecialName]
    public static std.bc* constructAttributeTree(std.bc* self, std.aw* _Parg, std.av* _Al)
    {
        return self;
    }

    /// <summary>
    /// Each attribute tree node takes 72 bytes: 12 bytes of links, the key and value from offset
    /// 12, then the color and is-nil bytes at 68 and 69.
    /// </summary>
    public static std.bc._Node* allocateAttributeNodes(std.bk* self, uint _Count)
    {
        return (std.bc._Node*)Module.@new(_Count * 72u);
    }

    public static void constructAttributeNodePointer(std.bl* self, std.bc._Node** _Ptr, std.bc._Node** _Val)
    {
        if (_Ptr != null)
        {
            *(int*)_Ptr = *(int*)_Val;
        }
    }

    [System.Runtime.CompilerServices.SpecialName]
    public static std.bo* constructAttributeTraits(std.bo* self, std.aw _Parg)
    {
        return self;
    }

    public static void destroyAttributeNode(std.bk* self, std.bc._Node* _Ptr)
    {
        Module.tp(_Ptr);
    }

    public static std.bc._Node* attributeIteratorNode(std.x.const_iterator* self)
    {
        return (std.bc._Node*)*(int*)self;
    }

    public static std.x.iterator* attributeIteratorIncrement(std.x.iterator* self)
    {
        Module.rf((std.x.const_iterator*)self);
        return self;
    }

    /// <summary>
    /// The tag local is never assigned, so only its type is passed along to tr. insertTexts does
    /// the same with tu.
    /// </summary>
    public static void insertElements(std.y* self, std.y.iterator _Where, std.y.const_iterator _First, std.y.const_iterator _Last)
    {
        std.forward_iterator_tag tag;
        Module.tr(self, _Where, _First, _Last, tag);
    }

    public static void insertTexts(std.au* self, std.au.iterator _Where, std.au.const_iterator _First, std.au.const_iterator _Last)
    {
        std.forward_iterator_tag tag;
        Module.tu(self, _Where, _First, _Last, tag);
    }

    [System.Runtime.CompilerServices.SpecialName]
    public static std.bf* constructElementNodePointerAllocator(std.bf* self, std.ar* __unnamed000)
    {
        return self;
    }

    /// <summary>
    /// The raw allocators below take the same per-node sizes as the allocator-based versions: 76,
    /// 40 and 72 bytes.
    /// </summary>
    public static std.ax._Node* allocateElementNodesRaw(uint _Count, std.ax._Node* __unnamed001)
    {
        return (std.ax._Node*)Module.@new(_Count * 76u);
    }

    public static void constructElementNodePointerRaw(std.ax._Node** _Ptr, std.ax._Node** _Val)
    {
        if (_Ptr != null)
        {
            *(int*)_Ptr = *(int*)_Val;
        }
    }

    public static void destroyElementNodePointerRaw(std.ax._Node** _Ptr)
    {
    }

    [System.Runtime.CompilerServices.SpecialName]
    public static std.bi* constructTextNodePointerAllocator(std.bi* self, std.at* __unnamed000)
    {
        return self;
    }

    public static std.az._Node* allocateTextNodesRaw(uint _Count, std.az._Node* __unnamed001)
    {
        return (std.az._Node*)Module.@new(_Count * 40u);
    }

    public static void constructTextNodePointerRaw(std.az._Node** _Ptr, std.az._Node** _Val)
    {
        if (_Ptr != null)
        {
            *(int*)_Ptr = *(int*)_Val;
        }
    }

    public static void destroyTextNodePointerRaw(std.az._Node** _Ptr)
    {
    }

    [System.Runtime.CompilerServices.SpecialName]
    public static std.bl* constructAttributeNodePointerAllocator(std.bl* self, std.av* __unnamed000)
    {
        return self;
    }

    public static void destroyAttributeNodePointerRaw(std.bc._Node** _Ptr)
    {
    }

    [System.Runtime.CompilerServices.SpecialName]
    public static std.be* constructElementNodeAllocator(std.be* self, std.ar* __unnamed000)
    {
        return self;
    }

    public static void destroyElementNodeObject(std.ax._Node* _Ptr)
    {
        Module.destructElementNode(_Ptr);
    }

    [System.Runtime.CompilerServices.SpecialName]
    public static std.bh* constructTextNodeAllocator(std.bh* self, std.at* __unnamed000)
    {
        return self;
    }

    public static void destroyTextNodeObject(std.az._Node* _Ptr)
    {
        Module.destructTextNode(_Ptr);
    }

    /// <summary>
    /// Exchanges two single bytes through a temporary. Both pointers must be valid, because neither
    /// is checked.
    /// </summary>
    public static void swapChars(sbyte* _Left, sbyte* _Right)
    {
        sbyte temp = *_Left;
        *_Left = *_Right;
        *_Right = temp;
    }

    [System.Runtime.CompilerServices.SpecialName]
    public static std.bk* constructAttributeNodeAllocator(std.bk* self, std.av* __unnamed000)
    {
        return self;
    }

    public static std.bc._Node* allocateAttributeNodesRaw(uint _Count, std.bc._Node* __unnamed001)
    {
        return (std.bc._Node*)Module.@new(_Count * 72u);
    }

    public static void constructAttributeNodePointerRaw(std.bc._Node** _Ptr, std.bc._Node** _Val)
    {
        if (_Ptr != null)
        {
            *(int*)_Ptr = *(int*)_Val;
        }
    }

    public static void destroyAttributeNodeObject(std.bc._Node* _Ptr)
    {
        Module.tp(_Ptr);
    }

    /// <summary>
    /// Deleting-destructor shape: the contents are always destroyed, but the memory is freed only
    /// when bit 0 of flags is set. With flags 0 the caller keeps the storage, and self is returned
    /// either way.
    /// </summary>
    public static void* deleteElementNode(std.ax._Node* self, uint flags)
    {
        Module.destructElementNode(self);
        if ((flags & 1u) != 0u)
        {
            Module.delete(self);
        }
        return self;
    }

    public static void* deleteTextNode(std.az._Node* self, uint flags)
    {
        Module.destructTextNode(self);
        if ((flags & 1u) != 0u)
        {
            Module.delete(self);
        }
        return self;
    }

    public static void* deleteAttributeNode(std.bc._Node* self, uint flags)
    {
        Module.tp(self);
        if ((flags & 1u) != 0u)
        {
            Module.delete(self);
        }
        return self;
    }

    /// <summary>
    /// The element starts 8 bytes into the node, after its two links, and is handed to nk.
    /// </summary>
    public static void destructElementNode(std.ax._Node* self)
    {
        Module.nk((XmlProvider.IXmlElement*)((nint)self + 8));
    }

    /// <summary>
    /// The text object starts at node offset 8 and its string at offset 4 within it, so the string
    /// destroyed is 12 bytes into the node.
    /// </summary>
    public static void destructTextNode(std.az._Node* self)
    {
        std.az._Node* value = (std.az._Node*)((nint)self + 8);
        Module.destroyWString((std.u*)((nint)value + 4));
    }

    /// <summary>
    /// Returns the caller's tag object unchanged. Only its type tells callers that these list
    /// iterators move both ways.
    /// </summary>
    public static std.bidirectional_iterator_tag* elementIteratorCategory(std.bidirectional_iterator_tag* self, std.y.const_iterator* __unnamed000)
    {
        return self;
    }

    public static std.bidirectional_iterator_tag* textIteratorCategory(std.bidirectional_iterator_tag* self, std.au.const_iterator* __unnamed000)
    {
        return self;
    }

    public static XmlProvider.IXmlText* textConstIteratorValue(std.au.const_iterator* self)
    {
        return (XmlProvider.IXmlText*)(*(int*)self + 8);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    public static bool textIteratorNotEqual(std.au.const_iterator* self, std.au.const_iterator* _Right)
    {
        int notEqual;
        if (*(int*)self == *(int*)_Right)
        {
            notEqual = 0;
        }
        else
        {
            notEqual = 1;
        }
        return notEqual != 0;
    }

    public static XmlProvider.IXmlText* textNodeValue(std.az._Node* _Pnode)
    {
        return (XmlProvider.IXmlText*)((nint)_Pnode + 8);
    }

    public static std.ax._Node* elementIteratorNode(std.y.const_iterator* self)
    {
        return (std.ax._Node*)*(int*)self;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    public static bool textIteratorEqual(std.au.const_iterator* self, std.au.const_iterator* _Right)
    {
        return *(int*)self == *(int*)_Right;
    }

    public static std.az._Node* textIteratorNode(std.au.const_iterator* self)
    {
        return (std.az._Node*)*(int*)self;
    }

    /// <summary>
    /// Fixed upper bounds for list sizes. The element list and its allocator report the same value,
    /// and the text list and its allocator share another.
    /// </summary>
    public static uint elementListMaxSize(std.y* self)
    {
        return 63161283u;
    }

    public static uint textListMaxSize(std.au* self)
    {
        return 134217727u;
    }

    /// <summary>
    /// Links the new node between the given neighbours before building its element copy at offset 8
    /// through nj. The neighbours' own links are not updated here.
    /// </summary>
    [System.Runtime.CompilerServices.SpecialName]
    public static std.ax._Node* constructElementNode(std.ax._Node* self, std.ax._Node* _Nextarg, std.ax._Node* _Prevarg, XmlProvider.IXmlElement* _Myvalarg)
    {
        *(int*)self = (int)_Nextarg;
        *(int*)((nint)self + 4) = (int)_Prevarg;
        Module.nj((XmlProvider.IXmlElement*)((nint)self + 8), _Myvalarg);
        return self;
    }

    public static uint elementAllocatorMaxSize(std.ar* self)
    {
        return 63161283u;
    }

    public static uint textAllocatorMaxSize(std.at* self)
    {
        return 134217727u;
    }

    /// <summary>
    /// Captures the last-error value at the point of the call and forwards it with the message to
    /// the two-argument overload. Any Win32 call made before this would replace that value.
    /// </summary>
    public static void throwFormattedError(string errmsg)
    {
        throwFormattedError(errmsg, GetLastError());
    }

    /// <summary>
    /// Returns an unassigned tag. Only its type matters to the byte copy and fill routines that
    /// receive it.
    /// </summary>
    public static std._Scalar_ptr_iterator_tag pointerCategory(byte* __unnamed000, byte* __unnamed001)
    {
        std._Scalar_ptr_iterator_tag tag;
        return tag;
    }

    /// <summary>
    /// Byte vector layout: first at 4, last at 8, end of storage at 12. The buffer is freed only
    /// when first is set, and all three are zeroed so a second destroy does nothing.
    /// </summary>
    public static void destroyByteVector(std.cs* self)
    {
        uint first = (uint)*(int*)((nint)self + 4);
        if (first != 0u)
        {
            Module.delete((void*)first);
        }
        *(int*)((nint)self + 4) = 0;
        *(int*)((nint)self + 8) = 0;
        *(int*)((nint)self + 12) = 0;
    }

    /// <summary>
    /// Copies _Right into self. Self-assignment is skipped, and an empty source leaves self empty
    /// with its buffer freed. Otherwise existing storage is reused when it is large enough, and a
    /// new buffer is bought only when the source exceeds current capacity.
    /// </summary>
    public static std.cs* assignByteVector(std.cs* self, std.cs* _Right)
    {
        if ((nint)self != (nint)_Right)
        {
            byte* rightFirst = (byte*)*(int*)((nint)_Right + 4);
            byte* rightLast = (byte*)*(int*)((nint)_Right + 8);
            // A null first pointer and first equal to last both mean an empty source.
            if (rightFirst == null || rightLast == rightFirst)
            {
                Module.tidyByteVector(self);
            }
            else
            {
                uint rightSize = (uint)(rightLast - rightFirst);
                byte* myFirst = (byte*)*(int*)((nint)self + 4);
                // The source fits in the live bytes: overwrite from the start and pull last back.
                // For example, size 6 over 10 live bytes leaves last at first + 6.
                if (rightSize <= Module.byteVectorSize(self))
                {
                    Module.copyBytesScalar(rightFirst, rightLast, myFirst, default(std._Scalar_ptr_iterator_tag));
                    *(int*)((nint)self + 8) = *(int*)((nint)self + 4) + (int)Module.byteVectorSize(_Right);
                }
                else if (rightSize <= Module.byteVectorCapacity(self))
                {
                    // The source fits in the capacity but not in the live bytes. The first
                    // size(self) bytes overwrite live data and the rest are appended at the old
                    // last. For example, size 4 with capacity 8 and a source of 6 bytes copies 4,
                    // then 2 more.
                    byte* rightMiddle = rightFirst + Module.byteVectorSize(self);
                    Module.copyBytesScalar(rightFirst, rightMiddle, myFirst, default(std._Scalar_ptr_iterator_tag));
                    byte* myLast = (byte*)*(int*)((nint)self + 8);
                    *(int*)((nint)self + 8) = (int)Module.uninitializedCopyBytesScalar(rightMiddle, rightLast, myLast, (std.cu*)self, default(std._Scalar_ptr_iterator_tag));
                }
                else
                {
                    // The source is larger than capacity, so the old buffer is freed first.
                    // buyByteVector then zeroes the pointers and allocates exactly the source
                    // size.
                    if (myFirst != null)
                    {
                        Module.delete(myFirst);
                    }
                    if (Module.buyByteVector(self, Module.byteVectorSize(_Right)))
                    {
                        byte* newFirst = (byte*)*(int*)((nint)self + 4);
                        *(int*)((nint)self + 8) = (int)Module.uninitializedCopyBytesScalar(rightFirst, rightLast, newFirst, (std.cu*)self, default(std._Scalar_ptr_iterator_tag));
                    }
                }
            }
        }
        return self;
    }

    /// <summary>
    /// A null first pointer means no buffer, so the size is 0. Otherwise the size is last minus
    /// first in bytes.
    /// </summary>
    public static uint byteVectorSize(std.cs* self)
    {
        uint first = (uint)*(int*)((nint)self + 4);
        int size;
        if (first == 0u)
        {
            size = 0;
        }
        else
        {
            size = *(int*)((nint)self + 8) - (int)first;
        }
        return (uint)size;
    }

    /// <summary>
    /// Capacity is end minus first, for example 8 when end lies 8 bytes past first, and 0 when
    /// there is no buffer.
    /// </summary>
    public static uint byteVectorCapacity(std.cs* self)
    {
        uint first = (uint)*(int*)((nint)self + 4);
        int capacity;
        if (first == 0u)
        {
            capacity = 0;
        }
        else
        {
            capacity = *(int*)((nint)self + 12) - (int)first;
        }
        return (uint)capacity;
    }

    public static std.cs.iterator* byteVectorBegin(std.cs* self, std.cs.iterator* result)
    {
        *(int*)result = *(int*)((nint)self + 4);
        return result;
    }

    public static std.cs.const_iterator* byteVectorBegin(std.cs* self, std.cs.const_iterator* result)
    {
        *(int*)result = *(int*)((nint)self + 4);
        return result;
    }

    public static std.cs.const_iterator* byteVectorEnd(std.cs* self, std.cs.const_iterator* result)
    {
        *(int*)result = *(int*)((nint)self + 8);
        return result;
    }

    public static void tidyByteVector(std.cs* self)
    {
        uint first = (uint)*(int*)((nint)self + 4);
        if (first != 0u)
        {
            Module.delete((void*)first);
        }
        *(int*)((nint)self + 4) = 0;
        *(int*)((nint)self + 8) = 0;
        *(int*)((nint)self + 12) = 0;
    }

    /// <summary>
    /// Clears all three pointers first, so a zero request leaves an empty vector and returns false.
    /// Otherwise it allocates _Capacity bytes, with last equal to first because no byte is live
    /// yet, and end equal to first plus _Capacity.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    public static bool buyByteVector(std.cs* self, uint _Capacity)
    {
        *(int*)((nint)self + 4) = 0;
        *(int*)((nint)self + 8) = 0;
        *(int*)((nint)self + 12) = 0;
        if (_Capacity == 0u)
        {
            return false;
        }
        int buffer = (int)@new(_Capacity);
        *(int*)((nint)self + 4) = buffer;
        *(int*)((nint)self + 8) = buffer;
        *(int*)((nint)self + 12) = buffer + (int)_Capacity;
        return true;
    }

    /// <summary>
    /// Bytes need no destruction, so range destroy is empty. The same holds for the char and int
    /// versions below.
    /// </summary>
    public static void destroyByteVectorRange(std.cs* self, byte* _First, byte* _Last)
    {
    }

    /// <summary>
    /// Same steps as tidyByteVector: free when first is set, then clear first, last and end.
    /// </summary>
    public static void releaseByteVector(std.cs* self)
    {
        uint first = (uint)*(int*)((nint)self + 4);
        if (first != 0u)
        {
            Module.delete((void*)first);
        }
        *(int*)((nint)self + 4) = 0;
        *(int*)((nint)self + 8) = 0;
        *(int*)((nint)self + 12) = 0;
    }

    [System.Runtime.CompilerServices.SpecialName]
    public static std.cv* constructByteVectorStorage(std.cv* self, std.cu* _Al)
    {
        return self;
    }

    [System.Runtime.CompilerServices.SpecialName]
    public static std.cu* constructByteAllocator(std.cu* self)
    {
        return self;
    }

    [System.Runtime.CompilerServices.SpecialName]
    public static std.cu* constructByteAllocator(std.cu* self, std.cu* __unnamed000)
    {
        return self;
    }

    public static void deallocateBytes(std.cu* self, byte* _Ptr, uint __unnamed001)
    {
        Module.delete(_Ptr);
    }

    public static byte* byteConstIteratorPointer(std.cs.const_iterator* self)
    {
        return (byte*)*(int*)self;
    }

    public static byte* byteIteratorPointer(std.cs.iterator* self)
    {
        return (byte*)*(int*)self;
    }

    /// <summary>
    /// Because a byte is one unit, the largest count is the full 32-bit range.
    /// </summary>
    public static uint byteVectorMaxSize(std.cs* self)
    {
        return uint.MaxValue;
    }

    /// <summary>
    /// Fills _Count copies of *_Val starting at _Ptr and returns the position just past them, which
    /// is _Ptr + _Count.
    /// </summary>
    public static byte* vectorUninitializedFillBytes(std.cs* self, byte* _Ptr, uint _Count, byte* _Val)
    {
        std._Scalar_ptr_iterator_tag tag, defaultTag;
        tag = defaultTag;
        Module.uninitializedFillBytesScalar(_Ptr, _Count, _Val, (std.cu*)self, tag);
        return (byte*)((nint)_Ptr + (int)_Count);
    }

    public static byte* allocateBytes(std.cu* self, uint _Count)
    {
        return (byte*)Module.@new(_Count);
    }

    [System.Runtime.CompilerServices.SpecialName]
    public static std.cs.const_iterator* constructByteConstIterator(std.cs.const_iterator* self, byte* _Ptr)
    {
        *(int*)self = (int)_Ptr;
        return self;
    }

    /// <summary>
    /// Byte iterators are raw addresses, so advancing by _Off moves exactly _Off bytes. A negative
    /// offset moves backwards.
    /// </summary>
    public static std.cs.const_iterator* advanceByteConstIterator(std.cs.const_iterator* self, int _Off)
    {
        *(int*)self = *(int*)self + _Off;
        return self;
    }

    [System.Runtime.CompilerServices.SpecialName]
    public static std.cs.iterator* constructByteIterator(std.cs.iterator* self, byte* _Ptr)
    {
        *(int*)self = (int)_Ptr;
        return self;
    }

    public static std.cs.iterator* advanceByteIterator(std.cs.iterator* self, int _Off)
    {
        *(int*)self = *(int*)self + _Off;
        return self;
    }

    public static uint byteAllocatorMaxSize(std.cu* self)
    {
        return uint.MaxValue;
    }

    public static byte* vectorUninitializedCopyByteIterators(std.cs* self, std.cs.const_iterator _First, std.cs.const_iterator _Last, byte* _Ptr)
    {
        return Module.uninitializedCopyByteIterators(_First, _Last, _Ptr, (std.cu*)self);
    }

    public static byte* copyBytes(byte* _First, byte* _Last, byte* _Dest)
    {
        std._Scalar_ptr_iterator_tag tag, defaultTag;
        tag = defaultTag;
        return Module.copyBytesScalar(_First, _Last, _Dest, tag);
    }

    public static byte* vectorUninitializedCopyBytes(std.cs* self, byte* _First, byte* _Last, byte* _Ptr)
    {
        std._Scalar_ptr_iterator_tag tag, defaultTag;
        tag = defaultTag;
        return Module.uninitializedCopyBytesScalar(_First, _Last, _Ptr, (std.cu*)self, tag);
    }

    public static void destroyBytes(byte* _First, byte* _Last, std.cu* _Al)
    {
    }

    public static void uninitializedFillBytes(byte* _First, uint _Count, byte* _Val, std.cu* _Al)
    {
        std._Scalar_ptr_iterator_tag tag, defaultTag;
        tag = defaultTag;
        Module.uninitializedFillBytesScalar(_First, _Count, _Val, _Al, tag);
    }

    public static byte* allocateBytesRaw(uint _Count, byte* __unnamed001)
    {
        return (byte*)Module.@new(_Count);
    }

    /// <summary>
    /// Iterator sources take the non-scalar path through wp instead of the memmove-based scalar
    /// copy.
    /// </summary>
    public static byte* uninitializedCopyByteIterators(std.cs.const_iterator _First, std.cs.const_iterator _Last, byte* _Dest, std.cu* _Al)
    {
        std._Nonscalar_ptr_iterator_tag tag, defaultTag;
        tag = defaultTag;
        return Module.wp(_First, _Last, _Dest, _Al, tag);
    }

    /// <summary>
    /// Copies _Last - _First bytes forward with memmove and returns _Dest plus that count, the
    /// first byte after the copy.
    /// </summary>
    public static byte* copyBytesScalar(byte* _First, byte* _Last, byte* _Dest, std._Scalar_ptr_iterator_tag __unnamed003)
    {
        int count = (int)((nint)_Last - (nint)_First);
        return (byte*)((nint)Module.memmove(_Dest, _First, (uint)count) + count);
    }

    public static byte* uninitializedCopyBytes(byte* _First, byte* _Last, byte* _Dest, std.cu* _Al)
    {
        std._Scalar_ptr_iterator_tag tag, defaultTag;
        tag = defaultTag;
        return Module.uninitializedCopyBytesScalar(_First, _Last, _Dest, _Al, tag);
    }

    public static void destroyBytes(byte* _First, byte* _Last, std.cu* _Al, std._Scalar_ptr_iterator_tag __unnamed003)
    {
    }

    /// <summary>
    /// A zero count writes nothing. Otherwise every byte from _First up to _First + _Count receives
    /// *_Val, which is re-read on each step.
    /// </summary>
    public static void uninitializedFillBytesScalar(byte* _First, uint _Count, byte* _Val, std.cu* __unnamed003, std._Scalar_ptr_iterator_tag __unnamed004)
    {
        uint remaining;
        byte* current = _First;
        if (0u < _Count)
        {
            remaining = _Count;
            do
            {
                *current = *_Val;
                current = (byte*)((nint)current + 1);
                remaining = remaining - 1u;
            } while (remaining > 0u);
        }
    }

    public static std._Nonscalar_ptr_iterator_tag byteIteratorCategory(std.cs.const_iterator* __unnamed000, byte** __unnamed001)
    {
        std._Nonscalar_ptr_iterator_tag tag;
        return tag;
    }

    /// <summary>
    /// Same memmove path as copyBytesScalar, returning the end of the written range. The
    /// destination is treated as raw bytes, with no constructors.
    /// </summary>
    public static byte* uninitializedCopyBytesScalar(byte* _First, byte* _Last, byte* _Dest, std.cu* __unnamed003, std._Scalar_ptr_iterator_tag __unnamed004)
    {
        uint count = (uint)(int)((nint)_Last - (nint)_First);
        return (byte*)((nint)Module.memmove(_Dest, _First, count) + (int)count);
    }

    public static void fillBytesCount(byte* _First, uint _Count, byte* _Val)
    {
        if (0u < _Count)
        {
            uint remaining = _Count;
            do
            {
                *_First = *_Val;
                _First = (byte*)((nint)_First + 1);
                remaining = remaining - 1u;
            } while (remaining > 0u);
        }
    }

    /// <summary>
    /// Writes the byte only when the target pointer is not null.
    /// </summary>
    public static void constructByte(std.cu* self, byte* _Ptr, byte* _Val)
    {
        if (_Ptr != null)
        {
            *_Ptr = *_Val;
        }
    }

    public static void destroyByte(std.cu* self, byte* _Ptr)
    {
    }

    public static std.cs.const_iterator* incrementByteConstIterator(std.cs.const_iterator* self)
    {
        *(int*)self = *(int*)self + 1;
        return self;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    public static bool byteIteratorNotEqual(std.cs.const_iterator* self, std.cs.const_iterator* _Right)
    {
        int notEqual;
        if (*(int*)self == *(int*)_Right)
        {
            notEqual = 0;
        }
        else
        {
            notEqual = 1;
        }
        return notEqual != 0;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    public static bool byteIteratorEqual(std.cs.const_iterator* self, std.cs.const_iterator* _Right)
    {
        return *(int*)self == *(int*)_Right;
    }

    public static void constructByteRaw(byte* _Ptr, byte* _Val)
    {
        if (_Ptr != null)
        {
            *_Ptr = *_Val;
        }
    }

    public static void destroyByteRaw(byte* _Ptr)
    {
    }

    /// <summary>
    /// The system data fields begin 4 bytes into SystemData.
    /// </summary>
    public static LicenseUtils.SystemDataFields* systemDataFields(LicenseUtils.SystemData* self)
    {
        return (LicenseUtils.SystemDataFields*)((nint)self + 4);
    }

    /// <summary>
    /// Maps one key character to a byte. Digits '0' to '9' become 0 to 9, because ch + 208 wraps to
    /// ch - 48, and other characters become ch - 56. The result is ORed with (2 - position) × 32.
    /// For example '5' at position 0 gives 5 | 64 = 69. Position 2 adds nothing, and positions
    /// above 2 wrap the unsigned subtraction, giving 224 in the low byte.
    /// </summary>
    public static byte decodeKeyCharacter(ushort ch, ushort position)
    {
        byte value = (byte)((2u - position) * 32u);
        if (ch >= 48u && ch <= 57u)
        {
            value = (byte)(ch + 208u | value);
        }
        else
        {
            value = (byte)(ch + 200u | value);
        }
        return value;
    }

    /// <summary>
    /// Compares five byte-vector fields, at offsets 4, 52, 68, 36 and 20, through xm and counts the
    /// calls that return false. The IDs count as matching while fewer than three differ, so two
    /// differing fields are tolerated and three are not.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    public static bool installationIdMatches(LicenseUtils.InstallationID* self, LicenseUtils.InstallationID* other)
    {
        int mismatches = 0;
        if (!Module.xm((std.cs*)((nint)self + 4), (std.cs*)((nint)other + 4)))
        {
            mismatches = 1;
        }
        if (!Module.xm((std.cs*)((nint)self + 52), (std.cs*)((nint)other + 52)))
        {
            mismatches = mismatches + 1;
        }
        if (!Module.xm((std.cs*)((nint)self + 68), (std.cs*)((nint)other + 68)))
        {
            mismatches = mismatches + 1;
        }
        if (!Module.xm((std.cs*)((nint)self + 36), (std.cs*)((nint)other + 36)))
        {
            mismatches = mismatches + 1;
        }
        if (!Module.xm((std.cs*)((nint)self + 20), (std.cs*)((nint)other + 20)))
        {
            mismatches = mismatches + 1;
        }
        return mismatches < 3;
    }

    /// <summary>
    /// Only the vector at offset 84 is compared here. It is kept out of the five-field tolerance
    /// test above.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    public static bool installationIdKeyEquals(LicenseUtils.InstallationID* self, LicenseUtils.InstallationID* other)
    {
        return Module.xm((std.cs*)((nint)self + 84), (std.cs*)((nint)other + 84));
    }

    /// <summary>
    /// Passes result and the vector at offset 84 to uz, then returns result so the call can be used
    /// inline.
    /// </summary>
    public static std.cs* installationIdGetKey(LicenseUtils.InstallationID* self, std.cs* result)
    {
        Module.uz(result, (std.cs*)((nint)self + 84));
        return result;
    }

    /// <summary>
    /// Same five fields, offsets and limit of two mismatches as installationIdMatches, applied to
    /// the hash form.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    public static bool installationIdHashMatches(LicenseUtils.InstallationIDHash* self, LicenseUtils.InstallationIDHash* other)
    {
        int mismatches = 0;
        if (!Module.xm((std.cs*)((nint)self + 4), (std.cs*)((nint)other + 4)))
        {
            mismatches = 1;
        }
        if (!Module.xm((std.cs*)((nint)self + 52), (std.cs*)((nint)other + 52)))
        {
            mismatches = mismatches + 1;
        }
        if (!Module.xm((std.cs*)((nint)self + 68), (std.cs*)((nint)other + 68)))
        {
            mismatches = mismatches + 1;
        }
        if (!Module.xm((std.cs*)((nint)self + 36), (std.cs*)((nint)other + 36)))
        {
            mismatches = mismatches + 1;
        }
        if (!Module.xm((std.cs*)((nint)self + 20), (std.cs*)((nint)other + 20)))
        {
            mismatches = mismatches + 1;
        }
        return mismatches < 3;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    public static bool installationIdHashKeyEquals(LicenseUtils.InstallationIDHash* self, LicenseUtils.InstallationIDHash* other)
    {
        return Module.xm((std.cs*)((nint)self + 84), (std.cs*)((nint)other + 84));
    }

    public static std.cs* installationIdHashGetKey(LicenseUtils.InstallationIDHash* self, std.cs* result)
    {
        Module.uz(result, (std.cs*)((nint)self + 84));
        return result;
    }

    /// <summary>
    /// An empty byte vector has first, last and end all zero. The size and capacity helpers treat
    /// first equal to zero as empty.
    /// </summary>
    [System.Runtime.CompilerServices.SpecialName]
    public static std.cs* constructByteVector(std.cs* self)
    {
        *(int*)((nint)self + 4) = 0;
        *(int*)((nint)self + 8) = 0;
        *(int*)((nint)self + 12) = 0;
        return self;
    }

    public static std.cs.iterator* byteVectorEnd(std.cs* self, std.cs.iterator* result)
    {
        *(int*)result = *(int*)((nint)self + 8);
        return result;
    }

    /// <summary>
    /// Returns the signed distance in bytes, for example 3 when self is 3 bytes past _Right.
    /// </summary>
    public static int byteIteratorDifference(std.cs.const_iterator* self, std.cs.const_iterator* _Right)
    {
        return *(int*)self - *(int*)_Right;
    }

    /// <summary>
    /// Assigns *_Val to every byte in [_First, _Last). Equal bounds write nothing.
    /// </summary>
    public static void fillByteRange(byte* _First, byte* _Last, byte* _Val)
    {
        if ((nint)_First != (nint)_Last)
        {
            do
            {
                *_First = *_Val;
                _First = (byte*)((nint)_First + 1);
            } while ((nint)_First != (nint)_Last);
        }
    }

    public static byte* copyBytesBackward(byte* _First, byte* _Last, byte* _Dest)
    {
        std._Scalar_ptr_iterator_tag tag, defaultTag;
        tag = defaultTag;
        return Module.copyBytesBackwardScalar(_First, _Last, _Dest, tag);
    }

    /// <summary>
    /// Moves the range so that it ends at _Dest. It writes [_Dest - count, _Dest) and returns the
    /// new start. For example, 3 bytes copied to p + 10 land at p + 7 to p + 9 and p + 7 is
    /// returned.
    /// </summary>
    public static byte* copyBytesBackwardScalar(byte* _First, byte* _Last, byte* _Dest, std._Scalar_ptr_iterator_tag __unnamed003)
    {
        int count = (int)((nint)_Last - (nint)_First);
        return (byte*)Module.memmove(_Dest - count, _First, (uint)count);
    }

    /// <summary>
    /// All three int fields start at zero.
    /// </summary>
    [System.Runtime.CompilerServices.SpecialName]
    public static LicenseUtils.Date* constructDate(LicenseUtils.Date* self)
    {
        *(int*)self = 0;
        *(int*)((nint)self + 4) = 0;
        *(int*)((nint)self + 8) = 0;
        return self;
    }

    /// <summary>
    /// The three license fields are consecutive ints at offsets 8, 12 and 16.
    /// </summary>
    public static int licenseDataField1(LicenseUtils.LicenseData* self)
    {
        return *(int*)((nint)self + 8);
    }

    public static int licenseDataField2(LicenseUtils.LicenseData* self)
    {
        return *(int*)((nint)self + 12);
    }

    public static int licenseDataField3(LicenseUtils.LicenseData* self)
    {
        return *(int*)((nint)self + 16);
    }

    /// <summary>
    /// The input_iterator_tag local is unassigned, so only its type is passed along to zb.
    /// assignTexts does the same with zc.
    /// </summary>
    public static void assignElements(std.y* self, std.y.const_iterator _First, std.y.const_iterator _Last)
    {
        std.input_iterator_tag tag;
        Module.zb(self, _First, _Last, tag);
    }

    public static void assignTexts(std.au* self, std.au.const_iterator _First, std.au.const_iterator _Last)
    {
        std.input_iterator_tag tag;
        Module.zc(self, _First, _Last, tag);
    }

    public static std._Scalar_ptr_iterator_tag pointerCategory(sbyte* __unnamed000, sbyte* __unnamed001)
    {
        std._Scalar_ptr_iterator_tag tag;
        return tag;
    }

    [System.Runtime.CompilerServices.SpecialName]
    public static std.e* constructCharAllocator(std.e* self)
    {
        return self;
    }

    /// <summary>
    /// Char vectors share the byte vector layout and release rule: free only when first is set,
    /// then zero first, last and end.
    /// </summary>
    public static void destroyCharVector(std.dx* self)
    {
        uint first = (uint)*(int*)((nint)self + 4);
        if (first != 0u)
        {
            Module.delete((void*)first);
        }
        *(int*)((nint)self + 4) = 0;
        *(int*)((nint)self + 8) = 0;
        *(int*)((nint)self + 12) = 0;
    }

    public static std.dx.iterator* charVectorBegin(std.dx* self, std.dx.iterator* result)
    {
        *(int*)result = *(int*)((nint)self + 4);
        return result;
    }

    public static void tidyCharVector(std.dx* self)
    {
        uint first = (uint)*(int*)((nint)self + 4);
        if (first != 0u)
        {
            Module.delete((void*)first);
        }
        *(int*)((nint)self + 4) = 0;
        *(int*)((nint)self + 8) = 0;
        *(int*)((nint)self + 12) = 0;
    }

    [System.Runtime.CompilerServices.SpecialName]
    public static std.ee* constructCharVectorStorage(std.ee* self, std.e* _Al)
    {
        return self;
    }

    public static sbyte* charIteratorPointer(std.dx.iterator* self)
    {
        return (sbyte*)*(int*)self;
    }

    public static void deallocateChars(std.e* self, sbyte* _Ptr, uint __unnamed001)
    {
        Module.delete(_Ptr);
    }

    /// <summary>
    /// Same scheme as buyByteVector, counted in chars of one byte each. A zero capacity returns
    /// false with all pointers cleared.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    public static bool buyCharVector(std.dx* self, uint _Capacity)
    {
        *(int*)((nint)self + 4) = 0;
        *(int*)((nint)self + 8) = 0;
        *(int*)((nint)self + 12) = 0;
        if (_Capacity == 0u)
        {
            return false;
        }
        int buffer = (int)@new(_Capacity);
        *(int*)((nint)self + 4) = buffer;
        *(int*)((nint)self + 8) = buffer;
        *(int*)((nint)self + 12) = buffer + (int)_Capacity;
        return true;
    }

    public static void destroyCharVectorRange(std.dx* self, sbyte* _First, sbyte* _Last)
    {
    }

    /// <summary>
    /// Returns _Ptr + _Count, the position just past the filled chars.
    /// </summary>
    public static sbyte* vectorUninitializedFillChars(std.dx* self, sbyte* _Ptr, uint _Count, sbyte* _Val)
    {
        std._Scalar_ptr_iterator_tag tag, defaultTag;
        tag = defaultTag;
        Module.uninitializedFillCharsScalar(_Ptr, _Count, _Val, (std.e*)self, tag);
        return (sbyte*)((nint)_Ptr + (int)_Count);
    }

    [System.Runtime.CompilerServices.SpecialName]
    public static std.dx.iterator* constructCharIterator(std.dx.iterator* self, sbyte* _Ptr)
    {
        *(int*)self = (int)_Ptr;
        return self;
    }

    public static std.dx.iterator* advanceCharIterator(std.dx.iterator* self, int _Off)
    {
        *(int*)self = *(int*)self + _Off;
        return self;
    }

    public static sbyte* charConstIteratorPointer(std.dx.const_iterator* self)
    {
        return (sbyte*)*(int*)self;
    }

    public static sbyte* allocateChars(std.e* self, uint _Count)
    {
        return (sbyte*)Module.@new(_Count);
    }

    public static uint charVectorMaxSize(std.dx* self)
    {
        return uint.MaxValue;
    }

    [System.Runtime.CompilerServices.SpecialName]
    public static std.dx.const_iterator* constructCharConstIterator(std.dx.const_iterator* self, sbyte* _Ptr)
    {
        *(int*)self = (int)_Ptr;
        return self;
    }

    public static uint charAllocatorMaxSize(std.e* self)
    {
        return uint.MaxValue;
    }

    public static void destroyChars(sbyte* _First, sbyte* _Last, std.e* _Al)
    {
    }

    public static void uninitializedFillChars(sbyte* _First, uint _Count, sbyte* _Val, std.e* _Al)
    {
        std._Scalar_ptr_iterator_tag tag, defaultTag;
        tag = defaultTag;
        Module.uninitializedFillCharsScalar(_First, _Count, _Val, _Al, tag);
    }

    public static sbyte* allocateCharsRaw(uint _Count, sbyte* __unnamed001)
    {
        return (sbyte*)Module.@new(_Count);
    }

    public static void destroyChars(sbyte* _First, sbyte* _Last, std.e* _Al, std._Scalar_ptr_iterator_tag __unnamed003)
    {
    }

    /// <summary>
    /// Char fill with the same zero-count guard and do-while loop as the byte version.
    /// </summary>
    public static void uninitializedFillCharsScalar(sbyte* _First, uint _Count, sbyte* _Val, std.e* __unnamed003, std._Scalar_ptr_iterator_tag __unnamed004)
    {
        uint remaining;
        sbyte* current = _First;
        if (0u < _Count)
        {
            remaining = _Count;
            do
            {
                *current = *_Val;
                current = (sbyte*)((nint)current + 1);
                remaining = remaining - 1u;
            } while (remaining > 0u);
        }
    }

    public static void fillCharsCount(sbyte* _First, uint _Count, sbyte* _Val)
    {
        if (0u < _Count)
        {
            uint remaining = _Count;
            do
            {
                *_First = *_Val;
                _First = (sbyte*)((nint)_First + 1);
                remaining = remaining - 1u;
            } while (remaining > 0u);
        }
    }

    public static std._Scalar_ptr_iterator_tag pointerCategory(int* __unnamed000, int* __unnamed001)
    {
        std._Scalar_ptr_iterator_tag tag;
        return tag;
    }

    /// <summary>
    /// Parses the wide string with _wtoi. Text that does not start with a number yields 0, the same
    /// as "0", so a failed parse cannot be told apart from zero.
    /// </summary>
    public static int wstringToInt(std.u* str)
    {
        return Module._wtoi(Module.wstringCStr(str));
    }

    /// <summary>
    /// Int vectors use the same three-pointer layout at 4, 8 and 12, with every pointer starting at
    /// zero.
    /// </summary>
    [System.Runtime.CompilerServices.SpecialName]
    public static std.ef* constructIntVector(std.ef* self)
    {
        *(int*)((nint)self + 4) = 0;
        *(int*)((nint)self + 8) = 0;
        *(int*)((nint)self + 12) = 0;
        return self;
    }

    public static void destroyIntVector(std.ef* self)
    {
        uint first = (uint)*(int*)((nint)self + 4);
        if (first != 0u)
        {
            Module.delete((void*)first);
        }
        *(int*)((nint)self + 4) = 0;
        *(int*)((nint)self + 8) = 0;
        *(int*)((nint)self + 12) = 0;
    }

    /// <summary>
    /// Size is the byte distance shifted right by 2, which is divided by the 4-byte int size. For
    /// example, first at 0x1000 and last at 0x100C gives 12 bytes, which is 3 ints.
    /// </summary>
    public static uint intVectorSize(std.ef* self)
    {
        uint first = (uint)*(int*)((nint)self + 4);
        int size;
        if (first == 0u)
        {
            size = 0;
        }
        else
        {
            size = (*(int*)((nint)self + 8) - (int)first) >> 2;
        }
        return (uint)size;
    }

    /// <summary>
    /// Capacity is computed the same way from end: (end - first) / 4 ints, or 0 with no buffer.
    /// </summary>
    public static uint intVectorCapacity(std.ef* self)
    {
        uint first = (uint)*(int*)((nint)self + 4);
        int capacity;
        if (first == 0u)
        {
            capacity = 0;
        }
        else
        {
            capacity = (*(int*)((nint)self + 12) - (int)first) >> 2;
        }
        return (uint)capacity;
    }

    public static std.ef.iterator* intVectorBegin(std.ef* self, std.ef.iterator* result)
    {
        *(int*)result = *(int*)((nint)self + 4);
        return result;
    }

    public static std.ef.iterator* intVectorEnd(std.ef* self, std.ef.iterator* result)
    {
        *(int*)result = *(int*)((nint)self + 8);
        return result;
    }

    /// <summary>
    /// Clears the pointers, returns false for a zero request, and sends counts above 1073741823 to
    /// abi. That is the largest count whose byte size, count × 4, still fits in 32 bits. Otherwise
    /// it allocates count × 4 bytes, with end at buffer plus that byte count; for example 5 ints
    /// give 20 bytes.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    public static bool buyIntVector(std.ef* self, uint _Capacity)
    {
        *(int*)((nint)self + 4) = 0;
        *(int*)((nint)self + 8) = 0;
        *(int*)((nint)self + 12) = 0;
        if (_Capacity == 0u)
        {
            return false;
        }
        if (1073741823u < _Capacity)
        {
            Module.abi(self);
        }
        int buffer;
        uint byteCount = _Capacity * 4u;
        buffer = (int)@new(byteCount);
        *(int*)((nint)self + 4) = buffer;
        *(int*)((nint)self + 8) = buffer;
        *(int*)((nint)self + 12) = (int)byteCount + buffer;
        return true;
    }

    public static void tidyIntVector(std.ef* self)
    {
        uint first = (uint)*(int*)((nint)self + 4);
        if (first != 0u)
        {
            Module.delete((void*)first);
        }
        *(int*)((nint)self + 4) = 0;
        *(int*)((nint)self + 8) = 0;
        *(int*)((nint)self + 12) = 0;
    }

    /// <summary>
    /// Fills _Count ints and returns _Ptr advanced by _Count × 4 bytes, the first int after the
    /// fill.
    /// </summary>
    public static int* vectorUninitializedFillInts(std.ef* self, int* _Ptr, uint _Count, int* _Val)
    {
        std._Scalar_ptr_iterator_tag tag, defaultTag;
        tag = defaultTag;
        Module.uninitializedFillIntsScalar(_Ptr, _Count, _Val, (std.eg*)self, tag);
        return (int*)((int)(_Count * 4u) + (nint)_Ptr);
    }

    [System.Runtime.CompilerServices.SpecialName]
    public static std.eh* constructIntVectorStorage(std.eh* self, std.eg* _Al)
    {
        return self;
    }

    [System.Runtime.CompilerServices.SpecialName]
    public static std.eg* constructIntAllocator(std.eg* self)
    {
        return self;
    }

    public static int* intIteratorPointer(std.ef.iterator* self)
    {
        return (int*)*(int*)self;
    }

    public static uint intVectorMaxSize(std.ef* self)
    {
        return 1073741823u;
    }

    public static void destroyIntVectorRange(std.ef* self, int* _First, int* _Last)
    {
    }

    [System.Runtime.CompilerServices.SpecialName]
    public static std.eg* constructIntAllocator(std.eg* self, std.eg* __unnamed000)
    {
        return self;
    }

    public static void deallocateInts(std.eg* self, int* _Ptr, uint __unnamed001)
    {
        Module.delete(_Ptr);
    }

    /// <summary>
    /// Converts the int count to bytes with a shift by 2, for example 6 ints become 24 bytes.
    /// </summary>
    public static int* allocateInts(std.eg* self, uint _Count)
    {
        return (int*)Module.@new(_Count << 2);
    }

    [System.Runtime.CompilerServices.SpecialName]
    public static std.ef.iterator* constructIntIterator(std.ef.iterator* self, int* _Ptr)
    {
        *(int*)self = (int)_Ptr;
        return self;
    }

    /// <summary>
    /// Offsets are counted in ints, so _Off is shifted left by 2 into bytes. An offset of 3 moves
    /// 12 bytes.
    /// </summary>
    public static std.ef.iterator* advanceIntIterator(std.ef.iterator* self, int _Off)
    {
        *(int*)self = *(int*)self + (_Off << 2);
        return self;
    }

    public static int* intConstIteratorPointer(std.ef.const_iterator* self)
    {
        return (int*)*(int*)self;
    }

    public static uint intAllocatorMaxSize(std.eg* self)
    {
        return 1073741823u;
    }

    [System.Runtime.CompilerServices.SpecialName]
    public static std.ef.const_iterator* constructIntConstIterator(std.ef.const_iterator* self, int* _Ptr)
    {
        *(int*)self = (int)_Ptr;
        return self;
    }

    /// <summary>
    /// Converts the byte distance back into an int count by shifting right 2, for example 16 bytes
    /// become 4.
    /// </summary>
    public static int intIteratorDifference(std.ef.const_iterator* self, std.ef.const_iterator* _Right)
    {
        return (*(int*)self - *(int*)_Right) >> 2;
    }

    public static void uninitializedFillInts(int* _First, uint _Count, int* _Val, std.eg* _Al)
    {
        std._Scalar_ptr_iterator_tag tag, defaultTag;
        tag = defaultTag;
        Module.uninitializedFillIntsScalar(_First, _Count, _Val, _Al, tag);
    }

    public static void destroyInts(int* _First, int* _Last, std.eg* _Al)
    {
    }

    public static int* vectorUninitializedCopyInts(std.ef* self, int* _First, int* _Last, int* _Ptr)
    {
        std._Scalar_ptr_iterator_tag tag, defaultTag;
        tag = defaultTag;
        return Module.uninitializedCopyIntsScalar(_First, _Last, _Ptr, (std.eg*)self, tag);
    }

    /// <summary>
    /// Assigns *_Val to each int from _First up to _Last, stepping 4 bytes. Equal bounds write
    /// nothing.
    /// </summary>
    public static void fillIntRange(int* _First, int* _Last, int* _Val)
    {
        if ((nint)_First != (nint)_Last)
        {
            do
            {
                *_First = *_Val;
                _First = (int*)((nint)_First + 4);
            } while ((nint)_First != (nint)_Last);
        }
    }

    public static int* copyIntsBackward(int* _First, int* _Last, int* _Dest)
    {
        std._Scalar_ptr_iterator_tag tag, defaultTag;
        tag = defaultTag;
        return Module.copyIntsBackwardScalar(_First, _Last, _Dest, tag);
    }

    public static int* allocateIntsRaw(uint _Count, int* __unnamed001)
    {
        return (int*)Module.@new(_Count << 2);
    }

    public static void uninitializedFillIntsScalar(int* _First, uint _Count, int* _Val, std.eg* __unnamed003, std._Scalar_ptr_iterator_tag __unnamed004)
    {
        uint remaining;
        int* current = _First;
        if (0u < _Count)
        {
            remaining = _Count;
            do
            {
                *current = *_Val;
                current = (int*)((nint)current + 4);
                remaining = remaining - 1u;
            } while (remaining > 0u);
        }
    }

    public static void destroyInts(int* _First, int* _Last, std.eg* _Al, std._Scalar_ptr_iterator_tag __unnamed003)
    {
    }

    public static int* uninitializedCopyInts(int* _First, int* _Last, int* _Dest, std.eg* _Al)
    {
        std._Scalar_ptr_iterator_tag tag, defaultTag;
        tag = defaultTag;
        return Module.uninitializedCopyIntsScalar(_First, _Last, _Dest, _Al, tag);
    }

    /// <summary>
    /// Rounds the range down to whole ints, for example 12 bytes become 3 ints and 12 bytes again.
    /// It moves them to end just before _Dest and returns the new start.
    /// </summary>
    public static int* copyIntsBackwardScalar(int* _First, int* _Last, int* _Dest, std._Scalar_ptr_iterator_tag __unnamed003)
    {
        uint byteCount = (uint)(int)(((nint)_Last - (nint)_First >> 2) * 4);
        return (int*)Module.memmove((void*)((nint)_Dest - (int)byteCount), _First, byteCount);
    }

    public static void fillIntsCount(int* _First, uint _Count, int* _Val)
    {
        if (0u < _Count)
        {
            uint remaining = _Count;
            do
            {
                *_First = *_Val;
                _First = (int*)((nint)_First + 4);
                remaining = remaining - 1u;
            } while (remaining > 0u);
        }
    }

    /// <summary>
    /// Forward int copy: it moves whole ints to _Dest and returns _Dest plus the bytes copied.
    /// </summary>
    public static int* uninitializedCopyIntsScalar(int* _First, int* _Last, int* _Dest, std.eg* __unnamed003, std._Scalar_ptr_iterator_tag __unnamed004)
    {
        uint byteCount = (uint)(int)(((nint)_Last - (nint)_First >> 2) * 4);
        return (int*)((nint)Module.memmove(_Dest, _First, byteCount) + (int)byteCount);
    }

    /// <summary>
    /// Builds a new wide string in result from the text at offset 4. The caller owns that copy and
    /// must destroy it.
    /// </summary>
    public static std.u* getXmlText(XmlProvider.IXmlText* self, std.u* result)
    {
        Module.constructWString(result, (std.u*)((nint)self + 4));
        return result;
    }

    /// <summary>
    /// The element name string sits at offset 28. It is copied into result, which the caller must
    /// later destroy.
    /// </summary>
    public static std.u* getElementName(XmlProvider.IXmlElement* self, std.u* result)
    {
        Module.constructWString(result, (std.u*)((nint)self + 28));
        return result;
    }

    /// <summary>
    /// Child elements are kept in a list at offset 4. That list and result are handed to oa.
    /// </summary>
    public static std.y* getChildElements(XmlProvider.IXmlElement* self, std.y* result)
    {
        Module.oa(result, (std.y*)((nint)self + 4));
        return result;
    }

    /// <summary>
    /// The attribute map sits at offset 56. acs returns the wide string for name, and value is
    /// assigned to it in place.
    /// </summary>
    public static void setAttribute(XmlProvider.IXmlElement* self, std.u* name, std.u* value)
    {
        Module.assignWString(Module.acs((std.w*)((nint)self + 56), name), value);
    }

    /// <summary>
    /// The document itself is not read here. The new element is built in result from name through
    /// nj.
    /// </summary>
    public static XmlProvider.IXmlElement* createElement(XmlProvider.IXmlDocument* self, XmlProvider.IXmlElement* result, std.u* name)
    {
        Module.nj(result, name);
        return result;
    }

    public static XmlProvider.IXmlElement* documentAsElement(XmlProvider.IXmlDocument* self)
    {
        return (XmlProvider.IXmlElement*)self;
    }

    /// <summary>
    /// Treats the document as its root element and passes it with the child to yo.
    /// </summary>
    public static void appendChild(XmlProvider.IXmlDocument* self, XmlProvider.IXmlElement* el)
    {
        Module.yo((XmlProvider.IXmlElement*)self, el);
    }

    public static std.au.iterator* textListEnd(std.au* self, std.au.iterator* result)
    {
        *(int*)result = *(int*)((nint)self + 4);
        return result;
    }

    public static std.bn* attributeIteratorValue(std.x.iterator* self)
    {
        return (std.bn*)(*(int*)self + 12);
    }

    public static XmlProvider.IXmlText* textIteratorValue(std.au.iterator* self)
    {
        return (XmlProvider.IXmlText*)(*(int*)self + 8);
    }

    /// <summary>
    /// The key is the first part of the stored value, so it shares the value's offset 12.
    /// </summary>
    public static std.u* attributeNodeKey(std.bc._Node* _Pnode)
    {
        return (std.u*)((nint)_Pnode + 12);
    }

    /// <summary>
    /// Stores the node returned by adc for _Keyval as the iterator's node address.
    /// </summary>
    public static std.x.iterator* attributeMapLowerBound(std.x* self, std.x.iterator* result, std.u* _Keyval)
    {
        *(int*)result = (int)Module.adc(self, _Keyval);
        return result;
    }

    /// <summary>
    /// Attribute keys are ordered by wstringLess. The tree's lower-bound and successor walks depend
    /// on this ordering.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    public static bool compareKeys(std.aw* self, std.u* _Left, std.u* _Right)
    {
        return Module.wstringLess(_Left, _Right);
    }

    public static std.bn* attributeIteratorPointer(std.x.iterator* self)
    {
        return (std.bn*)(*(int*)self + 12);
    }

    /// <summary>
    /// The key is the first member of the value pair, so the value's address doubles as the key's
    /// address.
    /// </summary>
    public static std.u* attributeKey(std.bn* _Val)
    {
        return (std.u*)_Val;
    }

    /// <summary>
    /// A default iterator holds a null node. It is not equal to end, which is the head node.
    /// </summary>
    [System.Runtime.CompilerServices.SpecialName]
    public static std.x.iterator* constructAttributeIterator(std.x.iterator* self)
    {
        *(int*)self = 0;
        return self;
    }

    /// <summary>
    /// Decrement is delegated to adk and the same iterator is returned.
    /// attributeConstIteratorDecrement does the same for const iterators.
    /// </summary>
    public static std.x.iterator* attributeIteratorDecrement(std.x.iterator* self)
    {
        Module.adk((std.x.const_iterator*)self);
        return self;
    }

    /// <summary>
    /// The map and its allocator report the same fixed size limit.
    /// </summary>
    public static uint attributeMapMaxSize(std.x* self)
    {
        return 76695844u;
    }

    [System.Runtime.CompilerServices.SpecialName]
    public static std.x.const_iterator* constructAttributeConstIterator(std.x.const_iterator* self)
    {
        *(int*)self = 0;
        return self;
    }

    public static std.x.const_iterator* attributeConstIteratorDecrement(std.x.const_iterator* self)
    {
        Module.adk(self);
        return self;
    }

    public static uint attributeAllocatorMaxSize(std.av* self)
    {
        return 76695844u;
    }
}
