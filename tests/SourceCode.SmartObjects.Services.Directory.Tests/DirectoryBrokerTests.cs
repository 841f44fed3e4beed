/*
 * Describes the Active Directory brokers through BrokerHost and runs one method each on a machine
 * with no reachable directory. The AD service's user search returns a successful, empty result.
 * The account management Create fails with a message naming the account management assembly.
 * Custom property settings change the described objects or, when invalid, fail the description.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using SourceCode.SmartObjects.Services.Tests;
using Xunit;

namespace SourceCode.SmartObjects.Services.Directory.Tests
{
    /// <summary>
    /// The Active Directory brokers, loaded through the service broker: they describe their
    /// objects and run a method up to the directory, which this machine has none of.
    /// </summary>
    public class DirectoryBrokerTests
    {
        /// <summary>
        /// Returns the one method name on the described object that contains namePart. Single
        /// throws if none or several match, so the part must pick out exactly one method.
        /// </summary>
        static string Method(XElement instance, string objectName, string namePart)
        {
            return BrokerHost.Object(instance, objectName).Element("methods").Elements("method").Select(m => (string)m.Attribute("name")).Single(n => n.Contains(namePart));
        }

        [Fact]
        public void ADService_DescribesItsObjects_AndSearchesTheConfiguredDomainForUsers()
        {
            var instance = BrokerHost.Describe(typeof(AD.ADService), new Dictionary<string, string> { ["LDAP"] = "LDAP://DC=corp,DC=local", ["NETBIOSNAME"] = "CORP" });
            var doc = new XmlDocument();
            // The trailing space is part of the text that must match, which narrows the match to
            // names with a space after it.
            var result = BrokerHost.Execute(typeof(AD.ADService), instance, "ADUser", Method(instance, "ADUser", "AD_GetUsers "), doc, new Dictionary<string, string> { ["Name"] = "jdoe" });

            Assert.True(result.Status, BrokerHost.Messages(doc));
            // Without a directory the search still succeeds and returns no rows.
            Assert.Empty(BrokerHost.Rows(result));
        }

        [Fact]
        public void AccountManagement_DescribesUserAndGroups_AndRunsCreateUpToTheDirectory()
        {
            var instance = BrokerHost.Describe(typeof(ActiveDirectoryAccountManagement.AccountManagementService), new Dictionary<string, string> { ["DefaultDomain"] = "corp.local" });
            var doc = new XmlDocument();
            var result = BrokerHost.Execute(typeof(ActiveDirectoryAccountManagement.AccountManagementService), instance, "ADUser", "Create", doc,
                new Dictionary<string, string> { ["Name"] = "jdoe", ["Password"] = "Secret1!", ["Domain"] = "corp.local" });

            // Create fails when it reaches the directory, and its message names
            // System.DirectoryServices.AccountManagement.
            Assert.False(result.Status);
            Assert.Contains("System.DirectoryServices.AccountManagement", BrokerHost.Messages(doc));
        }

        [Fact]
        public void AccountManagement_CustomPropertiesJoinTheirObject_AndASettingOutsideItsSchemaFailsTheDescription()
        {
            // One custom property for ADUser typed number and one for ADGroups typed Text. Each
            // schemaAttributeName becomes the property name.
            var custom = "<customProperties>" +
                "<customProperty serviceObjectName='ADUser'><schemaAttributeName>extensionAttribute1</schemaAttributeName><soType>number</soType><displayName>Badge</displayName><description>Badge number</description></customProperty>" +
                "<customProperty serviceObjectName='ADGroups'><schemaAttributeName>info</schemaAttributeName><soType>Text</soType><displayName>Info</displayName><description>Notes</description></customProperty>" +
                "</customProperties>";
            var instance = BrokerHost.Describe(typeof(ActiveDirectoryAccountManagement.AccountManagementService), new Dictionary<string, string> { ["DefaultDomain"] = "corp.local", ["CustomProperties"] = custom });

            var user = BrokerHost.Object(instance, "ADUser");
            var badge = user.Element("properties").Elements("property").Single(p => (string)p.Attribute("name") == "extensionAttribute1");
            // The soType value is carried to the property's sotype attribute unchanged.
            Assert.Equal("number", (string)badge.Attribute("sotype"));
            // The ADGroups setting does not appear among that object's properties.
            Assert.DoesNotContain(BrokerHost.Object(instance, "ADGroups").Element("properties").Elements("property"), p => (string)p.Attribute("name") == "info");

            var create = user.Element("methods").Elements("method").Single(m => (string)m.Attribute("name") == "Create");
            // A custom property of ADUser also becomes an input of Create.
            Assert.Contains("extensionAttribute1", create.Element("input").Elements("property").Select(p => (string)p.Attribute("name")));

            // An empty customProperty element fails schema validation, and the exception escapes
            // Describe instead of coming back as a result.
            var error = Assert.ThrowsAny<System.Exception>(() => BrokerHost.Describe(typeof(ActiveDirectoryAccountManagement.AccountManagementService),
                new Dictionary<string, string> { ["DefaultDomain"] = "corp.local", ["CustomProperties"] = "<customProperties><customProperty/></customProperties>" }));
            Assert.Contains("Error validating schema", error.ToString());
        }
    }
}
