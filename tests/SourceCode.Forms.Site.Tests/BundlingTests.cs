using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Web.Optimization;
using Microsoft.Ajax.Utilities;
using SourceCode.Forms.AppFramework;
using SourceCode.Forms.AppFramework.IO;
using SourceCode.Forms.Controls.Web.Shared;
using SourceCode.Forms.Utilities;
using SourceCode.Web.Less;
using Xunit;

namespace SourceCode.Forms.Site.Tests
{
    public class BundlingTests : IDisposable
    {
        private readonly string _root = Path.Combine(Path.GetTempPath(), "h6-site-" + Guid.NewGuid().ToString("N"));
        private readonly Func<string, string> _mapVirtualPath = DirectoryHelper.MapVirtualPath;

        public BundlingTests()
        {
            Directory.CreateDirectory(_root);
            DirectoryHelper.MapVirtualPath = path => Path.Combine(_root, path.TrimStart('~', '/').Replace('/', Path.DirectorySeparatorChar));
        }

        public void Dispose()
        {
            DirectoryHelper.MapVirtualPath = _mapVirtualPath;
            Directory.Delete(_root, true);
        }

        /// <summary>
        /// A script bundle of two files becomes one static file under Content/Bundles/Js, the files joined in order
        /// with the bundle's token, beside its version file; the bundle's URL then names the static file and its version.
        /// </summary>
        [Fact]
        public void ScriptBundleIsWrittenAsOneFileWithItsVersion()
        {
            Directory.CreateDirectory(Path.Combine(_root, "Scripts"));
            File.WriteAllText(Path.Combine(_root, "Scripts", "a.js"), "var a = 1");
            File.WriteAllText(Path.Combine(_root, "Scripts", "b.js"), "var b = 2;");
            var bundle = new JsBundle("~/Bundles/Js/H6Test", new CodeSettings());
            bundle.Include("~/Scripts/a.js");
            bundle.Include("~/Scripts/b.js");
            BundleTable.Bundles.Add(bundle);
            try
            {
                var versions = BundlingFileGenerator.Instance.GetGenerationAssemblyVersionsForBundle(typeof(BundlingFileGenerator).Assembly);
                BundlingFileGenerator.Instance.GenerateStaticBundleFiles(new Dictionary<string, List<StaticBundleFileVersionInfo>> { { bundle.Path, versions } });

                string bundleFolder = Path.Combine(_root, "Content", "Bundles", "Js");
                Assert.Equal("var a = 1;\r\nvar b = 2;", File.ReadAllText(Path.Combine(bundleFolder, "H6Test.js")));
                var stored = StaticBundleFileVersionInfo.GenerateVersionInfoItemFromCsv(File.ReadAllLines(Path.Combine(bundleFolder, "H6Test.bdl")).Single());
                Assert.True(stored.IsAssembly);
                Assert.Equal("SourceCode.Forms", stored.FilePath);
                Assert.StartsWith("~/Content/Bundles/Js/H6Test.js?_gv=", ControlUtils.Instance.ControlJsBundles[bundle.Path]);
            }
            finally
            {
                BundleTable.Bundles.Remove(bundle);
            }
        }

        /// <summary>
        /// A changed LESS sheet is compiled to CSS beside it, with the designer variables file the compile declares
        /// for every folder imported through its variable.
        /// </summary>
        [Fact]
        public void ChangedLessSheetIsCompiledWithTheDesignerVariables()
        {
            File.WriteAllText(Path.Combine(_root, "Designer_Variables.less"), "@accent: #123456;");
            string styles = Path.Combine(_root, "Styles");
            Directory.CreateDirectory(styles);
            File.WriteAllText(Path.Combine(styles, "site.less"), "@import \"@{SourceCode-Designer-Variables-File}\";\n.title { color: @accent; }");

            var strategy = new LessCompileStrategy { IncludeExtensions = new List<string> { ".less" } };
            var results = strategy.ProcessChanges(new[] { new FileSystemEventArgs(WatcherChangeTypes.Changed, styles, "site.less") }).ToList();

            Assert.Equal(Path.Combine(styles, "site.css"), results.Single().CompiledFiles.Single());
            Assert.Contains(".title { color: #123456; }", File.ReadAllText(Path.Combine(styles, "site.css")));
        }

        /// <summary>
        /// A bundle's version list read back from a five-field row of an older version file (no hash field)
        /// still gives its composite version hash.
        /// </summary>
        [Fact]
        public void VersionHashOfAFiveFieldRowIsComputed()
        {
            var stored = StaticBundleFileVersionInfo.GenerateVersionInfoItemFromCsv("Scripts/a.js,False,20240101-000000,20240101-000000,10");

            StaticBundleFileVersionInfo.GetVersionHashCode(new List<StaticBundleFileVersionInfo> { stored });
        }
    }
}
