using System;
using System.Collections.Generic;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.SmartObjects.Client;
using Serilog;
using SourceCode.SmartObjects.Services.WorkflowImporter.Interfaces;
namespace SourceCode.SmartObjects.Services.WorkflowImporter.Providers
{
    /// <summary>
    /// Provides SharePoint integration details retrieved via the platform's SharePoint SmartObject.
    /// </summary>
    public class SharePointProvider : ISharePointProvider, IDisposable
    {
        #region Private Members

        /// <summary>
        /// Logger instance for the provider.
        /// </summary>
        private readonly ILogger Logger;

        /// <summary>
        /// The server marshaling instance.
        /// </summary>
        private readonly IServerMarshaling _serverMarshaling;

        /// <summary>
        /// The smart object client server instance.
        /// </summary>
        private SmartObjectClientServer _smartObjectServerClient;

        #endregion Private Members

        #region Properties

        /// <summary>
        /// Returns the SmartObject client server instance.
        /// </summary>
        public SmartObjectClientServer SmartObjectClientServer
        {
            // Created lazily on first read and kept for the provider's lifetime. The connection is
            // opened with the current session's connection string, then impersonation is applied
            // when the connection is pass-through, so every later call runs under the session's
            // identity.
            get 
            {
                if (_smartObjectServerClient == null)
                {
                    ISecurityManager _securityManager = _serverMarshaling.GetSecurityManagerContext();
                    ISessionManager _sessionManager = _serverMarshaling.GetSessionManagerContext();

                    // Get the connection credentials for the session using the cookies.
                    string connectionString = _securityManager.GetSessionConnectionString(_sessionManager.CurrentSessionCookie);

                    // A failure in CreateConnection, Open or impersonation leaves the field
                    // already assigned, so the next read returns this partly set up client instead
                    // of building a new one.
                    _smartObjectServerClient = new SmartObjectClientServer();
                    _smartObjectServerClient.CreateConnection();

                    // Connect using the server/workflow credentials
                    _smartObjectServerClient.Connection.Open(connectionString);

                    _smartObjectServerClient.Connection.ImpersonateIfPassThrough(_serverMarshaling, _serverMarshaling.GetSessionManagerContext().CurrentSessionCookie);
                }
                return _smartObjectServerClient; 
            }
            // A value assigned here replaces the lazily built client and is the one Dispose
            // closes.
            set { _smartObjectServerClient = value; }
        }

        #endregion Properties

        /// <summary>
        /// Initializes a new instance of the <see cref="SharePointProvider"/> class.
        /// </summary>
        public SharePointProvider(ILogger logger, IServerMarshaling serverMarshaling)
        {
            // Set the logger
            if (logger == null)
            {
                throw new ArgumentNullException(nameof(logger));
            }
            Logger = logger;

            // Set the marshaling instance
            if (serverMarshaling == null)
            {
                throw new ArgumentNullException(nameof(serverMarshaling));
            }
            _serverMarshaling = serverMarshaling;

            // Initialize disposed state
            _isDisposed = 1;
            // Reading SmartObjectClientServer here opens the connection inside the constructor, so
            // a connection failure throws from construction. The object counts as live only when
            // that connection reports connected; otherwise it starts out disposed and Dispose does
            // nothing.
            _isDisposed = SmartObjectClientServer.Connection.IsConnected ? 0 : 1;
        }

        /// <summary>
        /// Gets the SharePoint List details using the 'SharePointIntegrationSetting_SharePoint_Integration' SmartObject.
        /// </summary>
        /// <param name="listId">The SharePoint list identifier.</param>
        /// <returns>Dictionary of available SharePoint integration details.</returns>
        public Dictionary<string, object> GetSharePointListDetails(Guid listId)
        {
            // Keys are matched case-insensitively, so a helper property that differs from a
            // first-call property only in case counts as the same key when merging.
            var result = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            try
            {
                // 1) Call the LoadWithoutId method on the SharePoint integration SmartObject.
                var smartObjectRequest = SmartObjectClientServer.GetSmartObject("SharePointIntegrationSetting_SharePoint_Integration");
                if (smartObjectRequest != null)
                {
                    var loadMethod = smartObjectRequest.GetMethod("LoadWithoutId");
                    // The list id is sent as the Guid's default "D" string form, lower-case hex
                    // with hyphens.
                    loadMethod.InputProperties["ListId"].Value = listId.ToString();

                    smartObjectRequest.MethodToExecute = "LoadWithoutId";
                    var smartObjectResponse = SmartObjectClientServer.ExecuteScalar(smartObjectRequest);

                    if (smartObjectResponse != null)
                    {
                        foreach (SmartProperty returnProperty in smartObjectResponse.Methods[smartObjectRequest.MethodToExecute].ReturnProperties)
                        {
                            // Preserve types (handle typical scalar conversions).
                            string raw = returnProperty.Value;
                            object typed = raw;
                            if (raw != null)
                            {
                                // Parse order matters: a value that parses as a Guid is never
                                // tried as an int, and "true"/"false" become bool only when they
                                // are neither a Guid nor an int. Anything else, such as "12.5" or
                                // a URL, stays a string.
                                if (Guid.TryParse(raw, out var g)) typed = g;
                                else if (int.TryParse(raw, out var i)) typed = i;
                                else if (bool.TryParse(raw, out var b)) typed = b;
                            }
                            result[returnProperty.Name] = typed;
                        }
                    }
                }

                // 2) Use the helper GetSharePointListDetails (SharePoint_Integration_Workflow_Helper_Methods) to get further details,
                // using the SiteURL returned by the previous call.
                if (result.Count > 0)
                {
                    var helperRequest = SmartObjectClientServer.GetSmartObject("SharePoint_Integration_Workflow_Helper_Methods");
                    if (helperRequest != null)
                    {
                        var helperMethod = helperRequest.GetMethod("GetSharePointListDetails");
                        // If the first call had no SiteURL property, this indexer throws
                        // KeyNotFoundException. The catch below logs it and returns only the first
                        // call's results. A SiteURL that was parsed into a Guid, int or bool
                        // becomes null here.
                        helperMethod.InputProperties["SiteURL"].Value = result["SiteURL"] as string;
                        helperMethod.InputProperties["ListId"].Value = listId.ToString();

                        helperRequest.MethodToExecute = "GetSharePointListDetails";
                        var helperResponse = SmartObjectClientServer.ExecuteScalar(helperRequest);

                        if (helperResponse != null)
                        {
                            foreach (SmartProperty returnProperty in helperResponse.Methods[helperRequest.MethodToExecute].ReturnProperties)
                            {
                                // Merge without overwriting existing values unless currently null
                                if (!result.ContainsKey(returnProperty.Name) || result[returnProperty.Name] == null)
                                {
                                    string raw = returnProperty.Value;
                                    object typed = raw;
                                    if (raw != null)
                                    {
                                        if (Guid.TryParse(raw, out var g)) typed = g;
                                        else if (int.TryParse(raw, out var i)) typed = i;
                                        else if (bool.TryParse(raw, out var b)) typed = b;
                                    }

                                    result[returnProperty.Name] = typed;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Log and continue - we'll still return whatever we managed to gather
                Logger?.Error(ex, "Failed to retrieve SharePoint List details using SmartObject execution.");
            }

            // Never throws after construction. Any failure returns whatever was gathered, possibly
            // an empty dictionary.
            return result;
        }

        #region IDispose

        /// <summary>
        /// Gets a value indicating whether this object is disposed.
        /// </summary>
        public bool IsDisposed
        {
            get { return _isDisposed == 1; }
        }

        /// <summary>
        /// Protected overridable dispose method.
        /// </summary>
        /// <param name="disposing">True if method was called by dispose method, False if called from deconstructor.</param>
        protected virtual void Dispose(bool disposing)
        {
            // Dispose runs at most once; the Interlocked exchange guards against concurrent
            // callers.
            if (IsDisposed)
                return;

            if (disposing)
            {
                if (System.Threading.Interlocked.Exchange(ref _isDisposed, 1) == 0)
                {
                    // Dispose of things if we are disposing
                    if (_smartObjectServerClient.Connection != null)
                    {
                        if (_smartObjectServerClient.Connection.IsConnected)
                        {
                            _smartObjectServerClient.Connection.Close();
                        }
                        _smartObjectServerClient.DeleteConnection();
                    }
                }
            }

            // Also marks the object disposed on the finalizer path, where disposing is false.
            _isDisposed = 1;
        }

        /// <summary>
        /// 1 means disposed and 0 means live; IsDisposed tests for exactly 1.
        /// </summary>
        private volatile int _isDisposed;

        /// <summary>
        /// Public sealed dispose method called by consumers.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }
        #endregion
    }
}
