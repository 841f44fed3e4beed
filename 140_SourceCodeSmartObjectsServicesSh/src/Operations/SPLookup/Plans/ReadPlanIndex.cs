/*
 * Builds the plan for GetLookupItems. It reads the lookup field name and the source list id from
 * the service settings, then records them on the shared plan context along with the retrievals to
 * load. It returns an SPExecutionPlan with two commands: the first reads the lookup list by id,
 * and the second reads that list's items limited to the lookup field. Both commands are built from
 * the same context, so they share the PlanData set here.
 */
using SourceCode.SharePoint15.Client;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Extensions.ServiceSDK;
using SourceCode.SmartObjects.Services.SharePoint.Operations.SPList.Plans;
using SourceCode.SmartObjects.Services.SharePoint.Operations.SPListItem.Plans;
using System;
using System.Collections.Generic;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPLookup.Plans
{
    using PropertyRetrievals = SourceCode.SmartObjects.Services.SharePoint.Operations.SPList.Plans.PropertyRetrievals;
    using Service = SourceCode.SmartObjects.Services.ServiceSDK.Objects.Service;

    public class ReadPlanIndex
    {
        private readonly ClientExecutionPlanContext _clientExecutionPlanContext;
        private readonly Service _serviceProperties;

        public ReadPlanIndex(ClientExecutionPlanContext clientExecutionPlanContext, Service serviceProperties)
        {
            _clientExecutionPlanContext = clientExecutionPlanContext;
            _serviceProperties = serviceProperties;
        }

        public IExecutionPlan GetLookupItemsPlan()
        {
            // A missing lookupfield setting yields an empty name without any error; only the list
            // id is validated.
            string lookupFieldInternalName = _serviceProperties.GetServicePropertyValue("lookupfield", string.Empty);
            Guid sourceLookupListId;

            // A missing lookuplist setting becomes an empty string, which fails to parse. So a
            // missing id and a malformed id both end in an ArgumentException.
            if (!Guid.TryParse(_serviceProperties.GetServicePropertyValue("lookuplist", string.Empty), out sourceLookupListId))
            {
                throw new ArgumentException("sourceLookupListId");
            }
            _clientExecutionPlanContext.PlanData.LookupDisplayColumnName = lookupFieldInternalName;
            _clientExecutionPlanContext.PlanData.SourceLookupListId = sourceLookupListId;
            _clientExecutionPlanContext.PlanData.ListRetrievals = PropertyRetrievals.GetLookupListRetrievals();
            // For each list item, only Id is requested explicitly.
            _clientExecutionPlanContext.PlanData.ListItemRetrievals = new System.Linq.Expressions.Expression<Func<Microsoft.SharePoint.Client.ListItem, object>>[] {l => l.Id};
            _clientExecutionPlanContext.PlanData.IgnoreMissingList = false;

            var sPExecutionPlan = new SPExecutionPlan(_clientExecutionPlanContext);
            //Query1
            sPExecutionPlan.Commands.Add(SPList.Plans.ReadCommands.GetLookupListByIdCommand(_clientExecutionPlanContext, sourceLookupListId));
            //Query2
            IList<string> viewFields = new List<string>();
            // These flags are set after the list command is added and before the item command is
            // built from the same context.
            _clientExecutionPlanContext.PlanData.RecursiveAll = true;
            _clientExecutionPlanContext.PlanData.IncludeViewFields = true;
            viewFields.Add(lookupFieldInternalName);
            var spClientCommand = SPListItem.Plans.ReadCommands.GetListItemsForLookupCommand(_clientExecutionPlanContext, viewFields, string.Empty, true);
            sPExecutionPlan.Commands.Add(spClientCommand);
            return sPExecutionPlan;
        }
    }
}
