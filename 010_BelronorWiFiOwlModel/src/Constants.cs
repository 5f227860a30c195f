using System;
using System.Collections;

namespace Belronor.WiFiOwl.Model
{
	#region Unified constants
	/// <summary>
	/// Indicates whether a measurement unit is an absolute value or depends on another unit.
	/// </summary>
	public enum OrderType			{otNone, otAbsolute, otRelative};
	/// <summary>
	/// Kind of measurement units.
	/// </summary>
	public enum MeasurementUnits	{muNone, muCm, muEm, muEx, muInch, muMm, muPercentage, muPica, muPixel, muPoint};
	/// <summary>
	/// Data types a value can take; this Type shadows System.Type inside this namespace, so code
	/// here that means the framework type has to qualify it.
	/// </summary>
	public enum Type				{dtNull, dtBoolean, dtString, dtInt, dtTinyInt, dtSmallInt, dtBigInt, dtDateTime, dtDouble, dtIp, dtMac, dtReference, dtComposite};
	public enum ProxyItemType		{ptAlwaysExixts, ptAlwaysNoProxy, ptNoProxyIfEmpty};
	public enum DefaultValueType	{dtValue, dtContext};
	public enum AffectsTo			{atVector, atScalar, atBoth};
	public enum MemberDefinitionType{dtNone, dtConfigurable, dtCollectable, dtStateMachine};
	public enum Rights				{rtAdmin, rtAll};
	#endregion
}

internal class ConstantsHelper 
{
	/// <summary>
	/// Shared lookup tables, empty until some other code fills them; being static, every user sees
	/// the same contents.
	/// </summary>
	internal static Hashtable _measureMap;
	internal static Hashtable _podElement;

}
