/*
 * Builds SmartObject service object definitions for SharePoint lists and document libraries.
 * CreateServiceObjects runs the describe execution plan, reads the JSON of each list fetched by
 * the chained get-list-by-id REST commands, and turns each one into a K2List.
 * CreateServiceObjectsForK2List is also called from the hierarchical builder. It skips or rejects
 * unsupported lists, builds the list's fields, and hands them to a document or list-item builder
 * picked by the list's base type and template id. The service assembly's existing service objects
 * are cleared before each list is described.
 */
using System.Collections.Generic;
using System.Dynamic;
using System.Globalization;
using Microsoft.SharePoint.Client;
using Newtonsoft.Json;
using SourceCode.Logging;
using SourceCode.SharePoint15.Client;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.SharePoint.Extensions.SharePoint;
using SourceCode.SmartObjects.Services.SharePoint.Factories;
using SourceCode.SmartObjects.Services.SharePoint.Locators;
using SPConfig = SourceCode.SmartObjects.Services.SharePoint.Providers.SPConfig;
using SourceCode.SmartObjects.Services.SharePoint.Operations.SPDocument.Builders;
using SourceCode.SmartObjects.Services.SharePoint.Operations.SPListItem.Builders;
using SourceCode.SmartObjects.Services.SharePoint15.Common;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Extensions.ServiceSDK;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Definitions.ServiceObject;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Interfaces;
using Constants = SourceCode.SmartObjects.Services.SharePoint15.Common.Constants;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.Describe.Builders
{
    internal class ContentServiceObjectsBuilder : ServiceObjectsBuilderBase
    {
        private DescribeOperationContext _describeOperationContext;
        private Configuration _serviceSettings;
        private ILogger _logger;

        internal ContentServiceObjectsBuilder(
            IOperationContext operationContext,
            Configuration serviceSettings,
            ILogger logger)
        {
            // The cast happens once, here, so a context that is not a DescribeOperationContext
            // throws InvalidCastException at construction rather than during the describe.
            _describeOperationContext = (DescribeOperationContext)operationContext;
            _serviceSettings = serviceSettings;
            _logger = logger;
        }

        public override IList<ServiceObject> CreateServiceObjects()
        {
            var serviceObjects = new List<ServiceObject>();
            // The plan must run before PlanData is read, because the loop below relies on it
            // having filled the command chain and each command's ListJsonResult.
            var executor = new TransientPlanExecutor(_describeOperationContext.ExecutionPlan);
            executor.ExecutePlan();
            dynamic vars = _describeOperationContext.ExecutionPlan.ClientExecutionPlanContext.PlanData;
            // Each chained command holds the REST result for one list. PlanData is dynamic, so a
            // missing member fails at run time, not at compile time.
            foreach (var x in ((SPClientCommandChain)vars.GetListByIdCommandRESTChain).ChainedCommands)
            {
                dynamic cmd = x.Value;
                var listJson = (string)cmd.ListJsonResult;
                serviceObjects.AddRange(CreateContentServiceObjectForPartialDescribe(listJson));
            }

            return serviceObjects;
        }

        private IList<ServiceObject> CreateContentServiceObjectForPartialDescribe(string jsonString)
        {
            // Clearing is done once per list, so service objects left on the shared service
            // definition from an earlier list or call do not carry over. The null and count checks
            // only avoid clearing an absent or empty collection.
            if (this._describeOperationContext.ServiceAssemblyBase.Service.ServiceObjects != null && this._describeOperationContext.ServiceAssemblyBase.Service.ServiceObjects.Count > 0)
            {
                this._describeOperationContext.ServiceAssemblyBase.Service.ServiceObjects.Clear();
            }
            return CreateServiceObjectsForK2List(K2List.CreateNew(jsonString), this._describeOperationContext, this._serviceSettings, this._logger);
        }

        internal static IList<ServiceObject> CreateServiceObjectsForK2List(
            IK2List k2List, DescribeOperationContext describeOperationContext, Configuration serviceSettings, ILogger logger)
        {
            // Support is checked against SharePoint version 16. An unsupported list is skipped by
            // returning null only when DescribeType is None. For any other describe type a
            // NotSupportedException naming the list's title is thrown.
            if (
                !k2List.IsListSupported(
                    SPConfig.SharePointVersion.Version16))
            {
                if (describeOperationContext.DescribeType == ServiceObjectHelper.DescribeType.None)
                {
                    return null;
                }
                else
                {
                    var listTitle = k2List.GetProperty<string>(Constants.SharePointList.Title);
                    throw new global::System.NotSupportedException(
                        string.Format(
                            CultureInfo.InvariantCulture,
                            Properties.Resources.error_ListNotSupported, listTitle));
                }
            }
            // Fields are built before the builder is chosen because both locators receive them
            // together with the list and its definition. The definition takes the site URL from
            // the static service configuration, not from serviceSettings.
            var k2Fields = CreateK2FieldsFromList(k2List, describeOperationContext.Context, serviceSettings, logger);
            var k2ServiceObject = new ContentServiceObjectDefinition(k2List, null, SharePointService.Configuration.SiteUrl);
            var type = k2List.GetProperty<Microsoft.SharePoint.Client.BaseType>(Constants.SharePointList.BaseType);
            var templateId = k2List.GetProperty<int>(Constants.SharePointList.BaseTemplate);
            // Document libraries go to the document locator and every other base type goes to the
            // list-item locator. Within each branch the locator picks the concrete builder by the
            // list's BaseTemplate id.
            if (type == BaseType.DocumentLibrary)
            {
                var documentServiceObjectBuilderLocator = new DocumentServiceObjectBuilderLocator(describeOperationContext, serviceSettings, logger, k2ServiceObject, k2List, k2Fields);
                var documentServiceObjectBuilder = documentServiceObjectBuilderLocator.Locate<DocumentServiceObjectBuilder>(templateId);
                return documentServiceObjectBuilder.CreateServiceObjects();
            }
            else
            {
                var listItemServiceObjectBuilderLocator = new ListItemServiceObjectBuilderLocator(describeOperationContext, serviceSettings, logger, k2ServiceObject, k2List, k2Fields);
                var listItemServiceObjectBuilder = listItemServiceObjectBuilderLocator.Locate<ListItemServiceObjectBuilder>(templateId);
                return listItemServiceObjectBuilder.CreateServiceObjects();
            }
        }

        internal static IList<IK2Field> CreateK2FieldsFromList(
            IK2List k2List, Context context,
            Configuration serviceSettings, ILogger logger)
        {
            // No content type is passed, so the factory is given only the list. The internal-name,
            // lookup-parsing and hidden library and list field options all come from
            // serviceSettings.
            var k2FieldFactory =
                new K2FieldFactory(new SPFields.Builders.K2Field.K2FieldCreationInfo(
                    context, serviceSettings.UseInternalFieldNames, serviceSettings.ParseLookupFieldValues, k2List, (IK2ContentType)null, logger, serviceSettings.IncludeHiddenLibraryFields, serviceSettings.IncludeHiddenListFields));
            return k2FieldFactory.Create();
        }

    }
}
