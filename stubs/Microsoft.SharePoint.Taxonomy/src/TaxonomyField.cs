// Stand-in for SharePoint Server's managed metadata (see the project file): only the members the
// SharePoint web services call.
using System.Collections.Generic;

namespace Microsoft.SharePoint.Taxonomy
{
    /// <summary>
    /// A managed metadata field: it stores its terms in an item as a term value, or a collection of
    /// them, and writes them as "label|guid" pairs joined by ';'.
    /// </summary>
    public class TaxonomyField : SPField
    {
        public const char TaxonomyGuidLabelDelimiter = '|';
        public const char TaxonomyMultipleTermDelimiter = ';';

        public TaxonomyField(string displayName)
            : base(displayName, SPFieldType.Invalid, false)
        {
        }

        public void SetFieldValue(SPListItem item, Term term)
        {
            TaxonomyFieldValue value = new TaxonomyFieldValue(this);
            value.PopulateFromLabelGuidPair(term.Name + TaxonomyGuidLabelDelimiter + term.Id);
            item[Id] = value;
        }

        public void SetFieldValue(SPListItem item, TaxonomyFieldValue value)
        {
            item[Id] = value;
        }

        public void SetFieldValue(SPListItem item, ICollection<Term> terms)
        {
            TaxonomyFieldValueCollection values = new TaxonomyFieldValueCollection(this);
            foreach (Term term in terms)
            {
                TaxonomyFieldValue value = new TaxonomyFieldValue(this);
                value.PopulateFromLabelGuidPair(term.Name + TaxonomyGuidLabelDelimiter + term.Id);
                values.Add(value);
            }
            item[Id] = values;
        }

        public string GetValidatedString(object value)
        {
            return value == null ? string.Empty : value.ToString();
        }
    }
}
