/*
 * Runs three installer cmdlets directly through Invoke. Each test gets a fresh temporary folder,
 * which the constructor also makes the working directory and Dispose removes. One cmdlet executes
 * a named action against a target, and one only serializes the action to package XML. The third
 * writes a mod file, which is then loaded back to filter a package's actions and targets.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using SourceCode.Install.Package;
using SourceCode.Install.Package.Actions;
using SourceCode.Install.Package.Targets;
using SourceCode.Install.Powershell;
using Xunit;

namespace SourceCode.SetupManager.Tests
{
    /// <summary>
    /// The installer's PowerShell cmdlets, run through their own processing steps.
    /// </summary>
    public class CmdletTests : IDisposable
    {
        /// <summary>
        /// Unique per test, because xUnit builds a new class instance for every test, so tests
        /// never share files.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "setup-tests-" + Guid.NewGuid().ToString("N"));
        private readonly string _directory = Environment.CurrentDirectory;

        public CmdletTests()
        {
            Directory.CreateDirectory(_folder);
            Environment.CurrentDirectory = _folder;
        }

        public void Dispose()
        {
            // The working directory is restored before the delete, so the folder is no longer in
            // use when it is removed.
            Environment.CurrentDirectory = _directory;
            Directory.Delete(_folder, true);
        }

        [Fact]
        public void InvokeK2ActionRunsTheNamedActionOnItsTarget()
        {
            string created = Path.Combine(_folder, "Bin");
            // Cmdlet.Invoke is lazy, so enumerating it with ToList is what runs the cmdlet's
            // processing.
            new InvokeK2Action { ActionName = "CreateDirectory", Parameters = new Hashtable { { "Destination", created } } }.Invoke().Cast<object>().ToList();

            Assert.True(Directory.Exists(created));
        }

        [Fact]
        public void GetK2ActionWritesTheActionAsPackageXml()
        {
            // With OutputXml set, the cmdlet yields a single string: the action's XML element,
            // with the Destination token left unexpanded.
            var xml = (string)new GetK2Action { ActionName = "CreateDirectory", Parameters = new Hashtable { { "Destination", "[INSTALLDIR]Bin" } }, OutputXml = true }.Invoke().Cast<object>().Single();

            Assert.StartsWith("<CreateDirectory", xml);
            Assert.Contains("[INSTALLDIR]Bin", xml);
            Assert.Throws<ArgumentException>(() => GetK2Action.GetAction("NoSuchAction", null));
        }

        [Fact]
        public void NewInstallModSavesAModThatNarrowsAPackage()
        {
            string file = Path.Combine(_folder, "Mods", "NoWeb.xml");
            // The blacklist drops every CreateDirectory action. The pipe-separated whitelist keeps
            // only targets whose destination lies under one of the two folders, so the E: target
            // is removed.
            new NewInstallMod { Name = "NoWeb", ActionTypeBlackList = "CreateDirectory", TargetDestinationWhiteList = @"C:\K2|D:\K2", OutputFile = file }.Invoke().Cast<object>().ToList();
            var package = new InstallPackage();
            var kept = new SetInstallVariable();
            kept.Targets.Add(new Target("inside", @"C:\K2\Bin"));
            kept.Targets.Add(new Target("outside", @"E:\Other"));
            package.Actions.Add(new CreateDirectory());
            package.Actions.Add(kept);

            InstallMod.Load(file).ApplyToPackage(package);

            Assert.Same(kept, package.Actions.Single());
            Assert.Equal("inside", kept.Targets.Single().ID);
        }
    }
}
