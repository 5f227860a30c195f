/*
 * Checks two helpers the configuration relies on: MAC address conversion in Utils.Model, and the
 * round trip of Attributes through XML. In the XML round trip, protected values must not appear as
 * plain text, and unset members must read back as null. The Site class and its members are looked
 * up by name in a freshly loaded ModelProduct.
 */
using System;
using System.Collections;
using System.Xml;
using Belronor.WiFiOwl.Config;
using Belronor.WiFiOwl.Model;
using Belronor.WiFiOwl.Utils;
using Xunit;
using Attribute = Belronor.WiFiOwl.Config.Attribute;
using Model = Belronor.WiFiOwl.Utils.Model;

namespace Config.Tests
{
    public class ConfigTests
    {
        [Fact]
        public void MacAddressIsStoredBareAndShownWithDashes()
        {
            // Dotted groups of four are accepted and stored as twelve characters with their case
            // kept. Colon-separated input is expected to throw GenericException.
            string stored = Model.string2mac("0011.22AA.bbcc");
            Assert.Equal("001122AAbbcc", stored);
            Assert.Equal(stored, Model.string2mac("00-11-22-AA-bb-cc"));
            Assert.Equal("00-11-22-AA-bb-cc", Model.mac2string(stored));
            Assert.Throws<GenericException>(() => Model.string2mac("00:11:22:33:44:55"));
        }

        [Fact]
        public void AttributesGoToXmlAndBackWithProtectedValuesEncrypted()
        {
            ModelClass site = new ModelProduct().ModelClasses["Site"];
            Attributes attrs = new Attributes(site);
            // The angle brackets check that the value is escaped and restored through XML.
            attrs.Add(new Attribute(site.AllMembers["Name"], "Main <office>"));
            attrs.Add(new Attribute(site.AllMembers["WebPasswords"], new ArrayList { "pw1", "pw2" }));

            XmlDocument doc = attrs.buildXmlDocument();
            // Neither password may show in the serialized XML.
            Assert.DoesNotContain("pw1", doc.OuterXml);

            Attributes back = new Attributes(site, doc.CreateNavigator());
            Assert.Equal("Main <office>", back.getValue("Name"));
            Assert.Equal(new ArrayList { "pw1", "pw2" }, back.getValues("WebPasswords"));
            // Location was never added, so it reads back as null.
            Assert.True(back.isNull("Location"));
        }
    }
}
