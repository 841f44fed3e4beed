/*
 * Wraps the cloud-storage REST API for files, folders, search and storage, sending each call
 * through RestSharp to the base URL taken from the broker configuration. Every public request
 * method follows the same path: CheckAllDependencies, argument checks, GetAuthorizedRequest (which
 * attaches the OAuth token and the default query options), a new RestClient for the call, and then
 * HandleErrorMessages. The fluent setters change instance state that SetupDefaultRequest reads
 * when a request is built. They must therefore be called before the request method, and they stay
 * in effect for later calls on the same instance.
 */
using System;
using System.Net;
using System.Text;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using RestSharp;

using SourceCode.SmartObjects.Services.Endpoints.CloudStorage.Extensions;
using SourceCode.SmartObjects.Services.Endpoints.CloudStorage.Properties;
using SourceCode.SmartObjects.Services.Endpoints.CloudStorage.Utilities;
using SourceCode.SmartObjects.Services.Endpoints.CloudStorage.Wrappers.Interfaces;

namespace SourceCode.SmartObjects.Services.Endpoints.CloudStorage
{
    using static System.FormattableString;

    internal class CloudElementsClient : ICloudElementsClient
    {
        private readonly IBrokerConfiguration _brokerConfiguration;
        private readonly IRestSharpFactory _restSharpFactory;
        /// <summary>
        /// Captured once, at construction. If it is empty, every request method throws in
        /// CheckAllDependencies.
        /// </summary>
        private readonly string _oAuthToken;

        /// <summary>
        /// Zero (the default) or a negative value leaves the setting out of the nextPage pagination
        /// parameter.
        /// </summary>
        private int _pageSize;
        private int _pageNumber;
        /// <summary>
        /// Both flags start as true, so isoDates=true and fetchTags=true are sent unless a caller
        /// turns them off.
        /// </summary>
        private bool _includeIsoDates = true;
        private bool _includeFetchTags = true;

        public CloudElementsClient(IBrokerConfiguration brokerConfiguration, IServiceConfiguration serviceConfiguration, IRestSharpFactory restSharpFactory)
        {
            _brokerConfiguration = brokerConfiguration;
            _restSharpFactory = restSharpFactory;
            // Null-conditional access leaves the token null when the configuration or its
            // authentication is missing. This is caught later, in CheckAllDependencies, rather
            // than here.
            _oAuthToken = serviceConfiguration?.ServiceAuthentication?.OAuthToken;
        }

        public IRestResponse DeleteFiles(string filePath)
        {
            CheckAllDependencies();
            filePath.CheckString(nameof(filePath));

            // The response is returned whatever its status; HandleErrorMessages only rewrites its
            // Content.
            IRestRequest request = GetAuthorizedRequest("files", Method.DELETE);
            request.Parameters.Add(new Parameter("path", filePath, ParameterType.QueryString));
            // A new RestClient is built for each call from the current base URL, so
            // CeElementsBaseUrl is read, and can throw, on every request.
            IRestResponse response = _restSharpFactory.CreateRestClient(_brokerConfiguration.CeElementsBaseUrl).Execute(request);
            return HandleErrorMessages(response);
        }

        public IRestResponse GetFilesMetadata(string filePath)
        {
            CheckAllDependencies();
            filePath.CheckString(nameof(filePath));

            IRestRequest request = GetAuthorizedRequest("files/metadata", Method.GET);
            request.Parameters.Add(new Parameter("path", filePath, ParameterType.QueryString));
            IRestResponse response = _restSharpFactory.CreateRestClient(_brokerConfiguration.CeElementsBaseUrl).Execute(request);
            return HandleErrorMessages(response);
        }

        public IRestResponse PatchFilesMetadata(string sourceFqn, string destFqn, JArray inputTags)
        {
            CheckAllDependencies();
            sourceFqn.CheckString(nameof(sourceFqn));

            IRestRequest request = GetAuthorizedRequest("files/metadata", Method.PATCH);
            request.AddParameter("path", sourceFqn, ParameterType.QueryString);
            // The JSON body carries the destination path and the tags, while the query-string path
            // names the item being changed.
            request.AddParameter("application/json", JsonConvert.SerializeObject(new ConditionalBody { path = destFqn, tags = inputTags }), ParameterType.RequestBody);
            IRestResponse response = _restSharpFactory.CreateRestClient(_brokerConfiguration.CeElementsBaseUrl).Execute(request);
            return HandleErrorMessages(response);
        }

        public IRestResponse UploadFile(string filePath, byte[] file, bool? chunkedUpload = null)
        {
            CheckAllDependencies();
            filePath.CheckString(nameof(filePath));
            string fileName = filePath.GetFileName();

            IRestRequest request = GetAuthorizedRequest("files", Method.POST);
            request.AddParameter("path", filePath, ParameterType.QueryString);
            // The bytes are sent as a multipart part named "file", with the name derived from
            // filePath by GetFileName.
            request.AddFile("file", file, fileName, "multipart/form-data");
            // 3,600,000 milliseconds is 60 minutes.
            request.Timeout = 3600_000; // 1 hr.

            // chunkedUpload is added only when the caller passes a value; null leaves it off the
            // query string.
            if (chunkedUpload != null)
            {
                request.AddParameter("chunkedUpload", chunkedUpload.Value, ParameterType.QueryString);
            }

            IRestResponse response = _restSharpFactory.CreateRestClient(_brokerConfiguration.CeElementsBaseUrl).Execute(request);
            return HandleErrorMessages(response);
        }

        public IRestResponse CopyFile(string sourceFqn, string destFqn)
        {
            CheckAllDependencies();
            sourceFqn.CheckString(nameof(sourceFqn));
            destFqn.CheckString(nameof(destFqn));

            IRestRequest request = GetAuthorizedRequest("files/copy", Method.POST);
            request.AddParameter("path", sourceFqn, ParameterType.QueryString);
            // The destination goes in a JSON body built with JsonConvert, while the source stays
            // in the query string.
            request.AddParameter("application/json", JsonConvert.SerializeObject(new { path = destFqn }), ParameterType.RequestBody);
            IRestResponse response = _restSharpFactory.CreateRestClient(_brokerConfiguration.CeElementsBaseUrl).Execute(request);
            return HandleErrorMessages(response);
        }

        public IRestResponse GetFolderMetadata(string folderPath)
        {
            CheckAllDependencies();
            folderPath.CheckString(nameof(folderPath));

            IRestRequest request = GetAuthorizedRequest("folders/metadata", Method.GET);
            request.AddParameter("path", folderPath, ParameterType.QueryString);
            IRestResponse response = _restSharpFactory.CreateRestClient(_brokerConfiguration.CeElementsBaseUrl).Execute(request);
            return HandleErrorMessages(response);
        }

        public IRestResponse CreateFolder(string destinationFolderPath)
        {
            CheckAllDependencies();
            destinationFolderPath.CheckString(nameof(destinationFolderPath));

            IRestRequest request = GetAuthorizedRequest("folders", Method.POST);
            request.AddParameter("application/json", JsonConvert.SerializeObject(new { path = destinationFolderPath }), ParameterType.RequestBody);
            IRestResponse response = _restSharpFactory.CreateRestClient(_brokerConfiguration.CeElementsBaseUrl).Execute(request);
            return HandleErrorMessages(response);
        }

        public IRestResponse CopyFolder(string sourcePath, string destPath)
        {
            CheckAllDependencies();
            sourcePath.CheckString(nameof(sourcePath));
            destPath.CheckString(nameof(destPath));

            IRestRequest request = GetAuthorizedRequest("folders/copy", Method.POST);
            // This must be set before AddBody, because AddBody picks the serializer from
            // RequestFormat. Here RestSharp serializes the body itself instead of JsonConvert.
            request.RequestFormat = DataFormat.Json;
            request.AddParameter("path", sourcePath, ParameterType.QueryString);
            request.AddBody(new { path = destPath });
            IRestResponse response = _restSharpFactory.CreateRestClient(_brokerConfiguration.CeElementsBaseUrl).Execute(request);
            return HandleErrorMessages(response);
        }

        public IRestResponse PatchFoldersMetadata(string sourcePath, string destPath, JArray inputTags)
        {
            CheckAllDependencies();
            sourcePath.CheckString(nameof(sourcePath));
            destPath.CheckString(nameof(destPath));

            IRestRequest request = GetAuthorizedRequest("folders/metadata", Method.PATCH);
            request.AddParameter("path", sourcePath, ParameterType.QueryString);
            request.AddParameter("application/json", JsonConvert.SerializeObject(new ConditionalBody { path = destPath, tags = inputTags }), ParameterType.RequestBody);
            IRestResponse response = _restSharpFactory.CreateRestClient(_brokerConfiguration.CeElementsBaseUrl).Execute(request);
            return HandleErrorMessages(response);
        }

        public IRestResponse DownloadFile(string filePath)
        {
            CheckAllDependencies();
            filePath.CheckString(nameof(filePath));

            IRestRequest request = GetAuthorizedRequest("files", Method.GET);
            request.AddParameter("path", filePath, ParameterType.QueryString);
            IRestResponse response = _restSharpFactory.CreateRestClient(_brokerConfiguration.CeElementsBaseUrl).Execute(request);
            return HandleErrorMessages(response);
        }

        public IRestResponse DeleteFolder(string folderPath)
        {
            CheckAllDependencies();
            folderPath.CheckString(nameof(folderPath));

            IRestRequest request = GetAuthorizedRequest("folders", Method.DELETE);
            request.AddParameter("path", folderPath, ParameterType.QueryString);
            IRestResponse response = _restSharpFactory.CreateRestClient(_brokerConfiguration.CeElementsBaseUrl).Execute(request);
            return HandleErrorMessages(response);
        }

        public IRestResponse GetFolderContents(string folderPath)
        {
            CheckAllDependencies();
            folderPath.CheckString(nameof(folderPath));

            IRestRequest request = GetAuthorizedRequest("folders/contents", Method.GET);
            request.AddParameter("path", folderPath, ParameterType.QueryString);
            IRestResponse response = _restSharpFactory.CreateRestClient(_brokerConfiguration.CeElementsBaseUrl).Execute(request);
            return HandleErrorMessages(response);
        }

        public IRestResponse Search(string path, string keywords)
        {
            CheckAllDependencies();

            IRestRequest request = GetAuthorizedRequest("search", Method.GET);
            // Both filters are optional. Null leaves a parameter out, but an empty string is still
            // sent.
            if (path != null) { request.AddParameter("path", path, ParameterType.QueryString); }
            if (keywords != null) { request.AddParameter("text", keywords, ParameterType.QueryString); }
            IRestResponse response = _restSharpFactory.CreateRestClient(_brokerConfiguration.CeElementsBaseUrl).Execute(request);
            return HandleErrorMessages(response);
        }

        public IRestResponse GetStorage()
        {
            CheckAllDependencies();

            // Storage requests drop isoDates and fetchTags. Because these are instance fields,
            // later requests on this client also go out without them until they are switched back
            // on.
            IncludeIsoDates(false);
            IncludeFetchTags(false);
            IRestRequest request = GetAuthorizedRequest("storage", Method.GET);
            IRestResponse response = _restSharpFactory.CreateRestClient(_brokerConfiguration.CeElementsBaseUrl).Execute(request);
            return HandleErrorMessages(response);
        }

        /// <summary>
        /// Each fluent setter returns this so calls can chain, for example
        /// WithPageSize(50).WithPageNumber(2).GetFolderContents(path).
        /// </summary>
        public ICloudElementsClient IncludeIsoDates(bool isoDates)
        {
            _includeIsoDates = isoDates;
            return this;
        }

        public ICloudElementsClient IncludeFetchTags(bool fetchTags)
        {
            _includeFetchTags = fetchTags;
            return this;
        }

        public ICloudElementsClient WithPageSize(int pageSize)
        {
            _pageSize = pageSize;
            return this;
        }

        public ICloudElementsClient WithPageNumber(int pageNumber)
        {
            _pageNumber = pageNumber;
            return this;
        }

        /// <summary>
        /// Only a 200 OK response passes through untouched; any other status, including other 2xx
        /// codes, goes through the parsing below. There the body must be JSON, or JObject.Parse
        /// throws. When the body has a non-blank message, Content is replaced by it, with
        /// providerMessage added in parentheses when present. For example, "Not found" with "path
        /// missing" becomes "Not found (path missing)".
        /// </summary>
        public IRestResponse HandleErrorMessages(IRestResponse response)
        {
            response.CheckNull(nameof(response));
            if (response.StatusCode == HttpStatusCode.OK)
                return response;

            JObject errorObject = JObject.Parse(response.Content);
            string message = (string)errorObject["message"];
            string providerMessage = (string)errorObject["providerMessage"];

            // Without a message the original body is left as it was.
            if (string.IsNullOrWhiteSpace(message))
                return response;

            response.Content = !string.IsNullOrWhiteSpace(providerMessage)
                ? Invariant($"{message} ({providerMessage})")
                : message;
            
            return response;
        }

        private IRestRequest GetAuthorizedRequest(string resource, Method method)
        {
            // The header value is the token exactly as stored; no scheme prefix is added here.
            resource.CheckString(nameof(resource));

            IRestRequest request = _restSharpFactory.CreateRestRequest(resource, method);
            request.AddHeader("Authorization", _oAuthToken);
            // Defaults are applied to every request, whatever its resource, so each one carries
            // the current flag and paging state.
            SetupDefaultRequest(request);
            return request;
        }

        private void SetupDefaultRequest(IRestRequest request)
        {
            if (_includeIsoDates)
            {
                request.AddParameter("isoDates", true, ParameterType.QueryString);
            }

            if (_includeFetchTags)
            {
                request.AddParameter("fetchTags", true, ParameterType.QueryString);
            }

            // For example, page 2 and pageSize 50 give
            // {"page":2,"pageSize":50,"providerNextPage":""}, which is UTF-8 encoded, Base64
            // encoded and sent as nextPage. With both values at zero the object stays empty and no
            // nextPage is sent.
            JObject pagination = new JObject();

            if (_pageNumber > 0)
            {
                pagination.Add("page", _pageNumber);
            }

            if (_pageSize > 0)
            {
                pagination.Add("pageSize", _pageSize);
            }

            if (pagination.HasValues)
            {
                // providerNextPage is added only after HasValues has been checked, so it can never
                // by itself cause a nextPage parameter.
                pagination.Add("providerNextPage", "");
                byte[] bytes = Encoding.UTF8.GetBytes(pagination.ToString());
                request.AddParameter("nextPage", Convert.ToBase64String(bytes), ParameterType.QueryString);
            }
        }

        private void CheckAllDependencies()
        {
            // Runs before any request is built, so a missing collaborator or token ends in
            // InvalidOperationException instead of an HTTP call.
            if ((_brokerConfiguration == null) || (_restSharpFactory == null))
            {
                throw new InvalidOperationException(string.Format(Resources.ErrorRequiredDependenciesNotSet, nameof(CloudElementsClient)));
            }

            if (string.IsNullOrWhiteSpace(_oAuthToken))
            {
                throw new InvalidOperationException(Resources.ErrorOAuthTokenIsRequired);
            }
        }
    }
}
