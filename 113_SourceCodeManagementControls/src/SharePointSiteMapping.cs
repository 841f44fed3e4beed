using System.Linq;
using SourceCode.ComponentModel;
using SourceCode.ComponentModel.Services;

namespace SourceCode.Management.Controls
{
    /// <summary>
    /// Maps a site named in the package to a site of the target server.
    /// </summary>
    public class SharePointSiteMapping : SharePointItemMapping
    {
        public SharePointSiteMapping(SharePointSiteInfo source)
        {
            this.Source = source;
        }

        public SharePointSiteInfo Source { get; private set; }

        public SharePointSiteInfo Target { get; private set; }

        /// <summary>
        /// Sets the target site. The mapping is OK once the target is found through the query context (or none is
        /// given to look in), Bad when it is not found, and needs action while there is no target.
        /// </summary>
        public void SetTarget(SharePointSiteInfo target, IQueryContext context)
        {
            Target = target;
            if (target == null)
                Status = SharePointItemMappingStatus.ActionRequired;
            else if (context == null || context.FindItems(QueryItemOptions.Create(target.Reference)).Result.Any())
                Status = SharePointItemMappingStatus.OK;
            else
                Status = SharePointItemMappingStatus.Bad;
            NotifyPropertyChanged("Target");
        }
    }
}
