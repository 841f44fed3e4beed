/*
 * One page of template summaries with its paging figures. Set size and positions are held as
 * strings, not numbers.
 */
using System.Collections.Generic;

namespace SourceCode.SmartObjects.Services.DocuSign.Data.Templates
{
    public class TemplatesInfo
    {
        public List<TemplateSummary> EnvelopeTemplates { get; set; }
        public string ResultSetSize { get; set; }
        public string StartPosition { get; set; }
        public string EndPosition { get; set; }
        public string TotalSetSize { get; set; }

        /// <summary>
        /// Adds only a signing location to the shared Template fields.
        /// </summary>
        public class TemplateSummary : Template
        {
            public string SigningLocation { get; set; }
        }
    }
}
