using System;
using System.Collections.Generic;
using System.Linq;
using SourceCode.ComponentModel;
using SourceCode.ComponentModel.Services;
using SourceCode.Deployment.Management;
using SourceCode.Hosting.Client.BaseAPI;

namespace SourceCode.Management.Controls
{
    /// <summary>
    /// Maps a list named in the package to a list of the target site, and keeps how the two lists differ.
    /// </summary>
    public class SharePointListMapping : SharePointItemMapping
    {
        public SharePointListMapping(SharePointListInfo source)
        {
            this.Source = source;
        }

        public SharePointListInfo Source { get; private set; }

        public SharePointListInfo Target { get; private set; }

        /// <summary>
        /// The fields of the source list that the last checked target lacks.
        /// </summary>
        public List<ServiceObjectDifference> Differences { get; private set; }

        /// <summary>
        /// Sets the target list: no target needs action; otherwise the lists are compared, OK when the target holds
        /// every field of the source and Bad when it does not.
        /// </summary>
        public void SetTarget(SharePointListInfo target, IQueryContext context, PackageDeploymentManager packageManager, BaseAPIConnection connection)
        {
            Target = target;
            if (target == null)
            {
                Differences = null;
                Status = SharePointItemMappingStatus.ActionRequired;
            }
            else
            {
                Status = CheckTarget(Source, target, context, packageManager, connection) ? SharePointItemMappingStatus.OK : SharePointItemMappingStatus.Bad;
            }
            NotifyPropertyChanged("Target");
        }

        /// <summary>
        /// Compares the fields of two lists through the query context and keeps the differences. Returns whether
        /// the target can take the source's place. Throws MissingSharePointItemException when the source list's
        /// fields are not found.
        /// </summary>
        public bool CheckTarget(SharePointListInfo source, SharePointListInfo target, IQueryContext context, PackageDeploymentManager packageManager, BaseAPIConnection connection)
        {
            if (source == null) throw new ArgumentNullException(nameof(source));
            if (target == null) throw new ArgumentNullException(nameof(target));
            if (context == null) throw new ArgumentNullException(nameof(context));

            var sourceFields = GetFields(source, context);
            if (sourceFields.Count == 0)
                throw new MissingSharePointItemException();
            var targetFields = new HashSet<string>(GetFields(target, context).Select(x => x.Name), StringComparer.OrdinalIgnoreCase);

            Differences = sourceFields.Where(x => !targetFields.Contains(x.Name))
                .Select(x => new ServiceObjectDifference(ServiceObjectDifference.Source.Target, new ServiceObjectDisplayInfo { Name = x.DisplayName ?? x.Name, Type = "Field" }, ServiceObjectDifference.Difference.PropertyMissing))
                .ToList();
            return Differences.Count == 0;
        }

        private static List<TypeRef> GetFields(SharePointListInfo list, IQueryContext context)
        {
            var fieldNamespace = new FormalNamespace(FormalNamespace.Parse(list.Reference.Namespace), list.Name).ToString();
            var fieldType = new TypeRef("*", fieldNamespace, new TypeRef("Field", "urn:SourceCode/SharePoint"));
            return context.FindItems(QueryItemOptions.Create(fieldType)).Result.OfType<TypeRef>().ToList();
        }
    }
}
