/*
 * Looks up forms views by string identifiers over a management connection and copies chosen view
 * fields onto category data. LoadItems parses the identifiers as Guids, fetches the matching views
 * in chunks of at most 2000 per server call, and merges the results into one dictionary keyed by
 * view Guid.
 */
using SourceCode.SmartObjects.Services.K2Management.Extensions;
using SourceCode.Forms.Management;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SourceCode.SmartObjects.Services.K2Management.Categories.Client
{
    /// <summary>
    /// Resolves category data for views.
    /// </summary>
    internal class CategoryDataViewResolver : ICategoryDataResolver<ViewInfo, Guid>
    {
        /// <summary>
        /// Gets the SourceCode.Categories.Client.CategoryServer.dataType value supported by this resolver.
        /// </summary>
        public global::SourceCode.Categories.Client.CategoryServer.dataType DataType => global::SourceCode.Categories.Client.CategoryServer.dataType.View;

        /// <summary>
        /// Gets all objects with the specified identifiers.
        /// </summary>
        /// <inheritdoc />
        public Dictionary<Guid, ViewInfo> LoadItems(IEnumerable<string> idsToMatch, BrokerBase brokerBase)
        {
            var views = new Dictionary<Guid, ViewInfo>();
            var viewsSplitted = new Dictionary<Guid, ViewInfo>();
            using (var managementConnection = new K2Connection<FormsManager>(brokerBase))
            {
                // Strings that do not convert to a Guid are silently dropped. The query is lazy,
                // so it is re-run by Count and by every Skip/Take below.
                var guidIdentifiers = idsToMatch.Select(key => key.ConvertToNullableGuid()).Where(key => key.HasValue).Select(key => key.Value);
                var batchSize = 2000;
                var countIdentifiers = guidIdentifiers.Count();
                // A count of zero also takes this single-call path.
                if (countIdentifiers <= batchSize)
                {
                    views = managementConnection.Server.GetViews(guidIdentifiers).Views.ToDictionary(i => i.Guid, i => i);
                }
                else
                {
                    // For example, 4500 ids give 2 full batches and a remainder of 500: calls
                    // cover ids 0–1999, 2000–3999, then 4000–4499. An exact multiple such as 4000
                    // leaves a remainder of 0.
                    var batches = countIdentifiers / batchSize;
                    var remainingBatch = countIdentifiers - (batches * batchSize);
                    for (var batch = 0; batch < batches; batch++)
                    {
                        viewsSplitted = managementConnection.Server.GetViews(guidIdentifiers.Skip(batch * batchSize).Take(batchSize)).Views.ToDictionary(i => i.Guid, i => i);
                        // ToDictionary throws if the same view Guid comes back in two batches, for
                        // example when a duplicate id falls into different chunks.
                        views = views.Concat(viewsSplitted).ToDictionary(x => x.Key, x => x.Value);
                    }
                    viewsSplitted = managementConnection.Server.GetViews(guidIdentifiers.Skip(batches * batchSize).Take(remainingBatch)).Views.ToDictionary(i => i.Guid, i => i);
                    views = views.Concat(viewsSplitted).ToDictionary(x => x.Key, x => x.Value);
                }

                // The connection is disposed when this return leaves the using block.
                return views;
            }
        }

        /// <summary>
        /// Sets the properties of the destination based off the source.
        /// </summary>
        /// <inheritdoc />
        public void SetProperties(ViewInfo source, CategoryData destination)
        {
            // Keeps a reference to the whole ViewInfo alongside the copied name, display name and
            // internal flag.
            destination.ViewInfo = source;
            destination.Name = source.Name;
            destination.DisplayName = source.DisplayName;
            destination.IsInternal = source.IsInternal;
        }
    }
}
