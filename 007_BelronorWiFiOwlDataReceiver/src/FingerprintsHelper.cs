/*
 * Keeps the configuration's fingerprint container in step with the nmap fingerprint list and turns
 * it back into that list format. getFingerprintsInstance finds or creates the single container
 * under the configuration root. checkPredefined loads nmaplist.xml beside the model and, when that
 * file is newer, replaces the non-custom fingerprints through an embedded XSLT and a Merge. export
 * and exportExact write the container as configuration XML, filtered by one of the two nested
 * blockers, and run the reverse XSLT to get list text.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.XPath;
using System.Text;
using System.Collections;
using Belronor.WiFiOwl.CommonTools;
using Belronor.WiFiOwl.Config;
using Belronor.WiFiOwl.Model;
using Belronor.WiFiOwl.Utils;

namespace Belronor.WiFiOwl.DataReceiver
{
	public class FingerprintsHelper
	{
		public FingerprintsHelper()
		{
		}

		/// <summary>
		/// Lets a Fingerprint instance through the export only when its Enabled attribute is
		/// exactly "1"; instances of other classes are never blocked.
		/// </summary>
		private class FingerprintsExportBlocker: IExportBlocker
		{
			private ICfgContext m_ctx;

			public FingerprintsExportBlocker(ICfgContext ctx)
			{
				m_ctx = ctx;
			}

			#region IExportBlocker Members

			public bool block(Instance instance)
			{
				if (instance.Class.IsInstanceOfClass("Fingerprint"))
				{
					Attributes attr = m_ctx.Cfg.getAttributes(m_ctx, instance);
					return !(attr.getValue("Enabled") == "1");
				}
				return false;
			}

			#endregion
		}

		/// <summary>
		/// Blocks every Fingerprint whose Id is absent from the given list, so only the chosen
		/// fingerprints are exported; other classes pass.
		/// </summary>
		private class FingerprintsExportExactBlocker: IExportBlocker
		{
			private ArrayList m_ids;

			public FingerprintsExportExactBlocker(ArrayList ids)
			{
				m_ids = ids;
			}

			#region IExportBlocker Members

			public bool block(Instance instance)
			{
				return instance.Class.IsInstanceOfClass("Fingerprint") && !m_ids.Contains(instance.Id);
			}

			#endregion
		}


		/// <summary>
		/// Requires exactly one configuration root and throws otherwise. Returns the first instance
		/// in the root's Fingerprints member, or creates one with default attributes when that
		/// member is empty.
		/// </summary>
		public static Instance getFingerprintsInstance(IContext ctx)
		{
			Instance[] instances = ctx.Cfg.getRootInstancesEx(ctx);
			switch (instances.Length)
			{
				case 0:
					throw new FatalException("A fatal error occured while getting fingerprints - no cfg root instance");
				case 1:
				{
					ModelMember mm = instances[0].Class.AllMembers["Fingerprints"];
					Instance[] fpInstances = ctx.Cfg.getMemberInstances(ctx, instances[0], mm);
					if (fpInstances.Length > 0)
					{
						return fpInstances[0];
					}
					return ctx.Cfg.addMemberInstance(ctx, instances[0], mm, mm.Class, new Attributes(mm.Class));
				}
				default:
					throw new FatalException("A fatal error occured while getting fingerprints - too many cfg root instance");
			}
		}


		public static void checkPredefined(IContext ctx)
		{
			Log.writeStart(LogLevel._Normal_, "Process predefined fingerprints");

			Instance instFP = getFingerprintsInstance(ctx);
			if (instFP == null)
			{
				throw new FatalException("A fatal error occured while adding predefined fingerprints - no FP root instance");
			}
			
			string path = ctx.Model.ModelPath + "nmaplist.xml";

			XPathDocument doc = new XPathDocument(path);

			XPathNodeIterator xpni = doc.CreateNavigator().Select("fingerprints");
			xpni.MoveNext();
			Version newVersion = new Version(xpni.Current.GetAttribute("version", ""));
			string newSource_date = xpni.Current.GetAttribute("source-date", "");
			
			Attributes attr = ctx.Cfg.getAttributes(ctx, instFP);
			string sVersion = attr.getValue("Version");
			// An empty stored Version means no list was ever loaded, which forces a full load
			// below.
			Version version = Str.isEmpty(sVersion) ? null : new Version(sVersion);
			string lastDateModified = attr.getValue("LastDateModified");

			// Versions compare numerically: a stored 1.2 against a file version of 1.10 triggers
			// an update, since 10 > 2. With equal versions, the source-date strings are compared
			// ignoring case, and only a later one triggers the update.
			if (version == null || newVersion > version || 
				newVersion == version && String.Compare(newSource_date, lastDateModified, true) > 0)
			{
				if (version == null)
				{
					Log.write(LogLevel._Normal_, "New version {0}", newVersion);
				}
				else
				{
					Log.write(LogLevel._Normal_, "New version {0}, old version {1}", 
						newVersion, version);
					Log.write(LogLevel._Normal_, "New source-date {0}, old source-date {1}", 
						newSource_date, lastDateModified);

					// Only instances with Custom = 0 are removed, so user-defined fingerprints
					// survive the reload.
					ModelMember mm = instFP.Class.AllMembers["Fingerprints"];
					Attributes aFPattr = new Attributes(mm.Class);
					aFPattr.setValue("Custom", "0");
					Instance[] fpInstances = ctx.Cfg.selectInstances(ctx, instFP, mm, null, aFPattr);

					Log.writeStart(LogLevel._Normal_, "Remove old version");
					foreach (Instance inst in fpInstances)
					{
						ctx.Cfg.removeInstance(ctx, inst);
					}
					Log.writeOk(LogLevel._Normal_, "Remove old version");
				}

				//modifying the xml to cfg-form
				Stream s = Xslt.applyEmbedded(PACKAGE_RESOURCES + NMAP2CFG, doc);
				XmlDocument xmlDoc = new XmlDocument();
				xmlDoc.Load(s);

				Merge mrg = new Merge(ctx);
				// The transformed document holds the fingerprints under member/instance, which is
				// merged into the existing container.
				mrg.execute(xmlDoc.DocumentElement.SelectSingleNode("member/instance"), instFP);
				
				// Version and source-date are stored only after the merge, so an exception above
				// leaves the old markers and the next run compares against them again.
				attr.setValue("Version", newVersion.ToString());
				attr.setValue("LastDateModified", newSource_date);

				bool updated;
				ctx.Cfg.updateAttributes(ctx, instFP, attr, out updated);

				Log.write(LogLevel._Normal_, "Fingerprints have been updated");
			}
			else
			{
				Log.write(LogLevel._Normal_, "Fingerprints are already up to date");
			}

			Log.writeOk(LogLevel._Normal_, "Process predefined fingerprints");
		}

		public static string export(IContext ctx)
		{
			Instance instance = getFingerprintsInstance(ctx);

			if (instance != null)
			{
				StringBuilder sb = new StringBuilder();

				ctx.Cfg.export(
					ctx,
					instance.Id,
					new XmlTextWriter(new StringWriter(sb)),
					new FingerprintsExportBlocker(ctx)
				);

				// The configuration XML is read back from the buffer and converted to nmap list
				// text by the reverse stylesheet.
				XPathDocument doc = new XPathDocument(new StringReader(sb.ToString()));
				Stream s = Xslt.applyEmbedded(PACKAGE_RESOURCES + CFG2NMAP, doc);
				string result = new StreamReader(s).ReadToEnd();

				return result;
			}

			return null;
		}

		/// <summary>
		/// Works like export, except that fingerprints are kept by Id membership in ids rather than
		/// by the Enabled flag.
		/// </summary>
		public static string exportExact(IContext ctx, ArrayList ids)
		{
			Instance instance = getFingerprintsInstance(ctx);

			if (instance != null)
			{
				StringBuilder sb = new StringBuilder();

				ctx.Cfg.export(
					ctx,
					instance.Id,
					new XmlTextWriter(new StringWriter(sb)),
					new FingerprintsExportExactBlocker(ids)
				);

				XPathDocument doc = new XPathDocument(new StringReader(sb.ToString()));
				Stream s = Xslt.applyEmbedded(PACKAGE_RESOURCES + CFG2NMAP, doc);
				string result = new StreamReader(s).ReadToEnd();

				return result;
			}

			return null;
		}

		public static XmlNode nmap2cfg(IXPathNavigable nav)
		{
			Stream s = Xslt.applyEmbedded(PACKAGE_RESOURCES + NMAP2CFG, nav);

			XmlDocument doc = new XmlDocument();
			doc.Load(s);
			return doc.DocumentElement;
		}

		/// <summary>
		/// The prefix plus a file name forms the embedded resource name passed to
		/// Xslt.applyEmbedded.
		/// </summary>
		private const string PACKAGE_RESOURCES = "Belronor.WiFiOwl.DataReceiver.";
		private const string NMAP2CFG = "Fingerprints.nmaplist2cfg.xslt";
		private const string CFG2NMAP = "Fingerprints.cfg2nmaplist.xslt";
	}
}
