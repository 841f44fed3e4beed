// Stand-in for SharePoint Server's managed metadata (see the project file): only the members the
// SharePoint web services call.
using System;
using System.Collections.Generic;

namespace Microsoft.SharePoint.Taxonomy
{
    /// <summary>
    /// The terms a multi-valued managed metadata field holds, written "label|guid;label|guid".
    /// </summary>
    public class TaxonomyFieldValueCollection : List<TaxonomyFieldValue>
    {
        private readonly SPField _field;

        public TaxonomyFieldValueCollection(SPField field)
        {
            _field = field;
        }

        public void PopulateFromLabelGuidPairs(string pairs)
        {
            Clear();
            foreach (string pair in pairs.Split(new char[] { TaxonomyField.TaxonomyMultipleTermDelimiter }, StringSplitOptions.RemoveEmptyEntries))
            {
                TaxonomyFieldValue value = new TaxonomyFieldValue(_field);
                value.PopulateFromLabelGuidPair(pair);
                Add(value);
            }
        }

        public override string ToString()
        {
            return string.Join(TaxonomyField.TaxonomyMultipleTermDelimiter.ToString(), ConvertAll(v => v.ToString()).ToArray());
        }
    }
}
