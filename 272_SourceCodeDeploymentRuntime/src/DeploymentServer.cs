/*
 * Hosted deployment server that sends each session-named call to the IDeploymentServer chosen for
 * that session. For a load-balanced host whose session lives on another server, that is a remote
 * API; otherwise it is the in-process local API. Init must run first: it fills the static host
 * services once per process and builds this instance's data service and local API. Rights checks
 * ask the authorization service about the current session owner, and ask the category server about
 * items the owner cannot view or modify. Static helpers log under DeploymentServer.method and
 * raise SCException.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Principal;
using System.Configuration;
using System.ComponentModel.Composition;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Security.AccessControl;
using System.Security.Cryptography.X509Certificates;
using SourceCode.Categories.Client;
using SourceCode.ComponentModel;
using SourceCode.Deployment.Management;
using SourceCode.Hosting.Exceptions;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.Logging;
using SourceCode.Security.OAuth;
using SourceCode.Authorization.Interfaces;
using SourceCode.Runtime.Services.SmartObjects;

namespace SourceCode.Deployment.Runtime
{
    public class DeploymentServer : IHostableServer, IStreamContainer, IDeploymentServer, IServiceProvider
    {
        /// <summary>
        /// Set on every Init from the load-balanced server manager, and compared with a session's
        /// stored ServerId to choose local or remote routing.
        /// </summary>
        private static int _serverId = 0;
        /// <summary>
        /// Only when this is true does DetermineDeploymentServer ask the data service where a
        /// session lives.
        /// </summary>
        private static bool _caterForNlb = false;
        /// <summary>
        /// Shared by all static log helpers, each of which skips logging while it is null.
        /// </summary>
        private static ILogger _logger;
        private const string _errorSource = "DeploymentServer";
        /// <summary>
        /// These host services are static and are set only by an Init that finds them null, so
        /// every instance shares what the first Init received.
        /// </summary>
        private static IServerMarshaling _serverMarshaling = null;
        private static IServiceMarshalling _serviceMarshaling = null;
        private static ISecurityManager _securityManager = null;
        private static IAuthorizationService _authorizationService = null;
        private static IOAuthService _oAuthService = null;
        /// <summary>
        /// Per instance: either supplied through the internal constructor or created in Init, which
        /// keeps a supplied one.
        /// </summary>
        private IDataService _dataService;
        /// <summary>
        /// Serves all resource calls and every session that is not owned by another server; created
        /// in Init.
        /// </summary>
        private DeploymentServerLocal _localAPI = null;
        /// <summary>
        /// Category system ID passed with every category rights query.
        /// </summary>
        private const Int32 CAT_SYSTEMID = 1;
        /// <summary>
        /// Maps a session name to its chosen server API, guarded by _serverAPIsLock. An entry stays
        /// until Unload, so a session keeps its first routing.
        /// </summary>
        private Dictionary<string, IDeploymentServer> _serverAPIs = new Dictionary<string, IDeploymentServer>();
        private readonly object _serverAPIsLock = new object();

        static readonly System.Runtime.Serialization.IFormatter _formatter = new SourceCode.Runtime.Serialization.FastBinaryFormatter();
        /// <summary>
        /// The first instance to run Init; only this instance disposes the cached APIs on Unload.
        /// </summary>
        static DeploymentServer _defaultInstance = null;

        /// <summary>
        /// Lets a caller provide the data service, which Init then leaves in place instead of
        /// creating a SqlDataService.
        /// </summary>
        internal DeploymentServer(IDataService dataService)
        {
            _dataService = dataService;
        }

        #region Constructor

        /// <summary>
        /// Init must run before other members, because they use the local API and host services
        /// that Init sets.
        /// </summary>
        public DeploymentServer()
        {

        }

        #endregion Constructor 

        /// <summary>
        /// Create a resource for the deployment plan
        /// </summary>
        /// <param name="resourceName">The name of the resource</param>
        /// <returns>The resource ID of the resource that was created</returns>
        public int CreateResource(string resourceName)
        {
            // Resource calls skip session routing and always use the local API.
            return _localAPI.CreateResource(resourceName);
        }

        public void WriteToResource(int resourceID, byte[] buffer)
        {
            _localAPI.WriteToResource(resourceID, buffer);
        }

        public void CommitWriteToResource(int resourceID)
        {
            _localAPI.CommitWriteToResource(resourceID);
        }

        public Stream GetResource(int resourceID)
        {
            return _localAPI.GetResource(resourceID);
        }

        public void ValidateUserRights()
        {
            // Checks the owner of the current host session, not a parameter. The identity is
            // looked up as a user by its FQN.
            FQName currentUser = _serverMarshaling.GetSessionManagerContext().CurrentSessionOwner;
            IIdentityReference identity = _authorizationService.GetIdentity(currentUser.FQN, IdentityType.User);

            // ThrowLogMessage always throws, so a null or disabled identity stops here.
            if (identity == null || !identity.Enabled)
                ThrowLogMessage("ValidateUserRights()", LogMessages.eDeploymentError, new[] { Resources.ErrorIdentityIDNotFound });

            // Only the fixed system FQN (matched case-insensitively) with type User skips the
            // checks below; every other identity must pass both.
            if (!identity.FullyQualifiedName.FQN.Equals("K2SQL:System", StringComparison.OrdinalIgnoreCase)
                 || identity.Type != IdentityType.User)
            {
                // Impersonate(IntPtr.Zero) reverts to the process identity for the marshaled call
                // and the rights lookup. Disposing the context restores the caller's identity.
                using (WindowsIdentity.Impersonate(IntPtr.Zero))
                {
                    // Asks the host server, under the default server session, whether the user may
                    // export. A false answer logs and throws a message naming the user.
                    if (!(bool)_serverMarshaling.SingletonMarshal("K2Server", "VerifyExportUser", new object[] { currentUser.FQN }, _securityManager.GetDefaultServerSession()))
                        ThrowLogMessage("ValidateUserRights()", LogMessages.eUserNotMemberOfPnDRoleAndOrRequiresExportRights, new[] { currentUser.Name, currentUser.FQN });

                    // Then requires the class rights checked below; either failure yields the same
                    // message.
                    if (!VerifyAuthorizationObjectAndCategoryObjectClassRights(identity.ID))
                        ThrowLogMessage("ValidateUserRights()", LogMessages.eUserNotMemberOfPnDRoleAndOrRequiresExportRights, new[] { currentUser.Name, currentUser.FQN });
                }
            }
        }

        public OAuthToken GetOAuthTokenByFQN(string fqn, Guid resourceID, string resourceAudience, bool forceTokenRefresh)
        {
            // Throws when Init found no OAuth service; otherwise the call is delegated unchanged.
            if (_oAuthService == null)
                throw new MemberAccessException(string.Format(Resources.error_HostedServiceNotRetrieved, typeof(IOAuthService)));

            return _oAuthService.GetOAuthTokenByFQN(fqn, resourceID, resourceAudience, forceTokenRefresh);
        }

        private bool VerifyAuthorizationObjectAndCategoryObjectClassRights(Int32 identityID)
        {
            if (_authorizationService == null)
                throw new InvalidOperationException(Resources.ErrorAuthServiceNull);

            IAuthorizationClass authorizationClass = _authorizationService.GetClass("Authorization Object");
            IAuthorizationClass categoryClass = _authorizationService.GetClass("Category Object");

            // A missing class counts as no rights rather than as an error.
            if (authorizationClass == null || categoryClass == null)
                return false;

            // Every named action of a class is required. Their masks are OR-ed into one value and
            // checked in a single call; for example, masks 1, 2, 4, 8 and 16 give 31.
            string[] authObjectClassRequiredRights = { "Deploy", "Register Object", "View Object", "Deregister Object", "Update Object" };
            string[] catObjectClassRequiredRights = { "Deploy", "Create", "View", "Delete", "Modify" };
            Int64 mask = 0;

            // Names are matched exactly and case-sensitively, and a name the class does not offer
            // adds no bits.
            foreach (IAuthorizationAction item in _authorizationService.GetActions(authorizationClass.ID)
                .Where(a => authObjectClassRequiredRights.Contains(a.Name)))
                mask |= item.Mask;

            // The authorization-class check must pass before the category class is checked. The
            // mask is reset so the category check does not carry the earlier bits.
            if (_authorizationService.IsAuthorizedForClass(identityID, authorizationClass.ID, mask))
                mask = 0;
            else
                return false;

            foreach (IAuthorizationAction item in _authorizationService.GetActions(categoryClass.ID)
                .Where(a => catObjectClassRequiredRights.Contains(a.Name)))
                mask |= item.Mask;
            
            return _authorizationService.IsAuthorizedForClass(identityID, categoryClass.ID, mask);
        }

        public IEnumerable<TypeRef> GetCategoriesAndDataWithoutRights(bool throwExceptionIfAny)
        {
            FQName currentUser = _serverMarshaling.GetSessionManagerContext().CurrentSessionOwner;
            // Rights are resolved for the user identity of the current session owner.
            var identityId = _authorizationService.GetIdentity(currentUser.FQN, IdentityType.User).ID;

            //GENERAL RIGHT 'VIEW CATEGORY'
            Int64 generalRight = 33554432;

            List<TypeRef> typeRefs = new List<TypeRef>();

            CategoryServer categoryServer = new CategoryServer();

            // The connection from CreateConnection is disposed when the block ends. It is opened
            // with the HostServer connection string from configuration.
            using (categoryServer.CreateConnection())
            {
                categoryServer.Connection.Open(ConfigurationManager.ConnectionStrings["HostServer"].ConnectionString);

                // Returns the items in category system CAT_SYSTEMID on which the identity lacks
                // the given right.
                var categoryDeniedObjects = categoryServer.GetCategoriesAndDataWithoutRights(identityId, CAT_SYSTEMID, generalRight, false);

                // Each denied item becomes a TypeRef derived from Category. It is named by the
                // item, and its namespace carries the item's data type and category path as atoms.
                TypeRef baseTypeRef = new TypeRef("Category", "urn:SourceCode/Category", null);

                foreach (var categoryDeniedObject in categoryDeniedObjects)
                {
                    typeRefs.Add(new TypeRef(categoryDeniedObject.Name, new FormalNamespace("urn:SourceCode/Categories", categoryDeniedObject.Name,
                            new FormalNamespaceAtom[]
                            {
                                    new FormalNamespaceAtom("DataType", categoryDeniedObject.DataType),
                                    new FormalNamespaceAtom("Path", categoryDeniedObject.CategoryPath)
                            }).ToString(), baseTypeRef));
                }

                // With throwExceptionIfAny set, any denied item logs a message naming the user and
                // throws with the right's GeneralRights name and the full list. Otherwise the list
                // is returned, possibly empty.
                if (throwExceptionIfAny && typeRefs.Any())
                {
                    LogMessage("GetCategoriesAndDataWithoutRights(bool throwExceptionIfAny)", LogMessages.eUserDoesNotHaveViewRightsOnOneOrMoreCategoryItems, new string[] { currentUser.Name });
                    throw new UserDoesNotHaveRightsForItemsException(((GeneralRights)generalRight).ToString(), typeRefs);
                }
            }

            return typeRefs;
        }

        public IEnumerable<TypeRef> GetSPCategoriesAndDataWithoutModifyRights(bool throwExceptionIfAny)
        {
            FQName currentUser = _serverMarshaling.GetSessionManagerContext().CurrentSessionOwner;
            var identityId = _authorizationService.GetIdentity(currentUser.FQN, IdentityType.User).ID;

            //GENERAL RIGHT 'MODIFY CATEGORY'
            Int64 generalRight = 268435456;

            List<TypeRef> typeRefs = new List<TypeRef>();

            CategoryServer categoryServer = new CategoryServer();

            using (categoryServer.CreateConnection())
            {
                categoryServer.Connection.Open(ConfigurationManager.ConnectionStrings["HostServer"].ConnectionString);

                var categoryDeniedObjects = categoryServer.GetCategoriesAndDataWithoutRights(identityId, CAT_SYSTEMID, generalRight, false);

                TypeRef baseTypeRef = new TypeRef("Category", "urn:SourceCode/Category", null);

                // Only denied items whose data type is category (case-insensitive) and whose
                // non-empty path starts with the fixed prefix are reported; other denied items are
                // ignored.
                foreach (var categoryDeniedObject in categoryDeniedObjects.Where(c => string.Equals(c.DataType, "category", StringComparison.InvariantCultureIgnoreCase) && !string.IsNullOrEmpty(c.CategoryPath)
                    && c.CategoryPath.StartsWith("SharePoint 2013", StringComparison.InvariantCultureIgnoreCase)))
                {
                    typeRefs.Add(new TypeRef(categoryDeniedObject.Name, new FormalNamespace("urn:SourceCode/Categories", categoryDeniedObject.Name,
                            new FormalNamespaceAtom[]
                            {
                                    new FormalNamespaceAtom("DataType", categoryDeniedObject.DataType),
                                    new FormalNamespaceAtom("Path", categoryDeniedObject.CategoryPath)
                            }).ToString(), baseTypeRef));
                }

                // Same throw rule as GetCategoriesAndDataWithoutRights, but the exception carries
                // the modify right's name.
                if (throwExceptionIfAny && typeRefs.Any())
                {
                    LogMessage("GetCategoriesAndDataWithoutRights(bool throwExceptionIfAny)", LogMessages.eUserDoesNotHaveViewRightsOnOneOrMoreCategoryItems, new string[] { currentUser.Name });
                    throw new UserDoesNotHaveRightsForItemsException(((GeneralRights)generalRight).ToString(), typeRefs);
                }
            }
            return typeRefs;

        }

        /// <summary>
        /// Used to check that the server is available
        /// </summary>
        public bool Ping()
        {
            return true;
        }

        #region ServerMethods

        /// <summary>
        /// Create a new empty session on the server
        /// </summary>
        /// <param name="sessionName">The session to create</param>
        /// <returns>The unique session ID</returns>
        public SessionData CreateSession(string sessionName)
        {
            // Every session method first resolves the API by session name, so a session stays with
            // whatever API DetermineDeploymentServer picks on first use.
            return DetermineDeploymentServer(sessionName).CreateSession(sessionName);
        }

        /// <summary>
        /// Create a new empty session on the server
        /// </summary>
        /// <param name="sessionName">The session to create</param>
        /// <returns>The unique session ID</returns>
        public SessionData CreateEditSession(string sessionName)
        {
            return DetermineDeploymentServer(sessionName).CreateEditSession(sessionName);
        }

        public byte[] OpenSession(string sessionName, OpenSessionOptions options)
        {
            try
            {
                return DetermineDeploymentServer(sessionName).OpenSession(sessionName, options);
            }
            catch (TargetInvocationException ex)
            {
                // The reflection wrapper is replaced by its inner exception, so callers see the
                // underlying error.
                throw ex.InnerException;
            }
        }

        /// <summary>
        /// Get the deployment results of a session
        /// </summary>
        /// <param name="sessionName">The session to get info for</param>
        public object[] GetDeploymentResults(string sessionName)
        {
            try
            {
                return DetermineDeploymentServer(sessionName).GetDeploymentResults(sessionName);
            }
            catch (TargetInvocationException ex)
            {
                // Same unwrapping as OpenSession.
                throw ex.InnerException;
            }
        }

        public Management.ProgressResult GetProgress(string sessionName, SessionMode mode)
        {
            try
            {
                return DetermineDeploymentServer(sessionName).GetProgress(sessionName, mode);
            }
            catch (Exception ex)
            {
                // Failures become an SCException. The null return is reached only when no logger
                // is set, because ThrowAndLogErrorMessage throws only when a logger exists.
                ThrowAndLogErrorMessage(
                    string.Format(
                        Resources.ErrorGetDeploymentProgressMessage,
                        sessionName),
                    ex);

                return null;
            }
        }

        /// <summary>
        /// Cancels the current comparison session
        /// </summary>
        /// <param name="sessionName">The session to cancel</param>
        public void CancelComparisonForSession(string sessionName)
        {
            DetermineDeploymentServer(sessionName).CancelComparisonForSession(sessionName);
        }

        public void CancelValidationForSession(string sessionName)
        {
            DetermineDeploymentServer(sessionName).CancelValidationForSession(sessionName);
        }

        /// <summary>
        /// Cancels the current deployment session
        /// </summary>
        /// <param name="sessionName">The session to cancel</param>
        public void CancelDeploymentForSession(string sessionName)
        {
            DetermineDeploymentServer(sessionName).CancelDeploymentForSession(sessionName);
        }

        public void CancelPackageForSession(string sessionName)
        {
            DetermineDeploymentServer(sessionName).CancelPackageForSession(sessionName);
        }

        /// <summary>
        /// Closes the current session
        /// </summary>
        /// <param name="sessionName">The session to close</param>
        public void CloseSession(string sessionName)
        {
            DetermineDeploymentServer(sessionName).CloseSession(sessionName);
        }

        public byte[] Send(string sessionName, byte[] stateBytes)
        {
            return DetermineDeploymentServer(sessionName).Send(sessionName, stateBytes);
        }

        /// <summary>
        /// Add a model properties to a specific key
        /// </summary>
        /// <param name="key">The key to add the model properties to</param>
        /// <param name="value">The value of the model property to add</param>
        public void AddModelProperty(string key, string value, string sessionName)
        {
            try
            {
                // Failures are logged and swallowed, so the caller gets no sign that the property
                // was not added. RemoveModelProperty and SetModelProperty behave the same way.
                DetermineDeploymentServer(sessionName).AddModelProperty(key, value, sessionName);
            }
            catch (Exception ex)
            {
                LogErrorMessage(
                    string.Format(
                        Resources.ErrorAddModelProperty,
                        key,
                        value),
                    ex);
            }
        }

        /// <summary>
        /// Remove the model property for a key
        /// </summary>
        /// <param name="key">The key remove</param>
        public void RemoveModelProperty(string key, string sessionName)
        {
            try
            {
                DetermineDeploymentServer(sessionName).RemoveModelProperty(key, sessionName);
            }
            catch (Exception ex)
            {
                LogErrorMessage(
                    string.Format(
                        Resources.ErrorRemoveModelProperty,
                        key),
                    ex);
            }
        }

        public void SetModelProperty(string key, string value, string sessionName)
        {
            try
            {
                DetermineDeploymentServer(sessionName).SetModelProperty(key, value, sessionName);
            }
            catch (Exception ex)
            {
                LogErrorMessage(
                    string.Format(
                        Resources.ErrorSetModelProperty,
                        key,
                        value),
                    ex);
            }
        }

        /// <summary>
        /// The key pair is accepted without being stored or checked.
        /// </summary>
        public void RegisterRSAKeyPair(string XMLKeyPair, Int32 KeySize)
        {
             //do nothing
        }

        #endregion


        #region SessionManager Members

        public void RegisterSession(string sessionCookie)
        {
            // Registering a session amounts to the rights check on the current owner, which throws
            // when rights are missing.
            ValidateUserRights();
        }

        #endregion


        #region IHostableServer Members

        public bool RequiresAuthenticaton()
        {
            return true;
        }

        public void Init(IServiceMarshalling serviceMarshalling, IServerMarshaling serverMarshalling)
        {
            // The first instance to run Init becomes the default. The static services below are
            // set only while still null, so later Inits keep the first values.
            if (_defaultInstance == null)
                _defaultInstance = this;

            if (_serverMarshaling == null)
                _serverMarshaling = serverMarshalling;

            if (_serviceMarshaling == null)
                _serviceMarshaling = serviceMarshalling;

            if (_securityManager == null)
                _securityManager = _serverMarshaling.GetSecurityManagerContext();

            // Recreates the dictionary that Unload sets to null, so calling Init after Unload
            // restores routing.
            if (_serverAPIs == null)
                _serverAPIs = new Dictionary<string, IDeploymentServer>();

            // The logger is resolved and published to the static export slot only while that slot
            // is empty. The initialized message is logged at that point.
            if (DeploymentCatalogData.Logger == null)
            {
                if (_logger == null)
                    _logger = (ILogger)serviceMarshalling.GetHostedService(typeof(ILogger));

                if (_logger != null)
                    LogMessage("Init", LogMessages.iDeploymentInitialized, null);

                DeploymentCatalogData.Logger = _logger;
            }

            if (_authorizationService == null)
                _authorizationService = (IAuthorizationService)serviceMarshalling.GetHostedService(typeof(IAuthorizationService));

            if (_oAuthService == null)
                _oAuthService = (IOAuthService)serviceMarshalling.GetHostedService(typeof(IOAuthService));

            ILoadBalancedServerManager loadBalanceServerManager;
            loadBalanceServerManager = serviceMarshalling.GetLoadBalancedServerManagerContext();

            // The server ID and load-balancing flag are refreshed on every Init, unlike the
            // services above.
            _serverId = loadBalanceServerManager.CurrentServerId;
            _caterForNlb = loadBalanceServerManager.IsLoadBalanced;

            // Created after the server ID is read, because SqlDataService is built with it; a data
            // service supplied earlier is kept.
            if (_dataService == null)
                _dataService = new SqlDataService(_serverId, _logger);


            // The local API is bound to this instance and the current server ID.
            if (_localAPI == null)
                _localAPI = new DeploymentServerLocal(this, _serverId);
        }

        public void Unload()
        {
            //Clear all deployment session objects
            if (this == _defaultInstance)
            {
                // Only the default instance disposes the cached APIs that implement IDisposable,
                // and its own local API.
                if (_serverAPIs != null && _serverAPIs.Any())
                {
                    foreach (var serverAPI in _serverAPIs.Values)
                    {
                        if (serverAPI is IDisposable)
                            ((IDisposable)serverAPI).Dispose();
                    }
                }

                if (_localAPI != null)
                    _localAPI.Dispose();
            }

            // Every instance then drops its routes and APIs, so Init must run again before further
            // calls.
            if (_serverAPIs != null)
                _serverAPIs.Clear();

            _serverAPIs = null;
            _localAPI = null;
            _dataService = null;
        }

        /// <summary>
        /// Static holder whose Logger property is exported to MEF composition as ILogger; Init sets
        /// it.
        /// </summary>
        internal static class DeploymentCatalogData
        {
            [Export(typeof(SourceCode.Logging.ILogger))]
            public static SourceCode.Logging.ILogger Logger { get; set; }
        }

        #endregion

        #region ITypeProvider Members
        public ComponentModel.GetItemResult GetItem(ComponentModel.GetItemOptions options, string sessionName)
        {
            // Logs the requested item's name and namespace at debug level before routing.
            LogDebugMessage(Resources.DebugGetItemMethodName,
                string.Format(Resources.DebugGetItemMessage,
                    options.Item.Name,
                    options.Item.Namespace));

            try
            {
                return DetermineDeploymentServer(sessionName).GetItem(options, sessionName);
            }
            catch (Exception ex)
            {
                // Unlike FindItems and the other lookups below, which log and rethrow, this logs
                // the error and returns an empty GetItemResult.
                LogErrorMessage(
                string.Format(Resources.ErrorGetItemMessage,
                    options.Item.Name,
                    options.Item.Namespace),
                ex);

                return new SourceCode.ComponentModel.GetItemResult();
            }
        }

        public void ExpireItemCache(ComponentModel.TypedItemRefBase item, string sessionName)
        {
            try
            {
                DetermineDeploymentServer(sessionName).ExpireItemCache(item, sessionName);
            }
            catch (Exception ex)
            {
                // The failure is turned into an SCException built from the logger's
                // deployment-error message; ClearCache does the same.
                ThrowAndLogErrorMessage(
                    string.Format(
                     "public void ExpireItemCache(ITypedItem item) failed for item:(Name='{0}') and (Namespace='{1}')",
                     item.Name,
                     item.Namespace),
                    ex);
            }
        }

        public void ClearCache(string sessionName)
        {
            try
            {
                DetermineDeploymentServer(sessionName).ClearCache(sessionName);
            }
            catch (Exception ex)
            {
                ThrowAndLogErrorMessage(
                    "public void ClearCache() failed",
                    ex);
            }
        }

        public ComponentModel.FindItemsResult FindItems(ComponentModel.QueryItemOptions options, string sessionName)
        {
            try
            {
                return DetermineDeploymentServer(sessionName).FindItems(options, sessionName);
            }
            catch (Exception ex)
            {
                LogErrorMessage(
                string.Format(Resources.ErrorFindItemsMessage,
                    options.Item.Name,
                    options.Item.Namespace),
                ex);

                throw ex;
            }
        }

        public IEnumerable<ComponentModel.ComplexType> GetBaseTypes(string sessionName)
        {
            try
            {
                return DetermineDeploymentServer(sessionName).GetBaseTypes(sessionName);
            }
            catch (Exception ex)
            {
                LogErrorMessage(
                    Resources.ErrorGetBaseTypesMessage,
                    ex);

                throw ex;
            }
        }

        public Stream GetItemDefinition(ComponentModel.MemberRefBase memberRef, string sessionName)
        {
            try
            {
                return DetermineDeploymentServer(sessionName).GetItemDefinition(memberRef, sessionName);
            }
            catch (Exception ex)
            {
                LogErrorMessage(
                    string.Format(Resources.ErrorGetItemDefinitionMessage,
                        memberRef.Name,
                        memberRef.Namespace),
                    ex);

                throw ex;
            }
        }

        public ComponentModel.ItemVersions GetItemVersions(ComponentModel.MemberRefBase memberRef, string sessionName)
        {
            try
            {
                return DetermineDeploymentServer(sessionName).GetItemVersions(memberRef, sessionName);
            }
            catch (Exception ex)
            {
                LogErrorMessage(
                    string.Format(Resources.ErrorGetItemVersionsMessage,
                        memberRef.Name,
                        memberRef.Namespace),
                    ex);

                throw ex;
            }
        }

        public ComponentModel.IValidationResults GetReferenceInfo(QueryValidationOptions options, string sessionName)
        {
            try
            {
                return DetermineDeploymentServer(sessionName).GetReferenceInfo(options, sessionName);
            }
            catch (Exception ex)
            {
                LogErrorMessage(
                    string.Format(Resources.ErrorGetItemVersionsMessage,
                        options.QueryResult.Source.Name,
                        options.QueryResult.Source.Namespace),
                    ex);

                throw ex;
            }
        }

        #endregion

        #region Helper Functions

        internal static void LogMessage(string methodName, LogMessages message, params string[] parameters)
        {
            if (_logger != null)
            {
                // The log source is always DeploymentServer.methodName, and nothing happens
                // without a logger.
                _logger.LogMessage(
                    string.Format("{0}.{1}", _errorSource, methodName),
                    (long)message,
                    parameters);
            }
        }

        /// <summary>
        /// Logs, then throws an SCException with the formatted message. With no logger it does not
        /// log but still throws.
        /// </summary>
        internal static void ThrowLogMessage(string methodName, LogMessages message, params string[] parameters)
        {
            if (_logger != null)
            {
                string logSource = string.Format("{0}.{1}", _errorSource, methodName);

                _logger.LogMessage(
                   logSource,
                    (long)message,
                    parameters);

                // The exception text comes from the logger's message for this ID and these
                // parameters, so it matches the logged entry.
                MessageObject obj = _logger.GetMessageAndParseObjFromID((long)message, parameters);
                throw new SCException(logSource, obj.MessageString);
            }

            // Without a logger, the exception text is the enum member's name, for example
            // eDeploymentError.
            throw new SCException(string.Format("{0}.{1}", _errorSource, methodName), message.ToString());
        }

        /// <summary>
        /// Logs the exception under eDeploymentError with its Message as the only parameter, and
        /// does not throw.
        /// </summary>
        internal static void LogErrorMessage(string methodName, Exception ex)
        {
            if (_logger != null)
            {
                _logger.LogExceptionMsg(
                                string.Format("{0}.{1}", _errorSource, methodName),
                                (long)LogMessages.eDeploymentError,
                                new[] { ex.Message },
                                ex);
            }
        }

        internal static void LogDeploymentFailure(string results)
        {
            // Records the given results text under eDeploymentFailure; nothing is recorded without
            // a logger.
            if (_logger != null)
            {
                _logger.LogErrorMessage(
                    _errorSource,
                    "DeploymentResults",
                    results,
                    "30",
                    (long)LogMessages.eDeploymentFailure);
            }
        }

        internal static void LogDebugMessage(string methodName, string message)
        {
            if (_logger != null)
            {
                _logger.LogDebugMessage(string.Format("{0}.{1}", _errorSource, methodName), message);
            }
        }

        internal static void ThrowAndLogErrorMessage(string methodName, Exception ex)
        {
            // Builds an SCException from the eDeploymentError message, with ex.Message as the
            // parameter, and throws it. It writes nothing to the log, and with no logger it
            // returns without throwing.
            if (_logger != null)
            {
                string logSource = string.Format("{0}.{1}", _errorSource, methodName);

                MessageObject obj = _logger.GetMessageAndParseObjFromID((long)LogMessages.eDeploymentError, new[] { ex.Message });
                throw new SCException(logSource, obj.MessageString);
                

            }
        }
        #endregion
        #region IServiceProvider Members
        public object GetService(Type serviceType)
        {
            // Serves the host marshaling services, this instance as IStreamContainer, and the host
            // license manager. Any other type gives null, as IServiceProvider expects.
            if (serviceType == typeof(IServerMarshaling))
                return _serverMarshaling;

            if (serviceType == typeof(IServiceMarshalling))
                return _serviceMarshaling;

            if (serviceType == typeof(IStreamContainer))
                return this;

            if (serviceType == typeof(ILicenseManager))
                return _serverMarshaling.GetLicenseManagerContext();

            return null;
        }

        #endregion IServiceProvider Members

        #region Load Balance Server Properties

        public string NLBServerName
        {
            // Not supported on this server; reading this property always throws.
            get { throw new NotSupportedException(); }
        }

        internal static int CurrentServerId
        {
            // The server ID from the last Init, or 0 before any Init.
            get { return _serverId; }
        }
        #endregion Load Balance Server Properties

        #region Deployment Toggles

        public void SetSessionOption(string sessionName, string setting, object value)
        {
            DetermineDeploymentServer(sessionName).SetSessionOption(sessionName, setting, value);
        }

        #endregion
        #region Helper Located Methods

        private IDeploymentServer DetermineDeploymentServer(string sessionName)
        {
            IDeploymentServer serverApi = null;

            // Lookup and insert happen under one lock, so each session name is resolved once and
            // later calls reuse the cached API.
            lock (_serverAPIsLock)
            {
                if (_serverAPIs.TryGetValue(sessionName, out serverApi))
                    return serverApi;

                // Only on a load-balanced host is the session record read. A session on another
                // server goes through a remote API for that server; for example, this server 1 and
                // session ServerId 2 give DeploymentServerRemote(2).
                if (_caterForNlb)
                {
                    SessionInfo info = _dataService.OpenSession(sessionName);

                    if (info.Exists && info.ServerId != _serverId)
                        serverApi = new DeploymentServerRemote(info.ServerId, _logger);
                }

                // Unknown sessions, sessions on this server, and every session on a host that is
                // not load balanced use the local API.
                if (serverApi == null)
                    serverApi = _localAPI;

                // Added under the lock, so concurrent first calls for the same name cannot clash.
                _serverAPIs.Add(sessionName, serverApi);

                return serverApi;
            }
        }
        #endregion

        #region Created Deployment Plan

        public byte[] CreateDeploymentPlan(string sessionName)
        {
            return DetermineDeploymentServer(sessionName).CreateDeploymentPlan(sessionName);
        }

        #endregion
        #region Compare ServiceObject Xmls (To Aid Unit Testing)

        public List<ServiceObjectDifference> CompareServiceObjectsXml(string sourceServiceObjectXml, string targetServiceObjectXml)
        {
            // Both XML strings are parsed into ServiceObjects and compared; no session or server
            // state is involved.
            ServiceObject sourceServiceObject = ServiceObject.Create(sourceServiceObjectXml);
            ServiceObject targetServiceObject = ServiceObject.Create(targetServiceObjectXml);
            ServiceObjectComparer soComparer = new ServiceObjectComparer();
            return soComparer.Compare(sourceServiceObject, targetServiceObject);

        }
        #endregion Compare ServiceObject Xmls (To Aid Unit Testing)
    }
}
