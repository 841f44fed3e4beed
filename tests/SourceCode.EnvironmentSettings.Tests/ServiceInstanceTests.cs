/*
 * Reads a service instance from its XML element: the guid attribute, and the LDAP and NETBIOSNAME
 * keys split on semicolons into node lists. SetNode writes into the same XmlDocument, so the
 * change shows in the document the instance was built from.
 */
using System.Xml;
using SourceCode.Database.Configuration;
using Xunit;

namespace SourceCode.EnvironmentSettings.Tests
{
    public class ServiceInstanceTests
    {
        [Fact]
        public void ServiceInstanceReadsItsDirectoryNodesAndSetsAKey()
        {
            var xml = new XmlDocument();
            xml.LoadXml("<serviceinstance guid='a1'><settings><key name='LDAP'>LDAP://dc1;LDAP://dc2</key><key name='NETBIOSNAME'>CORP</key><key name='Timeout'>5</key></settings></serviceinstance>");

            var instance = new ServiceInstance(xml.DocumentElement);

            Assert.Equal("a1", instance.Guid);
            Assert.Equal(new[] { "LDAP://dc1", "LDAP://dc2" }, instance.LdapNodes);
            Assert.Equal(new[] { "CORP" }, instance.NetBiosNodes);

            instance.SetNode("Timeout", "30");
            Assert.Equal("30", xml.SelectSingleNode("//key[@name='Timeout']").InnerText);
        }
    }
}
