/*
 * Mutable holder for an XML string, an XSLT name, a stylesheet reference and a string-to-string
 * parameter map.
 */
using System.Collections.Generic;

namespace SourceCode.Forms.Utilities
{
    internal sealed class XsltRequest
    {
        public string Xml { get; set; }

        public string XsltName { get; set; }

        public string StylesheetReference { get; set; }

        public Dictionary<string,string> Parameters { get; set; }
    }
}
