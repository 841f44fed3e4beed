/*
 * Fetches SharePoint list-form data over REST for one list item and returns the service's JSON.
 * The caller's plan data supplies the item, list, site, form, token and field name, and the
 * injected factory builds the object that runs the queries. A field whose schema has no Choices
 * entry is filled in by a second query against its lookup list. In that case the result is only
 * that field's schema with a Choices array added. In every other case the raw first response is
 * returned.
 */
using System;
using Newtonsoft.Json.Linq;
using System.Configuration;
using System.Reflection;
using SourceCode.SharePoint15.Client.Shared.REST;
using SourceCode.SharePoint15.Client.Properties;

namespace SourceCode.SharePoint15.Client.RESTFunctions
{
    /// <summary>
    /// Contains the REST function for ListItems
    /// </summary>
    public class ListItemFunctions
    {
        /// <summary>
        /// May be null, because the constructor does not check it; RenderListFormDataREST rejects a
        /// null factory only when it is called.
        /// </summary>
        private readonly IODataOperationsFactory _oDataOperationsFactory;

        /// <summary>
        /// Initializes a new instance of <see cref="ListItemFunctions"/>.
        /// </summary>
        /// <param name="oDataOperationsFactory">The factory used by the execution plan context</param>
        public ListItemFunctions(IODataOperationsFactory oDataOperationsFactory)
        {
            _oDataOperationsFactory = oDataOperationsFactory;
        }

        /// <summary>
        /// Renders the form data using REST
        /// </summary>
        /// <param name="clientExecutionPlanContext"></param>
        /// <returns></returns>
        public string RenderListFormDataREST(IClientExecutionPlanContext clientExecutionPlanContext)
        {
            if (clientExecutionPlanContext == null)
                throw new ArgumentNullException(nameof(clientExecutionPlanContext));

            // The factory is checked here and not at construction, so a missing factory only fails
            // once a render is attempted.
            if (_oDataOperationsFactory == null)
                throw new InvalidOperationException(
                    string.Format(
                        Resources.error_DefaultInvalidOperationsException,
                        nameof(RenderListFormDataREST),
                        nameof(_oDataOperationsFactory)));

            // The plan data is dynamic, so the property names and conversions below are only
            // checked at run time, and a missing or mistyped member throws there.
            dynamic planContext = clientExecutionPlanContext.PlanData;
            int id = planContext.ListItemId;
            Guid listGuid = planContext.ListId;
            string siteUrl = planContext.SiteUrl;
            int timeout = planContext.ServiceTimeOut;
            string formIdName = planContext.FormId;
            string formTypeName = planContext.FormType;
            string token = planContext.OAuthToken;

            // Unknown or null names fall back to Display (1). For example " Edit " becomes "edit",
            // so the mode is Edit (2).
            int formType = GetFormTypeFromName(formTypeName);

            var siteOdataOperations = _oDataOperationsFactory.Create(timeout, siteUrl);

            string listBaseQuery = siteOdataOperations.PrepareListBaseQuery(siteUrl, listGuid);

            //accept the base url and list guid, construct the rest query
            string queryURl = $"{listBaseQuery}/renderlistformdata(itemid={id}, formId='{formIdName}', mode={formType})";

            //execute query
            string queryResult = siteOdataOperations.ExecuteRESTSingleResultQueryWithoutParsing(queryURl, HTTPMethodType.POST, token);

            // The RenderListFormData value is itself JSON text, and the lines below parse it
            // again. If the value is missing, jresults is null and the raw response is returned.
            var jresults = JObject.Parse(queryResult)?.SelectToken("d.RenderListFormData")?.ToString();

            if (!string.IsNullOrWhiteSpace(jresults))//safety net
            {
                var fields = JObject.Parse(jresults)?.SelectToken("ListSchema." + planContext?.FieldName + ".Choices");

                // The lookup fallback runs only when the field exists in ListSchema but has no
                // Choices. If the field is missing or already has Choices, the raw response is
                // returned unchanged.
                if (fields == null && JObject.Parse(jresults)?.SelectToken("ListSchema." + planContext?.FieldName) != null)//if not found somehow, manually scan for it
                {
                    // The setting is read from the configuration file that belongs to this
                    // assembly's location. When it is absent or empty, the query is capped at 100
                    // items.
                    string maxChoiceCount = ConfigurationManager.OpenExeConfiguration(Assembly.GetExecutingAssembly().Location).AppSettings.Settings["MaxReturnFields"]?.Value;
                    if (string.IsNullOrEmpty(maxChoiceCount))
                        maxChoiceCount = "100";

                    //get lookup Guid
                    var lookupListGuid = JObject.Parse(jresults)?.SelectToken("ListSchema." + planContext?.FieldName + ".LookupListId").ToString();

                    //get the column holding the display text
                    var displayTextColumn = JObject.Parse(jresults)?.SelectToken("ListSchema." + planContext?.FieldName + ".LookupFieldName").ToString();

                    // When a lookup web URL is present, the lookup list is queried on that site by
                    // its own ID. Without it, the current list's base query is reused.
                    if (JObject.Parse(jresults)?.SelectToken("ListSchema." + planContext?.FieldName + ".LookupWebUrl") != null)
                    {
                        string lookupItemSiteUrl = JObject.Parse(jresults)?.SelectToken("ListSchema." + planContext?.FieldName + ".LookupWebUrl").ToString();

                        Guid lookupListIdGUid = Guid.Parse(lookupListGuid);
                        listBaseQuery = siteOdataOperations.PrepareListBaseQuery(lookupItemSiteUrl, lookupListIdGUid);
                        //run an odata query for the lookup list
                        queryURl = $"{listBaseQuery}/items?$top={maxChoiceCount}&select={planContext.FieldName}/ID,{planContext.FieldName}/Title";
                    }
                    else
                    {
                        // Swaps the current list's GUID text in the URL for the lookup list's
                        // GUID, so the query targets the lookup list on the same site.
                        queryURl = $"{listBaseQuery}/items?$top={maxChoiceCount}&select={planContext.FieldName}/ID,{planContext.FieldName}/Title".Replace(listGuid.ToString(), lookupListGuid);
                    }

                    queryResult = siteOdataOperations.ExecuteRESTSingleResultQueryWithoutParsing(queryURl, HTTPMethodType.GET, token);

                    var rows = JObject.Parse(queryResult)?.SelectToken("d.results");

                    // Each returned row becomes an entry whose LookupId comes from the row's Id
                    // and whose LookupValue comes from the row's display column.
                    var choices = new JArray();
                    foreach (var dictItem in rows)
                    {
                        var choiceItem = new JObject();
                        choiceItem.Add("LookupId", dictItem.SelectToken("Id").ToString());
                        choiceItem.Add("LookupValue", dictItem.SelectToken(displayTextColumn).ToString());

                        choices.Add(choiceItem);
                    }

                    //not all systems can detect the lookup values, so force add them back in
                    JObject jResultSet = JObject.Parse(jresults)?.SelectToken("ListSchema." + planContext?.FieldName);
                    // Parsing the serialized array produces a separate token to attach under the
                    // field schema.
                    var newChoices = JToken.Parse(choices.ToString());
                    jResultSet.Add("Choices", newChoices);

                    // From here on the method returns only this field's schema object with Choices
                    // added, not the whole response.
                    queryResult = jResultSet.ToString();

                }
            }
            return queryResult;
        }

        /// <summary>
        /// Determines the value from the Render List Data Form as Integers
        /// </summary>
        /// <param name="formTypeName"></param>
        /// <returns></returns>
        private int GetFormTypeFromName(string formTypeName)
        {
            // The match ignores surrounding spaces and letter case, and a null name gives null,
            // which reaches the default branch.
            switch (formTypeName?.Trim()?.ToLowerInvariant())
            {
                //INVALID=0, DISPLAY=1, EDIT=2, NEW=3
                case "invalid":
                    return (int)FormType.Invalid;
                case "display":
                    return (int)FormType.Display;
                case "edit":
                    return (int)FormType.Edit;
                case "new":
                    return (int)FormType.New;
                default:
                    // Any unrecognised name is treated as a display form.
                    return (int)FormType.Display;
            }
        }
    }
}
