/*
 * Runs the theming code against a temporary site folder on disk. Site writes the dynamic theme's
 * LESS template and defaults, then points the AppDomain and HttpContext.Current at that folder,
 * and SiteRequest maps virtual paths into it. The dynamic theme test compiles variables through
 * DynamicThemeHelper.HelperInstance and must afterwards clear HttpContext.Current and delete the
 * folder. The other tests need no site; they check the variables' JSON and color parsing.
 */
using System;
using System.Drawing;
using System.IO;
using System.Web;
using System.Web.Hosting;
using SourceCode.Forms.Theming;
using SourceCode.Forms.Theming.Interfaces;
using Xunit;

namespace SourceCode.Forms.Client.Tests
{
    public class ThemingTests
    {
        /// <summary>
        /// A site folder holding the dynamic theme's template, with a request to it current.
        /// </summary>
        private static string Site(string template)
        {
            // A fresh guid in the folder name keeps each run from reading files left by another
            // run.
            string site = Path.Combine(Path.GetTempPath(), "forms-theme-" + Guid.NewGuid().ToString("N"));
            string theme = Path.Combine(site, "Styles", "Themes", "_Dynamic");
            Directory.CreateDirectory(theme);
            File.WriteAllText(Path.Combine(theme, "Variables_Dynamic.less"), template);
            // Defines the three variables that the template and the test refer to, so the
            // template's import of Defaults.less finds them.
            File.WriteAllText(Path.Combine(theme, "Defaults.less"), "@Page-Background-Color: #ffffff;\n@Chart-Title-Text-Color: #000000;\n@Chart-Label-Text-Color: #000000;\n");

            // The .appPath and .appVPath entries make the System.Web hosting code treat the folder
            // as the application root at virtual path /.
            AppDomain.CurrentDomain.SetData(".appPath", site);
            AppDomain.CurrentDomain.SetData(".appVPath", "/");
            HttpContext.Current = new HttpContext(new SiteRequest(site));
            return site;
        }

        /// <summary>
        /// A request to the site, whose virtual paths map into the site folder.
        /// </summary>
        private sealed class SiteRequest : SimpleWorkerRequest
        {
            private readonly string _site;

            public SiteRequest(string site) : base("/", site, "Default.aspx", "", TextWriter.Null) { _site = site; }

            public override string MapPath(string path)
            {
                // Leading ~ and / characters are stripped before joining. For example,
                // ~/Styles/Themes/_Dynamic/Defaults.less maps to
                // site\Styles\Themes\_Dynamic\Defaults.less on Windows.
                return Path.Combine(_site, path.TrimStart('~', '/').Replace('/', Path.DirectorySeparatorChar));
            }
        }

        [Fact]
        public void DynamicThemeCompilesOnlyTheAllowedVariablesIntoItsTemplate()
        {
            string site = Site("@import \"Defaults.less\";\n//[[THEME_VARIABLES]]\n:root {\n  --page-background-color: @Page-Background-Color;\n  --chart-label-text-color: @Chart-Label-Text-Color;\n}\n");
            try
            {
                IDynamicThemeHelper helper = DynamicThemeHelper.HelperInstance;
                // The lower-case page-background-color must match Page-Background-Color,
                // Unknown-Color must be dropped, and the Panel-Background-Color value containing a
                // closing brace must not appear anywhere in the CSS.
                string css = helper.GetDynamicThemeVariablesCSS(
                    "[{\"name\":\"page-background-color\",\"value\":\"#101010\"},{\"name\":\"Chart-Title-Text-Color\",\"value\":\"rgb(1,2,3)\"},"
                    + "{\"name\":\"Unknown-Color\",\"value\":\"red\"},{\"name\":\"Panel-Background-Color\",\"value\":\"red;} body{display:none\"}]");

                Assert.Contains("--page-background-color: #101010;", css);
                // A child variable takes its parent's value when it is not given itself.
                Assert.Contains("--chart-label-text-color: rgb(1,2,3);", css);
                Assert.DoesNotContain("Unknown", css);
                Assert.DoesNotContain("display", css);
                // The theme folder is _Dynamic, so asking with the lower-case name checks that the
                // lookup ignores case.
                Assert.True(helper.IsDynamicTheme("_dynamic"));
            }
            finally
            {
                // Cleared before the folder is removed so that HttpContext.Current no longer
                // refers to the deleted site.
                HttpContext.Current = null;
                Directory.Delete(site, true);
            }
        }

        [Fact]
        public void VariablesListTheirDisplayNamesAndDescriptionsFromTheResources()
        {
            string json = UserDefineableVariables.ToJson();

            Assert.StartsWith("{\"MainVariables\":[{\"Name\":\"UD-Main-Accent-Color\",\"Value\":\"rgb(0,171,240)\",\"DisplayName\":\"Main Accent Color\",\"Description\":\"Hyperlinks, Highlights and Main Buttons\"}", json);
            // The Chart-Series-0 entry has no Description key, so a variable without a description
            // in the resources is written without one.
            Assert.Contains("{\"Name\":\"Chart-Series-0\",\"Value\":\"var(--chart-series-0)\",\"DisplayName\":\"Chart Series 0\"}", json);
        }

        [Fact]
        public void ColorsParseFromHexRgbRgbaAndNames()
        {
            Assert.Equal(Color.FromArgb(255, 0x10, 0x20, 0x30), ColorHelper.ParseColor("#102030"));
            // Surrounding spaces are trimmed, and an alpha of 0.5 becomes 127, since 0.5 × 255 =
            // 127.5 and the fraction is dropped.
            Assert.Equal(Color.FromArgb(127, 136, 193, 26), ColorHelper.ParseColor(" rgba(136, 193, 26, 0.5) "));
            Assert.True(ColorHelper.ParseColor("rgb(10,10,10)").IsDark());
            Assert.True(ColorHelper.ParseColor("rgba(0,0,0,0.2)").IsMostlyTransparent());
            // Color.Red is a named known color, and Color equality also compares that naming, so
            // only the ARGB values are compared here.
            Assert.Equal(Color.Red.ToArgb(), ColorHelper.ParseColor("Red").ToArgb());
            // An rgb without parentheses and an unknown name both throw FormatException.
            Assert.Throws<FormatException>(() => ColorHelper.ParseColor("rgb 1,2,3"));
            Assert.Throws<FormatException>(() => ColorHelper.ParseColor("notacolor"));
        }
    }
}
