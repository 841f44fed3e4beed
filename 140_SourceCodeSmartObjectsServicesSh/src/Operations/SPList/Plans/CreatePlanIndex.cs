/*
 * Builds an execution plan that creates a SharePoint list from the input properties. The
 * constructor only stores the plan context and inputs. CreateListExecutionPlan checks the required
 * values, writes settings into the context's shared dynamic PlanData, and then queues three groups
 * of commands: a recent-navigation read, the list-template reads, and the list creation. Nothing
 * runs here. The plan is returned, and the commands are all built with the same context whose
 * PlanData was filled in.
 */
using Microsoft.CSharp;
namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPList.Plans
{
    using System.Collections.Generic;
    using ServiceSDK.Objects;
    using SourceCode.SharePoint15.Client;
    using SourceCode.SharePoint15.Client.Objects;
    using SourceCode.SmartObjects.Services.SharePoint.Extensions.System.GenericsExtensions;
    using SourceCode.SmartObjects.Services.SharePoint15.Common.Extensions.System.Generics;
    using SourceCode.SmartObjects.Services.SharePoint15.Common.Models.Definitions.Properties;

    /// <summary>
    /// Class that will create an SPExecutionPlan for creating a list.
    /// </summary>
    public class CreatePlanIndex
    {
        /// <summary>
        /// The input properties
        /// </summary>
        private IList<Property> _inputProperties;

        /// <summary>
        /// The clientContext execution plan context
        /// </summary>
        private ClientExecutionPlanContext _clientExecutionPlanContext;

        /// <summary>
        /// Initializes a new instance of the <see cref="CreatePlanIndex"/> class.
        /// </summary>
        /// <param name="clientExecutionPlanContext">client execution plan context</param>
        /// <param name="inputProperties">input properties</param>
        public CreatePlanIndex(ClientExecutionPlanContext clientExecutionPlanContext, IList<Property> inputProperties)
        {
            _clientExecutionPlanContext = clientExecutionPlanContext;
            _inputProperties = inputProperties;
        }

        /// <summary>
        /// Create the execution plan to create the list
        /// </summary>
        /// <returns>Excecution Plan</returns>
        public IExecutionPlan CreateListExecutionPlan()
        {
            // Title is required: a null or empty value throws ArgumentNullException naming the
            // property, before any plan data is written.
            var title = _inputProperties.GetPropertyStringValue(PropertyDefinitions.Title.Name);
            if (string.IsNullOrEmpty(title))
            {
                throw new System.ArgumentNullException(PropertyDefinitions.Title.Name);
            }

            var description = _inputProperties.GetPropertyStringValue(PropertyDefinitions.Description.Name);
            var quickLaunch = _inputProperties.GetQuickLaunchOptions();
            // GetPropertyBoolValue yields a nullable bool, so the null-coalesce turns an absent or
            // unset value into false.
            var useExistingList = _inputProperties.GetPropertyBoolValue(PropertyDefinitions.UseExistingList.Name, false) ?? false;
            var listTemplateName = _inputProperties.GetPropertyStringValue(PropertyDefinitions.ListTemplate.Name);
            // The template name is checked like the title, so a missing template also throws
            // before any command is built.
            if (string.IsNullOrEmpty(listTemplateName))
            {
                throw new System.ArgumentNullException(PropertyDefinitions.ListTemplate.Name);
            }

            // The same query-field list is stored in PlanData as ListUpdateFields and also passed
            // to the create command.
            List<QueryField> queryFields = _inputProperties.GetQueryFieldsFromSearchProperties();
            var listPlan = new SPExecutionPlan(_clientExecutionPlanContext);

            // PlanData is dynamic, so these member names are not checked at compile time; a
            // misspelt name only shows up at run time.
            dynamic planData = _clientExecutionPlanContext.PlanData;
            planData.RemoveListNodeFromRecentNavigationNode = false;
            planData.ListUpdateFields = queryFields;

            // The order of the Commands.Add calls is the order of the plan: navigation read, then
            // every template command, then the create command last.
            var getRecentNavUrlCommand = SourceCode.SmartObjects.Services.SharePoint.Operations.SPSite.Plans.ReadCommands.GetRecentNavigationNodesCommand(_clientExecutionPlanContext, title, false);
            listPlan.Commands.Add(getRecentNavUrlCommand);

            var createUrlRetrievals = SourceCode.SmartObjects.Services.SharePoint.Operations.SPListTemplate.Plans.PropertyRetrievals.GetMinimalListTemplateCollectionRetrievals();
            // The template retrievals go into PlanData before the template commands are built from
            // the same context.
            planData.ListTemplateRetrievals = createUrlRetrievals;
            var listTemplatesCommands = SourceCode.SmartObjects.Services.SharePoint.Operations.SPListTemplate.Plans.ReadCommands.GetAllListTemplatesCommand(_clientExecutionPlanContext, true);
            foreach (var command in listTemplatesCommands)
            {
                listPlan.Commands.Add(command);
            }

            var createListCommand = CreateCommands.CreateListCommand(_clientExecutionPlanContext, title, description, quickLaunch, useExistingList, listTemplateName, queryFields, null, true);
            listPlan.Commands.Add(createListCommand);
            // The plan is returned without being run.
            return listPlan;
        }
    }
}
