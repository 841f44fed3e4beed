/*
 * Sends POST requests to Salesforce Apex REST endpoints for lead conversion, record merge and
 * undelete, building each path from the Apex base path plus an operation path taken from
 * resources. Each call deserializes the response body and turns a response whose Success is false
 * into an InvalidOperationException carrying its error message. Request creation, execution and
 * the JSON serializer settings come from the base SalesforceResourceManager.
 */
using System;
using Newtonsoft.Json;
using RestSharp;
using SourceCode.SmartObjects.Services.Endpoints.Salesforce.RestApi.Config;
using SourceCode.SmartObjects.Services.Endpoints.Salesforce.RestApi.Helpers;
using SourceCode.SmartObjects.Services.Endpoints.Salesforce.RestApi.Model;
using System.Linq;
using SourceCode.SmartObjects.Services.Endpoints.Salesforce.Properties;

namespace SourceCode.SmartObjects.Services.Endpoints.Salesforce.RestApi.Managers
{
    internal class SalesforceApexManager : SalesforceResourceManager
    {
        private readonly string _apexServicePath = Resources.DefaultApexPathV1;
        private readonly string _convertLeadPath = Resources.DefaultConvertLeadPath;
        private readonly string _mergePath = Resources.DefaultMergePath;
        private readonly string _undeletePath = Resources.DefaultUndeletePath;

        internal SalesforceApexManager(SalesforceConfig salesforceConfig) : base(salesforceConfig)
        {
        }

        private string ApexServicePath => _apexServicePath;
        private string ConvertLeadPath => _convertLeadPath;
        private string MergePath => _mergePath;
        private string UndeletePath => _undeletePath;

        internal LeadConvertResponse ConvertLead(LeadConvertRequest leadConvertRequest)
        {
            var uri = UriCreator.CreateSanitizedPathUri(ApexServicePath, ConvertLeadPath);

            // Create REST request
            var restRequest = CreateRestRequest(uri, Method.POST);

            // Serialize the request content
            var serializedContent = JsonConvert.SerializeObject(leadConvertRequest, _jsonSerializerSettings);
            // The whole LeadConvertRequest is sent as the JSON body.
            restRequest.AddParameter("application/json", serializedContent, ParameterType.RequestBody);

            var leadConvertResponse = JsonConvert.DeserializeObject<LeadConvertResponse>(ExecuteRestRequest(restRequest).Content);

            if (!leadConvertResponse.Success)
                throw new InvalidOperationException(leadConvertResponse.GetErrorMessage());

            return leadConvertResponse;
        }

        internal MergeResponse Merge(MergeRequest mergeRequest)
        {
            // The record id to keep goes into the path, while only MergeIds form the JSON body.
            var uri = UriCreator.CreateSanitizedPathUri(ApexServicePath, MergePath, mergeRequest.Id);

            // Create REST request
            var restRequest = CreateRestRequest(uri, Method.POST);

            // Serialize the request content
            var serializedContent = JsonConvert.SerializeObject(mergeRequest.MergeIds, _jsonSerializerSettings);
            restRequest.AddParameter("application/json", serializedContent, ParameterType.RequestBody);

            // The endpoint answers with an array; only its first element is checked, and an empty
            // array raises ArgumentException before Success is read.
            var mergeResponse = JsonConvert.DeserializeObject<MergeResponse[]>(ExecuteRestRequest(restRequest).Content).FirstOrDefault();

            if (mergeResponse == null)
                throw new ArgumentException(nameof(mergeResponse));

            if (!mergeResponse.Success)
                throw new InvalidOperationException(mergeResponse.GetErrorMessage());

            return mergeResponse;
        }

        internal UndeleteResponse Undelete(string id)
        {
            // Remove any character that would traverse URLs
            id = id.Replace(".", "").Replace("/", "").Replace("\\", "");
            // After the stripping above, an id such as ../a/b becomes ab, so it adds no extra path
            // segments; a null id fails on the first Replace.
            var uri = UriCreator.CreateSanitizedPathUri(ApexServicePath, UndeletePath, id);

            // Create REST request
            var restRequest = CreateRestRequest(uri, Method.POST);

            // Unlike Merge, the response here is a single object rather than an array.
            var undeleteResponse = JsonConvert.DeserializeObject<UndeleteResponse>(ExecuteRestRequest(restRequest).Content);

            if (!undeleteResponse.Success)
                throw new InvalidOperationException(undeleteResponse.GetErrorMessage());

            return undeleteResponse;
        }
    }
}
