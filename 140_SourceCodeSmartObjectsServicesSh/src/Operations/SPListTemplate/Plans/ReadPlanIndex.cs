/*
 * Builds execution plans that read list templates. Both methods follow one SPExecutionPlan path
 * with a single read command. They differ only in the IgnoreMissingListTemplate flag left in the
 * shared plan data, which the single-template method sets to false before delegating.
 */
using System.Collections.Generic;
using Microsoft.SharePoint.Client;
using SourceCode.SharePoint15.Client;
using SourceCode.SharePoint15.Client.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.SharePoint.Extensions.System.GenericsExtensions;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPListTemplate.Plans
{
    public class ReadPlanIndex
    {
        private IList<Property> _inputProperties;
        private ClientExecutionPlanContext _clientExecutionPlanContext;

        public ReadPlanIndex(ClientExecutionPlanContext clientExecutionPlanContext, IList<Property> inputProperties)
        {
            this._inputProperties = inputProperties;
            this._clientExecutionPlanContext = clientExecutionPlanContext;
        }

        public IExecutionPlan GetListTemplatesExecutionPlan()
        {
            // Query fields come from the input properties' search values and go to the command
            // together with the configured included template IDs.
            var queryFields = _inputProperties.GetQueryFieldsFromSearchProperties();
            var includedListTemplateIds = SharePointConfig.GetIncludedListTemplateIds();
            // Defaults the flag to true only when nothing has set it yet, so the false written by
            // GetListTemplateExecutionPlan survives.
            if (!_clientExecutionPlanContext.PropertyExistsInPlanData("IgnoreMissingListTemplate"))
            {
                _clientExecutionPlanContext.PlanData.IgnoreMissingListTemplate = true;
            }

            var executionPlan = new SPExecutionPlan(this._clientExecutionPlanContext);
            var getDataCommand = ReadCommands.GetListTemplatesCommand(this._clientExecutionPlanContext, queryFields, includedListTemplateIds, true);
            executionPlan.Commands.Add(getDataCommand);
            return executionPlan;
        }

        public IExecutionPlan GetListTemplateExecutionPlan()
        {
            _clientExecutionPlanContext.PlanData.IgnoreMissingListTemplate = false;
            return GetListTemplatesExecutionPlan();
        }
    }
}
