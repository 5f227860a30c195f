/*
 * Defines the model's enumerations for units, data types, proxy behaviour, default values, member
 * kinds and rights, plus a holder for two shared lookup tables. Most enums give a canonical member
 * several alias names with the same value. Parsing any spelling by name, such as "Absolut" or
 * "INTEGER", yields that value, which compares equal to the canonical member.
 */
using System;
using System.Collections;

namespace Belronor.WiFiOwl.Model
{
	#region Unified constants
	/// <summary>
	/// Indicates whether a measurement unit is an absolute value or depends on another unit.
	/// </summary>
	public enum OrderType			{otNone, otAbsolute, otRelative,
									/// <summary>
									/// The aliases add no new values, so OrderType still has
									/// exactly three: 0 to 2.
									/// </summary>
									none = otNone, absolute = otAbsolute, Absolut = otAbsolute, relative = otRelative, Relative = otRelative};
	/// <summary>
	/// Kind of measurement units.
	/// </summary>
	public enum MeasurementUnits	{muNone, muCm, muEm, muEx, muInch, muMm, muPercentage, muPica, muPixel, muPoint,
									/// <summary>
									/// All three alias names equal muNone, value 0, so each of them
									/// parses to the same member as no unit.
									/// </summary>
									muUndefined = muNone, Undefined = muNone, TupToSymbols = muNone};
	/// <summary>
	/// Canonical members run from dtNull at 0 to dtComposite at 12, and each alias on the following
	/// lines reuses one of these numbers.
	/// </summary>
	public enum Type				{dtNull, dtBoolean, dtString, dtInt, dtTinyInt, dtSmallInt, dtBigInt, dtDateTime, dtDouble, dtIp, dtMac, dtReference, dtComposite,
									dtUndefined = dtNull,
									boolean = dtBoolean, Boolean = dtBoolean, BOOLEAN = dtBoolean,
									@string = dtString, String = dtString, STRING = dtString,
									@int = dtInt, int32 = dtInt, Int = dtInt, Integer = dtInt, INTEGER = dtInt,
									tinyint = dtTinyInt, UInt8 = dtTinyInt, Byte = dtTinyInt,
									smallint = dtSmallInt, int16 = dtSmallInt,
									bigint = dtBigInt, int64 = dtBigInt, Long = dtBigInt, BIGINT = dtBigInt,
									datetime = dtDateTime, dateTime = dtDateTime, DateTime = dtDateTime,
									@double = dtDouble, dbl = dtDouble, @float = dtDouble, Double = dtDouble, Real = dtDouble,
									ip = dtIp, ipaddress = dtIp, IP = dtIp, InetAddress = dtIp,
									mac = dtMac, macaddress = dtMac, HexString = dtMac,
									reference = dtReference, ReferenceType = dtReference, association = dtReference, WAA_REFERENCE = dtReference,
									composition = dtComposite, property = dtComposite,
									// types that no model member has; distinct so that they never match one
									@char = 100, TimeInterval, UNSIGNED_INTEGER, UNSIGNED_BIGINT, BINARY};
	public enum ProxyItemType		{ptAlwaysExixts, ptAlwaysNoProxy, ptNoProxyIfEmpty,
									Always = ptAlwaysNoProxy, Exists = ptNoProxyIfEmpty, Simple = ptAlwaysExixts, ObjWithState = ptNoProxyIfEmpty};
	/// <summary>
	/// Alias names are scoped to each enum, so constexpr means dtValue here and dtStateMachine in
	/// MemberDefinitionType.
	/// </summary>
	public enum DefaultValueType	{dtValue, dtContext,
									constexpr = dtValue, Static = dtValue, DEF_VALUE_USER = dtValue};
	public enum AffectsTo			{atVector, atScalar, atBoth,
									AffectedMember = atVector, ThisInstance = atScalar, Both = atBoth};
	public enum MemberDefinitionType{dtNone, dtConfigurable, dtCollectable, dtStateMachine,
									configurable = dtConfigurable, configuration = dtConfigurable, Configurable = dtConfigurable, StructElement = dtConfigurable,
									role = dtConfigurable, EmbeddedClass = dtConfigurable, Primitive = dtConfigurable, MEMBER_DEF_PRIMITIVE = dtConfigurable,
									QualifiedByAttribute = dtConfigurable, Property = dtConfigurable,
									collection = dtCollectable, measurement = dtCollectable, GatheringContainer = dtCollectable, Incoming = dtCollectable,
									Available = dtCollectable, parameter = dtCollectable,
									hiddenConfiguration = dtStateMachine, constexpr = dtStateMachine, PseudoAvailable = dtStateMachine};
	public enum Rights				{rtAdmin, rtAll,
									Unprivileged = rtAdmin, Visitor = rtAll};
	#endregion
}

/// <summary>
/// Declared outside the namespace; it holds only static state, shared across the assembly.
/// </summary>
internal class ConstantsHelper 
{
	/// <summary>
	/// An untyped table that stays null until assigned; readers must cast keys and values.
	/// </summary>
	internal static Hashtable _measureMap;
	internal static Hashtable _podElement;

}
