/*
 * Generates remoting assemblies from hand-built component metadata and checks the compiled output.
 * Each test first sets the CoreAssemblies registry value to the folder of the assembly that
 * defines ServiceItem, and then builds a component with one module. The output goes to a temp
 * folder named after a fresh component Guid, so runs never share a file. The first test loads the
 * result and reflects over its ServiceItem subclass. The second test only requires that a
 * whole-structure mapping between a custom function and its inner function compiles.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.Win32;
using SourceCode.ServiceObjectModel.Core.CodeGenerator;
using SourceCode.ServiceObjectModel.Core.Metadata;
using SourceCode.ServiceObjectModel.Core.Remoting.Interfaces;
using SourceCode.ServiceObjectModel.Server.Runtime.Attributes;
using Xunit;

namespace SourceCode.ServiceObjectModel.Tests
{
    /// <summary>
    /// The server generates, for each registered component, the remoting assembly whose service items it publishes
    /// (RemoteHostService.StartRemoteService), compiled against SourceCode.ServiceObjectModel.Core.dll.
    /// </summary>
    [Collection("ServiceObjectModel")]
    public class GeneratorJobTests
    {
        [Fact]
        public void ServerRemotingAssemblyPublishesTheModuleWithItsBackendMethod()
        {
            // Called before the configuration key is opened for writing, and SetValue on that key
            // would fail if the key were absent.
            TestSettings.Ensure();
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(Core.Configuration.Registry.SoftwareKey() + @"SourceCode\connect\configuration", true))
                key.SetValue("CoreAssemblies", Path.GetDirectoryName(typeof(ServiceItem).Assembly.Location));

            ComponentInformation component = new ComponentInformation();
            component.GeneratorInformation.Name = "Orders";
            component.GeneratorInformation.Namespace = "Connect";
            component.GeneratorInformation.Guid = Guid.NewGuid();
            ReflectedModule module = new ReflectedModule();
            module.GeneratorInformation.Name = "SalesOrder";
            // The friendly name becomes the generated method name, and the backend name goes into
            // the method's attribute.
            ReflectedFunction function = new ReflectedFunction { Name = "BAPI_SALESORDER_GETDETAIL", FriendlyName = "GetDetail" };
            // One In and one Out parameter, so the test can check that the second generated
            // parameter is out.
            function.Parameters.Add(new ReflectedParameter { Name = "SALESDOCUMENT", FriendlyName = "SalesDocument", Datatype = 130, Length = 10, Direction = Direction.In });
            function.Parameters.Add(new ReflectedParameter { Name = "STATUS", FriendlyName = "Status", Datatype = 130, Length = 1, Direction = Direction.Out });
            module.ReflectedFunctions.Add(function);
            component.ReflectedModules.Add(module);
            string file = Path.Combine(TestSettings.Folder, "Temp", component.GeneratorInformation.Guid.ToString(), "Orders.dll");

            // The returned string holds the generator's errors, and it is shown only when the file
            // is missing.
            string errors = new Generator(ProjectType.CSharp).GenerateService(true, component, file, false);

            Assert.True(File.Exists(file), errors);
            // Exactly one generated type must derive directly from ServiceItem, or Single throws.
            Type item = Assembly.LoadFrom(file).GetTypes().Single(t => t.BaseType == typeof(ServiceItem));
            MethodInfo method = item.GetMethod("GetDetail");
            Assert.Equal("BAPI_SALESORDER_GETDETAIL", ((ServiceObjectModelMethod)method.GetCustomAttributes(typeof(ServiceObjectModelMethod), false)[0]).Name);
            // Index 1 is the Status parameter, declared with Direction.Out.
            Assert.True(method.GetParameters()[1].IsOut);
        }

        [Fact]
        public void WholeParameterMappingIntoAnInnerOutStructureCompiles()
        {
            TestSettings.Ensure();
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(Core.Configuration.Registry.SoftwareKey() + @"SourceCode\connect\configuration", true))
                key.SetValue("CoreAssemblies", Path.GetDirectoryName(typeof(ServiceItem).Assembly.Location));

            ComponentInformation component = new ComponentInformation();
            component.GeneratorInformation.Name = "Partners";
            component.GeneratorInformation.Namespace = "Connect";
            component.GeneratorInformation.Guid = Guid.NewGuid();
            ReflectedModule module = new ReflectedModule();
            module.GeneratorInformation.Name = "Address";
            // A one-field structure that both functions use through StructureIdentifier.
            ReflectedStructure address = new ReflectedStructure { Name = "BAPIADDR", FriendlyName = "PostalAddress" };
            address.Fields.Add(new ReflectedParameter { Name = "CITY", FriendlyName = "City", Datatype = 130, Length = 40 });
            module.Structures.Add(address);
            CustomFunction copy = new CustomFunction { Name = "COPY", FriendlyName = "Copy" };
            // The custom function's Source parameter is an In structure of type BAPIADDR.
            copy.Parameters.Add(new ReflectedParameter { Name = "SOURCE", FriendlyName = "Source", TypeDeclarer = Types.Structure, StructureIdentifier = "BAPIADDR", Direction = Direction.In });
            ReflectedFunction read = new ReflectedFunction { Name = "BAPI_ADDRESS_GETDETAIL", FriendlyName = "Read" };
            // The inner function returns the same structure as its Target out parameter.
            read.Parameters.Add(new ReflectedParameter { Name = "ADDRESS", FriendlyName = "Target", TypeDeclarer = Types.Structure, StructureIdentifier = "BAPIADDR", Direction = Direction.Out });
            copy.ReflectedFunctions.Add(read);
            // Maps the whole Source parameter onto the whole Target parameter, naming no fields,
            // which is the case this test compiles.
            Mapping mapping = new Mapping();
            mapping.FromFunction.FunctionName = "Copy";
            mapping.FromFunction.ParameterName = "Source";
            mapping.ToFunction.FunctionName = "Read";
            mapping.ToFunction.ParameterName = "Target";
            copy.Mappings.Add(mapping);
            module.CustomFunctions.Add(copy);
            component.ReflectedModules.Add(module);
            string file = Path.Combine(TestSettings.Folder, "Temp", component.GeneratorInformation.Guid.ToString(), "Partners.dll");

            string errors = new Generator(ProjectType.CSharp).GenerateService(true, component, file, false);

            // Only compilation is checked; any errors are shown if it fails.
            Assert.True(File.Exists(file), errors);
        }
    }
}
