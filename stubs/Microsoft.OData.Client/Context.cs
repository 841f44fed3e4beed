// Stand-in for the OData client library (see Microsoft.OData.Client.csproj): the context that
// queries the service, keeps the entities it read and sends their changes.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.CompilerServices;
using System.Text;
using Newtonsoft.Json.Linq;
#if ODATA_V3
using System.Data.Services.Common;

namespace System.Data.Services.Client
#else
namespace Microsoft.OData.Client
#endif
{
    public class DataServiceContext
    {
#if ODATA_V3
        private const string JsonType = "application/json;odata=verbose";
        private const string UpdateMethod = "MERGE";
#else
        private const string JsonType = "application/json;odata.metadata=minimal";
        private const string UpdateMethod = "PATCH";
#endif
        private readonly Dictionary<object, EntityDescriptor> _entities = new Dictionary<object, EntityDescriptor>(new ReferenceComparer());
        private readonly Dictionary<string, EntityDescriptor> _identities = new Dictionary<string, EntityDescriptor>(StringComparer.Ordinal);
        private readonly List<Descriptor> _changes = new List<Descriptor>();

        public DataServiceContext(Uri serviceRoot)
        {
            if (serviceRoot == null)
                throw new ArgumentNullException("serviceRoot");
            BaseUri = serviceRoot;
        }

        public Uri BaseUri { get; set; }
        public ICredentials Credentials { get; set; }

        /// <summary>
        /// Seconds a request may take; 0 keeps the default.
        /// </summary>
        public int Timeout { get; set; }
        public bool IgnoreResourceNotFoundException { get; set; }
        public bool IgnoreMissingProperties { get; set; }
        public bool UsePostTunneling { get; set; }

        /// <summary>
        /// The service's name of a proxy type, and the proxy type of a service's type name; the
        /// generated context sets both.
        /// </summary>
        public Func<Type, string> ResolveName { get; set; }
        public Func<string, Type> ResolveType { get; set; }

        public event EventHandler<SendingRequest2EventArgs> SendingRequest2;
        public event EventHandler<ReceivingResponseEventArgs> ReceivingResponse;

        public DataServiceQuery<T> CreateQuery<T>(string entitySetName)
        {
            if (string.IsNullOrEmpty(entitySetName))
                throw new ArgumentNullException("entitySetName");
            return new DataServiceQuery<T>(this, entitySetName);
        }

        public QueryOperationResponse<T> Execute<T>(DataServiceQueryContinuation<T> continuation)
        {
            if (continuation == null)
                throw new ArgumentNullException("continuation");
            return ExecuteQuery<T>(continuation.NextLinkUri, false);
        }

        /// <summary>
        /// Runs a service operation that returns values: its URI parameters join the query
        /// string, its body parameters are sent as a JSON object.
        /// </summary>
        public IEnumerable<TElement> Execute<TElement>(Uri requestUri, string httpMethod, bool singleResult, params OperationParameter[] operationParameters)
        {
            var response = SendOperation(requestUri, httpMethod, operationParameters);
            var result = ReadQueryResponse<TElement>(response, null);
            if (singleResult && result.Results.Count > 1)
                throw new InvalidOperationException("The operation returned more than one value.");
            return result;
        }

        /// <summary>
        /// Runs a service operation that returns nothing.
        /// </summary>
        public OperationResponse Execute(Uri requestUri, string httpMethod, params OperationParameter[] operationParameters)
        {
            using (var response = SendOperation(requestUri, httpMethod, operationParameters))
            {
                var headers = HeadersOf(response);
                var status = (int)response.StatusCode;
                if (status >= 400)
                    throw new DataServiceQueryException("An error occurred while processing this request.", new DataServiceClientException(ReadBody(response), status));
                return new QueryOperationResponse<object>(headers, status, new List<object>(), null, null);
            }
        }

        public void AddObject(string entitySetName, object entity)
        {
            if (string.IsNullOrEmpty(entitySetName))
                throw new ArgumentNullException("entitySetName");
            _changes.Add(Track(entity, entitySetName, EntityStates.Added));
        }

        public void AttachTo(string entitySetName, object entity)
        {
            var descriptor = Track(entity, entitySetName, EntityStates.Unchanged);
            descriptor.Identity = descriptor.EditLink = KeyUri(descriptor);
            if (descriptor.Identity != null)
                IndexIdentity(descriptor);
        }

        public void UpdateObject(object entity)
        {
            var descriptor = Tracked(entity);
            if (descriptor.State == EntityStates.Unchanged)
            {
                descriptor.State = EntityStates.Modified;
                _changes.Add(descriptor);
            }
        }

        public void DeleteObject(object entity)
        {
            var descriptor = Tracked(entity);
            if (descriptor.State == EntityStates.Added)
            {
                _changes.Remove(descriptor);
                Forget(descriptor);
                return;
            }
            if (descriptor.State != EntityStates.Modified)
                _changes.Add(descriptor);
            descriptor.State = EntityStates.Deleted;
        }

        public void AddLink(object source, string sourceProperty, object target)
        {
            Tracked(source);
            Tracked(target);
            _changes.Add(new LinkDescriptor(source, sourceProperty, target, EntityStates.Added));
        }

        public void DeleteLink(object source, string sourceProperty, object target)
        {
            Tracked(source);
            Tracked(target);
            _changes.Add(new LinkDescriptor(source, sourceProperty, target, EntityStates.Deleted));
        }

        public EntityDescriptor GetEntityDescriptor(object entity)
        {
            EntityDescriptor descriptor;
            return entity != null && _entities.TryGetValue(entity, out descriptor) ? descriptor : null;
        }

        /// <summary>
        /// The media stream of a tracked entity; the next SaveChanges sends it.
        /// </summary>
        public void SetSaveStream(object entity, Stream stream, bool closeStream, DataServiceRequestArgs args)
        {
            if (stream == null) throw new ArgumentNullException("stream");
            Tracked(entity).SaveStream = Tuple.Create((string)null, stream, closeStream, args ?? new DataServiceRequestArgs());
        }

        public void SetSaveStream(object entity, string name, Stream stream, bool closeStream, DataServiceRequestArgs args)
        {
            if (stream == null) throw new ArgumentNullException("stream");
            if (string.IsNullOrEmpty(name)) throw new ArgumentNullException("name");
            var descriptor = Tracked(entity);
            descriptor.NamedSaveStreams.RemoveAll(s => s.Item1 == name);
            descriptor.NamedSaveStreams.Add(Tuple.Create(name, stream, closeStream, args ?? new DataServiceRequestArgs()));
        }

        public DataServiceStreamResponse GetReadStream(object entity, DataServiceRequestArgs args)
        {
            var descriptor = Tracked(entity);
            if (descriptor.ReadStreamUri == null)
                throw new ArgumentException("The entity has no media stream.", "entity");
            return ReadStream(descriptor.ReadStreamUri, descriptor, args);
        }

        public DataServiceStreamResponse GetReadStream(object entity, string name, DataServiceRequestArgs args)
        {
            var descriptor = Tracked(entity);
            DataServiceStreamLink link;
            descriptor.NamedStreams.TryGetValue(name, out link);
            var uri = link != null ? link.SelfLink ?? link.EditLink : null;
            if (uri == null && descriptor.EditLink != null)
                uri = new Uri(descriptor.EditLink + "/" + name);
            if (uri == null)
                throw new ArgumentException("The entity has no stream named '" + name + "'.", "name");
            return ReadStream(uri, descriptor, args);
        }

        /// <summary>
        /// Sends the changes in the order they were made: entities (a new media link entry posts
        /// its stream first, then its properties), then media and named streams, then links.
        /// </summary>
        public DataServiceResponse SaveChanges()
        {
            var responses = new List<OperationResponse>();
            foreach (var descriptor in _changes.OfType<EntityDescriptor>().ToList())
            {
                switch (descriptor.State)
                {
                    case EntityStates.Added:
                        var setUri = new Uri(BaseUriWithSlash + descriptor.EntitySetName);
                        if (descriptor.SaveStream != null)
                        {
                            var stream = descriptor.SaveStream;
                            descriptor.SaveStream = null;
                            responses.Add(ReadCreated(SendStream("POST", setUri, descriptor, stream), descriptor));
                            responses.Add(Change(Send(UpdateMethod, descriptor.EditLink, descriptor, JsonType, JsonType, Body(new Payload(this).WriteObject(descriptor.Entity)), null), descriptor));
                        }
                        else
                            responses.Add(ReadCreated(Send("POST", setUri, descriptor, JsonType, JsonType, Body(new Payload(this).WriteObject(descriptor.Entity)), null), descriptor));
                        descriptor.State = EntityStates.Unchanged;
                        break;
                    case EntityStates.Modified:
                        responses.Add(Change(Send(UpdateMethod, descriptor.EditLink, descriptor, JsonType, JsonType, Body(new Payload(this).WriteObject(descriptor.Entity)), null), descriptor));
                        descriptor.State = EntityStates.Unchanged;
                        break;
                    case EntityStates.Deleted:
                        responses.Add(Change(Send("DELETE", descriptor.EditLink, descriptor, JsonType, null, null, null), descriptor));
                        Forget(descriptor);
                        break;
                }
            }
            foreach (var descriptor in _entities.Values.ToList())
            {
                if (descriptor.SaveStream != null)
                {
                    var uri = descriptor.EditStreamUri ?? new Uri(descriptor.EditLink + "/$value");
                    responses.Add(Change(SendStream("PUT", uri, descriptor, descriptor.SaveStream), descriptor));
                    descriptor.SaveStream = null;
                }
                foreach (var named in descriptor.NamedSaveStreams)
                {
                    DataServiceStreamLink link;
                    descriptor.NamedStreams.TryGetValue(named.Item1, out link);
                    var uri = link != null && link.EditLink != null ? link.EditLink : new Uri(descriptor.EditLink + "/" + named.Item1);
                    responses.Add(Change(SendStream("PUT", uri, descriptor, named), descriptor));
                }
                descriptor.NamedSaveStreams.Clear();
            }
            foreach (var link in _changes.OfType<LinkDescriptor>())
            {
                var source = Tracked(link.Source);
                var target = Tracked(link.Target);
#if ODATA_V3
                var linksUri = source.EditLink + "/$links/" + link.SourceProperty;
                if (link.State == EntityStates.Added)
                    responses.Add(Change(Send("POST", new Uri(linksUri), link, JsonType, JsonType, Body(new JObject { ["uri"] = target.Identity.ToString() }), null), link));
                else
                    responses.Add(Change(Send("DELETE", new Uri(linksUri + KeySegment(target)), link, JsonType, null, null, null), link));
#else
                var refUri = source.EditLink + "/" + link.SourceProperty + "/$ref";
                if (link.State == EntityStates.Added)
                    responses.Add(Change(Send("POST", new Uri(refUri), link, JsonType, JsonType, Body(new JObject { ["@odata.id"] = target.Identity.ToString() }), null), link));
                else
                    responses.Add(Change(Send("DELETE", new Uri(refUri + "?$id=" + Uri.EscapeDataString(target.Identity.ToString())), link, JsonType, null, null, null), link));
#endif
                link.State = EntityStates.Detached;
            }
            _changes.Clear();
            return new DataServiceResponse(responses);
        }

        #region Internal

        internal string BaseUriWithSlash
        {
            get { var text = BaseUri.AbsoluteUri; return text.EndsWith("/", StringComparison.Ordinal) ? text : text + "/"; }
        }

        internal Uri Absolute(string link)
        {
            return new Uri(new Uri(BaseUriWithSlash), link);
        }

        internal string ServerTypeName(Type type)
        {
            return (ResolveName != null ? ResolveName(type) : null) ?? type.FullName;
        }

        internal Type ClientType(string serverTypeName)
        {
            return ResolveType != null ? ResolveType(serverTypeName) : null;
        }

        internal bool IsEntityType(Type type)
        {
            return KeyNamesOf(type).Count > 0;
        }

        internal static IList<string> KeyNamesOf(Type type)
        {
#if ODATA_V3
            var key = type.GetCustomAttributes(typeof(DataServiceKeyAttribute), true).Cast<DataServiceKeyAttribute>().FirstOrDefault();
#else
            var key = type.GetCustomAttributes(typeof(KeyAttribute), true).Cast<KeyAttribute>().FirstOrDefault();
#endif
            return key == null ? (IList<string>)new string[0] : key.KeyNames;
        }

        internal EntityDescriptor Track(object entity, string entitySetName, EntityStates state)
        {
            if (entity == null)
                throw new ArgumentNullException("entity");
            if (_entities.ContainsKey(entity))
                throw new InvalidOperationException("The context is already tracking the entity.");
            if (entitySetName == null)
            {
                var set = entity.GetType().GetCustomAttributes(typeof(EntitySetAttribute), true).Cast<EntitySetAttribute>().FirstOrDefault();
                entitySetName = set != null ? set.EntitySet : null;
            }
            var descriptor = new EntityDescriptor(entity, entitySetName, state);
            _entities.Add(entity, descriptor);
#if !ODATA_V3
            var tracked = entity as BaseEntityType;
            if (tracked != null)
                tracked.Context = this;
#endif
            return descriptor;
        }

        internal EntityDescriptor FindByIdentity(Uri identity)
        {
            EntityDescriptor descriptor;
            return _identities.TryGetValue(identity.AbsoluteUri, out descriptor) ? descriptor : null;
        }

        internal void IndexIdentity(EntityDescriptor descriptor)
        {
            _identities[descriptor.Identity.AbsoluteUri] = descriptor;
        }

        /// <summary>
        /// The address of an entity from its entity set and key values.
        /// </summary>
        internal Uri KeyUri(EntityDescriptor descriptor)
        {
            if (descriptor.EntitySetName == null || KeyNamesOf(descriptor.Entity.GetType()).Count == 0)
                return null;
            return new Uri(BaseUriWithSlash + descriptor.EntitySetName + KeySegment(descriptor));
        }

        internal QueryOperationResponse<T> ExecuteQuery<T>(Uri requestUri, bool singleResult)
        {
            var set = requestUri.AbsoluteUri.StartsWith(BaseUriWithSlash, StringComparison.Ordinal)
                ? requestUri.AbsoluteUri.Substring(BaseUriWithSlash.Length).Split('(', '/', '?')[0] : null;
            return ReadQueryResponse<T>(Send("GET", requestUri, null, JsonType, null, null, null), set);
        }

        #endregion

        #region Private

        private EntityDescriptor Tracked(object entity)
        {
            var descriptor = GetEntityDescriptor(entity);
            if (descriptor == null)
                throw new InvalidOperationException("The context is not currently tracking the entity.");
            return descriptor;
        }

        private void Forget(EntityDescriptor descriptor)
        {
            _entities.Remove(descriptor.Entity);
            if (descriptor.Identity != null)
                _identities.Remove(descriptor.Identity.AbsoluteUri);
            descriptor.State = EntityStates.Detached;
        }

        private static string KeySegment(EntityDescriptor descriptor)
        {
            var type = descriptor.Entity.GetType();
            var keys = KeyNamesOf(type);
            if (keys.Count == 1)
                return "(" + Uri.EscapeDataString(Literal.Format(type.GetProperty(keys[0]).GetValue(descriptor.Entity))) + ")";
            return "(" + string.Join(",", keys.Select(k => k + "=" + Uri.EscapeDataString(Literal.Format(type.GetProperty(k).GetValue(descriptor.Entity))))) + ")";
        }

        private QueryOperationResponse<T> ReadQueryResponse<T>(HttpWebResponse response, string entitySetName)
        {
            using (response)
            {
                var headers = HeadersOf(response);
                var status = (int)response.StatusCode;
                var body = ReadBody(response);
                var results = new List<T>();
                if (status == 404 && IgnoreResourceNotFoundException)
                    return new QueryOperationResponse<T>(headers, status, results, null, null);
                if (status >= 400)
                    throw new DataServiceQueryException("An error occurred while processing this request.", new DataServiceClientException(body, status));
                if (string.IsNullOrWhiteSpace(body))
                    return new QueryOperationResponse<T>(headers, status, results, null, null);
                long? count;
                Uri nextLink;
                var payload = new Payload(this);
                foreach (var item in payload.Items(JToken.Parse(body), out count, out nextLink))
                {
                    if (IsEntityType(typeof(T)) && item is JObject)
                        results.Add((T)payload.ReadEntity((JObject)item, typeof(T), entitySetName));
                    else
                        results.Add((T)payload.ReadValue(item, typeof(T)));
                }
                return new QueryOperationResponse<T>(headers, status, results, count, nextLink);
            }
        }

        private HttpWebResponse SendOperation(Uri requestUri, string httpMethod, OperationParameter[] operationParameters)
        {
            if (requestUri == null) throw new ArgumentNullException("requestUri");
            operationParameters = operationParameters ?? new OperationParameter[0];
            var uri = requestUri.AbsoluteUri;
            foreach (var parameter in operationParameters.OfType<UriOperationParameter>())
                uri += (uri.Contains("?") ? "&" : "?") + parameter.Name + "=" + Uri.EscapeDataString(Literal.Format(parameter.Value));
            var bodyParameters = operationParameters.OfType<BodyOperationParameter>().ToList();
            if (bodyParameters.Count > 0 && httpMethod != "POST")
                throw new ArgumentException("Body parameters are only sent with POST.", "operationParameters");
            byte[] body = null;
            if (bodyParameters.Count > 0)
            {
                var payload = new Payload(this);
                var json = new JObject();
                foreach (var parameter in bodyParameters)
                    json[parameter.Name] = payload.WriteValue(parameter.Value);
                body = Body(json);
            }
            return Send(httpMethod, new Uri(uri), null, JsonType, body != null ? JsonType : null, body, null);
        }

        private DataServiceStreamResponse ReadStream(Uri uri, EntityDescriptor descriptor, DataServiceRequestArgs args)
        {
            args = args ?? new DataServiceRequestArgs();
            var response = Send("GET", uri, descriptor, args.AcceptContentType ?? "*/*", args.ContentType, null, args.Headers);
            var status = (int)response.StatusCode;
            if (status >= 400)
            {
                using (response)
                    throw new DataServiceClientException(ReadBody(response), status);
            }
            return new DataServiceStreamResponse(response);
        }

        private HttpWebResponse SendStream(string method, Uri uri, EntityDescriptor descriptor, Tuple<string, Stream, bool, DataServiceRequestArgs> stream)
        {
            byte[] content;
            using (var buffer = new MemoryStream())
            {
                stream.Item2.CopyTo(buffer);
                content = buffer.ToArray();
            }
            if (stream.Item3)
                stream.Item2.Dispose();
            var headers = new Dictionary<string, string>(stream.Item4.Headers, StringComparer.OrdinalIgnoreCase);
            if (!string.IsNullOrEmpty(stream.Item4.Slug))
                headers["Slug"] = stream.Item4.Slug;
            return Send(method, uri, descriptor, stream.Item4.AcceptContentType ?? JsonType, stream.Item4.ContentType ?? "application/octet-stream", content, headers);
        }

        /// <summary>
        /// The answer to a new entity: the entity as the service stored it, or its address.
        /// </summary>
        private ChangeOperationResponse ReadCreated(HttpWebResponse response, EntityDescriptor descriptor)
        {
            using (response)
            {
                var status = (int)response.StatusCode;
                var body = ReadBody(response);
                if (status >= 400)
                    throw new DataServiceRequestException("An error occurred while processing this request.", new DataServiceClientException(body, status));
                if (!string.IsNullOrWhiteSpace(body))
                {
                    long? count;
                    Uri next;
                    var payload = new Payload(this);
                    var entity = payload.Items(JToken.Parse(body), out count, out next).FirstOrDefault() as JObject;
                    if (entity != null)
                        payload.ReadEntityInto(entity, descriptor);
                }
                else if (response.Headers["Location"] != null)
                    descriptor.Identity = descriptor.EditLink = Absolute(response.Headers["Location"]);
                if (descriptor.Identity == null)
                    descriptor.Identity = descriptor.EditLink = KeyUri(descriptor);
                if (descriptor.Identity != null)
                    IndexIdentity(descriptor);
                return new ChangeOperationResponse(HeadersOf(response), status, descriptor);
            }
        }

        private ChangeOperationResponse Change(HttpWebResponse response, Descriptor descriptor)
        {
            using (response)
            {
                var status = (int)response.StatusCode;
                if (status >= 400)
                    throw new DataServiceRequestException("An error occurred while processing this request.", new DataServiceClientException(ReadBody(response), status));
                return new ChangeOperationResponse(HeadersOf(response), status, descriptor);
            }
        }

        /// <summary>
        /// Sends one request: the SendingRequest2 handlers may change it first, and the
        /// ReceivingResponse handlers see its answer, an error status included.
        /// </summary>
        private HttpWebResponse Send(string method, Uri uri, Descriptor descriptor, string accept, string contentType, byte[] body, IDictionary<string, string> headers)
        {
            if (uri == null)
                throw new InvalidOperationException("The entity has no address: it was not read from the service or attached to an entity set.");
            var request = (HttpWebRequest)WebRequest.Create(uri);
            var message = new HttpWebRequestMessage(request);
            if (UsePostTunneling && method != "GET" && method != "POST")
            {
                request.Method = "POST";
                request.Headers["X-HTTP-Method"] = method;
            }
            else
                request.Method = method;
            request.Credentials = Credentials;
            if (Timeout > 0)
                request.Timeout = Timeout * 1000;
            request.Accept = accept;
#if ODATA_V3
            request.Headers["DataServiceVersion"] = "3.0;NetFx";
            request.Headers["MaxDataServiceVersion"] = "3.0;NetFx";
#else
            request.Headers["OData-Version"] = "4.0";
            request.Headers["OData-MaxVersion"] = "4.0";
#endif
            if (contentType != null)
                request.ContentType = contentType;
            if (headers != null)
                foreach (var header in headers)
                    message.SetHeader(header.Key, header.Value);
            var sending = SendingRequest2;
            if (sending != null)
                sending(this, new SendingRequest2EventArgs(message, descriptor));
            if (body != null || request.Method != "GET")
            {
                request.ContentLength = body == null ? 0 : body.Length;
                if (body != null)
                    using (var stream = request.GetRequestStream())
                        stream.Write(body, 0, body.Length);
            }
            HttpWebResponse response;
            try
            {
                response = (HttpWebResponse)request.GetResponse();
            }
            catch (WebException ex) when (ex.Response is HttpWebResponse)
            {
                response = (HttpWebResponse)ex.Response;
            }
            var receiving = ReceivingResponse;
            if (receiving != null)
                receiving(this, new ReceivingResponseEventArgs(new HttpWebResponseMessage(response), descriptor));
            return response;
        }

        private static byte[] Body(JObject json)
        {
            return Encoding.UTF8.GetBytes(json.ToString(Newtonsoft.Json.Formatting.None));
        }

        private static string ReadBody(HttpWebResponse response)
        {
            using (var reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                return reader.ReadToEnd();
        }

        private static Dictionary<string, string> HeadersOf(HttpWebResponse response)
        {
            return response.Headers.AllKeys.ToDictionary(k => k, k => response.Headers[k], StringComparer.OrdinalIgnoreCase);
        }

        private sealed class ReferenceComparer : IEqualityComparer<object>
        {
            bool IEqualityComparer<object>.Equals(object x, object y)
            {
                return ReferenceEquals(x, y);
            }

            public int GetHashCode(object obj)
            {
                return RuntimeHelpers.GetHashCode(obj);
            }
        }

        #endregion
    }
}
