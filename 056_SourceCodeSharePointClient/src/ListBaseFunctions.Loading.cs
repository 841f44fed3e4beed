using System.Linq;
using Microsoft.SharePoint.Client;

namespace SourceCode.SharePoint.Client
{
    public partial class ListBaseFunctions
    {
        /// <summary>
        /// Loads the list with its default properties, root folder, fields and content types in
        /// one round trip and returns it.
        /// </summary>
        internal Microsoft.SharePoint.Client.List loadList(Microsoft.SharePoint.Client.List list)
        {
            _context.ClientContext.Load(list);
            _context.ClientContext.Load(list, l => l.RootFolder, l => l.Fields, l => l.ContentTypes);
            _context.ClientContext.ExecuteQuery();

            return list;
        }

        /// <summary>
        /// The basic list query with each list's fields and content types as well.
        /// </summary>
        internal IQueryable<Microsoft.SharePoint.Client.List> getListWithFieldsAndContentTypesQuery(ListCollection lists)
        {
            return getBasicListQuery(lists).Include(l => l.Fields, l => l.ContentTypes);
        }
    }
}
