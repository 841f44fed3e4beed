/*
 * Runs the design helpers against the fake environment host and checks how its single server field
 * is parsed, wrapped in a field part and resolved again. The second test covers a part whose field
 * name is no longer found, and the parsing and validation of a server connection string.
 */
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design.EnvironmentSettings;
using Xunit;

namespace SourceCode.Workflow.Design.Tests
{
    [Collection(EnvironmentHost.Collection)]
    public class EnvironmentTests
    {
        [Fact]
        public void TheEnvironmentsDefaultServerFieldResolvesThroughItsFieldPart()
        {
            // The parsed field splits the Host and Port entries of ServerValue into ServerName and
            // ServerPort.
            var server = Assert.IsType<WorkflowManagementServerField>(DesignHelper.GetSmartObjectEnvironmentFieldServerConnectionString());
            Assert.Equal("wf.example.test", server.ServerName);
            Assert.Equal("5555", server.ServerPort);
            Assert.Equal(EnvironmentHost.ServerValue, DesignHelper.GetSmartObjectServerConnectionString());

            K2Field field = DesignHelper.GetDefaultFieldFromEnvironment(typeof(WorkflowManagementServerField));
            var part = Assert.IsType<ArtifactLibraryFieldPart>(Assert.Single(field.Parts));
            Assert.Equal(EnvironmentHost.ServerField, part.FieldName);
            Assert.Equal(EnvironmentHost.ServerValue, part.DesignTimeValue);
            Assert.Equal(typeof(WorkflowManagementServerField).FullName, part.FieldType);
            // The description is a fixed label, a newline and the design-time value.
            Assert.Equal("Environment field\nValue: " + EnvironmentHost.ServerValue, part.Description);

            // A reloaded part keeps its field name and still yields ServerValue as its FieldValue.
            var loaded = Kprx.Load<ArtifactLibraryFieldPart>(Kprx.Save(part));
            Assert.Equal(EnvironmentHost.ServerField, loaded.FieldName);
            Assert.Equal(EnvironmentHost.ServerValue, loaded.FieldValue);
        }

        [Fact]
        public void AMissingFieldFallsBackToItsTypesDefaultAndAServerFieldRefusesABadConnectionString()
        {
            // A field renamed since the part was made is found again as its type's default field.
            var renamed = new ArtifactLibraryFieldPart(new WorkflowManagementServerField { FieldName = "Old Server", FieldTypeId = "ft1" });
            Assert.Equal(EnvironmentHost.ServerValue, renamed.FieldValue);
            // ft9 matches no field type in the fake environment, so there is no default field to
            // fall back to and the value is empty.
            var unknown = new ArtifactLibraryFieldPart(new WorkflowManagementServerField { FieldName = "Old Server", FieldTypeId = "ft9" });
            Assert.Equal(string.Empty, unknown.FieldValue);

            // Spaces around keys, values and separators are dropped when the value is rebuilt, and
            // port 6000 is read from the padded string.
            var field = new WorkflowManagementServerField { ConnectionString = "Host = wf.example.test ; Port = 6000" };
            Assert.Equal("Host=wf.example.test;Port=6000", field.CreateValueFromCustomProperties());
            Assert.Equal("6000", field.ServerPort);
            Assert.Null(field.OnValidate());
            // A colon inside the host value fails validation, reported against the
            // ConnectionString attribute.
            field.ConnectionString = "Host=wf.example.test:1";
            Assert.Equal("ConnectionString", field.OnValidate().FieldAttributeName);
            Assert.StartsWith("Server name and server port can not contain", field.OnValidate().ValidationMessage);
        }
    }
}
