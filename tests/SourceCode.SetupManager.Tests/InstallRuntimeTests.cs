/*
 * Drives the install runtime end to end against a package folder that the constructor builds. The
 * folder holds a release file naming the components and a package XML with two directory-creating
 * actions, each owned by one component, the second a child of the first. The test loads the
 * folder, marks the parent for install, cascades that state to its children and executes, which
 * must create both folders. ComponentManager and the variable store keep static state, so Dispose
 * clears the component cache and restores the working directory before deleting the folder. A
 * second test checks the component sort order on its own.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SourceCode.Install.Package.Components;
using SourceCode.Install.Powershell;
using SourceCode.Install.Runtime;
using SourceCode.Install.VariableStore;
using SourceCode.Install.Windows.InstallChecking;
using Xunit;

namespace SourceCode.SetupManager.Tests
{
    /// <summary>
    /// The install runtime: Install-Kifx loads a package folder through the component manager and
    /// runs the chosen components through the executor.
    /// </summary>
    public class InstallRuntimeTests : IDisposable
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "kifx-tests-" + Guid.NewGuid().ToString("N"));
        private readonly string _directory = Environment.CurrentDirectory;

        public InstallRuntimeTests()
        {
            Directory.CreateDirectory(_folder);
            // The release lists its components by name, Data and Logs, matching the name
            // attributes of the package's components below.
            File.WriteAllText(Path.Combine(_folder, "Version.json"), "{ 'Releases': [ { 'Name': 'Test', 'DisplayName': 'Test', 'DisplayVersion': '5.0', 'InternalVersion': '5.0.0.0', 'Components': [ 'Data', 'Logs' ] } ] }");
            Init.InstallChecker();
            SourceCode.Install.VersionData.VersionFile = Path.Combine(_folder, "Version.json");
            // Destinations are absolute paths inside the test folder, so the created directories
            // are deleted along with it.
            File.WriteAllText(Path.Combine(_folder, "Core.xml"), @"<Package name='Core' friendlyName='Core' version='1.0'>
  <Actions>
    <IO.CreateDirectory name='Data folder'>
      <Targets><Target id='data' components='DAT' Destination='" + Path.Combine(_folder, "data") + @"' /></Targets>
    </IO.CreateDirectory>
    <IO.CreateDirectory name='Logs folder'>
      <Targets><Target id='logs' components='LOG' Destination='" + Path.Combine(_folder, "logs") + @"' /></Targets>
    </IO.CreateDirectory>
  </Actions>
  <Components><Component id='DAT' name='Data' /><Component id='LOG' name='Logs' parent='DAT' /></Components>
</Package>");
        }

        public void Dispose()
        {
            // Cleared first so that components loaded from this folder don't carry over into the
            // next test.
            ComponentManager.ClearCache();
            Environment.CurrentDirectory = _directory;
            Directory.Delete(_folder, true);
        }

        [Fact]
        public void TheComponentManagerRunsTheChosenComponentWithItsChildren()
        {
            // The Windows Installer's product list (a COM service Mono lacks) is handed to the checker.
            ((InstallChecker)InstallCheckingService.InstallChecker).AllInstalledProducts = new Dictionary<string, string> { { "{0}", "Other product 1.0" } };
            Store.SetVariable("[EXECUTION_TYPE]", "Install");
            // Install-Kifx's console log (a file log is copied to the product's log folder at the end).
            SourceCode.Install.Logging.Log.ReInstantiate(new SourceCode.Install.Logging.ConsoleLogger());

            ComponentManager.LoadComponentsFromDirectory(_folder);
            var data = ComponentManager.GetComponentById("DAT");
            data.ComponentAction = ComponentAction.Install;
            // Only the parent is marked. This call carries its Install state down to LOG, whose
            // parent attribute is DAT.
            ComponentManager.SetChildComponentState(data);
            Executor.Execute();

            // The order matters: the parent DAT comes before its child LOG.
            Assert.Equal(new[] { "DAT", "LOG" }, ComponentManager.InstallPackageComponents.Select(c => c.ID));
            Assert.True(Directory.Exists(Path.Combine(_folder, "data")));
            Assert.True(Directory.Exists(Path.Combine(_folder, "logs")));
        }

        [Fact]
        public void SortingPutsTheHostFirstTheDatabaseNextChildrenAfterTheirParentAndSharedLast()
        {
            var shared = new Component { ID = "SHR", ComponentCategory = ComponentCategory.Shared };
            var child = new Component { ID = "CHD", Parent = "WEB" };
            // Trace: COR and KDB move to the front in that order, and WEB follows. CHD comes right
            // after its parent WEB. SHR is first in the input but goes last because it is Shared.
            var components = new[] { shared, child, new Component { ID = "WEB" }, new Component { ID = "KDB" }, new Component { ID = "COR" } };

            Assert.Equal(new[] { "COR", "KDB", "WEB", "CHD", "SHR" }, ComponentManager.SortComponents(components).Select(c => c.ID));
        }
    }
}
