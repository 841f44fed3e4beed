// Stand-in for SharePoint's client object model (see Microsoft.SharePoint.Client.csproj).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Net;
using System.Text;
using System.Xml.Linq;
using Newtonsoft.Json.Linq;

namespace Microsoft.SharePoint.Client
{
    /// <summary>
    /// Queues the actions of a client query and sends them in one request: ExecuteQuery posts
    /// &lt;Request&gt; with its Actions and ObjectPaths to Url + /_vti_bin/client.svc/ProcessQuery, reads
    /// the JSON array that answers it (a header, then each action id with its value), throws a
    /// ServerException for the header's ErrorInfo, and fills the objects and results the actions
    /// were queued for.
    /// </summary>
    public class ClientRuntimeContext : IDisposable
    {
        internal static readonly XNamespace Ns = "http://schemas.microsoft.com/sharepoint/clientquery/2009";
        internal const string ServicePath = "/_vti_bin/client.svc/ProcessQuery";

        private List<ClientAction> _actions = new List<ClientAction>();
        private readonly Stack<List<ClientAction>> _scopes = new Stack<List<ClientAction>>();
        private Dictionary<long, IFromJson> _results = new Dictionary<long, IFromJson>();
        private long _lastId;

        public ClientRuntimeContext(string webFullUrl)
        {
            if (webFullUrl == null)
                throw new ArgumentNullException(nameof(webFullUrl));
            Url = webFullUrl;
            RequestTimeout = 180000;
            ApplicationName = "SharePoint client";
        }

        public string Url { get; }
        public ICredentials Credentials { get; set; }
        public int RequestTimeout { get; set; }
        public string ApplicationName { get; set; }
        public string ClientTag { get; set; }
        public object Tag { get; set; }
        public string TraceCorrelationId { get; set; }
        public Version ServerLibraryVersion { get; private set; }
        public Version ServerSchemaVersion { get; private set; }
        public Version ServerVersion { get; private set; }
        public bool HasPendingRequest => _actions.Count > 0;

        public event EventHandler<WebRequestEventArgs> ExecutingWebRequest;

        internal long NextId()
        {
            return ++_lastId;
        }

        public void Load<T>(T clientObject, params Expression<Func<T, object>>[] retrievals) where T : ClientObject
        {
            if (clientObject == null)
                throw new ArgumentNullException(nameof(clientObject));
            var query = ClientQueryInfo.FromRetrievals(retrievals);
            if (clientObject is ClientObjectCollection && (retrievals == null || retrievals.Length == 0))
            {
                query.SelectAll = false;
                query.ChildItems = new ClientQueryInfo { SelectAll = true };
            }
            AddLoad(clientObject, query);
        }

        public IEnumerable<T> LoadQuery<T>(ClientObjectCollection<T> clientObjects) where T : ClientObject
        {
            return LoadQuery((IQueryable<T>)clientObjects);
        }

        /// <summary>
        /// Loads the collection at the root of the query into a collection of its own, whose items
        /// the query (Where, Include, Take, ...) then runs on.
        /// </summary>
        public IEnumerable<T> LoadQuery<T>(IQueryable<T> clientObjects) where T : ClientObject
        {
            var source = ClientQueryProvider.Root(clientObjects.Expression);
            var target = (ClientObjectCollection)ClientObject.Create(source.GetType(), this, source.Path);
            var query = new ClientQueryInfo();
            query.Add(clientObjects.Expression);
            if (query.ChildItems == null)
                query.ChildItems = new ClientQueryInfo { SelectAll = true };
            // Filters and Take are cleared from the query that is sent, and ToXml never writes
            // them, so the server is asked for every item of the collection. The SharePoint client
            // library instead sends Where and Take with the request for the server to apply.
            query.ChildItems.Filters.Clear();
            query.ChildItems.Take = null;
            AddLoad(target, query);
            return new ClientQueryResult<T>(target, clientObjects.Expression);
        }

        private void AddLoad(ClientObject clientObject, ClientQueryInfo query)
        {
            var action = new ClientActionQuery(clientObject, query);
            AddQuery(action);
            AddQueryIdAndResultObject(action.Id, new LoadTarget(clientObject, query));
        }

        public void AddQuery(ClientAction query)
        {
            if (query == null)
                throw new ArgumentNullException(nameof(query));
            (_scopes.Count > 0 ? _scopes.Peek() : _actions).Add(query);
        }

        /// <summary>Queues the actions added until the result is disposed into actions.</summary>
        internal IDisposable PushActions(List<ClientAction> actions)
        {
            _scopes.Push(actions);
            return new ExceptionHandlingScope.Scope(() => _scopes.Pop());
        }

        public void AddQueryIdAndResultObject(long id, object obj)
        {
            var target = obj as IFromJson;
            if (target == null)
                throw new ArgumentException("The object cannot take an answer.", nameof(obj));
            _results[id] = target;
        }

        public T CastTo<T>(ClientObject obj) where T : ClientObject
        {
            var cast = (T)ClientObject.Create(typeof(T), this, obj.Path);
            foreach (var value in obj.Values)
                cast.Values[value.Key] = value.Value;
            return cast;
        }

        public virtual System.Threading.Tasks.Task ExecuteQueryAsync()
        {
            return System.Threading.Tasks.Task.Run(() => ExecuteQuery());
        }

        public virtual void ExecuteQuery()
        {
            var actions = _actions;
            var results = _results;
            _actions = new List<ClientAction>();
            _results = new Dictionary<long, IFromJson>();

            var executor = new WebRequestExecutor(Url.TrimEnd('/') + ServicePath);
            var request = executor.WebRequest;
            request.Method = "POST";
            request.ContentType = "text/xml";
            request.Timeout = RequestTimeout;
            if (Credentials != null)
                request.Credentials = Credentials;
            OnExecutingWebRequest(new WebRequestEventArgs(executor));

            var body = Encoding.UTF8.GetBytes(BuildRequest(actions).ToString(SaveOptions.DisableFormatting));
            using (var stream = request.GetRequestStream())
                stream.Write(body, 0, body.Length);

            string answer;
            using (var response = (HttpWebResponse)request.GetResponse())
            using (var reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
            {
                executor.Response = response;
                answer = reader.ReadToEnd();
                Version serverVersion;
                if (Version.TryParse(response.Headers["MicrosoftSharePointTeamServices"], out serverVersion))
                    ServerVersion = serverVersion;
            }
            ProcessResponse(JArray.Parse(answer), results);
        }

        private XElement BuildRequest(List<ClientAction> actions)
        {
            var paths = new Dictionary<long, ObjectPath>();
            var actionsElement = new XElement(Ns + "Actions");
            WriteActions(actions, actionsElement, paths, new HashSet<long>());
            return new XElement(Ns + "Request",
                new XAttribute("AddExpandoFieldTypeSuffix", "true"),
                new XAttribute("SchemaVersion", "15.0.0.0"),
                new XAttribute("LibraryVersion", "16.0.0.0"),
                new XAttribute("ApplicationName", ApplicationName ?? string.Empty),
                actionsElement,
                new XElement(Ns + "ObjectPaths", paths.Values.OrderBy(p => p.Id).Select(p => p.ToXml())));
        }

        private void WriteActions(List<ClientAction> actions, XElement actionsElement, Dictionary<long, ObjectPath> paths, HashSet<long> instantiated)
        {
            foreach (var action in actions)
            {
                var scope = action as ClientActionExceptionHandlingScope;
                if (scope != null)
                {
                    var scopeElement = scope.ToXml();
                    foreach (var part in new[] { Tuple.Create("TryScope", scope.Try), Tuple.Create("CatchScope", scope.Catch), Tuple.Create("FinallyScope", scope.Finally) })
                    {
                        var partElement = new XElement(Ns + part.Item1, new XAttribute("Id", NextId()));
                        WriteActions(part.Item2, partElement, paths, instantiated);
                        scopeElement.Add(partElement);
                    }
                    actionsElement.Add(scopeElement);
                    continue;
                }
                if (action.Path != null)
                {
                    foreach (var path in action.Path.WithParents())
                        paths[path.Id] = path;
                    if (!(action is ClientActionInstantiateObjectPath) && instantiated.Add(action.Path.Id))
                        actionsElement.Add(new ClientActionInstantiateObjectPath(this, action.Path).ToXml());
                    else if (action is ClientActionInstantiateObjectPath)
                        instantiated.Add(action.Path.Id);
                }
                actionsElement.Add(action.ToXml());
            }
        }

        private void ProcessResponse(JArray answer, Dictionary<long, IFromJson> results)
        {
            var header = answer.First as JObject;
            if (header != null)
            {
                TraceCorrelationId = (string)header["TraceCorrelationId"] ?? TraceCorrelationId;
                Version version;
                if (Version.TryParse((string)header["LibraryVersion"], out version))
                    ServerLibraryVersion = version;
                if (Version.TryParse((string)header["SchemaVersion"], out version))
                    ServerSchemaVersion = version;
                var error = header["ErrorInfo"] as JObject;
                if (error != null)
                    throw new ServerException((string)error["ErrorMessage"], (string)error["ErrorStackTrace"], (int?)error["ErrorCode"] ?? 0,
                        (string)error["ErrorValue"], (string)error["ErrorTypeName"], (string)error["TraceCorrelationId"] ?? TraceCorrelationId);
            }

            for (var i = 1; i + 1 < answer.Count; i += 2)
            {
                IFromJson target;
                if (answer[i].Type == JTokenType.Integer && results.TryGetValue((long)answer[i], out target))
                    target.FromJson(answer[i + 1]);
            }
        }

        protected virtual void OnExecutingWebRequest(WebRequestEventArgs args)
        {
            ExecutingWebRequest?.Invoke(this, args);
        }

        public virtual void Dispose()
        {
            _actions.Clear();
            _results.Clear();
        }

        private class LoadTarget : IFromJson
        {
            private readonly ClientObject _clientObject;
            private readonly ClientQueryInfo _query;

            internal LoadTarget(ClientObject clientObject, ClientQueryInfo query)
            {
                _clientObject = clientObject;
                _query = query;
            }

            public void FromJson(JToken json)
            {
                _clientObject.FromJson(json, _query);
            }
        }
    }
}
