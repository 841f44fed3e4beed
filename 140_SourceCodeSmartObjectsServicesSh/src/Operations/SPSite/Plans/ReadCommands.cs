/*
 * Builds client commands that read sites and quick launch navigation nodes. Each method writes its
 * inputs into the shared PlanData of the given ClientExecutionPlanContext. It then wraps a
 * WebFunctions method in a RunResultQuery and returns it in an SPClientCommand, with isTerminal
 * passed straight through. Because the plan data is shared, a later command built on the same
 * context overwrites fields such as Web or NavigationNodesQuery that an earlier one set.
 */
#region Using Directives

using Microsoft.SharePoint.Client;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

using SharePointClient = Microsoft.SharePoint.Client;
using SourceCode.SharePoint15.Client.CSOMFunctions;
using SourceCode.SharePoint15.Client.Objects;

#endregion Using Directives

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPSite.Plans
{
    using SharePoint = SourceCode.SharePoint15.Client;

    public static class ReadCommands
    {
        public static SharePoint.SPClientCommand GetSubSitesCommand(
            SharePoint.ClientExecutionPlanContext clientExecutionPlanContext,
            IList<QueryField> queryFields,
            bool isTerminal = true)
        {
            var planData = clientExecutionPlanContext.PlanData;
            var webFunctions = new WebFunctions();

            // Keeps retrievals the caller already placed in plan data; only when none exist does
            // it fall back to the default web set.
            if (!clientExecutionPlanContext.PropertyExistsInPlanData("WebRetrievals"))
            {
                var retrievals = PropertyRetrievals.GetDefaultWebRetrievals();
                planData.WebRetrievals = retrievals;
            }

            // Scans the query fields once. An IgnoreMissingSubSite field is removed from the
            // caller's own list, which is also the list stored in plan data below. A RelativeUrl
            // of exactly "/" is logged and thrown as an ArgumentException, using the invalid
            // subsite URL message.
            foreach (var qf in queryFields)
            {
                if (qf.PropertyName.Equals("IgnoreMissingSubSite", StringComparison.OrdinalIgnoreCase))
                {
                    queryFields.Remove(qf);
                    // The break is needed because, for a List<T>, removing an item during a
                    // foreach makes the next step of the enumeration throw. As a result, fields
                    // after the removed one are not checked for "/".
                    break;
                }

                if (qf.PropertyName.Equals("RelativeUrl", StringComparison.OrdinalIgnoreCase) && qf.PropertyValue != null && qf.PropertyValue.ToString().Equals("/"))
                {
                    var error = Properties.Resources.error_InvalidSubSiteUrl;
                    clientExecutionPlanContext.Logger.LogErrorMessage("GetSubSitesCommand", "GetSubSitesCommand", error);
                    throw new ArgumentException(error);
                }
            }

            // These assignments come before GetWebQuery because that call receives the same
            // context, whose plan data now holds the filtered fields and the current web's subsite
            // collection.
            planData.IncludeCollections = false;
            planData.QueryFields = queryFields;
            planData.WebCollection = clientExecutionPlanContext.Context.ClientContext.Web.Webs;
            var webQuery = webFunctions.GetWebQuery(clientExecutionPlanContext);
            planData.WebQuery = webQuery;
            // Only a delegate is stored here; GetSubWebs is not called while the command is being
            // built.
            var runResultQuery = new RunResultQuery<IEnumerable<SharePointClient.Web>>(webFunctions.GetSubWebs);

            return new SharePoint.SPClientCommand(isTerminal, runResultQuery, clientExecutionPlanContext);
        }

        public static SharePoint.SPClientCommand GetSiteCommand(
            SharePoint.ClientExecutionPlanContext clientExecutionPlanContext,
            bool ignoreMissingSubSite,
            bool isTerminal)
        {
            // Points plan data at the context's current web and records the missing-subsite flag;
            // GetWeb is wrapped in the command without being run.
            var planData = clientExecutionPlanContext.PlanData;
            planData.IgnoreMissingSubSite = ignoreMissingSubSite;
            var webFunctions = new WebFunctions();
            planData.Web = clientExecutionPlanContext.Context.ClientContext.Web;
            var func = new RunResultQuery<SharePointClient.Web>(webFunctions.GetWeb);

            return new SharePoint.SPClientCommand(isTerminal, func, clientExecutionPlanContext);
        }

        public static SharePoint.SPClientCommand GetSitesCommand(
            SharePoint.ClientExecutionPlanContext clientExecutionPlanContext,
            bool ignoreMissingSubSite,
            bool isTerminal)
        {
            // Same set-up as GetSiteCommand, but it wraps GetWebs, whose result is a HashSet of
            // webs.
            var planData = clientExecutionPlanContext.PlanData;
            planData.IgnoreMissingSubSite = ignoreMissingSubSite;
            var webFunctions = new WebFunctions();
            planData.Web = clientExecutionPlanContext.Context.ClientContext.Web;
            var func = new RunResultQuery<HashSet<SharePointClient.Web>>(webFunctions.GetWebs);

            return new SharePoint.SPClientCommand(isTerminal, func, clientExecutionPlanContext);
        }

        public static SharePoint.SPClientCommand GetSiteQuickLaunchNavigationNodesCommand(
            SharePoint.ClientExecutionPlanContext clientExecutionPlanContext,
            bool isTerminal)
        {
            var planData = clientExecutionPlanContext.PlanData;
            var webFunctions = new WebFunctions();
            // Stores a quick launch query filtered to the fixed node Id 1026, with no retrievals
            // applied. Nothing is loaded at this point.
            var navigationNodesQuery = clientExecutionPlanContext.Context.ClientContext.Web.Navigation.QuickLaunch.Where(node => node.Id == 1026);
            planData.NavigationNodesQuery = navigationNodesQuery;
            var func = new RunResultQuery<IEnumerable<NavigationNode>>(webFunctions.GetWebNavigationQuickLaunchNodesQuery);

            return new SharePoint.SPClientCommand(isTerminal, func, clientExecutionPlanContext);
        }

        public static SharePoint.SPClientCommand GetRecentNavigationNodesCommand(
            SharePoint.ClientExecutionPlanContext clientExecutionPlanContext,
            string navNodeTitle,
            bool isTerminal)
        {
            var planData = clientExecutionPlanContext.PlanData;
            planData.NavigationNodeTitle = navNodeTitle;
            var webFunctions = new WebFunctions();
            var retrievals = PropertyRetrievals.GetNavigationNodeRetrievals();
            planData.NavigationNodeRetrievals = retrievals;
            // Unlike the quick launch command, the node retrievals are applied to the query and
            // also kept in plan data, so matched nodes are loaded with Id, Title, Url and
            // Children.
            var navigationNodes = clientExecutionPlanContext.Context.ClientContext.Web.Navigation.QuickLaunch.IncludeWithDefaultProperties(retrievals);
            // The filter is on the fixed Id 1033 only; navNodeTitle is stored in plan data but
            // plays no part in this query.
            var navigationNodesQuery = navigationNodes.Where(node => node.Id == 1033);
            planData.NavigationNodesQuery = navigationNodesQuery;
            var func = new RunResultQuery<IEnumerable<NavigationNode>>(webFunctions.GetWebNavigationQuickLaunchNodesQuery);

            return new SharePoint.SPClientCommand(isTerminal, func, clientExecutionPlanContext);
        }
    }
}
