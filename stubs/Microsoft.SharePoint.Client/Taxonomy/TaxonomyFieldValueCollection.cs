// Stand-in for SharePoint's client object model (see Microsoft.SharePoint.Client.csproj).

namespace Microsoft.SharePoint.Client.Taxonomy
{
    /// <summary>Managed metadata values as one "WssId;#Label|TermGuid;#..." string, for the field given.</summary>
    public class TaxonomyFieldValueCollection : ClientValue
    {
        internal TaxonomyFieldValueCollection() { }
        public TaxonomyFieldValueCollection(ClientRuntimeContext context, string fieldValue, Field creatingField) { FieldValue = fieldValue; }
        public string FieldValue { get; set; }
    }
}
