namespace Belronor.WiFiOwl.ClassesMethods
{
	/// <summary>
	/// Names of the model classes used by the variables.
	/// </summary>
	internal class ModelClassNames
	{
		internal const string AccessPoint = "AccessPoint";
		internal const string NetworkInterface = "NetworkInterface";
		internal const string VlanInterface = "VlanInterface";
		internal const string OrganizationalUnit = "OrganizationalUnit";
		internal const string Site = "Site";
	}

	/// <summary>
	/// Names of the model members used by the variables, by owner class.
	/// </summary>
	internal class ModelAttrNames
	{
		internal class AccessPoint
		{
			internal const string HttpEnabled = "HttpEnabled";
			internal const string SnmpEnabled = "SnmpEnabled";
			internal const string NetworkInterfaces = "NetworkInterfaces";
			internal const string WebAccount = "WebAccount";
			internal const string WebSchema = "WebSchema";
			internal const string SnmpCommunityString = "SnmpCommunityString";
		}

		internal class NetworkInterface
		{
			internal const string InOctets = "InOctets";
			internal const string OutOctets = "OutOctets";
		}

		internal class VlanInterface
		{
			internal const string InOctets = "InOctets";
			internal const string OutOctets = "OutOctets";
		}
	}
}
