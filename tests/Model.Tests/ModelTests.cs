/*
 * Loads the product model from its XML and checks a sample of what loading builds. The sample
 * covers the product name and version, the root object, members inherited from a base class and a
 * generated cardinality member. It also covers a composite member's class, a reference target and
 * a relation's member list.
 */
using Belronor.WiFiOwl.Model;
using Xunit;

namespace Model.Tests
{
    public class ModelTests
    {
        [Fact]
        public void ModelProductLoadsWifiModelXml()
        {
            ModelProduct model = new ModelProduct();
            ModelClass ap = model.ModelClasses["AccessPoint"];
            ModelClass site = model.ModelClasses["Site"];
            // RelationList is indexed by relation name and returns object, hence the cast to
            // RelationDefinition.
            RelationDefinition rel = (RelationDefinition)site.AllMembersEx["WiFiClients"].RelationList["BasicAssociatedClient"];

            Assert.Equal("Wi-Fi", model.ProductName);
            // ToString(3) keeps only major.minor.build, so any revision part in the model file
            // does not affect the check.
            Assert.Equal("1.14.2", model.ModelVersion.ToString(3));
            Assert.Equal("Organization", model.RootObject.Class.Name);
            Assert.Equal("BasicAccessPoint", ap.AllMembers["MonitoringStatus"].OwnerClass.Name);   // inherited member
            Assert.NotNull(ap.AllMembersEx["AssociatedClientList$Cardinality"]);                     // generated cardinality
            Assert.Equal("Agent", site.AllMembers["WifiAgent"].Class.Name);                         // composite member's class
            Assert.Equal("MacAddress", ((ModelMember)rel.ToMembers[0]).Name);                        // relation
            Assert.Equal("VLAN", model.ModelClasses["VlanInterface"].AllMembers["VLAN"].ReferenceToClass.Name);
        }
    }
}
