/*
 * Checks that plugin settings are read from a configuration file. The constructor writes each test
 * its own temporary file, and Dispose deletes it. The file declares a plugins section and a
 * fieldCategories section and lists two plugins from this test assembly. The tests read plugins by
 * name and create instances through them. They also check that sections absent from the file come
 * back empty, and that a licensed plugin type is never constructed without a license.
 */
using System;
using System.IO;
using SourceCode.Configuration;
using Xunit;

namespace SourceCode.Framework.Tests
{
    public class ConfigurationTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so this random name gives every test its own
        /// file.
        /// </summary>
        private readonly string _file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".config");

        public ConfigurationTests()
        {
            // Each plugin's assembly attribute points at this test assembly's path, so the plugin
            // types defined here can be loaded from it.
            string assembly = typeof(ConfigurationTests).Assembly.Location;
            File.WriteAllText(_file,
@"<?xml version=""1.0"" encoding=""utf-8""?>
<configuration>
  <configSections>
    <section name=""plugins"" type=""SourceCode.Configuration.PluginsSection, SourceCode.Framework"" />
    <section name=""fieldCategories"" type=""SourceCode.Configuration.FieldCategoriesSection, SourceCode.Framework"" />
  </configSections>
  <plugins>
    <plugin name=""Sample"" text=""Sample Plugin"" type=""SourceCode.Framework.Tests.SamplePlugin"" assembly=""" + assembly + @""" />
    <plugin name=""Licensed"" text=""Licensed Plugin"" type=""SourceCode.Framework.Tests.LicensedPlugin"" assembly=""" + assembly + @""" />
  </plugins>
</configuration>");
        }

        public void Dispose()
        {
            File.Delete(_file);
        }

        [Fact]
        public void PluginsAreReadFromTheConfigurationFile()
        {
            SourceCode.Configuration.Configuration configuration = ConfigurationManager.OpenConfiguration(_file);

            Assert.Equal(2, configuration.Plugins.Count);
            PluginElement plugin = configuration.Plugins["Sample"];
            Assert.Equal("Sample Plugin", plugin.Text);
            Assert.Equal(typeof(SamplePlugin), plugin.GetReflectedType());
            Assert.IsType<SamplePlugin>(plugin.CreateInstance());
        }

        [Fact]
        public void AMissingSectionIsCreatedEmpty()
        {
            SourceCode.Configuration.Configuration configuration = ConfigurationManager.OpenConfiguration(_file);

            // fieldCategories is declared but has no element, and wizards is not declared at all;
            // both still read as empty collections.
            Assert.Equal(0, configuration.FieldCategories.Count);
            Assert.Equal(0, configuration.Wizards.Count);
        }

        [Fact]
        public void ALicensedPluginIsNotCreatedWithoutALicense()
        {
            PluginElement plugin = ConfigurationManager.OpenConfiguration(_file).Plugins["Licensed"];

            Assert.ThrowsAny<Exception>(() => plugin.CreateInstance());
            // The static counter is raised only by the constructor, so zero shows no instance was
            // built before the exception.
            Assert.Equal(0, LicensedPlugin.Created);
        }
    }
}
