/*
 * Sends authenticated GET requests to the directory's graph service and turns the JSON pages of a
 * differential query into identity and link instructions on the InstructionSetBuilder. QueryAsync
 * runs each request inside the retry decision and logs its start, response, failure and end. It
 * passes a successful page to AddPage. AddPage records the paging links, then routes each entity
 * by its OData type to AddIdentity or AddLink. Each page overwrites the builder's next and delta
 * links, so the caller reads them after every page to decide whether to query again.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SourceCode.Sync.Enums;
using SourceCode.Sync.Identity;
using SourceCode.Sync.Identity.Enums;
using SourceCode.Sync.Providers.AAD.Builder;
using SourceCode.Sync.Providers.AAD.Clay;
using SourceCode.Sync.Providers.AAD.Elephant;
using SourceCode.Sync.Providers.AAD.Parse;

namespace SourceCode.Sync.Providers.AAD.Net
{
    /// <summary>
    /// Reads the pages of a differential query from the directory's graph service and adds what
    /// each holds to the instruction set builder: users and groups with the requested properties
    /// and their status, member and manager link changes, and the next or delta link. A failed
    /// request is retried as the retry decision says; a refused token ends in an OAuthException.
    /// </summary>
    internal sealed class AadHttpClient : IAadHttpClient
    {
        /// <summary>
        /// This error code, found in a 401 answer, marks the OAuthException as caused by an expired
        /// token.
        /// </summary>
        private const string MessageIdExpired = "Authentication_ExpiredToken";

        /// <summary>
        /// Maps the Description attribute text of each ODataType member to that member, so a page's
        /// odata.type strings can be looked up. Members without a Description are left out. Two
        /// members sharing one description would make ToDictionary throw when the type is first
        /// used.
        /// </summary>
        private static readonly IReadOnlyDictionary<string, ODataType> s_odataTypes = Enum.GetValues(typeof(ODataType)).Cast<ODataType>()
            .Select(t => new { Type = t, Description = typeof(ODataType).GetField(t.ToString()).GetCustomAttributes(typeof(DescriptionAttribute), false).Cast<DescriptionAttribute>().FirstOrDefault()?.Description })
            .Where(t => t.Description != null)
            .ToDictionary(t => t.Description, t => t.Type);

        private readonly HttpClient _httpClient;
        private readonly Guid _environmentId;
        private readonly StringAtomizer _atomizer;
        private readonly bool _defaultWatermark;
        private readonly IAadClientLogger _logger = AadClientLogger.Default;

        public RetryDecision RetryDecision { get; }

        public InstructionSetBuilder InstructionSetBuilder { get; }

        public bool LogResponseJson { get; set; }

        /// <summary>
        /// Forwards to the HttpClient, which accepts a change only before its first request is
        /// sent.
        /// </summary>
        public TimeSpan Timeout
        {
            get => _httpClient.Timeout;
            set => _httpClient.Timeout = value;
        }

        /// <summary>
        /// With defaultWatermark, a last page that names no delta link leaves its own query as the
        /// delta link, so the next run resumes from it.
        /// </summary>
        public AadHttpClient(Guid environmentId, Uri baseAddress, RetryDecision retryDecision, InstructionSetBuilder instructionSetBuilder, StringAtomizer atomizer, bool defaultWatermark, bool logResponseJson)
        {
            _environmentId = environmentId;
            // Relative query URIs are resolved against this base address, both when sending and
            // when AddPage builds a default delta link.
            _httpClient = new HttpClient { BaseAddress = baseAddress ?? throw new ArgumentNullException(nameof(baseAddress)) };
            RetryDecision = retryDecision ?? throw new ArgumentNullException(nameof(retryDecision));
            InstructionSetBuilder = instructionSetBuilder ?? throw new ArgumentNullException(nameof(instructionSetBuilder));
            // A missing atomizer is replaced by a new one rather than rejected.
            _atomizer = atomizer ?? new StringAtomizer();
            _defaultWatermark = defaultWatermark;
            LogResponseJson = logResponseJson;
        }

        public Task<byte[]> GetByteArrayAsync(Uri requestUri) => _httpClient.GetByteArrayAsync(requestUri);

        public Task<HttpResponseMessage> GetAsync(Uri requestUri) => _httpClient.GetAsync(requestUri);

        /// <summary>
        /// Unlike QueryAsync, this call is neither retried nor logged. A non-success status throws
        /// HttpRequestException from EnsureSuccessStatusCode; otherwise the caller gets the content
        /// stream.
        /// </summary>
        public async Task<Stream> GetStreamAsync(Uri query, string accessToken)
        {
            var request = new HttpRequestMessage(HttpMethod.Get, query);
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
            var response = await _httpClient.SendAsync(request).ConfigureAwait(false);
            return await response.EnsureSuccessStatusCode().Content.ReadAsStreamAsync().ConfigureAwait(false);
        }

        public async Task QueryAsync(Uri queryUri, string accessToken, CancellationToken cancellationToken)
        {
            // The whole attempt, request included, sits inside the retry action, so each retry
            // sends a fresh request and logs its own start and stop.
            await RetryDecision.ExecuteActionAsync(cancellationToken, async token =>
            {
                _logger.QueryStart(_environmentId, queryUri, accessToken);
                try
                {
                    using (var request = new HttpRequestMessage(HttpMethod.Get, queryUri))
                    {
                        request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
                        using (var response = await _httpClient.SendAsync(request, token).ConfigureAwait(false))
                        {
                            string json = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                            // The body is logged only when LogResponseJson is set. Otherwise, or
                            // when the body is empty, a fixed resource text is logged instead.
                            _logger.QueryResponseJson(_environmentId, !LogResponseJson ? Properties.Resources.jsonLoggingSkippedNotEnabled : string.IsNullOrEmpty(json) ? Properties.Resources.jsonLoggingSkippedEmptyStream : json);
                            if (!response.IsSuccessStatusCode)
                            {
                                // The response body becomes the exception message, so the
                                // service's error JSON reaches both ParsedException and the
                                // caller.
                                var error = new InvalidOperationException(json);
                                if (response.StatusCode == HttpStatusCode.Unauthorized)
                                {
                                    // A 401 becomes an OAuthException whose flag is true only when
                                    // the parsed error code equals MessageIdExpired. If parsing
                                    // yields null, the flag is false.
                                    throw new OAuthException(json, ParsedException.Parse(error)?.Code == MessageIdExpired);
                                }

                                throw error;
                            }

                            // JObject.Parse throws on a body that is not a JSON object; that
                            // failure is logged and rethrown like any other.
                            AddPage(JObject.Parse(json), queryUri);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // The exception is logged and rethrown unchanged, so the retry decision sees
                    // the original exception.
                    _logger.QueryFailed(_environmentId, ex);
                    throw;
                }
                finally
                {
                    // This runs after success and failure alike, so every QueryStart has its
                    // QueryStop.
                    _logger.QueryStop(_environmentId);
                }
            }).ConfigureAwait(false);
        }

        internal void AddPage(JObject page, Uri queryUri)
        {
            // Both links are overwritten on every page, and a key the page lacks sets its link to
            // null.
            InstructionSetBuilder.NextLink = (string)page["aad.nextLink"];
            InstructionSetBuilder.DeltaLink = (string)page["aad.deltaLink"];
            if (_defaultWatermark && InstructionSetBuilder.NextLink == null && InstructionSetBuilder.DeltaLink == null)
            {
                // Uri(Uri, Uri) resolves a relative query against the base address and keeps an
                // absolute one as it is.
                InstructionSetBuilder.DeltaLink = new Uri(_httpClient.BaseAddress, queryUri).AbsoluteUri;
            }

            // A missing or non-array value gives no entities, and entries that are not objects are
            // skipped.
            foreach (JObject entity in (page["value"] as JArray ?? new JArray()).OfType<JObject>())
            {
                // On a miss, TryGetValue leaves default(ODataType), so the entity is handled only
                // if that default matches a case below.
                s_odataTypes.TryGetValue((string)entity["odata.type"] ?? string.Empty, out ODataType odataType);
                // An entity is deleted when aad.isDeleted is true or deletionTimestamp holds a
                // non-null value. A deletionTimestamp of JSON null counts as not deleted.
                bool deleted = entity.Value<bool?>("aad.isDeleted") == true || (entity["deletionTimestamp"]?.Type ?? JTokenType.Null) != JTokenType.Null;
                switch (odataType)
                {
                    case ODataType.User:
                    case ODataType.Group:
                        AddIdentity(entity, odataType, deleted);
                        break;
                    case ODataType.Link:
                        AddLink(entity, deleted);
                        break;
                }
            }
        }

        /// <summary>
        /// Each requested directory property is added under every name it was asked for by; a
        /// disabled account makes a user disabled, a deleted object deleted.
        /// </summary>
        private void AddIdentity(JObject entity, ODataType odataType, bool deleted)
        {
            // Guid.Parse throws when objectId is missing or not a GUID, which fails the whole
            // page.
            var identity = InstructionSetBuilder.WithIdentity(SyncKey.Create(Guid.Parse((string)entity["objectId"])));
            identity.IdentityType = odataType == ODataType.User ? IdentityType.User : IdentityType.Group;
            // Deletion outranks accountEnabled, and only an explicit false disables. A missing
            // accountEnabled, as on a group, gives Enabled.
            identity.Status = deleted ? IdentityStatus.Deleted : entity.Value<bool?>("accountEnabled") == false ? IdentityStatus.Disabled : IdentityStatus.Enabled;

            // The map is keyed User or Group, and for each source property name it holds the names
            // that property is written under. With no map for the type, no property is added.
            InstructionSetBuilder.MappedAADProperties.TryGetValue(odataType == ODataType.User ? "User" : "Group", out var mapped);
            foreach (JProperty property in entity.Properties())
            {
                if (mapped == null || !mapped.TryGetValue(property.Name, out HashSet<string> names))
                {
                    continue;
                }

                // Scalars keep their raw value (string, number, boolean or null); arrays and
                // objects are written as compact JSON text.
                object value = property.Value is JValue jValue ? jValue.Value : property.Value.ToString(Formatting.None);
                foreach (string name in names)
                {
                    identity.Add(PropertyBuilder.Create(_atomizer.Atomize(property.Name), odataType).WithValue(value).Build(name));
                }
            }
        }

        /// <summary>
        /// A member link runs from the group to its member; a manager link from the manager to the
        /// one who reports to it. A removed link is written disabled.
        /// </summary>
        private void AddLink(JObject entity, bool deleted)
        {
            // Both ends must be GUIDs; a missing or malformed id throws and fails the page.
            var source = SyncKey.Create(Guid.Parse((string)entity["sourceObjectId"]));
            var target = SyncKey.Create(Guid.Parse((string)entity["targetObjectId"]));
            LinkInstruction link;
            // Any association type other than Member or Manager returns without adding a link.
            switch ((string)entity["associationType"])
            {
                case "Member":
                    link = new LinkInstruction(source, LinkType.Member, SyncOperation.Create, target);
                    break;
                case "Manager":
                    link = new LinkInstruction(target, LinkType.Manager, SyncOperation.Create, source);
                    break;
                default:
                    return;
            }

            // The operation is always Create; removal shows only through Enabled.
            link.Enabled = !deleted;
            InstructionSetBuilder.AddLink(link);
        }

        public void Dispose()
        {
            // Once disposed, the client sends no further requests, and every request method
            // throws.
            _httpClient.Dispose();
        }
    }
}
