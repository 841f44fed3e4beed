/*
 * Builds a reference event that calls the two-string overload of Path.Combine, with one argument
 * from a process data field and one literal, and checks both the configuration it writes for the
 * build and the XML it saves. The event types come from the assembly bound to the references
 * alias, so the short names here are the aliased ones.
 */
extern alias references;
using System.IO;
using System.Linq;
using System.Reflection;
using SourceCode.Workflow.Authoring;
using Xunit;
using ExecutableMemberCall = references::SourceCode.Workflow.Design.References.Event.ExecutableMemberCall;
using ParameterMapping = references::SourceCode.Workflow.Design.References.Event.ParameterMapping;
using ReferenceEventItem = references::SourceCode.Workflow.Design.References.Event.ReferenceEventItem;

namespace SourceCode.Workflow.Design.Tests
{
    [Collection(EnvironmentHost.Collection)]
    public class ReferenceEventTests
    {
        [Fact]
        public void AReferenceEventWritesItsCallsAsXmlPartsIntoTheBuildConfiguration()
        {
            var item = new ReferenceEventItem();
            // The overload is looked up by its parameter types because Path.Combine has several
            // overloads, and GetMethod by name alone would be ambiguous.
            MethodInfo combine = typeof(Path).GetMethod("Combine", new[] { typeof(string), typeof(string) });
            var call = new ExecutableMemberCall(item, combine) { Reference = "mscorlib", ReferencePath = typeof(Path).Assembly.Location };
            item.ExecutableMemberCalls.Add(call);
            call.ParameterMappings.Add(new ParameterMapping { Parameter = combine.GetParameters()[0], MapTo = new K2Field(new DataFieldPart("Process", "Folder", DataTypes.String)) });
            call.ParameterMappings.Add(new ParameterMapping { Parameter = combine.GetParameters()[1], MapTo = new K2Field(new ValueTypePart("a.txt")) });

            ((IExtenderConfigProvider)item).PrepareConfigurationForBuild();

            K2FieldPart[] parts = item.Extender.Configuration["_ExecutableMemberCalls"].Parts.Cast<K2FieldPart>().ToArray();
            // The calls are split into literal text parts with the two mapped parameter fields
            // between them, so each field keeps its own part: text, field, text, field, text.
            Assert.Equal(new[] { typeof(ValueTypePart), typeof(K2Field), typeof(ValueTypePart), typeof(K2Field), typeof(ValueTypePart) }, parts.Select(p => p.GetType()));
            Assert.StartsWith("<_ExecutableMemberCalls><_ExecutableMethodCall _IsCtor=\"False\" _CopyLocal=\"False\" _Reference=\"mscorlib\" _ReferencePath=\"" + typeof(Path).Assembly.Location + "\"", parts[0].Text);
            Assert.Equal("</_PropertyMappings></_ExecutableMethodCall></_ExecutableMemberCalls>", parts[4].Text);
            // The mapped data field travels as its resolver data inside the parameter mappings.
            Assert.Contains("Process,Folder,None", parts[1].Text);
            Assert.Contains("Type=\"ValueType\"", parts[1].Text);
            // The build also writes the SmartObject server connection string, taken from the fake
            // environment's server field.
            Assert.Equal(EnvironmentHost.ServerValue, item.Extender.Configuration["SmartObjectServerConnectionString"].DesignTimeValue);
        }

        [Fact]
        public void ACallMadeFromAMethodSavesTheTypeThatDeclaresIt()
        {
            var item = new ReferenceEventItem();
            MethodInfo combine = typeof(Path).GetMethod("Combine", new[] { typeof(string), typeof(string) });
            item.ExecutableMemberCalls.Add(new ExecutableMemberCall(item, combine) { Reference = "mscorlib" });

            // The type name is what a reload resolves the method item from.
            Assert.Contains("<_Type>System.IO.Path</_Type>", Kprx.Save(item));
        }
    }
}
