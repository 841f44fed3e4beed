/*
 * Builds SPClientCommand objects that update a SharePoint site or site collection. Each factory
 * writes its inputs onto the context's dynamic PlanData, binds a method of WebFunctions,
 * SiteFunctions or RemoteEventReceiverFunctions as a void or result-returning query delegate, and
 * wraps that delegate with the same context and a terminal flag. The delegates are bound without
 * arguments, so the inputs reach them only through the shared PlanData. Several factories write
 * the same PlanData properties (UsersOrGroups, RelativeUrl), so calling a second factory on the
 * same context replaces values an earlier one stored.
 */
using Microsoft.SharePoint.Client;
using Newtonsoft.Json.Linq;
using SourceCode.SharePoint15.Client;
using SourceCode.SharePoint15.Client.CSOMFunctions;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SourceCode.SmartObjects.Services.SharePoint.Operations.SPSite.Plans
{
    using CSOMFunctions = SourceCode.SharePoint15.Client.CSOMFunctions;
    using Web = Microsoft.SharePoint.Client.Web;
    public class UpdateCommands
    {
        /// <summary>
        /// Turns two semicolon-separated strings into lists on PlanData, which the bound
        /// AddGroupOrUserPermissionForSite takes as its input. The users or groups list and the
        /// permissions list are stored separately and are not paired or checked for equal length
        /// here.
        /// </summary>
        public static SPClientCommand AddUserOrGroupPermissionsToSiteCommand(ClientExecutionPlanContext clientExecutionPlanContext, string usersOrGroups, string permissions, bool isTerminal = true)
        {
            dynamic clientPlanData = clientExecutionPlanContext.PlanData;
            // Both checks run before anything is written to PlanData, so a rejected call leaves
            // the context unchanged. The exception message is the parameter label, not a full
            // sentence.
            if (string.IsNullOrEmpty(usersOrGroups)) throw new ArgumentException("UsersAndOrGroups");
            if (string.IsNullOrEmpty(permissions)) throw new ArgumentException("Permissions");

            // Empty entries are dropped: "alice;;bob;" gives ["alice", "bob"]. An input of only
            // ";" passes the empty check above but still yields an empty list.
            var roleDefs = usersOrGroups.Split(new string[] { ";" }, StringSplitOptions.RemoveEmptyEntries);
            var roles = permissions.Split(new string[] { ";" }, StringSplitOptions.RemoveEmptyEntries);
            clientPlanData.UsersOrGroups = roleDefs.ToList<string>();
            clientPlanData.Permissions = roles.ToList<string>();
            CSOMFunctions.RunVoidQuery runQuery = new WebFunctions().AddGroupOrUserPermissionForSite;
            return new SPClientCommand(isTerminal, runQuery, clientExecutionPlanContext);
        }

        /// <summary>
        /// Only usersOrGroups is validated. relativeUrl is stored as given, including null or
        /// empty.
        /// </summary>
        public static SPClientCommand RemoveUsersOrGroupPermissionsFromSiteCommand(ClientExecutionPlanContext clientExecutionPlanContext, string usersOrGroups, string relativeUrl, bool isTerminal = true)
        {
            dynamic clientPlanData = clientExecutionPlanContext.PlanData;
            if (string.IsNullOrEmpty(usersOrGroups)) throw new ArgumentException("UsersAndOrGroups");
            var roleDefs = usersOrGroups.Split(new string[] { ";" }, StringSplitOptions.RemoveEmptyEntries);
            clientPlanData.UsersOrGroups = roleDefs.ToList<string>();
            // RelativeUrl is the same PlanData property UpdateSiteCommand writes, so the last
            // factory called on a shared context decides its value.
            clientPlanData.RelativeUrl = relativeUrl;
            CSOMFunctions.RunVoidQuery runQuery = new WebFunctions().RemoveGroupOrUserPermissionsFromSite;
            return new SPClientCommand(isTerminal, runQuery, clientExecutionPlanContext);
        }

        /// <summary>
        /// Writes nothing to PlanData. The command carries the context exactly as the caller left
        /// it.
        /// </summary>
        public static SPClientCommand StopInheritingPermissionsFromSiteCommand(ClientExecutionPlanContext clientExecutionPlanContext, bool isTerminal = true)
        {
            CSOMFunctions.RunVoidQuery runQuery = new WebFunctions().StopInheritingPermissionForSite;
            return new SPClientCommand(isTerminal, runQuery, clientExecutionPlanContext);
        }

        /// <summary>
        /// Unlike the permission factories above, isTerminal has no default here, so every caller
        /// must pass it.
        /// </summary>
        public static SPClientCommand SetAssociatedOwnerMemberGroupsCommand(ClientExecutionPlanContext clientExecutionPlanContext, bool isTerminal)
        {
            CSOMFunctions.RunVoidQuery runQuery = new WebFunctions().SetAssociatedOwnerMemberGroups;
            return new SPClientCommand(isTerminal, runQuery, clientExecutionPlanContext);
        }

        public static SPClientCommand DeleteUniquePermissionsFromSiteCommand(ClientExecutionPlanContext clientExecutionPlanContext, bool isTerminal = true)
        {
            CSOMFunctions.RunVoidQuery runQuery = new WebFunctions().DeleteUniquePermissionForSite;
            return new SPClientCommand(isTerminal, runQuery, clientExecutionPlanContext);
        }

        /// <summary>
        /// None of the three strings is validated. Null or empty values are stored on PlanData
        /// unchanged.
        /// </summary>
        public static SPClientCommand UpdateSiteCommand(
            ClientExecutionPlanContext clientExecutionPlanContext,
            string relativeUrl,
            string title,
            string description,
            bool isTerminal = true)
        {
            dynamic clientPlanData = clientExecutionPlanContext.PlanData;
            clientPlanData.WebTitle = title;
            clientPlanData.WebDescription = description;
            clientPlanData.RelativeUrl = relativeUrl;

            // Bound as RunResultQuery<Web> rather than RunVoidQuery, so this command is built
            // around a query that returns a Web instead of returning nothing.
            CSOMFunctions.RunResultQuery<Web> runQuery = new WebFunctions().UpdateWeb;
            return new SPClientCommand(isTerminal, runQuery, clientExecutionPlanContext);
        }

        public static SPClientCommand RemoveAppCommand(
            ClientExecutionPlanContext clientExecutionPlanContext,
            Guid appId,
            bool isTerminal)
        {
            dynamic clientPlanData = clientExecutionPlanContext.PlanData;
            // The Guid is stored under the property name K2AppId. Guid.Empty is not rejected here.
            clientPlanData.K2AppId = appId;
            CSOMFunctions.RunVoidQuery runRemoveQuery = new WebFunctions().RemoveApp;
            return new SPClientCommand(isTerminal, runRemoveQuery, clientExecutionPlanContext);

        }

        public static SPClientCommand RemoveListNodeFromRecentNavigationNode(
            ClientExecutionPlanContext clientExecutionPlanContext,
            string listTitle,
            bool isTerminal)
        {
            dynamic clientPlanData = clientExecutionPlanContext.PlanData;
            // listTitle is stored without a null or empty check before
            // RemoveListFromRecentNavigationNodeCollection is bound.
            clientPlanData.ListTitle = listTitle;
            CSOMFunctions.RunVoidQuery query = new WebFunctions().RemoveListFromRecentNavigationNodeCollection;
            return new SPClientCommand(isTerminal, query, clientExecutionPlanContext);

        }

        /// <summary>
        /// This and the following factories are internal, so they are callable only within this
        /// assembly. Like the no-input factories above, they write nothing to PlanData.
        /// </summary>
        internal static SPClientCommand RemoveSiteRibbonUserCustomActionsCommand(
            ClientExecutionPlanContext clientExecutionPlanContext,
            bool isTerminal)
        {
            CSOMFunctions.RunVoidQuery runQuery = new SiteFunctions().RemoveSiteRibbonUserCustomActions;
            return new SPClientCommand(isTerminal, runQuery, clientExecutionPlanContext);
        }

        internal static SPClientCommand DeleteSiteEventReceiverCommand(
            ClientExecutionPlanContext clientExecutionPlanContext,
            bool isTerminal)
        {
            // Bound to RemoteEventReceiverFunctions, while the neighbouring ribbon factories bind
            // SiteFunctions. The site-level and site-collection-level versions come in matching
            // pairs.
            CSOMFunctions.RunVoidQuery runQuery = new RemoteEventReceiverFunctions().DeleteSiteEventReceiver;
            return new SPClientCommand(isTerminal, runQuery, clientExecutionPlanContext);
        }

        internal static SPClientCommand RemoveSiteCollectionRibbonUserCustomActionsCommand(
            ClientExecutionPlanContext clientExecutionPlanContext,
            bool isTerminal)
        {
            CSOMFunctions.RunVoidQuery runQuery = new SiteFunctions().RemoveSiteCollRibbonUserCustomActions;
            return new SPClientCommand(isTerminal, runQuery, clientExecutionPlanContext);
        }

        internal static SPClientCommand DeleteSiteCollectionEventReceiverCommand(
            ClientExecutionPlanContext clientExecutionPlanContext,
            bool isTerminal)
        {
            CSOMFunctions.RunVoidQuery runQuery = new RemoteEventReceiverFunctions().DeleteSiteCollectionEventReceiver;
            return new SPClientCommand(isTerminal, runQuery, clientExecutionPlanContext);
        }

        internal static SPClientCommand AddWebRibbonUserCustomActionsCommand(
            ClientExecutionPlanContext clientExecutionPlanContext,
            bool isTerminal)
        {
            // The delegate type fixes the result as a string. The site-collection variant below
            // instead returns a Dictionary<string, string>.
            CSOMFunctions.RunResultQuery<string> runQuery = new SiteFunctions().AddWebRibbonUserCustomActions;
            return new SPClientCommand(isTerminal, runQuery, clientExecutionPlanContext);
        }

        internal static SPClientCommand AddSiteCollRibbonUserCustomActionsCommand(
            ClientExecutionPlanContext clientExecutionPlanContext,
            bool isTerminal)
        {
            // Keeps the same pattern: a new SiteFunctions instance per call, with its method bound
            // as a result-returning query.
            CSOMFunctions.RunResultQuery<Dictionary<string, string>> runQuery = new SiteFunctions().AddSiteCollRibbonUserCustomActions;
            return new SPClientCommand(isTerminal, runQuery, clientExecutionPlanContext);
        }

    }
}
