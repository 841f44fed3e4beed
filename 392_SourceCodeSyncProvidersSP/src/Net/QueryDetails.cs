/*
 * Pairs a SharePoint change query with the collection of changes it returned.
 */
using Microsoft.SharePoint.Client;

namespace SourceCode.Sync.Providers.SP.Net
{
    internal class QueryDetails
    {
        internal ChangeQuery ChangeQuery { get; set; }

        internal ChangeCollection SiteChanges { get; set; }
    }
}
