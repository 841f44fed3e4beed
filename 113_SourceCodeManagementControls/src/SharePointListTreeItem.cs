using System;
using System.ComponentModel;
using System.Linq;
using SourceCode.ComponentModel;
using SourceCode.ComponentModel.Services;
using SourceCode.Deployment.Management;

namespace SourceCode.Management.Controls
{
    /// <summary>
    /// Tree node for one source list, holding the service instance mapping's list mapping; a change of its
    /// target or status is reported to the tree model.
    /// </summary>
    public class SharePointListTreeItem : SharePointItemsBaseTreeItem
    {
        private readonly IServiceProvider _serviceProvider;

        public SharePointListTreeItem(SharePointListInfo listInfo, SharePointListMapping mapping, IServiceProvider serviceProvider)
            : base(listInfo)
        {
            _serviceProvider = serviceProvider;
            Mapping = mapping ?? new SharePointListMapping(listInfo);
            Mapping.PropertyChanged += Mapping_PropertyChanged;
        }

        public SharePointListMapping Mapping { get; private set; }

        private void Mapping_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Target" || e.PropertyName == "Status")
                Model?.OnMappingStatusChanged(this);
        }

        /// <summary>
        /// Maps the list to the list of the same name (ignoring case) in its site's target site; with auto-map
        /// off, no target site or no such list, the target is cleared.
        /// </summary>
        public void AutoMapList(bool autoMap)
        {
            var targetSite = (Parent as SharePointSiteTreeItem)?.Mapping?.Target;
            var context = _serviceProvider.GetService<IQueryContext>();
            if (!autoMap || targetSite == null || context == null)
            {
                Mapping.SetTarget(null, null, null, null);
                return;
            }

            var source = (SharePointListInfo)InfoItem;
            var serverReferenceName = "urn:SourceCode/SharePoint/Items" + "?" + targetSite.Server.Name;
            var typeRef = new TypeRef("*", new FormalNamespace(serverReferenceName, targetSite.Name).ToString(), new TypeRef(source.IsDocumentLibrary ? "DocLib" : "List", "urn:SourceCode/SharePoint"));
            var match = context.FindItems(QueryItemOptions.CreateInclude(typeRef, QueryItemOptionFlags.IncludeMembership | QueryItemOptionFlags.IncludeSubTypes | QueryItemOptionFlags.IncludeTypeFriendlyNames)).Result
                .OfType<TypeRef>().FirstOrDefault(x => x.Name.Equals(source.Name, StringComparison.OrdinalIgnoreCase));
            if (match == null)
            {
                Mapping.SetTarget(null, null, null, null);
                return;
            }

            var connection = _serviceProvider.GetService<IHostServerConnectionService>()?.BaseAPIConnection;
            Mapping.SetTarget(new SharePointListInfo(match, targetSite) { IsDocumentLibrary = source.IsDocumentLibrary }, context, _serviceProvider.GetService<PackageDeploymentManager>(), connection);
        }
    }
}
