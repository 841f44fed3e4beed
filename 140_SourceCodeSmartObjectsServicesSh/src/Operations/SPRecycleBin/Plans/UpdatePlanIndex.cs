/*
 * Builds the execution plan that restores one recycle bin item by its id. It parses the GuidId
 * input and stores the default retrievals in PlanData. It then queues a non-terminal read of the
 * item followed by the terminal restore, with both commands using one shared context.
 */
using SourceCode.SharePoint15.Client;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Extensions.System.Generics;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Definitions.Properties;
using System;
using System.Collections.Generic;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPRecycleBin.Plans
{
    public class UpdatePlanIndex
    {
        private IList<Property> _inputProperties;
        private ClientExecutionPlanContext _clientExecutionPlanContext;

        public UpdatePlanIndex(ClientExecutionPlanContext clientExecutionPlanContext, IList<Property> inputProperties)
        {
            _clientExecutionPlanContext = clientExecutionPlanContext;
            _inputProperties = inputProperties;
        }

        public IExecutionPlan RestoreRecycleBinItemByIdExecutionPlan()
        {
            // Null, empty or malformed text fails here and throws with only the property name as
            // the message, before PlanData is touched.
            if (!Guid.TryParse(_inputProperties.GetPropertyStringValue(PropertyDefinitions.GuidId.Name),
                out Guid recycleBinItemId))
            {
                throw new ArgumentException(PropertyDefinitions.GuidId.Name);
            }

            dynamic planData = _clientExecutionPlanContext.PlanData;
            var executionPlan = new SPExecutionPlan(_clientExecutionPlanContext);
            planData.RecycleBinItemRetrievals = PropertyRetrievals.GetDefaultRecycleBinRetrievals();

            // Building this command writes the id into PlanData. The restore command is built
            // without an id, so PlanData is the only place the id is held.
            var getRecycleBinItemByIdCommand = ReadCommands.GetRecycleBinItemByIdCommand(_clientExecutionPlanContext, recycleBinItemId, false);
            executionPlan.Commands.Add(getRecycleBinItemByIdCommand);

            var restoreRecycleBinItemByIdCommand = UpdateCommands.RestoreRecycleBinItemByIdCommand(_clientExecutionPlanContext, true);
            executionPlan.Commands.Add(restoreRecycleBinItemByIdCommand);

            return executionPlan;
        }
    }
}
