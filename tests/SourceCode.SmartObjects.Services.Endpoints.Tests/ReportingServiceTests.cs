/*
 * Tests the ReportingService type against an in-process SOAP handler that acts as a report server.
 * The handler reads the single call element in each request body and answers ListChildren,
 * GetReportParameters, ListRenderingExtensions, SetExecutionParameters and Render. Values set
 * through SetExecutionParameters are kept in a dictionary across calls, and Render echoes the
 * format and those values back, so the test can see exactly what the service sent. The test
 * describes an instance from the two service URLs, checks the /Sales/Monthly object, then runs
 * GetCSV and decodes the returned file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using SourceCode.SmartObjects.Services.ReportingService;
using SourceCode.SmartObjects.Services.Tests;
using Xunit;

namespace SourceCode.SmartObjects.Services.Endpoints.Tests
{
    /// <summary>
    /// The reporting service (021) over a report server stand-in on 127.0.0.1 that holds one
    /// report, /Sales/Monthly, with a Year parameter, and renders it as text naming its parameters.
    /// </summary>
    public class ReportingServiceTests
    {
        static readonly XNamespace Rs = "http://schemas.microsoft.com/sqlserver/2005/06/30/reporting/reportingservices";
        static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/";

        static LocalService ReportServer()
        {
            // Created once per server, so values stored by SetExecutionParameters are still there
            // when a later Render on the same server reads them.
            var parameters = new Dictionary<string, string>();
            return new LocalService((request, body) =>
            {
                // Single requires exactly one element inside the SOAP Body; that element's local
                // name is the operation being called.
                var call = XElement.Parse(body).Element(Soap + "Body").Elements().Single();
                XElement answer;
                switch (call.Name.LocalName)
                {
                    case "ListChildren":
                        // Lists one folder and one report; the test then looks up the report's
                        // object by its full path.
                        answer = new XElement(Rs + "CatalogItems",
                            new XElement(Rs + "CatalogItem", new XElement(Rs + "Name", "Sales"), new XElement(Rs + "Path", "/Sales"), new XElement(Rs + "Type", "Folder")),
                            new XElement(Rs + "CatalogItem", new XElement(Rs + "Name", "Monthly"), new XElement(Rs + "Path", "/Sales/Monthly"), new XElement(Rs + "Type", "Report"), new XElement(Rs + "Description", "Monthly sales")));
                        break;
                    case "GetReportParameters":
                        // Region has an empty prompt and PromptUser false, and the test expects
                        // only Year among the object's parameters.
                        answer = new XElement(Rs + "Parameters",
                            new XElement(Rs + "ReportParameter", new XElement(Rs + "Name", "Year"), new XElement(Rs + "Prompt", "Year"), new XElement(Rs + "PromptUser", "true")),
                            new XElement(Rs + "ReportParameter", new XElement(Rs + "Name", "Region"), new XElement(Rs + "Prompt", ""), new XElement(Rs + "PromptUser", "false")));
                        break;
                    case "ListRenderingExtensions":
                        // NULL is not visible, and the test expects GetCSV as the object's only
                        // method.
                        answer = new XElement(Rs + "Extensions",
                            new XElement(Rs + "Extension", new XElement(Rs + "Name", "CSV"), new XElement(Rs + "LocalizedName", "CSV"), new XElement(Rs + "Visible", "true")),
                            new XElement(Rs + "Extension", new XElement(Rs + "Name", "NULL"), new XElement(Rs + "LocalizedName", "Null"), new XElement(Rs + "Visible", "false")));
                        break;
                    case "SetExecutionParameters":
                        // A later value for the same name overwrites the earlier one.
                        foreach (var value in call.Descendants(Rs + "ParameterValue"))
                            parameters[(string)value.Element(Rs + "Name")] = (string)value.Element(Rs + "Value");
                        answer = new XElement(Rs + "executionInfo");
                        break;
                    case "Render":
                        // The text is the format, a colon, then name=value pairs joined by commas.
                        // With only Year set to 2024 and format CSV, this gives CSV:Year=2024.
                        var text = call.Element(Rs + "Format").Value + ":" + string.Join(",", parameters.Select(p => p.Key + "=" + p.Value));
                        answer = new XElement(Rs + "Result", Convert.ToBase64String(Encoding.UTF8.GetBytes(text)));
                        break;
                    default:
                        // An unknown call still gets an empty response element named after the
                        // call.
                        answer = null;
                        break;
                }
                // The response element is the call's local name plus "Response", in the report
                // namespace.
                var envelope = new XElement(Soap + "Envelope", new XElement(Soap + "Body", new XElement(Rs + (call.Name.LocalName + "Response"), answer)));
                return Tuple.Create(200, "text/xml; charset=utf-8", envelope.ToString());
            });
        }

        [Fact]
        public void TheReportingService_DescribesTheServersReports_AndRendersOne()
        {
            using (var server = ReportServer())
            {
                var instance = BrokerHost.Describe(typeof(ReportingService.ReportingService), new Dictionary<string, string>
                {
                    ["Reporting Service 2005 URL"] = server.Url + "ReportService2005.asmx",
                    ["Report Execution Service"] = server.Url + "ReportExecution2005.asmx"
                });
                var report = BrokerHost.Object(instance, "/Sales/Monthly");
                Assert.Equal(new[] { "GetCSV" }, report.Descendants("method").Select(m => (string)m.Attribute("name")));
                Assert.Equal(new[] { "Year" }, report.Descendants("parameter").Select(m => (string)m.Attribute("name")));

                var doc = new XmlDocument();
                var result = BrokerHost.Execute(typeof(ReportingService.ReportingService), instance, "/Sales/Monthly", "GetCSV", doc, new Dictionary<string, string>(),
                    new Dictionary<string, string> { ["Year"] = "2024" });
                Assert.True(result.Status, BrokerHost.Messages(doc));
                // ReportFile holds an XML fragment with a name element and a content element;
                // content is the base64 of the rendered bytes.
                var file = XElement.Parse((string)Assert.Single(BrokerHost.Rows(result))["ReportFile"]);
                Assert.StartsWith("Monthly", (string)file.Element("name"));
                Assert.EndsWith(".csv", (string)file.Element("name"));
                // Decoding the content gives back exactly what Render built, which shows that CSV
                // was the format and that Year=2024 reached SetExecutionParameters before Render.
                Assert.Equal("CSV:Year=2024", Encoding.UTF8.GetString(Convert.FromBase64String((string)file.Element("content"))));
            }
        }
    }
}
