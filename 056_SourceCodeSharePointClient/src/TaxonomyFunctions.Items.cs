using System.Linq;
using Microsoft.SharePoint.Client;

namespace SourceCode.SharePoint.Client
{
    public partial class TaxonomyFunctions
    {
        /// <summary>
        /// The first item of the taxonomy hidden list the query selects, or null when no term
        /// matches.
        /// </summary>
        private ListItem getTermItem(CamlQuery query)
        {
            ListItemCollection items = _taxonomyHiddenList.GetItems(query);
            _context.ClientContext.Load(items);
            _context.ClientContext.ExecuteQuery();

            return items.FirstOrDefault();
        }
    }
}
