/*
 * Builds the delete plans for subsites and recycle-bin items from the request's search properties.
 * Those properties become query fields for a read command, which runs before the delete command on
 * the same context.
 */
using System.Collections.Generic;
using System.Web;
using Microsoft.SharePoint.Client;
using SourceCode.SharePoint15.Client;
using SourceCode.SharePoint15.Client.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.SharePoint.Extensions.System.GenericsExtensions;
using SourceCode.SmartObjects.Services.SharePoint.Operations.SPRecycleBin.Plans;
using SourceCode.SmartObjects.Services.SharePoint.Properties;
using SourceCode.SmartObjects.Services.SharePoint15.Common;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Definitions.Properties;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPSite.Plans
{
    public class DeletePlanIndex
    {
        private IList<Property> _inputProperties;
        private ClientExecutionPlanContext _clientExecutionPlanContext;

        public DeletePlanIndex(ClientExecutionPlanContext clientExecutionPlanContext, IList<Property> inputProperties)
        {
            _inputProperties = inputProperties;
            _clientExecutionPlanContext = clientExecutionPlanContext;
        }

        public IExecutionPlan DeleteSubSite()
        {
            var queryFields = _inputProperties.GetQueryFieldsFromSearchProperties();
            var plan = new SPExecutionPlan(_clientExecutionPlanContext);

            // These plan-data settings are written before the read command is created, so they are
            // already on the shared context when the lookup runs; the lookup asks only for minimal
            // web retrievals.
            _clientExecutionPlanContext.PlanData.WebRetrievals = PropertyRetrievals.GetMinimalWebRetrievals();
            _clientExecutionPlanContext.PlanData.IgnoreMissingSubSite = false;
            _clientExecutionPlanContext.PlanData.ForceCaseSensitivityRerun = true;

            var getSubSitesCommand = ReadCommands.GetSubSitesCommand(_clientExecutionPlanContext, queryFields, true);
            plan.Commands.Add(getSubSitesCommand);

            plan.ClientExecutionPlanContext = _clientExecutionPlanContext;

            // The delete follows the lookup in the command list, so it runs after the subsite has
            // been read; both commands are created as terminal.
            var deleteSubSiteCommand = DeleteCommands.DeleteSubSiteCommand(_clientExecutionPlanContext, true);
            plan.Commands.Add(deleteSubSiteCommand);

            return plan;
        }

        public IExecutionPlan DeleteRecycleBinItemsExecutionPlan()
        {
            var queryFields = _inputProperties.GetQueryFieldsFromSearchProperties();
            var plan = new SPExecutionPlan(_clientExecutionPlanContext);

            // With null or empty query fields no read step is added, and the plan holds only the
            // delete command. For example, no search properties gives a one-command plan, while
            // one or more gives read then delete.
            if (queryFields != null && queryFields.Count > 0)
            {
                var readCommand = SPRecycleBin.Plans.ReadCommands.GetRecycleBinItemsCommand(_clientExecutionPlanContext, queryFields, true);
                plan.Commands.Add(readCommand);
            }

            var deleteCommand = DeleteCommands.DeleteRecycleBinItemsCommand(_clientExecutionPlanContext, true);
            plan.Commands.Add(deleteCommand);

            return plan;
        }
    }
}
