/*
 * Finds which local IIS web site serves a URL by reading each site's ServerBindings from the IIS
 * metabase. getServers maps site names to binding collections, and findMatchingServer checks the
 * URL's port and host against each "ip:port:hostheader" binding, returning an exact match at once
 * or else a catch-all site on that port.
 */
using System;
using System.Collections;
using System.DirectoryServices;
using System.Configuration.Install;

namespace Belronor.WiFiOwl.Agent
{
	internal class IIsWebServerSelector
	{
		public static IDictionary getServers()
		{
			IDictionary result = new Hashtable();

			DirectoryEntry root = new DirectoryEntry("IIS://localhost/W3SVC");

			foreach (DirectoryEntry server in root.Children)
			{
				if (server.SchemaClassName == "IIsWebServer" &&
					server.Properties["ServerBindings"] != null) //ignore Parent
				{
					result.Add(server.Name, server.Properties["ServerBindings"]);
				}
			}

			return result;
		}

		public static string findMatchingServer(string url)
		{
			return findMatchingServer(url, getServers());
		}

		public static string findMatchingServer(string url, IDictionary servers)
		{
			string serverID = null;

			Uri siteURI = new Uri(url);
			String port = siteURI.Port.ToString();
			String host = siteURI.Host;
			bool isIPAddress = siteURI.HostNameType == UriHostNameType.IPv4;

			IDictionaryEnumerator selector = servers.GetEnumerator();
			
			while (selector.MoveNext())
			{
				string myServerID = (string) selector.Key;
				PropertyValueCollection myServerBindings = (PropertyValueCollection) selector.Value;
			
				foreach (string myServerBinding in (CollectionBase) myServerBindings)
				{
					string[] bindings = myServerBinding.Split(':');

					if (bindings.Length > 2) //ignore NULL and incomplete bindings
						if (bindings[1]==port)
						{
							string myServerDomain = isIPAddress? bindings[0] : bindings[2];
							bool match;

							if (myServerDomain == null || myServerDomain == "")
							{
								// An empty field binds every address or host on this port, so it
								// is kept as a fallback. Later such bindings overwrite it, while
								// scanning goes on for an exact match.
								serverID = myServerID;
								match = false;
							}
							else
							{
								match = string.Compare(myServerDomain,host,true)==0;
							}

							if (match)
							{
								return myServerID;
							}
						}
				}
				
			}
			
			// Null when no binding on the port matched.
			return serverID;
		}
	}
}
