/*
 * Runs SharePoint REST GET queries that fetch a single list, by title or by GUID, or all lists of
 * a site, and returns the raw JSON response text. Each public method reads its inputs from the
 * plan context's PlanData. Single-list requests funnel into the three-argument GetListByProperty,
 * which joins a base query, a select option and an optional expand option into one request. Every
 * path throws InvalidOperationException unless the plan context is terminal, and each result is
 * also stored in PlanData.ListJsonResult.
 */
namespace SourceCode.SharePoint15.Client.RESTFunctions
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Dynamic;
    using System.Linq;
    using System.Text;
    using SourceCode.SharePoint15.Client.Shared;
    using SourceCode.SharePoint15.Client.Shared.REST;

    public class ListFunctions
    {
        #region P I

        public string GetListByTitle(IClientExecutionPlanContext clientExecutionPlanContext)
        {
            var planData = clientExecutionPlanContext.PlanData;
            string listTitle = planData.ListTitle;

            // The title is passed as a string, so the helper takes its non-Guid branch.
            return this.GetListByProperty(clientExecutionPlanContext, listTitle);
        }

        public string GetListById(IClientExecutionPlanContext clientExecutionPlanContext)
        {
            var planData = clientExecutionPlanContext.PlanData;

            Guid listId;

            // The && short-circuit means IsChained is read only when the plan data actually has
            // that member.
            if (((ClientExecutionPlanContext)clientExecutionPlanContext).PropertyExistsInPlanData("IsChained") &&
                planData.IsChained)
            {
                // ChainPosition picks the entry by enumeration order, so a value of 2 selects the
                // third chained command.
                int chainPosition = planData.ChainPosition;
                var commandChain =
                    (SPClientCommandChain)planData.GetListByIdCommandRESTChain;
                dynamic dict =
                    commandChain.ChainedCommands.ElementAt(chainPosition).Value;
                // A missing "ListContext" key makes FirstOrDefault return a default pair with a
                // null Value, so ?? falls back to the plan's own Context. Each chained entry can
                // therefore query a different site and token.
                var context = (Context)(((IDictionary<string, object>)dict).FirstOrDefault(kvp => kvp.Key.Equals("ListContext")).Value
                    ?? clientExecutionPlanContext.Context);
                // In a chain, ListId is stored as text, and Guid.Parse throws FormatException if
                // it is malformed.
                Guid listGuid = Guid.Parse(dict.ListId);
                var returnValue =  this.GetListByProperty(
                    clientExecutionPlanContext,
                    context,
                    listGuid);

                // The result is kept on the chain entry as well, because PlanData.ListJsonResult
                // is overwritten by each call and only holds the latest one.
                dict.ListJsonResult = returnValue;
                return returnValue;
            }
            else
            {
                // Outside a chain, ListId is assigned to a Guid, so the helper takes its Guid
                // branch.
                listId = planData.ListId;
                return this.GetListByProperty(clientExecutionPlanContext, listId);
            }
        }

        public string GetLists(IClientExecutionPlanContext clientExecutionPlanContext)
        {
            if (!clientExecutionPlanContext.IsTerminal)
            {
                throw new InvalidOperationException(
                    string.Format(Properties.Resources.error_CommandTerminalOperationError, "GetLists -  REST"));
            }

            var planCtx = (ClientExecutionPlanContext)clientExecutionPlanContext;
            var planData = clientExecutionPlanContext.PlanData;
            // The base query uses the plan's SiteUrl, while ODataOperations is built from
            // Context.SiteUrl.
            string siteUrl = planData.SiteUrl;

            List<string> selectFields = planData.ListSelectFields;
            List<string> expandFields = planCtx.PropertyExistsInPlanData("ListExpandFields")
                ? planData.ListExpandFields
                : null;

            var stBuilder = new StringBuilder();
            var odataOperations = new ODataOperations(
                clientExecutionPlanContext.Context.ServiceTimeOut,
                clientExecutionPlanContext.Context.SiteUrl);

            stBuilder.Append(odataOperations.PrepareListsBaseQuery(siteUrl));
            // The select option is added as StartingType and expand as ANDType, so select must be
            // appended first to open the query string.
            stBuilder.Append(odataOperations.AddSelectQueryOption(selectFields, QueryStringParameterType.StartingType));

            if (expandFields != null)
            {
                stBuilder.Append(odataOperations.AddExpandQueryOption(expandFields, QueryStringParameterType.ANDType));
            }

            // Without parsing, the response body is returned as text and is not turned into
            // objects.
            var restResult = odataOperations.ExecuteRESTSingleResultQueryWithoutParsing(
                    stBuilder.ToString(),
                    HTTPMethodType.GET,
                    clientExecutionPlanContext.Context.OAuthToken);

            planData.ListJsonResult = restResult;
            return restResult;
        }

        #endregion

        #region .Helpers.

        /// <summary>
        /// This overload targets the plan's own Context, used for every non-chained lookup.
        /// </summary>
        private string GetListByProperty(IClientExecutionPlanContext clientExecutionPlanContext, object property)
        {
            return this.GetListByProperty(clientExecutionPlanContext, clientExecutionPlanContext.Context, property);
        }

        private string GetListByProperty(IClientExecutionPlanContext clientExecutionPlanContext,
            Context context, object property)
        {
            if (!clientExecutionPlanContext.IsTerminal)
            {
                throw new InvalidOperationException(
                    string.Format(Properties.Resources.error_CommandTerminalOperationError, "GetListById -  REST"));
            }

            var planCtx = (ClientExecutionPlanContext)clientExecutionPlanContext;
            var planData = clientExecutionPlanContext.PlanData;

            List<string> selectFields = planData.ListSelectFields;
            List<string> expandFields = planCtx.PropertyExistsInPlanData("ListExpandFields")
                ? planData.ListExpandFields
                : null;

            var stBuilder = new StringBuilder();
            var odataOperations = new ODataOperations(
                context.ServiceTimeOut,
                context.SiteUrl);

            // A boxed Guid selects the GUID-based base query; any other value is converted to text
            // and used as the list title.
            if (property is Guid)
            {
                stBuilder.Append(odataOperations.PrepareListBaseQuery(context.SiteUrl, (Guid)property));
            }
            else
            {
                stBuilder.Append(odataOperations.PrepareListBaseQuery(context.SiteUrl, property.ToString()));
            }

            stBuilder.Append(odataOperations.AddSelectQueryOption(selectFields, QueryStringParameterType.StartingType));

            if (expandFields != null)
            {
                stBuilder.Append(odataOperations.AddExpandQueryOption(expandFields, QueryStringParameterType.ANDType));
            }

            var restResult = odataOperations.ExecuteRESTSingleResultQueryWithoutParsing(
                    stBuilder.ToString(),
                    HTTPMethodType.GET,
                    context.OAuthToken);

            // This overwrites any earlier ListJsonResult in PlanData.
            planData.ListJsonResult = restResult;
            return restResult;
        } 

        #endregion
    }
}
