using SourceCode.SharePoint15.Client;
using SourceCode.SharePoint15.Client.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.SharePoint15.Common;
using System.Collections.Generic;
using SourceCode.SmartObjects.Services.SharePoint.Extensions.System.GenericsExtensions;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPSiteTemplate.Plans
{
    /// <summary>
    /// Builds the remote query plans for the site template service object, one command per plan,
    /// all sharing a single plan context.
    /// </summary>
    public class ReadPlanIndex
    {
        private IList<Property> _inputProperties;

        private ClientExecutionPlanContext _clientExecutionPlanContext;

        public ReadPlanIndex(ClientExecutionPlanContext clientExecutionPlanContext,
            IList<Property> inputProperties)
        {
            _inputProperties = inputProperties;
            _clientExecutionPlanContext = clientExecutionPlanContext;
        }

        /// <summary>
        /// Gets the web template by title execution plan.
        /// </summary>
        /// <returns></returns>
        public IExecutionPlan GetWebTemplateByTitleExecutionPlan()
        {
            // Title is the only input the by-title plan reads, and it is both stored on the plan
            // data and passed to the command.
            var title = ServiceObjectHelper.GetPropertyValue("Title", _inputProperties);
            // The execution plan context will be used during execution.
            SPExecutionPlan executionPlan = new SPExecutionPlan(_clientExecutionPlanContext);

            // Plan data is shared through the context, so values set here are the ones the command
            // sees when the plan runs.
            var data = _clientExecutionPlanContext.PlanData;
            // Set the plan data title
            data.Title = title;

            // Set the default retrievals.
            data.WebTemplateRetrievals = PropertyRetrievals.GetDefaultWebTemplateRetrievals();

            // Get the web template by title command.
            var webTemplateCommand = ReadCommands.GetWebTemplateByTitleCommand( _clientExecutionPlanContext, title, isTerminal: true );

            // Add the commands in order.
            executionPlan.Commands.Add(webTemplateCommand);

            return executionPlan;
        }

        /// <summary>
        /// Gets the web templates execution plan.
        /// </summary>
        /// <returns></returns>
        public IExecutionPlan GetWebTemplatesExecutionPlan()
        {
            // Every search property supplied by the caller becomes a query field, so the list plan
            // can filter on any template field.
            List<QueryField> listQueryFields = _inputProperties.GetQueryFieldsFromSearchProperties();

            // The execution plan context will be used during execution.
            SPExecutionPlan executionPlan = new SPExecutionPlan(_clientExecutionPlanContext);

            var data = _clientExecutionPlanContext.PlanData;
            // Retrievals and query fields go on the shared plan data as well as to the command, so
            // both stay in step at execution.
            data.WebTemplateRetrievals = PropertyRetrievals.GetDefaultWebTemplateRetrievals();
            data.QueryFields = listQueryFields;

            // Get the full web templates command.
            var webTemplatesCommand = ReadCommands.GetWebTemplatesCommand(_clientExecutionPlanContext, listQueryFields, isTerminal: true);

            // Add the commands in order.
            executionPlan.Commands.Add(webTemplatesCommand);

            // Only this plan sets the context on the plan again after construction; the by-title
            // plan relies on the constructor alone.
            executionPlan.ClientExecutionPlanContext = _clientExecutionPlanContext;

            return executionPlan;
        }
    }
}
