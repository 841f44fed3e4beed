/*
 * Creates SPClientCommand objects that run ListTemplateFunctions queries against a plan context.
 * Settings travel through the context's dynamic PlanData. The first two methods write a default
 * ListTemplateRetrievals only when the plan has none yet, so a value set earlier by the plan is
 * kept. GetListTemplatesCommand also stores the query fields and template ids for its query. The
 * isTerminal flag is passed straight through to each command.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using Microsoft.SharePoint.Client;
using SourceCode.SharePoint15.Client;
using SourceCode.SharePoint15.Client.CSOMFunctions;
using SourceCode.SharePoint15.Client.Objects;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPListTemplate.Plans
{
    public static class ReadCommands
    {
        public static SPClientCommand GetCustomListTemplates(ClientExecutionPlanContext clientExecutionPlanContext, bool isTerminal)
        {
            // PlanData is dynamic, so members such as ListTemplateRetrievals are resolved at run
            // time and a misspelled name is not caught by the compiler.
            dynamic planData = clientExecutionPlanContext.PlanData;

            // This string must match the dynamic member assigned below, or the check never finds
            // it and the default overwrites any value set earlier.
            if (!clientExecutionPlanContext.PropertyExistsInPlanData("ListTemplateRetrievals"))
            {
                // Here the default is wrapped in an Include expression over the collection,
                // whereas GetListTemplatesCommand stores the bare default retrievals, so the two
                // commands store different shapes under the same key.
                Expression<Func<ListTemplateCollection, object>>[] listTemplateRetrievals = { c => c.Include(PropertyRetrievals.GetDefaultListTemplateRetrievals()) };

                planData.ListTemplateRetrievals = listTemplateRetrievals;
            }

            RunResultQuery<ListTemplateCollection> getCustomListTemplates = new ListTemplateFunctions().GetCustomListTemplates;

            return new SPClientCommand(isTerminal, getCustomListTemplates, clientExecutionPlanContext);
        }

        public static SPClientCommand GetListTemplatesCommand(ClientExecutionPlanContext clientExecutionPlanContext
            , IList<QueryField> queryFields, IList<int> includedListTemplateIds, bool isTerminal)
        {
            dynamic planData = clientExecutionPlanContext.PlanData;

            if (!clientExecutionPlanContext.PropertyExistsInPlanData("ListTemplateRetrievals"))
            {
                planData.ListTemplateRetrievals = PropertyRetrievals.GetDefaultListTemplateRetrievals();
            }

            // Unlike the retrievals, these two members are overwritten on every call, and a null
            // argument is stored as null.
            planData.QueryFields = queryFields;
            planData.IncludedListTemplateIds = includedListTemplateIds;

            RunResultQuery<IEnumerable<ListTemplate>> getListTemplates = (new ListTemplateFunctions()).GetListTemplates;
            return new SPClientCommand(isTerminal, getListTemplates, clientExecutionPlanContext);
        }
    

        /// <summary>
        /// The built-in and the saved templates of the web, one command each, both loaded with
        /// the ListTemplateRetrievals on the plan data; plans queue them before the lists that
        /// name their templates.
        /// </summary>
        public static IEnumerable<SPClientCommand> GetAllListTemplatesCommand(ClientExecutionPlanContext clientExecutionPlanContext, bool isTerminal)
        {
            // One ListTemplateFunctions instance serves both commands.
            var listTemplateFunctions = new ListTemplateFunctions();

            // As an iterator, this creates nothing until the caller enumerates it. It yields the
            // built-in templates before the saved ones, and unlike the methods above it never
            // writes ListTemplateRetrievals itself.
            yield return new SPClientCommand(isTerminal, new RunResultQuery<ListTemplateCollection>(listTemplateFunctions.GetSharePointListTemplates), clientExecutionPlanContext);
            yield return new SPClientCommand(isTerminal, new RunResultQuery<ListTemplateCollection>(listTemplateFunctions.GetCustomListTemplates), clientExecutionPlanContext);
        }
    }
}
