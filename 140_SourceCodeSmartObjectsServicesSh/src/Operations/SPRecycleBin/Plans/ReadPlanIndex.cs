/*
 * Builds the execution plans for reading recycle bin items. One plan fetches a single item by the
 * GuidId input, and the other fetches items filtered by the search properties. Each plan writes
 * the default field retrievals into PlanData before asking ReadCommands for its command, so that
 * command's own default branch is skipped. Each plan holds that one command, marked terminal.
 */
using Microsoft.SharePoint.Client;
using SourceCode.SharePoint15.Client;
using SourceCode.SharePoint15.Client.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.SharePoint.Extensions.System.GenericsExtensions;
using SourceCode.SmartObjects.Services.SharePoint.Properties;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Extensions.System.Generics;
using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Definitions.Properties;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPRecycleBin.Plans
{
    public class ReadPlanIndex
    {
        private IList<Property> _inputProperties;
        private ClientExecutionPlanContext _clientExecutionPlanContext;

        public ReadPlanIndex(ClientExecutionPlanContext clientExecutionPlanContext, IList<Property> inputProperties)
        {
            _inputProperties = inputProperties;
            _clientExecutionPlanContext = clientExecutionPlanContext;
        }

        public IExecutionPlan GetRecycleBinItemByIdExecutionPlan()
        {
            // Unlike the delete and restore plans, a bad or missing id here produces a message
            // formatted from error_FieldFormat with the property's display name, not its bare
            // name.
            if (!Guid.TryParse(_inputProperties.GetPropertyStringValue(PropertyDefinitions.GuidId.Name), out Guid recycleBinItemId))
            {
                throw new ArgumentException(string.Format(Resources.error_FieldFormat, PropertyDefinitions.GuidId.DisplayName));
            }

            dynamic planData = _clientExecutionPlanContext.PlanData;
            var executionPlan = new SPExecutionPlan(_clientExecutionPlanContext);
            Expression<Func<RecycleBinItem, object>>[] recycleBinItemRetrievals = PropertyRetrievals.GetDefaultRecycleBinRetrievals();
            planData.RecycleBinItemRetrievals = recycleBinItemRetrievals;

            var getRecycleBinItemByIdCommand = ReadCommands.GetRecycleBinItemByIdCommand(_clientExecutionPlanContext, recycleBinItemId, true);
            executionPlan.Commands.Add(getRecycleBinItemByIdCommand);

            return executionPlan;
        }

        public IExecutionPlan GetRecycleBinItemsExecutionPlan()
        {
            // Search properties are turned into query fields here, and the command then stores
            // them in PlanData as QueryFields.
            List<QueryField> queryFields = _inputProperties.GetQueryFieldsFromSearchProperties();

            var executionPlan = new SPExecutionPlan(_clientExecutionPlanContext);
            dynamic planData = _clientExecutionPlanContext.PlanData;
            Expression<Func<RecycleBinItem, object>>[] recycleBinItemRetrievals = PropertyRetrievals.GetDefaultRecycleBinRetrievals();
            planData.RecycleBinItemRetrievals = recycleBinItemRetrievals;

            var getRecycleBinItems = ReadCommands.GetRecycleBinItemsCommand(_clientExecutionPlanContext, queryFields, true);
            executionPlan.Commands.Add(getRecycleBinItems);

            // Assigns again the same context that was given to the SPExecutionPlan constructor.
            // The by-id plan does not make this assignment.
            executionPlan.ClientExecutionPlanContext = _clientExecutionPlanContext;

            return executionPlan;
        }
    }
}
