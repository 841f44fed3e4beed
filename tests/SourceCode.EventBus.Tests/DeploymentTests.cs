/*
 * Tests writing a deployment package to disk. The constructor makes a fresh temp folder for each
 * test, and Dispose clears the MSBuild extensions variable and deletes that folder. The test fakes
 * the registry install folder, the binaries and the targets file that the package build reads. It
 * then connects a Deployment client to the fake host server and checks the project file, the
 * resources file and the copied binaries.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Resources;
using SourceCode.Clients.Tests;
using SourceCode.EventBus.ClientAPI;
using Xunit;

namespace SourceCode.EventBus.Tests
{
    public class DeploymentTests : IDisposable
    {
        /// <summary>
        /// The Guid gives every test instance a folder of its own.
        /// </summary>
        private readonly string _root = Path.Combine(Path.GetTempPath(), "eventbus-deploy-" + Guid.NewGuid().ToString("N"));

        public DeploymentTests()
        {
            Directory.CreateDirectory(_root);
        }

        public void Dispose()
        {
            // Cleared so that later tests in the process do not import from a deleted folder.
            Environment.SetEnvironmentVariable("MSBuildExtensionsPath", null);
            Directory.Delete(_root, true);
        }

        [Fact]
        public void ADeploymentPackageCarriesTheCustomEventsOfTheServer()
        {
            // The install folder comes from the registry; under Mono the machine hive lives where
            // MONO_REGISTRY_PATH points, here in the test's own folder.
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(_root, "registry"));
            string installDir = Path.Combine(_root, "install");
            Directory.CreateDirectory(installDir);
            // The package build reads the install folder from the InstallDir value of this key.
            using (var key = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(@"SOFTWARE\SourceCode\BelbeRa\BelbeRa Core"))
                key.SetValue("InstallDir", installDir);
            // The code names its files Windows-style (bin\...), which here is one file name.
            foreach (string dll in new[] { "SourceCode.EventBus.Deployment.dll", "SourceCode.EventBus.Utils.dll", "SourceCode.DeploymentTasks.dll", "SourceCode.EventBus.Authoring.dll", "SourceCode.EventBus.ClientAPI.dll", "SourceCode.HostClientAPI.dll" })
                File.WriteAllText(Path.Combine(installDir, "bin\\" + dll), "");

            // The package imports the deployment targets that the installer puts under the MSBuild
            // extensions folder; here that folder is the test's own.
            string extensions = Path.Combine(_root, "msbuild");
            Directory.CreateDirectory(extensions);
            // An empty Project element is enough for the import to succeed. Outside Windows the
            // backslashed path is again a single file name.
            File.WriteAllText(Path.Combine(extensions, @"SourceCode\v3.5\ProjectDeployment.targets"), "<Project xmlns=\"http://schemas.microsoft.com/developer/msbuild/2003\" />");
            Environment.SetEnvironmentVariable("MSBuildExtensionsPath", extensions);

            // The server answers with the ids the client sent, so the resources can be checked
            // against 4,7.
            Deployment deployment = FakeHostServer.Connect<Deployment>((m, a) => "<customevents ids=\"" + string.Join(",", (List<int>)a[0]) + "\" />", out FakeHostServer server);
            string packageDir = Path.Combine(_root, "package");
            Directory.CreateDirectory(packageDir);

            // The connection string contains a semicolon, and the checks below show how it is
            // written.
            bool saved = deployment.CreateDeploymentPackage("Host=localhost;Port=5555", new List<int> { 4, 7 }, packageDir);

            Assert.True(saved);
            Assert.Equal("GetCustomEventsWithMappings", server.Last.Method);
            string project = File.ReadAllText(Path.Combine(packageDir, "CustomEventsPackage.msbuild"));
            Assert.Contains("<SourceCode.EventBus.Deployment.DeployCustomEventTask TaskGuid=", project);
            // In the field value the semicolon is written escaped as %3B.
            Assert.Contains("Field Name=\"EventBusServerConnectionString\" Value=\"Host=localhost%3BPort=5555\"", project);
            Assert.Contains("<SmartObjectConnectionStringProperty>$Field=EventBusServerConnectionString</SmartObjectConnectionStringProperty>", project);
            string eventData = null;
            // The resource whose key ends with CustomEventData holds the server's answer
            // unchanged.
            using (ResourceReader reader = new ResourceReader(Path.Combine(packageDir, "CustomEventsPackage.resources")))
                foreach (DictionaryEntry entry in reader)
                    if (((string)entry.Key).EndsWith("CustomEventData"))
                        eventData = (string)entry.Value;
            Assert.Equal("<customevents ids=\"4,7\" />", eventData);
            // Six files are copied into Bin, one for each dll written above.
            Assert.Equal(6, Directory.GetFiles(Path.Combine(packageDir, "Bin")).Length);
        }
    }
}
