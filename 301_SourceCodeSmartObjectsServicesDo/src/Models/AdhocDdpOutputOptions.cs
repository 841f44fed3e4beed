/*
 * Holds a run's output settings: file name, output type, PDF options, an optional tracking flag
 * and a list of PdfStamp entries.
 */
using System.Collections.Generic;

namespace SourceCode.SmartObjects.Services.DocGen.Models
{
    internal class AdhocDdpOutputOptions
    {
        public string outputFilename { get; set; }

        public bool? turnTrackingOn { get; set; }

        public string pdfOptions { get; set; }

        public string outputType { get; set; }

        public IEnumerable<PdfStamp> stamps { get; set; }
    }
}
