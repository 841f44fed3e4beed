using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Principal;
using System.Text;
using SourceCode.Authorization.Filters;
using SourceCode.Authorization.Interfaces;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.Logging;
using FQName = SourceCode.Hosting.Server.Interfaces.FQName;
using IdentityType = SourceCode.Hosting.Server.Interfaces.IdentityType;

namespace SourceCode.Authorization.Service
{
    /// <summary>
    /// Class implementing the service, holds all the "interesting" stuff.
    /// </summary>
    [ServiceInterfaceType(typeof(IAuthorizationService))]
    public class AuthorizationService : IHostableService, IHostableType, IAuthorizationService, IServiceProvider
    {
        #region Fields

        /// <summary>Yes, hardcoded, but it is what the .NET code uses to identify us.</summary>
        private const string ERROR_FILE = "SourceCode.Authorization.Service.error";

        private const string SOURCE = "SourceCode Authorization Service";
        private const string TYPE = "SourceCode.Authorization.Service.AuthorizationService";
        private const string EVENT_SERVICE = "SourceCode.Hosting.Server.Services.EventService";
        private const string EVENT_OBJECT_RIGHTS_CHANGED = "ChangeObjectRights";

        private bool _initialized;
        private ILogger _logger;
        private IIdentityService _identityService;
        private IServiceMarshalling _serviceMarshalling;
        private Configuration _configuration;

        private static IEventService _eventService;
        private IK2DataService _dataService;
        #endregion

        #region Event management
        /// <inheritdoc />
        public event ServiceEvent serviceEvent;
        #endregion

        #region Initialization & destruction

        /// <summary>
        /// Initialize the auth service.
        /// </summary>
        /// <param name="serviceMarshalling"></param>
        /// <param name="serverMarshaling"></param>
        public void Init(IServiceMarshalling serviceMarshalling, IServerMarshaling serverMarshaling)
        {
            if (serviceMarshalling == null)
                throw new ArgumentNullException("serviceMarshalling");
            if (serverMarshaling == null)
                throw new ArgumentNullException("serverMarshaling");

            try
            {
                _serviceMarshalling = serviceMarshalling;

                // Init may be called again; only the marshalling reference is refreshed, the rest
                // runs once per instance.
                if (!_initialized)
                {

                    #region Logger Service

                    // The logger is fetched first so the start message and any failure in the
                    // later steps can reach it.
                    if (_logger == null)
                        _logger = (ILogger) serviceMarshalling.GetHostedService(typeof(ILogger));

                    #endregion

                    LogMessage("Init(IServiceMarshalling, IServerMarshaling)", Message.InitStart);

                    #region Role Manager Service

                    // The role manager is added only if no other instance has hosted one, and it
                    // is built on this instance's data service.
                    if (serviceMarshalling.GetHostedService(typeof(IRoleManager)) == null)
                        serviceMarshalling.AddHostedService(typeof(IRoleManager), new RoleManager(_dataService, this));

                    #endregion

                    #region Service configuration

                    // Loaded only when the server has a configuration manager context; otherwise
                    // the defaults of a new Configuration are kept.
                    if (_configuration == null) {
                        _configuration = new Configuration();

                        // GAC version gives an error here.
                        if (serverMarshaling.GetConfigurationManagerContext() != null)
                         _configuration.Load();
                    }

                    #endregion

                    // Set before the assembly and event steps, so if those throw, a second Init
                    // will not retry them.
                    _initialized = true;

                    // this is a service, record it's existance
                    LogAssemblyInformation("Init(IServiceMarshalling, IServerMarshaling)");

                    LogMessage("Init(IServiceMarshalling, IServerMarshaling)", Message.InitDone);

                    // The event service field is static, so the last initialized instance decides
                    // where rights-changed events for every instance are raised.
                    _eventService = (IEventService)serviceMarshalling.GetHostedService(EVENT_SERVICE);
                    // The event is registered only once per host; a later Init finds it already
                    // registered and skips it.
                    if (_eventService != null && !_eventService.IsEventRegistered(TYPE, EVENT_OBJECT_RIGHTS_CHANGED))
                    {
                        _eventService.RegisterEvent(TYPE, EVENT_OBJECT_RIGHTS_CHANGED);
                    }
                }
            }
            catch (Exception ex)
            {
                // LogError reads the configuration settings, so a failure before the configuration
                // exists fails inside logging and goes to the error file instead.
                LogError("Init(IServiceMarshalling, IServerMarshaling)", ex, Message.InitFailed);
                throw;
            }
        }

        /// <summary>Initialized the service with the default dataservice.</summary>
        public AuthorizationService()
        {
            // The default data service gets a reference back to this service.
            _dataService = new AuthorizationDataService(this);
        }

        /// <summary>Initializes the service with a specific dataservice.</summary>
        /// <param name="dataService">The dataservice to initialize with.</param>
        public AuthorizationService(IK2DataService dataService)
        {
            if(dataService == null)
                throw new ArgumentNullException("dataService");
            
            _dataService = dataService;
        }

        public void SetSessionManager(ISessionManager SessionManager)
        {
        }

        /// <summary>
        /// Terminate the service.
        /// </summary>
        public void Unload()
        {
            LogMessage("Unload", Message.Unload);
        }

        #endregion

        #region IAuthorizationService Implementation

        /// <summary>
        /// Denies an identity the specified right on a class entity.
        /// </summary>
        /// <param name="identityId">Identity to deny rights to.</param>
        /// <param name="classId">Class receiving the deny action.</param>
        /// <param name="rights">Rights to deny.</param>
        /// <param name="sessionUserId">User who submitted the request.</param>
        public void DenyClassRights(int identityId, System.Guid classId, long rights, int sessionUserId)
        {
            if (classId.Equals(Guid.Empty))
                throw new ArgumentException(Resources.InvalidClassID, "classId");

            try
            {
                _dataService.DenyClassRights(identityId, classId, rights, sessionUserId);
            }
            catch (Exception ex)
            {
                // SQL failures get their own message code and carry the SQL message as the logged
                // argument; other failures log no argument.
                LogError("DenyClassRights(int identityId, Guid classId, MaskInt rights, int sessionUserId)", ex, ex is SqlException ? Message.SqlError : Message.Error, ex is SqlException ? ex.Message : null);
                throw;
            }
        }

        /// <summary>
        /// Denies an identity the specified right on an object entity.
        /// </summary>
        /// <param name="identityId">Identity to deny rights to.</param>
        /// <param name="objectId">Object receiving the deny action.</param>
        /// <param name="rights">Rights to deny.</param>
        /// <param name="sessionUserId">User who submitted the request.</param>
        public void DenyObjectRights(int identityId, System.Guid objectId, long rights, int sessionUserId)
        {
            if (objectId.Equals(Guid.Empty))
                throw new ArgumentException(Resources.InvalidObjectID, "objectId");

            try
            {
                _dataService.DenyObjectRights(identityId, objectId, rights, sessionUserId);

                // Raise an event that the the access rules for an object has changes
                _eventService?.RaiseEvent(TYPE, EVENT_OBJECT_RIGHTS_CHANGED, objectId);
            }
            catch (Exception ex)
            {
                LogError("DenyObjectRights(int identityId, Guid objectId, MaskInt rights, int sessionUserId)", ex, ex is SqlException ? Message.SqlError : Message.Error, ex is SqlException ? ex.Message : null);
                throw;
            }
        }

        /// <summary>
        /// Grant a user specified rights on a class entity.
        /// </summary>
        /// <param name="identityId">User to grant rights.</param>
        /// <param name="classId">Class receiving the grant action.</param>
        /// <param name="rights">Rights to grant.</param>
        /// <param name="sessionUserId">User who submitted the request.</param>
        public void GrantClassRights(int identityId, System.Guid classId, long rights, int sessionUserId)
        {
            if (classId.Equals(Guid.Empty))
                throw new ArgumentException(Resources.InvalidClassID, "classId");

            try
            {
                _dataService.GrantClassRights(identityId, classId, rights, sessionUserId);
            }
            catch (Exception ex)
            {
                LogError("GrantClassRights(int identityId, Guid classId, MaskInt rights, int sessionUserId)", ex, ex is SqlException ? Message.SqlError : Message.Error, ex is SqlException ? ex.Message : null);
                throw;
            }
        }

        /// <summary>
        /// Grant a user specified rights on an object entity.
        /// </summary>
        /// <param name="identityId">User to grant rights.</param>
        /// <param name="objectId">Object receiving the grant action.</param>
        /// <param name="rights">Rights to grant.</param>
        /// <param name="sessionUserId">User who submitted the request.</param>
        public void GrantObjectRights(int identityId, System.Guid objectId, long rights, int sessionUserId)
        {
            if (objectId.Equals(Guid.Empty))
                throw new ArgumentException(Resources.InvalidObjectID, "objectId");

            try
            {
                _dataService.GrantObjectRights(identityId, objectId, rights, sessionUserId);

                // Raise an event that the the access rules for an object has changes
                _eventService?.RaiseEvent(TYPE, EVENT_OBJECT_RIGHTS_CHANGED, objectId);
            }
            catch (Exception ex)
            {
                LogError("GrantObjectRights(int identityId, Guid objectId, MaskInt rights, int sessionUserId)", ex, ex is SqlException ? Message.SqlError : Message.Error, ex is SqlException ? ex.Message : null);
                throw;
            }
        }

        /// <summary>
        /// Removes (by revoking) all security for the specified class.
        /// </summary>
        /// <param name="classId">Class to remove all security from.</param>
        /// <param name="rights">Rights to revoke.</param>
        /// <param name="sessionUserId">User who submitted the request.</param>
        public void RevokeClassRights(System.Guid classId, long rights, int sessionUserId)
        {
            if (classId.Equals(Guid.Empty))
                throw new ArgumentException(Resources.InvalidClassID, "classId");

            try
            {
                _dataService.RevokeClassRights(classId, rights, sessionUserId);
            }
            catch (Exception ex)
            {
                LogError("RevokeClassRights(Guid classId, MaskInt rights, int sessionUserId)", ex, ex is SqlException ? Message.SqlError : Message.Error, ex is SqlException ? ex.Message : null);
                throw;
            }
        }

        /// <summary>
        /// Removes  the rights not currently denied or granted an identity (IdentityType.Role, IdentityType.User, IdentityType.Group).
        /// </summary>
        /// <param name="identityId">Identity that will have their right removed.</param>
        /// <param name="classId">Class securable entity to revoke class right from.</param>
        /// <param name="rights">Rights to remove.</param>
        /// <param name="sessionUserId">User who submitted the request.</param>
        public void RevokeClassRights(int identityId, Guid classId, long rights, int sessionUserId)
        {
            if (classId.Equals(Guid.Empty))
                throw new ArgumentException(Resources.InvalidClassID, "classId");

            try
            {
                _dataService.RevokeClassRights(identityId, classId, rights, sessionUserId);
            }
            catch (Exception ex)
            {
                LogError("RevokeClassRights(int identityId, Guid classId, MaskInt rights, int sessionUserId)", ex, ex is SqlException ? Message.SqlError : Message.Error, ex is SqlException ? ex.Message : null);
                throw;
            }
        }

        /// <summary>
        /// Removes (by revoking) all security for the specified object.
        /// </summary>
        /// <param name="objectId">Object to remove all security from.</param>
        /// <param name="rights">Rights to revoke.</param>
        /// <param name="sessionUserId">User who submitted the request.</param>
        public void RevokeObjectRights(System.Guid objectId, long rights, int sessionUserId)
        {
            if (objectId.Equals(Guid.Empty))
                throw new ArgumentException(Resources.InvalidObjectID, "objectId");

            try
            {
                _dataService.RevokeObjectRights(objectId, rights, sessionUserId);

                // Raise an event that the the access rules for an object has changes
                _eventService?.RaiseEvent(TYPE, EVENT_OBJECT_RIGHTS_CHANGED, objectId);
            }
            catch (Exception ex)
            {
                LogError("RevokeObjectRights(Guid objectId, MaskInt rights, int sessionUserId)", ex, ex is SqlException ? Message.SqlError : Message.Error, ex is SqlException ? ex.Message : null);
                throw;
            }
        }

        /// <summary>
        /// Removes all the rights not currently denied or granted to an identity (IdentityType.Role, IdentityType.User, IdentityType.Group).
        /// </summary>
        /// <param name="identityId">Identity that will have their rightt removed.</param>
        /// <param name="objectId">Object secuable entity to revoke the rights from.</param>
        /// <param name="rights">Rights to be removed </param>
        /// <param name="sessionUserId">User who submitted the request.</param>
        public void RevokeObjectRights(int identityId, System.Guid objectId, long rights, int sessionUserId)
        {
            if (objectId.Equals(Guid.Empty))
                throw new ArgumentException(Resources.InvalidObjectID, "objectId");

            try
            {
                _dataService.RevokeObjectRights(identityId, objectId, rights, sessionUserId);

                // Raise an event that the the access rules for an object has changes
                _eventService?.RaiseEvent(TYPE, EVENT_OBJECT_RIGHTS_CHANGED, objectId);
            }
            catch (Exception ex)
            {
                LogError("RevokeObjectRights(int identityId, Guid objectId, MaskInt rights, int sessionUserId)", ex, ex is SqlException ? Message.SqlError : Message.Error, ex is SqlException ? ex.Message : null);
                throw;
            }
        }

        /// <summary>
        /// Deregister an action in security store without recording in audit log.
        /// </summary>
        /// <param name="actionId">Action to be removed from the security store.</param>
        /// <param name="sessionUserId">User who submitted the request.</param>
        public void DeregisterAction(System.Guid actionId, int sessionUserId) 
        {
            if (actionId.Equals(Guid.Empty))
                throw new ArgumentException(Resources.InvalidActionID, "actionId");

            try
            {
                _dataService.DeregisterAction(actionId, sessionUserId);
            }
            catch (Exception ex)
            {
                LogError("DeregisterAction(Guid actionId, int sessionUserId)", ex, ex is SqlException ? Message.SqlError : Message.Error, ex is SqlException ? ex.Message : null);
                throw;
            }
        }

        /// <summary>
        /// Deregister a class in security store without recording in audit log.
        /// This remove all child classes as well.
        /// </summary>
        /// <param name="classId">Conditional. Class to remove all security from.</param>
        /// <param name="sessionUserId">User who submitted the request.</param>
        public void DeregisterClass(System.Guid classId, int sessionUserId) 
        {
            if (classId.Equals(Guid.Empty))
                throw new ArgumentException(Resources.InvalidClassID, "classId");

            try
            {
                _dataService.DeregisterClass(classId, sessionUserId);
            }
            catch (Exception ex)
            {
                LogError("DeregisterClass(Guid classId, int sessionUserId)", ex, ex is SqlException ? Message.SqlError : Message.Error, ex is SqlException ? ex.Message : null);
                throw;
            }
        }

        /// <summary>
        /// Deregister an object in security store without recording in audit log.
        /// This removes all child objects as well.
        /// </summary>
        /// <param name="objectId">Object to remove all security from.</param>
        /// <param name="sessionUserId">User who submitted the request.</param>
        public void DeregisterObject(System.Guid objectId, int sessionUserId) 
        {
            if (objectId.Equals(Guid.Empty))
                throw new ArgumentException(Resources.InvalidObjectID, "objectId");

            try
            {
                _dataService.DeregisterObject(objectId, sessionUserId);

                // Raise an event that the the access rules for an object has changes
                _eventService?.RaiseEvent(TYPE, EVENT_OBJECT_RIGHTS_CHANGED, objectId);
            }
            catch (Exception ex)
            {
                LogError("DeregisterObject(Guid objectId, int sessionUserId)", ex, ex is SqlException ? Message.SqlError : Message.Error, ex is SqlException ? ex.Message : null);
                throw;
            }
        }

        /// <summary>
        /// Returns an authorization action that matches the specified actionId.
        /// </summary>
        /// <param name="actionId">Guid that identifies specific action to return.</param>
        /// <returns>IAuthorizationAction</returns>
        public IAuthorizationAction GetAction(System.Guid actionId)
        {
            try
            {
                return _dataService.GetAction(actionId);

            }
            catch (Exception ex)
            {
                LogError("GetAction(Guid actionId)", ex, ex is SqlException ? Message.SqlError : Message.Error, ex is SqlException ? ex.Message : null);
                throw;
            }
        }

        /// <summary>
        /// Returns an authorization action that matches the specified name and classId.
        /// </summary>
        /// <param name="actionName">Name of the action assigned to a class.</param>
        /// <param name="classId">Class instance associated with specific action to return.</param>
        /// <returns>IAuthorizationAction</returns>
        public IAuthorizationAction GetAction(string actionName, System.Guid classId)
        {
            try
            {
                return _dataService.GetAction(actionName, classId);
            }
            catch (Exception ex)
            {
                LogError("GetAction(string actionName, Guid classId)", ex, ex is SqlException ? Message.SqlError : Message.Error, ex is SqlException ? ex.Message : null);
                throw;
            }
        }

        /// <summary>
        /// Returns all actions in security store
        /// </summary>
        /// <returns></returns>
        public IEnumerable<IAuthorizationAction> GetActions()
        {
            try
            {
                return _dataService.GetActions();
            }
            catch(Exception ex)
            {
                LogError("GetActions()", ex, ex is SqlException ? Message.SqlError : Message.Error, ex is SqlException ? ex.Message : null);
                throw;
            }
        }

        /// <summary>
        /// Returns all action instances assigned to a class.
        /// </summary>
        /// <param name="classId">Clas instance associated with specific actions to return.</param>
        /// <returns>IAuthorizationActions</returns>
        public IEnumerable<IAuthorizationAction> GetActions(Guid classId)
        {
            try
            {
                return _dataService.GetActions(classId);
            }
            catch (Exception ex)
            {
                LogError("GetActions(Guid classId)", ex, ex is SqlException ? Message.SqlError : Message.Error, ex is SqlException ? ex.Message : null);
                throw;
            }
        }

        /// <summary>
        /// Returns the list of actions that match the specified criteria.
        /// </summary>
        /// <param name="criteria"></param>
        /// <param name="sessionUserId"></param>
        /// <returns></returns>
        public IEnumerable<IAuthorizationAction> GetActions(Criteria criteria, int sessionUserId)
        {
           // Not wrapped in the log-and-rethrow pattern, so failures here reach the caller without
           // being logged.
           return _dataService.GetActions(criteria, sessionUserId);
        }

        /// <summary>
        /// Returns an authorization class that matches the specified classId.
        /// </summary>
        /// <param name="classId"></param>
        /// <returns></returns>
        public IAuthorizationClass GetClass(System.Guid classId)
        {
            try
            {
                return _dataService.GetClass(classId);
            }
            catch (Exception ex)
            {
                LogError("GetClass(Guid classId)", ex, ex is SqlException ? Message.SqlError : Message.Error, ex is SqlException ? ex.Message : null);
                throw;
            }
        }

        /// <summary>
        /// Returns an authorization class that matches the specified class name.
        /// </summary>
        /// <param name="className">Name of the class.</param>
        /// <returns>IAuthorizationClass</returns>
        public IAuthorizationClass GetClass(string className)
        {
            try
            {
                return _dataService.GetClass(className);
            }
            catch (Exception ex)
            {
                LogError("GetClass(string className)", ex, ex is SqlException ? Message.SqlError : Message.Error, ex is SqlException ? ex.Message : null);
                throw;
            }
        }

        /// <summary>
        /// Returns the combined explicit and some inherited ACLs of a class.
        /// </summary>
        /// <param name="identityId">Identity providing the ACE's.</param>
        /// <param name="classId">GUID providing the root of the class tree to return all classes for.</param>
        /// <returns></returns>
        public IAuthorizationAce GetClassAce(int identityId, System.Guid classId)
        {
            try
            {
                return _dataService.GetClassAce(identityId, classId);
            }
            catch (Exception ex)
            {
                LogError("GetClassAce(int identityId, Guid classId)", ex, ex is SqlException ? Message.SqlError : Message.Error, ex is SqlException ? ex.Message : null);
                throw;
            }
        }

        /// <summary>
        /// Returns a collection of ACEs for a given class.
        /// </summary>
        /// <param name="classId">GUID uniquely identifying a class entity.</param>
        /// <returns></returns>
        public IEnumerable<IAuthorizationAce> GetClassAcl(Guid classId)
        {
            try
            {
                return _dataService.GetClassAcl(classId);
            }
            catch (Exception ex)
            {
                LogError("GetClassAcl(Guid classId)", ex, ex is SqlException ? Message.SqlError : Message.Error, ex is SqlException ? ex.Message : null);
                throw;
            }
        }

        /// <summary>
        /// Returns the class heirarchy.
        /// </summary>
        /// <returns>IEnumerable<IAuthorizationClass></returns>
        public IEnumerable<IAuthorizationClass> GetClasses()
        {
            try
            {
                return _dataService.GetClasses();
            }
            catch (Exception ex)
            {
                LogError("GetClasses()", ex, ex is SqlException ? Message.SqlError : Message.Error, ex is SqlException ? ex.Message : null);
                throw;
            }
        }

        /// <summary>
        /// Returns the heirarchy of classes that complies to the specified criteria.
        /// </summary>
        /// <param name="criteria"></param>
        /// <param name="sessionUserId"></param>
        /// <returns></returns>
        public IEnumerable<IAuthorizationClass> GetClasses(Criteria criteria, int sessionUserId)
        {
            return _dataService.GetClasses(criteria, sessionUserId);
        }

        /// <summary>
        /// Returns the combined explicit and some inherited rights for an identity according to a class.
        /// </summary>
        /// <param name="identityId">Identity providing the class rights.</param>
        /// <param name="classId">Class providing the class rights.</param>
        /// <returns>long</returns>
        public long GetClassRights(int identityId, Guid classId)
        {
            try
            {
                return _dataService.GetClassRights(identityId, classId);
            }
            catch (Exception ex)
            {
                LogError("GetClassRights(int identityId, Guid classId)", ex, ex is SqlException ? Message.SqlError : Message.Error, ex is SqlException ? ex.Message : null);
                throw;
            }
        }

        /// <summary>
        /// Returns the list of audit log entries which completes to the specified criteria.
        /// </summary>
        /// <param name="criteria"></param>
        /// <param name="sessionUserId"></param>
        /// <returns></returns>
        public IEnumerable<IAuthorizationAuditEntry> GetAuditLog(Criteria criteria, int sessionUserId)
        {
            return _dataService.GetAuditLog(criteria, sessionUserId);
        }

        /// <summary>
        /// Gets a user or a group from its unique ID or throws an exception if the identity is not found.
        /// </summary>
        /// <param name="identityId">Unique ID of the identity.</param>
        /// <remarks>A role cannot be fetched using this overload as the behavior is undefined if there are more than one with the same number.</remarks>
        /// <exception cref="IdentityNotFoundException">If the identity cannot be found.</exception>
        /// <returns>IIdentityReference</returns>
        public IIdentityReference GetIdentity(int identityId)
        {
            try
            {
                // The identity service is resolved lazily and is null when none is hosted, which
                // makes this call throw and be logged.
                ICachedIdentity id = IdentityService.GetIdentityFromId(identityId);
                // A missing, zero-ID or disabled identity is reported as not found; the exception
                // always names the user type even when the ID belongs to a group.
                if (id == null || id.ID == 0 || !id.Enabled)
                    throw new IdentityNotFoundException(IdentityType.User);

                // Always reported as enabled, since disabled identities were rejected above.
                return new IdentityReference(id.ID, id.FullyQualifiedName, id.Type, true, id.DisplayName);
            }
            catch (Exception ex)
            {
                LogError("GetIdentity(string identityId)", ex, Message.Error, ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Gets an identity (user or group) from its fully qualified name.
        /// </summary>
        /// <param name="name">Some form of FQN.</param>
        /// <param name="type">Type of identity.</param>
        /// <exception cref="IdentityNotFoundException">If the identity cannot be found.</exception>
        /// <exception cref="ArgumentException">If the type is not one of the allowed ones.</exception>
        /// <returns>IIdentityReference</returns>
        public IIdentityReference GetIdentity(string name, IdentityType type)
        {
            try
            {
                // Searched with an empty domain, so the name alone must identify the identity.
                ICachedIdentity identity = IdentityService.GetIdentityFromName(new FQName(name), type, string.Empty /* no domain */);
                if (identity == null || identity.ID == 0 || !identity.Enabled)
                    throw new IdentityNotFoundException(name, type);

                return new IdentityReference(identity.ID, identity.FullyQualifiedName, identity.Type, true, identity.DisplayName);
            }
            catch (Exception ex)
            {
                LogError("GetIdentity(string name, AuthorizationIdentityType type)", ex, Message.Error, ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Gets an identity (user or group) from its fully qualified name.
        /// </summary>
        /// <param name="name">Some form of FQN.</param>
        /// <param name="identitySearchOptions">Options on where etc... <paramref name="name"/> should be searched.</param>
        /// <exception cref="IdentityNotFoundException">If the identity cannot be found.</exception>
        /// <exception cref="ArgumentException">If the options are invalid.</exception>
        /// <returns>IIdentityReference</returns>
        public IIdentityReference GetIdentity(string name, AuthorizationIdentitySearchOptions identitySearchOptions)
        {
            ICachedIdentity identity = null;
            bool foundIdentity = false;
            FQName _name = null;

            try
            {
                _name = new FQName(name);

                // The caller's flags have the values of the identity service's search options.
                IdentitySearchOptions options = (IdentitySearchOptions)identitySearchOptions;
                bool searchRoles   = (options & IdentitySearchOptions.Roles) == IdentitySearchOptions.Roles;
                bool searchGroups  = (options & IdentitySearchOptions.Groups) == IdentitySearchOptions.Groups;
                bool searchUsers   = (options & IdentitySearchOptions.Users) == IdentitySearchOptions.Users;
                bool onlyEnabled   = (options & IdentitySearchOptions.IncludeDisabledIdentities) == IdentitySearchOptions.IncludeDisabledIdentities;
                
                if (searchRoles)
                {
                    identity = IdentityService.GetIdentityFromName(_name, IdentityType.Role, string.Empty /* no domain */, options);
                    if (identity != null && identity.ID != 0 && identity.Enabled | onlyEnabled)
                        foundIdentity = true;
                }
                // Search order is roles, then groups, then users; the first kind that yields a
                // match wins and the later kinds are not queried.
                if (!foundIdentity && searchGroups)
                {
                    identity = IdentityService.GetIdentityFromName(_name, IdentityType.Group, string.Empty /* no domain */, options);
                    if (identity != null && identity.ID != 0 && identity.Enabled | onlyEnabled)
                        foundIdentity = true;
                }
                if (!foundIdentity && searchUsers)
                {
                    identity = IdentityService.GetIdentityFromName(_name, IdentityType.User, string.Empty /* no domain */, options);
                    if (identity != null && identity.ID != 0 && identity.Enabled | onlyEnabled)
                        foundIdentity = true;
                }

                if (foundIdentity)
                    return new IdentityReference(identity.ID, identity.FullyQualifiedName, identity.Type, identity.Enabled, identity.DisplayName);

                // The not-found exception names the first kind that was searched, in role, group,
                // user order, not every kind that was tried.
                if (searchRoles)
                    throw new IdentityNotFoundException(name, IdentityType.Role);
                else if (searchGroups)
                    throw new IdentityNotFoundException(name, IdentityType.Group);
                else if (searchUsers)
                    throw new IdentityNotFoundException(name, IdentityType.User);

                // Reached only when the options select no identity kind at all.
                throw new ArgumentException(Resources.InvalidIdentitySearchOptions, "identitySearchOptions");
            }
            catch (Exception ex)
            {
                // Unlike the other lookups, this one logs the requested name rather than the
                // exception message.
                LogError("GetIdentity(string name, AuthorizationIdentitySearchOptions identitySearchOptions)", ex, Message.Error, name);
                throw;
            }
        }

        /// <summary>Returns an object entity that matches the specified objectId.</summary>
        /// <param name="objectId">Object unique identifier.</param>
        /// <returns></returns>
        public IAuthorizationObject GetObject(System.Guid objectId)
        {
            try
            {
                return _dataService.GetObject(objectId);
            }
            catch (Exception ex)
            {
                LogError("GetObject(Guid objectId)", ex, ex is SqlException ? Message.SqlError : Message.Error, ex is SqlException ? ex.Message : null);
                throw;
            }
        }

        /// <summary>
        /// Returns an authorization object that matches the specified name and classId.
        /// </summary>
        /// <param name="name">Name of the object associated with a class.</param>
        /// <param name="classId">Class Id (GUID) associated with specific object to return.</param>
        /// <returns>IAuthorizationObject</returns>
        public IAuthorizationObject GetObject(string name, System.Guid classId)
        {
            // By default search for the object instances and not class objects
            return GetObject(name, classId, false);
        }

        /// <summary>
        /// Returns an authorization object that matches the specified name and classId.
        /// </summary>
        /// <param name="name">Name of the object associated with a class.</param>
        /// <param name="classId">Class Id (GUID) associated with specific object to return.</param>
        /// <param name="isClassObject">True to get the class object instance; otherwise get a regular object instance.</param>
        public IAuthorizationObject GetObject(string name, Guid classId, bool isClassObject)
        {
            try
            {
                return _dataService.GetObject(name, classId, isClassObject);
            }
            catch (Exception ex)
            {
                LogError("GetObject(string name, Guid classId, bool isClassObject)", ex, ex is SqlException ? Message.SqlError : Message.Error, ex is SqlException ? ex.Message : null);
                throw;
            }
        }

        /// <summary>
        /// Returns the combined explicit and some inherited ACLs of an object.
        /// </summary>
        /// <param name="identityId">Identity providing the ACL's.</param>
        /// <param name="objectId">GUID providing the root of the class tree to return all objects for.</param>
        /// <returns></returns>
        public IAuthorizationAce GetObjectAce(int identityId, Guid objectId)
        {
            try
            {
                return _dataService.GetObjectAce(identityId, objectId);
            }
            catch (Exception ex)
            {
                LogError("GetObjectAce(int identityId, Guid objectId)", ex, ex is SqlException ? Message.SqlError : Message.Error, ex is SqlException ? ex.Message : null);
                throw;
            }
        }

        /// <summary>
        /// Returns a collection of ACEs for a given object.
        /// </summary>
        /// <param name="objectId">GUID uniquely identifying an object entity.</param>
        /// <returns></returns>
        public IEnumerable<IAuthorizationAce> GetObjectAcl(Guid objectId)
        {
            try
            {
                return _dataService.GetObjectAcl(objectId);
            }
            catch (Exception ex)
            {
                LogError("GetObjectAcl(Guid objectId)", ex, ex is SqlException ? Message.SqlError : Message.Error, ex is SqlException ? ex.Message : null);
                throw;
            }
        }

        /// <summary>
        /// Get the Object ACL for a specified identity and any of the parent containers.
        /// <para/>
        /// Meant for internal use to check if explicitlySetOnly should be true or false for calling <see cref="GetObjectAcl"/>.
        /// </summary>
        /// <param name="objectId"></param>
        /// <param name="identityId"></param>
        /// <param name="explicitlySetOnly"></param>
        /// <returns></returns>
        public IEnumerable<IAuthorizationAce> GetEntityAclForIdentityAndContainers(Guid objectId, int identityId, bool explicitlySetOnly)
        {
            try
            {
                return _dataService.GetEntityAclForIdentityAndContainers(objectId, identityId, explicitlySetOnly);
            }
            catch (Exception ex)
            {
                LogError("GetEntityAclForIdentityAndContainers(Guid objectId, int identityId, bool explicitlySetOnly)", ex, ex is SqlException ? Message.SqlError : Message.Error, ex is SqlException ? ex.Message : null);
                throw;
            }
        }

        /// <summary>
        /// Returns the combined explicit and some inherited rights for an identity according to a object.
        /// </summary>
        /// <param name="identityId">Identity providing the object rights.</param>
        /// <param name="objectId">Object providing the object rights.</param>
        /// <returns>long</returns>
        public long GetObjectRights(int identityId, Guid objectId)
        {
            try
            {
                return _dataService.GetObjectRights(identityId, objectId);
            }
            catch (Exception ex)
            {
                LogError("GetObjectRights(int identityId, Guid objectId)", ex, ex is SqlException ? Message.SqlError : Message.Error, ex is SqlException ? ex.Message : null);
                throw;
            }
        }

        /// <summary>
        /// Get user rights for the specified objects.
        /// </summary>
        /// <param name="identityId"></param>
        /// <param name="classId"></param>
        /// <param name="parentObjectId"></param>
        /// <param name="objectIds"></param>
        /// <returns></returns>
        public Dictionary<Guid, long> GetObjectsRights(int identityId, Guid? classId, Guid? parentObjectId, IEnumerable<Guid> objectIds)
        {
            try
            {
                // Duplicate IDs are removed before the store call, so each object appears once in
                // the result keyed by its ID.
                return _dataService.GetObjectsRights(identityId, classId, parentObjectId, objectIds.Distinct());
            }
            catch (Exception ex)
            {
                LogError("GetObjectsRights(int identityId, Guid classId, Guid parentObjectId, List<Guid> objectIds)", ex, ex is SqlException ? Message.SqlError : Message.Error, ex is SqlException ? ex.Message : null);
                throw;
            }
        }

        /// <summary>
        /// Get user rights for the specified objects which exist in the security database.
        /// </summary>
        /// <param name="identityId">Identity associated right queried for.</param>
        /// <param name="objectNameClassIdCollection">Collection of keys used to query objects from the security database queried for.</param>
        /// <returns>IEnumerable&lt;IAuthorizationObjectInfo&gt;</returns>
        public IEnumerable<IAuthorizationObjectInfo> GetObjectsRights(int identityId, IEnumerable<IAuthorizationObjectInfo> objectNameClassIdCollection)
        {
            return GetObjectsRights(identityId, objectNameClassIdCollection, false);
        }
        
        /// <summary>
        /// Get user rights for the specified objects which exist in the security database.
        /// </summary>
        /// <param name="identityId">Identity associated right queried for.</param>
        /// <param name="objectNameClassIdCollection">Collection of keys used to query objects from the security database queried for.</param>
        /// <param name="includeClassObjects">true all the matched ClassObject; otherwise false.</param>
        /// <returns>IEnumerable&lt;IAuthorizationObjectInfo&gt;</returns>
        public IEnumerable<IAuthorizationObjectInfo> GetObjectsRights(int identityId, IEnumerable<IAuthorizationObjectInfo> objectNameClassIdCollection, bool includeClassObjects)
        {
            try
            {
                // Distinct uses the items' own equality, so duplicates are removed only if the
                // info type defines value equality.
                return _dataService.GetObjectsRights(identityId, objectNameClassIdCollection.Distinct(), includeClassObjects);
            }
            catch (Exception ex)
            {
                LogError("GetObjectsRights(int identityId, IEnumerable<IAuthorizationObjectInfo> objectNameClassIdCollection, bool includeClassObjects)", ex, ex is SqlException ? Message.SqlError : Message.Error, ex is SqlException ? ex.Message : null);
                throw;
            }
        }

        /// <summary>
        /// Returns all objects in the store.
        /// </summary>
        /// <returns>IEnumerable&lt;IAuthorizationObject&gt;</returns>
        public IEnumerable<IAuthorizationObject> GetObjects()
        {
            return GetObjects(null, null);
        }

        /// <summary>
        /// Returns all objects assigned under the specified parent object instance.
        /// </summary>
        /// <param name="parentObject">Conditional. Parent object instance to start search.</param>
        /// <returns>IEnumerable&lt;IAuthorizationObject&gt;</returns>
        public IEnumerable<IAuthorizationObject> GetObjects(IAuthorizationObject parentObject)
        {
            return GetObjects(parentObject, null);
        }

        /// <summary>
        /// Returns all objects that were created on a class.
        /// </summary>
        /// <param name="authClass">Class instance object populated from data store.</param>
        /// <returns>IEnumerable&lt;IAuthorizationObject&gt;</returns>
        public IEnumerable<IAuthorizationObject> GetObjects(IAuthorizationClass authClass)
        {
            return GetObjects(null, authClass);
        }

        /// <summary>
        /// Returns all objects assigned under a parent object that were created on a class.
        /// </summary>
        /// <param name="parentObject">Conditional. Parent object instance to start search.</param>
        /// <param name="authClass">Class instance object populated from data store.</param>
        /// <returns>IEnumerable&lt;IAuthorizationObject&gt;</returns>
        public IEnumerable<IAuthorizationObject> GetObjects(IAuthorizationObject parentObject, IAuthorizationClass authClass)
        {
            try
            {
                return _dataService.GetObjects(parentObject, authClass);
            }
            catch (Exception ex)
            {
                LogError("GetObjects(IAuthorizationObject parentObject, IAuthorizationClass authClass)", ex, ex is SqlException ? Message.SqlError : Message.Error, ex is SqlException ? ex.Message : null);
                throw;
            }
        }

        /// <summary>
        /// Return objects that match the specified criteria.
        /// </summary>
        /// <param name="criteria">Collection of properties the object must meet to be returned.</param>
        /// <param name="sessionUserId">Authenticated user executing request in object model.</param>
        /// <returns></returns>
        public IEnumerable<IAuthorizationObject> GetObjects(Criteria criteria, int sessionUserId)
        {
            return _dataService.GetObjects(criteria, sessionUserId);
        }

        /// <summary>
        /// Get a specific role instance
        /// </summary>
        /// <param name="roleName">Role name</param>
        /// <param name="userFQN">User name pertaining to the Fully Qualified Name of a user who has current execution context</param>
        /// <returns></returns>
        public IAuthorizationRoleDefinition GetRole(string roleName, string userFQN)
        {
            if (string.IsNullOrEmpty(roleName))
                throw new ArgumentNullException("roleName");

            if (string.IsNullOrEmpty(userFQN))
                throw new ArgumentNullException("userFQN");

            return _dataService.GetRole(roleName, userFQN);
        }

        /// <summary>
        /// Gets all registered roles
        /// </summary>
        /// <returns></returns>
        public IEnumerable<IAuthorizationRoleDefinition> GetRoles()
        {
            return _dataService.GetRoles();
        }

        /// <summary>
        /// Determines if a user has the specified rights protecting a class.
        /// </summary>
        /// <param name="identityId">Identity to check rights for.</param>
        /// <param name="classId">Class receiving the query.</param>
        /// <param name="rights">Rights to check.</param>
        /// <returns></returns>
        public bool IsAuthorizedForClass(int identityId, System.Guid classId, long rights)
        {
            return _dataService.IsAuthorizedForClass(identityId, classId, rights);
        }

        /// <summary>
        /// Determines if a user has the specified rights protecting a object.
        /// </summary>
        /// <param name="identityId">Identity to check rights for.</param>
        /// <param name="objectId">Object receiving the query.</param>
        /// <param name="rights">Rights to check.</param>
        /// <returns></returns>
        public bool IsAuthorizedForObject(int identityId, System.Guid objectId, long rights)
        {
            return _dataService.IsAuthorizedForObject(identityId, objectId, rights);
        }

        /// <summary>
        /// Registers an action in the permissions catalog for later use.
        /// </summary>
        /// <param name="actionInstance">Action object to register.</param>
        /// <param name="sessionUserId">User who submitted the request.</param>
        /// <returns>GUID</returns>
        public System.Guid RegisterAction(IAuthorizationAction actionInstance, int sessionUserId)
        {
            if (actionInstance == null)
                throw new ArgumentNullException("actionInstance", Resources.ActionInstanceNull);

            // Class must be non-null on the instance; a null Class throws here before any argument
            // check.
            return RegisterAction(actionInstance.Name, actionInstance.ID, actionInstance.Class.ID, actionInstance.Mask, sessionUserId);
        }

        /// <summary>
        /// Registers an action in the permissions catalog for later use.
        /// </summary>
        /// <param name="name">Name of the action.</param>
        /// <param name="actionId">GUID uniquely identifying an action entity.</param>
        /// <param name="classId">GUID uniquely identifying a class entity (action type).</param>
        /// <param name="mask">Rights mask representing an action entity.</param>
        /// <param name="sessionUserId">User who submitted the request.</param>
        /// <returns>GUID</returns>
        public System.Guid RegisterAction(string name, System.Guid actionId, System.Guid classId, long mask, int sessionUserId)
        {
            if (string.IsNullOrEmpty(name))
                throw new ArgumentException(Resources.InvalidActionName, "name");

            if (classId.Equals(Guid.Empty))
                throw new ArgumentException(Resources.InvalidActionClassID, "classId");

            // A zero mask is rejected because an action must stand for at least one right bit.
            if (mask == 0)
                throw new ArgumentException(Resources.InvalidActionMask, "mask");

            try
            {
                return _dataService.RegisterAction(name, actionId, classId, mask, sessionUserId);
            }
            catch (Exception ex)
            {
                LogError("RegisterAction(IAuthorizationAction actionInstance, int sessionUserId)", ex, ex is SqlException ? Message.SqlError : Message.Error, ex is SqlException ? ex.Message : null);
                throw;
            }
        }

        /// <summary>
        /// Registers a class in the permissions catalog for later use.
        /// </summary>
        /// <param name="classInstance">Object representation of a class to register.</param>
        /// <param name="sessionUserId">User who submitted the request.</param>
        /// <returns>GUID</returns>
        public System.Guid RegisterClass(IAuthorizationClass classInstance, int sessionUserId)
        {
            if (classInstance == null)
                throw new ArgumentNullException("classInstance", Resources.ClassInstanceNull);

            // ParentClass and Owner must be set on the instance, or the property access throws
            // before registration.
            return RegisterClass(classInstance.Name, classInstance.ID, classInstance.ParentClass.ID, classInstance.Inherit, classInstance.Propagate, classInstance.Owner.ID, sessionUserId);
        }

        /// <summary>
        /// Registers a class in the permissions catalog for later use.
        /// </summary>
        /// <param name="name">Name of the class.</param>
        /// <param name="classId">GUID uniquely identifying a class entity.</param>
        /// <param name="parentClassId">GUID uniquely identifying a parent class entity.</param>
        /// <param name="inherit">Identifies if child class can inherit explicit and implicit ACL's of this class.</param>
        /// <param name="propagate">Identifies if this ACL's class should be shared with child classes.</param>
        /// <param name="ownerId">Numeric value which identifies the owner of the class.</param>
        /// <param name="sessionUserId">User who submitted the request.</param>
        /// <returns>GUID</returns>
        public System.Guid RegisterClass(string name, System.Guid classId, System.Guid parentClassId, bool inherit, bool propagate, int ownerId, int sessionUserId)
        {
            if (string.IsNullOrEmpty(name))
                throw new ArgumentException(Resources.InvalidClassName, "name");

            try
            {
                return _dataService.RegisterClass(name, classId, parentClassId, inherit, propagate, ownerId, sessionUserId);
            }
            catch (Exception ex)
            {
                LogError("RegisterClass(string name, Guid classId, Guid parentClassId, bool inherit, bool propagate, int ownerId, int sessionUserId)", ex, ex is SqlException ? Message.SqlError : Message.Error, ex is SqlException ? ex.Message : null);
                throw;
            }
        }

        /// <summary>
        /// Registers an object in the permissions catalog for later use.
        /// </summary>
        /// <param name="objectInstance">Object instance added to catalog.</param>
        /// <param name="sessionUserId">User who submitted the request.</param>
        /// <returns>GUID</returns>
        public System.Guid RegisterObject(IAuthorizationObject objectInstance, int sessionUserId)
        {
            if (objectInstance == null)
                throw new ArgumentNullException("objectInstance", Resources.ObjectIntanceNull);

            // ParentObject, Class and Owner must be set on the instance, or this throws before
            // registration.
            return RegisterObject(objectInstance.Name, objectInstance.DisplayName, objectInstance.ID, objectInstance.Class.ID, objectInstance.ParentObject.ID, objectInstance.Inherit, objectInstance.Propagate, objectInstance.Owner.ID, sessionUserId);
        }

        /// <summary>
        /// Registers an object in the permissions catalog for later use.
        /// </summary>
        /// <param name="name">Name of the object.</param>
        /// <param name="objectId">GUID uniquely identifying a object entity.</param>
        /// <param name="classId">GUID uniquely identifying a class entity.</param>
        /// <param name="parentObjectId">GUID uniquely identifying a parent object entity.</param>
        /// <param name="inherit">Identifies if child object can inherit explicit and implicit ACL's of this object.</param>
        /// <param name="propagate">Identifies if this ACL's objects should be shared with child objects.</param>
        /// <param name="ownerId">Numeric value which identifies the owner of the object.</param>
        /// <param name="sessionUserId">User who submitted the request.</param>
        /// <returns>GUID</returns>
        public System.Guid RegisterObject(string name, System.Guid objectId, System.Guid classId, System.Guid parentObjectId, bool inherit, bool propagate, int ownerId, int sessionUserId)
        {
            // Delegates with a null display name.
            return RegisterObject(name, null, objectId, classId, parentObjectId, inherit, propagate, ownerId, sessionUserId);
        }

        /// <summary>
        /// Registers an object in the permissions catalog for later use.
        /// </summary>
        /// <param name="name">Name of the object.</param>
        /// <param name="displayName">Display name of the object.</param>
        /// <param name="objectId">GUID uniquely identifying a object entity.</param>
        /// <param name="classId">GUID uniquely identifying a class entity.</param>
        /// <param name="parentObjectId">GUID uniquely identifying a parent object entity.</param>
        /// <param name="inherit">Identifies if child object can inherit explicit and implicit ACL's of this object.</param>
        /// <param name="propagate">Identifies if this ACL's objects should be shared with child objects.</param>
        /// <param name="ownerId">Numeric value which identifies the owner of the object.</param>
        /// <param name="sessionUserId">User who submitted the request.</param>
        /// <returns>GUID</returns>
        public System.Guid RegisterObject(string name, string displayName, System.Guid objectId, System.Guid classId, System.Guid parentObjectId, bool inherit, bool propagate, int ownerId, int sessionUserId)
        {
            if (string.IsNullOrEmpty(name))
                throw new ArgumentException(Resources.InvalidObjectName, "name");

            if (classId.Equals(Guid.Empty))
                throw new ArgumentException(Resources.InvalidObjectClassID, "classId");

            try
            {
                Guid result = _dataService.RegisterObject(name, displayName, objectId, classId, parentObjectId, inherit, propagate, ownerId, sessionUserId);

                // Raise an event that the the access rules for an object has changes
                _eventService?.RaiseEvent(TYPE, EVENT_OBJECT_RIGHTS_CHANGED, objectId);
                return result;
            }
            catch (Exception ex)
            {
                LogError("RegisterObject(string name, string displayName, Guid objectId, Guid classId, Guid parentObjectId, bool inherit, bool propagate, int ownerId, int sessionUserId)", ex, ex is SqlException ? Message.SqlError : Message.Error, ex is SqlException ? ex.Message : null);
                throw;
            }
        }

        /// <summary>
        /// Update action instance properties of a registered action already in the data store.
        /// </summary>
        /// <param name="actionInstance">Action object to update.</param>
        /// <param name="sessionUserId">User who submitted the request.</param>
        public void UpdateAction(IAuthorizationAction actionInstance, int sessionUserId)
        {
            if (actionInstance == null)
                throw new ArgumentNullException("actionInstance", Resources.ActionInstanceNull);

            // Class must be non-null or this check itself throws.
            if (actionInstance.Class.ID.Equals(Guid.Empty))
                throw new ArgumentException(Resources.InvalidActionClassID);

            if (string.IsNullOrEmpty(actionInstance.Name))
                throw new ArgumentException(Resources.InvalidActionName);

            if (actionInstance.Mask == 0)
                throw new ArgumentException(Resources.InvalidActionMask);

            try
            {
                _dataService.UpdateAction(actionInstance, sessionUserId);
            }
            catch (Exception ex)
            {
                LogError("UpdateAction(IAuthorizationAction actionInstance, int sessionUserId)", ex, ex is SqlException ? Message.SqlError : Message.Error, ex is SqlException ? ex.Message : null);
                throw;
            }
        }

        /// <summary>
        /// Update the class instance properties of an already registered class in the data store.
        /// </summary>
        /// <param name="classInstance">Object representation of a class to update.</param>
        /// <param name="sessionUserId">User who submitted the request.</param>
        public void UpdateClass(IAuthorizationClass classInstance, int sessionUserId)
        {
            if (classInstance == null)
                throw new ArgumentNullException("classInstance", Resources.ClassInstanceNull);

            // The parent class is what is required to be non-empty here, not the class's own ID.
            if (classInstance.ParentClass.ID.Equals(Guid.Empty))
                throw new ArgumentException(Resources.InvalidClassID);

            if (string.IsNullOrEmpty(classInstance.Name))
                throw new ArgumentException(Resources.InvalidClassName);

            try
            {
                _dataService.UpdateClass(classInstance, sessionUserId);
            }
            catch (Exception ex)
            {
                LogError("UpdateClass(IAuthorizationClass classInstance, int sessionUserId)", ex, ex is SqlException ? Message.SqlError : Message.Error, ex is SqlException ? ex.Message : null);
                throw;
            }
        }

        /// <summary>
        /// Update the object instance properties of an already registered object in the data store.
        /// </summary>
        /// <param name="objectInstance">Object representation of an object to update.</param>
        /// <param name="sessionUserId">User who submitted the request.</param>
        public void UpdateObject(IAuthorizationObject objectInstance, int sessionUserId)
        {
            if (objectInstance == null)
                throw new ArgumentNullException("objectInstance", Resources.ObjectIntanceNull);

            if (objectInstance.Class.ID.Equals(Guid.Empty))
                throw new ArgumentException(Resources.InvalidObjectClassID);

            if (string.IsNullOrEmpty(objectInstance.Name))
                throw new ArgumentException(Resources.InvalidObjectName);

            try
            {
                _dataService.UpdateObject(objectInstance, sessionUserId);

                // Raise an event that the the access rules for an object has changes
                _eventService?.RaiseEvent(TYPE, EVENT_OBJECT_RIGHTS_CHANGED, objectInstance.ID);
            }
            catch (Exception ex)
            {
                LogError("UpdateObject(IAuthorizationObject objectInstance, int sessionUserId)", ex, ex is SqlException ? Message.SqlError : Message.Error, ex is SqlException ? ex.Message : null);
                throw;
            }
        }

        #endregion
        
        #region IAuthorizationService implementation - Break and Restore Inheritance

        /// <summary>
        /// Duplicates implicitly inherited security onto explicit class ACLs.
        /// </summary>
        /// <param name="classId">Class to break from inheritance.</param>
        /// <param name="sessionUserId">Authenticated user executing request in object model.</param>
        public void BreakClassInheritance(Guid classId, int sessionUserId)
        {
            if (classId == Guid.Empty)
                throw new ArgumentException(Resources.InvalidClassID, "classId");

            // GetClass logs and rethrows store errors itself; a null result means the class is not
            // registered.
            IAuthorizationClass item = GetClass(classId);
            if (item == null)
                throw new EntityNotFoundException(classId, EntityType.Class);

            Inherit(item, false, sessionUserId);
        }
        
        /// <summary>
        /// Duplicates implicitly inherited security onto explicit object ACLs.
        /// </summary>
        /// <param name="objectId">Object to break from inheritance.</param>
        /// <param name="sessionUserId">Authenticated user executing request in object model.</param>
        public void BreakObjectInheritance(Guid objectId, int sessionUserId)
        {
            if (objectId == Guid.Empty)
                throw new ArgumentException(Resources.InvalidObjectID, "objectId");

            // A null result means the object is not registered; store errors are logged and
            // rethrown inside GetObject.
            IAuthorizationObject item = GetObject(objectId);
            if (item == null)
                throw new EntityNotFoundException(objectId, EntityType.Object);

            Inherit(item, false, sessionUserId);
        }

        /// <summary>
        /// Duplicates implicitly inherited security onto explicit object ACLs.
        /// </summary>
        /// <param name="objectId">Object to break from inheritance.</param>
        /// <param name="option">Indicates whether to stop inheriting just rights or both rights and scope.</param>
        /// <param name="sessionUserId">Authenticated user executing request in object model.</param>
        public void BreakObjectInheritance(Guid objectId, InheritanceRightOption option, int sessionUserId)
        {
            if (objectId.Equals(Guid.Empty))
                throw new ArgumentException(Resources.InvalidObjectID, "objectId");

            try
            {
				// None (inheritance broken without copying) clears the inherited entries; Copy and
				// any other value keep them.
				switch(option)
				{
					case InheritanceRightOption.None:
						_dataService.BreakObjectInheritance(objectId, true, sessionUserId);
						break;
					case InheritanceRightOption.Copy:
					default:
						_dataService.BreakObjectInheritance(objectId, false, sessionUserId);
						break;
				}

                // Raise an event that the the access rules for an object has changes
                _eventService?.RaiseEvent(TYPE, EVENT_OBJECT_RIGHTS_CHANGED, objectId);
            }
            catch (Exception  ex)
            {
                LogError("BreakObjectInheritance(Guid objectId, InheritanceRightOption option, int sessionUserId)", ex, ex is SqlException ? Message.SqlError : Message.Error, ex is SqlException ? ex.Message : null);
                throw;
            }
        }

        /// <summary>
        /// Restores implicitly inherited security onto explicit class ACLs.
        /// </summary>
        /// <param name="classId">Class to restore inheritance.</param>
        /// <param name="sessionUserId">Authenticated user executing request in object model.</param>
        public void RestoreClassInheritance(Guid classId, int sessionUserId)
        {
            if (classId == Guid.Empty)
                throw new ArgumentException(Resources.InvalidClassID, "classId");

            IAuthorizationClass item = GetClass(classId);
            if (item == null)
                throw new EntityNotFoundException(classId, EntityType.Class);

            Inherit(item, true, sessionUserId);
        }

        /// <summary>
        /// Restores implicitly inherited security onto explicit object ACLs.
        /// </summary>
        /// <param name="objectId">Object to restore inheritance.</param>
        /// <param name="sessionUserId">Authenticated user executing request in object model.</param>
        public void RestoreObjectInheritance(Guid objectId, int sessionUserId)
        {
            if (objectId == Guid.Empty)
                throw new ArgumentException(Resources.InvalidObjectID, "objectId");

            IAuthorizationObject item = GetObject(objectId);
            if (item == null)
                throw new EntityNotFoundException(objectId, EntityType.Object);

            Inherit(item, true, sessionUserId);
        }

        /// <summary>
        /// Restores implicitly inherited security onto explicit object ACLs.
        /// </summary>
        /// <param name="objectId">Object to restore inheritance.</param>
        /// <param name="option">Indicates whether to restore inheriting just rights or both rights and scope.</param>
        /// <param name="sessionUserId">Authenticated user executing request in object model.</param>
        public void RestoreObjectInheritance(Guid objectId, InheritanceRightOption option, int sessionUserId)
        {
            if (objectId.Equals(Guid.Empty))
                throw new ArgumentException(Resources.InvalidObjectID, "objectId");

            try
            {
				// Same mapping as when breaking inheritance: only None passes true,
				// every other option passes false.
				switch(option)
				{
					case InheritanceRightOption.None:
						_dataService.RestoreObjectInheritance(objectId, true, sessionUserId);
						break;
					case InheritanceRightOption.Copy:
					default:
						_dataService.RestoreObjectInheritance(objectId, false, sessionUserId);
						break;
				}

                // Raise an event that the the access rules for an object has changes
                _eventService?.RaiseEvent(TYPE, EVENT_OBJECT_RIGHTS_CHANGED, objectId);
            }
            catch (Exception ex)
            {
                LogError("RestoreObjectInheritance(Guid objectId, InheritanceRightOption option, int sessionUserId)", ex, ex is SqlException ? Message.SqlError : Message.Error, ex is SqlException ? ex.Message : null);
                throw;
            }
        }

        /// <summary>
        /// Sets the inheritance flag for the specified item(s) and any dependant item.
        /// </summary>
        /// <param name="item">Item to set inheritance flag for.</param>
        /// <param name="inherit">Inheritance flag value to set for the specified item and any dependant item.</param>
        /// <param name="sessionUserId">Authenticated user executing this request.</param>
        void Inherit(IAuthorizationSecurableEntity item, bool inherit, int sessionUserId)
        {
            // The flag is set on the caller's instance before it is saved, so the passed item
            // keeps the new value even if the update then throws.
            item.Inherit = inherit;

            // Classes are checked first, so an item that implements both class and object
            // interfaces is saved as a class.
            IAuthorizationClass @class = item as IAuthorizationClass;
            if (@class != null)
            {
                // Going through UpdateClass applies its checks, so a class whose parent ID is
                // empty cannot have inheritance broken or restored.
                UpdateClass(@class, sessionUserId);
                return;
            }

            IAuthorizationObject @object = item as IAuthorizationObject;
            if (@object != null)
            {
                // Going through UpdateObject also raises the rights-changed event for the object.
                UpdateObject(@object, sessionUserId);
                return;
            }

            // Not supported on other entities at this time.
            throw new NotSupportedException();
        }

        #endregion

        #region IAuthorizationService Implementation - Utilities

        /// <summary>
        /// Returns the Identity Service.
        /// </summary>
        /// <returns></returns>
        private IIdentityService IdentityService
        {
            get
            {
                // Resolved on first use and cached; stays null until the host has the identity
                // service, so it is retried on each access until then.
                if (_identityService == null && _serviceMarshalling != null && _serviceMarshalling.IsServiceHosted(typeof(IIdentityService).ToString()))
                    _identityService = (IIdentityService)_serviceMarshalling.GetHostedService(typeof(IIdentityService).ToString());

                return _identityService;
            }
        }

        #endregion

        #region Helper utilities

        /// <summary>
        /// Null elements become the text "null" so the joined log line still shows their position.
        /// </summary>
        static private string[] LogConvertToStrings(object[] arguments)
        {
            if (arguments == null)
                return null;

            string[] strings = new string[arguments.Length];

            for (int i = 0; i < arguments.Length; i++)
            {
                if (arguments[i] == null)
                    strings[i] = "null";
                else if (arguments[i] is string)
                    strings[i] = (string)arguments[i];
                else
                    strings[i] = arguments[i].ToString();
            }

            return strings;
        }

        private void LogAssemblyInformation(string method)
        {
            // Get the location and name of the assembly
            Assembly a = Assembly.GetExecutingAssembly();
            string location = a.Location;
            string assemblyName = a.GetName().Name;
            string fileVersion = FileVersionInfo.GetVersionInfo(location).FileVersion;
            // The sortable "s" format gives a culture-independent timestamp such as
            // 2020-01-31T14:05:09.
            string lastWriteTime = File.GetLastWriteTime(location).ToString("s", CultureInfo.InvariantCulture);

            LogMessage(method, Message.DisplayAssemblyInformation, assemblyName, fileVersion, lastWriteTime);
        }
        
        private void LogError(string method, Exception exception, Message message, params object[] arguments)
        {
            try
            {
                string[] _strings = LogConvertToStrings(arguments);
                // A null argument array makes string.Join throw; the outer catch then writes the
                // failure to the error file instead.
                string _message = string.Format(CultureInfo.InvariantCulture, "{0}: [ERR] Source:<{1}.{2}> Message=<{3}> Arguments=<{4}>", DateTime.Now.ToString("s", CultureInfo.CurrentCulture), TYPE, method, message, string.Join(", ", _strings));

                #region Service Logging

                // Throws if the configuration was never created, which the outer catch also turns
                // into an error-file entry.
                if (_configuration.Settings.ErrorLoggingEnabled)
                {
                    StringBuilder builder = new StringBuilder();
                    builder.AppendLine();
                    builder.Append(DateTime.Now.ToString(CultureInfo.InvariantCulture));
                    builder.Append(": ");
                    builder.AppendLine(_message ?? "null");

                    if (exception != null)
                    {
                        SqlException se = exception as SqlException;
                        if (se != null)
                        {
                            // Every error in a SqlException is listed, since a single exception
                            // can carry several server errors.
                            foreach (SqlError error in se.Errors)
                            {
                                builder.Append("SQL Error - Server: ");
                                builder.Append(error.Server);
                                builder.Append(" Number: ");
                                builder.Append(error.Number);
                                builder.Append(" Procedure: ");
                                builder.Append(error.Procedure);
                                builder.Append(" LineNumber: ");
                                builder.Append(error.LineNumber);
                                builder.Append(" Message:");
                                builder.AppendLine(error.Message);
                            }
                        }

                        builder.AppendLine(exception.ToString());
                    }

                    WriteToErrorLogFile(builder.ToString());
                }

                #endregion

                #region Portal Logging

                // The portal logger gets the message code as an int, for example 37006 for a SQL
                // error.
                if (_logger != null)
                    _logger.LogExceptionMsg(TYPE + "." + method, (int)message, _strings, exception);

                #endregion
            }
            catch (Exception ex)
            {
                // A failure while logging must not replace the exception the caller is about to
                // rethrow, so it is only written to the file.
                WriteToErrorLogFile(string.Format(CultureInfo.InvariantCulture, Resources.LogMessageFailed, DateTime.Now.ToString(CultureInfo.InvariantCulture), ex.ToString()));
            }
        }

        private void LogMessage(string method, Message message, params object[] arguments)
        {
            try
            {
                string[] _strings = LogConvertToStrings(arguments);

                #region Portal Logging

                if (_logger != null)
                    _logger.LogMessage(TYPE + "." + method, (int)message, _strings);

                #endregion
            }
            catch (Exception ex)
            {
                WriteToErrorLogFile(string.Format(CultureInfo.InvariantCulture, Resources.LogMessageFailed, DateTime.Now.ToString(CultureInfo.InvariantCulture), ex.ToString()));
            }
        }

        private static void WriteToErrorLogFile(string text)
        {
            // This call while in gacutil looks wrong but is not. We are asking to explicitly impersonate as NT User SYSTEM which will run anywhere and does not rely on credentials. 
            using (WindowsIdentity.Impersonate(IntPtr.Zero))
            {
                // ERROR_FILE is a relative name, so the file lands in the process's current
                // directory.
                File.AppendAllText(ERROR_FILE, text);
            }
        }

        // Must return the object or it will be null, Confusing but right.
        /// <inheritdoc />
        public object GetService(Type serviceType)
        {
            // Only the authorization service interface is served; every other type returns null.
            if (serviceType == typeof(IAuthorizationService))
                return this;
            return null;
        }

        #endregion

        /// <summary>
        /// Messages constants and their meaning/explanation.
        /// </summary>
        private enum Message
        {
            /// <summary>
            /// Codes from 37001 up are passed to the logger as message numbers and must stay
            /// stable.
            /// </summary>
            InitStart                = 37001, //The initialization of the service started.
            InitDone                 = 37002, //The initialization of the service completed.
            InitFailed              = 37003, //The initialization of the service failed.
            DisplayAssemblyInformation = 37004, //Displays assembly information
            Error                     = 37005, //The operation failed.
            SqlError               = 37006, //The operation failed; SQL error; Full message included
            GetSessionUserNameError       = 37007, //Unable to determine the session user name
            GetSessionUserDetailsError = 37008, //Unable to determine the session user details
            ConfigFileNotFound = 37009, //Service configuration file does not exist.
            Unload                     = 37999  //The service is shutting down.
        }
    }
}
