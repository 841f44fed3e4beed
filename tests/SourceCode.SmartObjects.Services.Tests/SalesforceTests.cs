using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using Xunit;

namespace SourceCode.SmartObjects.Services.Tests
{
    /// <summary>
    /// The Salesforce broker (178) described from a metadata file and run against the query
    /// library stand-in, which a copy of this assembly provides at the configured query path.
    /// </summary>
    public class SalesforceTests : IDisposable
    {
        const string Metadata =
            "<sforce>" +
            "<object name='Account' label='Account' createable='True' updateable='True' deletable='True'>" +
            "<Id MSNETtype='System.String' label='Account ID' soapType='tnsID' type='id' nillable='False'/>" +
            "<Name MSNETtype='System.String' label='Account Name' createable='True' updateable='True' nillable='False' nameField='True'/>" +
            "<Revenue MSNETtype='System.Double' label='Annual Revenue' createable='True' updateable='True' nillable='True'/>" +
            "</object>" +
            "<object name='Note' label='Note' createable='False' updateable='True' deletable='True'>" +
            "<Title MSNETtype='System.String' label='Title' updateable='True'/>" +
            "</object>" +
            "</sforce>";

        readonly string _dir = Path.Combine(Path.GetTempPath(), "sforce" + Guid.NewGuid().ToString("N"));

        public SalesforceTests()
        {
            Directory.CreateDirectory(_dir);
            // The broker joins path and name with a backslash, which names a file in the folder here.
            File.Copy(typeof(sForceImportQuery).Assembly.Location, _dir + "/\\Query.dll");
            sForceImportQuery.Records.Clear();
            sForceImportQuery.Records.Add(new XElement("Account", new XAttribute("Id", "001"), new XAttribute("Name", "Acme"), new XAttribute("Revenue", "1500.5")));
            sForceImportQuery.Records.Add(new XElement("Account", new XAttribute("Id", "002"), new XAttribute("Name", "Acme")));
            sForceImportQuery.Records.Add(new XElement("Account", new XAttribute("Id", "003"), new XAttribute("Name", "Globex")));
        }

        public void Dispose()
        {
            Directory.Delete(_dir, true);
        }

        XElement Describe(string metadata = Metadata, string user = "integration@example.com", string password = "secret", string queryPath = null)
        {
            File.WriteAllText(Path.Combine(_dir, "meta.xml"), metadata);
            var keys = new[] { "wsdl", "create", "update", "delete", "query" }.ToDictionary(k => k + "path", k => _dir + "/");
            keys["querypath"] = queryPath ?? _dir + "/";
            keys["metapath"] = _dir + "/";
            keys["metaname"] = "meta.xml";
            keys["queryname"] = "Query.dll";
            keys["wsdlname"] = "partner.wsdl";
            return BrokerHost.Describe(typeof(Salesforce), keys, config =>
            {
                var authentication = config.Element("serviceauthentication");
                authentication.Element("username").Value = user;
                authentication.Element("password").Value = password;
            });
        }

        static List<string> Methods(XElement instance, string objectName)
        {
            return BrokerHost.Object(instance, objectName).Element("methods").Elements("method").Select(m => (string)m.Attribute("name")).ToList();
        }

        [Fact]
        public void Salesforce_DescribesTheMetadataObjects_AndReadsARecordThroughTheQueryLibrary()
        {
            var instance = Describe();
            var doc = new XmlDocument();
            var result = BrokerHost.Execute(typeof(Salesforce), instance, "Account", "Read", doc, new Dictionary<string, string> { ["Id"] = "001" });

            Assert.True(result.Status, BrokerHost.Messages(doc));
            var row = Assert.Single(BrokerHost.Rows(result));
            Assert.Equal("Acme", row["Name"]);
            Assert.Equal(1500.5m, Convert.ToDecimal(row["Revenue"]));
        }

        [Fact]
        public void Describe_PublishesMethodsByTheObjectFlagsAndItsIdField()
        {
            var instance = Describe();
            Assert.Equal(new[] { "Create", "Update", "Delete", "Read", "GetList" }, Methods(instance, "Account"));
            var create = BrokerHost.Object(instance, "Account").Element("methods").Elements("method").First();
            Assert.Equal(new[] { "Name" }, create.Element("validation").Element("requiredproperties").Elements("property").Select(p => (string)p.Attribute("name")));
            Assert.Equal(new[] { "Read", "GetList" }, Methods(instance, "Note"));
        }

        [Fact]
        public void GetList_FiltersOnTheGivenPropertyValues_AndReturnsEveryMatchWithMissingFieldsAsNull()
        {
            var doc = new XmlDocument();
            var result = BrokerHost.Execute(typeof(Salesforce), Describe(), "Account", "GetList", doc, new Dictionary<string, string> { ["Name"] = "Acme" });

            Assert.True(result.Status, BrokerHost.Messages(doc));
            var rows = BrokerHost.Rows(result);
            Assert.Equal(new[] { "001", "002" }, rows.Select(r => r["Id"]));
            Assert.Null(rows[1]["Revenue"]);
        }

        [Fact]
        public void AFailedLogin_AMissingAccountOrAnUnsafeLibraryPath_FailTheMethodWithTheirMessage()
        {
            var doc = new XmlDocument();
            Assert.False(BrokerHost.Execute(typeof(Salesforce), Describe(password: "wrong"), "Account", "Read", doc, new Dictionary<string, string> { ["Id"] = "001" }).Status);
            Assert.StartsWith("Calling the Salesforce library failed:", BrokerHost.Messages(doc));
            Assert.Contains("[Inner exception: INVALID_LOGIN: Invalid username or password for integration@example.com]", BrokerHost.Messages(doc));

            Assert.False(BrokerHost.Execute(typeof(Salesforce), Describe(user: "", password: ""), "Account", "Read", doc, new Dictionary<string, string> { ["Id"] = "001" }).Status);
            Assert.Equal("The Salesforce service needs a user name and password.", BrokerHost.Messages(doc));

            Assert.False(BrokerHost.Execute(typeof(Salesforce), Describe(queryPath: _dir + "/../"), "Account", "Read", doc, new Dictionary<string, string> { ["Id"] = "001" }).Status);
            Assert.Equal("Query path and name invalid.", BrokerHost.Messages(doc));
        }
    }
}
