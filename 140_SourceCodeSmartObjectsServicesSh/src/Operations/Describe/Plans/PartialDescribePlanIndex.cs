/*
 * Builds an execution plan that fetches the SharePoint lists referenced by the service assembly's
 * service objects, with one chained REST get-list-by-id command per object that carries a ListId.
 * The shared plan data is marked as chained and given a fresh command chain before any command is
 * built. For each qualifying object it picks a client context, using a separate one for a LOOKUP
 * relationship on another site. It then records the command's chain position in the plan data,
 * creates the command and adds it to the plan.
 */
using System;
using SourceCode.SharePoint15.Client;
using SourceCode.SmartObjects.Services.ServiceSDK;
using SourceCode.SmartObjects.Services.SharePoint.Operations.SPList.Plans;
using SourceCode.SmartObjects.Services.SharePoint15.Common;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Extensions.ServiceSDK;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Extensions.System;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.Describe.Plans
{
    internal class PartialDescribePlanIndex
    {
        private readonly ClientExecutionPlanContext _clientExecutionPlanContext;
        private readonly ServiceAssemblyBase _serviceAssemblyBase;

        public PartialDescribePlanIndex(ClientExecutionPlanContext clientExecutionPlanContext, ServiceAssemblyBase serviceAssemblyBase)
        {
            _clientExecutionPlanContext = clientExecutionPlanContext;
            _serviceAssemblyBase = serviceAssemblyBase;
        }

        public IExecutionPlan GetListForpartialDescribeExecutionPlan()
        {
            var spExecutionPlan = new SPExecutionPlan(_clientExecutionPlanContext);

            //dynamic planData set to IsChained and GetListByIdCommandRESTChain
            dynamic planData = _clientExecutionPlanContext.PlanData;
            planData.IsChained = true;

            var spClientCommandChain = new SPClientCommandChain();
            planData.GetListByIdCommandRESTChain = spClientCommandChain;

            // Count only advances when a command is added, so chain positions stay contiguous; for
            // objects with no ListId, a ListId and a ListId, the commands get positions 0 and 1.
            var count = 0;
            foreach (var serviceObject in _serviceAssemblyBase.Service.ServiceObjects)
            {
                var serviceListIdStr =
                    serviceObject.MetaData.ServiceProperties.GetServicePropertyValue("ListId", string.Empty);
                // Objects with a missing or empty ListId add no command and take no chain
                // position.
                if (string.IsNullOrEmpty(serviceListIdStr)) continue;

                // A ListId that is present but not a GUID aborts the whole plan with an
                // ArgumentException rather than skipping that object.
                if (!Guid.TryParse(serviceListIdStr, out var listId))
                    throw new ArgumentException("ListId");

                var relationShipType = serviceObject.MetaData.ServiceProperties.GetServicePropertyValue("RelationShipType", string.Empty);
                var c = _clientExecutionPlanContext.Context;

                // The comparison is ordinal and case-sensitive, so only the exact value LOOKUP
                // takes the cross-web branch; any other value uses the plan's own context.
                if (relationShipType.Equals("LOOKUP")) // Check and create new context for cross-web lookup
                {
                    var relativeSiteUrl = serviceObject.MetaData.ServiceProperties.GetServicePropertyValue("RelativeSiteUrl", string.Empty);
                    // The configured site URL loses its trailing slash before the relative URL is
                    // merged onto it.
                    var relativeSiteUri = new Uri(SharePointService.Configuration.SiteUrl.TrimEnd('/'), UriKind.Absolute).MergeUri(relativeSiteUrl);
                    // The current context is reused when the merged URL matches its site URL,
                    // ignoring case; a new context is created only for a different site.
                    if (!_clientExecutionPlanContext.Context.SiteUrl.Equals(relativeSiteUri.ToString(), StringComparison.OrdinalIgnoreCase))
                    {
                        c = new Context(relativeSiteUri.ToString(), _clientExecutionPlanContext.Context);
                    }
                }

                PropertyRetrievals.GetPartialDescribeListRESTRetrievalsWithoutFolders(out var selectPropertyList, out var expandPropertyList);

                // GetListByIdCommandRESTChain
                {
                    // The shared plan data is set to this command's index just before the command
                    // is built.
                    planData.ChainPosition = count;

                    var getListByIdCommandREST = ReadCommands.GetListByIdCommandREST(_clientExecutionPlanContext, c, listId, selectPropertyList, expandPropertyList);
                    getListByIdCommandREST.IsChained = true;
                    count++;

                    spExecutionPlan.Commands.Add(getListByIdCommandREST);
                }
            }

            // If no service object has a ListId, the returned plan has no commands, but its plan
            // data is still marked as chained.
            return spExecutionPlan;
        }
    }
}
