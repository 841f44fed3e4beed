/*
 * Runs a package end to end: a source branch and package metadata are written to a scratch folder,
 * PackageBuilder builds the package, PackageFactory reads it back once the file repository is set
 * up, and the single component is installed. The six actions run in their declared order, and the
 * assertions check the effect of each file action and the order of targets that ProgressCounter
 * recorded.
 */
using System.IO;
using System.Linq;
using SourceCode.Install.Package.Build;
using SourceCode.Install.Package.Components;
using SourceCode.Install.Package.Factories;
using SourceCode.Install.Package.Repositories;
using SourceCode.Install.VariableStore;
using Xunit;

namespace SourceCode.Install.Package.Tests
{
    public class PackageJobTests
    {
        [Fact]
        public void BuiltPackageIsReadBackAndRunsItsActionsInOrder()
        {
            using (var scratch = new Scratch())
            {
                scratch.File("branch/bin/App.dll", "binary");
                scratch.File("branch/bin/App.pdb", "symbols");
                scratch.File("branch/config/app.config", "<configuration><port>80</port></configuration>");
                var metadata = scratch.File("apps/Core.xml", @"<Package name='Core' friendlyName='Core' version='1.0'>
  <Actions>
    <IO.CreateDirectory name='Data folder'>
      <Targets><Target id='data' components='COR' Destination='[INSTALLDIR]/data' /></Targets>
    </IO.CreateDirectory>
    <IO.InstallFolder name='Binaries' source='bin' whiteList='*.dll'>
      <Targets><Target id='bin' components='COR' Destination='[INSTALLDIR]/bin' /></Targets>
    </IO.InstallFolder>
    <InstallFile name='app.config' source='config/app.config'>
      <Targets><Target id='config' components='COR' Destination='[INSTALLDIR]' /></Targets>
    </InstallFile>
    <XmlUpdate name='Port' fileName='[INSTALLDIR]/app.config'>
      <Targets><Target id='port' components='COR' Action='Update' Xpath='/configuration/port' Value='[PORT]' /></Targets>
    </XmlUpdate>
    <Database.UpdateLicensekey name='Licence key'>
      <Targets><Target id='licence' components='COR' ConnectionString='Data Source=127.0.0.1,1;Initial Catalog=K2;Connect Timeout=1' LicenseKey='none' HostName='host' LicenseData='' HostPort='5555' MachineCode='none' /></Targets>
    </Database.UpdateLicensekey>
    <Windows.StartService name='Host server'>
      <Targets><Target id='service' components='COR' Destination='NoSuchService' TimeOut='1' /></Targets>
    </Windows.StartService>
  </Actions>
  <Components><Component id='COR' name='Core' /></Components>
</Package>");
                // The variable store is global; the XmlUpdate target's Value of [PORT] resolves to
                // 8080 when the action runs.
                Store.SetVariable("[PORT]", "8080");

                Assert.True(PackageBuilder.Build(metadata, Path.Combine(scratch.Folder, "branch"), Path.Combine(scratch.Folder, "drop"), Path.Combine(scratch.Folder, "apps")));

                // The repository must be initialised before LoadDirectory reads the built package.
                RepositoryHelper.InitializeFileRepository();
                var package = PackageFactory.LoadDirectory(Path.Combine(scratch.Folder, "apps")).Single();
                var core = package.Components.Single();
                // Execute acts according to ComponentAction, so Install is set first.
                core.ComponentAction = ComponentAction.Install;
                var result = core.Execute();

                foreach (var l in scratch.Logger.LogList) System.Console.WriteLine(l);
                // The job reports false: the licence target points at port 1 with a one-second
                // timeout, and the service target names a service that does not exist.
                Assert.False(result);
                Assert.True(Directory.Exists(Path.Combine(scratch.InstallDir, "data")));
                Assert.Equal("binary", File.ReadAllText(Path.Combine(scratch.InstallDir, "bin", "App.dll")));
                // The whiteList of *.dll copies the dll and leaves the pdb behind.
                Assert.False(File.Exists(Path.Combine(scratch.InstallDir, "bin", "App.pdb")));
                Assert.Contains("<port>8080</port>", File.ReadAllText(Path.Combine(scratch.InstallDir, "app.config")));
                // All six target ids are recorded in declaration order, the last two included.
                Assert.Equal(new[] { "data", "bin", "config", "port", "licence", "service" }, ProgressCounter.InstalledTargets.Select(t => t.ID));
            }
        }
    }
}
