/*
 * Wraps the DocuSign REST API for templates, views, documents, envelopes, folders, recipients and
 * tabs. Each call becomes an authenticated HTTP request, and each JSON reply becomes data objects.
 * Building a client needs a context and logs in at once: EnsureLoggedIn takes a CachedUserItem for
 * the account and identity from DsCache, or calls Login and stores the account's base URL, and
 * every later request is built on CachedUserItem.BaseUri. Most calls go through Execute,
 * ExecuteRequest or ExecuteToObject, which add the header from AddAuthHeader, send through
 * HttpRequestHandler and run CheckForErrors before the reply is converted. Binary and multipart
 * calls build their own requests but add the same header.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.Caching;
using System.Security.Cryptography.X509Certificates;
using System.Security.Principal;
using System.Web;
using SourceCode.SmartObjects.Services.DocuSign;
using SourceCode.SmartObjects.Services.DocuSign.Extensions;
using SourceCode.SmartObjects.Services.ServiceSDK.Objects;
using SourceCode.SmartObjects.Services.ServiceSDK.Types;

namespace SourceCode.SmartObjects.Services.DocuSign {
    public class DsClient {
        /// <summary>
        /// Created once in the constructor and used to serialize outgoing payloads (envelopes,
        /// recipients, tabs, document metadata), so bodies are camel-cased and null members are
        /// left out.
        /// </summary>
        private readonly JsonSerializerSettings _serializerSettings;

        /// <summary>
        /// Query-string names sent with document downloads; ParamCertificate also serves as the
        /// special document id that GetDocument accepts in place of a number.
        /// </summary>
        private const string ParamWatermark = "watermark";
        private const string ParamEscapeNonASCII = "escape_non_ascii_filenames";
        private const string ParamShowChanges = "show_changes";
        private const string ParamCertificate = "certificate";
        /// <summary>
        /// Header used for Static authentication; its value is the XML credentials block built from
        /// AuthHeaderFormat with the username, password and integrator key filled in.
        /// </summary>
        private const string AuthHeaderKey = "X-DocuSign-Authentication";
        private const string AuthHeaderFormat = "<DocuSignCredentials><Username>{0}</Username><Password>{1}</Password><IntegratorKey>{2}</IntegratorKey></DocuSignCredentials>";
        /// <summary>
        /// Header used for OAuth authentication; its value is "Bearer " followed by the context's
        /// token.
        /// </summary>
        private const string AuthHeaderKeyOauth = "Authorization";
        private const string AuthHeaderFormatOauth = "Bearer {0}";
        /// <summary>
        /// Query-string names used by the envelope status and folder searches; ParamEnvelopeId also
        /// names the envelope id in validation calls.
        /// </summary>
        private const string ParamFromDate = "from_date";
        private const string ParamToDate = "to_date";
        private const string ParamEnvelopeId = "envelopeId";


        /// <summary>
        /// Reads the template list from the Templates path; ExecuteToObject checks the reply for an
        /// error body before deserializing it.
        /// </summary>
        public SourceCode.SmartObjects.Services.DocuSign.Data.Templates.TemplatesInfo GetTemplates() {
            return ExecuteToObject<SourceCode.SmartObjects.Services.DocuSign.Data.Templates.TemplatesInfo>(SourceCode.SmartObjects.Services.DocuSign.Messaging.Paths.Templates, SourceCode.SmartObjects.Services.DocuSign.Messaging.RequestMethod.Get, "", true);
        }
        /// <summary>
        /// Loads one template, then fills TemplateRecipients separately from the raw "recipients"
        /// node, because that node needs RecipientTypeConverter to be read.
        /// </summary>
        public SourceCode.SmartObjects.Services.DocuSign.Data.Templates.TemplateDetail LoadTemplate(string templateId) {
            Require.StringValue("templateId", templateId);
            Verify.NoSpecialCharacters("templateId", templateId);
            Verify.ValidGuid("templateId", templateId);

            // ExecuteRequest both returns the typed object and keeps ContentString, so the same
            // reply can be parsed a second time below.
            SourceCode.SmartObjects.Services.DocuSign.Interfaces.IRestResponse<SourceCode.SmartObjects.Services.DocuSign.Data.Templates.TemplateDetail> response = ExecuteRequest<SourceCode.SmartObjects.Services.DocuSign.Data.Templates.TemplateDetail>(string.Format(SourceCode.SmartObjects.Services.DocuSign.Messaging.Paths.Template, templateId), SourceCode.SmartObjects.Services.DocuSign.Messaging.RequestMethod.Get, "", true);
            var jsonObject = Newtonsoft.Json.Linq.JObject.Parse(response.ContentString);
            // Recipients are read only when the node exists and has children; otherwise
            // TemplateRecipients keeps whatever the plain deserialization gave it.
            if (jsonObject["recipients"] != null && jsonObject["recipients"].HasValues) {
                // A fresh settings object is created so that adding the converter does not change
                // the settings shared by other calls.
                var jsonSettings = CreateDefaultJsonSerializerSettings();
                jsonSettings.Converters.Add(new SourceCode.SmartObjects.Services.DocuSign.JsonConverters.RecipientTypeConverter<SourceCode.SmartObjects.Services.DocuSign.Data.TemplateRecipient>());
                response.ResponseObject.TemplateRecipients = Newtonsoft.Json.JsonConvert.DeserializeObject<List<SourceCode.SmartObjects.Services.DocuSign.Data.TemplateRecipient>>(jsonObject["recipients"].ToString(), jsonSettings);
            }
            return response.ResponseObject;
        }

        /// <summary>
        /// Returns the URL of the sender view for a draft envelope; GetViewUrl does the request
        /// once the id has passed the GUID check.
        /// </summary>
        public string GetSenderUrl(string envelopeId, string returnUrl) {
            Verify.ValidGuid(ParamEnvelopeId, envelopeId);
            return GetViewUrl(string.Format(SourceCode.SmartObjects.Services.DocuSign.Messaging.Paths.ViewSender, envelopeId), returnUrl);
        }
        /// <summary>
        /// Same as GetSenderUrl but asks for the editor view of the envelope.
        /// </summary>
        public string GetEditorUrl(string envelopeId, string returnUrl) {
            Verify.ValidGuid(ParamEnvelopeId, envelopeId);
            return GetViewUrl(string.Format(SourceCode.SmartObjects.Services.DocuSign.Messaging.Paths.ViewEditor, envelopeId), returnUrl);
        }
        /// <summary>
        /// Builds an embedded signing URL for one recipient of an envelope, after finding that
        /// recipient and checking it has a client user id.
        /// </summary>
        public string GetRecipientUrl(string envelopeId, string returnUrl, string recipientId) {
            Verify.ValidGuid(ParamEnvelopeId, envelopeId);
            if (!returnUrl.StartsWith(Uri.UriSchemeHttps, StringComparison.InvariantCultureIgnoreCase) && !returnUrl.StartsWith(Uri.UriSchemeHttp, StringComparison.InvariantCultureIgnoreCase)) {
                returnUrl = Uri.UriSchemeHttps + "://" + returnUrl;
            }
            Verify.ValidWebAddress("returnUrl", returnUrl);
            Verify.StringNotNullOrEmpty("recipientId", recipientId);

            // Reads every recipient of the envelope and picks the one whose id matches exactly;
            // SingleOrDefault throws if two recipients share the id.
            Data.RecipientStatus recipStatus = GetRecipientsStatus(envelopeId)?.SingleOrDefault(p => p.RecipientId == recipientId);
            if (recipStatus == null) {
                ThrowHelper.ThrowRecipientNotFound(recipientId);
            }
            // Only recipients created with a ClientUserId can use an embedded view, so any other
            // recipient is rejected here.
            if (string.IsNullOrEmpty(recipStatus.ClientUserId)) {
                ThrowHelper.ThrowInvalidEmbeddedRecipientException();
            }
            // Request body for the recipient view: the return URL, the recipient's client user id
            // and user id, and "Email" as the authentication method.
            var dataStructure = new JObject();
            dataStructure["returnUrl"] = returnUrl;
            dataStructure["clientUserId"] = recipStatus.ClientUserId;
            dataStructure["authenticationMethod"] = "Email";
            dataStructure["userId"] = recipStatus.UserId;

            // Posted as a string response so ExecuteRequest skips deserialization and the "url"
            // field is read by hand below.
            var response = ExecuteRequest<string>(string.Format(SourceCode.SmartObjects.Services.DocuSign.Messaging.Paths.ViewRecipient, envelopeId), SourceCode.SmartObjects.Services.DocuSign.Messaging.RequestMethod.Post, dataStructure.ToString(), true);
            CheckForErrors(response);
            var result = string.Empty;
            // An empty reply gives an empty string rather than an exception; a non-empty reply
            // must contain a "url" field.
            if (!string.IsNullOrEmpty(response.ContentString)) {
                dataStructure = JObject.Parse(response.ContentString);
                result = dataStructure["url"].ToString();
            }
            return result;
        } 

        /// <summary>
        /// Shared by GetSenderUrl and GetEditorUrl: posts {"returnUrl": ...} to the given view path
        /// and returns the "url" field of the reply, or an empty string when the reply body is
        /// empty.
        /// </summary>
        private string GetViewUrl(string path, string returnUrl) {
            Verify.StringNotNullOrEmpty("path", path);
            // Same scheme rule as GetRecipientUrl: a bare host and path is treated as https.
            if (!returnUrl.StartsWith(Uri.UriSchemeHttps, StringComparison.InvariantCultureIgnoreCase) && !returnUrl.StartsWith(Uri.UriSchemeHttp, StringComparison.InvariantCultureIgnoreCase)) {
                returnUrl = Uri.UriSchemeHttps + "://" + returnUrl;
            }
            Verify.ValidWebAddress("returnUrl", returnUrl);
            
            var data = new JObject();
            data["returnUrl"] = returnUrl;

            var response = ExecuteRequest<string>(path, SourceCode.SmartObjects.Services.DocuSign.Messaging.RequestMethod.Post, data.ToString(), true);
            CheckForErrors(response);
            var result = string.Empty;
            if (!string.IsNullOrEmpty(response.ContentString)) {
                data = JObject.Parse(response.ContentString);
                result = data["url"].ToString();
            }
            return result;
        }


        /// <summary>
        /// Reads the account's brands from the Brands path, with the same error check and
        /// conversion as GetTemplates.
        /// </summary>
        public SourceCode.SmartObjects.Services.DocuSign.Data.BrandsInfo GetBrands() {
            return ExecuteToObject<SourceCode.SmartObjects.Services.DocuSign.Data.BrandsInfo>(SourceCode.SmartObjects.Services.DocuSign.Messaging.Paths.Brands, SourceCode.SmartObjects.Services.DocuSign.Messaging.RequestMethod.Get, "", true);
        }

        /// <summary>
        /// Lists the documents of an envelope by reading the "envelopeDocuments" array of the
        /// reply; the result is null when that token is absent or the body is empty.
        /// </summary>
        public List<SourceCode.SmartObjects.Services.DocuSign.Data.DsEnvelopeDocumentInfo> GetDocuments(string envelopeId) {
            Verify.StringNotNullOrEmpty(ParamEnvelopeId, envelopeId);
            Verify.ValidGuid(ParamEnvelopeId, envelopeId);
            SourceCode.SmartObjects.Services.DocuSign.Interfaces.IRestResponse response = Execute(string.Format(SourceCode.SmartObjects.Services.DocuSign.Messaging.Paths.EnvelopeDocuments, envelopeId), SourceCode.SmartObjects.Services.DocuSign.Messaging.RequestMethod.Get, "", true);
            CheckForErrors(response);
            return ConvertResponseToObject<List<SourceCode.SmartObjects.Services.DocuSign.Data.DsEnvelopeDocumentInfo>>(response, "envelopeDocuments");
        }

        /// <summary>
        /// Uploads one file into an envelope as a multipart PUT and returns the document reference
        /// from the reply, or null when the reply is empty or lists no documents.
        /// </summary>
        public SourceCode.SmartObjects.Services.DocuSign.Data.DsDocumentReference AddDocument(string envelopeId, byte[] fileBytes, string fileName, int documentId = 0, int orderNo = 0) {
            Verify.StringNotNullOrEmpty(ParamEnvelopeId, envelopeId);
            Verify.ValidGuid(ParamEnvelopeId, envelopeId);
            Verify.ValidBytes("fileBytes", fileBytes);
            Verify.StringNotNullOrEmpty("fileName", fileName);

            // A zero documentId or orderNo means "pick the next one". The envelope's current
            // documents are read to find it.
            if (documentId < 1 || orderNo < 1) {
                List<SourceCode.SmartObjects.Services.DocuSign.Data.DsEnvelopeDocumentInfo> documents = GetDocuments(envelopeId);
                // With no documents in the envelope, both values become 1 even if the caller
                // supplied one of them, so the first upload is document 1 in position 1.
                if (documents == null || documents.Count < 1) {
                    documentId = 1;
                    orderNo = 1;
                }
                // Example: existing ids "1" and "2" with documentId 0 give 3; a caller's orderNo
                // of 5 is kept because only zero values are replaced.
                if (documentId == 0) {
                    documentId = GetNextAvailableId(documents);
                }
                if (orderNo == 0) {
                    orderNo = GetNextAvailableOrder(documents);
                }
            }
            // Multipart uploads need their own request type, so this path does not go through
            // Execute, but it still uses the cached base URI and the same auth header.
            var request = new SourceCode.SmartObjects.Services.DocuSign.Messaging.MultipartRestRequest(CachedUserItem.BaseUri.Combine(string.Format(SourceCode.SmartObjects.Services.DocuSign.Messaging.Paths.EnvelopeDocuments, envelopeId))) { Method = SourceCode.SmartObjects.Services.DocuSign.Messaging.RequestMethod.Put, ContentType = "multipart/form-data" };
            AddAuthHeader(request, DsContext);

            // Metadata for the upload: the chosen id as a string, the file name and the order
            // position.
            var document = new SourceCode.SmartObjects.Services.DocuSign.Data.DsDocument {
                DocumentId = documentId.ToString(),
                Name = fileName,
                Order = orderNo
            };

            // The metadata is wrapped as {"documents": [document]} and serialized with the shared
            // settings, so names are camel-cased and nulls dropped.
            var documentsMinimal = new JArray {
                    JToken.FromObject(document, JsonSerializer.Create(_serializerSettings))
                };

            var payloadJsonObj = new JObject {
                    { "documents", documentsMinimal }
                };

            // First part: the JSON metadata as a form-data part with content type
            // application/json.
            var cont1 = new SourceCode.SmartObjects.Services.DocuSign.Messaging.MultipartStringContent(payloadJsonObj.ToString(Newtonsoft.Json.Formatting.Indented), "form-data", "application/json");
            request.Parts.Add(cont1);

            // Second part: the raw file bytes under the name "file", with a content type chosen
            // from the file name's extension.
            var cont2 = new SourceCode.SmartObjects.Services.DocuSign.Messaging.MultipartBinaryContent(fileBytes, "file", SourceCode.SmartObjects.Services.DocuSign.Messaging.HttpRequestHandler.GetFileContentType(Path.GetExtension(fileName)), fileName);
            request.Parts.Add(cont2);

            var handler = new SourceCode.SmartObjects.Services.DocuSign.Messaging.HttpRequestHandler();

            SourceCode.SmartObjects.Services.DocuSign.Interfaces.IRestResponse response = handler.ExecuteMultiPart(request);
            // An empty reply is returned as null before any parsing is tried.
            if (response.ContentString == string.Empty) { return null; }
            // Checks both the root of the reply and the errorDetails of the first returned
            // document, so either a request-level or a per-document error throws.
            CheckForErrors(response, new[] { "", "envelopeDocuments[0].errorDetails" });
            var convertedResult = Newtonsoft.Json.JsonConvert.DeserializeObject<SourceCode.SmartObjects.Services.DocuSign.Data.AddDocumentResponse>(response.ContentString);
            if (convertedResult != null && convertedResult.Documents.Count > 0) { return convertedResult.Documents[0]; }
            return null;
        }

        /// <summary>
        /// Convenience overload that always sends escape_non_ascii_filenames as false.
        /// </summary>
        public byte[] GetDocument(string envelopeId, string documentId, out string fileName, bool showChanges = false) {
            return GetDocument(envelopeId, documentId, out fileName, showChanges, false);
        }

        /// <summary>
        /// Retrieves a single document from an envelope
        /// </summary>
        /// <param name="envelopeId">Envelope Id containing the documents</param>
        /// <param name="documentId">Id of a Document in the Envelope, if documentId = "certificate" then the Certificate of the sender is returned</param>
        /// <param name="showChanges">If showChanges = true, changes will be shown as tracked changes.</param>
        /// <param name="escapeNonASCII">If this parameter is set to true, non-ASCII characters in the file name may be escaped.</param>
        /// <returns>bytes of the file</returns>
        public byte[] GetDocument(string envelopeId, string documentId, out string fileName, bool showChanges = false, bool escapeNonASCII = false) {
            // Besides the GUID checks, documentId must be a positive integer unless it is
            // "certificate" in any letter case.
            Require.StringValue(ParamEnvelopeId, envelopeId);
            Verify.NoSpecialCharacters(ParamEnvelopeId, envelopeId);
            Verify.ValidGuid(ParamEnvelopeId, envelopeId);

            if (!documentId.Equals(ParamCertificate, StringComparison.InvariantCultureIgnoreCase)) {
                Verify.PositiveInteger("documentId", documentId);
            }

            // The envelope id and document id are put into the EnvelopeDocument path; both flags
            // always go on the query string, even when false.
            var request = new SourceCode.SmartObjects.Services.DocuSign.Messaging.RestRequest(CachedUserItem.BaseUri.Combine(string.Format(SourceCode.SmartObjects.Services.DocuSign.Messaging.Paths.EnvelopeDocument, envelopeId, documentId))) { Method = SourceCode.SmartObjects.Services.DocuSign.Messaging.RequestMethod.Get };
            request.AddParameter(ParamEscapeNonASCII, escapeNonASCII, SourceCode.SmartObjects.Services.DocuSign.Messaging.ParameterType.QueryString);
            request.AddParameter(ParamShowChanges, showChanges, SourceCode.SmartObjects.Services.DocuSign.Messaging.ParameterType.QueryString);
            AddAuthHeader(request, DsContext);

            var handler = new SourceCode.SmartObjects.Services.DocuSign.Messaging.HttpRequestHandler();
            // ExecuteBinary returns raw bytes; no JSON error check is run on a binary download.
            SourceCode.SmartObjects.Services.DocuSign.Interfaces.IBinaryResponse response = handler.ExecuteBinary(request);

            // The file name comes from the Content-Disposition header of the reply, with its
            // extension replaced by ".pdf" as shown in ParseFilenamefromContextDisposition.
            fileName = ParseFilenamefromContextDisposition(response.Headers["Content-Disposition"]);

            return response.DataContent;
        }

        /// <summary>
        /// Pulls the file name from a Content-Disposition value and forces a ".pdf" extension.
        /// Example: 'attachment; filename="Contract.docx"' splits on ';', the second item trimmed
        /// starts with "filename=", the text after the first '=' loses its quotes to give
        /// "Contract.docx", and everything from the last '.' is replaced, giving "Contract.pdf".
        /// With no filename item the result is an empty string.
        /// </summary>
        public string ParseFilenamefromContextDisposition(string contentDisposition) {
            string[] items = contentDisposition.Split(Convert.ToChar(";"));
            string filename = string.Empty;
            foreach (string item in items) {
                // Items are trimmed only for this test, so the leading space of an item does not
                // stop the match; if several items match, the last one wins.
                if (item.Trim().StartsWith("filename=", StringComparison.InvariantCultureIgnoreCase)) {

                    // Only the first '=' splits the name, so an '=' inside the name is kept, and
                    // every double quote is removed, not just the outer ones.
                    filename = item.Substring(item.IndexOf("=") + 1).Replace("\"", "");
                    filename = filename.Substring(0, filename.LastIndexOf(".")) + ".pdf";

                }
            }
            return filename;
        }

        /// <summary>
        /// Retrieves a combined (compound) document from the envelope
        /// </summary>
        /// <param name="envelopeId">A valid envelope ID</param>
        /// <returns>bytes of the file</returns>
        public byte[] GetDocumentsCombined(string envelopeId, bool showChanges = false, bool watermark = false, bool certificate = false) {
            Require.StringValue(ParamEnvelopeId, envelopeId);
            Verify.NoSpecialCharacters(ParamEnvelopeId, envelopeId);
            Verify.ValidGuid(ParamEnvelopeId, envelopeId);

            // Downloads all documents of the envelope as one file from the combined path, with the
            // three flags sent as query-string values.
            var request = new SourceCode.SmartObjects.Services.DocuSign.Messaging.RestRequest(CachedUserItem.BaseUri.Combine(string.Format(SourceCode.SmartObjects.Services.DocuSign.Messaging.Paths.EnvelopeDocumentsCombined, envelopeId))) {
                Method = SourceCode.SmartObjects.Services.DocuSign.Messaging.RequestMethod.Get
            };

            AddAuthHeader(request, DsContext);
            request.AddParameter(ParamShowChanges, showChanges, SourceCode.SmartObjects.Services.DocuSign.Messaging.ParameterType.QueryString);
            request.AddParameter(ParamWatermark, watermark, SourceCode.SmartObjects.Services.DocuSign.Messaging.ParameterType.QueryString);
            request.AddParameter(ParamCertificate, certificate, SourceCode.SmartObjects.Services.DocuSign.Messaging.ParameterType.QueryString);

            var handler = new SourceCode.SmartObjects.Services.DocuSign.Messaging.HttpRequestHandler();
            // Like GetDocument, the bytes are returned as they arrive, with no JSON error check.
            SourceCode.SmartObjects.Services.DocuSign.Interfaces.IBinaryResponse response = handler.ExecuteBinary(request);
            return response.DataContent;
        }

        /// <summary>
        /// Deletes one document from an envelope and returns true when the reply deserializes to an
        /// object whose Documents list is present.
        /// </summary>
        public bool DeleteDocument(string envelopeId, int documentId) {
            Verify.StringNotNullOrEmpty(ParamEnvelopeId, envelopeId);
            Verify.ValidGuid(ParamEnvelopeId, envelopeId);
            Verify.PositiveInteger("documentId", documentId);

            // The body listing the document to remove is built by JStructure.ParseDeleteDocument
            // and sent along with the DELETE request.
            var jsonString = SourceCode.SmartObjects.Services.DocuSign.Data.JStructure.ParseDeleteDocument(documentId).ToString();

            var response = ExecuteToObject<SourceCode.SmartObjects.Services.DocuSign.Data.DeleteDocumentsResponse>(string.Format(SourceCode.SmartObjects.Services.DocuSign.Messaging.Paths.EnvelopeDocument, envelopeId, documentId), SourceCode.SmartObjects.Services.DocuSign.Messaging.RequestMethod.Delete, jsonString, true);
            return response != null && response.Documents != null;
        }

        /// <summary>
        /// True only when the whole string parses as a 32-bit integer.
        /// </summary>
        private bool IsNumeric(string value) {
            return int.TryParse(value, out _);
        }

        /// <summary>
        /// Returns one more than the largest numeric document id; ids that do not parse as integers
        /// are skipped. Example: ids "1", "3" and "certificate" give 4.
        /// </summary>
        private int GetNextAvailableId(IEnumerable<SourceCode.SmartObjects.Services.DocuSign.Data.DsDocument> documents) {
            int id = default;
            return documents.Where(p => int.TryParse(p.DocumentId, out id)).Select(p => p.DocumentId).Select(int.Parse).Max() + 1;
        }
        /// <summary>
        /// Returns one more than the largest Order among the documents; for orders 1 and 2 the
        /// result is 3.
        /// </summary>
        private int GetNextAvailableOrder(IEnumerable<SourceCode.SmartObjects.Services.DocuSign.Data.DsDocument> documents) {
            return documents.Select(p => p.Order).Max() + 1;
        }

        /// <summary>
        /// Internal constructor. A null context throws ArgumentNullException, and the login in
        /// EnsureLoggedIn runs before the constructor returns, so creating a client can make a
        /// network call and can throw login errors.
        /// </summary>
        internal DsClient(IDsContext context) {
            if (context == null) {
                throw new ArgumentNullException("context");
            }
            // Setup the context
            DsContext = context;
            // Settings must exist before EnsureLoggedIn so that the client is fully set up once
            // login completes.
            _serializerSettings = CreateDefaultJsonSerializerSettings();

            // Login
            EnsureLoggedIn();
        }

        /// <summary>
        /// Sets CachedUserItem, reusing a cached entry for this account and identity if one exists
        /// and logging in otherwise.
        /// </summary>
        private void EnsureLoggedIn() {
            // Makes sure an account-level cache exists for the account id before its UserCache is
            // read below.
            SourceCode.SmartObjects.Services.DocuSign.Cache.DsCache.EnsureAccountCache(DsContext.AccountId);

            // Attempt to restore the cached user from the context
            string identity = DsContext.AuthenticationMode == AuthMode.Static ? DsContext.Username : DsContext.OAuthToken;
            if (SourceCode.SmartObjects.Services.DocuSign.Cache.DsCache.AccountCache.Get(DsContext.AccountId).UserCache.ContainsKey(identity)) {
                CachedUserItem = SourceCode.SmartObjects.Services.DocuSign.Cache.DsCache.AccountCache.Get(DsContext.AccountId).UserCache.Get(identity);
            } else {
                // Login
                var loginAccount = Login(DsContext).SingleOrDefault(p => p.AccountIdGuid == DsContext.AccountId);
                if (loginAccount == null) {
                    throw new InvalidOperationException(Properties.Errors.InvalidAccoutId);
                }
                // The matched account's BaseUrl becomes the base URI for every later request made
                // by this client.
                var newCachedUserItem = new SourceCode.SmartObjects.Services.DocuSign.Cache.CachedUserItem(identity, new Uri(loginAccount.BaseUrl));
                // AddOrUpdate stores the new entry so that the next client for the same account
                // and identity can skip the login call.
                SourceCode.SmartObjects.Services.DocuSign.Cache.DsCache.AccountCache.Get(DsContext.AccountId).UserCache.AddOrUpdate(newCachedUserItem.Identity, newCachedUserItem);
                CachedUserItem = newCachedUserItem;
            }
        }
        /// <summary>
        /// Gets the context used when creating the client. May be used by the serivce methods that does not have the proper parameterization
        /// to know how they should behave.
        /// </summary>
        internal IDsContext DsContext {
            get;
            private set;
        }
        /// <summary>
        /// Gets the cached user that is currently being used by the client. This is used to speed up processing by
        /// not obtaining new user information for each request.
        /// </summary>
        internal SourceCode.SmartObjects.Services.DocuSign.Cache.CachedUserItem CachedUserItem {
            get;
            private set;
        }

        /// <summary>
        /// Calls the login endpoint on the context's root URI, not a cached base, asking for
        /// account GUIDs, and returns the "loginAccounts" list. The result is null when the reply
        /// is empty or has no accounts.
        /// </summary>
        internal static List<SourceCode.SmartObjects.Services.DocuSign.Data.LoginAccount> Login(IDsContext context) {
            var request = new SourceCode.SmartObjects.Services.DocuSign.Messaging.RestRequest(context.RootUri.Combine(SourceCode.SmartObjects.Services.DocuSign.Messaging.Paths.Login + "?include_account_id_guid=true")) { Method = SourceCode.SmartObjects.Services.DocuSign.Messaging.RequestMethod.Get };
            AddAuthHeader(request, context);
            var reqHandler = new SourceCode.SmartObjects.Services.DocuSign.Messaging.HttpRequestHandler();
            SourceCode.SmartObjects.Services.DocuSign.Interfaces.IRestResponse response = reqHandler.Execute(request);
            if (response.ContentString == string.Empty) { return null; }
            // On an error status, CheckForErrors is given the first chance to throw a detailed
            // exception; if the body holds no recognizable error, a generic exception with the raw
            // body is thrown.
            if (response.Status == SourceCode.SmartObjects.Services.DocuSign.Messaging.ResponseStatus.Error) {
                CheckForErrors(response);// Check if we can figure out what the error actually is
                ThrowHelper.ThrowGenericException(response.ContentString);
            }
            CheckForErrors(response);

            var convertedResult = Newtonsoft.Json.Linq.JToken.Parse(response.ContentString);

            // Only a present, non-empty "loginAccounts" node is deserialized; any other shape
            // returns null.
            if (convertedResult["loginAccounts"] != null && convertedResult["loginAccounts"].HasValues) {
                return Newtonsoft.Json.JsonConvert.DeserializeObject<List<SourceCode.SmartObjects.Services.DocuSign.Data.LoginAccount>>(convertedResult["loginAccounts"].ToString(), CreateDefaultJsonSerializerSettings());
            }

            return null; 
        }

        /// <summary>
        /// Adds the authentication header for the context's mode. OAuth sends "Bearer
        /// &lt;token&gt;" in Authorization; Static sends the XML credentials block in
        /// X-DocuSign-Authentication. Any other mode leaves the header unset and is passed to
        /// ThrowHelper.ThrowServiceAuthenticationModeNotSupported.
        /// </summary>
        private static void AddAuthHeader(SourceCode.SmartObjects.Services.DocuSign.Interfaces.IRestRequest request, IDsContext settings) {
            SourceCode.SmartObjects.Services.DocuSign.Messaging.Parameter autHeader = null;
            if (settings.AuthenticationMode == AuthMode.OAuth) {
                autHeader = new SourceCode.SmartObjects.Services.DocuSign.Messaging.Parameter(AuthHeaderKeyOauth, SourceCode.SmartObjects.Services.DocuSign.Messaging.ParameterType.HttpHeader, string.Format(AuthHeaderFormatOauth, settings.OAuthToken));
            } else if (settings.AuthenticationMode == AuthMode.Static) {
                // The username and password are XML-escaped with SecurityElement.Escape, so
                // characters such as '<' or '&' cannot break the XML elements they are placed in.
                autHeader = new SourceCode.SmartObjects.Services.DocuSign.Messaging.Parameter(AuthHeaderKey, SourceCode.SmartObjects.Services.DocuSign.Messaging.ParameterType.HttpHeader, string.Format(AuthHeaderFormat, System.Security.SecurityElement.Escape(settings.Username), System.Security.SecurityElement.Escape(settings.Password), settings.IntegratorKey));
            }
            if (autHeader != null) { request.AddParameter(autHeader); } else { ThrowHelper.ThrowServiceAuthenticationModeNotSupported(settings.AuthenticationMode.ToString()); }
        }

        /// <summary>
        /// Sends a request, throws on an error body, and converts the whole reply to T. For T of
        /// string, or an empty reply, it returns null, so callers such as SendEnvelope use it only
        /// for the error check.
        /// </summary>
        private T ExecuteToObject<T>(string relativePath, SourceCode.SmartObjects.Services.DocuSign.Messaging.RequestMethod method, string payload = "", bool requiresAuth = true) where T : class {
            SourceCode.SmartObjects.Services.DocuSign.Messaging.RestResponse<T> response = new SourceCode.SmartObjects.Services.DocuSign.Messaging.RestResponse<T>(Execute(relativePath, method, payload, requiresAuth));
            CheckForErrors(response);
            return ConvertResponseToObject<T>(response);
        }

        /// <summary>
        /// Overload that deserializes with the given converters; unlike the overload below, it
        /// deserializes even when T is string.
        /// </summary>
        private SourceCode.SmartObjects.Services.DocuSign.Interfaces.IRestResponse<T> ExecuteRequest<T>(string relativePath, SourceCode.SmartObjects.Services.DocuSign.Messaging.RequestMethod method, Newtonsoft.Json.JsonConverter[] converters, string payload = "", bool requiresAuth = true) where T : class {
            SourceCode.SmartObjects.Services.DocuSign.Messaging.RestResponse<T> response = new SourceCode.SmartObjects.Services.DocuSign.Messaging.RestResponse<T>(Execute(relativePath, method, payload, requiresAuth));
            CheckForErrors(response);
            response.ResponseObject = Newtonsoft.Json.JsonConvert.DeserializeObject<T>(response.ContentString, converters);
            return response;
        }

        /// <summary>
        /// Sends a request and runs the error check. For any T other than string it also
        /// deserializes ContentString into ResponseObject; for string, callers read ContentString
        /// themselves.
        /// </summary>
        private SourceCode.SmartObjects.Services.DocuSign.Interfaces.IRestResponse<T> ExecuteRequest<T>(string relativePath, SourceCode.SmartObjects.Services.DocuSign.Messaging.RequestMethod method, string payload = "", bool requiresAuth = true) where T : class {
            SourceCode.SmartObjects.Services.DocuSign.Messaging.RestResponse<T> response = new SourceCode.SmartObjects.Services.DocuSign.Messaging.RestResponse<T>(Execute(relativePath, method, payload, requiresAuth));
            CheckForErrors(response);
            if (typeof(T) != typeof(string)) {
                response.ResponseObject = Newtonsoft.Json.JsonConvert.DeserializeObject<T>(response.ContentString);
            }
            return response;
        }

        /// <summary>
        /// The common request path: joins the relative path to the cached base URI, adds the auth
        /// header when asked, and sets a payload only when it is non-empty. It returns the reply
        /// without checking for errors.
        /// </summary>
        private SourceCode.SmartObjects.Services.DocuSign.Interfaces.IRestResponse Execute(string relativePath, SourceCode.SmartObjects.Services.DocuSign.Messaging.RequestMethod method, string payload = "", bool requiresAuth = true) {
            SourceCode.SmartObjects.Services.DocuSign.Messaging.RestRequest request = new SourceCode.SmartObjects.Services.DocuSign.Messaging.RestRequest(CachedUserItem.BaseUri.Combine(relativePath)) { Method = method };
            if (requiresAuth) { AddAuthHeader(request, DsContext); }
            if (!string.IsNullOrEmpty(payload)) { request.Payload = payload; }
            SourceCode.SmartObjects.Services.DocuSign.Messaging.HttpRequestHandler reqHandler = new SourceCode.SmartObjects.Services.DocuSign.Messaging.HttpRequestHandler();
            return reqHandler.Execute(request);
        }

        /// <summary>
        /// Converts the whole reply body, with no token path.
        /// </summary>
        private static T ConvertResponseToObject<T>(SourceCode.SmartObjects.Services.DocuSign.Interfaces.IHttpResponse response) {
            return ConvertResponseToObject<T>(response, string.Empty);
        }

        /// <summary>
        /// Returns default for an empty body or when T is string. Otherwise it parses the body and
        /// converts either the root or the token found at tokenPath; a token path that matches
        /// nothing also returns default.
        /// </summary>
        private static T ConvertResponseToObject<T>(SourceCode.SmartObjects.Services.DocuSign.Interfaces.IHttpResponse response, string tokenPath) {
            if (response.ContentString == string.Empty || typeof(T) == typeof(string)) { return default; }
            var result = Newtonsoft.Json.Linq.JToken.Parse(response.ContentString);
            if (string.IsNullOrEmpty(tokenPath)) {
                // Conversion uses fresh default settings, so camel-case names in the reply map
                // onto the data classes' properties.
                return result.Root.ToObject<T>(JsonSerializer.Create(CreateDefaultJsonSerializerSettings()));
            } else {
                if (result.SelectToken(tokenPath) != null) {
                    return result.SelectToken(tokenPath).ToObject<T>(JsonSerializer.Create(CreateDefaultJsonSerializerSettings()));
                } else {
                    return default; 
                }
            }
        }

        /// <summary>
        /// Checks only the root of the reply for an error.
        /// </summary>
        private static void CheckForErrors(SourceCode.SmartObjects.Services.DocuSign.Interfaces.IHttpResponse response) {
            CheckForErrors(response, string.Empty);
        }

        private static void CheckForErrors(SourceCode.SmartObjects.Services.DocuSign.Interfaces.IHttpResponse response, string path) {
            CheckForErrors(response, new[] { path });
        }

        /// <summary>
        /// Throws through ThrowHelper.ThrowDetailException when any given path holds an error
        /// object with a non-empty errorCode or message. A null body, or one that is not valid JSON
        /// such as plain text, returns without throwing. An empty path means the root; paths that
        /// match nothing are skipped.
        /// </summary>
        private static void CheckForErrors(SourceCode.SmartObjects.Services.DocuSign.Interfaces.IHttpResponse response, IEnumerable<string> paths) {
            if (response.ContentString == null) { return; }
            JToken result;
            try {
                result = Newtonsoft.Json.Linq.JToken.Parse(response.ContentString);
            } catch (Exception) {
                return;
            }
            foreach (string path in paths) {
                JToken detail = string.IsNullOrEmpty(path) ? result.Root : result.SelectToken(path);
                if (detail != null) {
                    // The node is read as ErrorDetail; a normal success object usually gives an
                    // ErrorDetail with both fields empty, which does not throw.
                    var errorDetail = Newtonsoft.Json.JsonConvert.DeserializeObject<ErrorDetail>(detail.ToString(), CreateDefaultJsonSerializerSettings());
                    if (errorDetail != null && (!string.IsNullOrEmpty(errorDetail.ErrorCode) || !string.IsNullOrEmpty(errorDetail.Message))) {
                        ThrowHelper.ThrowDetailException(errorDetail);
                    }
                }
            }

        }




        /// <summary>
        /// Returns a new settings object on each call with camel-case names, nulls ignored and
        /// indented output. Because it is new each time, callers can add converters without
        /// affecting other calls.
        /// </summary>
        internal static Newtonsoft.Json.JsonSerializerSettings CreateDefaultJsonSerializerSettings() {
            return new Newtonsoft.Json.JsonSerializerSettings() {
                ContractResolver = new Newtonsoft.Json.Serialization.CamelCasePropertyNamesContractResolver(),
                NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore,
                Formatting = Newtonsoft.Json.Formatting.Indented
            };
        }

        /// <summary>
        /// Maps a JSON tab array name such as "signHereTabs" to its TabType, ignoring letter case;
        /// any name not listed falls back to TabType.Approve.
        /// </summary>
        internal static SourceCode.SmartObjects.Services.DocuSign.Data.TabType ToTabType(string jsonArrayName) {
            var documentType = SourceCode.SmartObjects.Services.DocuSign.Data.TabType.Approve;
            switch (jsonArrayName.ToLower()) {
                case "approvetabs":
                    documentType = Data.TabType.Approve;
                    break;
                case "checkboxtabs":
                    documentType = SourceCode.SmartObjects.Services.DocuSign.Data.TabType.Checkbox;
                    break;
                case "companytabs":
                    documentType = SourceCode.SmartObjects.Services.DocuSign.Data.TabType.Company;
                    break;
                case "datetabs":
                    documentType = SourceCode.SmartObjects.Services.DocuSign.Data.TabType.Date;
                    break;
                case "datesignedtabs":
                    documentType = SourceCode.SmartObjects.Services.DocuSign.Data.TabType.DateSigned;
                    break;
                case "declinetabs":
                    documentType = SourceCode.SmartObjects.Services.DocuSign.Data.TabType.Decline;
                    break;
                case "emailtabs":
                    documentType = SourceCode.SmartObjects.Services.DocuSign.Data.TabType.Email;
                    break;
                case "emailaddresstabs":
                    documentType = SourceCode.SmartObjects.Services.DocuSign.Data.TabType.EmailAddress;
                    break;
                case "firstnametabs":
                    documentType = SourceCode.SmartObjects.Services.DocuSign.Data.TabType.FirstName;
                    break;
                case "fullnametabs":
                    documentType = SourceCode.SmartObjects.Services.DocuSign.Data.TabType.FullName;
                    break;
                case "initialheretabs":
                    documentType = SourceCode.SmartObjects.Services.DocuSign.Data.TabType.InitialHere;
                    break;
                case "lastnametabs":
                    documentType = SourceCode.SmartObjects.Services.DocuSign.Data.TabType.LastName;
                    break;
                case "notetabs":
                    documentType = SourceCode.SmartObjects.Services.DocuSign.Data.TabType.Note;
                    break;
                case "ssntabs":
                    documentType = SourceCode.SmartObjects.Services.DocuSign.Data.TabType.SSN;
                    break;
                case "signheretabs":
                    documentType = SourceCode.SmartObjects.Services.DocuSign.Data.TabType.SignHere;
                    break;
                case "signerattachmenttabs":
                    documentType = SourceCode.SmartObjects.Services.DocuSign.Data.TabType.SignerAttachment;
                    break;
                case "texttabs":
                    documentType = SourceCode.SmartObjects.Services.DocuSign.Data.TabType.Text;
                    break;
                case "titletabs":
                    documentType = SourceCode.SmartObjects.Services.DocuSign.Data.TabType.Title;
                    break;
                case "ziptabs":
                    documentType = SourceCode.SmartObjects.Services.DocuSign.Data.TabType.Zip;
                    break;
            }
            return documentType;
        }





        /// <summary>
        /// Reads the audit log of an envelope from the "auditEvents" array; the result is null when
        /// that token is absent.
        /// </summary>
        public List<SourceCode.SmartObjects.Services.DocuSign.Data.DsAuditEvent> GetAuditEvents(string envelopeId) {
            Verify.StringNotNullOrEmpty(ParamEnvelopeId, envelopeId);
            Verify.ValidGuid(ParamEnvelopeId, envelopeId);
            var response = Execute(string.Format(SourceCode.SmartObjects.Services.DocuSign.Messaging.Paths.EnvelopeAuditEvents, envelopeId), SourceCode.SmartObjects.Services.DocuSign.Messaging.RequestMethod.Get, "", true);
            CheckForErrors(response);
            return ConvertResponseToObject<List<SourceCode.SmartObjects.Services.DocuSign.Data.DsAuditEvent>>(response, "auditEvents");
        }

        /// <summary>
        /// Lists envelope status changes from fromDate, and up to toDate when it is not the default
        /// value. The "envelopes" array of the reply is returned, or null when the reply has no
        /// such array.
        /// </summary>
        public List<SourceCode.SmartObjects.Services.DocuSign.Data.EnvelopeStatusChange> GetEnvelopeStatusChanges(DateTime fromDate, DateTime toDate = default) {
            var request = new SourceCode.SmartObjects.Services.DocuSign.Messaging.RestRequest(CachedUserItem.BaseUri.Combine(SourceCode.SmartObjects.Services.DocuSign.Messaging.Paths.Envelopes));
            // Dates are formatted with the invariant culture's general pattern, so the query text
            // does not depend on the server's locale.
            request.AddParameter(ParamFromDate, fromDate.ToString(System.Globalization.CultureInfo.InvariantCulture), SourceCode.SmartObjects.Services.DocuSign.Messaging.ParameterType.QueryString);
            if (toDate != default) { request.AddParameter(ParamToDate, toDate.ToString(System.Globalization.CultureInfo.InvariantCulture), SourceCode.SmartObjects.Services.DocuSign.Messaging.ParameterType.QueryString); }

            AddAuthHeader(request, DsContext);

            var handler = new SourceCode.SmartObjects.Services.DocuSign.Messaging.HttpRequestHandler();
            SourceCode.SmartObjects.Services.DocuSign.Interfaces.IRestResponse response = handler.Execute(request);
            CheckForErrors(response);

            var convertedResult = Newtonsoft.Json.Linq.JToken.Parse(response.ContentString);
            if (convertedResult["envelopes"] != null && convertedResult["envelopes"].Type == Newtonsoft.Json.Linq.JTokenType.Array) {
                return convertedResult["envelopes"].ToObject<List<SourceCode.SmartObjects.Services.DocuSign.Data.EnvelopeStatusChange>>();
            }
            return null;
        }

        /// <summary>
        /// Same query as GetEnvelopeStatusChanges limited to one envelope id. A toDate is sent only
        /// when a fromDate is also given, so a toDate on its own is ignored.
        /// </summary>
        public List<SourceCode.SmartObjects.Services.DocuSign.Data.EnvelopeStatusChange> GetEnvelopeStatusChangesByEnvelope(string envelopeId, DateTime fromDate = default, DateTime toDate = default) {
            Verify.StringNotNullOrEmpty(ParamEnvelopeId, envelopeId);
            Verify.ValidGuid(ParamEnvelopeId, envelopeId);

            var request = new SourceCode.SmartObjects.Services.DocuSign.Messaging.RestRequest(CachedUserItem.BaseUri.Combine(SourceCode.SmartObjects.Services.DocuSign.Messaging.Paths.Envelopes));
            request.AddParameter(ParamEnvelopeId, envelopeId, SourceCode.SmartObjects.Services.DocuSign.Messaging.ParameterType.QueryString);
            if (fromDate != default) {
                request.AddParameter(ParamFromDate, fromDate.ToString(System.Globalization.CultureInfo.InvariantCulture), SourceCode.SmartObjects.Services.DocuSign.Messaging.ParameterType.QueryString);
                if (toDate != default) { request.AddParameter(ParamToDate, toDate.ToString(System.Globalization.CultureInfo.InvariantCulture), SourceCode.SmartObjects.Services.DocuSign.Messaging.ParameterType.QueryString); }
            }
            AddAuthHeader(request, DsContext);

            var handler = new SourceCode.SmartObjects.Services.DocuSign.Messaging.HttpRequestHandler();
            SourceCode.SmartObjects.Services.DocuSign.Interfaces.IRestResponse response = handler.Execute(request);
            CheckForErrors(response);

            var convertedResult = Newtonsoft.Json.Linq.JToken.Parse(response.ContentString);
            if (convertedResult["envelopes"] != null && convertedResult["envelopes"].Type == Newtonsoft.Json.Linq.JTokenType.Array) {
                return convertedResult["envelopes"].ToObject<List<SourceCode.SmartObjects.Services.DocuSign.Data.EnvelopeStatusChange>>();
            }
            return null;
        }

        /// <summary>
        /// Serializes the envelope with the shared settings and posts it to the Envelopes path; the
        /// reply is read as an EnvelopeMinimal.
        /// </summary>
        public SourceCode.SmartObjects.Services.DocuSign.Data.EnvelopeMinimal CreateEnvelope(SourceCode.SmartObjects.Services.DocuSign.Data.DsEnvelope envelope) {
            var jsonString = Newtonsoft.Json.JsonConvert.SerializeObject(envelope, _serializerSettings);
            //remove of backslashes for newline characters (\\n) that JsonConvert generates (\n)
            jsonString = jsonString.Replace(@"\\n", @"\n");
            // Example of the replacement above: a value holding a backslash followed by 'n'
            // serializes as \\n and is sent as \n, which the receiving JSON reader turns into a
            // line break.
            return ExecuteToObject<SourceCode.SmartObjects.Services.DocuSign.Data.EnvelopeMinimal>(SourceCode.SmartObjects.Services.DocuSign.Messaging.Paths.Envelopes, SourceCode.SmartObjects.Services.DocuSign.Messaging.RequestMethod.Post, jsonString, true);
        }

        /// <summary>
        /// Loads an envelope's status. When the context sets PreventIntrusivePolling, the status is
        /// kept in DsCache.EnvelopeCache and reused for the same id instead of requesting it again.
        /// </summary>
        public SourceCode.SmartObjects.Services.DocuSign.Data.EnvelopeStatus LoadEnvelope(string envelopeId) {
            Verify.StringNotNullOrEmpty(ParamEnvelopeId, envelopeId);
            Verify.ValidGuid(ParamEnvelopeId, envelopeId);

            if (DsContext.PreventIntrusivePolling) {
                if (SourceCode.SmartObjects.Services.DocuSign.Cache.DsCache.EnvelopeCache.ContainsKey(envelopeId)) {
                    return SourceCode.SmartObjects.Services.DocuSign.Cache.DsCache.EnvelopeCache.Get(envelopeId);

                } else {
                    var status = ExecuteToObject<SourceCode.SmartObjects.Services.DocuSign.Data.EnvelopeStatus>(string.Format(SourceCode.SmartObjects.Services.DocuSign.Messaging.Paths.Envelope, envelopeId), SourceCode.SmartObjects.Services.DocuSign.Messaging.RequestMethod.Get, "", true);
                    // The status is stored under the EnvelopeId from the reply, along with the
                    // context's PollingInterval, so later calls for that id can be answered from
                    // the cache.
                    SourceCode.SmartObjects.Services.DocuSign.Cache.DsCache.EnvelopeCache.AddOrUpdate(status.EnvelopeId, status, DsContext.PollingInterval);
                    return status;
                }
            } else {
                return ExecuteToObject<SourceCode.SmartObjects.Services.DocuSign.Data.EnvelopeStatus>(string.Format(SourceCode.SmartObjects.Services.DocuSign.Messaging.Paths.Envelope, envelopeId), SourceCode.SmartObjects.Services.DocuSign.Messaging.RequestMethod.Get, "", true);
            }
        }

        /// <summary>
        /// Sends a draft envelope by putting the body from JStructure.ParseSendEnvelope on the
        /// envelope path. Only an error body stops it; otherwise it returns "Sent".
        /// </summary>
        public string SendEnvelope(string envelopeId) {
            Verify.StringNotNullOrEmpty(ParamEnvelopeId, envelopeId);
            Verify.ValidGuid(ParamEnvelopeId, envelopeId);

            var jsonString = SourceCode.SmartObjects.Services.DocuSign.Data.JStructure.ParseSendEnvelope().ToString();

            ExecuteToObject<string>(string.Format(SourceCode.SmartObjects.Services.DocuSign.Messaging.Paths.Envelope, envelopeId), SourceCode.SmartObjects.Services.DocuSign.Messaging.RequestMethod.Put, jsonString, true);
            return "Sent";
        }
        /// <summary>
        /// Deletes by moving the envelope into the RecycleBin folder with a PUT on that folder's
        /// path; it returns "Deleted" unless the reply holds an error.
        /// </summary>
        public string DeleteEnvelope(string envelopeId) {
            Verify.StringNotNullOrEmpty(ParamEnvelopeId, envelopeId);
            Verify.ValidGuid(ParamEnvelopeId, envelopeId);

            var jsonString = SourceCode.SmartObjects.Services.DocuSign.Data.JStructure.ParseDeleteEnvelope(envelopeId).ToString();

            ExecuteToObject<string>(string.Format(SourceCode.SmartObjects.Services.DocuSign.Messaging.Paths.Folder, FolderRecycleBin), SourceCode.SmartObjects.Services.DocuSign.Messaging.RequestMethod.Put, jsonString, true);
            return "Deleted";
        }
        /// <summary>
        /// Voids an envelope with a required, non-empty reason, putting the body from
        /// JStructure.ParseVoidEnvelope on the envelope path; it returns "Voided".
        /// </summary>
        public string VoidEnvelope(string envelopeId, string voidReason = "") {
            Verify.StringNotNullOrEmpty(ParamEnvelopeId, envelopeId);
            Verify.StringNotNullOrEmpty("voidReason", voidReason);
            Verify.ValidGuid(ParamEnvelopeId, envelopeId);

            var jsonString = SourceCode.SmartObjects.Services.DocuSign.Data.JStructure.ParseVoidEnvelope(voidReason).ToString();

            ExecuteToObject<string>(string.Format(SourceCode.SmartObjects.Services.DocuSign.Messaging.Paths.Envelope, envelopeId), SourceCode.SmartObjects.Services.DocuSign.Messaging.RequestMethod.Put, jsonString, true);
            return "Voided";
        }

        /// <summary>
        /// Folder names used by DeleteEnvelope and MoveEnvelope; moves into Draft or Inbox are
        /// refused.
        /// </summary>
        private const string FolderRecycleBin = "RecycleBin";
        private const string FolderInbox = "Inbox";
        private const string FolderDraft = "Draft";

        /// <summary>
        /// Moves an envelope into another folder and returns "Moved". The target must exist in the
        /// account's folder tree, and moves into Draft or Inbox, by id or by folder name, are
        /// refused.
        /// </summary>
        public string MoveEnvelope(string envelopeId, string toFolderId) {
            Verify.StringNotNullOrEmpty(ParamEnvelopeId, envelopeId);
            Verify.ValidGuid(ParamEnvelopeId, envelopeId);
            Verify.StringNotNullOrEmpty("folderId", toFolderId);

            // The id "Draft" is refused before any request is made; a folder whose name is Draft
            // or Inbox is caught after the folder lookup below.
            if (toFolderId.Equals(FolderDraft, StringComparison.InvariantCultureIgnoreCase)) {
                ThrowHelper.ThowDraftInboxFolderMoveException();
            }
            // GetFolders reads the whole folder tree and GetFolder searches it depth-first, so a
            // nested folder id is found too.
            var folder = GetFolder(GetFolders(), toFolderId);
            if (folder == null) {
                ThrowHelper.ThrowFolderNotFoundException(toFolderId);
            }
            if (folder.Name.Equals(FolderDraft, StringComparison.InvariantCultureIgnoreCase) || folder.Name.Equals(FolderInbox, StringComparison.InvariantCultureIgnoreCase)) {
                ThrowHelper.ThowDraftInboxFolderMoveException();
            }

            var jsonString = SourceCode.SmartObjects.Services.DocuSign.Data.JStructure.ParseMoveEnvelope(envelopeId, toFolderId).ToString();

            ExecuteToObject<string>(string.Format(SourceCode.SmartObjects.Services.DocuSign.Messaging.Paths.Folder, toFolderId), SourceCode.SmartObjects.Services.DocuSign.Messaging.RequestMethod.Put, jsonString, true);
            return "Moved";
        }

        /// <summary>
        /// Searches a folder's envelopes with optional filters sent on the query string and returns
        /// the converted search results.
        /// </summary>
        public SourceCode.SmartObjects.Services.DocuSign.Data.DsEnvelopeSearchResults GetEnvelopesByFolder(string folderId, SourceCode.SmartObjects.Services.DocuSign.Data.DsEnvelopeSearchParameters search) {
            Verify.StringNotNullOrEmpty("folderId", folderId);
            Verify.NoSpecialCharacters("folderId", folderId);

            var request = new Messaging.RestRequest(CachedUserItem.BaseUri.Combine(string.Format(Messaging.Paths.Folder, folderId))) { Method = Messaging.RequestMethod.Get };
            // Dates use the invariant short date pattern (month/day/year). When a from date is
            // given, to_date is the given ToDate only if it is later; otherwise today's date is
            // sent.
            if (search.FromDate != null) {
                request.AddParameter(ParamFromDate, search.FromDate.Value.ToString("d", System.Globalization.CultureInfo.InvariantCulture), Messaging.ParameterType.QueryString);
                if (search.ToDate != null && search.ToDate > search.FromDate) {
                    request.AddParameter(ParamToDate, search.ToDate.Value.ToString("d", System.Globalization.CultureInfo.InvariantCulture), Messaging.ParameterType.QueryString);
                } else {
                    request.AddParameter(ParamToDate, DateTime.Now.ToString("d", System.Globalization.CultureInfo.InvariantCulture), Messaging.ParameterType.QueryString);
                }
            }
            if (!string.IsNullOrEmpty(search.OwnerEmail)) {
                request.AddParameter("owner_email", search.OwnerEmail, Messaging.ParameterType.QueryString);
            }
            if (!string.IsNullOrEmpty(search.OwnerName)) {
                request.AddParameter("owner_name", search.OwnerName, Messaging.ParameterType.QueryString);
            }
            if (!string.IsNullOrEmpty(search.SearchText)) {
                request.AddParameter("search_text", search.SearchText, Messaging.ParameterType.QueryString);
            }
            // start_position is sent only when it is above zero, so position 0 and a missing value
            // both mean the first page.
            if (search.StartPosition != null && search.StartPosition > 0) {
                request.AddParameter("start_position", search.StartPosition, Messaging.ParameterType.QueryString);
            }
            AddAuthHeader(request, DsContext);

            var handler = new Messaging.HttpRequestHandler();
            Interfaces.IRestResponse response = handler.Execute(request);

            CheckForErrors(response);
            return ConvertResponseToObject<Data.DsEnvelopeSearchResults>(response);
        }

        /// <summary>
        /// Depth-first search by exact FolderId: each folder is compared, then its subfolders are
        /// searched before moving on to its next sibling. It returns null if no folder matches.
        /// </summary>
        private SourceCode.SmartObjects.Services.DocuSign.Data.DsFolder GetFolder(IEnumerable<SourceCode.SmartObjects.Services.DocuSign.Data.DsFolder> folders, string folderId) {
            Data.DsFolder result = null;
            foreach (var folder in folders) {
                if (folder.FolderId == folderId) {
                    result = folder;
                    break;
                } else if (folder.Folders != null && folder.Folders.Count > 0) {
                    // A match found in a subtree ends the search.
                    result = GetFolder(folder.Folders, folderId);
                    if (result != null) {
                        break;
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// Reads the account's folder list from the "folders" token; the result is null when the
        /// body is empty or has no such token.
        /// </summary>
        public List<SourceCode.SmartObjects.Services.DocuSign.Data.DsFolder> GetFolders() {
            Interfaces.IRestResponse response = Execute(Messaging.Paths.Folders, Messaging.RequestMethod.Get, "", true);
            CheckForErrors(response);
            return (string.IsNullOrEmpty(response.ContentString)) ? null : ConvertResponseToObject<List<Data.DsFolder>>(response, "folders");
        }




        /// <summary>
        /// Returns one more than the largest recipient id; every id must parse as an integer here.
        /// Example: ids "1" and "2" give 3.
        /// </summary>
        private int GetNextAvailableId(IEnumerable<SourceCode.SmartObjects.Services.DocuSign.Data.RecipientStatus> recipients) {
            return recipients.Select(p => p.RecipientId).Select(int.Parse).Max() + 1;
        }

        /// <summary>
        /// Adds a recipient to an envelope and returns its status from the reply. A given
        /// RecipientId must be a positive integer; an empty one is filled with the next free id, or
        /// "1" when the envelope has no recipients yet.
        /// </summary>
        public SourceCode.SmartObjects.Services.DocuSign.Data.RecipientStatus CreateRecipient(string envelopeId, SourceCode.SmartObjects.Services.DocuSign.Data.Recipient recipient) {
            Require.StringValue(ParamEnvelopeId, envelopeId);
            Require.Argument("recipient", recipient);
            Verify.NoSpecialCharacters(ParamEnvelopeId, envelopeId);
            Verify.ValidGuid(ParamEnvelopeId, envelopeId);
            if (!string.IsNullOrEmpty(recipient.RecipientId)) {
                Verify.PositiveInteger("RecipientId", recipient.RecipientId);
            } else {
                List<SourceCode.SmartObjects.Services.DocuSign.Data.RecipientStatus> recipients = GetRecipientsStatus(envelopeId);
                if (recipients == null || recipients.Count < 1) {
                    recipient.RecipientId = "1";
                } else {
                    var id = GetNextAvailableId(recipients);
                    recipient.RecipientId = id.ToString();
                }
            }
            // The body takes the form {"<type array name>": [recipient]}, for example {"signers":
            // [...]}, using the name the recipient's Type maps to.
            var jsonString = new Newtonsoft.Json.Linq.JObject {
                {
                    recipient.Type.ToJsonArrayName(),
                    new Newtonsoft.Json.Linq.JArray(Newtonsoft.Json.Linq.JToken.Parse(Newtonsoft.Json.JsonConvert.SerializeObject(recipient, _serializerSettings)))
                }
            }.ToString();

            var response = Execute(string.Format(SourceCode.SmartObjects.Services.DocuSign.Messaging.Paths.Recipients, envelopeId), SourceCode.SmartObjects.Services.DocuSign.Messaging.RequestMethod.Post, jsonString, true);
            // Errors are reported per recipient, so the errorDetails of the first entry in the
            // same array are checked as well.
            CheckForErrors(response, recipient.Type.ToJsonArrayName() + "[0].errorDetails");

            var jsonSettings = CreateDefaultJsonSerializerSettings();
            jsonSettings.Converters.Add(new SourceCode.SmartObjects.Services.DocuSign.JsonConverters.RecipientTypeConverter<SourceCode.SmartObjects.Services.DocuSign.Data.RecipientStatus>());
            // The reply is read as a recipient list with RecipientTypeConverter, and the first
            // entry of the same type as the new recipient is returned; First throws when there is
            // none.
            return Newtonsoft.Json.JsonConvert.DeserializeObject<List<SourceCode.SmartObjects.Services.DocuSign.Data.RecipientStatus>>(response.ContentString, jsonSettings).First(p => p.Type == recipient.Type);
        }

        /// <summary>
        /// Updates a recipient with a PUT of the same {"&lt;type array name&gt;": [recipient]}
        /// shape used by CreateRecipient. It returns the error code reported for that recipient id,
        /// with its first letter in upper case.
        /// </summary>
        public string UpdateRecipient(string envelopeId, SourceCode.SmartObjects.Services.DocuSign.Data.Recipient recipient) {
            Require.StringValue(ParamEnvelopeId, envelopeId);
            Require.Argument("recipient", recipient);
            Verify.NoSpecialCharacters(ParamEnvelopeId, envelopeId);
            Verify.ValidGuid(ParamEnvelopeId, envelopeId);

            var jsonString = new Newtonsoft.Json.Linq.JObject {
                {
                    recipient.Type.ToJsonArrayName(),
                    new Newtonsoft.Json.Linq.JArray(Newtonsoft.Json.Linq.JToken.Parse(Newtonsoft.Json.JsonConvert.SerializeObject(recipient, _serializerSettings)))
                }
            }.ToString();

            // No CheckForErrors runs here; the outcome comes from recipientUpdateResults instead.
            var responseString = Execute(string.Format(SourceCode.SmartObjects.Services.DocuSign.Messaging.Paths.Recipients, envelopeId), SourceCode.SmartObjects.Services.DocuSign.Messaging.RequestMethod.Put, jsonString, true).ContentString;

            var response = Newtonsoft.Json.JsonConvert.DeserializeObject<SourceCode.SmartObjects.Services.DocuSign.Data.RecipientUpdateResponse>(responseString);
            return response.RecipientUpdateResults.SingleOrDefault(p => p.RecipientId == recipient.RecipientId).ErrorDetail.ErrorCode.FirstCharToUpper();
        }

        /// <summary>
        /// Lists all recipients of an envelope, reading the whole reply body with
        /// RecipientTypeConverter in the settings.
        /// </summary>
        public List<SourceCode.SmartObjects.Services.DocuSign.Data.RecipientStatus> GetRecipientsStatus(string envelopeId) {
            Require.StringValue(ParamEnvelopeId, envelopeId);
            Verify.ValidGuid(ParamEnvelopeId, envelopeId);
            Verify.NoSpecialCharacters(ParamEnvelopeId, envelopeId);

            var response = Execute(string.Format(SourceCode.SmartObjects.Services.DocuSign.Messaging.Paths.Recipients, envelopeId), SourceCode.SmartObjects.Services.DocuSign.Messaging.RequestMethod.Get, "", true);
            CheckForErrors(response);
            if (response == null) { return null; }
            var jsonSettings = CreateDefaultJsonSerializerSettings();
            jsonSettings.Converters.Add(new SourceCode.SmartObjects.Services.DocuSign.JsonConverters.RecipientTypeConverter<SourceCode.SmartObjects.Services.DocuSign.Data.RecipientStatus>());
            return Newtonsoft.Json.JsonConvert.DeserializeObject(response.ContentString, typeof(List<SourceCode.SmartObjects.Services.DocuSign.Data.RecipientStatus>), jsonSettings) as List<SourceCode.SmartObjects.Services.DocuSign.Data.RecipientStatus>;
        }

        /// <summary>
        /// Returns one recipient of an envelope by its id, read from the full recipient list, or
        /// throws through ThrowRecipientNotFound.
        /// </summary>
        public SourceCode.SmartObjects.Services.DocuSign.Data.RecipientStatus GetRecipientStatus(string envelopeId, string recipientId) {
            Require.Argument(ParamEnvelopeId, recipientId);
            Require.Argument("recipientId", recipientId);
            Verify.ValidGuid(ParamEnvelopeId, envelopeId);
            Verify.NoSpecialCharacters(ParamEnvelopeId, envelopeId);
            // recipientId must parse as an integer before the check; a non-numeric id throws a
            // FormatException from int.Parse.
            Verify.PositiveInteger("recipientId", int.Parse(recipientId));

            var recipient = this.GetRecipientsStatus(envelopeId)?.SingleOrDefault(p => p.RecipientId == recipientId);
            if (recipient != null) { return recipient; }

            ThrowHelper.ThrowRecipientNotFound(recipientId);
            return null; // Just to make sure we are not going to reach this part. ThrowRecipientNotFound should throw a proper exception.
        }

        /// <summary>
        /// Deletes a recipient and returns its status from the reply with the first letter
        /// upper-cased, or "Failed to delete recipient" when the reply does not deserialize to a
        /// list.
        /// </summary>
        public string DeleteRecipient(string envelopeId, string recipientId) {
            Require.Argument(ParamEnvelopeId, recipientId);
            Require.Argument("recipientId", recipientId);
            Verify.ValidGuid(ParamEnvelopeId, envelopeId);
            Verify.NoSpecialCharacters(ParamEnvelopeId, envelopeId);
            Verify.PositiveInteger("recipientId", int.Parse(recipientId));

            // GetRecipientStatus supplies the recipient's Type, which picks the array name the
            // DELETE body must use.
            var recipient = GetRecipientStatus(envelopeId, recipientId);
            if (recipient == null) {
                ThrowHelper.ThrowRecipientNotFound(recipientId);
            }
            // Form JSON
            var dataStructure = new Newtonsoft.Json.Linq.JObject {
                {
                    recipient.Type.ToJsonArrayName(),
                    new Newtonsoft.Json.Linq.JArray(
                        new Newtonsoft.Json.Linq.JObject { { "recipientId", recipientId } }
                        )
                }
            };
            // Execute
            var response = Execute(string.Format(SourceCode.SmartObjects.Services.DocuSign.Messaging.Paths.Recipients, envelopeId), SourceCode.SmartObjects.Services.DocuSign.Messaging.RequestMethod.Delete, dataStructure.ToString(), true);
            CheckForErrors(response, recipient.Type.ToJsonArrayName() + "[0].errorDetails");

            // Convert
            var jsonSettings = CreateDefaultJsonSerializerSettings();
            jsonSettings.Converters.Add(new SourceCode.SmartObjects.Services.DocuSign.JsonConverters.RecipientTypeConverter<SourceCode.SmartObjects.Services.DocuSign.Data.RecipientStatus>());
            var result = Newtonsoft.Json.JsonConvert.DeserializeObject<List<SourceCode.SmartObjects.Services.DocuSign.Data.RecipientStatus>>(response.ContentString, jsonSettings);
            if (result == null) { return "Failed to delete recipient"; }
            // Single throws if the reply holds no entry, or more than one entry, with the deleted
            // recipient's id.
            return result.Single(p => p.RecipientId == recipient.RecipientId).Status.FirstCharToUpper();
        }


        /// <summary>
        /// Resends the envelope to one recipient with a PUT on the recipients path and
        /// resend_envelope=true. It returns the first update result's error code in proper case.
        /// </summary>
        public string ResendEnvelope(string envelopeId, string recipientId) {
            Require.Argument(ParamEnvelopeId, recipientId);
            Require.Argument("recipientId", recipientId);
            Verify.ValidGuid(ParamEnvelopeId, envelopeId);
            Verify.NoSpecialCharacters(ParamEnvelopeId, envelopeId);
            Verify.PositiveInteger("recipientId", int.Parse(recipientId));

            // Single throws when the id is missing from the list, so the null check below is
            // reached only with a found recipient.
            var recipient = GetRecipientsStatus(envelopeId).Single(p => p.RecipientId == recipientId);
            if (recipient == null) {
                ThrowHelper.ThrowRecipientNotFound(recipientId);
            }

            // Form JSON
            var recipients = new Newtonsoft.Json.Linq.JArray(new Newtonsoft.Json.Linq.JObject { { "recipientId", recipientId } });
            var data = new Newtonsoft.Json.Linq.JObject();
            data[recipient.Type.ToJsonArrayName()] = recipients;

            // Prepare request
            var request = new Messaging.RestRequest(CachedUserItem.BaseUri.Combine(string.Format(Messaging.Paths.Recipients, envelopeId))) { Method = Messaging.RequestMethod.Put, Payload = Newtonsoft.Json.JsonConvert.SerializeObject(data) };
            request.AddParameter("resend_envelope", true, Messaging.ParameterType.QueryString); // Resend Envelope
            AddAuthHeader(request, DsContext);

            // Execute
            var handler = new Messaging.HttpRequestHandler();
            // Execute<T> gives a typed reply; CheckForErrors then looks at its root before
            // ResponseObject is read.
            Interfaces.IRestResponse<Data.RecipientUpdateResponse> response = handler.Execute<Data.RecipientUpdateResponse>(request);
            CheckForErrors(response);
            return response.ResponseObject.RecipientUpdateResults[0].ErrorDetail.ErrorCode.ToProper();
        }







        /// <summary>
        /// Adds one tab to a recipient and returns the new tab's id. It returns "Failed" when the
        /// reply is null, an empty object "{}", or lists no tabs of that type.
        /// </summary>
        public string CreateTab(string envelopeId, string recipientId, SourceCode.SmartObjects.Services.DocuSign.Data.TabControl tab, SourceCode.SmartObjects.Services.DocuSign.Data.TabType type) {
            Require.Argument(ParamEnvelopeId, recipientId);
            Require.Argument("recipientId", recipientId);
            Require.Argument("recipientId", tab.DocumentId);
            Verify.ValidGuid(ParamEnvelopeId, envelopeId);
            Verify.NoSpecialCharacters(ParamEnvelopeId, envelopeId);
            Verify.PositiveInteger("recipientId", recipientId);
            Verify.PositiveInteger("documentId", tab.DocumentId);

            // Body: {"<tab array name>": [tab]}, for example {"signHereTabs": [...]}, with the tab
            // serialized using the shared camel-case settings.
            var data = new JArray {
                JObject.Parse(JsonConvert.SerializeObject(tab, _serializerSettings))
            };

            var tabsObject = new JObject {
                { type.ToJsonArrayName(), data }
            };

            var jsonString = JsonConvert.SerializeObject(tabsObject, _serializerSettings);

            // ExecuteRequest with string skips deserialization but still throws on an error body
            // before the tab array is read.
            var response = ExecuteRequest<string>(string.Format(Messaging.Paths.RecipientTabs, envelopeId, recipientId), Messaging.RequestMethod.Post, jsonString);
            if (response.ContentString != null && response.ContentString != "{}") {
                var parseResult = JObject.Parse(response.ContentString);
                // The reply is expected to repeat the same array name; its first TabItem carries
                // the id the server assigned.
                var result = parseResult[type.ToJsonArrayName()].ToObject<List<Data.TabItem>>();
                if (result != null && result.Count > 0) {
                    return result[0].TabId;
                }
            }
            return "Failed";
        }

        /// <summary>
        /// Deletes one or more tabs of one type from a recipient with a DELETE body of {"&lt;tab
        /// array name&gt;": [{"tabId": id}, ...]}. It returns an empty string; error bodies throw
        /// inside ExecuteRequest.
        /// </summary>
        public string DeleteTabs(string envelopeId, int recipientId, string[] tabIds, SourceCode.SmartObjects.Services.DocuSign.Data.TabType tabType) {
            Require.Argument(ParamEnvelopeId, recipientId);
            Require.Argument("recipientId", recipientId);
            Verify.ValidGuid(ParamEnvelopeId, envelopeId);
            Verify.NoSpecialCharacters(ParamEnvelopeId, envelopeId);
            Verify.PositiveInteger("recipientId", recipientId);
            // A null or empty list of tab ids is refused before any request is built.
            if (tabIds == null || !tabIds.Any()) { ThrowHelper.ThrowNullorEmptyParameterException("DeleteTabs", "tabsIds"); }
            if (string.IsNullOrEmpty(envelopeId)) { ThrowHelper.ThrowNullorEmptyParameterException("DeleteTabs", ParamEnvelopeId); }
            if (recipientId <= 0) { ThrowHelper.ThrowPositiveValueException("recipientId", recipientId); }

            var data = new JObject {
                { tabType.ToJsonArrayName(), new JArray(tabIds.Select(s => { JObject x = new JObject(); x.Add("tabId", s); return x; })) }
            };
            ExecuteRequest<string>(string.Format(Messaging.Paths.RecipientTabs, envelopeId, recipientId), Messaging.RequestMethod.Delete, JsonConvert.SerializeObject(data));
            return "";
        }

        /// <summary>
        /// Deletes a single tab by wrapping its id in a one-item array and calling DeleteTabs.
        /// </summary>
        public string DeleteTab(string envelopeId, int recipientId, string tabId, SourceCode.SmartObjects.Services.DocuSign.Data.TabType tabType) {
            Require.Argument(ParamEnvelopeId, recipientId);
            Require.Argument("recipientId", recipientId);
            Verify.ValidGuid(ParamEnvelopeId, envelopeId);
            Verify.NoSpecialCharacters(ParamEnvelopeId, envelopeId);
            Verify.PositiveInteger("recipientId", recipientId);
            var ids = new[] { tabId };
            return DeleteTabs(envelopeId, recipientId, ids, tabType);
        }

        /// <summary>
        /// Reads all tabs of a recipient with a GET on the recipient tabs path. Data.TabConverter
        /// turns the reply into one flat list of TabItem objects.
        /// </summary>
        public List<SourceCode.SmartObjects.Services.DocuSign.Data.TabItem> GetTabs(string envelopeId, int recipientId) {
            Require.Argument(ParamEnvelopeId, recipientId);
            Require.Argument("recipientId", recipientId);
            Verify.ValidGuid(ParamEnvelopeId, envelopeId);
            Verify.NoSpecialCharacters(ParamEnvelopeId, envelopeId);
            Verify.PositiveInteger("recipientId", recipientId);

            return JsonConvert.DeserializeObject<List<Data.TabItem>>(ExecuteRequest<string>(string.Format(Messaging.Paths.RecipientTabs, envelopeId, recipientId), Messaging.RequestMethod.Get).ContentString, new Data.TabConverter());
        }
    }
}
