/*
 * Describes the DocGen broker and checks the DdpRun methods together with the properties each one
 * lists under validation. It then checks that executing Read gives null, with a message naming an
 * unsupported method.
 */
using System.Collections.Generic;
using System.Linq;
using SourceCode.SmartObjects.Services.DocGen;
using Xunit;

namespace SourceCode.SmartObjects.Services.CloudTwo.Tests
{
    /// <summary>
    /// The document generation broker (301): it describes its run object, and leaves execution to
    /// the service it describes.
    /// </summary>
    public class DocGenTests
    {
        [Fact]
        public void Describe_GivesTheRunObjectWithItsRequiredInputs_AndExecutionIsNotSupported()
        {
            var host = Instance.Describe(typeof(DocGenService), new Dictionary<string, string> { ["DocGen URL"] = "http://127.0.0.1:9/", ["Api Key"] = "key" }, null);

            var methods = host.Object("DdpRun").Element("methods").Elements("method").ToList();
            // Each entry joins a method name with the comma-separated property names under its
            // validation element, so Create must list only Files, and Read and Resume only Id.
            Assert.Equal(new[] { "Create|Files", "Read|Id", "Resume|Id" },
                methods.Select(m => (string)m.Attribute("name") + "|" + string.Join(",", m.Element("validation").Descendants("property").Select(p => (string)p.Attribute("name")))));

            // A null from Execute together with text in Messages is how the host reports the
            // failure.
            Assert.Null(host.Execute("DdpRun", "Read", new Dictionary<string, string> { ["Id"] = "run-1" }, "Status"));
            Assert.Contains("Specified method is not supported", host.Messages);
        }
    }
}
