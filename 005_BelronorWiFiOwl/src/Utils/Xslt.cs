/*
 * Applies an XSLT stylesheet stored as a manifest resource to an XML input, and returns the result
 * in a memory stream rewound to its start.
 */
using System.IO;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Xsl;
using System.Reflection;
using System.Security.Policy;

namespace Belronor.WiFiOwl.Utils
{
	/// <summary>
	/// Summary description for Xslt.
	/// </summary>
	public class Xslt
	{
		public static Stream applyEmbedded(string embeddedXsl, IXPathNavigable input)
		{
			// The resource is looked up in the assembly that called applyEmbedded, so the name
			// must match a resource embedded in that assembly.
			Stream xsl = Assembly.GetCallingAssembly().GetManifestResourceStream( embeddedXsl );
			XmlDocument xslDoc = new XmlDocument();
			xslDoc.Load( xsl );
			XslTransform x = new XslTransform();
			x.Load( xslDoc, null, null );
			Stream res = new MemoryStream();
			x.Transform( input, null, res, null );
			res.Seek(0,SeekOrigin.Begin);
			return res;
		}
	}
}
