/*
 * Tests K2Application.K2AppsInstalled. It looks in the site's AppCatalog folder for an .app file
 * named in AppNames and compares that file's AppVersion property with K2Application.AppVersion.
 * The result is one of four install states.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Microsoft.SharePoint;
using SourceCode.SharePoint2013.Common;
using Xunit;

namespace SourceCode.SharePoint.Server.Tests
{
    public class K2ApplicationTests
    {
        [Fact]
        public void TheAppCatalogFileVersionDecidesWhetherTheAppIsToBeInstalled()
        {
            SPSite site = new SPSite("http://catalog.test/");
            SPFolder catalog = site.RootWeb.Folders.Add("AppCatalog");
            // A file that is not an app package sits in the catalog to show it is ignored.
            catalog.Files.Add("Readme.txt", new byte[0], null, true);
            catalog.Files.Add("K2.app", new byte[0], new Hashtable { { "AppVersion", "4.1.0.0" } }, true);
            // AppNames and AppVersion are static, so each is set before the call that depends on
            // it. "k2" matches K2.app, so the name match ignores case.
            K2Application.AppNames = new List<string> { "Other", "k2" };

            K2Application.AppVersion = new Version(4, 2, 0, 0);
            // The catalog has 4.1 and the expected version is 4.2, so the installed app is older.
            // Lowering the expected version to 4.1 and then 4.0 gives Same and then Newer.
            Assert.Equal(InstallState.OlderInstalled, K2Application.K2AppsInstalled(null, site));
            K2Application.AppVersion = new Version(4, 1, 0, 0);
            Assert.Equal(InstallState.SameInstalled, K2Application.K2AppsInstalled(null, site));
            K2Application.AppVersion = new Version(4, 0, 0, 0);
            Assert.Equal(InstallState.NewerInstalled, K2Application.K2AppsInstalled(null, site));
            K2Application.AppNames = new List<string> { "Other" };
            // With no listed name matching a catalog file, the state is NotInstalled whatever the
            // version.
            Assert.Equal(InstallState.NotInstalled, K2Application.K2AppsInstalled(null, site));
        }
    }
}
