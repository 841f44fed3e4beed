/*
 * Checks that the service functions broker describes its methods and fails at the host server. It
 * also checks that getXPathToRoot builds a path from a service object back to the folder holding
 * it. The second test builds the folder tree as XML and sets the instance's private table and
 * category list through reflection before calling getXPathToRoot directly.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using System.Xml.XPath;
using SourceCode.SmartObjects.Services.SmartObjectServiceFunctions;
using Xunit;

namespace SourceCode.SmartObjects.Services.Management.Tests
{
    public class SmartObjectServiceFunctionsTests
    {
        [Fact]
        public void ServiceFunctions_DescribeTheirMethods_AndListingServiceInstancesRunsUpToTheHostServer()
        {
            var host = new BrokerHost(typeof(SmartObjectServiceFunctionsService));
            host.Describe(new Dictionary<string, string>());
            // Method names are read from the described object's method elements.
            var methods = host.Object("SmartObjectServiceFunctions").Descendants("method").Select(m => (string)m.Attribute("name")).ToList();
            Assert.Contains("GetSmartObjectsForServiceFolders", methods);
            // The described instance points at the host server of this machine: aim it at a port
            // where none listens.
            host.Instance.Descendants("key").Single(k => (string)k.Attribute("name") == "ConnectionString").Value = "Host=127.0.0.1;Port=1;Integrated=True;IsPrimaryLogin=True;Authenticate=True";

            // With the connection string aimed at port 1, listing the instances of a service type
            // is refused.
            var rows = host.Execute("SmartObjectServiceFunctions", "GetServiceInstances", new Dictionary<string, string> { { "ServiceTypeName", "SQL Server Service" } }, "ServiceInstanceName");

            Assert.Null(rows);
            Assert.Contains("refused", host.Messages);
        }

        [Fact]
        public void TheBreadcrumbPathOfAServiceObjectThreeIncludedFoldersDeepFindsItsFolder()
        {
            // Each folder carries the metadata key that marks it for the breadcrumb control, so
            // all three levels count.
            const string Included = "<metadata><service><key name='IncludeForSmartWizardBreadCrumbControl'>true</key></service></metadata>";
            // The tree nests A, B and C, with the object Leave inside C.
            XElement serviceFolders = XElement.Parse("<servicefolder><folders><folder name='A'>" + Included + "<folders><folder name='B'>" + Included +
                "<folders><folder name='C'>" + Included + "<objects><object name='Leave' /></objects></folder></folders></folder></folders></folder></folders></servicefolder>");
            var functions = new SmartObjectServiceFunctions.Execution.SmartObjectServiceFunctions("");
            var table = new DataTable();
            foreach (string column in new[] { "ParentCategory", "ParentCategoryFullPath", "SmartObjectGuid", "SmartObjectName", "SmartObjectDisplayName", "SmartObjectDescription", "SmartObjectValue" })
                table.Columns.Add(column, column == "SmartObjectGuid" ? typeof(System.Guid) : typeof(string));
            // The private _dt table gets these seven columns, with SmartObjectGuid typed as Guid
            // and the rest as strings. The field names must match the class's own fields.
            functions.GetType().GetField("_dt", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(functions, table);
            functions.GetType().GetField("_addedCategories", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(functions, new List<string>());

            string path = functions.getXPathToRoot(serviceFolders.Descendants("object").Single());

            // Run from the servicefolder root, the path must select C, the object's direct parent.
            Assert.Equal("C", (string)serviceFolders.XPathSelectElement(path).Attribute("name"));
        }
    }
}
