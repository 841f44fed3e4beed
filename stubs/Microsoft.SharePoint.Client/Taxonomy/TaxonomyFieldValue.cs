// Stand-in for SharePoint's client object model (see Microsoft.SharePoint.Client.csproj).

namespace Microsoft.SharePoint.Client.Taxonomy
{
    public class TaxonomyFieldValue : ClientValue
    {
        public string Label { get; set; }
        public string TermGuid { get; set; }
        public int WssId { get; set; }
    }
}
