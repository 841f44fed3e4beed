/*
 * Tests InternalSettings on two levels. A sub web reads the root web's value for a key until an
 * update gives the sub web its own value. After that each web reads its own value, and asking for
 * an unknown key throws.
 */
using Microsoft.SharePoint;
using SourceCode.SharePoint;
using Xunit;

namespace SourceCode.SharePoint.Server.Tests
{
    public class InternalSettingsTests
    {
        [Fact]
        public void ASubWebReadsTheRootSettingUntilAnUpdateGivesItItsOwn()
        {
            SPSite site = new SPSite("http://settingslevels.test/");
            K2SPContext root = new K2SPContext { Site = site, Web = site.RootWeb };
            InternalSettings rootSettings = new InternalSettings(root);
            // Initialize is called on each web's settings before any read or write.
            rootSettings.Initialize();
            rootSettings.AddSetting("General", "Server", "k2-root");
            SPWeb sub = site.RootWeb.Webs.Add("team", "Team", "", 1033, "STS#0", false, false);
            InternalSettings subSettings = new InternalSettings(new K2SPContext { Site = site, Web = sub });
            subSettings.Initialize();

            Assert.Equal("k2-root", subSettings.GetValue("General", "Server"));
            // The update is stored for the sub web alone. The root keeps "k2-root", as the next
            // assertions show.
            subSettings.UpdateSetting("General", "Server", "k2-team");

            Assert.Equal("k2-team", subSettings.GetValue("General", "Server"));
            Assert.Equal("k2-root", rootSettings.GetValue("General", "Server"));
            // A key that was never added throws rather than returning null or an empty value.
            Assert.ThrowsAny<System.Exception>(() => subSettings.GetValue("General", "Missing"));
        }
    }
}
