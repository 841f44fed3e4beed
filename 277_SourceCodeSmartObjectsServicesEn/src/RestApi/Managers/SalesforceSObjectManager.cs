/*
 * Performs record-level Salesforce operations: SOQL counts and queries, create, read, update and
 * delete by id, deleted and updated record listings for a date range, and blob downloads. Each
 * method builds a sanitized path URI, makes an authorised JSON request through the base class, and
 * runs it with ExecuteRestRequest. That call throws on an error response, so callers see failures
 * as exceptions. Methods that address a single record strip path characters from the id before
 * building its URI. Paged query results go through ExecuteCollectionRestRequest, which follows
 * next-records links.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RestSharp;
using SourceCode.SmartObjects.Services.Endpoints.Salesforce.RestApi.Config;
using SourceCode.SmartObjects.Services.Endpoints.Salesforce.RestApi.Extensions;
using SourceCode.SmartObjects.Services.Endpoints.Salesforce.RestApi.Helpers;
using SourceCode.SmartObjects.Services.Endpoints.Salesforce.RestApi.Model;
using System;
using System.Collections.Generic;

namespace SourceCode.SmartObjects.Services.Endpoints.Salesforce.RestApi.Managers
{
    /// <summary>
    /// Handles operations on the salesforce objects and query responses.
    /// </summary>
    internal class SalesforceSObjectManager : SalesforceResourceManager
    {
        internal SalesforceSObjectManager(SalesforceConfig salesforceConfig) : base(salesforceConfig)
        {
        }

        internal int CountSoqlResults(bool? includeDeleted, string filter)
        {
            var url = "query";
            // Only an explicit true selects queryAll, so null and false both use the plain query
            // endpoint.
            if (includeDeleted.HasValue && includeDeleted.Value)
                url = "queryAll";
            var uri = UriCreator.CreateSanitizedPathUri(_salesforceConfig.RestApiVersion, url);
            var request = CreateRestRequest(uri, Method.GET);
            // The SOQL text goes as the q query-string parameter; only the response's TotalSize is
            // read, not its records.
            request.AddParameter("q", filter, RestSharp.ParameterType.QueryString);
            var response = ExecuteRestRequest(request);
            var queryResponse = JsonConvert.DeserializeObject<QueryResponse>(response.Content);

            return queryResponse.TotalSize;
        }

        internal CreateResponse CreateSObject(string sObjectUrl, string json)
        {
            var uri = UriCreator.CreateSanitizedPathUri(sObjectUrl);
            var request = CreateRestRequest(uri, Method.POST);
            request.AddParameter("application/json", json, RestSharp.ParameterType.RequestBody);
            var response = ExecuteRestRequest(request);

            var createResponse = JsonConvert.DeserializeObject<CreateResponse>(response.Content);
            // A response that parses but reports failure becomes an Exception whose message is the
            // id followed by each error on its own line.
            if (!createResponse.Success)
            {
                throw new Exception(createResponse.GetErrorMessage());
            }
            return createResponse;
        }

        internal void DeleteSObject(string sObjectUrl, string id)
        {
            // Removing '.', '/' and '\' keeps the id a single path segment under sObjectUrl; for
            // example, '../001x' becomes '001x'.
            id = id.Replace(".", "").Replace("/", "").Replace("\\", "");
            var uri = UriCreator.CreateSanitizedPathUri(sObjectUrl, id);
            var request = CreateRestRequest(uri, Method.DELETE);
            ExecuteRestRequest(request);
        }

        internal System.Collections.Generic.IEnumerable<JToken> ExecuteSoql(bool? includeDeleted, string filter)
        {
            var url = "query";
            if (includeDeleted.HasValue && includeDeleted.Value)
                url = "queryAll";
            var uri = UriCreator.CreateSanitizedPathUri(_salesforceConfig.RestApiVersion, url);
            var request = CreateRestRequest(uri, Method.GET);
            request.AddParameter("q", filter, RestSharp.ParameterType.QueryString);
            // Unlike CountSoqlResults, this returns every record from every page rather than the
            // total size.
            return ExecuteCollectionRestRequest(request);
        }

        internal DeletedRecordsResponse ListDeletedSObject(string sObjectUrl, DateTime? startDate, DateTime? endDate)
        {
            var uri = UriCreator.CreateSanitizedPathUri(sObjectUrl, "deleted");
            var request = CreateRestRequest(uri, Method.GET);
            // Both bounds go as query-string values formatted by ConvertToString.
            request.AddParameter("start", startDate.ConvertToString(), RestSharp.ParameterType.QueryString);
            request.AddParameter("end", endDate.ConvertToString(), RestSharp.ParameterType.QueryString);
            var response = ExecuteRestRequest(request);

            return JsonConvert.DeserializeObject<DeletedRecordsResponse>(response.Content);
        }

        internal UpdatedRecordsResponse ListUpdatedSObject(string sObjectUrl, DateTime? startDate, DateTime? endDate)
        {
            var uri = UriCreator.CreateSanitizedPathUri(sObjectUrl, "updated");
            var request = CreateRestRequest(uri, Method.GET);
            request.AddParameter("start", startDate.ConvertToString(), RestSharp.ParameterType.QueryString);
            request.AddParameter("end", endDate.ConvertToString(), RestSharp.ParameterType.QueryString);
            var response = ExecuteRestRequest(request);
            return JsonConvert.DeserializeObject<UpdatedRecordsResponse>(response.Content);
        }

        internal string LoadBlob(string blobFieldUrl)
        {
            var uri = UriCreator.CreateSanitizedPathUri(blobFieldUrl);
            var request = CreateRestRequest(uri, Method.GET);

            var response = ExecuteRestRequest(request);
            // Reads the raw bytes rather than Content, so binary bodies survive, and returns them
            // Base64 encoded.
            return Convert.ToBase64String(response.RawBytes);
        }

        internal JToken LoadSObject(string sObjectUrl, string id)
        {
            id = id.Replace(".", "").Replace("/", "").Replace("\\", "");
            var uri = UriCreator.CreateSanitizedPathUri(sObjectUrl, id);
            var request = CreateRestRequest(uri, Method.GET);
            var response = ExecuteRestRequest(request);

            // Parsed as a generic token, so any object's fields come back without a typed model.
            return JToken.Parse(response.Content);
        }

        internal void UpdateSObject(string sObjectUrl, string id, string json)
        {
            id = id.Replace(".", "").Replace("/", "").Replace("\\", "");
            var uri = UriCreator.CreateSanitizedPathUri(sObjectUrl, id);
            // No response body is read here; an error response throws from ExecuteRestRequest.
            var request = CreateRestRequest(uri, Method.PATCH);
            request.AddParameter("application/json", json, RestSharp.ParameterType.RequestBody);
            ExecuteRestRequest(request);
        }
    }
}
