using System.Collections.Generic;
using Microsoft.SharePoint.Client;
using SourceCode.SharePoint15.Client;
using SourceCode.SharePoint15.Client.CSOMFunctions;
using SourceCode.SharePoint15.Client.Objects;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPList.Plans
{
    /// <summary>
    /// Builds the command that creates a list; its inputs go into the shared plan data, where
    /// the list function reads them.
    /// </summary>
    public static class CreateCommands
    {
        /// <summary>
        /// Creates the list from the named template (found among the templates read earlier in
        /// the plan, unless PlanData.ListTemplateType names one), adds the given field xml, writes
        /// the query field values to it and, with useExistingList, takes the list of that title
        /// when it exists already.
        /// </summary>
        public static SPClientCommand CreateListCommand(ClientExecutionPlanContext clientExecutionPlanContext,
            string title, string description, QuickLaunchOptions quickLaunchOptions, bool useExistingList,
            string listTemplateName, List<QueryField> queryFields, List<string> listFieldsAsXml, bool isTerminal)
        {
            dynamic planData = clientExecutionPlanContext.PlanData;

            planData.ListTitle = title;
            planData.ListDescription = description;
            planData.ListQuickLaunchOptions = quickLaunchOptions;
            planData.UseExistingList = useExistingList;
            planData.ListTemplateString = listTemplateName;
            planData.ListUpdateFields = queryFields;
            planData.ListFieldsAsXml = listFieldsAsXml;
            if (!clientExecutionPlanContext.PropertyExistsInPlanData("ListRetrievals"))
                planData.ListRetrievals = PropertyRetrievals.GetDefaultListRetrievals();

            return new SPClientCommand(isTerminal, new RunResultQuery<List>(new ListFunctions().CreateList), clientExecutionPlanContext);
        }
    }
}
