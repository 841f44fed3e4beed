/*
 * Checks that the code-generation contracts agree with the ComponentController's lookup
 * dictionary. The contracts are interfaces marked with a ComponentAttribute, and the dictionary is
 * keyed by the component id written as a decimal string. One test loads a process from the shared
 * ObjectModelTests JSON and follows it to the exporter lookup, which stops when it loads its
 * deployment assembly. The other walks every contract type in the assembly and checks each lookup
 * entry against the object model class that entry names.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes;
using SourceCode.WebDesigner.Framework.CodeGen.Workflow;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process;
using Xunit;
using ObjectModelComponent = SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment.ComponentAttribute;

namespace SourceCode.WebDesigner.Framework.Tests
{
    public class CodeGenTests
    {
        [Fact]
        public void ProcessGoesToTheDeploymentHandlerTheCodeGenerationNames()
        {
            using (var controller = new ComponentController())
            {
                var process = controller.LoadFromJson<K2Process>(ObjectModelTests.ProcessJson);
                // The contract is the process's code-generation interface. Its attribute's
                // ComponentId, cast to int and written as a string, is the key into
                // LookupDictionary.
                var contract = typeof(CodeGen.Workflow.Process.K2Process.IK2Process).GetCustomAttribute<ComponentAttribute>();
                var entry = controller.LookupDictionary[((int)contract.ComponentId).ToString()];
                Assert.Equal(contract.DeploymentClass, entry.DeploymentClass);
                Assert.Equal(contract.AuthoringTypes, entry.AuthoringTypes);
                // The handler that writes the workflow definition lives in the K2 process deployment (part 172), which
                // is not in the build: the controller goes as far as loading it.
                var missing = Assert.Throws<FileNotFoundException>(() => controller.GetExporter<object>(process));
                Assert.Contains("SourceCode.WebDesigner.Deployment.K2Process", missing.Message);
            }
        }

        [Fact]
        public void EveryContractHasTheLookupEntryOfItsObjectModelClass()
        {
            // PreLoadAssembly.Invoke runs before the scan, and the contracts are then read from
            // the assembly that declares PreLoadAssembly.
            PreLoadAssembly.Invoke();
            using (var controller = new ComponentController())
            {
                var contracts = typeof(PreLoadAssembly).Assembly.GetTypes()
                    .Select(t => new { t, c = t.GetCustomAttribute<ComponentAttribute>() })
                    .Where(x => x.c != null && (int)x.c.ComponentId > 0).ToList();
                Assert.NotEmpty(contracts);
                foreach (var x in contracts)
                {
                    var entry = controller.LookupDictionary[((int)x.c.ComponentId).ToString()];
                    // Passing true makes Type.GetType throw when ObjectModelClass names no
                    // loadable type, so an entry that points at an unknown class fails the test
                    // here.
                    var type = Type.GetType(entry.ObjectModelClass, true);
                    Assert.Equal((int)x.c.ComponentId, type.GetCustomAttribute<ObjectModelComponent>().ComponentId);
                    // Deployment details are compared only when the contract names a
                    // DeploymentClass and the entry's ComponentName equals the interface name
                    // without its first character, as with IK2Process and K2Process. A null
                    // AuthoringTypes on the contract counts as an empty array.
                    if (x.c.DeploymentClass != null && entry.ComponentName == x.t.Name.Substring(1))
                    {
                        Assert.Equal(x.c.DeploymentClass, entry.DeploymentClass);
                        Assert.Equal(x.c.AuthoringTypes ?? new string[0], entry.AuthoringTypes);
                    }
                }
            }
        }
    }
}
