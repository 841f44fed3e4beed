/*
 * Checks how a SmartObjectDefinition built from the HR Employee schema reports problems and
 * survives a trip through its XML. Employee parses a service instance assembled from the schema
 * pieces of ServiceRegistrationTests and turns its Employee service object into a definition.
 * BuildFindings runs Build, which must throw, and returns the findings the exception carries. The
 * tests compare those findings with what Validate reports, and compare definitions written with
 * ToXml and read back with Create.
 */
using System.Linq;
using SourceCode.Framework;
using Xunit;

namespace SourceCode.SmartObjects.Authoring.Tests
{
    public class DefinitionRulesTests
    {
        private static SmartObjectDefinition Employee()
        {
            ServiceInstance instance = ServiceInstance.Create(
                "<serviceinstance name=\"HRLive\" guid=\"" + ServiceRegistrationTests.InstanceGuid + "\">" + ServiceRegistrationTests.Meta("HR Live") +
                "<serviceobject><objects>" +
                ServiceRegistrationTests.EmployeeObject + "</objects></serviceobject></serviceinstance>");
            // The indexer picks the service object by the name attribute given in EmployeeObject.
            return SmartObjectDefinition.Create(instance.ServiceObjects["Employee"]);
        }

        private static SmartObjectDefinitionExceptionData[] BuildFindings(SmartObjectDefinition definition)
        {
            var e = Assert.Throws<SmartObjectDefinitionException>(() => definition.Build());
            // DefinitionData is cast to the finding type so a test can read each finding's Type
            // and ObjectName.
            return e.DefinitionData.Cast<SmartObjectDefinitionExceptionData>().ToArray();
        }

        [Fact]
        public void BuildFindsErrorsAndWarningsAndValidateKeepsTheirKind()
        {
            SmartObjectDefinition unused = Employee();
            // Notes appears in no method's input or return; Build still throws for that lone
            // warning, and the finding names the property.
            unused.Properties.Add(new SmartPropertyDefinition { Name = "Notes" });
            var finding = Assert.Single(BuildFindings(unused));
            Assert.Equal(SmartObjectDefinitionExceptionType.Warning, finding.Type);
            Assert.Equal("Notes", finding.ObjectName);
            Assert.True(Assert.Single(((IValidationContainer)unused).Validate().Cast<ValidationError>()).IsWarning);

            // A definition with only a name and no properties or methods yields exactly one
            // finding, this time an error, which Validate reports as not a warning.
            var empty = new SmartObjectDefinition { Name = "Order_2" };
            finding = Assert.Single(BuildFindings(empty));
            Assert.Equal(SmartObjectDefinitionExceptionType.Error, finding.Type);
            Assert.False(Assert.Single(((IValidationContainer)empty).Validate().Cast<ValidationError>()).IsWarning);
        }

        [Fact]
        public void DefinitionXmlReadsBackToTheSameDefinition()
        {
            SmartObjectDefinition definition = Employee();
            string xml = definition.ToXml();

            SmartObjectDefinition read = SmartObjectDefinition.Create(xml);
            // Build must succeed on the read definition, so the XML alone carries enough to pass
            // the same rules.
            read.Build();

            Assert.Equal(definition.Guid, read.Guid);
            // A definition read from XML counts as published rather than made locally.
            Assert.Equal(xml.Replace("createdfromlocal=\"true\"", "createdfromlocal=\"false\""), read.ToXml());
        }

        [Fact]
        public void ALookupWithoutDisplayPropertiesReadsBack()
        {
            SmartObjectDefinition definition = Employee();
            // The lookup points at a method already in the collection, and reading back must
            // resolve it by name without adding a second GetList.
            definition.Lookup.Method = definition.Methods["GetList"];

            SmartObjectDefinition read = SmartObjectDefinition.Create(definition.ToXml());

            Assert.Equal("GetList", read.Lookup.Method.Name);
            Assert.Equal(new[] { "Load", "GetList" }, read.Methods.Cast<SmartMethodDefinition>().Select(m => m.Name));
        }
    }
}
