namespace SourceCode.Authorization.Runtime
{
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Text;
using SourceCode.Authorization.Filters;
using SourceCode.Authorization.Interfaces;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.Logging;
using SourceCode.Serialization;
using Expression = System.Linq.Expressions.Expression;

public class AuthorizationServer : IHostableServer
{
    private IAuthorizationService _authorizationService;
    private IIdentityService _identityService;
    private ISessionManager _sessionManager;

    private int _sessionUserID;

    private const Int32 VERSION = 1;

    private static readonly Dictionary<RuntimeTypeHandle, Action<ArchiveX, Object>> _saveMethods =
        new Dictionary<RuntimeTypeHandle, Action<ArchiveX, Object>>();

    private static readonly Dictionary<RuntimeTypeHandle, Func<ArchiveX, Object>> _loadMethods =
       new Dictionary<RuntimeTypeHandle, Func<ArchiveX, Object>>();

    private static ILogger _logger = null;

    /// <summary>
    /// Builds the type-to-delegate tables used by ArchiveXSave and ArchiveXLoad. It scans the
    /// non-public static methods of ArchiveXSaveExtensions and ArchiveXLoadExtensions and compiles
    /// each matching one into a delegate, so later calls do not pay for reflection on every
    /// request.
    /// </summary>
    private static void InitializeArchiveXMethods()
    {
        // Any entry in the save table means the tables were already built, so a second call does
        // nothing.
        if(_saveMethods.Count > 0)
        {
            return;
        }
        var saveMethods = typeof(ArchiveXSaveExtensions)
            .GetMethods(BindingFlags.NonPublic | BindingFlags.Static);

        foreach(var method in saveMethods)
        {

            var parameters = method.GetParameters();

            // Only methods shaped as (ArchiveX, value) count as save methods. Any other overload
            // or helper in the class is skipped.
            if(parameters.Length != 2 || parameters[ 0 ].ParameterType != typeof(ArchiveX))
            {
                continue;
            }


            // Builds the lambda (ax, o) => Method(ax, (T)o), with T being the method's second
            // parameter type. The cast lets every save method share one Action<ArchiveX, Object>
            // signature, and a value of the wrong type fails at that cast when the delegate runs.
            var axParam = Expression.Parameter(typeof(ArchiveX), "ax");
            var oParam = Expression.Parameter(typeof(Object), "o");
            var cast = Expression.Convert(oParam, parameters[ 1 ].ParameterType);
            var saveMethod = Expression
                .Lambda<Action<ArchiveX, Object>>(
                    Expression.Call(null, method, axParam, cast),
                axParam, oParam).Compile();

            // Keyed by the concrete parameter type. A later method with the same type overwrites
            // the earlier entry.
            _saveMethods[ parameters[ 1 ].ParameterType.TypeHandle ] = saveMethod;

            // Each interface the parameter type implements is also mapped to this method. That
            // lets callers look up by the interface type they hold, such as IAuthorizationAction.
            foreach(var ifc in parameters[ 1 ].ParameterType.GetInterfaces())
            {
                // The first method found for an interface keeps it, so when several concrete types
                // share an interface, reflection order decides which save method it uses.
                if(!_saveMethods.ContainsKey(ifc.TypeHandle))
                {
                    _saveMethods.Add(ifc.TypeHandle, saveMethod);
                }
            }
        }

        var loadMethods = typeof(ArchiveXLoadExtensions)
            .GetMethods(BindingFlags.NonPublic | BindingFlags.Static);

        foreach(var method in loadMethods)
        {
            var parameters = method.GetParameters();

            // Only methods shaped as T Method(ArchiveX) count as load methods.
            if(parameters.Length != 1 || parameters[ 0 ].ParameterType != typeof(ArchiveX))
            {
                continue;
            }


            // Builds the lambda ax => (Object)Method(ax). The convert boxes value-type results so
            // every load method fits Func<ArchiveX, Object>.
            var axParam = Expression.Parameter(typeof(ArchiveX), "ax");
            var loadMethod = Expression
                .Lambda<Func<ArchiveX, Object>>(
                    Expression.Convert(Expression.Call(null, method, axParam), typeof(Object)),
                axParam).Compile();

            // Keyed by return type. The interface entries below let
            // ArchiveXLoad<IAuthorizationClass> resolve to the loader of a concrete class.
            _loadMethods[ method.ReturnType.TypeHandle ] = loadMethod;

            foreach(var ifc in method.ReturnType.GetInterfaces())
            {
                // As with save methods, the first loader found for an interface keeps it.
                if(!_loadMethods.ContainsKey(ifc.TypeHandle))
                {
                    _loadMethods.Add(ifc.TypeHandle, loadMethod);
                }
            }
        }
    }

    /// <summary>
    /// Takes the authorization and identity services and the session manager from the host, and
    /// builds the serialization tables once for every instance. Without either service the
    /// server cannot work, so it is not hosted.
    /// </summary>
    public void Init(IServiceMarshalling serviceMarshalling, IServerMarshaling serverMarshaling)
    {
        _authorizationService = (IAuthorizationService)serviceMarshalling.GetHostedService(typeof(IAuthorizationService));
        if(_authorizationService == null)
        {
            throw new ApplicationException(Resources.AuthorizationServiceNotHosted);
        }

        _identityService = (IIdentityService)serviceMarshalling.GetHostedService(typeof(IIdentityService));
        if(_identityService == null)
        {
            throw new ApplicationException(Resources.IdentityServiceNotHosted);
        }

        _sessionManager = serverMarshaling.GetSessionManagerContext();
        lock(_saveMethods)
        {
            InitializeArchiveXMethods();
        }
    }

    /// <summary>
    /// Registers the specified RSA key.
    /// </summary>
    /// <param name="xmlKeyPair">The XML RSA key.</param>
    /// <param name="keySize">Size of the key.</param>
    public void RegisterRSAKeyPair(String xmlKeyPair, Int32 keySize)
    {
    }

    /// <summary>
    /// Registers the session.
    /// </summary>
    /// <param name="sessionCookie">The session cookie.</param>
    public void RegisterSession(String sessionCookie)
    {
    }

    /// <summary>
    /// Requireses the authenticaton.
    /// </summary>
    /// <returns>True</returns>
    public bool RequiresAuthenticaton()
    {
        return true;
    }

    /// <summary>
    /// Unloads this instance.
    /// </summary>
    public void Unload()
    {
    }

    /// <summary>
    /// Serializes obj with the save method registered for T, the static type at the call site and
    /// not the runtime type. A null obj gives a null array instead of an empty archive. A T with no
    /// registered method throws InvalidOperationException.
    /// </summary>
    static byte[] ArchiveXSave<T>(T obj)
        where T : class
    {
        if(obj == null)
        {
            return null;
        }

        // The archive starts with the VERSION header, before the payload.
        var ax = GetAx();
        Action<ArchiveX, Object> save;
        // The lookup uses typeof(T). A caller that casts to an interface therefore needs that
        // interface registered, which the interface mapping in InitializeArchiveXMethods provides.
        if(!_saveMethods.TryGetValue(typeof(T).TypeHandle, out save) || save == null)
        {
            throw new InvalidOperationException(String.Format(CultureInfo.CurrentCulture, Resources.ArchiveXSaveMethodNotFound, typeof(T).FullName));
        }

        save(ax, obj);
        // Update is called once the payload is written and before the bytes are copied out, so
        // Position and Buffer hold the final state.
        ax.Update();
        return GetData(ax);
    }

    /// <summary>
    /// Deserializes data using the loader registered for T. Null data gives null, and a T with no
    /// loader throws InvalidOperationException.
    /// </summary>
    static T ArchiveXLoad<T>(byte[] data)
        where T : class
    {
        if(data == null)
        {
            return default(T);
        }

        var ax = new ArchiveX(data);
        Func<ArchiveX, Object> load;
        if(!_loadMethods.TryGetValue(typeof(T).TypeHandle, out load) || load == null)
        {
            throw new InvalidOperationException(String.Format(CultureInfo.CurrentCulture, Resources.ArchiveXLoadMethodNotFound, typeof(T).FullName));
        }

        // The result is cast back to T. If a loader was mapped to T through an interface, its
        // result is an instance of the concrete return type that implements T.
        return (T)load(ax);
    }

    /// <summary>
    /// Every outgoing archive begins with this server's VERSION, 1, so readers can check the format
    /// before reading the payload.
    /// </summary>
    static ArchiveX GetAx()
    {
        var ax = new ArchiveX();
        ax.AddVersion(VERSION);
        return ax;
    }

    /// <summary>
    /// ax.Buffer can be larger than what was written, so only the first Position bytes are copied.
    /// For example, with a larger internal buffer and Position 57, the caller gets a 57-byte array.
    /// </summary>
    static byte[] GetData(ArchiveX ax)
    {
        var data = new Byte[ax.Position];
        Buffer.BlockCopy(ax.Buffer, 0, data, 0, ax.Position);
        return data;
    }

    string GetSessionUserName()
    {
        return _sessionManager.CurrentSessionOwner.FQN;
    }

    /// <summary>
    /// The session user's ID is looked up once and cached in the field. Zero means not yet
    /// resolved, since GetIdentityFromName never returns an identity with ID 0. The cache lasts for
    /// this instance, so it assumes the session owner does not change while the instance is alive.
    /// </summary>
    Int32 GetSessionUserID()
    {
        if(_sessionUserID == 0)
        {
            _sessionUserID = GetIdentityID(GetSessionUserName(), IdentityType.User);
        }

        return _sessionUserID;
    }

    /// <summary>
    /// Resolves a name to a cached identity. A missing identity, an ID of 0 or a disabled identity
    /// all throw IdentityNotFoundException, so callers can rely on the returned identity being
    /// enabled and having a non-zero ID.
    /// </summary>
    ICachedIdentity GetIdentityFromName(String name, IdentityType type, String extraData = "")
    {
        ICachedIdentity identity = _identityService.GetIdentityFromName(new FQName(name), type, extraData);
        if (identity == null || identity.ID == 0 || identity.Enabled == false)
        {
            throw new IdentityNotFoundException(name, type);
        }

        return identity;
    }

    int GetIdentityID(String name, IdentityType type, String extraData = "")
    {
        ICachedIdentity identity = GetIdentityFromName(name, type, extraData);
        return identity.ID;
    }

    /// <summary>
    /// Accepts only security groups. Any other identity type throws NotSupportedException before
    /// the identity service is called.
    /// </summary>
    void ResolveGroupMembers(ICachedIdentity identity)
    {
        if(!identity.Type.Equals(IdentityType.Group))
        {
            throw new NotSupportedException(String.Format(CultureInfo.CurrentCulture, Resources.IdentityTypeNotSupported, identity.Type.ToString()));
        }

        _identityService.ResolveIdentity(identity, IdentityResolveOptions.Members);
    }

    /// <summary>
    /// Denies the class rights.
    /// </summary>
    /// <param name="identityName">Name of the identity.</param>
    /// <param name="identityType">Type of the identity.</param>
    /// <param name="classId">The class id.</param>
    /// <param name="rights">The rights.</param>
    public void DenyClassRights(String identityName, IdentityType identityType, Guid classId, Int64 rights)
    {
        // The identity is resolved first, so an unknown or disabled name throws before any rights
        // change is written.
        ICachedIdentity identity = GetIdentityFromName(identityName, identityType);
        _authorizationService.DenyClassRights(identity.ID, classId, rights, GetSessionUserID());
        // The rights change is written first and group membership resolved afterwards. If
        // resolution throws, the deny has already been stored.
        if (identityType.Equals(IdentityType.Group))
        {
            ResolveGroupMembers(identity);
        }
    }

    /// <summary>
    /// Denies the object rights.
    /// </summary>
    /// <param name="identityName">Name of the identity.</param>
    /// <param name="identityType">Type of the identity.</param>
    /// <param name="objectId">The object id.</param>
    /// <param name="rights">The rights.</param>
    public void DenyObjectRights(String identityName, IdentityType identityType, Guid objectId, Int64 rights)
    {
        ICachedIdentity identity = GetIdentityFromName(identityName, identityType);
        _authorizationService.DenyObjectRights(identity.ID, objectId, rights, GetSessionUserID());
        if (identityType.Equals(IdentityType.Group))
        {
            ResolveGroupMembers(identity);
        }
    }

    /// <summary>
    /// Deregisters the action.
    /// </summary>
    /// <param name="actionId">The action id.</param>
    public void DeregisterAction(Guid actionId)
    {
        _authorizationService.DeregisterAction(actionId, GetSessionUserID());
    }

    /// <summary>
    /// Deregisters the class.
    /// </summary>
    /// <param name="classId">The class id.</param>
    public void DeregisterClass(Guid classId)
    {
        _authorizationService.DeregisterClass(classId, GetSessionUserID());
    }

    /// <summary>
    /// Deregisters the object.
    /// </summary>
    /// <param name="objectId">The object id.</param>
    public void DeregisterObject(Guid objectId)
    {
        _authorizationService.DeregisterObject(objectId, GetSessionUserID());
    }

    /// <summary>
    /// Gets the action.
    /// </summary>
    /// <param name="actionId">The action id.</param>
    /// <returns>The Action</returns>
    public Byte[] GetAction(Guid actionId)
    {
        var item = _authorizationService.GetAction(actionId);
        return ArchiveXSave(item);
    }

    /// <summary>
    /// Gets the action.
    /// </summary>
    /// <param name="actionName">Name of the action.</param>
    /// <param name="classId">The class id.</param>
    /// <returns>The action</returns>
    public Byte[] GetAction(String actionName, Guid classId)
    {
        var item = _authorizationService.GetAction(actionName, classId);
        return ArchiveXSave(item);
    }

    /// <summary>
    /// Gets all actions that are registered.
    /// </summary>
    /// <returns>The actions</returns>
    public Byte[] GetActions()
    {
        var item = (_authorizationService.GetActions() as AuthorizationActionCollection);
        return ArchiveXSave(item);
    }

    /// <summary>
    /// Gets the actions that are registered to the specified class.
    /// </summary>
    /// <param name="classId">The class id.</param>
    /// <returns>The actions</returns>
    public Byte[] GetActions(Guid classId)
    {
        var item = (_authorizationService.GetActions(classId) as AuthorizationActionCollection);
        return ArchiveXSave(item);
    }

    /// <summary>
    /// Gets all of the actions that are available to the specified class.
    /// </summary>
    /// <param name="classId">The class id.</param>
    /// <returns>All actions</returns>
    public Byte[] GetAllActions(Guid classId)
    {
        // Collects the actions of the class and then of each class in its inheritance chain. An
        // inherited action is dropped only when all of its mask bits are already covered and an
        // action with the same name is already in the list. For example, with mask 0110, an action
        // with mask 0010 and a new name is still added, while an action with mask 1000 is added
        // and the mask becomes 1110.
        var actions = new AuthorizationActionCollection();
        long mask = 0;

        foreach (var action in _authorizationService.GetActions(classId))
        {
            // exists is true only when every bit of action.Mask is already set in mask. An action
            // with mask 0 always counts as covered.
            var exists = (mask & action.Mask) == action.Mask;
            // Name matching uses String.Equals, which is ordinal and case-sensitive.
            if (exists && actions.Where(a => a.Name.Equals(action.Name)).Any())
            {
                // this action mask already exists so don't add it
                continue;
            }

            actions.Add(action);
            mask |= action.Mask;
        }

        // GetBaseClasses yields authClass itself first, so the class's own actions are checked a
        // second time here. They are skipped as duplicates because their bits and names are
        // already present.
        var authClass = _authorizationService.GetClass(classId);
        // An unknown class id gives only the actions returned by GetActions(classId).
        if (authClass != null)
        {
            foreach (var baseClass in GetBaseClasses(authClass))
            {
                foreach (var action in _authorizationService.GetActions(baseClass.ID))
                {
                    var exists = (mask & action.Mask) == action.Mask;
                    if (exists && actions.Where(a => a.Name.Equals(action.Name)).Any())
                    {
                        // this action mask already exists so don't add it
                        continue;
                    }

                    actions.Add(action);
                    mask |= action.Mask;
                }
            }
        }

        return ArchiveXSave(actions);
    }

    /// <summary>
    /// Walks from authClass up the parent chain, yielding each class. The root class is the one
    /// whose ParentClass is itself, and it is yielded once at the end. The comparison is by
    /// reference, so the loop ends only if the root's ParentClass is that very instance. Each step
    /// reloads the parent by ID from the service.
    /// </summary>
    IEnumerable<IAuthorizationClass> GetBaseClasses(IAuthorizationClass authClass)
    {
        while (authClass.ParentClass != authClass)
        {
            yield return authClass;

            authClass = _authorizationService.GetClass(authClass.ParentClass.ID);
        }

        yield return authClass;
    }

    /// <summary>
    /// Gets the class.
    /// </summary>
    /// <param name="classId">The class id.</param>
    /// <returns>The class</returns>
    public Byte[] GetClass(Guid classId)
    {
        var item = _authorizationService.GetClass(classId);
        return ArchiveXSave(item);
    }

    /// <summary>
    /// Gets the class.
    /// </summary>
    /// <param name="className">Name of the class.</param>
    /// <returns>The class</returns>
    public Byte[] GetClass(String className)
    {
        var item = _authorizationService.GetClass(className);
        return ArchiveXSave(item);
    }

    /// <summary>
    /// Gets the class ace.
    /// </summary>
    /// <param name="identityName">Name of the identity.</param>
    /// <param name="identityType">Type of the identity.</param>
    /// <param name="classId">The class id.</param>
    /// <returns>The class ACE</returns>
    public Byte[] GetClassAce(String identityName, IdentityType identityType, Guid classId)
    {
        int id = GetIdentityID(identityName, identityType);
        var item = _authorizationService.GetClassAce(id, classId);
        return ArchiveXSave(item);
    }

    /// <summary>
    /// Gets the class acl.
    /// </summary>
    /// <param name="classId">The class id.</param>
    /// <returns></returns>
    public Byte[] GetClassAcl(Guid classId)
    {
        var item = _authorizationService.GetClassAcl(classId);
        return ArchiveXSave(item);
    }

    /// <summary>
    /// Gets all classes that are registered.
    /// </summary>
    /// <returns>The classes</returns>
    public Byte[] GetClasses()
    {
        var item = (_authorizationService.GetClasses() as AuthorizationClassCollection);
        return ArchiveXSave(item);
    }

    /// <summary>
    /// Gets the classes.
    /// </summary>
    /// <param name="criteriaData">The criteria data.</param>
    /// <returns></returns>
    public Byte[] GetClasses(Byte[] criteriaData)
    {
        // The criteria archive is read in place. Loading fills the criteria fields that the query
        // uses, and the query sets TotalResults.
        var ax = new ArchiveX(criteriaData);
        var criteria = new Criteria();
        criteria.Load(ax);

        var list = (_authorizationService.GetClasses(criteria, GetSessionUserID()) as AuthorizationClassCollection);

        var retAx = GetAx();
        // The reply is the total result count followed by the collection. Clients must read both
        // in that order.
        retAx.AddInt32(criteria.TotalResults);
        retAx.AddAuthorizationClassCollection(list);
        retAx.Update();
        return GetData(retAx);
    }

    /// <summary>
    /// Gets the audit logs.
    /// </summary>
    /// <param name="criteriaData">The criteria data.</param>
    /// <returns></returns>
    public Byte[] GetAuditLog(Byte[] criteriaData)
    {
        var ax = new ArchiveX(criteriaData);
        var criteria = new Criteria();
        criteria.Load(ax);

        var list = _authorizationService.GetAuditLog(criteria, GetSessionUserID());
        // The collection writer needs an ICollection, so any other sequence is materialized with
        // ToList. A sequence that already is a collection is used as it is.
        var collection = list as ICollection<IAuthorizationAuditEntry> ?? list.ToList();

        var retAx = GetAx();
        // TotalResults is read after the query, which supplies it. It is written ahead of the
        // collection, in the same layout as GetClasses.
        retAx.AddInt32(criteria.TotalResults);
        retAx.AddAuthorizationAuditEntryCollection(collection);
        retAx.Update();
        return GetData(retAx);
    }

    /// <summary>
    /// Gets the object.
    /// </summary>
    /// <param name="objectId">The object id.</param>
    /// <returns>The object</returns>
    public Byte[] GetObject(Guid objectId)
    {
        var item = _authorizationService.GetObject(objectId);
        return ArchiveXSave(item);
    }

    /// <summary>
    /// Gets the object.
    /// </summary>
    /// <param name="name">The name.</param>
    /// <param name="classId">The class id.</param>
    /// <returns>The object</returns>
    public Byte[] GetObject(String name, Guid classId)
    {
        // Defaults isClassObject to false.
        return GetObject(name, classId, false);
    }

    /// <summary>
    /// Gets the object.
    /// </summary>
    /// <param name="name">The name.</param>
    /// <param name="classId">The class id.</param>
    /// <param name="isClassObject">Specifies if its the class object.</param>
    /// <returns>The object</returns>
    public Byte[] GetObject(String name, Guid classId, bool isClassObject)
    {
        var item = _authorizationService.GetObject(name, classId, isClassObject);
        return ArchiveXSave(item);
    }

    /// <summary>
    /// Gets the object ace.
    /// </summary>
    /// <param name="identityName">Name of the identity.</param>
    /// <param name="identityType">Type of the identity.</param>
    /// <param name="objectId">The object id.</param>
    /// <returns>The object ACE</returns>
    public Byte[] GetObjectAce(String identityName, IdentityType identityType, Guid objectId)
    {
        int id = GetIdentityID(identityName, identityType);
        var item = _authorizationService.GetObjectAce(id, objectId);
        return ArchiveXSave(item);
    }

    /// <summary>
    /// Gets the object acl.
    /// </summary>
    /// <returns>The object ACL</returns>
    public Byte[] GetObjectAcl(Guid objectId)
    {
        var item = _authorizationService.GetObjectAcl(objectId);
        return ArchiveXSave(item);
    }

    /// <summary>
    /// Gets the ace list for Entity, Node or Attribute.
    /// </summary>
    /// <returns>The ACEs for an Entity, Node and Attribute combined with the containers permissions where inheriting is not block.</returns>
    public Byte[] GetEntityAclForIdentityAndContainers(Guid objectId, Int32 identityId, Boolean explicitlySetOnly)
    {
        var item = _authorizationService.GetEntityAclForIdentityAndContainers(objectId, identityId, explicitlySetOnly);
        return ArchiveXSave(item);
    }

    /// <summary>
    /// Gets all objects that are registered.
    /// </summary>
    /// <returns>The objects</returns>
    public Byte[] GetObjects()
    {
        var item = (_authorizationService.GetObjects() as AuthorizationObjectCollection);
        return ArchiveXSave(item);
    }

    /// <summary>
    /// Gets the objects that are registered to the specified parent object.
    /// </summary>
    /// <param name="parentObject">The parent object.</param>
    /// <returns>The objects</returns>
    public Byte[] GetObjectsByParentObject(byte[] parentObject)
    {
        // The parent object arrives serialized and is rebuilt through the loader mapped to
        // IAuthorizationObject. Null input passes a null parent to the service.
        var item = ArchiveXLoad<IAuthorizationObject>(parentObject);
        var list = _authorizationService.GetObjects(item) as AuthorizationObjectCollection;
        return ArchiveXSave(list);
    }

    /// <summary>
    /// Gets the objects that are registered to the specified parent object.
    /// </summary>
    /// <param name="objectId">The object id.</param>
    /// <returns>The objects</returns>
    public Byte[] GetObjectsByParentObject(Guid objectId)
    {
        var obj = _authorizationService.GetObject(objectId);
        var list = _authorizationService.GetObjects(obj) as AuthorizationObjectCollection;
        return ArchiveXSave(list);
    }

    /// <summary>
    /// Gets the objects that are registered to the specified class.
    /// </summary>
    /// <param name="authClass">The class.</param>
    /// <returns>The objects</returns>
    public Byte[] GetObjectsByClass(byte[] authClass)
    {
        var item = ArchiveXLoad<IAuthorizationClass>(authClass);
        var list = _authorizationService.GetObjects(item) as AuthorizationObjectCollection;
        return ArchiveXSave(list);
    }

    /// <summary>
    /// Gets the objects that are registered to the specified class.
    /// </summary>
    /// <param name="classId">The class id.</param>
    /// <returns>The objects</returns>
    public Byte[] GetObjectsByClass(Guid classId)
    {
        var cls = _authorizationService.GetClass(classId);
        var list = _authorizationService.GetObjects(cls) as AuthorizationObjectCollection;
        return ArchiveXSave(list);
    }

    /// <summary>
    /// Gets the objects that are registered to the specified parent object and class.
    /// </summary>
    /// <param name="parentObject">The parent object.</param>
    /// <param name="authClass">The class.</param>
    /// <returns>The objects</returns>
    public Byte[] GetObjects(byte[] parentObject, Byte[] authClass)
    {
        // Both arguments are deserialized independently, and either may be null when its data is
        // null.
        var obj = ArchiveXLoad<IAuthorizationObject>(parentObject);
        var cls = ArchiveXLoad<IAuthorizationClass>(authClass);
        var list = _authorizationService.GetObjects(obj, cls) as AuthorizationObjectCollection;
        return ArchiveXSave(list);
    }

    /// <summary>
    /// Gets the objects.
    /// </summary>
    /// <param name="criteriaData">The criteria data.</param>
    /// <returns></returns>
    public Byte[] GetObjects(Byte[] criteriaData)
    {
        var ax = new ArchiveX(criteriaData);
        var criteria = new Criteria();
        criteria.Load(ax);
        var list = _authorizationService.GetObjects(criteria, GetSessionUserID()) as AuthorizationObjectCollection;

        var retAx = GetAx();
        // Same reply layout as GetClasses: the count, then the object collection.
        retAx.AddInt32(criteria.TotalResults);
        retAx.AddAuthorizationObjectCollection(list);
        retAx.Update();
        return GetData(retAx);
    }

    /// <summary>
    /// Gets the specified role declaration.
    /// </summary>
    /// <param name="roleName">Name of the role.</param>
    /// <returns>The specified role declaration.</returns>
    public Byte[] GetRole(string roleName)
    {
        // The role lookup is passed the session user's name, not its ID.
        var role = _authorizationService.GetRole(roleName, GetSessionUserName());
        var ax = GetAx();
        ax.AddAuthorizationRoleDefinition(role);
        ax.Update();
        return GetData(ax);
    }

    /// <summary>
    /// Gets all role declarations.
    /// </summary>
    /// <returns>The role declarations.</returns>
    public Byte[] GetRoles()
    {
        var rolesList = _authorizationService.GetRoles();
        // Materialized only when the service does not already return a collection, as in
        // GetAuditLog.
        var collection = rolesList as ICollection<IAuthorizationRoleDefinition> ?? rolesList.ToList();

        var ax = GetAx();
        ax.AddAuthorizationRoleDefinitionCollection(collection);
        ax.Update();
        return GetData(ax);
    }

    /// <summary>
    /// Grants the class rights.
    /// </summary>
    /// <param name="identityName">Name of the identity.</param>
    /// <param name="identityType">Type of the identity.</param>
    /// <param name="classId">The class id.</param>
    /// <param name="actions">The actions.</param>
    public void GrantClassRights(String identityName, IdentityType identityType, Guid classId, Int64 actions)
    {
        ICachedIdentity identity = GetIdentityFromName(identityName, identityType);
        _authorizationService.GrantClassRights(identity.ID, classId, actions, GetSessionUserID());
        if (identityType.Equals(IdentityType.Group))
        {
            ResolveGroupMembers(identity);
        }
    }

    /// <summary>
    /// Grants the object rights.
    /// </summary>
    /// <param name="identityName">Name of the identity.</param>
    /// <param name="identityType">Type of the identity.</param>
    /// <param name="objectId">The object id.</param>
    /// <param name="actions">The actions.</param>
    public void GrantObjectRights(String identityName, IdentityType identityType, Guid objectId, Int64 actions)
    {
        ICachedIdentity identity = GetIdentityFromName(identityName, identityType);
        _authorizationService.GrantObjectRights(identity.ID, objectId, actions, GetSessionUserID());
        if (identityType.Equals(IdentityType.Group))
        {
            ResolveGroupMembers(identity);
        }
    }

    /// <summary>
    /// Registers the action.
    /// </summary>
    /// <param name="actionData">The action.</param>
    /// <returns>The ID of the action that was registered.</returns>
    public Guid RegisterAction(byte[] actionData)
    {
        var action = ArchiveXLoad<IAuthorizationAction>(actionData);
        return _authorizationService.RegisterAction(action, GetSessionUserID());
    }

    /// <summary>
    /// Registers the class.
    /// </summary>
    /// <param name="classInstance">The class instance.</param>
    /// <returns>The ID of the class that was registered.</returns>
    public Guid RegisterClass(byte[] classInstance)
    {
        var authClass = ArchiveXLoad<IAuthorizationClass>(classInstance);
        return _authorizationService.RegisterClass(authClass, GetSessionUserID());
    }

    /// <summary>
    /// Registers the object.
    /// </summary>
    /// <param name="objectInstance">The object instance.</param>
    /// <returns>The ID of the object that was registered.</returns>
    public Guid RegisterObject(byte[] objectInstance)
    {
        var authObject = ArchiveXLoad<IAuthorizationObject>(objectInstance);
        return _authorizationService.RegisterObject(authObject, GetSessionUserID());
    }

    /// <summary>
    /// Revokes the class rights.
    /// </summary>
    /// <param name="classId">The class id.</param>
    /// <param name="rights">The rights.</param>
    public void RevokeClassRights(Guid classId, Int64 rights)
    {
        _authorizationService.RevokeClassRights(classId, rights, GetSessionUserID());
    }

    /// <summary>
    /// Revokes the class rights.
    /// </summary>
    /// <param name="identityName">Name of the identity.</param>
    /// <param name="identityType">Type of the identity.</param>
    /// <param name="classId">The class id.</param>
    /// <param name="rights">The rights.</param>
    public void RevokeClassRights(String identityName, IdentityType identityType, Guid classId, Int64 rights)
    {
        int id = GetIdentityID(identityName, identityType);
        _authorizationService.RevokeClassRights(id, classId, rights, GetSessionUserID());
    }

    /// <summary>
    /// Revokes the object rights.
    /// </summary>
    /// <param name="objectId">The object id.</param>
    /// <param name="rights">The rights.</param>
    public void RevokeObjectRights(Guid objectId, Int64 rights)
    {
        _authorizationService.RevokeObjectRights(objectId, rights, GetSessionUserID());
    }

    /// <summary>
    /// Revokes the object rights.
    /// </summary>
    /// <param name="identityName">Name of the identity.</param>
    /// <param name="identityType">Type of the identity.</param>
    /// <param name="objectId">The object id.</param>
    /// <param name="rights">The rights.</param>
    public void RevokeObjectRights(String identityName, IdentityType identityType, Guid objectId, Int64 rights)
    {
        int id = GetIdentityID(identityName, identityType);
        _authorizationService.RevokeObjectRights(id, objectId, rights, GetSessionUserID());
    }

    /// <summary>
    /// Updates the action.
    /// </summary>
    /// <param name="actionData">The action.</param>
    public void UpdateAction(byte[] actionData)
    {
        var action = ArchiveXLoad<IAuthorizationAction>(actionData);
        _authorizationService.UpdateAction(action, GetSessionUserID());
    }

    /// <summary>
    /// Updates the class.
    /// </summary>
    /// <param name="classInstance">The class instance.</param>
    public void UpdateClass(byte[] classInstance)
    {
        var authClass = ArchiveXLoad<IAuthorizationClass>(classInstance);
        _authorizationService.UpdateClass(authClass, GetSessionUserID());
    }

    /// <summary>
    /// Updates the object.
    /// </summary>
    /// <param name="objectInstance">The object instance.</param>
    public void UpdateObject(byte[] objectInstance)
    {
        var authObject = ArchiveXLoad<IAuthorizationObject>(objectInstance);
        _authorizationService.UpdateObject(authObject, GetSessionUserID());
    }

    /// <summary>
    /// Enforces the class to stop inheriting explicitly granted ACEs and to use only deny ACEs from parent.
    /// </summary>
    /// <param name="classId">The class id.</param>
    public void BreakClassInheritance(Guid classId)
    {
        _authorizationService.BreakClassInheritance(classId, GetSessionUserID());
    }

    /// <summary>
    /// Enforces the object to stop inheriting explicitly granted ACEs and to use only deny ACEs from parent.
    /// </summary>
    /// <param name="objectId">The object id.</param>
    public void BreakObjectInheritance(Guid objectId)
    {
        _authorizationService.BreakObjectInheritance(objectId, GetSessionUserID());
    }

    /// <summary>
    /// Same as the overload above, with the InheritanceRightOption passed through to the service.
    /// </summary>
    public void BreakObjectInheritance(Guid objectId, InheritanceRightOption option)
    {
        _authorizationService.BreakObjectInheritance(objectId, option, GetSessionUserID());
    }

    /// <summary>
    /// Restores the specified class to once again inherit ACEs not defined for itself.
    /// </summary>
    /// <param name="classId">The class id.</param>
    public void RestoreClassInheritance(Guid classId)
    {
        _authorizationService.RestoreClassInheritance(classId, GetSessionUserID());
    }

    /// <summary>
    /// Restores the specified object to once again inherit ACEs not defined for itself.
    /// </summary>
    /// <param name="objectId">The object id.</param>
    public void RestoreObjectInheritance(Guid objectId)
    {
        _authorizationService.RestoreObjectInheritance(objectId, GetSessionUserID());
    }

    /// <summary>
    /// Same as the overload above, with the InheritanceRightOption passed through to the service.
    /// </summary>
    public void RestoreObjectInheritance(Guid objectId, InheritanceRightOption option)
    {
        _authorizationService.RestoreObjectInheritance(objectId, option, GetSessionUserID());
    }

    /// <summary>
    /// Gets the class rights.
    /// </summary>
    /// <param name="identityName">Name of the identity.</param>
    /// <param name="identityType">Type of the identity.</param>
    /// <param name="classId">The class id.</param>
    /// <returns></returns>
    public Int64 GetClassRights(string identityName, IdentityType identityType, Guid classId)
    {
        int id = GetIdentityID(identityName, identityType);
        return _authorizationService.GetClassRights(id, classId);
    }

    /// <summary>
    /// Gets the current user.
    /// </summary>
    /// <returns>The FQN of the current user</returns>
    public string GetCurrentUser()
    {
        return _sessionManager.CurrentSessionOwner.FQN;
    }

    /// <summary>
    /// Gets the current identity.
    /// </summary>
    /// <returns>The current identity.</returns>
    public Byte[] GetCurrentIdentity()
    {
        // Looks up the session owner as a user by name through the authorization service. It does
        // not use the cached session user ID.
        return (GetIdentity(GetSessionUserName(), IdentityType.User));
    }

    /// <summary>
    /// Gets the specified identity.
    /// </summary>
    /// <param name="id">The Identity ID.</param>
    /// <returns>The specified identity.</returns>
    public Byte[] GetIdentity(Int32 id)
    {
        var item = _authorizationService.GetIdentity(id);
        return ArchiveXSave(item);
    }

    /// <summary>
    /// Gets the specified identity.
    /// </summary>
    /// <param name="name">Name of the identity.</param>
    /// <param name="type">The type.</param>
    /// <returns>The specified identity.</returns>
    public Byte[] GetIdentity(String name, IdentityType type)
    {
        var item = _authorizationService.GetIdentity(name, type);
        return ArchiveXSave(item);
    }

    /// <summary>
    /// Gets the specified identity.
    /// </summary>
    /// <param name="name">The name.</param>
    /// <param name="identitySearchOptions">The identity search options.</param>
    /// <returns>The specified identity.</returns>
    public Byte[] GetIdentity(String name, AuthorizationIdentitySearchOptions identitySearchOptions)
    {
        var item = _authorizationService.GetIdentity(name, identitySearchOptions);
        return ArchiveXSave(item);
    }

    /// <summary>
    /// Gets the object rights.
    /// </summary>
    /// <param name="identityName">Name of the identity.</param>
    /// <param name="identityType">Type of the identity.</param>
    /// <param name="objectId">The object id.</param>
    /// <returns></returns>
    public Int64 GetObjectRights(string identityName, IdentityType identityType, Guid objectId)
    {
        int id = GetIdentityID(identityName, identityType);
        return _authorizationService.GetObjectRights(id, objectId);
    }

    /// <summary>
    /// Gets the objects rights.
    /// </summary>
    /// <param name="identityName">Name of the identity.</param>
    /// <param name="identityType">Type of the identity.</param>
    /// <param name="classId">The class id.</param>
    /// <param name="parentObjectId">The parent object id.</param>
    /// <param name="objectIds">The object ids.</param>
    /// <returns>The Objects Rights</returns>
    public Dictionary<Guid, Int64> GetObjectsRights(string identityName, IdentityType identityType, Guid? classId, Guid? parentObjectId, IEnumerable<Guid> objectIds)
    {
        // Guid.Empty is treated the same as no value, so a client that cannot send null can pass
        // an empty Guid to leave the class filter unset.
        classId = classId == Guid.Empty ? (Guid?)null : classId;
        // The same Empty-to-null rule applies to the parent object filter.
        parentObjectId = parentObjectId == Guid.Empty ? (Guid?)null : parentObjectId;

        // Identity resolution runs after the filters are normalized and throws for unknown or
        // disabled names before the service is queried.
        int id = GetIdentityID(identityName, identityType);
        var dict = _authorizationService.GetObjectsRights(id, classId, parentObjectId, objectIds);

        return dict;
    }

    /// <summary>
    /// Gets the objects rights.
    /// </summary>
    /// <param name="identityName">Name of the identity.</param>
    /// <param name="identityType">Type of the identity.</param>
    /// <param name="objectNameClassIdCollection">The object name class id collection.</param>
    /// <param name="includeClassObjects">if set to <c>true</c> [include class objects].</param>
    /// <returns>The Objects Rights</returns>
    public IEnumerable<IAuthorizationObjectInfo> GetObjectsRights(string identityName, IdentityType identityType, IEnumerable<IAuthorizationObjectInfo> objectNameClassIdCollection, bool includeClassObjects)
    {
        int id = GetIdentityID(identityName, identityType);
        var retVal = _authorizationService.GetObjectsRights(id, objectNameClassIdCollection, includeClassObjects);
        return retVal;
    }

    /// <summary>
    /// Determines whether the specified identity is authorized for class.
    /// </summary>
    /// <param name="identityName">Name of the identity.</param>
    /// <param name="identityType">Type of the identity.</param>
    /// <param name="classId">The class id.</param>
    /// <param name="rights">The rights.</param>
    /// <returns>True/False</returns>
    public bool IsAuthorizedForClass(string identityName, IdentityType identityType, Guid classId, Int64 rights)
    {
        int id = GetIdentityID(identityName, identityType);
        return _authorizationService.IsAuthorizedForClass(id, classId, rights);
    }

    /// <summary>
    /// Determines whether the specified identity is authorized for object.
    /// </summary>
    /// <param name="identityName">Name of the identity.</param>
    /// <param name="identityType">Type of the identity.</param>
    /// <param name="objectId">The object id.</param>
    /// <param name="rights">The rights.</param>
    /// <returns>True/False</returns>
    public bool IsAuthorizedForObject(string identityName, IdentityType identityType, Guid objectId, Int64 rights)
    {
        int id = GetIdentityID(identityName, identityType);
        return _authorizationService.IsAuthorizedForObject(id, objectId, rights);
    }
}
}
