/*
 * Tests the data receiver without a database. It merges duplicate access points in discovered XML
 * and processes a discovery result inside serviced components. It also converts the fingerprint
 * list to configuration XML and back through an embedded XSLT. NoLog is a RealProxy posing as
 * BackgroundTasks that answers any call with an empty return message. Logging during Merge and
 * processResult therefore goes nowhere. Ap builds one instance element with an optional MacAddress
 * attribute, and Attr reads one attribute value through Attributes against the shared model.
 */
using System;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Xsl;
using Belronor.WiFiOwl.Config;
using Belronor.WiFiOwl.DataReceiver;
using Belronor.WiFiOwl.Model;
using Xunit;

namespace DataReceiver.Tests
{
    public class DataReceiverTests
    {
        static readonly ModelProduct model = new ModelProduct();

        // The background tasks log without a database: its calls are answered here.
        class NoLog : RealProxy
        {
            public NoLog() : base(typeof(BackgroundTasks)) { }
            public override IMessage Invoke(IMessage msg)
            {
                // The reply is built from the incoming call: a null return value, no out arguments
                // and no call context, whichever method was called.
                return new ReturnMessage(null, null, 0, null, (IMethodCallMessage)msg);
            }
        }

        static string Ap(string cls, string mac, string more)
        {
            // With mac null no MacAddress attribute is written, so the instance can only be
            // matched by its other content.
            return "<instance class='" + cls + "'>" + (mac == null ? "" : "<attribute name='MacAddress'><element>" + mac + "</element></attribute>") + more + "</instance>";
        }

        static string Attr(XmlNode inst, string name)
        {
            return new Attributes(model, inst).getValue(name);
        }

        [Fact]
        public void MergeJoinsDuplicatesInDiscoveredXml()
        {
            // The same interface, identified by its MAC, goes under two instances, one of which
            // has no MacAddress of its own.
            const string ifc = "<member name='NetworkInterfaces'><instance class='NetworkInterface'><attribute name='MAC'><element>00AA00AA00AA</element></attribute></instance></member>";
            XmlDocument doc = new XmlDocument();
            // Five instances go in. The first two share a MAC, the fourth shares only the
            // interface, and the third and fifth stand alone.
            doc.LoadXml("<discovered><member name='AccessPoints'>"
                + Ap("BasicAccessPoint", "001122334455", "<attribute name='IP'><element>10.0.0.1</element></attribute>")
                + Ap("AccessPoint", "001122334455", "<attribute name='IP'><element>10.0.0.9</element></attribute><attribute name='HostName'><element>ap1</element></attribute>" + ifc)
                + Ap("BasicAccessPoint", "009999999999", "")
                + Ap("AccessPoint", null, ifc)   // no MAC: the same AP, known by its interface
                + Ap("BasicAccessPoint", null, "<attribute name='IP'><element>10.0.0.7</element></attribute>")
                + "</member></discovered>");
            // The transparent proxy is cast to BackgroundTasks, so the logging calls made during
            // merging go through NoLog.Invoke.
            BackgroundTasks log = (BackgroundTasks)new NoLog().GetTransparentProxy();
            var ctx = new FullContext(model, null, null, log, new LogAction(null, "test", "", DateTime.Now));

            // Merge works on the document in place; the assertions read the same doc afterwards.
            new Merge(ctx).execute(doc.DocumentElement);

            XmlNodeList aps = doc.SelectNodes("/discovered/member/instance");
            // Five in and three out: the first, second and fourth join into one instance, while
            // the 009999999999 instance and the IP-only instance stay apart.
            Assert.Equal(3, aps.Count);
            // Same MAC: one access point of the derived class, own values kept, missing ones taken over.
            Assert.Equal("AccessPoint", aps[0].Attributes["class"].Value);
            Assert.Equal("10.0.0.1", Attr(aps[0], "IP"));
            Assert.Equal("ap1", Attr(aps[0], "HostName"));
            // The interface was under two of the merged instances but appears only once in the
            // result.
            Assert.Single(aps[0].SelectNodes("member[@name='NetworkInterfaces']/instance"));
            Assert.Equal("009999999999", Attr(aps[1], "MacAddress"));
            // No MAC and nothing below to compare: kept apart.
            Assert.Equal("10.0.0.7", Attr(aps[2], "IP"));
        }

        [Fact]
        public void ServicedComponentsWorkUnderMono()
        {
            // Setup registers the components by creating and disposing them.
            using (new BackgroundTasks()) { }
            using (new TaskResultProcessor()) { }

            // A discovery result that cannot be merged aborts the transaction and ends as failed.
            BackgroundTasks log = (BackgroundTasks)new NoLog().GetTransparentProxy();
            var ctx = new FullContext(model, null, null, log, new LogAction(null, "test", "", DateTime.Now));
            XmlDocument res = new XmlDocument();
            res.LoadXml("<taskResult mode='discovery' result='ok'><discovered/></taskResult>");
            PostAction pact;
            // An empty discovered element under a result marked ok is expected to end as failed.
            // The out PostAction is not checked.
            Assert.Equal(ActionStatus.failed, new DiscoveryTask("fast", "1", new SendMailInfo()).processResult(ctx, res.DocumentElement, out pact));
        }

        [Fact]
        public void FingerprintListBecomesConfigurationAndBack()
        {
            XmlDocument list = new XmlDocument();
            // An FPInfo entry carries ip, vendor, model, custom and enabled. They are expected to
            // become IP, Manufacturer, Model and Custom on the configuration side.
            list.LoadXml("<fingerprints version='1.0' source-date='2008-01-01'><FPInfo><ip>10.0.0.5</ip><vendor>Cisco</vendor><model>AP1200</model><custom>1</custom><enabled>1</enabled></FPInfo></fingerprints>");
            // The converted document is searched relative to its root, down to the instance held
            // in the Fingerprints member.
            XmlNode fp = FingerprintsHelper.nmap2cfg(list).SelectSingleNode("member/instance/member[@name='Fingerprints']/instance");
            Assert.Equal("Cisco", Attr(fp, "Manufacturer"));
            Assert.Equal("AP1200", Attr(fp, "Model"));
            Assert.Equal("10.0.0.5", Attr(fp, "IP"));
            Assert.Equal("1", Attr(fp, "Custom"));

            // What Configuration.export writes for the Fingerprints instance goes to the agent as a list.
            XmlDocument cfg = new XmlDocument();
            // The converted instance is wrapped the way an export would hold it, together with a
            // Version attribute of 1.0.
            cfg.LoadXml("<configuration><model/><instance class='Fingerprints'><member name='Fingerprints'>" + fp.OuterXml
                + "</member><attribute name='Version'><element>1.0</element></attribute></instance></configuration>");
            XslTransform x = new XslTransform();
            // The stylesheet is loaded from a manifest resource in the DataReceiver assembly, with
            // no resolver and no evidence.
            x.Load(new XmlTextReader(typeof(FingerprintsHelper).Assembly.GetManifestResourceStream(
                "Belronor.WiFiOwl.DataReceiver.Fingerprints.cfg2nmaplist.xslt")), null, null);
            XmlDocument back = new XmlDocument();
            // Casting null to XmlResolver selects the Transform overload that returns an
            // XmlReader, which back.Load then reads.
            back.Load(x.Transform(cfg, null, (XmlResolver)null));
            Assert.Equal("1.0", back.DocumentElement.GetAttribute("version"));
            // The first FPInfo must come back identical as XML, so every field, enabled included,
            // has to survive both directions in the same order.
            Assert.Equal(list.DocumentElement.FirstChild.OuterXml, back.DocumentElement.FirstChild.OuterXml);

            // The shipped list converts as well.
            XmlDocument shipped = new XmlDocument();
            // ModelPath is used as a prefix, so it is expected to end with a directory separator.
            shipped.Load(model.ModelPath + "nmaplist.xml");
            Assert.NotNull(new Version(shipped.DocumentElement.GetAttribute("version")));
            Assert.NotNull(FingerprintsHelper.nmap2cfg(shipped).SelectSingleNode("member/instance[@class='Fingerprints']"));
        }
    }
}
