/*
 * Tests the package deployment cmdlets and their helpers with no server running: each test
 * instance gets its own temporary folder, deleted on dispose, and connection strings point at a
 * loopback port that was free a moment before. Deploying then logs the failed connection to a file
 * beside the package, creating a package throws and writes no file, a package definition XML
 * becomes item options, and a model holding list setting items is refused.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Xml.Linq;
using SourceCode.ComponentModel;
using Xunit;

namespace SourceCode.Deployment.PowerShell.Tests
{
    /// <summary>
    /// The deployment cmdlets as PowerShell runs them, through the stand-in's Invoke: they stop where they
    /// reach the host server, which no test here runs; and the package definition and package rules they
    /// rest on.
    /// </summary>
    public class DeploymentCmdletTests : IDisposable
    {
        /// <summary>
        /// The Guid in N form makes the folder unique to each test instance.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "deployment-tools-" + Guid.NewGuid().ToString("N"));

        public DeploymentCmdletTests()
        {
            Directory.CreateDirectory(_folder);
        }

        public void Dispose()
        {
            // The recursive delete also removes any log files the cmdlets wrote.
            Directory.Delete(_folder, true);
        }

        /// <summary>
        /// A connection string to a port of this machine that nothing listens on.
        /// </summary>
        private static string ClosedServer()
        {
            // Port 0 lets the system pick a free port; stopping the listener leaves that port with
            // nothing listening.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return $"Host=127.0.0.1;Port={port};Integrated=True;IsPrimaryLogin=True";
        }

        [Fact]
        public void DeployPackageLogsTheFailedConnectionBesideThePackage()
        {
            var package = Path.Combine(_folder, "Sales.kspx");

            // Sales.kspx is never created; the cmdlet fails at the connection and returns no
            // output.
            var output = new DeployPackage { FileName = package, ConnectionString = ClosedServer() }.Invoke();

            Assert.Empty(output);
            // Exactly one log must exist in the package's folder, named from the package's base
            // name and ending in _1.log.
            var log = Directory.GetFiles(_folder, "Sales_*_1.log").Single();
            Assert.StartsWith("Failed to establish a connection.", File.ReadAllText(log));
        }

        [Fact]
        public void NewPackageStopsAtTheServerConnection()
        {
            var cmdlet = new CreatePackage { FileName = Path.Combine(_folder, "Sales.kspx"), ConnectionString = ClosedServer() };

            // Assert.Throws matches the exact type, so the cmdlet throws a plain Exception.
            var refused = Assert.Throws<Exception>(() => cmdlet.Invoke());
            Assert.StartsWith("Failed to establish a connection.", refused.Message);
            // A failed connection leaves no package file.
            Assert.False(File.Exists(cmdlet.FileName));
        }
    
        [Fact]
        public void APackageDefinitionIncludesWithDependenciesUnlessToldAndAlwaysLeavesSmartObjectDataOut()
        {
            XNamespace ns = "http://schemas.k2.com/Package";
            var definition = Path.Combine(_folder, "Sales.xml");
            // The root c holds a package p with validate set, two includes (incs) naming an item
            // by n and ns, and one exclude (exs) naming a type by n and ns and its base by btn and
            // btns.
            new XElement(ns + "c", new XElement(ns + "p", new XAttribute("validate", "true"),
                new XElement(ns + "incs", new XAttribute("n", "Orders"), new XAttribute("ns", "urn:SourceCode/SmartObjects/SmartObject")),
                new XElement(ns + "incs", new XAttribute("n", "Approve"), new XAttribute("ns", "urn:SourceCode/Workflow"), new XAttribute("includeDependencies", "false")),
                new XElement(ns + "exs", new XAttribute("n", "Form"), new XAttribute("ns", "urn:SourceCode/SmartForms"), new XAttribute("btn", "Object"), new XAttribute("btns", "urn:SourceCode")))).Save(definition);

            var options = new PackageManager().CreatePackageItemOptions(definition);

            Assert.True(options.ValidatePackage);
            // IncludeParentCategories is true although the definition does not set it.
            Assert.True(options.IncludeParentCategories);
            Assert.Equal(new[] { "Orders", "Approve" }, options.Items.Select(i => i.Item1.Name));
            // Without an includeDependencies attribute an item includes its dependencies; false
            // turns that off.
            Assert.Equal(PackageItemMode.IncludeDependencies, options.Items[0].Item2);
            Assert.Equal(PackageItemMode.DoNotIncludeDependencies, options.Items[1].Item2);
            // SmartObjectData is always excluded first, ahead of the types the definition names.
            Assert.Equal(new[] { "SmartObjectData", "Form" }, options.ExcludedBaseTypes.Select(t => t.Name));
            Assert.Equal("Object", ((TypeRef)options.ExcludedBaseTypes[1]).BaseType.Name);

            File.WriteAllText(definition, "<c xmlns='http://schemas.k2.com/Package'><p validate='yes' /></c>");
            // The validate attribute is read as a boolean, so 'yes' throws FormatException.
            Assert.Throws<FormatException>(() => new PackageManager().CreatePackageItemOptions(definition));
        }

        [Fact]
        public void APackageHoldingSharePointListSettingsIsRefused()
        {
            var model = Model.Create("Sales");
            model.Members.Add(new ComplexType("Orders", "urn:SourceCode/SmartObjects/SmartObject", new TypeRef("SmartObject", "urn:SourceCode/SmartObjects")));
            // A model with only a SmartObject passes the check without throwing.
            DeployPacakgeLogic.CheckSpPackage(Reload(model));

            model.Members.Add(new ComplexType("Tasks", "urn:SourceCode/SharePoint/Lists", new TypeRef("ListSetting", "urn:SourceCode/SharePoint")));
            // A single item whose base is the list setting type makes the check throw "items
            // found".
            Assert.Equal("items found", Assert.Throws<Exception>(() => DeployPacakgeLogic.CheckSpPackage(Reload(model))).Message);
        }

        /// <summary>
        /// The package file of a model, read back as a deployment session reads it.
        /// </summary>
        private static Model Reload(Model model)
        {
            using (var stream = new MemoryStream())
            {
                model.Save(stream);
                // The stream is rewound so Load reads from the start of what Save wrote.
                stream.Position = 0;
                return Model.Load(stream, null);
            }
        }
    }
}
