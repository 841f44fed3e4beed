/*
 * Tests the PDF converter service through BrokerHost. Page holds the inputs both tests share: the
 * HTML, file name, page size and orientation. The first test decodes the returned file and looks
 * for the heading and total drawn as PDF text. The second adds the inputs for saving through a
 * SmartObject and describes the host with a connection string to port 1, so the save fails at
 * connecting.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml.Linq;
using SourceCode.SmartObjects.Services.Management.Tests;
using SourceCode.SmartObjects.Services.PdfConverter;
using Xunit;

namespace SourceCode.SmartObjects.Services.Cloud.Tests
{
    /// <summary>
    /// The PDF converter service (146) loaded through the service broker: a PDF built from HTML,
    /// and a PDF that is to be saved through a SmartObject.
    /// </summary>
    public class PdfConverterTests
    {
        /// <summary>
        /// Shared between tests. CreatePDFFromHTML copies it before adding keys, so Page itself
        /// never changes.
        /// </summary>
        static readonly Dictionary<string, string> Page = new Dictionary<string, string>
        {
            ["HTML"] = "<html><body><h1>Invoice 42</h1><p>Total due: 1500</p></body></html>",
            ["FileName"] = "invoice",
            ["PageSize"] = "A4",
            ["PageOrientation"] = "Portrait"
        };

        [Fact]
        public void GetPDFFromHTML_ReturnsThePageAsAPdfFile()
        {
            var host = new BrokerHost(typeof(PdfConverterService));
            host.Describe(new Dictionary<string, string>());

            var rows = host.Execute("PDFConverter", "GetPDFFromHTML", Page, "PDFFile");

            Assert.True(rows != null, host.Messages);
            // PDFFile is file XML with a name and Base64 content.
            var file = XElement.Parse((string)Assert.Single(rows)["PDFFile"]);
            // The file name input gets .pdf added.
            Assert.Equal("invoice.pdf", (string)file.Element("name"));
            // ASCII decoding is enough to search the PDF text for its header and text operators.
            string pdf = Encoding.ASCII.GetString(Convert.FromBase64String((string)file.Element("content")));
            Assert.StartsWith("%PDF-", pdf);
            // The text is drawn as literal strings shown with Tj, so it appears uncompressed in
            // the output.
            Assert.Contains("(Invoice 42) Tj", pdf);
            Assert.Contains("(Total due: 1500) Tj", pdf);
        }

        [Fact]
        public void CreatePDFFromHTML_WithoutASmartObjectServer_FailsAtTheConnection()
        {
            var host = new BrokerHost(typeof(PdfConverterService));
            // Port 1 makes the SmartObject server connection fail.
            host.Describe(new Dictionary<string, string> { ["SmartObjectServerConnectionString"] = "Integrated=True;IsPrimaryLogin=True;Authenticate=True;EncryptedPassword=False;Host=127.0.0.1;Port=1" });
            var inputs = new Dictionary<string, string>(Page)
            {
                ["SmartObjectName"] = "Invoice",
                ["AssociationMethod"] = "Save",
                ["SmartObjectFilePropertyName"] = "Document",
                ["KeyPropertyName"] = "ID"
            };

            // No key value comes back when the connection fails.
            Assert.Null(host.Execute("PDFConverter", "CreatePDFFromHTML", inputs, "KeyPropertyValue"));
            Assert.Contains("Could not connect to the SmartObject server.", host.Messages);
        }
    }
}
