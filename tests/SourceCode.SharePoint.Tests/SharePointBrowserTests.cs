using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Xml.Linq;
using SourceCode.Workflow.SharePoint.Common;
using Xunit;

namespace SourceCode.SharePoint.Tests
{
    /// <summary>
    /// The SharePoint client library's Browser, as 029's SharePoint browser calls it to list a site's
    /// lists, through the site's K2SPLists web service on a local stand-in.
    /// </summary>
    public class SharePointBrowserTests
    {
        private static readonly XNamespace Ns = "http://SourceCode.SharePoint.WebServices/";

        [Fact]
        public void TheBrowser_ListsTheGenericListsOfTheSite_WithTheirFolders()
        {
            var calls = new List<XElement>();
            using (var site = SharePointDeploymentTasksTests.Site(calls, name =>
                "<GetListsResult><K2SPList><Title>Leave</Title><Folders><K2SPFolder><Name>2026</Name></K2SPFolder></Folders></K2SPList></GetListsResult>"))
            {
                var list = new Browser(site.Url) { CredCache = new CredentialCache() }.GetLists().Single();

                Assert.Equal("Leave", list.Title);
                Assert.Equal("2026", list.Folders.Single().Name);
            }

            var call = calls.Single();
            Assert.Equal("GetLists", call.Name.LocalName);
            Assert.Equal("/sites/hr/_vti_bin/K2SPLists.asmx", (string)call.Attribute("path"));
            Assert.Equal(new[] { "Generic" }, call.Element(Ns + "baseTypes").Elements().Select(e => e.Value));
        }
    }
}
