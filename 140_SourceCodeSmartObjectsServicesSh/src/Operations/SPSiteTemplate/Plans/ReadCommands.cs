/*
 * Builds SharePoint client commands that read web templates. Both methods write their inputs into
 * the context's dynamic plan data and add the default property retrievals only when none are set.
 * Each then wraps a WebTemplateFunctions query in an SPClientCommand tied to the same context,
 * passing the isTerminal flag through unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using Microsoft.SharePoint.Client;
using SourceCode.SharePoint15.Client;
using SourceCode.SharePoint15.Client.CSOMFunctions;
using SourceCode.SharePoint15.Client.Objects;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPSiteTemplate.Plans
{
    public static class ReadCommands
    {
        public static SPClientCommand GetWebTemplatesCommand(
            ClientExecutionPlanContext clientExecutionPlanContext,
            IList<QueryField> queryFields,
            bool isTerminal)
        {
            dynamic planData = clientExecutionPlanContext.PlanData;

            // An existing WebTemplateRetrievals entry is kept, so a caller can choose the loaded
            // properties beforehand; otherwise the nine defaults from PropertyRetrievals are
            // stored.
            if (!clientExecutionPlanContext.PropertyExistsInPlanData("WebTemplateRetrievals"))
            {
                Expression<Func<WebTemplate, object>>[] webTemplatesRetrievals = PropertyRetrievals.GetDefaultWebTemplateRetrievals();
                planData.WebTemplateRetrievals = webTemplatesRetrievals;
            }

            // QueryFields is overwritten on every call, unlike the retrievals.
            planData.QueryFields = queryFields;
            var searchAction = new RunResultQuery<IEnumerable<WebTemplate>>(new SourceCode.SharePoint15.Client.CSOMFunctions.WebTemplateFunctions().GetWebTemplates);

            return new SPClientCommand(isTerminal, searchAction, clientExecutionPlanContext);
        }

        public static SPClientCommand GetWebTemplateByTitleCommand(
            ClientExecutionPlanContext clientExecutionPlanContext,
            string title,
            bool isTerminal)
        {
            dynamic planData = clientExecutionPlanContext.PlanData;
            planData.WebTemplateTitle = title;

            if (!clientExecutionPlanContext.PropertyExistsInPlanData("WebTemplateRetrievals"))
            {
                Expression<Func<WebTemplate, object>>[] webTemplatesRetrievals = PropertyRetrievals.GetDefaultWebTemplateRetrievals();
                planData.WebTemplateRetrievals = webTemplatesRetrievals;
            }

            // A null or empty title ends with ArgumentNullException before any command is built.
            if (string.IsNullOrEmpty(title))
            {
                throw new ArgumentNullException("title");
            }

            // Unlike the list command, this one yields a single WebTemplate rather than a
            // sequence.
            var searchAction = new RunResultQuery<WebTemplate>(new SourceCode.SharePoint15.Client.CSOMFunctions.WebTemplateFunctions().GetWebTemplateByTitle);

            return new SPClientCommand(isTerminal, searchAction, clientExecutionPlanContext);
        }
    }
}
