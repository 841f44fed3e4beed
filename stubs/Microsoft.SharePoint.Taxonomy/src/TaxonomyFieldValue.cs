// Stand-in for SharePoint Server's managed metadata (see the project file): only the members the
// SharePoint web services call.
using System;

namespace Microsoft.SharePoint.Taxonomy
{
    /// <summary>
    /// The term a managed metadata field holds, written "label|guid".
    /// </summary>
    public class TaxonomyFieldValue
    {
        public TaxonomyFieldValue(SPField field)
        {
        }

        public string Label { get; set; }

        public string TermGuid { get; set; }

        public void PopulateFromLabelGuidPair(string pair)
        {
            int bar = pair.IndexOf(TaxonomyField.TaxonomyGuidLabelDelimiter);
            Label = bar < 0 ? string.Empty : pair.Substring(0, bar);
            TermGuid = pair.Substring(bar + 1);
        }

        public override string ToString()
        {
            return string.IsNullOrEmpty(TermGuid) ? string.Empty : Label + TaxonomyField.TaxonomyGuidLabelDelimiter + TermGuid;
        }
    }
}
