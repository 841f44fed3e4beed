/*
 * Describes one template file in a run by id and a TemplateFileSource, with an optional page
 * range, a bookmark, a label and processing flags. Every page number and flag is nullable, so each
 * one can stay unset.
 */
using System.Collections.Generic;

namespace SourceCode.SmartObjects.Services.DocGen.Models
{
    internal class TemplateFile
    {
        public string id { get; set; }

        public int? firstPage { get; set; }

        public int? lastPage { get; set; }

        public string bookmark { get; set; }

        public string label { get; set; }

        public bool? skipProcessing { get; set; }

        public bool? keepWordFormulas { get; set; }

        public bool? removeInvalidCharacters { get; set; }

        public bool? mergeWithPrevious { get; set; }

        public string wordBreakType { get; set; }

        /// <summary>
        /// Extra files tied to this template, each given by a file id and a range name.
        /// </summary>
        public IEnumerable<AssociatedTemplateFile> associatedFiles { get; set; }

        public TemplateFileSource source { get; set; }
    }
}
