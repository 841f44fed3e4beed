/*
 * Builds a lookup from category-assignment records to response objects filled in with details of
 * the item each record points to. The constructor groups the incoming records by data type, then
 * runs one resolver per type. Each resolver turns the records' Data strings into ids, fetches the
 * matching items from the server in a batch over a broker connection, and copies the name, display
 * name and item onto a converted response. Records with blank Data, records whose item is not
 * found, and records whose item is flagged internal never reach CategoryDataDictionary. Each
 * resolver decides its own id type, lookup call and internal rule.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SourceCode.Categories.Client;
using SourceCode.Designer.Client;
using SourceCode.EnvironmentSettings.Client;
using SourceCode.Forms.Management;
using SourceCode.SmartObjects.Management;
using SourceCode.SmartObjects.Services.K2Management.Categories.Client;
using SourceCode.SmartObjects.Services.K2Management.Extensions;
using SourceCode.WebDesigner.Management;
using CategoryData = SourceCode.Categories.Client.CategoryData;

namespace SourceCode.SmartObjects.Services.K2Management.Categories.Client
{
    internal class CategoryDataCreator
    {
        /// <summary>
        /// Result map filled by AddCategoryDataItems, keyed by the original record; it holds only
        /// records that resolved to a non-internal item.
        /// </summary>
        private readonly Dictionary<CategoryData, Response.CategoryData> _categoryDataDictionary = new Dictionary<CategoryData, Response.CategoryData>();
        /// <summary>
        /// The empty initializer is replaced in the constructor before any resolver runs, so
        /// GetMatchingCategoryDataObjects always reads the grouped input.
        /// </summary>
        private readonly Dictionary<CategoryServer.dataType, IEnumerable<SourceCode.Categories.Client.CategoryData>> _categoryDataGroups = new Dictionary<CategoryServer.dataType, IEnumerable<SourceCode.Categories.Client.CategoryData>>();

        internal Dictionary<CategoryData, Response.CategoryData> CategoryDataDictionary
        {
            get { return _categoryDataDictionary; }
        }

        internal CategoryDataCreator(IEnumerable<CategoryData> categoryDataCollection, BrokerBase brokerBase)
        {
            // Grouping must happen first because every AddCategoryDataItems call reads its records
            // from this map; GroupBy places each record in exactly one bucket, chosen by its
            // DataType.
            _categoryDataGroups = categoryDataCollection
                .GroupBy(categoryData => categoryData.DataType)
                .ToDictionary(i => i.Key, i => (IEnumerable<CategoryData>)i);

            // Each call handles only the bucket for its resolver's DataType, and a record that is
            // already stored is skipped, so each record is converted at most once.
            AddCategoryDataItems(new CategoryDataWizardStepResolver(), brokerBase);
            AddCategoryDataItems(new CategoryDataFormResolver(), brokerBase);
            AddCategoryDataItems(new CategoryDataSmartObjectResolver(), brokerBase);
            AddCategoryDataItems(new CategoryDataThinClientProcessResolver(), brokerBase);
            AddCategoryDataItems(new CategoryDataHTML5ProcessResolver(), brokerBase);
            AddCategoryDataItems(new CategoryDataViewResolver(), brokerBase);
        }

        /// <summary>
        /// Copies the category id and the raw Data string, and keeps DataType both as text and as
        /// the enum value; name, display name and the item reference are left for the resolver's
        /// SetProperties.
        /// </summary>
        private static Response.CategoryData Convert(CategoryData value)
        {
            return new Response.CategoryData()
            {
                CategoryId = value.Category.Id,
                Data = value.Data,
                DataType = value.DataType.ToString(),
                CategoryDataType = value.DataType
            };
        }

        /// <summary>
        /// Generic over the item type and its id type so that one matching routine serves every
        /// resolver: ids go out as strings, come back typed, and are turned back into strings for
        /// matching.
        /// </summary>
        private void AddCategoryDataItems<T, TId>(ICategoryDataResolver<T, TId> resolver, BrokerBase brokerBase) where T : class
        {
            if (resolver == null)
            {
                throw new ArgumentNullException("resolver");
            }

            IDictionary<string, IEnumerable<CategoryData>> matchingCategoryDataObjects = GetMatchingCategoryDataObjects(resolver.DataType);

            // Loaded keys are rendered with ToString and compared ignoring case, so a Guid key
            // printed in lower case such as "ab12..." still matches a Data value stored as
            // "AB12...".
            Dictionary<string, T> sourceObjectsDictionary = resolver
                .LoadItems(matchingCategoryDataObjects.Keys, brokerBase)
                .ToDictionary(i => i.Key.ToString(), i => i.Value, StringComparer.OrdinalIgnoreCase);

            foreach (KeyValuePair<string, IEnumerable<CategoryData>> pair in matchingCategoryDataObjects)
            {
                T obj;
                // A record whose id was not returned, or was returned with a null item, is dropped
                // without error.
                bool found = sourceObjectsDictionary.TryGetValue(pair.Key, out obj);
                if (found && obj != null)
                {
                    foreach (CategoryData categoryData in pair.Value)
                    {
                        // All records that share one Data value receive the same loaded item, each
                        // converted into its own response.
                        if (!_categoryDataDictionary.ContainsKey(categoryData))
                        {
                            Response.CategoryData response = Convert(categoryData);
                            resolver.SetProperties(obj, response);
                            if (!response.IsInternal)
                            {
                                _categoryDataDictionary[categoryData] = response;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns this type's records keyed by Data, each key listing every record that carries
        /// that string; blank or whitespace Data is discarded. Grouping uses the exact string, so
        /// two records with Data "42" produce one key "42" that lists both.
        /// </summary>
        private IDictionary<string, IEnumerable<CategoryData>> GetMatchingCategoryDataObjects(CategoryServer.dataType dataType)
        {
            return _categoryDataGroups
                 .GetValueOrDefault(dataType)
                 .EmptyIfNull()
                 .Where(i => !string.IsNullOrWhiteSpace(i.Data))
                 .Select(i => new { Id = i.Data, CategoryData = i })
                 .GroupBy(item => item.Id, (key, group) => new { Id = key, CategoryDataItems = group.Select(g => g.CategoryData) })
                 .ToDictionary(item => item.Id, item => item.CategoryDataItems);
        }
    }

    /// <summary>
    /// Loads HTML5 processes by name through a framework method call and keys them by process name.
    /// </summary>
    internal class CategoryDataHTML5ProcessResolver : ICategoryDataResolver<ProcessInfo, string>
    {
        public CategoryServer.dataType DataType
        {
            get { return CategoryServer.dataType.HTML5Process; }
        }

        public Dictionary<string, ProcessInfo> LoadItems(IEnumerable<string> idsToMatch, BrokerBase brokerBase)
        {
            Dictionary<string, ProcessInfo> processes = new Dictionary<string, ProcessInfo>();
            // With no ids, or when the first id is null, no connection is opened and an empty map
            // is returned.
            if (idsToMatch.FirstOrDefault() == null)
            {
                return processes;
            }

            using (K2Connection<BeltaTiaManagementClient> broker = new K2Connection<BeltaTiaManagementClient>(brokerBase))
            {
                // All names go to the server in one call, passed as a single array argument.
                object response = broker.Server.ExecuteFrameworkMethod(
                    new FrameworkMethodInfo(
                        new object[] { idsToMatch.ToArray() })
                    {
                        Host = FrameworkMethodInfoConstants.Hosts.SmartForms,
                        ClassId = FrameworkMethodInfoConstants.ClassId.Processdataservice,
                        Method = FrameworkMethodInfoConstants.Method.GetProcessesPerNames,
                        Id = FrameworkMethodInfoConstants.Id.Process
                    });
                // Only a string response is handled: it is read as a JSON array of ProcessInfo and
                // keyed by Name; any other response leaves the map empty.
                if (response is string)
                {
                    ProcessInfo[] items = Newtonsoft.Json.JsonConvert.DeserializeObject<ProcessInfo[]>(response.ToString());
                    foreach (var item in items)
                    {
                        processes.Add(item.Name, item);
                    }
                }
            }

            return processes;
        }

        public void SetProperties(ProcessInfo source, Response.CategoryData destination)
        {
            destination.ProcessInfo = source;
            destination.Name = source.Name;
            destination.DisplayName = source.GetDisplayName();
        }
    }

    internal class CategoryDataWizardStepResolver : ICategoryDataResolver<IWizardStepInfo, Guid>
    {
        public CategoryServer.dataType DataType
        {
            get { return CategoryServer.dataType.WizardStep; }
        }

        public Dictionary<Guid, IWizardStepInfo> LoadItems(IEnumerable<string> idsToMatch, BrokerBase brokerBase)
        {
            Dictionary<Guid, IWizardStepInfo> wizardStepInfos = new Dictionary<Guid, IWizardStepInfo>();
            // The server is called whenever at least one id was supplied, even if none of them
            // parsed.
            if (idsToMatch.Count() > 0)
            {
                List<Guid> ids = new List<Guid>();
                foreach (string id in idsToMatch)
                {
                    Guid key;
                    // Ids that do not parse as a Guid are skipped without error.
                    if (Guid.TryParse(id, out key))
                    {
                        ids.Add(key);
                    }
                }

                using (K2Connection<BeltaTiaManagementClient> broker = new K2Connection<BeltaTiaManagementClient>(brokerBase))
                {
                    foreach (IWizardStepInfo wizardStep in broker.Server.GetWizardStepInfo(ids))
                    {
                        wizardStepInfos.Add(wizardStep.Guid, wizardStep);
                    }
                }
            }

            return wizardStepInfos;
        }

        public void SetProperties(IWizardStepInfo source, Response.CategoryData destination)
        {
            // Wizard steps use their Name for both Name and DisplayName.
            destination.DisplayName = source.Name;
            destination.Name = source.Name;
            destination.WizardStepInfo = source;
        }
    }

    internal class CategoryDataFormResolver : ICategoryDataResolver<FormInfo, Guid>
    {
        public CategoryServer.dataType DataType
        {
            get { return CategoryServer.dataType.Form; }
        }

        public Dictionary<Guid, FormInfo> LoadItems(IEnumerable<string> idsToMatch, BrokerBase brokerBase)
        {

            Dictionary<Guid, FormInfo> forms = new Dictionary<Guid, FormInfo>();
            Dictionary<Guid, FormInfo> forms_partitioned = new Dictionary<Guid, FormInfo>();

            using (K2Connection<FormsManager> broker = new K2Connection<FormsManager>(brokerBase))
            {
                // The forms list used for filtering can have thousands of GUIds in it.
                // This causes SQL to throw an error when trying to select the data for those forms.
                // For this reason, we partition the input list into its smaller components and
                // combine the resulting dictionaries afterwards.                
                IEnumerable<Guid> Guids = idsToMatch.Select(key => key.ConvertToNullableGuid())
                    .Where(key => key.HasValue)
                    .Select(key => key.Value);
                // Batch size for each GetForms call. Example: 4500 ids give fullSets = 2 batches
                // of 2000, starting at 0 and 2000, and partialSetSize = 500 for a final batch
                // starting at 4000.
                int splitIndex = 2000;
                int total = Guids.Count();
                if (total <= splitIndex)
                {
                    forms = broker.Server.GetForms(Guids).Forms.ToDictionary(i => i.Guid, i => i);
                }
                else
                {

                    int fullSets = total / splitIndex;
                    int partialSetSize = total - fullSets * splitIndex;

                    for (int index = 0; index < fullSets; index++)
                    {
                        forms_partitioned = broker.Server.GetForms(Guids.Skip(index * splitIndex).Take(splitIndex)).Forms.ToDictionary(i => i.Guid, i => i);
                        // Each batch is merged by rebuilding the dictionary from both maps, so a
                        // Guid returned in two batches would make ToDictionary throw.
                        forms = forms.Concat(forms_partitioned)
                        .ToDictionary(x => x.Key, x => x.Value);
                    }

                    forms_partitioned = broker.Server.GetForms(Guids.Skip(fullSets * splitIndex).Take(partialSetSize)).Forms.ToDictionary(i => i.Guid, i => i);
                    forms = forms.Concat(forms_partitioned)
                       .ToDictionary(x => x.Key, x => x.Value);
                }


                return forms;
            }
        }

        public void SetProperties(FormInfo source, Response.CategoryData destination)
        {
            destination.FormInfo = source;
            destination.Name = source.Name;
            destination.DisplayName = source.DisplayName;
            // Forms report their own IsInternal flag, and that flag decides whether the record is
            // kept.
            destination.IsInternal = source.IsInternal;
        }
    }

    internal class CategoryDataSmartObjectResolver : ICategoryDataResolver<SmartObjectInfo, Guid>
    {
        public CategoryServer.dataType DataType
        {
            get { return CategoryServer.dataType.SmartObject; }
        }

        public Dictionary<Guid, SmartObjectInfo> LoadItems(IEnumerable<string> idsToMatch, BrokerBase brokerBase)
        {
            using (K2Connection<SmartObjectManagementServer> broker = new K2Connection<SmartObjectManagementServer>(brokerBase))
            {
                // Ids whose conversion yields no value are dropped; all remaining ids go to the
                // server in one call, with no batching.
                IEnumerable<Guid> ids = idsToMatch.Select(key => key.ConvertToNullableGuid())
                    .Where(key => key.HasValue)
                    .Select(key => key.Value);

                return broker.Server.GetSmartObjects(ids.ToArray())
                    .SmartObjectList.ToDictionary(i => i.Guid, i => i);
            }
        }

        public void SetProperties(SmartObjectInfo source, Response.CategoryData destination)
        {
            destination.SmartObjectInfo = source;
            destination.Name = source.Name;
            destination.DisplayName = source.Metadata.DisplayName;
            // A smart object counts as internal when its types include AutoGen.
            destination.IsInternal = source.Types.Contains(SmartObjectInfoType.AutoGen);
        }
    }

    internal class CategoryDataThinClientProcessResolver : ICategoryDataResolver<ProcessInfo, int>
    {
        public CategoryServer.dataType DataType
        {
            get { return CategoryServer.dataType.Process; }
        }

        public Dictionary<int, ProcessInfo> LoadItems(IEnumerable<string> idsToMatch, BrokerBase brokerBase)
        {
            using (K2Connection<WebDesignerManagementServer> broker = new K2Connection<WebDesignerManagementServer>(brokerBase))
            {
                // Ids whose conversion to an Int32 yields no value are dropped before the server
                // call.
                IEnumerable<int> ids = idsToMatch.Select(key => key.ConvertToNullableInt32())
                    .Where(key => key.HasValue)
                    .Select(key => key.Value);

                // Only processes whose Status is exactly "Deployed" are kept, so the caller drops
                // records that point to any other process; the map is keyed by the numeric Id.
                return broker.Server.GetProcesses(ids.ToArray()).Where(info => info.Status == "Deployed")
                    .ToDictionary(i => i.Id, i => i);
            }
        }

        public void SetProperties(ProcessInfo source, Response.CategoryData destination)
        {
            destination.ProcessInfo = source;
            destination.Name = source.Name;
            destination.DisplayName = source.GetDisplayName();
        }
    }
}
