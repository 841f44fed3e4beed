/*
 * Fetches an sObject description with a GET request and returns the picklist values of one named
 * field.
 */
using System.Collections.Generic;
using System.Linq;
using RestSharp;
using Newtonsoft.Json;
using SourceCode.SmartObjects.Services.Endpoints.Salesforce.RestApi.Config;
using SourceCode.SmartObjects.Services.Endpoints.Salesforce.RestApi.Helpers;
using SourceCode.SmartObjects.Services.Endpoints.Salesforce.RestApi.Model;

namespace SourceCode.SmartObjects.Services.Endpoints.Salesforce.RestApi.Managers
{
    internal class SalesforcePicklistManager : SalesforceResourceManager
    {
        internal SalesforcePicklistManager(SalesforceConfig salesforceConfig) : base(salesforceConfig)
        {
        }

        internal IEnumerable<PicklistValue> ListPicklist(string sObjectUrl, string propertyName)
        {
            var uri = UriCreator.CreateSanitizedPathUri(sObjectUrl);
            var restRequest = CreateRestRequest(uri, Method.GET);

            // Field names are compared with ==, which is ordinal and case-sensitive, so Industry
            // does not match industry; a missing field yields an empty sequence rather than null.
            var sObjectField = JsonConvert
                .DeserializeObject<SObject>(ExecuteRestRequest(restRequest).Content)
                .Fields.FirstOrDefault(i => i.Name == propertyName);

            return sObjectField == null ? Enumerable.Empty<PicklistValue>() : sObjectField.PicklistValues;
        }
    }
}
