using SourceCode.Data;
using SourceCode.Dependancy;
using SourceCode.Dependancy.Interfaces;
using SourceCode.Hosting.Server.Interfaces;
using SourceCode.Logging;
using SourceCode.Serialization;
using SourceCode.SmartObjects.Authoring;
using SourceCode.SmartObjects.Configuration;
using SourceCode.SmartObjects.Interfaces;
using SourceCode.SmartObjects.Runtime.Extensions;
using SourceCode.SmartObjects.Runtime.Properties;
using SourceCode.SmartObjects.Runtime.SmartBox.DataAccess;
using SourceCode.SmartObjects.ServiceBroker;
using SourceCode.SmartObjects.ServiceBrokerStore;
using SourceCode.SmartObjects.ServiceBrokerStore.Extensions;
using SourceCode.SmartObjects.ServiceBrokerStore.Tools;
using SourceCode.SmartObjects.Services.SmartBox.Management;
using SourceCode.Text.RegularExpressions;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;

namespace SourceCode.SmartObjects.Runtime
{
  /// <summary>
  /// Hostable server whose public methods are called through the hosting layer; besides hosting, it
  /// answers object verification (Verify) and reports a licensed object count (GetUserObjectCount,
  /// ObjectType).
  /// </summary>
  public class SmartObjectManagementServer : IHostableServer, IHostableServerBase, IHostableType, IVerifyObject, IProvideObjectCount
  {
    /// <summary>
    /// Returned by RequiresAuthenticaton; nothing in this class sets it to false.
    /// </summary>
    private bool _authRequired = true;
    /// <summary>
    /// Call-depth counter read and decremented by FinilizeMethod; when the decremented value is
    /// exactly zero the cached factory, broker and store are released.
    /// </summary>
    private int _initMethodDepth;
    /// <summary>
    /// Static, so GenerateSmartObjects runs one generation at a time across every instance in the
    /// process, not just per instance.
    /// </summary>
    private static readonly object _generateLock = new object();
    /// <summary>
    /// Service element keys read from extend-object property metadata when
    /// ValidateProtectedAssociationPropertiesChanged compares Number and Decimal properties.
    /// </summary>
    private const string ServiceProperty_Metadata_ConstantSize = "constantsize";
    private const string ServiceProperty_Metadata_MaxSize = "maxsize";
    private const string ServiceProperty_Metadata_DecimalPlaces = "decimalplaces";
    /// <summary>
    /// Built on first use by GetServiceBroker and cleared by FinilizeMethod or Unload.
    /// </summary>
    private Broker _broker;
    /// <summary>
    /// Static database settings shared by all instances; set once by Init or overwritten by the
    /// injecting constructor.
    /// </summary>
    private static DacSettings _dacSettings;
    private static IDependancyService _dependancyService;
    /// <summary>
    /// Used as the command timeout, in whole seconds, for the transaction that deletes a
    /// SmartObject; Init sets it from configuration or to 20 minutes.
    /// </summary>
    private static TimeSpan _deploymentTimeout;
    private Events _designEvents;
    /// <summary>
    /// Built on first use by GetRuntimeObjectFactory and disposed by FinilizeMethod.
    /// </summary>
    private SmartObjectFactory _factory;
    /// <summary>
    /// Name, file version and last write time of this assembly, computed once and reused for every
    /// start-up log entry.
    /// </summary>
    private static string[] _assemblyInfoParameters;
    /// <summary>
    /// Static guard so the configuration block in Init runs once per process; it is set only after
    /// that whole block succeeds.
    /// </summary>
    private static bool _gotConfiguration;
    /// <summary>
    /// Key size in bits that goes with _XMLKeyPair; both come from RegisterRSAKeyPair and are
    /// handed to the broker and store for service instance configuration.
    /// </summary>
    private int _KeySize;
    private static Logger _logger;
    private bool _runningInSession;
    /// <summary>
    /// Security context used to revert the session user and to resolve the calling user's name.
    /// </summary>
    private ISecurityManager _securityManager;
    private IServerMarshaling _serverMarshalling;
    private IServiceMarshalling _serviceMarshalling;
    /// <summary>
    /// Load-balancing manager used to broadcast cache and configuration changes to other nodes;
    /// RefreshSection and UpdateBrokerLogging check it for null before broadcasting.
    /// </summary>
    private ILoadBalancedServerManager _nlbManager;
    /// <summary>
    /// Explicit session cookie from RegisterSession; the SessionID property falls back to the
    /// session manager when this is empty.
    /// </summary>
    private string _sessionID;
    /// <summary>
    /// Dependency class ids for SmartObjects, service instances and service types; Init refuses to
    /// finish configuration if any of them is Guid.Empty.
    /// </summary>
    private static Guid _soDependancyClassID;
    private static Guid _soServicesDependancyClassID;
    private static Guid _soServicesTypeDependancyClassID;
    /// <summary>
    /// Store instance built on first use by GetServiceBrokerStore; FinilizeMethod and Unload clear
    /// it so the next call builds a new one.
    /// </summary>
    private Store _store;
    /// <summary>
    /// XML form of the RSA key pair from RegisterRSAKeyPair; GetRSAPublicKey exports only its
    /// public half.
    /// </summary>
    private string _XMLKeyPair;
    private const string CAT_DATATYPE = "SmartObject";
    /// <summary>
    /// Category system id; the category server calls in this class pass the literal 1, matching
    /// this value.
    /// </summary>
    private const int CAT_SYSTEMID = 1;
    private const string CATSERVER_TYPE = "SourceCode.Categories.Runtime.CategoryServer";
    private const string SERVER_NAME = "SmartObject Runtime.Management";
    private const string SERVICETYPE = "servicetype";
    private const string SMARTOBJECT = "smartobject";
    private const string TYPE = "SourceCode.SmartObjects.Runtime.SmartObjectManagementServer";
    /// <summary>
    /// Row-security manager built once per instance by RowSecurityManager; FinilizeMethod does not
    /// reset it.
    /// </summary>
    private DataAccessManager _rowSecurityManager;

    protected bool RunningInSession
    {
      get
      {
        return this._runningInSession;
      }
      set
      {
        this._runningInSession = value;
      }
    }

    protected ISecurityManager SecurityManager
    {
      get
      {
        return this._securityManager;
      }
      set
      {
        this._securityManager = value;
      }
    }

    /// <summary>
    /// Session cookie used for every marshalled call, for the store and broker, and for user
    /// lookups.
    /// </summary>
    internal string SessionID
    {
      get
      {
        // With no registered cookie, reads the current session cookie from the server marshalling
        // context; the result is null when marshalling or its session context is absent.
        if (string.IsNullOrEmpty(this._sessionID))
          return this._serverMarshalling?.GetSessionManagerContext()?.CurrentSessionCookie;
        return this._sessionID;
      }
      set
      {
        this._sessionID = value;
      }
    }

    /// <summary>
    /// Lazily built row-security manager backing every SB_ policy and row-access member.
    /// </summary>
    internal DataAccessManager RowSecurityManager
    {
      get
      {
        // Built with no data access store, the service marshalling and the store current at that
        // moment as its SmartObject provider; later store rebuilds do not rebuild this manager.
        if (this._rowSecurityManager == null)
          this._rowSecurityManager = new DataAccessManager((IDataAccessStore) null, this._serviceMarshalling, (SourceCode.SmartObjects.ServiceBrokerStore.ISmartObjectProvider) this.GetServiceBrokerStore());
        return this._rowSecurityManager;
      }
    }

    /// <summary>
    /// Reports whether the given service instance already holds a service object of that name;
    /// ExtendSmartObject uses it to choose between an update and a create request.
    /// </summary>
    public bool CheckServiceObject(Guid serviceInstanceGuid, string serviceObjectName)
    {
      string methodName = string.Format("CheckServiceObject([{0}], [{1}])", (object) serviceInstanceGuid, (object) serviceObjectName);
      this.InitializeMethod(methodName);
      try
      {
        return this.GetServiceBrokerStore().CheckServicesInstanceForObject(serviceInstanceGuid, serviceObjectName);
      }
      catch (Exception ex)
      {
        throw SmartObjectManagementServer.LogException(ex, methodName);
      }
      finally
      {
        this.FinilizeMethod(methodName);
      }
    }

    /// <summary>
    /// Deletes every version of the SmartObject with this guid; the version -1 passed on marks all
    /// versions, which DeleteBaseServiceObject receives as allVersions true.
    /// </summary>
    public string DeleteSmartObject(Guid soGuid, bool ignoreDependacyException)
    {
      string methodName = "DeleteSmartObject( " + soGuid.ToString() + " , " + ignoreDependacyException.ToString() + " )";
      // Returns an empty string on success or XML listing dependants when ignoreDependacyException
      // is false and dependants exist.
      string str = this.DeleteSmartObject(string.Empty, soGuid, -1L, ignoreDependacyException, methodName);
      // Clears the local cache and broadcasts even when the result is a dependency report and
      // nothing was deleted.
      this.BroadCastClearCache();
      return str;
    }

    public string DeleteSmartObject(string systemName, bool ignoreDependacyException)
    {
      string methodName = "DeleteSmartObject( " + systemName + " , " + ignoreDependacyException.ToString() + " )";
      string str = this.DeleteSmartObject(systemName, Guid.Empty, -1L, ignoreDependacyException, methodName);
      this.BroadCastClearCache();
      return str;
    }

    /// <summary>
    /// Internal delete used while generating: always ignores dependencies and does not broadcast,
    /// because GenerateSmartObjects clears caches once after its own commit.
    /// </summary>
    private string DeleteSmartObject(string systemName)
    {
      return this.DeleteSmartObject(systemName, Guid.Empty, -1L, true, "DeleteSmartObject( " + systemName + " , " + true.ToString() + " )");
    }

    /// <summary>
    /// Version-specific delete; a version other than -1 makes DeleteBaseServiceObject remove only
    /// the extend object's own version.
    /// </summary>
    public string DeleteSmartObject(Guid soGuid, long version, bool ignoreDependacyException)
    {
      string methodName = "DeleteSmartObject( " + soGuid.ToString() + " , " + version.ToString() + " , " + ignoreDependacyException.ToString() + " )";
      string str = this.DeleteSmartObject(string.Empty, soGuid, version, ignoreDependacyException, methodName);
      this.BroadCastClearCache();
      return str;
    }

    public string DeleteSmartObject(string systemName, long version, bool ignoreDependacyException)
    {
      string methodName = "DeleteSmartObject( " + systemName + " , " + version.ToString() + " , " + ignoreDependacyException.ToString() + " )";
      string str = this.DeleteSmartObject(systemName, Guid.Empty, version, ignoreDependacyException, methodName);
      this.BroadCastClearCache();
      return str;
    }

    /// <summary>
    /// Parses the extend-object XML and sends it through the private ExtendService, which calls the
    /// broker and then refreshes the service instance.
    /// </summary>
    public string ExtendService(string extendObjectXml)
    {
      return this.ExtendService(ExtendObject.Create(extendObjectXml));
    }

    /// <summary>
    /// Generates for every service object of the instance and discards the count of affected
    /// SmartObjects.
    /// </summary>
    public void GenerateSmartObjects(Guid serviceInstanceGuid, bool createNew, bool updateExisting, bool deleteRemoved)
    {
      this.GenerateSmartObjects(serviceInstanceGuid, createNew, updateExisting, deleteRemoved, (string[]) null);
    }

    /// <summary>
    /// Creates, updates and optionally deletes SmartObjects generated from a service instance's
    /// service objects, all in one transaction, and returns how many distinct SmartObject names
    /// were touched.
    /// </summary>
    public int GenerateSmartObjects(
      Guid serviceInstanceGuid,
      bool createNew,
      bool updateExisting,
      bool deleteRemoved,
      string[] selectedServiceObjects)
    {
      string methodName = "GenerateSmartObjects(Guid serviceInstanceGuid, bool createNew, bool updateExisting, bool deleteRemoved)";
      this.InitializeMethod(methodName);
      // Names of deployed, association-updated or deleted SmartObjects; its Count is the return
      // value, so an object touched twice counts once.
      HashSet<string> affectedSmartObjects = new HashSet<string>();
      // An empty selection means every service object of the instance; every later filter tests
      // Length == 0 first.
      if (selectedServiceObjects == null)
        selectedServiceObjects = new string[0];
      // The lock wraps the try, so FinilizeMethod also runs while the lock is still held.
      lock (SmartObjectManagementServer._generateLock)
      {
        try
        {
          // One transaction covers deployment, associations, deletions and category cleanup; an
          // exception before t.Commit leaves the transaction uncommitted.
          using (Dac dac = SmartObjectManagementServer._dacSettings.Create())
          {
            dac.ExecuteInTransaction(AmbientTransactionOption.Default, (Action<IReliableDbTransaction>) (t =>
            {
              SourceCode.SmartObjects.ServiceBrokerStore.Model.ServiceInstance serviceInstance = (SourceCode.SmartObjects.ServiceBrokerStore.Model.ServiceInstance) this.GetServiceBrokerStore().GetServiceInstanceWithObjects(serviceInstanceGuid);
              // Replaces a null service object list with an empty one so the loops and Any calls
              // below never see null.
              serviceInstance.ServiceObjects = SourceCode.SmartObjects.ServiceBrokerStore.Extensions.EnumerableExtensions.EmptyIfNull<SourceCode.SmartObjects.ServiceBrokerStore.Model.ServiceObject>((IEnumerable<SourceCode.SmartObjects.ServiceBrokerStore.Model.ServiceObject>) serviceInstance.ServiceObjects);
              SourceCode.SmartObjects.ServiceBrokerStore.IServiceType serviceType = this.GetServiceBrokerStore().GetServiceType(serviceInstance.ServiceTypeGuid);
              // SmartObjects already generated from this instance; they are matched to service
              // objects by base service object name and are the candidates for deleteRemoved.
              IEnumerable<SourceCode.SmartObjects.ServiceBrokerStore.Model.SmartObject> generatedSmartObjects = this.GetServiceBrokerStore().GetGeneratedSmartObjects(serviceInstanceGuid);
              // Root category is the service type display name joined with the instance display
              // name; on Windows, type "TypeA" and instance "Inst1" give "TypeA\Inst1".
              string rootCategoryPath = Path.Combine(serviceType.DisplayName, serviceInstance.DisplayName);
              SmartObjectDefinitionsPublish definitionsPublish = new SmartObjectDefinitionsPublish();
              HashSet<string> categoriesToCheck = new HashSet<string>();
              // Loaded lazily, once per generation, only when a service object has no generated
              // SmartObject yet.
              Dictionary<Guid, string> objectGuidsByNames = (Dictionary<Guid, string>) null;
              using (IEnumerator<SourceCode.SmartObjects.ServiceBrokerStore.Model.ServiceObject> enumerator = serviceInstance.ServiceObjects.GetEnumerator())
              {
                while (enumerator.MoveNext())
                {
                  SourceCode.SmartObjects.ServiceBrokerStore.Model.ServiceObject serviceObject = enumerator.Current;
                  // Skips service objects outside a non-empty selection.
                  if (selectedServiceObjects.Length == 0 || selectedServiceObjects.Contains<string>(serviceObject.Name))
                  {
                    SourceCode.SmartObjects.ServiceBrokerStore.Model.SmartObject newSo;
                    try
                    {
                      // A service object whose SmartObject model cannot be built is skipped
                      // without logging, and generation continues with the next one.
                      newSo = serviceObject.Create(serviceInstance.Name, serviceInstance.ServiceType);
                    }
                    catch
                    {
                      continue;
                    }
                    // Finds the previously generated SmartObject whose service keys name this
                    // service object as its base.
                    SourceCode.SmartObjects.ServiceBrokerStore.Model.SmartObject smartObject = generatedSmartObjects.FirstOrDefault<SourceCode.SmartObjects.ServiceBrokerStore.Model.SmartObject>((Func<SourceCode.SmartObjects.ServiceBrokerStore.Model.SmartObject, bool>) (i => i.ServiceKeys.ContainsBaseServiceObject(serviceObject.Name)));
                    bool unchanged = false;
                    if (smartObject == null)
                    {
                      // Lookup of existing SmartObjects bound to the selected service object
                      // names; with an empty selection it is still fetched but the check below is
                      // skipped.
                      if (objectGuidsByNames == null)
                        objectGuidsByNames = this.GetServiceBrokerStore().GetSmartObjectGuidsByServiceObjectNames(serviceInstanceGuid, selectedServiceObjects);
                      // With an explicit selection, a service object already bound to some
                      // SmartObject that is not in the generated set is left alone instead of
                      // producing a second SmartObject.
                      if (selectedServiceObjects.Length != 0 && objectGuidsByNames.Any<KeyValuePair<Guid, string>>((Func<KeyValuePair<Guid, string>, bool>) (x => x.Value == serviceObject.Name)))
                        continue;
                      // System name is "{instance}_{object}" passed through FormatToSystemName.
                      string systemName = string.Format("{0}_{1}", (object) serviceInstance.Name, (object) serviceObject.Name).FormatToSystemName();
                      int suffix = 1;
                      // Suffixes accumulate rather than replace: if "Inst_Obj" is taken it tries
                      // "Inst_Obj_1", and if that is taken too it tries "Inst_Obj_1_2", because
                      // each loop appends to the previous candidate.
                      while (!this.GetServiceBrokerStore().IsSystemNameUnique(systemName, StoreObjectType.SmartObject))
                      {
                        systemName = string.Format("{0}_{1}", (object) systemName, (object) suffix);
                        ++suffix;
                      }
                      newSo.Name = systemName;
                    }
                    else
                    {
                      // Keeping name, guid and version makes the publish below update the existing
                      // SmartObject instead of creating a new one.
                      newSo.Name = smartObject.Name;
                      newSo.Guid = smartObject.Guid;
                      newSo.Version = smartObject.Version;
                      // Carries over a stored "deploymentcategory" service key; the result is
                      // compared with a freshly constructed ServiceKey so that only a key that
                      // differs from that default is copied.
                      SourceCode.SmartObjects.ServiceBrokerStore.Model.ServiceKey serviceKey = smartObject.ServiceKeys.FirstOrDefault<SourceCode.SmartObjects.ServiceBrokerStore.Model.ServiceKey>((Func<SourceCode.SmartObjects.ServiceBrokerStore.Model.ServiceKey, bool>) (i => i.Name == "deploymentcategory"));
                      if (!serviceKey.Equals((object) new SourceCode.SmartObjects.ServiceBrokerStore.Model.ServiceKey()))
                        newSo.AddServiceKey(serviceKey);
                      // Keeps the existing SmartObject's type flags so the equality check and the
                      // republish don't drop them.
                      newSo.ReplaceTypes(smartObject.Types);
                      // True when regeneration would produce exactly the stored model; unchanged
                      // objects are never republished.
                      unchanged = smartObject.Equals(newSo);
                    }
                    // Service folders nest under the root category; an object in folder "F1\F2"
                    // lands in "TypeA\Inst1\F1\F2".
                    string folderPath = serviceInstance.ServiceFolder.Folders.GetFolderFullDisplayName(serviceObject.Name);
                    string categoryPath = string.IsNullOrEmpty(folderPath) ? rootCategoryPath : string.Format("{0}\\{1}", (object) rootCategoryPath, (object) folderPath);
                    // Remembers the old category of a SmartObject whose category changed so
                    // DeleteEmptyCategories can remove it if it ends up empty.
                    if (!string.IsNullOrEmpty(smartObject?.CategoryPath) && smartObject.CategoryPath != categoryPath)
                      categoriesToCheck.Add(smartObject.CategoryPath);
                    // New objects are deployed only when createNew is set.
                    if (smartObject == null)
                    {
                      if (!createNew)
                        continue;
                    }
                    else if (unchanged || !updateExisting)
                    {
                      if (smartObject.CategoryPath != categoryPath)
                        this.RegisterCategory(newSo.Guid, newSo.DisplayName, categoryPath);
                      continue;
                    }
                    // Built from the model's XML so the publish goes through the same definition
                    // path as user publishes; the deployment category makes DeploySmartObject
                    // register it.
                    SmartObjectDefinition smartObjectDefinition = SmartObjectDefinition.Create(newSo.ToXml());
                    smartObjectDefinition.DeploymentCategory = categoryPath;
                    definitionsPublish.SmartObjects.Add(smartObjectDefinition);
                    affectedSmartObjects.Add(smartObjectDefinition.Name);
                  }
                }
              }
              // Deploys the whole batch at once; DeploySmartObjects runs its checks and raises its
              // event even when the batch is empty.
              this.DeploySmartObjects(definitionsPublish);
              // Associations are processed after deployment so both ends exist, whether they were
              // deployed now or were already stored.
              foreach (SourceCode.SmartObjects.ServiceBrokerStore.Model.ServiceObject associatedServiceObject in serviceInstance.ServiceObjects.Where<SourceCode.SmartObjects.ServiceBrokerStore.Model.ServiceObject>((Func<SourceCode.SmartObjects.ServiceBrokerStore.Model.ServiceObject, bool>) (i => i.Associations != null && i.Associations.Any<SourceCode.SmartObjects.ServiceBrokerStore.Model.ServiceObjectAssociation>())))
              {
                if (selectedServiceObjects.Length == 0 || selectedServiceObjects.Contains<string>(associatedServiceObject.Name))
                {
                  // Resolves the owner's definition from the batch or the generated set; owners
                  // that resolve to nothing get no associations.
                  SmartObjectDefinition ownerDefinition = generatedSmartObjects.GetSmartObjectDefinition(definitionsPublish, serviceInstanceGuid, associatedServiceObject.Name);
                  if (ownerDefinition != null)
                  {
                    foreach (SourceCode.SmartObjects.ServiceBrokerStore.Model.ServiceObjectAssociation serviceObjectAssociation in associatedServiceObject.Associations)
                    {
                      SmartObjectDefinition smartObjectDefinition = generatedSmartObjects.GetSmartObjectDefinition(definitionsPublish, serviceInstanceGuid, serviceObjectAssociation.AssociatedServiceObjectName);
                      if (smartObjectDefinition != null)
                      {
                        AssociationDefinition associationDefinition = AssociationDefinition.Create(serviceObjectAssociation);
                        associationDefinition.Guid = smartObjectDefinition.Guid;
                        associationDefinition.SmartObjectName = smartObjectDefinition.Name;
                        ownerDefinition.Associations.Add(associationDefinition);
                        // Deployed once per association, each time with the owner's list as
                        // accumulated so far.
                        this.DeployAssociation(ownerDefinition);
                        affectedSmartObjects.Add(ownerDefinition.Name);
                      }
                    }
                  }
                }
              }
              // Removes generated SmartObjects whose service object no longer exists on the
              // instance, within the same selection.
              if (deleteRemoved)
              {
                foreach (SourceCode.SmartObjects.ServiceBrokerStore.Model.SmartObject target in (IEnumerable<SourceCode.SmartObjects.ServiceBrokerStore.Model.SmartObject>) generatedSmartObjects)
                {
                  // The "serviceobject" key records which service object a generated SmartObject
                  // came from.
                  SourceCode.SmartObjects.ServiceBrokerStore.Model.ServiceKey serviceKey = target.ServiceKeys.GetServiceKey("serviceobject");
                  string deleteServiceObjectName = serviceKey.Value;
                  if (selectedServiceObjects.Length == 0 || selectedServiceObjects.Contains<string>(deleteServiceObjectName))
                  {
                    if (!serviceInstance.ServiceObjects.Any<SourceCode.SmartObjects.ServiceBrokerStore.Model.ServiceObject>((Func<SourceCode.SmartObjects.ServiceBrokerStore.Model.ServiceObject, bool>) (i => i.Name == deleteServiceObjectName)))
                    {
                      // Its category is queued for the emptiness check, since the deletion may
                      // leave it with no objects.
                      categoriesToCheck.Add(target.CategoryPath);
                      this.DeleteSmartObject(target.Name);
                      affectedSmartObjects.Add(target.Name);
                    }
                  }
                }
              }
              // Runs after all moves and deletions so it sees their final effect on each category.
              this.DeleteEmptyCategories((IEnumerable<string>) categoriesToCheck);
              t.Commit();
              // Cache clearing and broadcasting happen only after the commit succeeded.
              this.BroadCastClearCache();
            }));
          }
          return affectedSmartObjects.Count;
        }
        catch (Exception ex)
        {
          throw SmartObjectManagementServer.LogException(ex, methodName);
        }
        finally
        {
          this.FinilizeMethod(methodName);
        }
      }
    }

    /// <summary>
    /// Serializes the folder structure of a service instance to XML.
    /// </summary>
    public string GetServiceFolders(Guid serviceInstanceGuid)
    {
      string methodName = "GetServiceFolders( " + serviceInstanceGuid.ToString() + " )";
      this.InitializeMethod(methodName);
      try
      {
        return this.GetServiceBrokerStore().GetServiceFolders(serviceInstanceGuid).ToXml();
      }
      catch (Exception ex)
      {
        throw SmartObjectManagementServer.LogException(ex, methodName);
      }
      finally
      {
        this.FinilizeMethod(methodName);
      }
    }

    /// <summary>
    /// Returns the instance's extender XML for the named service object, or null when the store
    /// returns nothing.
    /// </summary>
    public string GetServiceInstanceForExtend(Guid serviceInstanceGuid, string serviceObjectName)
    {
      string methodName = string.Format("GetServiceInstanceForExtend(Guid serviceInstanceGuid [{0}], string serviceObjectName [{1}])", (object) serviceInstanceGuid, (object) serviceObjectName);
      this.InitializeMethod(methodName);
      try
      {
        return this.GetServiceBrokerStore().GetServicesInstanceExtender(serviceInstanceGuid, serviceObjectName)?.ToXml();
      }
      catch (Exception ex)
      {
        throw SmartObjectManagementServer.LogException(ex, methodName);
      }
      finally
      {
        this.FinilizeMethod(methodName);
      }
    }

    public string GetServiceInstanceServiceObject(Guid serviceInstanceGuid)
    {
      string methodName = "GetServiceInstanceServiceObject( " + serviceInstanceGuid.ToString() + " )";
      this.InitializeMethod(methodName);
      try
      {
        return ((IEnumerable<SourceCode.SmartObjects.ServiceBrokerStore.Model.ServiceObject>) this.GetServiceBrokerStore().GetServiceInstanceServiceObjects(serviceInstanceGuid)).ToXml();
      }
      catch (Exception ex)
      {
        throw SmartObjectManagementServer.LogException(ex, methodName);
      }
      finally
      {
        this.FinilizeMethod(methodName);
      }
    }

    public string GetServiceInstanceServiceObject(Guid serviceInstanceGuid, string serviceObjectName)
    {
      string methodName = "GetServiceInstanceServiceObject( " + serviceInstanceGuid.ToString() + " , " + serviceObjectName + " )";
      this.InitializeMethod(methodName);
      try
      {
        return this.GetServiceBrokerStore().GetServiceInstanceServiceObject(serviceInstanceGuid, serviceObjectName).ToXml();
      }
      catch (Exception ex)
      {
        throw SmartObjectManagementServer.LogException(ex, methodName);
      }
      finally
      {
        this.FinilizeMethod(methodName);
      }
    }

    /// <summary>
    /// onDemand selects the compact listing; both return null when the store does.
    /// </summary>
    public string GetServices(bool onDemand)
    {
      string methodName = "GetServices( " + onDemand.ToString() + " )";
      this.InitializeMethod(methodName);
      try
      {
        return !onDemand ? (this.GetServiceBrokerStore().GetServices()?.ToXml("services")) : (this.GetServiceBrokerStore().GetServicesCompact()?.ToXml("services"));
      }
      catch (Exception ex)
      {
        throw SmartObjectManagementServer.LogException(ex, methodName);
      }
      finally
      {
        this.FinilizeMethod(methodName);
      }
    }

    /// <summary>
    /// Maps level "full" to the full listing and "serviceinstance" to the compact one;
    /// "serviceobject" uses the object-level compact listing and any other value throws.
    /// </summary>
    public string GetServices(string levelName)
    {
      string methodName = "GetServices( " + levelName + " )";
      this.InitializeMethod(methodName);
      try
      {
        if (levelName == "full")
          return this.GetServices(false);
        if (levelName == "serviceinstance")
          return this.GetServices(true);
        if (levelName == "serviceobject")
          return this.GetServiceBrokerStore().GetServicesCompactForObjects()?.ToXml("services");
        throw new Exception("Invalid Service level enum!");
      }
      catch (Exception ex)
      {
        throw SmartObjectManagementServer.LogException(ex, methodName);
      }
      finally
      {
        this.FinilizeMethod(methodName);
      }
    }

    public string GetServices(Guid[] guids)
    {
      string methodName = "GetServices(Guid[] guids)";
      this.InitializeMethod(methodName);
      try
      {
        return this.GetServiceBrokerStore().GetServices(guids)?.ToXml("services");
      }
      catch (Exception ex)
      {
        throw SmartObjectManagementServer.LogException(ex, methodName);
      }
      finally
      {
        this.FinilizeMethod(methodName);
      }
    }

    /// <summary>
    /// Returns the definition XML straight from the store; the overloads differ only in lookup key,
    /// version and whether inconsistencies throw.
    /// </summary>
    public string GetSmartObjectDefinition(string systemName)
    {
      string methodName = "GetSmartObjectDefinition( " + systemName + " )";
      this.InitializeMethod(methodName);
      try
      {
        return this.GetServiceBrokerStore().GetSmartObject(systemName);
      }
      catch (Exception ex)
      {
        throw SmartObjectManagementServer.LogException(ex, methodName);
      }
      finally
      {
        this.FinilizeMethod(methodName);
      }
    }

    public string GetSmartObjectDefinition(Guid soGuid)
    {
      string methodName = "GetSmartObjectDefinition( " + soGuid.ToString() + " )";
      this.InitializeMethod(methodName);
      try
      {
        return this.GetServiceBrokerStore().GetSmartObject(soGuid);
      }
      catch (Exception ex)
      {
        throw SmartObjectManagementServer.LogException(ex, methodName);
      }
      finally
      {
        this.FinilizeMethod(methodName);
      }
    }

    public string GetSmartObjectDefinition(string systemName, long version)
    {
      string methodName = "GetSmartObjectDefinition( " + systemName + " , " + version.ToString() + " )";
      this.InitializeMethod(methodName);
      try
      {
        return this.GetServiceBrokerStore().GetSmartObject(systemName, version);
      }
      catch (Exception ex)
      {
        throw SmartObjectManagementServer.LogException(ex, methodName);
      }
      finally
      {
        this.FinilizeMethod(methodName);
      }
    }

    public string GetSmartObjectDefinition(Guid soGuid, long version)
    {
      string methodName = "GetSmartObjectDefinition( " + soGuid.ToString() + " , " + version.ToString() + " )";
      this.InitializeMethod(methodName);
      try
      {
        return this.GetServiceBrokerStore().GetSmartObject(soGuid, version);
      }
      catch (Exception ex)
      {
        throw SmartObjectManagementServer.LogException(ex, methodName);
      }
      finally
      {
        this.FinilizeMethod(methodName);
      }
    }

    public string GetSmartObjectDefinition(string systemName, bool throwInconsistentException)
    {
      string methodName = "GetSmartObjectDefinition( " + systemName + " , " + throwInconsistentException.ToString() + " )";
      this.InitializeMethod(methodName);
      try
      {
        return this.GetServiceBrokerStore().GetSmartObjectDefinition(systemName, throwInconsistentException);
      }
      catch (Exception ex)
      {
        throw SmartObjectManagementServer.LogException(ex, methodName);
      }
      finally
      {
        this.FinilizeMethod(methodName);
      }
    }

    public string GetSmartObjectDefinition(Guid soGuid, bool throwInconsistentException)
    {
      string methodName = "GetSmartObjectDefinition( " + soGuid.ToString() + " , " + throwInconsistentException.ToString() + " )";
      this.InitializeMethod(methodName);
      try
      {
        return this.GetServiceBrokerStore().GetSmartObjectDefinition(soGuid, throwInconsistentException);
      }
      catch (Exception ex)
      {
        throw SmartObjectManagementServer.LogException(ex, methodName);
      }
      finally
      {
        this.FinilizeMethod(methodName);
      }
    }

    public string GetSmartObjectDefinition(
      string systemName,
      long version,
      bool throwInconsistentException)
    {
      string methodName = "GetSmartObjectDefinition( " + systemName + " , " + version.ToString() + " , " + throwInconsistentException.ToString() + " )";
      this.InitializeMethod(methodName);
      try
      {
        return this.GetServiceBrokerStore().GetSmartObjectDefinition(systemName, version, throwInconsistentException);
      }
      catch (Exception ex)
      {
        throw SmartObjectManagementServer.LogException(ex, methodName);
      }
      finally
      {
        this.FinilizeMethod(methodName);
      }
    }

    public string GetSmartObjectDefinition(
      Guid soGuid,
      long version,
      bool throwInconsistentException)
    {
      // Same lookup as the other overloads, with the arguments formatted into the log label.
      string methodName = string.Format("GetSmartObjectDefinition([{0}], [{1}], [{2}]))", (object) soGuid, (object) version, (object) throwInconsistentException);
      this.InitializeMethod(methodName);
      try
      {
        return this.GetServiceBrokerStore().GetSmartObjectDefinition(soGuid, version, throwInconsistentException);
      }
      catch (Exception ex)
      {
        throw SmartObjectManagementServer.LogException(ex, methodName);
      }
      finally
      {
        this.FinilizeMethod(methodName);
      }
    }

    /// <summary>
    /// Returns all definitions; ignoreSmartObjectErrors is passed straight to the store.
    /// </summary>
    public string GetSmartObjectDefinitions(bool ignoreSmartObjectErrors)
    {
      string methodName = "GetSmartObjectDefinitions( " + ignoreSmartObjectErrors.ToString() + " )";
      this.InitializeMethod(methodName);
      try
      {
        return this.GetServiceBrokerStore().GetSmartObjectDefinitions(ignoreSmartObjectErrors);
      }
      catch (Exception ex)
      {
        throw SmartObjectManagementServer.LogException(ex, methodName);
      }
      finally
      {
        this.FinilizeMethod(methodName);
      }
    }

    public string GetSmartObjectDefinitions(
      Guid[] smartObjectGuids,
      bool ignoreSmartObjectErrors)
    {
      string methodName = "GetSmartObjectDefinitions( Guid[] smartObjectGuids , " + ignoreSmartObjectErrors.ToString() + " )";
      this.InitializeMethod(methodName);
      try
      {
        return this.GetServiceBrokerStore().GetSmartObjectDefinitions(smartObjectGuids, ignoreSmartObjectErrors);
      }
      catch (Exception ex)
      {
        throw SmartObjectManagementServer.LogException(ex, methodName);
      }
      finally
      {
        this.FinilizeMethod(methodName);
      }
    }

    public string GetSmartObjectDefinitions(
      SearchProperty searchProperty,
      Wildcard searchValue,
      bool ignoreSmartObjectErrors)
    {
      string methodName = "GetSmartObjectDefinitions(SearchProperty searchProperty, Wildcard searchValue, bool ignoreSmartObjectErrors)";
      this.InitializeMethod(methodName);
      try
      {
        return this.GetServiceBrokerStore().GetSmartObjectDefinitions(searchProperty, searchValue, ignoreSmartObjectErrors);
      }
      catch (Exception ex)
      {
        throw SmartObjectManagementServer.LogException(ex, methodName);
      }
      finally
      {
        this.FinilizeMethod(methodName);
      }
    }

    /// <summary>
    /// Uniqueness of a service instance system name, as decided by the store.
    /// </summary>
    public bool IsSystemNameUniqueServiceInstance(string SystemName)
    {
      string methodName = "IsSystemNameUniqueServiceInstance( " + SystemName + " )";
      this.InitializeMethod(methodName);
      try
      {
        return this.GetServiceBrokerStore().IsSystemNameUnique(SystemName, StoreObjectType.ServiceInstance);
      }
      catch (Exception ex)
      {
        throw SmartObjectManagementServer.LogException(ex, methodName);
      }
      finally
      {
        this.FinilizeMethod(methodName);
      }
    }

    public bool IsSystemNameUniqueSmartObject(string SystemName)
    {
      string methodName = "IsSystemNameUniqueSmartObject( " + SystemName + " )";
      this.InitializeMethod(methodName);
      try
      {
        return this.GetServiceBrokerStore().IsSystemNameUnique(SystemName, StoreObjectType.SmartObject);
      }
      catch (Exception ex)
      {
        throw SmartObjectManagementServer.LogException(ex, methodName);
      }
      finally
      {
        this.FinilizeMethod(methodName);
      }
    }

    /// <summary>
    /// Asks the store whether the display name is already used by a SmartObject; the guid list is
    /// passed through unchanged.
    /// </summary>
    public bool CheckSmartObjectDisplayNameExists(string displayName, IEnumerable<Guid> guids)
    {
      string methodName = "CheckSmartObjectDisplayNameExists(string displayName, IEnumerable<Guid> guids)";
      this.InitializeMethod(methodName);
      try
      {
        return this.GetServiceBrokerStore().CheckDisplayNameExists(displayName, guids, StoreObjectType.SmartObject);
      }
      catch (Exception ex)
      {
        throw SmartObjectManagementServer.LogException(ex, methodName);
      }
      finally
      {
        this.FinilizeMethod(methodName);
      }
    }

    /// <summary>
    /// Deploys only the associations carried in a definition, in its own transaction, and returns
    /// DeployAssociation's result.
    /// </summary>
    public bool PublishAssociations(string smartObjectDefinition)
    {
      SmartObjectDefinition soDef = SmartObjectDefinition.Create(smartObjectDefinition);
      // The stored system name for the guid replaces whatever name the submitted XML holds.
      string systemName = this.GetServiceBrokerStore().GetSmartObjectSystemName(soDef.Guid);
      soDef.UpdateSmartObjectSystemName(systemName);
      bool returnVal = false;
      // Runs without the InitializeMethod and FinilizeMethod bracket, so this method itself
      // reverts no session and logs no entry; DeployAssociation still does both.
      using (Dac dac = SmartObjectManagementServer._dacSettings.Create())
        dac.ExecuteInTransaction(AmbientTransactionOption.Default, (Action<IReliableDbTransaction>) (t =>
        {
          returnVal = this.DeployAssociation(soDef);
          t.Commit();
          this.BroadCastClearCache();
        }));
      return returnVal;
    }

    /// <summary>
    /// Wraps a single definition in a one-item publish batch so it passes the same checks as
    /// PublishSmartObjects; success returns an empty string and failures throw.
    /// </summary>
    public string PublishSmartObject(string smartObjectDefinitionXml, string categoryPath)
    {
      string methodName = "PublishSmartObject(string smartObjectDefinitionXml, string categoryPath)";
      this.InitializeMethod(methodName);
      try
      {
        SmartObjectDefinition soDef = SmartObjectDefinition.Create(smartObjectDefinitionXml);
        SmartObjectDefinitionsPublish definitionsPublish = new SmartObjectDefinitionsPublish();
        soDef.DeploymentCategory = categoryPath;
        definitionsPublish.SmartObjects.Add(soDef);
        this.DeploySmartObjects(definitionsPublish);
        this.BroadCastClearCache();
        return string.Empty;
      }
      catch (Exception ex)
      {
        throw SmartObjectManagementServer.LogException(ex, methodName);
      }
      finally
      {
        this.FinilizeMethod(methodName);
      }
    }

    /// <summary>
    /// Like the two-argument overload, but also stamps DeploymentGuid, which makes
    /// ExtendSmartObject only refresh the service instance rather than send a broker extend
    /// request.
    /// </summary>
    public string PublishSmartObject(
      string smartObjectDefinitionXml,
      Guid guid,
      string categoryData)
    {
      string methodName = "PublishSmartObject(string smartObjectDefinitionXml, Guid guid, string categoryData)";
      this.InitializeMethod(methodName);
      try
      {
        SmartObjectDefinition soDef = SmartObjectDefinition.Create(smartObjectDefinitionXml);
        SmartObjectDefinitionsPublish definitionsPublish = new SmartObjectDefinitionsPublish();
        soDef.DeploymentCategory = categoryData;
        soDef.DeploymentGuid = guid;
        definitionsPublish.SmartObjects.Add(soDef);
        this.DeploySmartObjects(definitionsPublish);
        this.BroadCastClearCache();
        return string.Empty;
      }
      catch (Exception ex)
      {
        throw SmartObjectManagementServer.LogException(ex, methodName);
      }
      finally
      {
        this.FinilizeMethod(methodName);
      }
    }

    /// <summary>
    /// Same steps as the guid overload of PublishSmartObject, under its own log label.
    /// </summary>
    public string PublishSmartObjectFromLocal(
      string smartObjectDefinitionXML,
      Guid guid,
      string categoryName)
    {
      string methodName = "PublishSmartObjectFromLocal(string smartObjectDefinitionXML, Guid guid, string categoryName)";
      this.InitializeMethod(methodName);
      try
      {
        SmartObjectDefinition soDef = SmartObjectDefinition.Create(smartObjectDefinitionXML);
        SmartObjectDefinitionsPublish definitionsPublish = new SmartObjectDefinitionsPublish();
        soDef.DeploymentCategory = categoryName;
        soDef.DeploymentGuid = guid;
        definitionsPublish.SmartObjects.Add(soDef);
        this.DeploySmartObjects(definitionsPublish);
        this.BroadCastClearCache();
        return string.Empty;
      }
      catch (Exception ex)
      {
        throw SmartObjectManagementServer.LogException(ex, methodName);
      }
      finally
      {
        this.FinilizeMethod(methodName);
      }
    }

    /// <summary>
    /// Publishes with dependency creation enabled.
    /// </summary>
    public string PublishSmartObjects(string smartObjectDefinitionsPublish)
    {
      return this.PublishSmartObjects(smartObjectDefinitionsPublish, true);
    }

    /// <summary>
    /// Parses a publish-batch XML and deploys every definition in it; createDependency controls
    /// whether each SmartObject's links to its services are recorded.
    /// </summary>
    public string PublishSmartObjects(string smartObjectDefinitionsPublish, bool createDependency)
    {
      string methodName = "PublishSmartObjects(string smartObjectDefinitionsPublish)";
      this.InitializeMethod(methodName);
      try
      {
        SmartObjectDefinitionsPublish definitionsPublish = SmartObjectDefinitionsPublish.Create(smartObjectDefinitionsPublish);
        this.DeploySmartObjects(definitionsPublish, createDependency);
        this.BroadCastClearCache();
        return string.Empty;
      }
      catch (Exception ex)
      {
        throw SmartObjectManagementServer.LogException(ex, methodName);
      }
      finally
      {
        this.FinilizeMethod(methodName);
      }
    }

    /// <summary>
    /// Checks by name whether a service instance exists.
    /// </summary>
    public bool ServiceInstanceExists(string serviceInstanceName)
    {
      string methodName = "ServiceInstanceExists(string serviceInstanceName)";
      this.InitializeMethod(methodName);
      try
      {
        return this.GetServiceBrokerStore().CheckServiceInstanceExists(serviceInstanceName);
      }
      catch (Exception ex)
      {
        throw SmartObjectManagementServer.LogException(ex, methodName);
      }
      finally
      {
        this.FinilizeMethod(methodName);
      }
    }

    /// <summary>
    /// Deletes categories that have no objects and no children, starting from the given paths and
    /// walking up through each deleted category's ancestors.
    /// </summary>
    internal virtual void DeleteEmptyCategories(IEnumerable<string> categories)
    {
      // Nothing to check means no category server calls at all.
      if (!categories.Any<string>())
        return;
      // Caches path-to-id lookups case-insensitively so a path seen twice costs one server call.
      Dictionary<string, int> categoryNameIdDictionary = new Dictionary<string, int>((IEqualityComparer<string>) StringComparer.InvariantCultureIgnoreCase);
      HashSet<string> parentCategories = new HashSet<string>((IEqualityComparer<string>) StringComparer.InvariantCultureIgnoreCase);
      HashSet<string> deletedCategories = new HashSet<string>((IEqualityComparer<string>) StringComparer.InvariantCultureIgnoreCase);
      // Descending order visits deeper paths before their parents, because a path sorts after its
      // own prefix: "A\B\C" is processed before "A\B".
      foreach (string category in categories.OrderByDescending<string, string>((Func<string, string>) (i => i)))
      {
        if (this.DeleteCategoryIfEmpty(categoryNameIdDictionary, deletedCategories, category))
          parentCategories.Add(SmartObjectManagementServer.GetParentCategory(category));
      }
      foreach (string category in parentCategories.OrderByDescending<string, string>((Func<string, string>) (i => i)))
      {
        // Walks upward from each parent while deletion succeeds; GetParentCategory returns null
        // above the top level, and DeleteCategoryIfEmpty returns false for null, which ends the
        // loop.
        for (string current = category; this.DeleteCategoryIfEmpty(categoryNameIdDictionary, deletedCategories, current); current = SmartObjectManagementServer.GetParentCategory(current))
          ;
      }
    }

    /// <summary>
    /// Clears the local store cache only, without broadcasting.
    /// </summary>
    public void NotifyClearCache()
    {
      SourceCode.SmartObjects.ServiceBrokerStore.Store.ClearCache();
    }

    /// <summary>
    /// Adds the dependency object unless one with the same Id, Name and Version is already listed;
    /// the check is a linear scan.
    /// </summary>
    private static void AddDependancyObject(
      List<IDependancyObject> list,
      IDependancyObject parent)
    {
      bool found = false;
      foreach (IDependancyObject dependancyObject in list)
      {
        if (dependancyObject.Id == parent.Id && dependancyObject.Name == parent.Name && dependancyObject.Version == parent.Version)
        {
          found = true;
          break;
        }
      }
      if (found)
        return;
      list.Add(parent);
    }

    /// <summary>
    /// Throws when the category server type is not hosted; DeploySmartObjects calls this before
    /// touching anything.
    /// </summary>
    private void CheckForCategoryService()
    {
      if (!this._serverMarshalling.IsServerHosted("SourceCode.Categories.Runtime.CategoryServer"))
        throw new Exception("Category Server not hosted!!!");
    }

    /// <summary>
    /// Records one batch entry linking the SmartObject's current version to the services its
    /// methods call.
    /// </summary>
    private static void CreateDependencies(SmartObjectDefinition smartObject)
    {
      SmartObjectManagementServer.CreateDependency(new Dictionary<IDependancyObject, IDependancyObject[]>()
      {
        {
          SmartObjectManagementServer.GetDependentObject(smartObject.Name, smartObject.Guid, (long) smartObject.Version),
          SmartObjectManagementServer.GetParents(smartObject)
        }
      });
    }

    /// <summary>
    /// Sends a whole dependency batch; failures are rethrown as a plain Exception with the resource
    /// message and the original as inner exception.
    /// </summary>
    private static void CreateDependency(
      Dictionary<IDependancyObject, IDependancyObject[]> dependencyBatch)
    {
      if (dependencyBatch == null)
        throw new ArgumentNullException("dependancyBatch");
      try
      {
        SmartObjectManagementServer._dependancyService.CreateDependancy(dependencyBatch);
      }
      catch (Exception ex)
      {
        throw new Exception(string.Format(Resources.ExceptionDependencyService, (object) ex.Message), ex);
      }
    }

    /// <summary>
    /// Links a single parent to a single child, with the same wrapping of failures as the batch
    /// overload.
    /// </summary>
    private static void CreateDependency(IDependancyObject parent, IDependancyObject child)
    {
      if (parent == null)
        throw new ArgumentNullException(nameof (parent));
      if (child == null)
        throw new ArgumentNullException(nameof (child));
      try
      {
        SmartObjectManagementServer._dependancyService.CreateDependancy(parent, child);
      }
      catch (Exception ex)
      {
        throw new Exception(string.Format(Resources.ExceptionDependencyService, (object) ex.Message), ex);
      }
    }

    /// <summary>
    /// Deletes the category at a path when it is empty and returns true only when it was deleted
    /// now.
    /// </summary>
    private bool DeleteCategoryIfEmpty(
      Dictionary<string, int> categoryNameIdDictionary,
      HashSet<string> deletedCategories,
      string category)
    {
      // Already-deleted or empty paths are skipped, which also ends the upward walk at the top
      // level.
      if (deletedCategories.Contains(category) || string.IsNullOrEmpty(category))
        return false;
      int categoryId;
      if (!categoryNameIdDictionary.TryGetValue(category, out categoryId))
      {
        // Resolves the path on category system 1 with "\" as separator and true as the create
        // argument.
        categoryId = this.GetCategoryIdFromDisplayName(1, category, "\\", true);
        categoryNameIdDictionary[category] = categoryId;
      }
      // Ids below 1 are treated as not found.
      if (categoryId < 1 || !this.DeleteCategoryIfEmpty(categoryId))
        return false;
      deletedCategories.Add(category);
      return true;
    }

    /// <summary>
    /// Strips the last "\" segment: "A\B\C" gives "A\B", and "A" gives null.
    /// </summary>
    private static string GetParentCategory(string category)
    {
      int length = category.LastIndexOf('\\');
      return length == -1 ? (string) null : category.Substring(0, length);
    }

    /// <summary>
    /// Deletes a category by id only when the category server reports neither objects nor child
    /// categories for it.
    /// </summary>
    private bool DeleteCategoryIfEmpty(int categoryId)
    {
      string objectsXml = this._serverMarshalling.SessionMarshal(SmartObjectManagementServer.CATSERVER_TYPE, "GetObjectsByCategoryId", new object[2] { (object) 1, (object) categoryId }, this.SessionID) as string;
      // A null or empty reply, or an empty root element, counts as no objects.
      if (string.IsNullOrEmpty(objectsXml) || XElement.Parse(objectsXml).IsEmpty)
      {
        string childrenXml = this._serverMarshalling.SessionMarshal(SmartObjectManagementServer.CATSERVER_TYPE, "GetCategoryChildren", new object[2] { (object) 1, (object) categoryId }, this.SessionID) as string;
        if (string.IsNullOrEmpty(childrenXml) || XElement.Parse(childrenXml).IsEmpty)
        {
          this._serverMarshalling.SessionMarshal(SmartObjectManagementServer.CATSERVER_TYPE, "DeleteCategory", new object[1] { (object) categoryId }, this.SessionID);
          return true;
        }
      }
      return false;
    }

    /// <summary>
    /// Deletes a SmartObject found by guid or system name and version, unless it is protected or
    /// has dependants; returns an empty string on success or the dependency XML.
    /// </summary>
    protected virtual string DeleteSmartObject(
      string systemName,
      Guid soGuid,
      long version,
      bool ignoreDependacyException,
      string methodName)
    {
      this.InitializeMethod(methodName);
      try
      {
        string returnString = string.Empty;
        // Either guid or system name is set by the public overloads; the other one is Guid.Empty
        // or an empty string.
        SourceCode.SmartObjects.ServiceBrokerStore.Model.SmartObject smartObject = this.GetServiceBrokerStore().GetSmartObject(soGuid, systemName, version);
        if (smartObject == null)
          throw new Exception("SmartObject does not exist");
        // Any System type flag blocks deletion; OutOfBox objects require the current user to pass
        // an admin check.
        foreach (SourceCode.SmartObjects.ServiceBrokerStore.SmartObjectType type in smartObject.Types)
        {
          switch (type)
          {
            case SourceCode.SmartObjects.ServiceBrokerStore.SmartObjectType.System:
              throw new Exception(string.Format("{0}.\r\n{1}: {2}.", (object) Resources.ErrorDeleteSmartObjectSystem, (object) Resources.SmartObjectName, (object) smartObject.DisplayName));
            case SourceCode.SmartObjects.ServiceBrokerStore.SmartObjectType.OutOfBox:
              // The VerifyAdminUser check is marshalled to a singleton server with the caller's
              // user name; a false result stops the delete with a message naming the object and
              // user.
              if (!(bool) this._serverMarshalling.SingletonMarshal("K2Server", "VerifyAdminUser", new object[1] { (object) this.GetUsername() }, this.SessionID))
                throw new Exception(string.Format("{0}.\r\n{1}: {2}.\r\n{3}: {4}", (object) Resources.ErrorDeleteSmartObjectOutOfBox, (object) Resources.SmartObjectName, (object) smartObject.DisplayName, (object) Resources.UserName, (object) this.GetUsername()));
              break;
          }
        }
        IDependancyObject dependentObject = SmartObjectManagementServer.GetDependentObject(smartObject.Name, smartObject.Guid, (long) smartObject.Version);
        // Dependants are read before the transaction opens, so the transaction only acts on that
        // snapshot.
        IDependancyObjectCollection dependants = SmartObjectManagementServer._dependancyService.GetDependants(dependentObject);
        // Copies the shared connection settings but raises the command timeout to the deployment
        // timeout; with the 20-minute default that is 1200 seconds.
        DacSettings dacSettings = new DacSettings()
        {
          ConnectionString = SmartObjectManagementServer._dacSettings.ConnectionString,
          DataAccessProvider = SmartObjectManagementServer._dacSettings.DataAccessProvider,
          CommandTimeout = (int) SmartObjectManagementServer._deploymentTimeout.TotalSeconds
        };
        using (Dac dac = dacSettings.Create())
        {
          dac.ExecuteInTransaction(AmbientTransactionOption.Default, (Action<IReliableDbTransaction>) (t =>
          {
            // When dependencies are ignored, links are removed and the delete proceeds regardless
            // of dependants.
            if (ignoreDependacyException)
            {
              this.RemoveDependencies(dependentObject);
            }
            else
            {
              if (dependants != null && dependants.Count > 0)
              {
                // With dependants and no override, returning from the lambda skips Commit and the
                // XML report becomes the method's result.
                returnString = this.GetDependancyExceptionData(dependants);
                return;
              }
              this.RemoveDependencies(dependentObject);
            }
            this.GetServiceBrokerStore().DeleteSmartObject(smartObject.Guid, version);
            // version -1 marks a delete of all versions, so the base extend object is removed
            // across all versions too.
            this.DeleteBaseServiceObject(smartObject, version == -1L);
            // Checked after the store deletions but before Commit, so a missing category server
            // leaves the transaction uncommitted.
            this.CheckForCategoryServer();
            // Removes this SmartObject's category record on the category server.
            this._serverMarshalling.SessionMarshal(SmartObjectManagementServer.CATSERVER_TYPE, "DeleteObjectCategoryData", new object[2] { (object) smartObject.Guid.ToString(), (object) "SmartObject" }, this.SessionID);
            t.Commit();
          }));
        }
        // The delete event is raised only when nothing blocked the deletion.
        if (string.IsNullOrEmpty(returnString))
          this.RaiseEvent(HostedServerEvent.DeleteSmartObject, (object) smartObject.Guid);
        return returnString;
      }
      catch (Exception ex)
      {
        throw SmartObjectManagementServer.LogException(ex, methodName);
      }
      finally
      {
        this.FinilizeMethod(methodName);
      }
    }

    /// <summary>
    /// Applies association deletions and additions from a definition, cleans up extend objects left
    /// without users, rebuilds association dependencies and raises the deploy event.
    /// </summary>
    private bool DeployAssociation(SmartObjectDefinition smartObjectDefinition)
    {
      string methodName = "DeployAssociation(string smartObjectDefinition)";
      this.InitializeMethod(methodName);
      try
      {
        // Stays without a value if the definition has no associations, which makes the method
        // return false.
        bool? result = new bool?();
        if (SmartObjectManagementServer._dependancyService == null)
          throw new Exception(Resources.ErrorDependancyServiceNotExist);
        using (Dac dac = SmartObjectManagementServer._dacSettings.Create())
        {
          dac.ExecuteInTransaction(AmbientTransactionOption.Default, (Action<IReliableDbTransaction>) (t =>
          {
            // Associations flagged Delete are removed; the rest are added.
            AssociationDefinition[] deletedAssociations = smartObjectDefinition.Associations.Where<AssociationDefinition>((Func<AssociationDefinition, bool>) (i => i.Delete)).ToArray<AssociationDefinition>();
            AssociationDefinition[] addedAssociations = smartObjectDefinition.Associations.Where<AssociationDefinition>((Func<AssociationDefinition, bool>) (i => !i.Delete)).ToArray<AssociationDefinition>();
            if (deletedAssociations.Any<AssociationDefinition>())
            {
              result = new bool?(this.GetServiceBrokerStore().DeleteAssociations(SmartObjectAssociationConverter.CreateFrom((IEnumerable<AssociationDefinition>) deletedAssociations)));
              List<ExtendObject> extendObjectList = new List<ExtendObject>();
              foreach (AssociationDefinition associationDefinition in deletedAssociations)
              {
                if (associationDefinition.AssociationObjectExtender != null && associationDefinition.AssociationObjectExtender.ExtendObjects != null)
                {
                  foreach (ExtendObject extendObject in associationDefinition.AssociationObjectExtender.ExtendObjects)
                  {
                    // An extend object of a deleted association is kept if any added association
                    // still uses one of the same name.
                    bool stillUsed = false;
                    foreach (AssociationDefinition association in addedAssociations)
                    {
                      if (association.AssociationObjectExtender != null && association.AssociationObjectExtender.ExtendObjects != null)
                      {
                        foreach (ExtendObject usedExtendObject in association.AssociationObjectExtender.ExtendObjects)
                        {
                          if (usedExtendObject.Name == extendObject.Name)
                          {
                            stillUsed = true;
                            break;
                          }
                        }
                        if (stillUsed)
                          break;
                      }
                    }
                    if (!stillUsed)
                    {
                      bool foundDuplicates = false;
                      foreach (ExtendObject listedExtendObject in extendObjectList)
                      {
                        // Deduplicates by name and service instance so each orphaned extend object
                        // is deleted once.
                        if (listedExtendObject.Name == extendObject.Name && listedExtendObject.ServiceInstanceGuid == extendObject.ServiceInstanceGuid)
                        {
                          foundDuplicates = true;
                          break;
                        }
                      }
                      if (!foundDuplicates)
                        extendObjectList.Add(extendObject);
                    }
                  }
                }
              }
              foreach (ExtendObject extendObject in extendObjectList)
                this.DeleteExtendObject(extendObject, true);
            }
            if (addedAssociations.Any<AssociationDefinition>())
            {
              foreach (AssociationDefinition association in addedAssociations)
              {
                // Every target SmartObject must already exist, otherwise nothing is added and the
                // whole transaction fails.
                if (this.GetServiceBrokerStore().GetDirectSmartObject(association.Guid)?.Exists != true)
                  throw new Exception(string.Format("SmartObject '{0}' does not exist. Cannot create association", (object) association.Metadata.DisplayName));
              }
              bool added = this.GetServiceBrokerStore().AddAssociations(smartObjectDefinition.Guid, SmartObjectAssociationConverter.CreateFrom((IEnumerable<AssociationDefinition>) addedAssociations));
              // Combines with the delete result: the method returns true only when every step that
              // ran reported true.
              result = result.HasValue ? new bool?(result.Value & added) : new bool?(added);
            }
            // Dependencies are recomputed from all stored associations of this SmartObject, not
            // just the ones in this call.
            this.CreateAssociationDependancies(smartObjectDefinition.Guid);
            t.Commit();
          }));
        }
        this.RaiseEvent(HostedServerEvent.DeploySmartObjects, (object) smartObjectDefinition.Guid);
        return result.HasValue && result.Value;
      }
      catch (Exception ex)
      {
        string message = ex.Message;
        // A protected-association error carries comma-separated details;
        // "AssociationProtected,Orders,Customers" splits into three parts and fills the message
        // with "Orders" and "Customers", while any other shape uses the generic parsing message.
        if (ex is SqlException && message.Contains("AssociationProtected"))
        {
          string[] parts = message.Split(',');
          string format = Resources.ErrorAssociationProtectedParsing;
          if (parts.Length == 3)
            format = string.Format(Resources.ErrorAssociationProtected, (object) parts[1], (object) parts[2]);
          Exception protectedException = new Exception(string.Format("SmartObject: '{0}'. {1}", (object) smartObjectDefinition.DisplayName, (object) format));
          throw SmartObjectManagementServer.LogException(protectedException, methodName);
        }
        // Other failures are wrapped with the SmartObject display name and keep the original as
        // inner exception.
        Exception wrappedException = new Exception(string.Format("SmartObject: '{0}'. {1}", (object) smartObjectDefinition.DisplayName, (object) ex.Message), ex);
        throw SmartObjectManagementServer.LogException(wrappedException, methodName);
      }
      finally
      {
        this.FinilizeMethod(methodName);
      }
    }

    /// <summary>
    /// Rebuilds dependency links for every association of a SmartObject, choosing which end is
    /// parent by association type.
    /// </summary>
    private void CreateAssociationDependancies(Guid smartObjectGuid)
    {
      IReadOnlyCollection<SourceCode.SmartObjects.ServiceBrokerStore.Model.SmartObjectAssociation> associations = this.GetServiceBrokerStore().GetAssociations(smartObjectGuid);
      List<Guid> guids = associations.Select<SourceCode.SmartObjects.ServiceBrokerStore.Model.SmartObjectAssociation, Guid>((Func<SourceCode.SmartObjects.ServiceBrokerStore.Model.SmartObjectAssociation, Guid>) (i => i.SmartObjectGuid)).ToList<Guid>();
      guids.AddRange(associations.Select<SourceCode.SmartObjects.ServiceBrokerStore.Model.SmartObjectAssociation, Guid>((Func<SourceCode.SmartObjects.ServiceBrokerStore.Model.SmartObjectAssociation, Guid>) (i => i.RefSmartObjectGuid)));
      // Latest versions of both ends of every association, fetched in one call; a missing guid
      // makes the indexers below throw.
      Dictionary<Guid, SourceCode.SmartObjects.ServiceBrokerStore.Model.SmartObject> smartObjects = this.GetServiceBrokerStore().GetSmartObjectsLatestVersions((IEnumerable<Guid>) guids);
      SmartObjectDependancyBatchBuilder dependancyBatchBuilder = new SmartObjectDependancyBatchBuilder();
      foreach (SourceCode.SmartObjects.ServiceBrokerStore.Model.SmartObjectAssociation soAssociation in associations)
      {
        // Self-associations get no dependency link.
        if (!soAssociation.SmartObjectGuid.Equals(soAssociation.RefSmartObjectGuid))
        {
          SourceCode.SmartObjects.ServiceBrokerStore.Model.SmartObject smartObject = smartObjects[soAssociation.SmartObjectGuid];
          SourceCode.SmartObjects.ServiceBrokerStore.Model.SmartObject refSmartObject = smartObjects[soAssociation.RefSmartObjectGuid];
          bool smartObjectIsParent = false;
          switch (soAssociation.AssociationType)
          {
            // For OneToMany the owning SmartObject is the parent.
            case SourceCode.SmartObjects.AssociationType.OneToMany:
              smartObjectIsParent = true;
              break;
            case SourceCode.SmartObjects.AssociationType.OneToOne:
            case SourceCode.SmartObjects.AssociationType.ManyToMany:
              // For OneToOne and ManyToMany the name that sorts first, case-insensitively, is the
              // parent, so "Customer" with "Order" always gives Customer as parent whichever end
              // owns it; equal names leave the owner as parent.
              if (string.Compare(smartObject.Name, refSmartObject.Name, true, CultureInfo.CurrentCulture) <= 0)
              {
                smartObjectIsParent = true;
                break;
              }
              break;
          }
          IDependancyObject parent;
          IDependancyObject child;
          // Any other association type leaves the flag false, making the referenced SmartObject
          // the parent.
          if (smartObjectIsParent)
          {
            parent = SmartObjectManagementServer.GetDependentObject(smartObject.Name, smartObject.Guid, (long) smartObject.Version);
            child = SmartObjectManagementServer.GetDependentObject(refSmartObject.Name, refSmartObject.Guid, (long) refSmartObject.Version);
          }
          else
          {
            child = SmartObjectManagementServer.GetDependentObject(smartObject.Name, smartObject.Guid, (long) smartObject.Version);
            parent = SmartObjectManagementServer.GetDependentObject(refSmartObject.Name, refSmartObject.Guid, (long) refSmartObject.Version);
          }
          dependancyBatchBuilder.Add(parent, child);
        }
      }
      // All pairs are sent as one batch.
      SmartObjectManagementServer.CreateDependency(dependancyBatchBuilder.DependancyBatches);
    }

    /// <summary>
    /// Deploys one SmartObject: extends its base and association service objects, publishes it,
    /// records dependencies and registers its category.
    /// </summary>
    private void DeploySmartObject(SmartObjectDefinition smartObject, bool createDependency)
    {
      string methodName = "DeploySmartObject Name: " + smartObject.Name;
      this.InitializeMethod(methodName);
      try
      {
        if (smartObject.IsExtendible)
        {
          // Validation for the extend; DeploySmartObject relies on it throwing when the definition
          // cannot be extended.
          smartObject.CanSmartObjectExtend();
          string str = this.ExtendSmartObject(smartObject.ExtendingObject, smartObject.BaseServiceInstanceGuid, smartObject.BaseServiceObjectName, smartObject.DeploymentGuid, new SourceCode.SmartObjects.ServiceBrokerStore.SmartObjectMode?(smartObject.Mode));
          // The service object version returned by the extend is written back into the definition
          // before publishing.
          smartObject.UpdateExtendObjectVersion(str);
        }
        // Each association extend object is extended too, and its Version is updated from the
        // stored service object.
        foreach (ExtendObject associationExtendObject in smartObject.AssociationExtendObjects)
          associationExtendObject.Version = this.ExtendSmartObject(associationExtendObject, associationExtendObject.ServiceInstanceGuid, associationExtendObject.Name, Guid.Empty, new SourceCode.SmartObjects.ServiceBrokerStore.SmartObjectMode?(smartObject.Mode));
        this.PublishSmartObject(smartObject);
        if (createDependency)
          SmartObjectManagementServer.CreateDependencies(smartObject);
        // The category is registered only when deployment categories are enabled and the category
        // is neither empty nor "scnull", in any case.
        if (smartObject.UseDeploymentCategory && !string.IsNullOrEmpty(smartObject.DeploymentCategory) && !string.Equals(smartObject.DeploymentCategory, "scnull", StringComparison.InvariantCultureIgnoreCase))
          this.RegisterCategory(smartObject.Guid, smartObject.DisplayName, smartObject.DeploymentCategory);
      }
      catch (Exception ex)
      {
        // Wraps the failure with the SmartObject display name.
        Exception wrappedException = new Exception(string.Format("{0}. SmartObject: [{1}]", (object) ex.Message, (object) smartObject.Metadata.DisplayName), ex);
        throw SmartObjectManagementServer.LogException(wrappedException, methodName);
      }
      finally
      {
        this.FinilizeMethod(methodName);
      }
    }

    /// <summary>
    /// Publishes with dependency creation enabled.
    /// </summary>
    protected virtual void DeploySmartObjects(
      SmartObjectDefinitionsPublish smartObjectDefinitionsPublish)
    {
      this.DeploySmartObjects(smartObjectDefinitionsPublish, true);
    }

    /// <summary>
    /// Validates and deploys a batch: checks the category server and protected associations,
    /// reconciles names with stored objects, deploys each object, then its associations, and raises
    /// one event with all guids.
    /// </summary>
    private void DeploySmartObjects(
      SmartObjectDefinitionsPublish smartObjectDefinitionsPublish,
      bool createDependecy)
    {
      this.CheckForCategoryService();
      this.CheckProtectedAssociationsIntegrity(smartObjectDefinitionsPublish);
      HashSet<string> names = new HashSet<string>();
      HashSet<Guid> guids = new HashSet<Guid>();
      foreach (SmartObjectDefinition smartObject in smartObjectDefinitionsPublish.SmartObjects)
      {
        // Ensures every definition has a guid before guids are collected.
        smartObject.SetGuid();
        names.Add(smartObject.Name);
        guids.Add(smartObject.Guid);
      }
      // Stored ids matching any of the batch's guids or names, as guid-to-name pairs.
      IDictionary<Guid, string> smartObjectIds = this.GetServiceBrokerStore().GetSmartObjectIds((IEnumerable<Guid>) guids, (IEnumerable<string>) names);
      foreach (SmartObjectDefinition smartObject in smartObjectDefinitionsPublish.SmartObjects)
      {
        string str;
        // A known guid keeps its stored system name, so a rename in the XML does not change the
        // system name.
        if (smartObjectIds.TryGetValue(smartObject.Guid, out str))
        {
          smartObject.UpdateSmartObjectSystemName(str);
        }
        else
        {
          Guid smartObjectIdsGuid = smartObjectIds.FirstOrDefault<KeyValuePair<Guid, string>>((Func<KeyValuePair<Guid, string>, bool>) (x => x.Value.Equals(smartObject.Name, StringComparison.InvariantCultureIgnoreCase))).Key;
          // An unknown guid whose name is held by another SmartObject is rejected.
          if (smartObjectIdsGuid != Guid.Empty && smartObjectIdsGuid != smartObject.Guid)
            throw new Exception(string.Format(Resources.ErrorSmartObjectNameExists, (object) smartObject.Name));
        }
      }
      // All objects are deployed before any association so associations between objects of the
      // same batch find both ends.
      foreach (SmartObjectDefinition smartObject in smartObjectDefinitionsPublish.SmartObjects)
        this.DeploySmartObject(smartObject, createDependecy);
      foreach (SmartObjectDefinition smartObject in smartObjectDefinitionsPublish.SmartObjects.Where<SmartObjectDefinition>((Func<SmartObjectDefinition, bool>) (i => i.Associations.Any<AssociationDefinition>())))
        this.DeployAssociation(smartObject);
      this.RaiseEvent(HostedServerEvent.DeploySmartObjects, (object) guids);
    }

    /// <summary>
    /// Inspects a broker reply package and throws on the first reported failure; returns an empty
    /// string when the reply is empty or successful.
    /// </summary>
    private string ExecuteBrokerPackage(string brokerMessage)
    {
      if (brokerMessage != string.Empty)
      {
        XmlDocument xmlDocument = new XmlDocument();
        try
        {
          xmlDocument.LoadXml(brokerMessage);
          XmlNode resultNode = xmlDocument.SelectSingleNode("brokerpackage/result");
          // Only a result node whose "successful" attribute is false is examined.
          if (resultNode != null && !bool.Parse(resultNode.Attributes["successful"].Value.ToLowerInvariant()))
          {
            foreach (XmlNode instanceNode in resultNode.SelectNodes("./serviceinstances/serviceinstance"))
            {
              string instanceName = instanceNode.Attributes["name"].Value;
              foreach (XmlNode messageNode in instanceNode.SelectNodes("./messages/message"))
              {
                string messageText = messageNode.InnerXml;
                string severity = messageNode.Attributes["severity"].Value;
                // The first message of an instance throws, formatted as "severity:
                // text[instance]", so later messages and instances are not reported.
                throw new Exception(severity + ": " + messageText + "[" + instanceName + "]");
              }
              XmlNode exceptionNode = instanceNode.SelectSingleNode("./exception");
              // Without messages, an exception node's first message is reported through the server
              // error resource.
              if (exceptionNode != null)
              {
                string exceptionMessage = exceptionNode.SelectSingleNode("./messages/message").InnerXml;
                throw new Exception(string.Format(Resources.ErrorSmartObjectServerError, (object) exceptionMessage));
              }
            }
          }
        }
        finally
        {
          xmlDocument = (XmlDocument) null;
        }
      }
      return string.Empty;
    }

    /// <summary>
    /// Sends an extend request to the broker, checks its reply, then refreshes the service instance
    /// with the extend object's preview so the store reflects the new shape.
    /// </summary>
    private string ExtendService(ExtendObject extendObject)
    {
      string methodName = string.Format("ExtendService(ExtendObject extendObject) [{0}]", (object) extendObject.Name);
      XmlDocument xmlDocument = new XmlDocument();
      this.InitializeMethod(methodName);
      try
      {
        xmlDocument.LoadXml(extendObject.BuildExecutePackage());
        Broker serviceBroker = this.GetServiceBroker();
        string str = this.ExecuteBrokerPackage(serviceBroker.Extend(xmlDocument));
        ServiceObject preview = extendObject.GetPreviewServiceObject();
        this.RefreshServiceInstanceObject(extendObject.ServiceInstanceGuid, preview.GetServiceObjectXMLforRefresh());
        // ExecuteBrokerPackage only returns an empty string, so this is empty on success.
        return str;
      }
      catch (Exception ex)
      {
        throw SmartObjectManagementServer.LogException(ex, methodName);
      }
      finally
      {
        this.FinilizeMethod(methodName);
        xmlDocument = (XmlDocument) null;
      }
    }

    /// <summary>
    /// Creates or updates the service object behind a SmartObject and returns the stored service
    /// object's version.
    /// </summary>
    private string ExtendSmartObject(
      ExtendObject extendObject,
      Guid serviceInstanceGuid,
      string serviceObjectName,
      Guid deploymentGuid,
      SourceCode.SmartObjects.ServiceBrokerStore.SmartObjectMode? mode)
    {
      // With a deployment guid, the preview is only refreshed into the instance; no broker extend
      // request is sent.
      if (deploymentGuid != Guid.Empty)
      {
        this.RefreshServiceInstanceObject(extendObject.ServiceInstanceGuid, extendObject.GetPreviewServiceObject().GetServiceObjectXMLforRefresh());
      }
      else
      {
        // An existing service object is updated: the request takes the base object's service
        // elements and adds a "smartObjectMode" element holding the mode.
        if (this.CheckServiceObject(serviceInstanceGuid, serviceObjectName))
        {
          ServiceObject baseServiceObject = this.GetBaseServiceObject(serviceInstanceGuid, serviceObjectName);
          extendObject.ExtendRequest = ServiceExtendRequest.Update;
          extendObject.Metadata.ServiceElements = baseServiceObject.Metadata.ServiceElements;
          extendObject.Metadata.ServiceElements.Add(new ServiceElementDefinition()
          {
            Name = "smartObjectMode",
            Value = mode.ToString()
          });
        }
        else
          extendObject.ExtendRequest = ServiceExtendRequest.Create;
        // ExtendService already checked the reply and returns an empty string, which
        // ExecuteBrokerPackage passes over.
        this.ExecuteBrokerPackage(this.ExtendService(extendObject));
      }
      // The stored service object must exist after the extend, otherwise the call fails with the
      // instance and extend object in the message.
      SourceCode.SmartObjects.ServiceBrokerStore.Model.ServiceObject serviceInstanceServiceObject = this.GetServiceBrokerStore().GetServiceInstanceServiceObject(serviceInstanceGuid, serviceObjectName);
      if (serviceInstanceServiceObject == null)
        throw new Exception(string.Format(Resources.ErrorServiceExtend, (object) serviceInstanceGuid, (object) extendObject));
      return serviceInstanceServiceObject.Version;
    }

    /// <summary>
    /// Builds the dependency identity of a SmartObject version: guid string, name, version string,
    /// SmartObject class id and extra data "smartobject", the value Verify routes on.
    /// </summary>
    private static IDependancyObject GetDependentObject(
      string smartObjectName,
      Guid smartObjectGuid,
      long smartObjectVersion)
    {
      IDependancyObject dependancyObjectInstance = SmartObjectManagementServer._dependancyService.GetDependancyObjectInstance();
      dependancyObjectInstance.Id = smartObjectGuid.ToString();
      dependancyObjectInstance.Name = smartObjectName;
      dependancyObjectInstance.Version = smartObjectVersion.ToString();
      dependancyObjectInstance.Class.Id = SmartObjectManagementServer._soDependancyClassID;
      dependancyObjectInstance.ExtraData = "smartobject";
      return dependancyObjectInstance;
    }

    /// <summary>
    /// Lists the distinct services that a SmartObject's methods call, one dependency object per
    /// execution block with duplicates dropped.
    /// </summary>
    private static IDependancyObject[] GetParents(SmartObjectDefinition smartObject)
    {
      List<IDependancyObject> list = new List<IDependancyObject>();
      foreach (ExecutionBlock executionBlock in smartObject.Methods.SelectMany<SmartMethodDefinition, ExecutionBlock>((Func<SmartMethodDefinition, IEnumerable<ExecutionBlock>>) (i => i.ExecutionBlocks)))
      {
        IDependancyObject child = SmartObjectManagementServer._dependancyService.GetDependancyObjectInstance();
        // Identity is the service instance guid plus service object name; Version is not set here,
        // so deduplication compares it as the instance leaves it.
        child.Id = executionBlock.ServiceInstanceGuid.ToString();
        child.Name = executionBlock.ServiceObjectName;
        child.ExtraData = executionBlock.ServiceType;
        child.Class.Id = SmartObjectManagementServer._soServicesDependancyClassID;
        SmartObjectManagementServer.AddDependancyObject(list, child);
      }
      return list.ToArray();
    }

    /// <summary>
    /// Stores the definition and writes the new version back into it.
    /// </summary>
    private void PublishSmartObject(SmartObjectDefinition smartObjectDefinition)
    {
      // Reset to 0 before conversion so the store, not the submitted XML, decides the version.
      smartObjectDefinition.Version = 0;
      long version = this.GetServiceBrokerStore().PublishSmartObject(SmartObjectConverter.CreateFrom(smartObjectDefinition), this.GetUsername());
      smartObjectDefinition.Version = (int) version;
    }

    /// <summary>
    /// Files the SmartObject under a category path on the category server, passing its guid string,
    /// the type "SmartObject", its display name, the path and false.
    /// </summary>
    private void RegisterCategory(
      Guid smartObjectGuid,
      string smartObjectDisplayName,
      string categoryName)
    {
      this._serverMarshalling.SessionMarshal(SmartObjectManagementServer.CATSERVER_TYPE, "CreateObjectCategory", new object[5] { (object) smartObjectGuid.ToString(), (object) "SmartObject", (object) smartObjectDisplayName, (object) categoryName, (object) false }, this.SessionID);
    }

    /// <summary>
    /// Removes all dependency links of the given object.
    /// </summary>
    private void RemoveDependencies(IDependancyObject depObj)
    {
      SmartObjectManagementServer._dependancyService.RemoveDependancy(depObj);
    }

    /// <summary>
    /// Clears the local cache when required, then tells other nodes about the instance change.
    /// </summary>
    private void BroadCastServiceInstanceChanged(Guid serviceInstanceGuid, ChangeAction action)
    {
      this.StoreClearCache(action);
      NetworkLoadBalancedTools.BroadcastServiceInstanceChanged(this._nlbManager, serviceInstanceGuid, action);
    }

    private void StoreClearCache(ChangeAction serviceInstanceChangeAction)
    {
      // Add does not clear the cache; only Changed and Delete do.
      if (serviceInstanceChangeAction != ChangeAction.Changed && serviceInstanceChangeAction != ChangeAction.Delete)
        return;
      SourceCode.SmartObjects.ServiceBrokerStore.Store.ClearCache();
    }

    /// <summary>
    /// Clears the local store cache and asks other nodes to clear theirs.
    /// </summary>
    private void BroadCastClearCache()
    {
      SourceCode.SmartObjects.ServiceBrokerStore.Store.ClearCache();
      NetworkLoadBalancedTools.BroadcastClearCache(this._nlbManager);
    }

    /// <summary>
    /// Rejects a publish that would delete a protected association, or change or remove properties
    /// that a protected association relies on.
    /// </summary>
    private void CheckProtectedAssociationsIntegrity(
      SmartObjectDefinitionsPublish smartObjectDefinitionsPublish)
    {
      IEnumerable<SourceCode.SmartObjects.ServiceBrokerStore.Model.SmartObjectAssociation> newAssociations = SmartObjectAssociationConverter.CreateFrom(smartObjectDefinitionsPublish.SmartObjects.SelectMany<SmartObjectDefinition, AssociationDefinition>((Func<SmartObjectDefinition, IEnumerable<AssociationDefinition>>) (smo => smo.Associations)));
      // The store reports which of the batch's associations are protected; with none, nothing else
      // is checked.
      IEnumerable<SourceCode.SmartObjects.ServiceBrokerStore.Model.SmartObjectAssociation> protectedAssociations = this.GetServiceBrokerStore().CheckProtectedStatusOnAssociations(newAssociations);
      if (!protectedAssociations.Any<SourceCode.SmartObjects.ServiceBrokerStore.Model.SmartObjectAssociation>())
        return;
      IEnumerable<AssociationDefinition> source = smartObjectDefinitionsPublish.SmartObjects.SelectMany<SmartObjectDefinition, AssociationDefinition>((Func<SmartObjectDefinition, IEnumerable<AssociationDefinition>>) (s => s.Associations));
      foreach (SourceCode.SmartObjects.ServiceBrokerStore.Model.SmartObjectAssociation protectedAssoc in protectedAssociations)
      {
        // Protected associations are matched by name against entries flagged Delete.
        if (source.Any<AssociationDefinition>((Func<AssociationDefinition, bool>) (a => a.Delete && a.Name == protectedAssoc.AssociationName)))
          throw new Exception(Resources.ErrorCannotDeleteorUpdateAssociation);
      }
      // Narrowed to the batch's associations whose names are protected, so property checks ignore
      // unprotected ones.
      IEnumerable<SourceCode.SmartObjects.ServiceBrokerStore.Model.SmartObjectAssociation> onlyExistingAssociations = newAssociations.Where<SourceCode.SmartObjects.ServiceBrokerStore.Model.SmartObjectAssociation>((Func<SourceCode.SmartObjects.ServiceBrokerStore.Model.SmartObjectAssociation, bool>) (a => protectedAssociations.Any<SourceCode.SmartObjects.ServiceBrokerStore.Model.SmartObjectAssociation>((Func<SourceCode.SmartObjects.ServiceBrokerStore.Model.SmartObjectAssociation, bool>) (p => p.AssociationName == a.AssociationName))));
      foreach (SmartObjectDefinition newSmoDefinition in smartObjectDefinitionsPublish.SmartObjects)
      {
        // Only SmartObjects already stored are compared; new ones have no current definition and
        // pass.
        string currentDefinitionXml = this.GetSmartObjectDefinition(newSmoDefinition.Guid);
        if (!string.IsNullOrEmpty(currentDefinitionXml))
        {
          SmartObjectDefinition currentSmoDefinition = SmartObjectDefinition.Create(currentDefinitionXml);
          this.ValidateProtectedAssociationPropertiesChanged(currentSmoDefinition, newSmoDefinition, onlyExistingAssociations);
          this.ValidateProtectedAssociationPropertiesBeenRemoved(currentSmoDefinition, newSmoDefinition, onlyExistingAssociations);
        }
      }
    }

    /// <summary>
    /// Throws when a property used by a protected association keeps its name but changes type or
    /// size settings.
    /// </summary>
    private void ValidateProtectedAssociationPropertiesChanged(
      SmartObjectDefinition currentSmoDefinition,
      SmartObjectDefinition newSmoDefinition,
      IEnumerable<SourceCode.SmartObjects.ServiceBrokerStore.Model.SmartObjectAssociation> protectedAssociations)
    {
      foreach (SmartPropertyDefinition newProp in newSmoDefinition.Properties)
      {
        foreach (SmartPropertyDefinition current in currentSmoDefinition.Properties)
        {
          // The property counts as used when it is the From side where this SmartObject owns the
          // association, or the To side where it is referenced.
          if (newProp.Name == current.Name && protectedAssociations.Any<SourceCode.SmartObjects.ServiceBrokerStore.Model.SmartObjectAssociation>((Func<SourceCode.SmartObjects.ServiceBrokerStore.Model.SmartObjectAssociation, bool>) (a => a.Properties.Any<SourceCode.SmartObjects.ServiceBrokerStore.Model.SmartObjectAssociationProperty>((Func<SourceCode.SmartObjects.ServiceBrokerStore.Model.SmartObjectAssociationProperty, bool>) (p =>
          {
            if (p.SmartObjectGuid == newSmoDefinition.Guid && p.From == newProp.Name)
              return true;
            return p.RefSmartObjectGuid == newSmoDefinition.Guid && p.To == newProp.Name;
          })))))
          {
            // Size settings are read from the extending objects' property metadata, so both
            // definitions need an extending object holding this property.
            ExtendObjectProperty currentProperty = currentSmoDefinition.ExtendingObject.Properties[newProp.Name];
            ExtendObjectProperty newProperty = newSmoDefinition.ExtendingObject.Properties[newProp.Name];
            bool changed = false;
            if (newProp.Type != current.Type)
            {
              changed = true;
            }
            else
            {
              switch (newProp.Type)
              {
                // For Number, either a different constant size or a different max size counts as
                // changed; max size "10" becoming "20" is rejected.
                case SourceCode.SmartObjects.ServiceBrokerStore.SmartObjectDataType.Number:
                  string currentConstantSize = currentProperty.Metadata.ServiceElements[SmartObjectManagementServer.ServiceProperty_Metadata_ConstantSize].Value;
                  if (currentConstantSize != newProperty.Metadata.ServiceElements[SmartObjectManagementServer.ServiceProperty_Metadata_ConstantSize].Value)
                  {
                    changed = true;
                    break;
                  }
                  string currentMaxSize = currentProperty.Metadata.ServiceElements[SmartObjectManagementServer.ServiceProperty_Metadata_MaxSize].Value;
                  changed = currentMaxSize != newProperty.Metadata.ServiceElements[SmartObjectManagementServer.ServiceProperty_Metadata_MaxSize].Value;
                  break;
                // For Decimal, only the number of decimal places is compared; other types are
                // compared by type alone.
                case SourceCode.SmartObjects.ServiceBrokerStore.SmartObjectDataType.Decimal:
                  string currentDecimalPlaces = currentProperty.Metadata.ServiceElements[SmartObjectManagementServer.ServiceProperty_Metadata_DecimalPlaces].Value;
                  changed = currentDecimalPlaces != newProperty.Metadata.ServiceElements[SmartObjectManagementServer.ServiceProperty_Metadata_DecimalPlaces].Value;
                  break;
              }
            }
            if (changed)
              throw new Exception(string.Format(Resources.ErrorChangedProtectedAssociationProperty, (object) newProp.Metadata.DisplayName));
          }
        }
      }
    }

    /// <summary>
    /// Throws when a property used by a protected association exists in the stored definition but
    /// is missing from the new one.
    /// </summary>
    private void ValidateProtectedAssociationPropertiesBeenRemoved(
      SmartObjectDefinition currentSmoDefinition,
      SmartObjectDefinition newSmoDefinition,
      IEnumerable<SourceCode.SmartObjects.ServiceBrokerStore.Model.SmartObjectAssociation> protectedAssociations)
    {
      using (IEnumerator<SmartPropertyDefinition> enumerator = currentSmoDefinition.Properties.GetEnumerator())
      {
        while (enumerator.MoveNext())
        {
          SmartPropertyDefinition current = enumerator.Current;
          bool found = false;
          foreach (SmartPropertyDefinition property in newSmoDefinition.Properties)
          {
            if (property.Name == current.Name)
            {
              found = true;
              break;
            }
          }
          if (!found && protectedAssociations.Any<SourceCode.SmartObjects.ServiceBrokerStore.Model.SmartObjectAssociation>((Func<SourceCode.SmartObjects.ServiceBrokerStore.Model.SmartObjectAssociation, bool>) (a => a.Properties.Any<SourceCode.SmartObjects.ServiceBrokerStore.Model.SmartObjectAssociationProperty>((Func<SourceCode.SmartObjects.ServiceBrokerStore.Model.SmartObjectAssociationProperty, bool>) (p =>
          {
            if (p.SmartObjectGuid == newSmoDefinition.Guid && p.From == current.Name)
              return true;
            return p.RefSmartObjectGuid == newSmoDefinition.Guid && p.To == current.Name;
          })))))
            throw new Exception(string.Format(Resources.ErrorChangedProtectedAssociationProperty, (object) current.Metadata.DisplayName));
        }
      }
    }

    /// <summary>
    /// Returns the store's checksum; GetSmartObjectChanges compares clients' checksums against it.
    /// </summary>
    public int GetCheckSum()
    {
      string methodName = "GetUserVersions()";
      this.InitializeMethod(methodName);
      try
      {
        return this.GetServiceBrokerStore().GetCheckSum();
      }
      catch (Exception ex)
      {
        throw SmartObjectManagementServer.LogException(ex, methodName);
      }
      finally
      {
        this.FinilizeMethod(methodName);
      }
    }

    /// <summary>
    /// Binary change query: the request holds an optional checksum and an optional guid list, and
    /// the reply is a count followed by guid and UTC timestamp pairs.
    /// </summary>
    public byte[] GetSmartObjectChanges(byte[] data)
    {
      string methodName = "GetSmartObjectChanges" + "(byte[] " + nameof (data) + ")";
      this.InitializeMethod(methodName);
      try
      {
        ArchiveX request = new ArchiveX(data);
        ArchiveX response = new ArchiveX();
        // If the client's checksum equals the current one, the reply is a single 0 count, the same
        // reply as when the store reports no changes.
        if (request.GetBool())
        {
          int checkSum = request.GetInt32();
          if (this.GetCheckSum() == checkSum)
          {
            response.AddInt32(0);
            return SmartObjectManagementServer.GetData(response);
          }
        }
        Guid[] guids = (Guid[]) null;
        // The guid list is read only when its presence flag is true; otherwise null goes to the
        // store.
        if (request.GetBool())
        {
          int count = request.GetInt32();
          guids = new Guid[count];
          for (int index = 0; index < count; ++index)
            guids[index] = request.GetGuid();
        }
        IDictionary<Guid, DateTime> smartObjectChanges = this.GetServiceBrokerStore().GetSmartObjectChanges((IEnumerable<Guid>) guids);
        if (smartObjectChanges == null)
        {
          response.AddInt32(0);
        }
        else
        {
          response.AddInt32(smartObjectChanges.Count);
          foreach (KeyValuePair<Guid, DateTime> keyValuePair in (IEnumerable<KeyValuePair<Guid, DateTime>>) smartObjectChanges)
          {
            response.AddGuid(keyValuePair.Key);
            // Times are converted to UTC before writing.
            response.AddDateTime(keyValuePair.Value.ToUniversalTime());
          }
        }
        return SmartObjectManagementServer.GetData(response);
      }
      catch (Exception ex)
      {
        throw SmartObjectManagementServer.LogException(ex, methodName);
      }
      finally
      {
        this.FinilizeMethod(methodName);
      }
    }

    /// <summary>
    /// Deletes a service instance unless it has dependants; returns an empty string or the
    /// dependency XML.
    /// </summary>
    public string DeleteServiceInstance(Guid ServiceIstanceGuid, bool IgnoreDependancy)
    {
      string methodName = "DeleteServiceInstance( " + ServiceIstanceGuid.ToString() + " , " + IgnoreDependancy.ToString() + " )";
      this.InitializeMethod(methodName);
      try
      {
        if (!IgnoreDependancy)
        {
          // Dependants are looked up by instance guid under the service-instance dependency class.
          IDependancyObject dependancyObjectInstance = SmartObjectManagementServer._dependancyService.GetDependancyObjectInstance();
          dependancyObjectInstance.Id = ServiceIstanceGuid.ToString();
          dependancyObjectInstance.Class.Id = SmartObjectManagementServer._soServicesDependancyClassID;
          IDependancyObjectCollection dependants = SmartObjectManagementServer._dependancyService.GetDependants(dependancyObjectInstance);
          if (dependants != null)
          {
            if (dependants.Count > 0)
              return this.GetDependancyExceptionData(dependants);
          }
        }
        this.GetServiceBrokerStore().DeleteServiceInstance(ServiceIstanceGuid);
        // Reports a Delete change, which clears the local cache and broadcasts to other nodes.
        this.BroadCastServiceInstanceChanged(ServiceIstanceGuid, ChangeAction.Delete);
        IDependancyObject removedObject = SmartObjectManagementServer._dependancyService.GetDependancyObjectInstance();
        removedObject.Id = ServiceIstanceGuid.ToString();
        removedObject.Class.Id = SmartObjectManagementServer._soServicesDependancyClassID;
        // Removes the instance's own dependency links after the delete.
        SmartObjectManagementServer._dependancyService.RemoveDependancy(removedObject);
        return string.Empty;
      }
      catch (Exception ex)
      {
        throw SmartObjectManagementServer.LogException(ex, methodName);
      }
      finally
      {
        this.FinilizeMethod(methodName);
      }
    }

    /// <summary>
    /// Deletes a service type unless it has dependants; returns an empty string or the dependency
    /// XML.
    /// </summary>
    public string DeleteServiceType(Guid ServiceTypeGuid, bool IgnoreDependancy)
    {
      string methodName = "DeleteServiceType( + " + ServiceTypeGuid.ToString() + " , " + IgnoreDependancy.ToString() + " )";
      this.InitializeMethod(methodName);
      try
      {
        if (!IgnoreDependancy)
        {
          IDependancyObject dependancyObjectInstance = SmartObjectManagementServer._dependancyService.GetDependancyObjectInstance();
          dependancyObjectInstance.Id = ServiceTypeGuid.ToString();
          dependancyObjectInstance.Class.Id = SmartObjectManagementServer._soServicesTypeDependancyClassID;
          IDependancyObjectCollection dependants = SmartObjectManagementServer._dependancyService.GetDependants(dependancyObjectInstance);
          if (dependants != null)
          {
            if (dependants.Count > 0)
              return this.GetDependancyExceptionData(dependants);
          }
        }
        this.GetServiceBrokerStore().DeleteServiceType(ServiceTypeGuid);
        // Broadcasts the type deletion to other nodes.
        NetworkLoadBalancedTools.BroadcastServiceTypeChanged(this._nlbManager, ServiceTypeGuid, ChangeAction.Delete);
        IDependancyObject removedObject = SmartObjectManagementServer._dependancyService.GetDependancyObjectInstance();
        removedObject.Id = ServiceTypeGuid.ToString();
        removedObject.Class.Id = SmartObjectManagementServer._soServicesTypeDependancyClassID;
        SmartObjectManagementServer._dependancyService.RemoveDependancy(removedObject);
        return string.Empty;
      }
      catch (Exception ex)
      {
        throw SmartObjectManagementServer.LogException(ex, methodName);
      }
      finally
      {
        this.FinilizeMethod(methodName);
      }
    }

    public string GetCompareSmartObjects()
    {
      string methodName = "GetCompareSmartObjects()";
      this.InitializeMethod(methodName);
      try
      {
        return this.GetServiceBrokerStore().GetCompareSmartObjects();
      }
      catch (Exception ex)
      {
        throw SmartObjectManagementServer.LogException(ex, methodName);
      }
      finally
      {
        this.FinilizeMethod(methodName);
      }
    }

    /// <summary>
    /// Builds a design-time graph of the named SmartObjects to the given level through the factory.
    /// </summary>
    public string GetDesignSmartObjectGraph(string[] names, int level)
    {
      string methodName = "GetDesignSmartObjectGraph(string[] names, int level)";
      this.InitializeMethod(methodName);
      try
      {
        return this.GetRuntimeObjectFactory().GetDesignSmartObjectGraph(names, level);
      }
      catch (Exception ex)
      {
        throw SmartObjectManagementServer.LogException(ex, methodName);
      }
      finally
      {
        this.FinilizeMethod(methodName);
      }
    }

    /// <summary>
    /// Compact XML of the SmartObjects generated from the instance.
    /// </summary>
    public string GetGeneratedSmartObjects(Guid serviceInstanceGuid)
    {
      string methodName = "GetGeneratedSmartObjects(Guid serviceInstanceGuid)";
      this.InitializeMethod(methodName);
      try
      {
        return this.GetServiceBrokerStore().GetGeneratedSmartObjects(serviceInstanceGuid).ToXmlCompact();
      }
      catch (Exception ex)
      {
        throw SmartObjectManagementServer.LogException(ex, methodName);
      }
      finally
      {
        this.FinilizeMethod(methodName);
      }
    }

    public string GetGeneratedSmartObject(Guid serviceInstanceGuid, string serviceObjectName)
    {
      string methodName = "GetGeneratedSmartObject(Guid serviceInstanceGuid, string serviceObjectName)";
      this.InitializeMethod(methodName);
      try
      {
        return this.GetServiceBrokerStore().GetSmartObjectInfo(serviceInstanceGuid, serviceObjectName).ToXmlCompact();
      }
      catch (Exception ex)
      {
        throw SmartObjectManagementServer.LogException(ex, methodName);
      }
      finally
      {
        this.FinilizeMethod(methodName);
      }
    }

    public string GetListableSmartObject(bool all)
    {
      string methodName = "GetListableSmartObject( " + all.ToString() + " )";
      this.InitializeMethod(methodName);
      try
      {
        return this.GetServiceBrokerStore().GetReportableSmartObjects(all).ToXmlCompact();
      }
      catch (Exception ex)
      {
        throw SmartObjectManagementServer.LogException(ex, methodName);
      }
      finally
      {
        this.FinilizeMethod(methodName);
      }
    }

    /// <summary>
    /// Maps each service assembly type found in the broker folder's top-level DLLs to the file that
    /// holds it.
    /// </summary>
    public Dictionary<string, string> GetServiceBrokerFileList()
    {
      string methodName = "GetServiceBrokerFileList()";
      this.InitializeMethod(methodName);
      Dictionary<string, string> files = new Dictionary<string, string>();
      try
      {
        string serviceBrokerPath = ConfigurationManager.SmartObjectsRuntimeConfiguration.ServiceBrokerPath;
        if (!Directory.Exists(serviceBrokerPath))
          throw new Exception(Resources.ErrorDirectoryNotExist);
        // Directory.GetFiles already returns paths prefixed with the folder, and Path.Combine
        // returns its second argument when that is rooted, so for a rooted folder both key and
        // value are the same full path.
        string[] fileNames = Directory.GetFiles(serviceBrokerPath, "*.dll", SearchOption.TopDirectoryOnly);
        for (int index = 0; index < fileNames.Length; ++index)
          files.Add(Path.Combine(serviceBrokerPath, fileNames[index]), fileNames[index]);
        // Replaces the file map with a type-name-to-file map.
        files = this.AvailableServices(files);
        return files;
      }
      catch (Exception ex)
      {
        throw SmartObjectManagementServer.LogException(ex, methodName);
      }
      finally
      {
        this.FinilizeMethod(methodName);
      }
    }

    /// <summary>
    /// Looks up an instance guid by service type and instance name.
    /// </summary>
    public Guid GetServiceInstanceGuid(Guid serviceTypeGuid, string serviceInstanceName)
    {
      string methodName = "GetServiceInstanceGuid( " + serviceTypeGuid.ToString() + ", " + serviceInstanceName + " )";
      try
      {
        return this.GetServiceBrokerStore().GetServiceInstanceGuid(serviceTypeGuid, serviceInstanceName);
      }
      catch (Exception ex)
      {
        throw SmartObjectManagementServer.LogException(ex, methodName);
      }
      finally
      {
        this.FinilizeMethod(methodName);
      }
    }

    /// <summary>
    /// Masks configuration values that the service type's template marks as protected, changing the
    /// given instances in place before they are serialized.
    /// </summary>
    private void RemoveProtectedConfigFields(
      params SourceCode.SmartObjects.ServiceBrokerStore.IServiceInstance[] serviceInstances)
    {
      if (serviceInstances == null || !((IEnumerable<SourceCode.SmartObjects.ServiceBrokerStore.IServiceInstance>) serviceInstances).Any<SourceCode.SmartObjects.ServiceBrokerStore.IServiceInstance>())
        return;
      // Templates are loaded once per service type within this call.
      Dictionary<Guid, SourceCode.SmartObjects.ServiceBrokerStore.Model.ServiceInstance> dictionary = new Dictionary<Guid, SourceCode.SmartObjects.ServiceBrokerStore.Model.ServiceInstance>();
      foreach (SourceCode.SmartObjects.ServiceBrokerStore.IServiceInstance serviceInstance in serviceInstances)
      {
        if (serviceInstance.SettingKeys != null && serviceInstance.SettingKeys.Any<SourceCode.SmartObjects.ServiceBrokerStore.ISettingKey>())
        {
          SourceCode.SmartObjects.ServiceBrokerStore.Model.ServiceInstance configInstance;
          if (!dictionary.TryGetValue(serviceInstance.ServiceTypeGuid, out configInstance))
          {
            SourceCode.SmartObjects.ServiceBrokerStore.IServiceType serviceType = this.GetServiceBrokerStore().GetServiceType(serviceInstance.ServiceTypeGuid);
            // Instances whose service type is not found are left unmasked.
            if (serviceType == null)
              continue;
            configInstance = new SourceCode.SmartObjects.ServiceBrokerStore.Model.ServiceInstance();
            // The template comes from loading the service type's assembly configuration and
            // reading it into a blank ServiceInstance.
            XmlHelper.FromXml(new Action<XmlReader>(configInstance.ReadServiceConfig), this.LoadServiceInstanceConfig(serviceType.AssemblyLocation, serviceType.TypeFullName));
            dictionary[serviceInstance.ServiceTypeGuid] = configInstance;
          }
          foreach (SourceCode.SmartObjects.ServiceBrokerStore.ISettingKey configProtectedField in configInstance.SettingKeys.Where<SourceCode.SmartObjects.ServiceBrokerStore.ISettingKey>((Func<SourceCode.SmartObjects.ServiceBrokerStore.ISettingKey, bool>) (i => i.IsProtectedField)))
          {
            // Only keys present on the instance and of the concrete SettingKey type are masked.
            if (serviceInstance.SettingKeys.FirstOrDefault<SourceCode.SmartObjects.ServiceBrokerStore.ISettingKey>((Func<SourceCode.SmartObjects.ServiceBrokerStore.ISettingKey, bool>) (i => i.Name == configProtectedField.Name)) is SourceCode.SmartObjects.ServiceBrokerStore.Model.SettingKey settingKey)
            {
              settingKey.IsProtectedField = new bool?(true);
              // The value becomes eight bullet characters and both flags are set, so callers know
              // a protected value exists without seeing it.
              settingKey.Value = new string('•', 8);
              settingKey.HasProtectedValue = new bool?(true);
            }
          }
        }
      }
    }

    /// <summary>
    /// Returns the instance with its service objects as XML, protected settings masked.
    /// </summary>
    public string GetServiceInstance(Guid ServiceInstanceGuid)
    {
      string methodName = "GetServiceInstance( " + ServiceInstanceGuid.ToString() + " )";
      this.InitializeMethod(methodName);
      try
      {
        SourceCode.SmartObjects.ServiceBrokerStore.Model.ServiceInstance serviceInstance = this.GetServiceBrokerStore().GetServiceInstanceObjects(ServiceInstanceGuid) as SourceCode.SmartObjects.ServiceBrokerStore.Model.ServiceInstance;
        this.RemoveProtectedConfigFields((SourceCode.SmartObjects.ServiceBrokerStore.IServiceInstance) serviceInstance);
        return ((SourceCode.SmartObjects.ServiceBrokerStore.IServiceInstance) serviceInstance).ToXml();
      }
      catch (Exception ex)
      {
        throw SmartObjectManagementServer.LogException(ex, methodName);
      }
      finally
      {
        this.FinilizeMethod(methodName);
      }
    }

    public string GetServiceInstance(Guid ServiceInstanceGuid, string serviceExplorerLevel)
    {
      // Enum.Parse is case-sensitive and runs before InitializeMethod, so an unknown level throws
      // without passing through LogException.
      ServiceExplorerLevel level = (ServiceExplorerLevel) Enum.Parse(typeof (ServiceExplorerLevel), serviceExplorerLevel);
      string methodName = string.Format("GetServiceInstance(Guid ServiceInstanceGuid [{0}], serviceExplorerLevel [{1}])", (object) ServiceInstanceGuid, (object) level);
      this.InitializeMethod(methodName);
      try
      {
        SourceCode.SmartObjects.ServiceBrokerStore.Model.ServiceInstance serviceInstance;
        switch (level)
        {
          // ServiceInstance level loads the compact form, ServiceObject the compact form with
          // objects, and any other level the full instance.
          case ServiceExplorerLevel.ServiceInstance:
            serviceInstance = this.GetServiceBrokerStore().GetServicesInstanceCompact(ServiceInstanceGuid) as SourceCode.SmartObjects.ServiceBrokerStore.Model.ServiceInstance;
            break;
          case ServiceExplorerLevel.ServiceObject:
            serviceInstance = this.GetServiceBrokerStore().GetServiceInstanceCompactForObjects(ServiceInstanceGuid) as SourceCode.SmartObjects.ServiceBrokerStore.Model.ServiceInstance;
            break;
          default:
            serviceInstance = this.GetServiceBrokerStore().GetServiceInstanceObjects(ServiceInstanceGuid) as SourceCode.SmartObjects.ServiceBrokerStore.Model.ServiceInstance;
            break;
        }
        // A missing instance yields null rather than throwing.
        if (serviceInstance == null)
          return (string) null;
        this.RemoveProtectedConfigFields((SourceCode.SmartObjects.ServiceBrokerStore.IServiceInstance) serviceInstance);
        return ((SourceCode.SmartObjects.ServiceBrokerStore.IServiceInstance) serviceInstance).ToXml();
      }
      catch (Exception ex)
      {
        throw SmartObjectManagementServer.LogException(ex, methodName);
      }
      finally
      {
        this.FinilizeMethod(methodName);
      }
    }

    /// <summary>
    /// Compact instance XML with protected settings masked, or null when not found.
    /// </summary>
    public string GetServiceInstanceCompact(Guid ServiceInstanceGuid)
    {
      string methodName = "GetServiceInstanceCompact( " + ServiceInstanceGuid.ToString() + " )";
      this.InitializeMethod(methodName);
      try
      {
        SourceCode.SmartObjects.ServiceBrokerStore.IServiceInstance serviceInstance = this.GetServiceBrokerStore().GetServiceInstanceCompact(ServiceInstanceGuid);
        if (serviceInstance == null)
          return (string) null;
        this.RemoveProtectedConfigFields(serviceInstance);
        return serviceInstance.ToXml();
      }
      catch (Exception ex)
      {
        throw SmartObjectManagementServer.LogException(ex, methodName);
      }
      finally
      {
        this.FinilizeMethod(methodName);
      }
    }

    /// <summary>
    /// Finds the first type in the broker assembly that implements an interface named
    /// IServiceAssembly, matched without case, and builds the schema document with it.
    /// </summary>
    public string GetServiceInstanceSchemaDoc(
      string FileName,
      string CompletedConfig,
      Guid serviceInstanceGuid,
      string serviceInstanceName,
      string serviceInstanceDisplayName,
      string serviceInstanceDescription)
    {
      // The file name is resolved inside the broker folder, which throws for names outside it.
      Assembly assembly = Assembly.LoadFrom(SmartObjectManagementServer.GetServiceBrokerAssemblyPath(FileName));
      if (assembly == (Assembly) null)
        throw new NullReferenceException(nameof (assembly));
      System.Type serviceAssemblyType = ((IEnumerable<System.Type>) assembly.GetTypes()).Where<System.Type>((Func<System.Type, bool>) (t => t.GetInterface("IServiceAssembly", true) != (System.Type) null)).FirstOrDefault<System.Type>();
      if (serviceAssemblyType == (System.Type) null)
        throw new NullReferenceException(nameof (serviceAssemblyType));
      // Passes the original file name, not the resolved path, to the other overload.
      return this.GetServiceInstanceSchemaDoc(FileName, serviceAssemblyType.FullName, CompletedConfig, serviceInstanceGuid, serviceInstanceName, serviceInstanceDisplayName, serviceInstanceDescription);
    }

    /// <summary>
    /// Asks the broker for a schema document of the service instance, passing the key pair so
    /// configuration can be encrypted.
    /// </summary>
    public string GetServiceInstanceSchemaDoc(
      string fileName,
      string className,
      string completedConfig,
      Guid serviceInstanceGuid,
      string serviceInstanceName,
      string serviceInstanceDisplayName,
      string serviceInstanceDescription)
    {
      string methodName = string.Format("GetServiceInstanceSchemaDoc({0}, {1}, string CompletedConfig, {2}))", (object) fileName, (object) className, (object) serviceInstanceGuid);
      this.InitializeMethod(methodName);
      try
      {
        return this.GetServiceBroker().GetServiceInstanceSchemaDoc(fileName, className, completedConfig, this._XMLKeyPair, this._KeySize, serviceInstanceGuid, serviceInstanceName, serviceInstanceDisplayName, serviceInstanceDescription);
      }
      catch (Exception ex)
      {
        throw SmartObjectManagementServer.LogException(ex, methodName);
      }
      finally
      {
        this.FinilizeMethod(methodName);
      }
    }

    /// <summary>
    /// Resolves a file name against the configured broker folder and rejects any result outside it.
    /// </summary>
    private static string GetServiceBrokerAssemblyPath(string fileName)
    {
      string serviceBrokerPath = ConfigurationManager.SmartObjectsRuntimeConfiguration.ServiceBrokerPath;
      // An empty folder setting means the current directory.
      string basePath = Path.GetFullPath(string.IsNullOrEmpty(serviceBrokerPath) ? "." : serviceBrokerPath);
      string fullPath = Path.GetFullPath(Path.Combine(basePath, fileName));
      // Adding the separator stops sibling folders matching by prefix: with folder "C:\Brokers",
      // "C:\BrokersOld\x.dll" does not start with "C:\Brokers\".
      if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal))
        basePath += Path.DirectorySeparatorChar.ToString();
      // "x.dll" becomes "C:\Brokers\x.dll" and passes, while "..\y.dll" becomes "C:\y.dll" and
      // throws UnauthorizedAccessException; the comparison ignores case.
      if (!fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase))
        throw new UnauthorizedAccessException(fileName);
      return fullPath;
    }

    /// <summary>
    /// Lists a service type's instances in compact form, masked, inside one "serviceinstances"
    /// element.
    /// </summary>
    public string GetServiceInstancesCompact(Guid ServiceTypeGuid)
    {
      string methodName = "GetServiceInstancesCompact( " + ServiceTypeGuid.ToString() + " )";
      this.InitializeMethod(methodName);
      try
      {
        SourceCode.SmartObjects.ServiceBrokerStore.IServiceInstance[] serviceInstances = this.GetServiceBrokerStore().GetServicesInstancesCompact(ServiceTypeGuid).ToArray<SourceCode.SmartObjects.ServiceBrokerStore.IServiceInstance>();
        this.RemoveProtectedConfigFields(serviceInstances);
        return XmlHelper.ToXml((Action<XmlWriter>) (writer =>
        {
          writer.WriteStartElement("serviceinstances");
          foreach (SourceCode.SmartObjects.ServiceBrokerStore.IServiceInstance serviceInstance in serviceInstances)
            ((SourceCode.SmartObjects.ServiceBrokerStore.Model.ServiceInstance) serviceInstance).WriteXml(writer);
          writer.WriteEndElement();
        }));
      }
      catch (Exception ex)
      {
        throw SmartObjectManagementServer.LogException(ex, methodName);
      }
      finally
      {
        this.FinilizeMethod(methodName);
      }
    }

    public string GetServiceType(Guid ServiceTypeGuid)
    {
      string methodName = "GetServiceType( " + ServiceTypeGuid.ToString() + " )";
      this.InitializeMethod(methodName);
      try
      {
        return this.GetServiceBrokerStore().GetServiceType(ServiceTypeGuid).ToXml();
      }
      catch (Exception ex)
      {
        throw SmartObjectManagementServer.LogException(ex, methodName);
      }
      finally
      {
        this.FinilizeMethod(methodName);
      }
    }

    public string GetServiceTypes()
    {
      string methodName = "GetServiceTypes()";
      this.InitializeMethod(methodName);
      try
      {
        return ((IEnumerable<SourceCode.SmartObjects.ServiceBrokerStore.IServiceType>) this.GetServiceBrokerStore().GetServiceTypes()).ToXml("servicetypes");
      }
      catch (Exception ex)
      {
        throw SmartObjectManagementServer.LogException(ex, methodName);
      }
      finally
      {
        this.FinilizeMethod(methodName);
      }
    }

    /// <summary>
    /// Builds a runtime graph of the named SmartObjects through the factory.
    /// </summary>
    public string GetSmartObjectGraph(string[] names)
    {
      string methodName = "GetSmartObjectGraph(string[] names)";
      this.InitializeMethod(methodName);
      try
      {
        return this.GetRuntimeObjectFactory().GetSmartObjectGraph(names);
      }
      catch (Exception ex)
      {
        throw SmartObjectManagementServer.LogException(ex, methodName);
      }
      finally
      {
        this.FinilizeMethod(methodName);
      }
    }

    public string GetSmartObjectInfo(Guid guid)
    {
      this.InitializeMethod("GetSmartObjectInfo(Guid guid)");
      try
      {
        return this.GetServiceBrokerStore().GetSmartObjectInfo(guid).ToXmlCompact();
      }
      catch (Exception ex)
      {
        throw SmartObjectManagementServer.LogException(ex, "GetSmartObjectInfo(Guid guid)");
      }
      finally
      {
        this.FinilizeMethod("GetSmartObjectInfo(Guid guid)");
      }
    }

    public string GetSmartObjectInfo(Guid serviceInstanceGuid, string serviceObjectName)
    {
      this.InitializeMethod("GetSmartObjectInfo(Guid serviceInstanceGuid, string serviceObjectName)");
      try
      {
        return this.GetServiceBrokerStore().GetSmartObjectInfo(serviceInstanceGuid, serviceObjectName).ToXmlCompact();
      }
      catch (Exception ex)
      {
        throw SmartObjectManagementServer.LogException(ex, "GetSmartObjectInfo(Guid serviceInstanceGuid, string serviceObjectName)");
      }
      finally
      {
        this.FinilizeMethod("GetSmartObjectInfo(Guid serviceInstanceGuid, string serviceObjectName)");
      }
    }

    /// <summary>
    /// The argument only appears in the log label; the result is the same as
    /// GetSmartObjects(false).
    /// </summary>
    public string GetSmartObjects(string noparam)
    {
      string methodName = "GetSmartObjects( " + noparam + " )";
      this.InitializeMethod(methodName);
      try
      {
        return this.GetServiceBrokerStore().GetSmartObjectsCompact(false).ToXmlCompact();
      }
      catch (Exception ex)
      {
        throw SmartObjectManagementServer.LogException(ex, methodName);
      }
      finally
      {
        this.FinilizeMethod(methodName);
      }
    }

    public string GetSmartObjects(bool all)
    {
      string methodName = "GetSmartObjects( " + all.ToString() + " )";
      this.InitializeMethod(methodName);
      try
      {
        return this.GetServiceBrokerStore().GetSmartObjectsCompact(all).ToXmlCompact();
      }
      catch (Exception ex)
      {
        throw SmartObjectManagementServer.LogException(ex, methodName);
      }
      finally
      {
        this.FinilizeMethod(methodName);
      }
    }

    public string GetSmartObjects(Guid[] guids)
    {
      string methodName = "GetSmartObjects(Guid[] guids)";
      this.InitializeMethod(methodName);
      try
      {
        return this.GetServiceBrokerStore().GetSmartObjectsCompact(guids, false).ToXmlCompact();
      }
      catch (Exception ex)
      {
        throw SmartObjectManagementServer.LogException(ex, methodName);
      }
      finally
      {
        this.FinilizeMethod(methodName);
      }
    }

    public string GetSmartObjects(string[] names)
    {
      string methodName = "GetSmartObjects(string[] names)";
      this.InitializeMethod(methodName);
      try
      {
        return this.GetServiceBrokerStore().GetSmartObjectsCompact(names, false).ToXmlCompact();
      }
      catch (Exception ex)
      {
        throw SmartObjectManagementServer.LogException(ex, methodName);
      }
      finally
      {
        this.FinilizeMethod(methodName);
      }
    }

    public string GetSmartObjects(Guid serviceInstanceGuid)
    {
      string methodName = string.Format("GetSmartObjects(Guid serviceInstanceGuid) [{0}]", (object) serviceInstanceGuid);
      this.InitializeMethod(methodName);
      try
      {
        return this.GetServiceBrokerStore().GetSmartObjectsCompact(serviceInstanceGuid).ToXmlCompact();
      }
      catch (Exception ex)
      {
        throw SmartObjectManagementServer.LogException(ex, methodName);
      }
      finally
      {
        this.FinilizeMethod(methodName);
      }
    }

    public string GetSmartObjects(Guid[] guids, bool all)
    {
      string methodName = "GetSmartObjects(Guid[] guids, " + all.ToString() + " )";
      this.InitializeMethod(methodName);
      try
      {
        return this.GetServiceBrokerStore().GetSmartObjectsCompact(guids, all).ToXmlCompact();
      }
      catch (Exception ex)
      {
        throw SmartObjectManagementServer.LogException(ex, methodName);
      }
      finally
      {
        this.FinilizeMethod(methodName);
      }
    }

    public string GetSmartObjects(string[] names, bool all)
    {
      string methodName = "GetSmartObjects(string[] names, " + all.ToString() + " )";
      this.InitializeMethod(methodName);
      try
      {
        return this.GetServiceBrokerStore().GetSmartObjectsCompact(names, all).ToXmlCompact();
      }
      catch (Exception ex)
      {
        throw SmartObjectManagementServer.LogException(ex, methodName);
      }
      finally
      {
        this.FinilizeMethod(methodName);
      }
    }

    public string GetSmartObjects(Guid serviceInstanceGuid, string serviceObjectName)
    {
      string methodName = "GetSmartObjects( " + serviceInstanceGuid.ToString() + " , " + serviceObjectName + " )";
      this.InitializeMethod(methodName);
      try
      {
        return this.GetServiceBrokerStore().GetSmartObjectsCompact(serviceInstanceGuid, serviceObjectName).ToXmlCompact();
      }
      catch (Exception ex)
      {
        throw SmartObjectManagementServer.LogException(ex, methodName);
      }
      finally
      {
        this.FinilizeMethod(methodName);
      }
    }

    public string GetSmartObjects(string createdBy, string modifiedBy, int lastNumberOfModified)
    {
      string methodName = "GetSmartObjects(int lastNumberOfModified)";
      this.InitializeMethod(methodName);
      if (createdBy == "@Me")
        createdBy = this.GetUsername();
      if (modifiedBy == "@Me")
        modifiedBy = this.GetUsername();
      try
      {
        return this.GetServiceBrokerStore().GetSmartObjectsCompact(createdBy, modifiedBy, lastNumberOfModified).ToXmlCompact();
      }
      catch (Exception ex)
      {
        throw SmartObjectManagementServer.LogException(ex, methodName);
      }
      finally
      {
        this.FinilizeMethod(methodName);
      }
    }

    public string GetSmartObjects(string searchProperty, string searchOperator, string value)
    {
      string methodName = "GetSmartObjects(string searchProperty, string searchOperator, string value)";
      this.InitializeMethod(methodName);
      try
      {
        // Both strings are parsed into enums before the query; an unknown value throws and is
        // logged.
        SourceCode.SmartObjects.SearchProperty property = searchProperty.Parse<SourceCode.SmartObjects.SearchProperty>();
        SourceCode.SmartObjects.SearchOperator searchOp = searchOperator.Parse<SourceCode.SmartObjects.SearchOperator>();
        return this.GetServiceBrokerStore().GetSmartObjectsCompact(property, searchOp, value).ToXmlCompact();
      }
      catch (Exception ex)
      {
        throw SmartObjectManagementServer.LogException(ex, methodName);
      }
      finally
      {
        this.FinilizeMethod(methodName);
      }
    }

    public string GetSmartObjects(
      SearchProperty searchProperty,
      Wildcard searchValue,
      bool All)
    {
      string methodName = "GetSmartObjects(SearchProperty searchProperty, Wildcard searchValue, bool All)";
      this.InitializeMethod(methodName);
      try
      {
        return this.GetServiceBrokerStore().GetSmartObjectsCompact(searchProperty, searchValue, All).ToXmlCompact();
      }
      catch (Exception ex)
      {
        throw SmartObjectManagementServer.LogException(ex, methodName);
      }
      finally
      {
        this.FinilizeMethod(methodName);
      }
    }

    /// <summary>
    /// Query by a list of type names; the store decides how all and distinctType filter.
    /// </summary>
    public string GetSmartObjectsBytype(string[] typeNames, bool all, bool distinctType)
    {
      string methodName = string.Format("GetSmartObjectsBytype(string[] typeNames, bool all={0}, bool distinctType={1})", (object) all, (object) distinctType);
      this.InitializeMethod(methodName);
      try
      {
        return this.GetServiceBrokerStore().GetSmartObjectsCompactByType(typeNames, all, distinctType).ToXmlCompact();
      }
      catch (Exception ex)
      {
        throw SmartObjectManagementServer.LogException(ex, methodName);
      }
      finally
      {
        this.FinilizeMethod(methodName);
      }
    }

    public string GetSmartObjectsBytypes(string[] typeNames, bool all, bool distinctType)
    {
      string methodName = string.Format("GetSmartObjectsBytypes(string[] typeNames, bool all={0}, bool distinctType={1})", (object) all, (object) distinctType);
      this.InitializeMethod(methodName);
      try
      {
        return this.GetServiceBrokerStore().GetSmartObjectsCompactByTypes(typeNames, all, distinctType).ToXmlCompact();
      }
      catch (Exception ex)
      {
        throw SmartObjectManagementServer.LogException(ex, methodName);
      }
      finally
      {
        this.FinilizeMethod(methodName);
      }
    }

    public string GetSmartObjectsStartsWith(string value)
    {
      string methodName = "GetSmartObjectsStartsWith( " + value + " )";
      this.InitializeMethod(methodName);
      try
      {
        return this.GetServiceBrokerStore().GetSmartObjectsStartsWithCompact(value, false).ToXmlCompact();
      }
      catch (Exception ex)
      {
        throw SmartObjectManagementServer.LogException(ex, methodName);
      }
      finally
      {
        this.FinilizeMethod(methodName);
      }
    }

    public string GetSmartObjectsStartWith(string value, bool all)
    {
      string methodName = "GetSmartObjectsStartWith( " + value + " , " + all.ToString() + " )";
      this.InitializeMethod(methodName);
      try
      {
        return this.GetServiceBrokerStore().GetSmartObjectsStartsWithCompact(value, all).ToXmlCompact();
      }
      catch (Exception ex)
      {
        throw SmartObjectManagementServer.LogException(ex, methodName);
      }
      finally
      {
        this.FinilizeMethod(methodName);
      }
    }

    /// <summary>
    /// Loads a service type's configuration template in a broker domain named by a new guid, so
    /// each call gets its own domain.
    /// </summary>
    public string LoadServiceInstanceConfig(string fileName, string className)
    {
      string methodName = string.Format("LoadServiceInstanceConfig( {0}, {1} )", (object) fileName, (object) className);
      this.InitializeMethod(methodName);
      Guid domain = Guid.NewGuid();
      Broker serviceBroker = this.GetServiceBroker();
      try
      {
        return serviceBroker.LoadServiceInstanceConfig(domain, fileName, className);
      }
      catch (Exception ex)
      {
        throw SmartObjectManagementServer.LogException(ex, methodName);
      }
      finally
      {
        // The domain is unloaded even when loading fails.
        serviceBroker.UnloadDomain(domain);
        this.FinilizeMethod(methodName);
      }
    }

    /// <summary>
    /// Refreshes the instance from its service, then clears caches and broadcasts the change.
    /// </summary>
    public bool RefreshServiceInstance(Guid serviceGuid)
    {
      string methodName = string.Format("RefreshServiceInstance([{0}])", (object) serviceGuid);
      this.InitializeMethod(methodName);
      try
      {
        bool refreshed = this.GetServiceBroker().RefreshServiceInstance(serviceGuid);
        this.BroadCastServiceInstanceChanged(serviceGuid, ChangeAction.Changed);
        return refreshed;
      }
      catch (Exception ex)
      {
        throw SmartObjectManagementServer.LogException(ex, methodName);
      }
      finally
      {
        this.FinilizeMethod(methodName);
      }
    }

    /// <summary>
    /// Refreshes using the supplied configuration and the key pair.
    /// </summary>
    public bool RefreshServiceInstance(Guid ServiceInstanceGuid, string ServiceInstanceConfig)
    {
      string methodName = string.Format("RefreshServiceInstance([{0}])", (object) ServiceInstanceGuid);
      this.InitializeMethod(methodName);
      try
      {
        bool refreshed = this.GetServiceBroker().RefreshServiceInstance(ServiceInstanceGuid, ServiceInstanceConfig, this._XMLKeyPair, this._KeySize);
        this.BroadCastServiceInstanceChanged(ServiceInstanceGuid, ChangeAction.Changed);
        return refreshed;
      }
      catch (Exception ex)
      {
        throw SmartObjectManagementServer.LogException(ex, methodName);
      }
      finally
      {
        this.FinilizeMethod(methodName);
      }
    }

    /// <summary>
    /// Refreshes only the given service objects into the instance; used after extends with the
    /// preview object XML.
    /// </summary>
    public bool RefreshServiceInstanceObject(Guid serviceInstanceGuid, string serviceObjects)
    {
      string methodName = string.Format("RefreshServiceInstanceObject([{0}], string serviceObjects)", (object) serviceInstanceGuid);
      this.InitializeMethod(methodName);
      try
      {
        bool refreshed = this.GetServiceBroker().RefreshServiceInstanceObjects(serviceInstanceGuid, serviceObjects, this._XMLKeyPair, this._KeySize);
        this.BroadCastServiceInstanceChanged(serviceInstanceGuid, ChangeAction.Changed);
        return refreshed;
      }
      catch (Exception ex)
      {
        throw SmartObjectManagementServer.LogException(ex, methodName);
      }
      finally
      {
        this.FinilizeMethod(methodName);
      }
    }

    /// <summary>
    /// Refreshes every instance of a service type and returns the result of the last refresh, or
    /// false when the type has no instances.
    /// </summary>
    public bool RefreshServiceInstances(Guid serviceTypeGuid)
    {
      string methodName = string.Format("RefreshServiceInstances([{0}])", (object) serviceTypeGuid);
      this.InitializeMethod(methodName);
      try
      {
        bool refreshed = false;
        foreach (Guid serviceInstanceGuid in this.GetServiceBrokerStore().GetServiceInstanceGuids(serviceTypeGuid))
          refreshed = this.RefreshServiceInstance(serviceInstanceGuid);
        return refreshed;
      }
      catch (Exception ex)
      {
        throw SmartObjectManagementServer.LogException(ex, methodName);
      }
      finally
      {
        this.FinilizeMethod(methodName);
      }
    }

    /// <summary>
    /// Stores a service object for an instance and broadcasts the change.
    /// </summary>
    public void PublishServiceObject(
      Guid serviceInstanceGuid,
      string serviceObjectXml,
      string serviceObjectName,
      string version)
    {
      string methodName = string.Format("PublishServiceObject({0},serviceObjectXml,{1},{2}", (object) serviceInstanceGuid, (object) serviceObjectName, (object) version);
      this.InitializeMethod(methodName);
      try
      {
        this.GetServiceBrokerStore().PublishServiceObject(serviceInstanceGuid, serviceObjectXml, serviceObjectName, version);
        this.BroadCastServiceInstanceChanged(serviceInstanceGuid, ChangeAction.Changed);
      }
      catch (Exception ex)
      {
        throw SmartObjectManagementServer.LogException(ex, methodName);
      }
      finally
      {
        this.FinilizeMethod(methodName);
      }
    }

    /// <summary>
    /// Registers an instance from its XML definition and links it as a dependant of its service
    /// type.
    /// </summary>
    public void RegisterServiceInstance(
      string ServiceInstanceDefinition,
      Guid ServiceIstanceGuid,
      Guid ServiceTypeGuid)
    {
      string methodName = "RegisterServiceInstance(string ServiceInstanceDefinition , " + ServiceIstanceGuid.ToString() + " , " + ServiceTypeGuid.ToString() + " )";
      this.InitializeMethod(methodName);
      try
      {
        if (SmartObjectManagementServer._dependancyService == null)
          throw new Exception(Resources.ErrorDependancyServiceNotExist);
        this.GetServiceBrokerStore().RegisterServiceInstance(ServiceInstanceDefinition, ServiceIstanceGuid, ServiceTypeGuid, this._XMLKeyPair, this._KeySize);
        // An Add change is broadcast but does not clear the local cache.
        this.BroadCastServiceInstanceChanged(ServiceIstanceGuid, ChangeAction.Add);
        SourceCode.SmartObjects.ServiceBrokerStore.IServiceType serviceType = this.GetServiceBrokerStore().GetServiceType(ServiceTypeGuid);
        // The instance identity comes from the "guid" and "name" attributes of the definition's
        // "serviceinstance" root.
        IDependancyObject dependentServiceInstance = this.GetDependentServiceInstance(ServiceInstanceDefinition);
        IDependancyObject dependancyObjectInstance = SmartObjectManagementServer._dependancyService.GetDependancyObjectInstance();
        dependancyObjectInstance.Id = ServiceTypeGuid.ToString();
        dependancyObjectInstance.Name = serviceType.Name;
        dependancyObjectInstance.Class.Id = SmartObjectManagementServer._soServicesTypeDependancyClassID;
        dependancyObjectInstance.ExtraData = "servicetype";
        // Service type is parent, instance is child.
        SmartObjectManagementServer.CreateDependency(dependancyObjectInstance, dependentServiceInstance);
      }
      catch (Exception ex)
      {
        throw SmartObjectManagementServer.LogException(ex, methodName);
      }
      finally
      {
        this.FinilizeMethod(methodName);
      }
    }

    /// <summary>
    /// Parses the type definition XML, registers it and broadcasts the addition.
    /// </summary>
    public void RegisterServiceType(Guid ServiceTypeGuid, string ServiceTypeDefinition)
    {
      string methodName = "RegisterServiceType( " + ServiceTypeGuid.ToString() + " , " + ServiceTypeDefinition + " )";
      this.InitializeMethod(methodName);
      try
      {
        SourceCode.SmartObjects.ServiceBrokerStore.Model.ServiceType serviceType = new SourceCode.SmartObjects.ServiceBrokerStore.Model.ServiceType();
        SourceCode.SmartObjects.ServiceBrokerStore.Model.IBaseXmlSerializableExtensions.FromXml<SourceCode.SmartObjects.ServiceBrokerStore.Model.ServiceType>(serviceType, ServiceTypeDefinition);
        this.GetServiceBrokerStore().RegisterServiceType((SourceCode.SmartObjects.ServiceBrokerStore.IServiceType) serviceType);
        NetworkLoadBalancedTools.BroadcastServiceTypeChanged(this._nlbManager, serviceType.Guid, ChangeAction.Add);
      }
      catch (Exception ex)
      {
        throw SmartObjectManagementServer.LogException(ex, methodName);
      }
      finally
      {
        this.FinilizeMethod(methodName);
      }
    }

    /// <summary>
    /// Updates the cached service type: Add and Changed reload it, Delete removes it, any other
    /// action does nothing.
    /// </summary>
    public void NotifyServiceTypeChanged(Guid serviceTypeGuid, ChangeAction action)
    {
      switch (action)
      {
        case ChangeAction.Add:
        case ChangeAction.Changed:
          this.GetServiceBrokerStore().ReplaceServiceTypeToCache(serviceTypeGuid);
          break;
        case ChangeAction.Delete:
          this.GetServiceBrokerStore().RemoveServiceTypeFromCache(serviceTypeGuid);
          break;
      }
    }

    /// <summary>
    /// Updates the cached instance the same way, then clears the store cache for Changed and
    /// Delete.
    /// </summary>
    public void NotifyServiceInstanceChanged(Guid serviceInstanceGuid, ChangeAction action)
    {
      switch (action)
      {
        case ChangeAction.Add:
        case ChangeAction.Changed:
          this.GetServiceBrokerStore().ReplaceServiceInstanceToCache(serviceInstanceGuid);
          break;
        case ChangeAction.Delete:
          this.GetServiceBrokerStore().RemoveServiceInstanceFromCache(serviceInstanceGuid);
          break;
      }
      this.StoreClearCache(action);
    }

    /// <summary>
    /// Updates a service instance from XML; the guid argument overrides any guid in the XML.
    /// </summary>
    public void UpdateServiceInstance(string ServiceInstanceDefinition, Guid ServiceIstanceGuid)
    {
      string methodName = "UpdateServiceInstance(string ServiceInstanceDefinition, " + ServiceIstanceGuid.ToString() + " )";
      this.InitializeMethod(methodName);
      try
      {
        SourceCode.SmartObjects.ServiceBrokerStore.Model.ServiceInstance serviceInstance = new SourceCode.SmartObjects.ServiceBrokerStore.Model.ServiceInstance();
        SourceCode.SmartObjects.ServiceBrokerStore.Model.IBaseXmlSerializableExtensions.FromXml<SourceCode.SmartObjects.ServiceBrokerStore.Model.ServiceInstance>(serviceInstance, ServiceInstanceDefinition);
        serviceInstance.Guid = ServiceIstanceGuid;
        this.GetServiceBrokerStore().UpdateServiceInstance(serviceInstance, true, this._XMLKeyPair, this._KeySize);
        this.BroadCastServiceInstanceChanged(ServiceIstanceGuid, ChangeAction.Changed);
      }
      catch (Exception ex)
      {
        throw SmartObjectManagementServer.LogException(ex, methodName);
      }
      finally
      {
        this.FinilizeMethod(methodName);
      }
    }

    /// <summary>
    /// Same steps as UpdateServiceInstance, including the guid override and broadcast.
    /// </summary>
    public void UpdateServiceInstanceSettings(
      string ServiceInstanceDefinition,
      Guid ServiceIstanceGuid)
    {
      string methodName = "UpdateServiceInstanceSettings(string ServiceInstanceDefinition, " + ServiceIstanceGuid.ToString() + " )";
      this.InitializeMethod(methodName);
      try
      {
        SourceCode.SmartObjects.ServiceBrokerStore.Model.ServiceInstance serviceInstance = new SourceCode.SmartObjects.ServiceBrokerStore.Model.ServiceInstance();
        SourceCode.SmartObjects.ServiceBrokerStore.Model.IBaseXmlSerializableExtensions.FromXml<SourceCode.SmartObjects.ServiceBrokerStore.Model.ServiceInstance>(serviceInstance, ServiceInstanceDefinition);
        serviceInstance.Guid = ServiceIstanceGuid;
        this.GetServiceBrokerStore().UpdateServiceInstance(serviceInstance, true, this._XMLKeyPair, this._KeySize);
        this.BroadCastServiceInstanceChanged(ServiceIstanceGuid, ChangeAction.Changed);
      }
      catch (Exception ex)
      {
        throw SmartObjectManagementServer.LogException(ex, methodName);
      }
      finally
      {
        this.FinilizeMethod(methodName);
      }
    }

    /// <summary>
    /// Stores new authentication settings for an instance using the key pair, then broadcasts the
    /// change.
    /// </summary>
    public void UpdateServiceInstanceAuthentication(
      Guid serviceInstanceGuid,
      string serviceAuthenticationXml)
    {
      string methodName = string.Format("UpdateServiceInstanceAuthentication({0},string serviceAuthenticationXml)", (object) serviceInstanceGuid);
      this.InitializeMethod(methodName);
      try
      {
        this.GetServiceBrokerStore().UpdateServiceInstanceAuthentication(serviceInstanceGuid, serviceAuthenticationXml, this._XMLKeyPair, this._KeySize);
        this.BroadCastServiceInstanceChanged(serviceInstanceGuid, ChangeAction.Changed);
      }
      catch (Exception ex)
      {
        throw SmartObjectManagementServer.LogException(ex, methodName);
      }
      finally
      {
        this.FinilizeMethod(methodName);
      }
    }

    /// <summary>
    /// Parses and stores an updated service type and broadcasts the change.
    /// </summary>
    public void UpdateServiceType(Guid ServiceTypeGuid, string ServiceTypeDefinition)
    {
      string methodName = "UpdateServiceType(" + ServiceTypeGuid.ToString() + " , " + ServiceTypeDefinition + " )";
      this.InitializeMethod(methodName);
      try
      {
        SourceCode.SmartObjects.ServiceBrokerStore.Model.ServiceType serviceType = new SourceCode.SmartObjects.ServiceBrokerStore.Model.ServiceType();
        SourceCode.SmartObjects.ServiceBrokerStore.Model.IBaseXmlSerializableExtensions.FromXml<SourceCode.SmartObjects.ServiceBrokerStore.Model.ServiceType>(serviceType, ServiceTypeDefinition);
        this.GetServiceBrokerStore().UpdateServiceType((SourceCode.SmartObjects.ServiceBrokerStore.IServiceType) serviceType);
        NetworkLoadBalancedTools.BroadcastServiceTypeChanged(this._nlbManager, serviceType.Guid, ChangeAction.Changed);
      }
      catch (Exception ex)
      {
        throw SmartObjectManagementServer.LogException(ex, methodName);
      }
      finally
      {
        this.FinilizeMethod(methodName);
      }
    }

    /// <summary>
    /// Asks the category server for the id of a category path split by the delimiter; create is
    /// passed through.
    /// </summary>
    public int GetCategoryIdFromDisplayName(
      int systemId,
      string displaynamepath,
      string delimiter,
      bool create)
    {
      string methodName = "GetCategoryIdFromDisplayName( + " + systemId.ToString() + ", " + displaynamepath + ", " + delimiter + ", " + create.ToString() + ")";
      this.InitializeMethod(methodName);
      try
      {
        return (int) this._serverMarshalling.SessionMarshal(SmartObjectManagementServer.CATSERVER_TYPE, "FindCategoryIdByPathName", new object[4] { (object) systemId, (object) displaynamepath, (object) delimiter, (object) create }, this.SessionID);
      }
      catch (Exception ex)
      {
        throw SmartObjectManagementServer.LogException(ex, methodName);
      }
      finally
      {
        this.FinilizeMethod(methodName);
      }
    }

    /// <summary>
    /// Returns the service type holding one instance, with that instance's protected settings
    /// masked.
    /// </summary>
    public string GetServiceInstanceForServiceType(
      Guid serviceTypeGuid,
      Guid serviceInstanceGuid)
    {
      string methodName = "GetServiceInstanceForServiceType( " + serviceTypeGuid.ToString() + ", " + serviceInstanceGuid.ToString() + " )";
      this.InitializeMethod(methodName);
      try
      {
        // OfType keeps only concrete ServiceType items so their nested instances can be reached.
        IEnumerable<SourceCode.SmartObjects.ServiceBrokerStore.Model.ServiceType> source = ((IEnumerable) this.GetServiceBrokerStore().GetServiceInstanceForServiceType(serviceTypeGuid, serviceInstanceGuid)).OfType<SourceCode.SmartObjects.ServiceBrokerStore.Model.ServiceType>();
        foreach (SourceCode.SmartObjects.ServiceBrokerStore.Model.ServiceInstance serviceInstance in source.SelectMany<SourceCode.SmartObjects.ServiceBrokerStore.Model.ServiceType, SourceCode.SmartObjects.ServiceBrokerStore.Model.ServiceInstance>((Func<SourceCode.SmartObjects.ServiceBrokerStore.Model.ServiceType, IEnumerable<SourceCode.SmartObjects.ServiceBrokerStore.Model.ServiceInstance>>) (i => i.ServiceInstances)))
          this.RemoveProtectedConfigFields((SourceCode.SmartObjects.ServiceBrokerStore.IServiceInstance) serviceInstance);
        return ((IEnumerable<SourceCode.SmartObjects.ServiceBrokerStore.IServiceType>) source).ToXml("services");
      }
      catch (Exception ex)
      {
        throw SmartObjectManagementServer.LogException(ex, methodName);
      }
      finally
      {
        this.FinilizeMethod(methodName);
      }
    }

    /// <summary>
    /// Returns a service type with all its instances, protected settings masked.
    /// </summary>
    public string GetServiceInstancesForServiceType(Guid serviceTypeGuid)
    {
      string methodName = "GetServiceInstancesForServiceType( " + serviceTypeGuid.ToString() + " )";
      this.InitializeMethod(methodName);
      try
      {
        IEnumerable<SourceCode.SmartObjects.ServiceBrokerStore.Model.ServiceType> serviceTypes = ((IEnumerable) this.GetServiceBrokerStore().GetServiceInstancesForServiceType(serviceTypeGuid)).OfType<SourceCode.SmartObjects.ServiceBrokerStore.Model.ServiceType>();
        this.RemoveProtectedConfigFields(serviceTypes.SelectMany<SourceCode.SmartObjects.ServiceBrokerStore.Model.ServiceType, SourceCode.SmartObjects.ServiceBrokerStore.Model.ServiceInstance>((Func<SourceCode.SmartObjects.ServiceBrokerStore.Model.ServiceType, IEnumerable<SourceCode.SmartObjects.ServiceBrokerStore.Model.ServiceInstance>>) (i => i.ServiceInstances)).ToArray<SourceCode.SmartObjects.ServiceBrokerStore.Model.ServiceInstance>());
        return ((IEnumerable<SourceCode.SmartObjects.ServiceBrokerStore.IServiceType>) serviceTypes).ToXml("services");
      }
      catch (Exception ex)
      {
        throw SmartObjectManagementServer.LogException(ex, methodName);
      }
      finally
      {
        this.FinilizeMethod(methodName);
      }
    }

    /// <summary>
    /// Copies only the bytes written so far: with Position 20 and a larger Buffer, the result is
    /// the first 20 bytes.
    /// </summary>
    internal static byte[] GetData(ArchiveX ax)
    {
      byte[] destinationArray = new byte[ax.Position];
      Buffer.BlockCopy((Array) ax.Buffer, 0, (Array) destinationArray, 0, ax.Position);
      return destinationArray;
    }

    /// <summary>
    /// Reloads a configuration section locally and on other nodes when asked, then refreshes client
    /// eventing.
    /// </summary>
    public void RefreshSection(string sectionName, bool broadcast)
    {
      if (string.IsNullOrWhiteSpace(sectionName))
        throw new ArgumentNullException(nameof (sectionName));
      string methodName = "RefreshSection( " + sectionName + " )";
      this.InitializeMethod(methodName);
      try
      {
        ConfigurationManager.RefreshSection(sectionName);
        // Broker and store caches are refreshed after the section so they read the new values.
        Broker.RefreshSection();
        SourceCode.SmartObjects.ServiceBrokerStore.Store.RefreshStoreCache();
        // Other nodes get the same call with broadcast false, so they do not broadcast it again.
        if (broadcast && this._nlbManager != null)
          this._nlbManager.BroadcastMessage(typeof (SmartObjectManagementServer).FullName, "RefreshSection", new object[2] { (object) sectionName, (object) false }, new System.Type[2] { typeof (string), typeof (bool) }, DateTime.Now, 0, false);
        this._serverMarshalling.SingletonMarshal("SourceCode.SmartObjects.Runtime.SmartObjectClientServer", "RefreshEventing", new object[1] { (object) true }, this.SessionID);
      }
      catch (Exception ex)
      {
        throw SmartObjectManagementServer.LogException(ex, methodName);
      }
      finally
      {
        this.FinilizeMethod(methodName);
      }
    }

    /// <summary>
    /// Changes one broker logging setting in the executable's configuration file, saves it,
    /// broadcasts it if asked and reloads the section locally.
    /// </summary>
    public bool UpdateBrokerLogging(
      SourceCode.SmartObjects.Management.BrokerLogging section,
      bool log,
      string path,
      bool overwrite,
      bool broadcast)
    {
      string methodName = "UpdateLoggingConfigurationSection(" + section.ToString() + ", " + log.ToString() + ", " + path + ", " + overwrite.ToString() + ")";
      this.InitializeMethod(methodName);
      try
      {
        System.Configuration.Configuration configuration = System.Configuration.ConfigurationManager.OpenExeConfiguration(System.Configuration.ConfigurationUserLevel.None);
        SmartObjectsRuntimeConfigurationSection runtimeSection = (SmartObjectsRuntimeConfigurationSection) configuration.GetSection("sourcecode.smartobjects.runtime");
        // The configuration stores flags as "yes" or "no".
        string logValue = log ? "yes" : "no";
        string overwriteValue = overwrite ? "yes" : "no";
        LoggingConfigurationItemElement loggingItem;
        switch (section)
        {
          case SourceCode.SmartObjects.Management.BrokerLogging.BrokerPackageIn:
            loggingItem = runtimeSection.Logging.BrokerPackageIn;
            break;
          case SourceCode.SmartObjects.Management.BrokerLogging.BrokerPackageOut:
            loggingItem = runtimeSection.Logging.BrokerPackageOut;
            break;
          case SourceCode.SmartObjects.Management.BrokerLogging.ServicePackageIn:
            loggingItem = runtimeSection.Logging.ServicePackageIn;
            break;
          case SourceCode.SmartObjects.Management.BrokerLogging.ServicePackageOut:
            loggingItem = runtimeSection.Logging.ServicePackageOut;
            break;
          case SourceCode.SmartObjects.Management.BrokerLogging.TimeStamping:
            loggingItem = runtimeSection.Logging.TimeStamping;
            break;
          case SourceCode.SmartObjects.Management.BrokerLogging.ServiceAuthentication:
            loggingItem = runtimeSection.Logging.ServiceAuthentication;
            break;
          default:
            // Unknown sections return false without saving.
            return false;
        }
        if (loggingItem == null)
          return false;
        loggingItem.Log = logValue;
        // A blank path keeps the current one.
        loggingItem.Path = string.IsNullOrWhiteSpace(path) ? loggingItem.Path : path;
        loggingItem.Overwrite = overwriteValue;
        configuration.Save(System.Configuration.ConfigurationSaveMode.Modified);
        if (broadcast && this._nlbManager != null)
          this._nlbManager.BroadcastMessage(typeof (SmartObjectManagementServer).FullName, "UpdateBrokerLogging", new object[5] { (object) section, (object) log, (object) path, (object) overwrite, (object) false }, new System.Type[5] { typeof (string), typeof (bool), typeof (string), typeof (bool), typeof (bool) }, DateTime.Now, 0, false);
        // Refreshes locally without broadcasting; other nodes already received the update itself.
        this.RefreshSection("sourcecode.smartobjects.runtime", false);
        return true;
      }
      catch (Exception ex)
      {
        throw SmartObjectManagementServer.LogException(ex, methodName);
      }
      finally
      {
        this.FinilizeMethod(methodName);
      }
    }

    /// <summary>
    /// Built on demand from the current store; FinilizeMethod disposes it.
    /// </summary>
    private SmartObjectFactory GetRuntimeObjectFactory()
    {
      if (this._factory == null)
        this._factory = new SmartObjectFactory(this.GetServiceBrokerStore());
      return this._factory;
    }

    /// <summary>
    /// The broker takes the session cookie current at creation; RegisterSession updates it later.
    /// </summary>
    private Broker GetServiceBroker()
    {
      if (this._broker == null)
      {
        this._broker = new Broker(this.GetServiceBrokerStore(), this._serviceMarshalling, this._serverMarshalling);
        this._broker.SessionCookie = this.SessionID;
      }
      return this._broker;
    }

    /// <summary>
    /// The store takes the static database settings and the session cookie current at creation.
    /// </summary>
    private Store GetServiceBrokerStore()
    {
      if (this._store == null)
      {
        this._store = new Store(SmartObjectManagementServer._dacSettings, this._serviceMarshalling, this._serverMarshalling);
        this._store.SessionCookie = this.SessionID;
      }
      return this._store;
    }

    /// <summary>
    /// Returns the public key XML followed by the key size, in the archive's raw Buffer.
    /// </summary>
    public byte[] GetAuthentication()
    {
      string methodName = "GetAuthentication()";
      this.InitializeMethod(methodName);
      try
      {
        ArchiveX archive = new ArchiveX();
        archive.AddString(this.GetRSAPublicKey());
        archive.AddInt32(this._KeySize);
        return archive.Buffer;
      }
      catch (Exception ex)
      {
        throw SmartObjectManagementServer.LogException(ex, methodName);
      }
      finally
      {
        this.FinilizeMethod(methodName);
      }
    }

    /// <summary>
    /// Wires this instance to the host and, once per process, loads shared configuration; failures
    /// are logged rather than thrown.
    /// </summary>
    [DebuggerStepThrough]
    public void Init(
      IServiceMarshalling ServiceMarshalling,
      IServerMarshaling ServerMarshaling)
    {
      string methodName = "Init";
      try
      {
        this._serverMarshalling = ServerMarshaling;
        this._serviceMarshalling = ServiceMarshalling;
        // Load-balancing manager taken from the service marshalling context.
        this._nlbManager = this._serviceMarshalling.GetLoadBalancedServerManagerContext();
        // Logging starts only if the logger service is hosted; until then LogMessage does nothing.
        if (ServiceMarshalling.IsServiceHosted(typeof (Logger).ToString()))
          SmartObjectManagementServer._logger = (Logger) ServiceMarshalling.GetHostedService(typeof (Logger).ToString());
        SmartObjectManagementServer.LogMessage(string.Empty, methodName, 10500L, new string[0]);
        this.DisplayAssemblyInformation(methodName);
        this.SecurityManager = ServerMarshaling.GetSecurityManagerContext();
        if (!SmartObjectManagementServer._gotConfiguration)
        {
          // Impersonating IntPtr.Zero runs the assembly loads as the process identity instead of
          // the caller.
          using (WindowsIdentity.Impersonate(IntPtr.Zero))
          {
            foreach (AssemblyName referencedAssembly in this.GetType().Assembly.GetReferencedAssemblies())
              Assembly.Load(referencedAssembly);
          }
          SmartObjectManagementServer._soDependancyClassID = ConfigurationManager.SmartObjectsRuntimeConfiguration.SmartObjectDependencyClassId;
          SmartObjectManagementServer._soServicesDependancyClassID = ConfigurationManager.SmartObjectsRuntimeConfiguration.SmartObjectServicesDependencyClassId;
          SmartObjectManagementServer._soServicesTypeDependancyClassID = ConfigurationManager.SmartObjectsRuntimeConfiguration.SmartObjectServicesTypeDependencyClassId;
          // All three dependency class ids must be configured; otherwise the configuration attempt
          // is logged and abandoned.
          if (SmartObjectManagementServer._soDependancyClassID == Guid.Empty || SmartObjectManagementServer._soServicesDependancyClassID == Guid.Empty || SmartObjectManagementServer._soServicesTypeDependancyClassID == Guid.Empty)
          {
            SmartObjectManagementServer.LogMessage("ConfigFile", methodName, 10502L, new string[0]);
            throw new Exception("Dependancy Class ID's not set. Config file incomplete or unavailable...");
          }
          // Database settings come from the named connection "SmartBrokerDB".
          SmartObjectManagementServer._dacSettings = new DacSettings("SmartBrokerDB");
          int? commandTimeout = ConfigurationManager.SmartObjectsRuntimeConfiguration.CommandTimeout;
          if (commandTimeout.HasValue)
            SmartObjectManagementServer._dacSettings.CommandTimeout = commandTimeout.Value;
          else
            SmartObjectManagementServer._dacSettings.CommandTimeout = SourceCode.SmartObjects.ServiceBrokerStore.Store._defaultCommandTimeout;
          // The deployment timeout uses the configured hours, minutes and seconds when any of them
          // is non-zero: 1:30:0 gives 90 minutes, while 0:0:0 or no setting gives 20 minutes.
          bool timeoutConfigured = false;
          if (ConfigurationManager.SmartObjectsRuntimeConfiguration.Deployment != null && ConfigurationManager.SmartObjectsRuntimeConfiguration.Deployment.Timeout != null)
          {
            int hours = ConfigurationManager.SmartObjectsRuntimeConfiguration.Deployment.Timeout.Hours;
            int minutes = ConfigurationManager.SmartObjectsRuntimeConfiguration.Deployment.Timeout.Minutes;
            int seconds = ConfigurationManager.SmartObjectsRuntimeConfiguration.Deployment.Timeout.Seconds;
            if (hours != 0 || minutes != 0 || seconds != 0)
            {
              SmartObjectManagementServer._deploymentTimeout = new TimeSpan(hours, minutes, seconds);
              timeoutConfigured = true;
            }
          }
          if (!timeoutConfigured)
            SmartObjectManagementServer._deploymentTimeout = new TimeSpan(0, 20, 0);
          // The dependency service type name comes from the "dependancyservice" app setting.
          SmartObjectManagementServer._dependancyService = (IDependancyService) ServiceMarshalling.GetHostedService(ConfigurationManager.AppSettings["dependancyservice"]);
          if (SmartObjectManagementServer._dependancyService == null)
            throw new Exception(Resources.ErrorDependancyServiceNotExist);
          SmartObjectManagementServer.LogMessage(string.Empty, methodName, 10505L, new string[0]);
          // Set last, so any failure above leaves it false and the next Init retries the
          // configuration.
          SmartObjectManagementServer._gotConfiguration = true;
        }
      }
      catch
      {
        // Configuration errors are only logged, so later calls may fail on missing static
        // settings.
        SmartObjectManagementServer.LogMessage(string.Empty, methodName, 10512L, new string[0]);
      }
    }

    /// <summary>
    /// Registers the deploy and delete event names that RaiseEvent later raises under this server's
    /// type name.
    /// </summary>
    public void RegisterEvents()
    {
      IEventService eventService = (IEventService) this._serviceMarshalling.GetHostedService(typeof (IEventService));
      eventService.RegisterEvent("SourceCode.SmartObjects.Runtime.SmartObjectManagementServer", HostedServerEvent.DeploySmartObjects.ToString());
      eventService.RegisterEvent("SourceCode.SmartObjects.Runtime.SmartObjectManagementServer", HostedServerEvent.DeleteSmartObject.ToString());
    }

    /// <summary>
    /// Stores the key pair and size used for configuration encryption and GetAuthentication.
    /// </summary>
    [DebuggerStepThrough]
    public void RegisterRSAKeyPair(string XMLKeyPair, int KeySize)
    {
      this._XMLKeyPair = XMLKeyPair;
      this._KeySize = KeySize;
    }

    /// <summary>
    /// Records the caller's session and pushes a new cookie into an existing store and broker.
    /// </summary>
    public void RegisterSession(string SessionCookie)
    {
      this._runningInSession = true;
      // The same cookie changes nothing beyond the session flag.
      if (string.Equals(SessionCookie, this.SessionID))
        return;
      this.SessionID = SessionCookie;
      if (this._store != null)
        this._store.SessionCookie = SessionCookie;
      if (this._broker == null)
        return;
      this._broker.SessionCookie = SessionCookie;
    }

    [DebuggerStepThrough]
    public bool RequiresAuthenticaton()
    {
      return this._authRequired;
    }

    /// <summary>
    /// Releases the broker and store, unloading each first.
    /// </summary>
    [DebuggerStepThrough]
    public void Unload()
    {
      string methodName = "Unload()";
      try
      {
        // Session revert and entry logging happen only when a session is known.
        if (!string.IsNullOrEmpty(this.SessionID))
          this.InitializeMethod(methodName);
        if (this._broker != null)
        {
          this._broker.ReturnSmartObjectDoc = (XmlDocument) null;
          this._broker.Unload();
          this._broker = (Broker) null;
        }
        if (this._store == null)
          return;
        this._store.Unload();
        this._store = (Store) null;
      }
      catch (Exception ex)
      {
        throw SmartObjectManagementServer.LogException(ex, methodName);
      }
      finally
      {
        this.FinilizeMethod(methodName);
      }
    }

    /// <summary>
    /// Logs this assembly's name, file version and last write time, computing them once per
    /// process.
    /// </summary>
    [DebuggerStepThrough]
    private void DisplayAssemblyInformation(string methodName)
    {
      if (SmartObjectManagementServer._assemblyInfoParameters == null)
      {
        Assembly executingAssembly = Assembly.GetExecutingAssembly();
        string location = executingAssembly.Location;
        string name = executingAssembly.GetName().Name;
        string fileVersion = FileVersionInfo.GetVersionInfo(location).FileVersion;
        string lastWriteTime = File.GetLastWriteTime(location).ToString();
        SmartObjectManagementServer._assemblyInfoParameters = new string[3]
        {
          name,
          fileVersion,
          lastWriteTime
        };
      }
      SmartObjectManagementServer.LogMessage(string.Empty, methodName, 10514L, SmartObjectManagementServer._assemblyInfoParameters);
    }

    /// <summary>
    /// Returns only the public part of the registered key pair as XML.
    /// </summary>
    private string GetRSAPublicKey()
    {
      RSACryptoServiceProvider cryptoServiceProvider = (RSACryptoServiceProvider) null;
      try
      {
        cryptoServiceProvider = new RSACryptoServiceProvider(this._KeySize);
        cryptoServiceProvider.FromXmlString(this._XMLKeyPair);
        // false exports the public parameters only.
        return cryptoServiceProvider.ToXmlString(false);
      }
      finally
      {
        if (cryptoServiceProvider != null)
        {
          // The provider is cleared even when loading the key fails.
          cryptoServiceProvider.Clear();
          cryptoServiceProvider = (RSACryptoServiceProvider) null;
        }
      }
    }

    /// <summary>
    /// SmartBox calls open a manager on the connection string the caller supplies.
    /// </summary>
    public Dictionary<string, string> SB_GetObjects(string connectionString)
    {
      string methodName = "SB_GetObjects(string connectionString)";
      this.InitializeMethod(methodName);
      try
      {
        return new SmartBoxManager(connectionString).GetObjects();
      }
      catch (Exception ex)
      {
        throw SmartObjectManagementServer.LogException(ex, methodName);
      }
      finally
      {
        this.FinilizeMethod(methodName);
      }
    }

    /// <summary>
    /// Runs without the logging bracket and without session revert.
    /// </summary>
    public Dictionary<string, string> SB_GetActions(string connectionString, string uid)
    {
      return new SmartBoxManager(connectionString).GetActions(uid);
    }

    public Dictionary<string, string> SB_GetSystemActions(string connectionString)
    {
      return new SmartBoxManager(connectionString).GetSystemActions();
    }

    public string SB_GetUserDataSecurityMapping(
      string connectionString,
      string userName,
      string systemObjectName,
      string propertyName)
    {
      string methodName = "SB_GetUserDataSecurityMapping(string connectionString, string userName, string systemObjectName, string propertyName)";
      this.InitializeMethod(methodName);
      try
      {
        SmartBoxManager smartBoxManager = new SmartBoxManager(connectionString);
        DataSecurityMapping dataSecurityMapping = smartBoxManager.GetUserDataSecurityMapping(userName, systemObjectName, propertyName);
        // Returns the mapping's data, or null when there is no mapping.
        return dataSecurityMapping?.GetData();
      }
      catch (Exception ex)
      {
        throw SmartObjectManagementServer.LogException(ex, methodName);
      }
      finally
      {
        this.FinilizeMethod(methodName);
      }
    }

    public string SB_GetUserObjectPropertySecurityMappings(
      string connectionString,
      string systemObjectName,
      string propertyName)
    {
      string methodName = "SB_GetUserObjectPropertySecurityMappings(string connectionString, string systemObjectName, string propertyName)";
      this.InitializeMethod(methodName);
      try
      {
        DataSecurityMapping[] securityMappingArray = new SmartBoxManager(connectionString).GetUserObjectPropertySecurityMappings(systemObjectName, propertyName);
        // Several mappings are wrapped into one "dsms" document; no mappings yields null.
        return securityMappingArray == null ? (string) null : this.GetSerializedDSMArray(securityMappingArray);
      }
      catch (Exception ex)
      {
        throw SmartObjectManagementServer.LogException(ex, methodName);
      }
      finally
      {
        this.FinilizeMethod(methodName);
      }
    }

    public string SB_GetUserObjectSecurityMappings(
      string connectionString,
      string systemObjectName)
    {
      string methodName = "SB_GetUserObjectSecurityMappings(string connectionString, string systemObjectName)";
      this.InitializeMethod(methodName);
      try
      {
        DataSecurityMapping[] securityMappingArray = new SmartBoxManager(connectionString).GetUserObjectSecurityMappings(systemObjectName);
        return securityMappingArray == null ? (string) null : this.GetSerializedDSMArray(securityMappingArray);
      }
      catch (Exception ex)
      {
        throw SmartObjectManagementServer.LogException(ex, methodName);
      }
      finally
      {
        this.FinilizeMethod(methodName);
      }
    }

    public string SB_GetRoleObjectPropertySecurityMappings(
      string connectionString,
      string systemObjectName,
      string propertyName)
    {
      string methodName = "SB_GetRoleObjectPropertySecurityMappings(string connectionString, string systemObjectName, string propertyName)";
      this.InitializeMethod(methodName);
      try
      {
        DataSecurityMapping[] securityMappingArray = new SmartBoxManager(connectionString).GetRoleObjectPropertySecurityMappings(systemObjectName, propertyName);
        return securityMappingArray == null ? (string) null : this.GetSerializedDSMArray(securityMappingArray);
      }
      catch (Exception ex)
      {
        throw SmartObjectManagementServer.LogException(ex, methodName);
      }
      finally
      {
        this.FinilizeMethod(methodName);
      }
    }

    public string SB_GetRoleObjectSecurityMappings(
      string connectionString,
      string systemObjectName)
    {
      string methodName = "SB_GetRoleObjectSecurityMappings(string connectionString, string systemObjectName)";
      this.InitializeMethod(methodName);
      try
      {
        DataSecurityMapping[] securityMappingArray = new SmartBoxManager(connectionString).GetRoleObjectSecurityMappings(systemObjectName);
        return securityMappingArray == null ? (string) null : this.GetSerializedDSMArray(securityMappingArray);
      }
      catch (Exception ex)
      {
        throw SmartObjectManagementServer.LogException(ex, methodName);
      }
      finally
      {
        this.FinilizeMethod(methodName);
      }
    }

    public string SB_GetRoleDataSecurityMapping(
      string connectionString,
      string roleName,
      string systemObjectName,
      string propertyName)
    {
      string methodName = "SB_GetRoleDataSecurityMapping(string connectionString, string roleName, string systemObjectName, string propertyName)";
      this.InitializeMethod(methodName);
      try
      {
        SmartBoxManager smartBoxManager = new SmartBoxManager(connectionString);
        DataSecurityMapping dataSecurityMapping = smartBoxManager.GetRoleDataSecurityMapping(roleName, systemObjectName, propertyName);
        return dataSecurityMapping?.GetData();
      }
      catch (Exception ex)
      {
        throw SmartObjectManagementServer.LogException(ex, methodName);
      }
      finally
      {
        this.FinilizeMethod(methodName);
      }
    }

    /// <summary>
    /// Builds a mapping from its serialized data and creates it.
    /// </summary>
    public void SB_CreateDataSecurityMapping(string connectionString, string dataSecurityMapping)
    {
      string methodName = "SB_CreateDataSecurityMapping(string connectionString, string dataSecurityMapping)";
      this.InitializeMethod(methodName);
      try
      {
        DataSecurityMapping securityMapping = new DataSecurityMapping();
        securityMapping.LoadData(dataSecurityMapping);
        new SmartBoxManager(connectionString).CreateDataSecurityMapping(securityMapping);
      }
      catch (Exception ex)
      {
        throw SmartObjectManagementServer.LogException(ex, methodName);
      }
      finally
      {
        this.FinilizeMethod(methodName);
      }
    }

    public void SB_RemoveDataSecurityMapping(string connectionString, string dataSecurityMapping)
    {
      string methodName = "SB_RemoveDataSecurityMapping(string connectionString, string dataSecurityMapping)";
      this.InitializeMethod(methodName);
      try
      {
        DataSecurityMapping securityMapping = new DataSecurityMapping();
        securityMapping.LoadData(dataSecurityMapping);
        new SmartBoxManager(connectionString).RemoveDataSecurityMapping(securityMapping);
      }
      catch (Exception ex)
      {
        throw SmartObjectManagementServer.LogException(ex, methodName);
      }
      finally
      {
        this.FinilizeMethod(methodName);
      }
    }

    /// <summary>
    /// Uses the server's own database settings, not a caller-supplied connection string.
    /// </summary>
    public Guid SB_GetSmartboxObjectGuid(Guid smartObjectGuid)
    {
      string methodName = "SB_GetSmartboxObjectGuid(string connectionString, Guid smartObjectGuid)";
      this.InitializeMethod(methodName);
      Guid smartboxObjectGuid = Guid.Empty;
      try
      {
        smartboxObjectGuid = new SmartBoxManager(SmartObjectManagementServer._dacSettings).GetSmartboxObjectGuid(smartObjectGuid);
      }
      catch (Exception ex)
      {
        throw SmartObjectManagementServer.LogException(ex, methodName);
      }
      finally
      {
        this.FinilizeMethod(methodName);
      }
      return smartboxObjectGuid;
    }

    /// <summary>
    /// Counts SmartBox objects as the process identity; the impersonation scope ends when the
    /// method returns.
    /// </summary>
    public int GetUserObjectCount()
    {
      using (WindowsIdentity.Impersonate(IntPtr.Zero))
      {
        string methodName = nameof (GetUserObjectCount);
        this.InitializeMethod(methodName);
        try
        {
          return new SmartBoxManager(SmartObjectManagementServer._dacSettings).GetUserObjectCount();
        }
        catch (Exception ex)
        {
          throw SmartObjectManagementServer.LogException(ex, methodName);
        }
        finally
        {
          this.FinilizeMethod(methodName);
        }
      }
    }

    /// <summary>
    /// Reports this server's licensed objects as SmartObjects.
    /// </summary>
    public LicensedObjectType ObjectType
    {
      get
      {
        return LicensedObjectType.SmartObject;
      }
    }

    /// <summary>
    /// Adds the inner XML of each "ids/id" element to the mapping's security ids.
    /// </summary>
    private void GetSecurityIDS(DataSecurityMapping dataSecurityMapping, string xml)
    {
      XPathNavigator navigator = new XPathDocument(XmlReader.Create((TextReader) new StringReader(xml))).CreateNavigator();
      foreach (XPathNavigator xpathNavigator in navigator.Select("ids/id"))
        dataSecurityMapping.SecurityIds.Add(xpathNavigator.InnerXml);
    }

    /// <summary>
    /// Concatenates each mapping's data inside "&lt;dsms&gt;": two mappings give "&lt;dsms&gt;"
    /// followed by both, then "&lt;/dsms&gt;".
    /// </summary>
    public string GetSerializedDSMArray(DataSecurityMapping[] dsms)
    {
      StringBuilder stringBuilder = new StringBuilder("<dsms>");
      foreach (DataSecurityMapping dsm in dsms)
        stringBuilder.Append(dsm.GetData());
      stringBuilder.Append("</dsms>");
      return stringBuilder.ToString();
    }

    /// <summary>
    /// Creates a row-security policy from its archive form under the SmartObject's system name,
    /// recorded as the current user.
    /// </summary>
    public Guid SB_CreatePolicy(byte[] policyAx)
    {
      Policy policy = Policy.DeserializeAx(policyAx);
      string username = this.GetUsername();
      string systemName = this.GetServiceBrokerStore().GetSmartObjectSystemName(policy.SmartObjectGuid);
      return this.RowSecurityManager.CreatePolicy(policy, systemName, username);
    }

    public byte[] SB_GetPolicyForSmartObject(Guid smartObjectGuid)
    {
      string username = this.GetUsername();
      Policy policyForSmartObject = this.RowSecurityManager.GetPolicyForSmartObject(smartObjectGuid, username);
      // A missing policy is returned as null bytes.
      return policyForSmartObject == null ? (byte[]) null : policyForSmartObject.SerializeAx();
    }

    public byte[] SB_GetPolicy(Guid policyGuid)
    {
      string username = this.GetUsername();
      Policy policy = this.RowSecurityManager.GetPolicy(policyGuid, username);
      return policy == null ? (byte[]) null : policy.SerializeAx();
    }

    public void SB_DeletePolicy(Guid policyGuid)
    {
      string username = this.GetUsername();
      this.RowSecurityManager.DeletePolicy(policyGuid, username);
    }

    public void SB_SetPolicyStatus(Guid policyGuid, bool enabled)
    {
      this.RowSecurityManager.SetPolicyStatus(policyGuid, enabled, this.GetUsername());
    }

    public void SB_SetSmartObjectSecured(Guid policyGuid, bool isSmartObjectSecured)
    {
      this.RowSecurityManager.SetSmartObjectSecured(policyGuid, isSmartObjectSecured, this.GetUsername());
    }

    public bool SB_IsSimpleSmartBoxObject(Guid smartObjectGuid)
    {
      return this.RowSecurityManager.IsSimpleSmartBoxObject(smartObjectGuid);
    }

    public Guid SB_IsExtendedObject(Guid smartObjectGuid)
    {
      return this.RowSecurityManager.IsExtendedObject(smartObjectGuid, this.GetUsername());
    }

    /// <summary>
    /// Null lists from the manager become empty lists so the serializer always writes an array.
    /// </summary>
    public byte[] SB_GetSecuredByParents(Guid smartObjectGuid)
    {
      IEnumerable<SecuredByObject> securedByParents = this.RowSecurityManager.GetSecuredByParents(smartObjectGuid, this.GetUsername());
      if (securedByParents == null)
        securedByParents = (IEnumerable<SecuredByObject>) new List<SecuredByObject>();
      return SecuredByObject.SerializeArray(securedByParents);
    }

    public byte[] SB_GetSecuredByObject(Guid smartObjectGuid)
    {
      SecuredByObject securedByObject = this.RowSecurityManager.GetSecuredByObject(smartObjectGuid);
      return securedByObject == null ? (byte[]) null : securedByObject.SerializeAx();
    }

    public byte[] SB_GetSecuredByObjectForPolicy(Guid policyGuid)
    {
      string username = this.GetUsername();
      SecuredByObject securedByObjectForPolicy = this.RowSecurityManager.GetSecuredByObjectForPolicy(policyGuid, username);
      return securedByObjectForPolicy == null ? (byte[]) null : securedByObjectForPolicy.SerializeAx();
    }

    public byte[] SB_GetDisplayProperties(Guid securedBySmartObjectGuid)
    {
      IEnumerable<SecuredByObjectDisplayProperty> displayProperties = this.RowSecurityManager.GetDisplayProperties(securedBySmartObjectGuid);
      if (displayProperties == null)
        displayProperties = (IEnumerable<SecuredByObjectDisplayProperty>) new List<SecuredByObjectDisplayProperty>();
      return SecuredByObjectDisplayProperty.SerializeArray(displayProperties);
    }

    public void SB_SetSecuredByObject(byte[] ax)
    {
      SecuredByObject securedByObject = SecuredByObject.DeserializeAx(ax);
      this.RowSecurityManager.SetSecuredByObject(securedByObject, this.GetUsername());
    }

    public void SB_SetSecuredByToNone(Guid PolicyGuid)
    {
      this.RowSecurityManager.SetSecuredByToNone(PolicyGuid, this.GetUsername());
    }

    public void SB_SetAclDisplayFields(Guid policyGuid, string prop1SysName, string prop2SysName)
    {
      this.RowSecurityManager.SetAclDisplayFields(policyGuid, prop1SysName, prop2SysName, this.GetUsername());
    }

    public byte[] SB_GetSecuredByItems(Guid policyGuid)
    {
      IEnumerable<SecuredByItem> securedByItems = this.RowSecurityManager.GetSecuredByItems(policyGuid, this.GetUsername());
      if (securedByItems == null)
        securedByItems = (IEnumerable<SecuredByItem>) new List<SecuredByItem>();
      return SecuredByItem.SerializeArray(securedByItems);
    }

    public byte[] SB_GetItemsSecuredBy(Guid policyGuid, int userId)
    {
      string username = this.GetUsername();
      IEnumerable<SecuredByItem> itemsSecuredBy = this.RowSecurityManager.GetItemsSecuredBy(policyGuid, userId, username);
      if (itemsSecuredBy == null)
        itemsSecuredBy = (IEnumerable<SecuredByItem>) new List<SecuredByItem>();
      return SecuredByItem.SerializeArray(itemsSecuredBy);
    }

    /// <summary>
    /// Decodes the primary key values, then returns who can access those rows.
    /// </summary>
    public byte[] SB_GetItemAccessList(Guid policyGuid, byte[] primaryKeyValues)
    {
      string username = this.GetUsername();
      IEnumerable<RowAccess> itemAccessList = this.RowSecurityManager.GetItemAccessList(policyGuid, PrimaryKeyValue.DeserializeArray(primaryKeyValues), username);
      if (itemAccessList == null)
        itemAccessList = (IEnumerable<RowAccess>) new List<RowAccess>();
      return RowAccess.SerializeArray(itemAccessList);
    }

    /// <summary>
    /// Grants row access for the decoded rows to the decoded users.
    /// </summary>
    public void SB_AddRowAccess(Guid policyGuid, byte[] primaryKeyValues, byte[] usersToAdd)
    {
      string username = this.GetUsername();
      IEnumerable<RowAccess> users = RowAccess.DeserializeArray(usersToAdd);
      this.RowSecurityManager.AddRowAccess(policyGuid, PrimaryKeyValue.DeserializeArray(primaryKeyValues), users, username);
    }

    public void SB_DeleteRowAccess(Guid policyGuid, byte[] primaryKeyValues, byte[] usersToDelete)
    {
      string username = this.GetUsername();
      IEnumerable<RowAccess> users = RowAccess.DeserializeArray(usersToDelete);
      this.RowSecurityManager.DeleteRowAccess(policyGuid, PrimaryKeyValue.DeserializeArray(primaryKeyValues), users, username);
    }

    public byte[] SB_GetPolicyRowAccessList(Guid policyGuid)
    {
      string username = this.GetUsername();
      IEnumerable<RowAccess> policyRowAccessList = this.RowSecurityManager.GetPolicyRowAccessList(policyGuid, username);
      if (policyRowAccessList == null)
        policyRowAccessList = (IEnumerable<RowAccess>) new List<RowAccess>();
      return RowAccess.SerializeArray(policyRowAccessList);
    }

    /// <summary>
    /// Lists objects that can extend the policy, to the given level, as an array.
    /// </summary>
    public byte[] SB_GetExtendableObjects(Guid policyGuid, int level)
    {
      IEnumerable<SecuredObject> extendableObjects = this.RowSecurityManager.GetExtendableObjects(policyGuid, this.GetUsername(), level);
      if (extendableObjects == null)
        extendableObjects = (IEnumerable<SecuredObject>) new List<SecuredObject>();
      return SecuredObject.SerializeArray(extendableObjects);
    }

    public byte[] SB_GetExtendedObjects(Guid policyGuid)
    {
      IEnumerable<SecuredObject> extendedObjects = this.RowSecurityManager.GetExtendedObjects(policyGuid, this.GetUsername());
      if (extendedObjects == null)
        extendedObjects = (IEnumerable<SecuredObject>) new List<SecuredObject>();
      return SecuredObject.SerializeArray(extendedObjects);
    }

    /// <summary>
    /// Adds the decoded object and returns the resulting list of extended objects.
    /// </summary>
    public byte[] SB_AddExtendedObject(Guid policyGuid, byte[] securedObjectToAdd)
    {
      IEnumerable<SecuredObject> securedObjects = this.RowSecurityManager.AddExtendedObject(policyGuid, SecuredObject.DeserializeAx(securedObjectToAdd), this.GetUsername());
      if (securedObjects == null)
        securedObjects = (IEnumerable<SecuredObject>) new List<SecuredObject>();
      return SecuredObject.SerializeArray(securedObjects);
    }

    public byte[] SB_DeleteExtendedObject(Guid policyGuid, byte[] securedObjectToDelete)
    {
      IEnumerable<SecuredObject> securedObjects = this.RowSecurityManager.DeleteExtendedObject(policyGuid, SecuredObject.DeserializeAx(securedObjectToDelete), this.GetUsername());
      if (securedObjects == null)
        securedObjects = (IEnumerable<SecuredObject>) new List<SecuredObject>();
      return SecuredObject.SerializeArray(securedObjects);
    }

    public byte[] SB_GetPolicyAccesses(Guid policyGuid)
    {
      IEnumerable<PolicyAccess> policyAccesses = this.RowSecurityManager.GetPolicyAccesses(policyGuid, this.GetUsername());
      if (policyAccesses == null)
        policyAccesses = (IEnumerable<PolicyAccess>) new List<PolicyAccess>();
      return PolicyAccess.SerializeArray(policyAccesses);
    }

    public void SB_AddPolicyAccess(Guid policyGuid, byte[] accesses)
    {
      this.RowSecurityManager.AddPolicyAccess(policyGuid, PolicyAccess.DeserializeArray(accesses), this.GetUsername());
    }

    /// <summary>
    /// Removes one identity's access from the policy by fully qualified name and identity type.
    /// </summary>
    public void SB_RemovePolicyAccess(Guid policyGuid, string fqn, IdentityType identityType)
    {
      this.RowSecurityManager.RemovePolicyAccess(policyGuid, fqn, identityType, this.GetUsername());
    }

    public bool SB_IsRowSecuritySupported()
    {
      return this.RowSecurityManager.IsRowSecuritySupported();
    }

    /// <summary>
    /// Grants a user access to the decoded secured-by items.
    /// </summary>
    public void SB_AddRowAccessRoleView(
      Guid policyGuid,
      int userIdToAddAccessTo,
      byte[] securedByItemsToAddAccessTo)
    {
      string username = this.GetUsername();
      IEnumerable<SecuredByItem> accessRoleView = SecuredByItem.DeserializeArray(securedByItemsToAddAccessTo);
      this.RowSecurityManager.AddRowAccessRoleView(policyGuid, userIdToAddAccessTo, accessRoleView, username);
    }

    public void SB_RemoveRowAccessRoleView(
      Guid policyGuid,
      int userIdToRevokeAccessFrom,
      byte[] securedByItemsToRemoveAccessTo)
    {
      string username = this.GetUsername();
      IEnumerable<SecuredByItem> accessRoleView = SecuredByItem.DeserializeArray(securedByItemsToRemoveAccessTo);
      this.RowSecurityManager.RemoveRowAccessRoleView(policyGuid, userIdToRevokeAccessFrom, accessRoleView, username);
    }

    public void SB_DeleteAllRowAccessForUsers(Guid policyGuid, byte[] usersToDelete)
    {
      string username = this.GetUsername();
      IEnumerable<RowAccess> users = RowAccess.DeserializeArray(usersToDelete);
      this.RowSecurityManager.DeleteAllRowAccessForUsers(policyGuid, users, username);
    }

    /// <summary>
    /// Returns the entries whose objects can't be found, or an empty array when all exist.
    /// </summary>
    public ObjectInfo[] Verify(ObjectInfo[] objectInfoList)
    {
      List<ObjectInfo> missingObjects = new List<ObjectInfo>();
      foreach (ObjectInfo objectInfo in objectInfoList)
      {
        if (!this.Verify(objectInfo))
          missingObjects.Add(objectInfo);
      }
      return missingObjects.Count <= 0 ? new ObjectInfo[0] : missingObjects.ToArray();
    }

    /// <summary>
    /// Routes on ExtraData: "smartobject" checks a SmartObject by guid, "servicetype" checks a
    /// service type, and anything else checks a service instance for the object named by
    /// SystemName.
    /// </summary>
    public bool Verify(ObjectInfo objectInfo)
    {
      if (objectInfo.ExtraData == "smartobject")
      {
        // ObjectUID must be a guid string or the Guid constructor throws.
        Guid id = new Guid(objectInfo.ObjectUID);
        return this.GetServiceBrokerStore().CheckSmartObjectExists(id);
      }
      return objectInfo.ExtraData == "servicetype" ? this.GetServiceBrokerStore().CheckServicesTypeExist(new Guid(objectInfo.ObjectUID)) : this.GetServiceBrokerStore().CheckServicesInstanceForObject(new Guid(objectInfo.ObjectUID), objectInfo.SystemName);
    }

    /// <summary>
    /// Creates only the event holder; Init must supply marshalling, logging and configuration.
    /// </summary>
    public SmartObjectManagementServer()
    {
      this._designEvents = new Events();
    }

    /// <summary>
    /// Injecting constructor without a broker; GetServiceBroker builds one on first use.
    /// </summary>
    protected internal SmartObjectManagementServer(
      Store store,
      IDependancyService dependancyService,
      IServiceMarshalling serviceMarshalling,
      ISecurityManager securityManager,
      IServerMarshaling serverMarshaling)
      : this(store, dependancyService, serviceMarshalling, securityManager, serverMarshaling, (Broker) null)
    {
    }

    /// <summary>
    /// Injects collaborators directly; it overwrites the static database settings and dependency
    /// service for every instance, and leaves _gotConfiguration unset so a later Init still loads
    /// configuration.
    /// </summary>
    protected internal SmartObjectManagementServer(
      Store store,
      IDependancyService dependancyService,
      IServiceMarshalling serviceMarshalling,
      ISecurityManager securityManager,
      IServerMarshaling serverMarshaling,
      Broker broker)
    {
      this._store = store;
      SmartObjectManagementServer._dacSettings = store.DacSettings;
      SmartObjectManagementServer._dependancyService = dependancyService;
      this._serviceMarshalling = serviceMarshalling;
      this._securityManager = securityManager;
      this._serverMarshalling = serverMarshaling;
      this._broker = broker;
      this._nlbManager = this._serviceMarshalling.GetLoadBalancedServerManagerContext();
    }

    /// <summary>
    /// Maps each service type name to the first file that contains it; duplicates in later files
    /// are ignored.
    /// </summary>
    private Dictionary<string, string> AvailableServices(Dictionary<string, string> files)
    {
      Dictionary<string, string> dictionary = new Dictionary<string, string>();
      foreach (KeyValuePair<string, string> file in files)
      {
        foreach (string key in this.CheckServiceAssembly(file.Key))
        {
          if (!dictionary.ContainsKey(key))
            dictionary.Add(key, file.Key);
        }
      }
      return dictionary;
    }

    private void CheckForCategoryServer()
    {
      if (!this._serverMarshalling.IsServerHosted("SourceCode.Categories.Runtime.CategoryServer"))
        throw new Exception("Category Server not hosted!!!");
    }

    /// <summary>
    /// Loads an assembly and returns the full names of its concrete types implementing an interface
    /// named IServiceAssembly, matched without case.
    /// </summary>
    private string[] CheckServiceAssembly(string FileName)
    {
      string methodName = "CheckServiceAssembly( " + FileName + " )";
      bool found = false;
      List<string> stringList = new List<string>();
      try
      {
        foreach (System.Type type in Assembly.LoadFrom(FileName).GetTypes())
        {
          if (type.GetInterface("IServiceAssembly", true) != (System.Type) null && !type.IsAbstract && !type.IsInterface)
          {
            try
            {
              stringList.Add(type.FullName);
              found = true;
            }
            catch (Exception ex)
            {
              SmartObjectManagementServer.LogException(ex, methodName);
            }
          }
        }
      }
      catch (ReflectionTypeLoadException ex)
      {
        StringBuilder stringBuilder = new StringBuilder();
        stringBuilder.AppendLine(string.Format("{0}. {1}", (object) ex.Message, (object) FileName));
        foreach (Exception loaderException in ex.LoaderExceptions)
          stringBuilder.AppendLine(loaderException.Message);
        SmartObjectManagementServer.LogException(new Exception(stringBuilder.ToString()), methodName);
      }
      catch (Exception ex)
      {
        SmartObjectManagementServer.LogException(ex, methodName);
      }
      // Without a match the list is emptied so the result is an empty array.
      if (!found)
        stringList.Clear();
      return stringList.ToArray();
    }

    /// <summary>
    /// For an extendible SmartObject, finds the extend object behind its base service object and
    /// deletes it.
    /// </summary>
    private void DeleteBaseServiceObject(
      SourceCode.SmartObjects.ServiceBrokerStore.Model.SmartObject smartObject,
      bool allVersions)
    {
      if (!smartObject.IsExtendible)
        return;
      Guid result;
      // Stops quietly when the "serviceinstance" key is not a guid or the "serviceobject" key is
      // empty.
      if (!Guid.TryParse(smartObject.Metadata.ServiceKeyCollection.FirstOrDefault<SourceCode.SmartObjects.ServiceBrokerStore.Model.ServiceKey>((Func<SourceCode.SmartObjects.ServiceBrokerStore.Model.ServiceKey, bool>) (i => i.Name == "serviceinstance")).Value, out result))
        return;
      string serviceObjectName = smartObject.Metadata.ServiceKeyCollection.FirstOrDefault<SourceCode.SmartObjects.ServiceBrokerStore.Model.ServiceKey>((Func<SourceCode.SmartObjects.ServiceBrokerStore.Model.ServiceKey, bool>) (i => i.Name == "serviceobject")).Value;
      if (string.IsNullOrEmpty(serviceObjectName))
        return;
      string xml = this.GetServiceBrokerStore().GetServicesInstanceExtender(result, serviceObjectName)?.ToXml();
      XDocument baseServiceInstance = XmlHelper.CreateXDocument(xml);
      XElement extendingObject = new XElement((XName) "extendingobject");
      // The store fills the "extendingobject" element from the instance's extender XML; an empty
      // element means nothing to delete.
      this.GetServiceBrokerStore().InsertExtendObject(result, baseServiceInstance, extendingObject);
      if (extendingObject.FirstNode == null)
        return;
      ExtendObject extendObject = ExtendObject.Create(extendingObject.FirstNode.ToString());
      this.DeleteExtendObject(extendObject, allVersions);
    }

    /// <summary>
    /// Deletes an extend object through the broker, then removes its service object from the store.
    /// </summary>
    private void DeleteExtendObject(ExtendObject extendObject, bool allVersions)
    {
      extendObject.ExtendRequest = ServiceExtendRequest.Delete;
      this.ExtendService(extendObject);
      // allVersions removes every version; otherwise only extendObject.Version.
      if (allVersions)
        this.GetServiceBrokerStore().DeleteServiceObject(extendObject.ServiceInstanceGuid, extendObject.Name);
      else
        this.GetServiceBrokerStore().DeleteServiceObject(extendObject.ServiceInstanceGuid, extendObject.Name, extendObject.Version);
    }

    public bool CheckSmartObjectExists(Guid id)
    {
      return this.GetServiceBrokerStore().CheckSmartObjectExists(id);
    }

    public bool CheckSmartObjectExists(string name)
    {
      return this.GetServiceBrokerStore().CheckSmartObjectExists(name);
    }

    /// <summary>
    /// Logs method exit and, when the decremented depth is exactly zero, disposes the factory and
    /// drops the broker and store without unloading them.
    /// </summary>
    private void FinilizeMethod(string methodName)
    {
      int depth = this._initMethodDepth - 1;
      this._initMethodDepth = depth;
      if (depth == 0)
      {
        if (this._factory != null)
        {
          this._factory.Dispose();
          this._factory = (SmartObjectFactory) null;
        }
        if (this._broker != null)
          this._broker = (Broker) null;
        if (this._store != null)
          this._store = (Store) null;
      }
      // The log timestamp keeps the first eight characters of the time of day, so
      // "14:05:09.1234567" becomes "14:05:09".
      SmartObjectManagementServer.LogMessage("SmartObject Runtime.Management", methodName, 10531L, string.Format("{0} {1}", (object) DateTime.Now.TimeOfDay.ToString().Substring(0, 8), (object) methodName));
    }

    /// <summary>
    /// Parses the extender XML into a service instance and returns the named service object.
    /// </summary>
    private ServiceObject GetBaseServiceObject(Guid serviceInstanceGuid, string serviceObjectName)
    {
      return ServiceInstance.Create(this.GetServiceBrokerStore().GetServicesInstanceExtender(serviceInstanceGuid, serviceObjectName)?.ToXml()).ServiceObjects[serviceObjectName];
    }

    /// <summary>
    /// Builds the dependency report returned instead of an exception: a "dependancies" root with
    /// one "dependancy" per dependant holding its class name and system name.
    /// </summary>
    private string GetDependancyExceptionData(IDependancyObjectCollection deps)
    {
      StringBuilder output = new StringBuilder();
      // Writing to a StringBuilder makes the XML declaration state utf-16.
      using (XmlWriter writer = XmlWriter.Create(output))
      {
        writer.WriteStartDocument();
        writer.WriteStartElement("dependancies");
        foreach (IDependancyObject dep in (IEnumerable) deps)
        {
          writer.WriteStartElement("dependancy");
          writer.WriteStartElement("class");
          writer.WriteString(dep.Class.Name);
          writer.WriteEndElement();
          writer.WriteStartElement("systemname");
          writer.WriteString(dep.Name);
          writer.WriteEndElement();
          writer.WriteEndElement();
        }
        writer.WriteEndElement();
        writer.WriteEndDocument();
        writer.Flush();
        return output.ToString();
      }
    }

    /// <summary>
    /// Builds a service instance dependency object from the "guid" and "name" attributes of a
    /// "serviceinstance" root element.
    /// </summary>
    private IDependancyObject GetDependentServiceInstance(string instanceXml)
    {
      IDependancyObject dependancyObjectInstance = SmartObjectManagementServer._dependancyService.GetDependancyObjectInstance();
      XmlDocument xmlDocument = new XmlDocument();
      try
      {
        xmlDocument.LoadXml(instanceXml);
        string outerXml = xmlDocument.DocumentElement.OuterXml;
        xmlDocument = (XmlDocument) null;
        XPathNavigator navigator = new XPathDocument(XmlReader.Create((TextReader) new StringReader(outerXml))).CreateNavigator();
        XPathNavigator xpathNavigator = navigator.SelectSingleNode("serviceinstance");
        dependancyObjectInstance.Id = xpathNavigator.GetAttribute("guid", string.Empty);
        dependancyObjectInstance.Name = xpathNavigator.GetAttribute("name", string.Empty);
        dependancyObjectInstance.Class.Id = SmartObjectManagementServer._soServicesDependancyClassID;
        return dependancyObjectInstance;
      }
      finally
      {
        xmlDocument = (XmlDocument) null;
      }
    }

    /// <summary>
    /// Follows InnerException to the deepest exception.
    /// </summary>
    private static Exception GetInnerException(Exception ex)
    {
      return ex.InnerException != null ? SmartObjectManagementServer.GetInnerException(ex.InnerException) : ex;
    }

    /// <summary>
    /// Fully qualified name of the session's primary credentials, or null when there are none.
    /// </summary>
    private string GetUsername()
    {
      return this.SecurityManager.GetSessionPrimaryCredentials(this.SessionID)?.FullyQualifiedName.FQN;
    }

    /// <summary>
    /// Reverts the session user and logs entry; it does not change _initMethodDepth.
    /// </summary>
    private void InitializeMethod(string methodName)
    {
      this.RevertSessionUserToSelf();
      SmartObjectManagementServer.LogMessage("SmartObject Runtime.Management", methodName, 10530L, string.Format("{0} {1}", (object) DateTime.Now.TimeOfDay.ToString().Substring(0, 8), (object) methodName));
    }

    /// <summary>
    /// Logs under one message code when the exception or its innermost cause is a SqlException, and
    /// under another otherwise.
    /// </summary>
    private static Exception LogException(Exception ex, string methodName)
    {
      Exception innerException = SmartObjectManagementServer.GetInnerException(ex);
      return ex is SqlException || innerException is SqlException ? SmartObjectManagementServer.LogException(ex, methodName, 10520) : SmartObjectManagementServer.LogException(ex, methodName, 10521);
    }

    /// <summary>
    /// Logs the message plus non-null Data entries of the innermost exception; message "boom" with
    /// Data Proc = x logs "boom\r\nProc = 'x'\r\n".
    /// </summary>
    private static Exception LogException(Exception ex, string methodName, int messageNumber)
    {
      Exception innerException = SmartObjectManagementServer.GetInnerException(ex);
      string messageParameters = ex.Message + "\r\n";
      foreach (DictionaryEntry dictionaryEntry in innerException.Data)
      {
        if (dictionaryEntry.Value != null)
          messageParameters = messageParameters + dictionaryEntry.Key + " = '" + dictionaryEntry.Value + "'\r\n";
      }
      SmartObjectManagementServer.LogMessage("SmartObject Runtime.Management", methodName, (long) messageNumber, messageParameters);
      // A plain Exception is wrapped with the logged text as its message; other exception types
      // are returned unchanged for the caller to throw.
      return !(ex.GetType() == typeof (Exception)) ? ex : new Exception(messageParameters, ex);
    }

    private static void LogMessage(
      string messageSource,
      string methodName,
      long messageCode,
      string[] messageParameters)
    {
      try
      {
        // Without a hosted logger nothing is written.
        if (SmartObjectManagementServer._logger == null)
          return;
        if (string.IsNullOrEmpty(messageSource))
          SmartObjectManagementServer._logger.LogMessage(messageSource + " [" + methodName + "]", messageCode, messageParameters);
        else
          SmartObjectManagementServer._logger.LogMessage("SourceCode.SmartObjects.Runtime.SmartObjectManagementServer [" + methodName + "]", messageCode, messageParameters);
      }
      catch (Exception ex)
      {
        throw ex;
      }
    }

    /// <summary>
    /// Wraps a single message into the parameter array form.
    /// </summary>
    private static void LogMessage(
      string messageSource,
      string methodName,
      long messageCode,
      string message)
    {
      try
      {
        string[] messageParameters = new string[1]{ message };
        SmartObjectManagementServer.LogMessage(messageSource, methodName, messageCode, messageParameters);
      }
      catch (Exception ex)
      {
        throw ex;
      }
    }

    /// <summary>
    /// Raises a server event under the name registered by RegisterEvents; both the marshalling and
    /// the data must be non-null.
    /// </summary>
    private void RaiseEvent(HostedServerEvent hostedServerEvent, object data)
    {
      if (this._serviceMarshalling == null)
        throw new ArgumentNullException("_serviceMarshalling");
      if (data == null)
        throw new ArgumentNullException(nameof (data));
      ((IEventService) this._serviceMarshalling.GetHostedService(typeof (IEventService))).RaiseEvent("SourceCode.SmartObjects.Runtime.SmartObjectManagementServer", hostedServerEvent.ToString(), data);
    }

    /// <summary>
    /// With no session, reverts on the server's default session instead of the caller's.
    /// </summary>
    private void RevertSessionUserToSelf()
    {
      if (string.IsNullOrEmpty(this.SessionID))
        this.SecurityManager.RevertSessionUserToSelf(this.SecurityManager.GetDefaultServerSession());
      else
        this.SecurityManager.RevertSessionUserToSelf(this.SessionID);
    }
  }
}
