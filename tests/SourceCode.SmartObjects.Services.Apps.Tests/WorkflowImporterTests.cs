/*
 * Tests the workflow importer broker's ConversionHelper object through BrokerHost. File wraps text
 * as the file XML the broker takes, a name plus Base64 UTF-8 content. Output reverses this on the
 * single returned row to give the output file's name and decoded text. Host sets only a log file
 * path under the temp folder, and its marshalling fakes answer null to every call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Newtonsoft.Json.Linq;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.Security.UserRoleManager.Tests;
using SourceCode.SmartObjects.Services.Management.Tests;
using SourceCode.SmartObjects.Services.WorkflowImporter;
using Xunit;

namespace SourceCode.SmartObjects.Services.Apps.Tests
{
    /// <summary>
    /// The workflow importer broker (373) loaded through the service broker: the conversion helper
    /// reads the workflow definition file a test gives.
    /// </summary>
    public class WorkflowImporterTests
    {
        static string File(string name, string text)
        {
            // The name is inserted as raw text, and the tests pass plain names.
            return "<file><name>" + name + "</name><content>" + Convert.ToBase64String(Encoding.UTF8.GetBytes(text)) + "</content></file>";
        }

        static BrokerHost Host()
        {
            var host = new BrokerHost(typeof(WorkflowImportService),
                Fake<IServiceMarshalling>.Create((name, args) => null), Fake<IServerMarshaling>.Create((name, args) => null));
            host.Describe(new Dictionary<string, string> { ["Log File Path"] = Path.Combine(Path.GetTempPath(), "WorkflowImporterTests") });
            return host;
        }

        static string Output(BrokerHost host, List<Dictionary<string, object>> rows, out string name)
        {
            // If Execute returned null, the assertion reports the host's messages.
            Assert.True(rows != null, host.Messages);
            // Single fails unless the call returned exactly one row.
            var file = XElement.Parse((string)Assert.Single(rows)["OutputFile"]);
            name = (string)file.Element("name");
            return Encoding.UTF8.GetString(Convert.FromBase64String((string)file.Element("content")));
        }

        [Fact]
        public void ConvertToJson_ReadsTheWorkflowDefinition_AndExpandsTheXmlItCarriesAsText()
        {
            var host = Host();
            // The names are sorted because the test does not rely on the order in which they are
            // described.
            Assert.Equal(new[] { "ConversionHelper", "ExpressionBuilder" },
                host.Instance.Element("serviceobject").Element("objects").Elements("object").Select(o => (string)o.Attribute("name")).OrderBy(n => n));
            // Escape turns the inner XML into entity text, so the Action element holds text rather
            // than child elements.
            string definition = "<Workflow Name=\"Leave Request\"><Actions><Action Type=\"Approve\">"
                + System.Security.SecurityElement.Escape("<Config><Approver>Manager</Approver></Config>") + "</Action></Actions></Workflow>";

            string name;
            var json = JObject.Parse(Output(host, host.Execute("ConversionHelper", "ConvertToJson", new Dictionary<string, string> { ["InputFile"] = File("leave.xml", definition) }, "OutputFile"), out name));

            // The output name is the input name with .json added.
            Assert.Equal("leave.xml.json", name);
            // Attributes become properties prefixed with "@".
            Assert.Equal("Leave Request", (string)json["Workflow"]["@Name"]);
            Assert.Equal("Approve", (string)json["Workflow"]["Actions"]["Action"]["@Type"]);
            // The escaped text inside Action was parsed as XML and expanded into nested JSON under
            // Config.
            Assert.Equal("Manager", (string)json["Workflow"]["Actions"]["Action"]["Config"]["Approver"]);
        }

        [Fact]
        public void GenerateSchema_DescribesJson_AndConvertToJsonRefusesIt()
        {
            var host = Host();
            // The same JSON input is used for both calls below.
            var input = new Dictionary<string, string> { ["InputFile"] = File("leave.json", "{\"name\":\"Leave\",\"steps\":[{\"days\":2}]}") };

            string name;
            var schema = JObject.Parse(Output(host, host.Execute("ConversionHelper", "GenerateSchema", input, "OutputFile"), out name));
            // The schema file is named GeneratedSchema.json whatever the input name is.
            Assert.Equal("GeneratedSchema.json", name);
            Assert.Equal("object", (string)schema["type"]);
            // Both top-level properties of the sample are listed as required, in document order.
            Assert.Equal(new[] { "name", "steps" }, schema["required"].Select(r => (string)r));

            // ConvertToJson accepts only XML, so the JSON input gives no rows and a message saying
            // so.
            Assert.Null(host.Execute("ConversionHelper", "ConvertToJson", input, "OutputFile"));
            Assert.Contains("The provided file data is not a valid XML format.", host.Messages);
        }
    }
}
