/*
 * Builds the execution plan that deletes one recycle bin item by its id. It parses the GuidId
 * input, stores the default field retrievals in the shared PlanData, and then queues a read of the
 * item followed by the delete. Both commands share one ClientExecutionPlanContext. The item id
 * reaches PlanData only through the read command's builder.
 */
using Microsoft.SharePoint.Client;
using SourceCode.SharePoint15.Client;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Extensions.System.Generics;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Definitions.Properties;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPRecycleBin.Plans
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

        public IExecutionPlan DeleteRecycleBinItemByIdExecutionPlan()
        {
            // A missing, empty or malformed value such as "abc" makes TryParse return false, so no
            // plan is built. The exception message is only the property name.
            if (!Guid.TryParse(_inputProperties.GetPropertyStringValue(PropertyDefinitions.GuidId.Name),
                out Guid recycleBinItemId))
            {
                throw new ArgumentException(PropertyDefinitions.GuidId.Name);
            }

            dynamic planData = _clientExecutionPlanContext.PlanData;
            var executionPlan = new SPExecutionPlan(_clientExecutionPlanContext);
            Expression<Func<RecycleBinItem, object>>[] recycleBinItemRetrievals = PropertyRetrievals.GetDefaultRecycleBinRetrievals();
            planData.RecycleBinItemRetrievals = recycleBinItemRetrievals;

            var getRecycleBinItemByIdCommand = ReadCommands.GetRecycleBinItemByIdCommand(_clientExecutionPlanContext, recycleBinItemId, false);
            executionPlan.Commands.Add(getRecycleBinItemByIdCommand);

            // Added second and marked terminal, so in command order the delete follows the read of
            // the same id.
            var deleteRecycleBinItemByIdCommand = DeleteCommands.DeleteRecycleBinItemByIdCommand(_clientExecutionPlanContext, true);
            executionPlan.Commands.Add(deleteRecycleBinItemByIdCommand);

            return executionPlan;
        }
    }
}
