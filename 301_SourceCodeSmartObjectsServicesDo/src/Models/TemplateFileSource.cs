/*
 * Source of a template file: a url, a name and a string-to-string header map.
 */
using System.Collections.Generic;

namespace SourceCode.SmartObjects.Services.DocGen.Models
{
    internal class TemplateFileSource
    {
        public Dictionary<string, string> headers { get; set; }

        public string url { get; set; }

        public string name { get; set; }
    }
}
