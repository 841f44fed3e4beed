/*
 * Wraps the signing service's REST API. Each public call builds a RestSharp request, attaches a
 * bearer token and, for account-scoped calls, a user-context header, points the shared RestClient
 * at the right base URL, then parses the JSON body and returns its "result" node as typed models.
 * Login state lives on the injected IServiceContext. AddAuthorizationHeader logs in when the token
 * is missing or expired, and AddUserContextHeader fills in the default account on first use, so
 * callers need not call Login themselves. When "result" is missing, the body is read as an
 * ErrorResponse and its summary is passed to ThrowHelper.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RestSharp;
using SourceCode.SmartObjects.Services.AssureSign.DTOs;
using SourceCode.SmartObjects.Services.AssureSign.Models;
using SourceCode.SmartObjects.Services.AssureSign.Interfaces;
using SourceCode.SmartObjects.Services.AssureSign.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;
using SourceCode.SmartObjects.Services.AssureSign.Properties;
using System.Net;

namespace SourceCode.SmartObjects.Services.AssureSign.Clients
{
    public class AssureSignClient : IAssureSignClient
    {
        internal const string ApiVersion = "3.7";
        private readonly RestClient client;
        /// <summary>
        /// Omits nulls and default values from request bodies, so unset optional fields never reach
        /// the API. This also drops false, zero and any enum property holding its first member.
        /// </summary>
        private readonly JsonSerializerSettings serializerSettings = new JsonSerializerSettings
        {
            DefaultValueHandling = DefaultValueHandling.Ignore,
            NullValueHandling = NullValueHandling.Ignore
        };

        public AssureSignClient(IServiceContext context)
        {
            this.Context = context;
            // One RestClient serves every call, and its BaseUrl is reassigned per request. Login
            // and user environments use the account host, while template, envelope and submit
            // calls use the environment host.
            this.client = new RestClient();
        }

        /// <summary>
        /// Looks up the configured environment in Constants.ENVIRONMENTS to get the host used for
        /// authentication and user environments.
        /// </summary>
        internal string AccountUrl => Constants.ENVIRONMENTS[this.Context.EnvironmentUrl];

        internal IServiceContext Context { get; private set; }

        /// <summary>
        /// Posts the API credentials to the account host and stores the returned token on the
        /// context, asking for a 60-minute session. Any failure clears the token before reporting,
        /// so the next header build tries to log in again.
        /// </summary>
        public void Login()
        {
            client.BaseUrl = new Uri($"https://{AccountUrl}/api/v{ApiVersion}/");

            IRestRequest request = new RestRequest("authentication/apiUser", Method.POST, DataFormat.Json);
            var body = new ApiRequest { Request = new AuthenticateApiUserRequest { ApiUsername = this.Context.ApiUsername, Key = this.Context.ApiKey, ContextUsername = this.Context.ContextUsername, SessionLengthInMinutes = 60 } };
            request.AddParameter("application/json", JsonConvert.SerializeObject(body, serializerSettings), ParameterType.RequestBody);
            IRestResponse response = this.client.Execute(request);
            // JObject.Parse throws on a body that is not JSON, such as an empty response.
            JObject json = JObject.Parse(response.Content);
            var result = json["result"]?.ToObject<AuthenticateApiUserResult>();
            if (result != null && !String.IsNullOrEmpty(result.Token))
            {
                this.Context.SessionToken = result.Token;
            }
            else
            {
                this.Context.SessionToken = null;
                var error = json.ToObject<ErrorResponse>();
                // An UNAUTHORIZED code, compared case-insensitively through ToUpper, is reported
                // as invalid credentials. Otherwise the server summary is used, with the resource
                // authentication message as the last fallback.
                if (error != null && error.ErrorCode.ToUpper() == "UNAUTHORIZED")
                {
                    ThrowHelper.ThrowServiceCredentialsInvalid(error.Summary);
                }
                else if (error != null && !String.IsNullOrEmpty(error.Summary))
                {
                    ThrowHelper.ThrowGenericException(error.Summary);
                }
                else
                {
                    ThrowHelper.ThrowGenericException(Errors.ServiceAuthenticationFailedException);
                }
            }
        }

        /// <summary>
        /// Falls back to the context user when no name is given and reads result.userAccounts. Trim
        /// keeps stray spaces out of the URL path.
        /// </summary>
        public List<UserAccount> GetUserAccounts(string username = "")
        {
            if (String.IsNullOrEmpty(username)) username = this.Context.ContextUsername;
            IRestRequest request = new RestRequest($"users/{username.Trim()}/accounts", Method.GET, DataFormat.Json);
            this.AddAuthorizationHeader(request);
            // Set after AddAuthorizationHeader because a login inside it points the shared client
            // at the account host.
            client.BaseUrl = new Uri($"https://{this.Context.EnvironmentUrl}/api/documentnow/v{ApiVersion}/");
            IRestResponse response = this.client.Execute(request);
            JObject json = JObject.Parse(response.Content);
            var result = json["result"]?["userAccounts"]?.ToObject<List<UserAccount>>();
            if (result == null) ThrowHelper.ThrowGenericException(((JToken)json).ToObject<ErrorResponse>().Summary);
            return result;
        }

        public UserAccount GetDefaultUserAccount(string username = "")
        {
            List<UserAccount> userAccounts = this.GetUserAccounts();
            // Returns null only for an empty list. A non-empty list with no IsDefault entry makes
            // First throw InvalidOperationException.
            if (userAccounts.Count > 0)
                return userAccounts.First(u => u.IsDefault);
            else
                return null;
        }

        public TemplateParsed GetTemplate(string templateID, string accountID = "")
        {
            IRestRequest request = new RestRequest($"templates/{templateID}", Method.GET, DataFormat.Json);
            this.AddAuthorizationHeader(request);
            this.AddUserContextHeader(request, accountID);
            // Set last because AddUserContextHeader may call Login or GetUserAccounts, and both
            // reassign the shared client's BaseUrl.
            client.BaseUrl = new Uri($"https://{this.Context.EnvironmentUrl}/api/documentnow/v{ApiVersion}/");
            IRestResponse response = this.client.Execute(request);
            JObject json = JObject.Parse(response.Content);
            var result = json["result"]?.ToObject<TemplateParsed>();
            if (result == null) ThrowHelper.ThrowGenericException(((JToken)json).ToObject<ErrorResponse>().Summary);
            return result;
        }

        public List<Template> GetTemplates(bool includeArchived = false, bool includeContent = false, string accountID = "")
        {
            IRestRequest request = new RestRequest("templates", Method.GET, DataFormat.Json);
            this.AddAuthorizationHeader(request);
            this.AddUserContextHeader(request, accountID);
            // The flags are sent as "True" or "False" from bool.ToString.
            request.AddQueryParameter("includeArchived", includeArchived.ToString());
            request.AddQueryParameter("includeContent", includeContent.ToString());
            client.BaseUrl = new Uri($"https://{this.Context.EnvironmentUrl}/api/documentnow/v{ApiVersion}/");
            IRestResponse response = this.client.Execute(request);
            JObject json = JObject.Parse(response.Content);
            var result = json["result"]?["templates"]?.ToObject<List<Template>>();
            if (result == null) ThrowHelper.ThrowGenericException(((JToken)json).ToObject<ErrorResponse>().Summary);
            return result;
        }

        /// <summary>
        /// Signer fields in the template content hold bracketed placeholder references. A
        /// placeholder counts as a signer placeholder when "[" + name + "]" equals one of them.
        /// Example: a signer email of "[Signer 1 Email]" matches the placeholder named "Signer 1
        /// Email", so it is dropped here unless includeAll is true.
        /// </summary>
        public List<Placeholder> GetPlaceholders(string templateID, bool includeAll = false, string accountID = "")
        {
            TemplateParsed template = this.GetTemplate(templateID, accountID);
            if (template == null) ThrowHelper.ThrowGenericException(string.Format(Errors.TemplateNotFoundException, templateID));
            // Unset signer fields add null entries, which never equal a formatted name.
            List<string> signerPlaceholderNames = new List<string>(0);
            foreach (var signer in template.Content.Signers)
            {
                signerPlaceholderNames.Add(signer.Name); //signer name
                signerPlaceholderNames.Add(signer.Email); //signer email
                signerPlaceholderNames.Add(signer.MobilePhone); //signer phone
                signerPlaceholderNames.Add(signer.Password); //signer password
                signerPlaceholderNames.Add(signer.SmsAuthPhone); //signer phone
            }
            var templatePlaceholders = template.Placeholders.ToList();
            if (includeAll) return templatePlaceholders;
            return templatePlaceholders.Where(p => !signerPlaceholderNames.Contains(string.Format("[{0}]", p.Name))).ToList();
        }

        /// <summary>
        /// Uses the same bracketed-name test as GetPlaceholders but keeps only the matches.
        /// Together with GetPlaceholders(includeAll: false) it splits the template's placeholders
        /// into two disjoint lists.
        /// </summary>
        public List<Placeholder> GetSignerPlaceholders(string templateID, string accountID = "")
        {
            TemplateParsed template = this.GetTemplate(templateID, accountID);
            if (template == null) ThrowHelper.ThrowGenericException(string.Format(Errors.TemplateNotFoundException, templateID));
            List<string> signerPlaceholderNames = new List<string>(0);
            foreach (var signer in template.Content.Signers)
            {
                signerPlaceholderNames.Add(signer.Name); //signer name
                signerPlaceholderNames.Add(signer.Email); //signer email
                signerPlaceholderNames.Add(signer.MobilePhone); //signer phone
                signerPlaceholderNames.Add(signer.Password); //signer password
                signerPlaceholderNames.Add(signer.SmsAuthPhone); //signer phone
            }
            var templatePlaceholders = template.Placeholders.ToList();
            return templatePlaceholders.Where(p => signerPlaceholderNames.Contains(string.Format("[{0}]", p.Name))).ToList();
        }

        /// <summary>
        /// Unlike the read calls, this checks the HTTP status. A 200 returns the result node, or
        /// null if it is absent. Anything else is parsed as an ErrorResponse, and its details, when
        /// present, are joined with CRLF into a detailed exception.
        /// </summary>
        public SubmitResult Submit(TemplateParsed submissionTemplate, string accountID = "")
        {
            IRestRequest request = new RestRequest("submit", Method.POST, DataFormat.Json);
            this.AddAuthorizationHeader(request);
            this.AddUserContextHeader(request, accountID);
            var body = new ApiRequest { Request = submissionTemplate };
            request.AddParameter("application/json", JsonConvert.SerializeObject(body, serializerSettings), ParameterType.RequestBody);
            client.BaseUrl = new Uri($"https://{this.Context.EnvironmentUrl}/api/documentnow/v{ApiVersion}/");
            IRestResponse response = this.client.Execute(request);
            if (response.StatusCode == HttpStatusCode.OK)
            {
                JObject json = JObject.Parse(response.Content);
                return json["result"]?.ToObject<SubmitResult>();
            }
            else
            {
                var error = JObject.Parse(response.Content).ToObject<ErrorResponse>();
                if (error.Details?.Count() > 0)
                {
                    ThrowHelper.ThrowDetailedException(error.Summary,
                                                       string.Join("\r\n", error.Details));
                }
                else
                {
                    ThrowHelper.ThrowGenericException(error.Summary);
                }
                // Needed because the compiler cannot tell that the ThrowHelper calls do not
                // return.
                return null;
            }
        }

        public List<UserEnvironment> GetUserEnvironments(string username)
        {
            if (String.IsNullOrEmpty(username)) username = this.Context.ContextUsername;
            IRestRequest request = new RestRequest($"users/{username.Trim()}/environments", Method.GET, DataFormat.Json);
            this.AddAuthorizationHeader(request);
            // Uses the account host, like Login, rather than the environment host.
            client.BaseUrl = new Uri($"https://{this.AccountUrl}/api/v{ApiVersion}/");
            IRestResponse response = this.client.Execute(request);
            JObject json = JObject.Parse(response.Content);
            var result = json["result"]?["environments"]?.ToObject<List<UserEnvironment>>();
            if (result == null) ThrowHelper.ThrowGenericException(((JToken)json).ToObject<ErrorResponse>().Summary);
            return result;
        }

        public Envelope GetEnvelope(string envelopeID, string accountID = "")
        {
            IRestRequest request = new RestRequest($"envelopes/{envelopeID}", Method.GET, DataFormat.Json);
            this.AddAuthorizationHeader(request);
            this.AddUserContextHeader(request, accountID);
            client.BaseUrl = new Uri($"https://{this.Context.EnvironmentUrl}/api/documentnow/v{ApiVersion}/");
            IRestResponse response = this.client.Execute(request);
            JObject json = JObject.Parse(response.Content);
            var result = json["result"]?["envelope"]?.ToObject<Envelope>();
            if (result == null) ThrowHelper.ThrowGenericException(((JToken)json).ToObject<ErrorResponse>().Summary);
            return result;
        }

        /// <summary>
        /// Requests the same envelope resource as GetEnvelope but reads result.documents instead of
        /// result.envelope.
        /// </summary>
        public List<Document> GetEnvelopeDocuments(string envelopeID, string accountID = "")
        {
            IRestRequest request = new RestRequest($"envelopes/{envelopeID}", Method.GET, DataFormat.Json);
            this.AddAuthorizationHeader(request);
            this.AddUserContextHeader(request, accountID);
            client.BaseUrl = new Uri($"https://{this.Context.EnvironmentUrl}/api/documentnow/v{ApiVersion}/");
            IRestResponse response = this.client.Execute(request);
            JObject json = JObject.Parse(response.Content);
            var result = json["result"]?["documents"]?.ToObject<List<Document>>();
            if (result == null) ThrowHelper.ThrowGenericException(((JToken)json).ToObject<ErrorResponse>().Summary);
            return result;
        }

        /// <summary>
        /// Logs in when there is no token or TokenValidator reports it expired. It then replaces
        /// any existing Authorization parameter, so a reused request never carries two tokens.
        /// </summary>
        private void AddAuthorizationHeader(IRestRequest request)
        {
            if (this.Context.SessionToken == null || TokenValidator.HasExpired(this.Context.SessionToken))
                this.Login();
            Parameter[] auth_params = request.Parameters.Where(i => i.Name == "Authorization").ToArray();
            foreach (Parameter auth in auth_params)
            {
                request.Parameters.Remove(auth);
            }
            request.AddHeader("Authorization", "Bearer " + this.Context.SessionToken);
        }

        /// <summary>
        /// On first use, caches the default account's ID and name on the context. An explicit
        /// accountID overrides the cached one for this request only. The header is user:account;
        /// for example, ContextUsername "svc" with account "A1" gives "svc:A1".
        /// </summary>
        private void AddUserContextHeader(IRestRequest request, string accountID = "")
        {
            if (this.Context.AccountID == null)
            {
                var defaultAccount = this.GetDefaultUserAccount("");
                this.Context.AccountID = defaultAccount.AccountID;
                this.Context.AccountName = defaultAccount.AccountName;
            }
            if (String.IsNullOrEmpty(accountID)) accountID = this.Context.AccountID;
            Parameter[] auth_params = request.Parameters.Where(i => i.Name == "X-AS-UserContext").ToArray();
            foreach (Parameter auth in auth_params)
            {
                request.Parameters.Remove(auth);
            }
            request.AddHeader("X-AS-UserContext", string.Format("{0}:{1}", this.Context.ContextUsername, accountID));
        }
    } 
}
