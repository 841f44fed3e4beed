/*
 * Answers lookups about forms, views, SmartObjects, workflow processes and activities for rule
 * handling, fetching each item once and keeping it in per-instance dictionaries. Forms, views and
 * SmartObjects come from clients built lazily on the connection passed to the constructor. Process
 * and activity data come from a workflow management server obtained from ConnectionClass. Lookups
 * that end in a swallowed exception, an empty definition or a missing process set are not cached,
 * so the next call asks the server again.
 */
using SourceCode.Forms.Authoring;
using SourceCode.Forms.Management;
using SourceCode.Hosting.Client.BaseAPI;
using SourceCode.SmartObjects.Client;
using SourceCode.Workflow.Management;
using System;
using System.Collections.Generic;
using IBaseNamedObject = SourceCode.Forms.Authoring.IBaseNamedObject;

namespace SourceCode.Forms.Utilities
{
  public class RuleInfoProvider : IRuleInfoProvider
  {
    /// <summary>
    /// Shared by the lazily created FormsManager and SmartObjectClientServer; the workflow manager
    /// does not use it.
    /// </summary>
    private readonly BaseAPIConnection _connection;
    private FormsManager _formsManager;
    private WorkflowManagementServer _wfManager;
    private SmartObjectClientServer _smartObjectClient;
    private IDictionary<Guid, IBaseNamedObject> _baseObjectCache;
    private IDictionary<Guid, SmartObject> _smartObjectCache;
    private IDictionary<string, Workflow.Management.Process> _processeCache;
    private IDictionary<SourceCode.Forms.Authoring.Key<string, string>, Workflow.Management.Activity> _activityCache;

    public RuleInfoProvider(BaseAPIConnection connection)
    {
      if (connection == null)
        throw new ArgumentNullException(nameof (connection));
      this._connection = connection;
    }

    private FormsManager FormsManager
    {
      get
      {
        if (this._formsManager == null)
        {
          this._formsManager = new FormsManager();
          this._formsManager.Connection = this._connection;
        }
        return this._formsManager;
      }
    }

    private SmartObjectClientServer SmartObjectClient
    {
      get
      {
        if (this._smartObjectClient == null)
        {
          this._smartObjectClient = new SmartObjectClientServer();
          this._smartObjectClient.Connection = this._connection;
        }
        return this._smartObjectClient;
      }
    }

    /// <summary>
    /// Unlike the other clients, this one comes from ConnectionClass and not from the constructor's
    /// connection; it is fetched on first use and then reused.
    /// </summary>
    private WorkflowManagementServer WorkflowManager
    {
      get
      {
        if (this._wfManager == null)
          this._wfManager = ConnectionClass.GetWorkflowManager(false);
        return this._wfManager;
      }
    }

    /// <summary>
    /// GetView and GetForm share this dictionary. Each cache getter creates an empty dictionary on
    /// first use. The internal setters let other code in the assembly supply or share a cache, and
    /// setting one to null makes the next read start a fresh one.
    /// </summary>
    internal IDictionary<Guid, IBaseNamedObject> BaseObjectCache
    {
      get
      {
        if (this._baseObjectCache == null)
          this._baseObjectCache = (IDictionary<Guid, IBaseNamedObject>) new Dictionary<Guid, IBaseNamedObject>();
        return this._baseObjectCache;
      }
      set => this._baseObjectCache = value;
    }

    internal IDictionary<Guid, SmartObject> SmartObjectCache
    {
      get
      {
        if (this._smartObjectCache == null)
          this._smartObjectCache = (IDictionary<Guid, SmartObject>) new Dictionary<Guid, SmartObject>();
        return this._smartObjectCache;
      }
      set => this._smartObjectCache = value;
    }

    internal IDictionary<string, Workflow.Management.Process> ProcessCache
    {
      get
      {
        if (this._processeCache == null)
          this._processeCache = (IDictionary<string, Workflow.Management.Process>) new Dictionary<string, Workflow.Management.Process>();
        return this._processeCache;
      }
      set => this._processeCache = value;
    }

    internal IDictionary<SourceCode.Forms.Authoring.Key<string, string>, Workflow.Management.Activity> ActivityCache
    {
      get
      {
        if (this._activityCache == null)
          this._activityCache = (IDictionary<SourceCode.Forms.Authoring.Key<string, string>, Workflow.Management.Activity>) new Dictionary<SourceCode.Forms.Authoring.Key<string, string>, Workflow.Management.Activity>();
        return this._activityCache;
      }
      set => this._activityCache = value;
    }

    /// <summary>
    /// Fetches the view definition only on a cache miss, and caches the parsed View only when the
    /// definition is non-empty. Forms share the same cache, so a Guid already cached as a Form
    /// returns null here through the as cast, without asking the server.
    /// </summary>
    public View GetView(Guid guid)
    {
      IBaseNamedObject ibaseNamedObject;
      if (!this.BaseObjectCache.TryGetValue(guid, out ibaseNamedObject))
      {
        string viewDefinition = this.FormsManager.GetViewDefinition(guid);
        if (!string.IsNullOrEmpty(viewDefinition))
        {
          ibaseNamedObject = (IBaseNamedObject) new View(viewDefinition);
          this.BaseObjectCache[guid] = ibaseNamedObject;
        }
      }
      return ibaseNamedObject as View;
    }

    /// <summary>
    /// Mirrors GetView: a Guid cached earlier as a View gives null, and an empty definition is not
    /// cached.
    /// </summary>
    public Authoring.Form GetForm(Guid guid)
    {
      IBaseNamedObject ibaseNamedObject;
      if (!this.BaseObjectCache.TryGetValue(guid, out ibaseNamedObject))
      {
        string formDefinition = this.FormsManager.GetFormDefinition(guid);
        if (!string.IsNullOrEmpty(formDefinition))
        {
          ibaseNamedObject = (IBaseNamedObject) new Authoring.Form(formDefinition);
          this.BaseObjectCache[guid] = ibaseNamedObject;
        }
      }
      return ibaseNamedObject as Authoring.Form;
    }

    public IEnumerable<ControlTypeInfo> GetControlTypes()
    {
      return (IEnumerable<ControlTypeInfo>) this.FormsManager.GetControlTypes().ControlTypes;
    }

    /// <summary>
    /// Guid.Empty is rejected before any server call. Returns false with a null name when the
    /// SmartObject or the method is not found.
    /// </summary>
    public bool TryGetSmartMethodDisplayName(
      Guid smartObjectGuid,
      string methodName,
      out string displayName)
    {
      if (smartObjectGuid.Equals(Guid.Empty))
        throw new ArgumentOutOfRangeException(nameof (smartObjectGuid));
      SmartObject smartObject = this.GetSmartObject(smartObjectGuid);
      if (smartObject != null)
      {
        SmartMethodBase smartMethod = this.GetSmartMethod(smartObject, methodName);
        if (smartMethod != null)
        {
          displayName = smartMethod.Metadata.DisplayName;
          return true;
        }
      }
      displayName = (string) null;
      return false;
    }

    public bool TryGetSmartObjectDisplayName(Guid smartObjectGuid, out string displayName)
    {
      if (smartObjectGuid.Equals(Guid.Empty))
        throw new ArgumentOutOfRangeException(nameof (smartObjectGuid));
      SmartObject smartObject = this.GetSmartObject(smartObjectGuid);
      if (smartObject == null)
      {
        displayName = (string) null;
        return false;
      }
      displayName = smartObject.Metadata.DisplayName;
      return true;
    }

    /// <summary>
    /// Always returns true. A failed or empty lookup falls back to the full name itself, so a
    /// process set that cannot be read leaves processDisplayName equal to fullname. Every exception
    /// from GetProcSet is swallowed, and this path does not use ProcessCache, so each call goes to
    /// the server.
    /// </summary>
    public bool TryGetProcessDisplayName(string fullname, out string processDisplayName)
    {
      if (string.IsNullOrEmpty(fullname))
        throw new ArgumentOutOfRangeException(nameof (fullname));
      // The display name is kept on the process set, not on its process versions.
      ProcessSet procSet = null;
      try
      {
        procSet = this.WorkflowManager.GetProcSet(fullname);
      }
      catch
      {
      }
      processDisplayName = procSet == null || string.IsNullOrEmpty(procSet.DisplayName) ? fullname : procSet.DisplayName;
      return true;
    }

    public bool TryGetActivityDisplayName(
      string processFullName,
      string activityName,
      out string activityDisplayName)
    {
      if (string.IsNullOrEmpty(processFullName))
        throw new ArgumentOutOfRangeException(nameof (processFullName));
      if (string.IsNullOrEmpty(activityName))
        throw new ArgumentOutOfRangeException(nameof (activityName));
      Workflow.Management.Activity activity = this.GetActivity(activityName, processFullName);
      if (activity != null)
      {
        activityDisplayName = activity.DisplayName;
        return true;
      }
      // Returns false but still hands back the raw activity name, so callers have something to
      // show either way.
      activityDisplayName = activityName;
      return false;
    }

    /// <summary>
    /// Only SmartObjectNotFoundException is swallowed; it leaves the result null and caches
    /// nothing, and other exceptions reach the caller. Any other value the client returns is cached
    /// under the Guid.
    /// </summary>
    private SmartObject GetSmartObject(Guid guid)
    {
      SmartObject smartObject;
      if (!this.SmartObjectCache.TryGetValue(guid, out smartObject))
      {
        try
        {
          smartObject = this.SmartObjectClient.GetSmartObject(guid);
          this.SmartObjectCache[guid] = smartObject;
        }
        catch (SmartObjectNotFoundException)
        {
        }
      }
      return smartObject;
    }

    /// <summary>
    /// Scans AllMethods in order for an exact, case-sensitive name match. The first match wins, and
    /// a null methodName matches nothing.
    /// </summary>
    private SmartMethodBase GetSmartMethod(SmartObject smartObject, string methodName)
    {
      SmartMethodBase smartMethod = (SmartMethodBase) null;
      foreach (SmartMethodBase allMethod in smartObject.AllMethods)
      {
        if (!string.IsNullOrEmpty(allMethod.Name) && allMethod.Name.Equals(methodName))
        {
          smartMethod = allMethod;
          break;
        }
      }
      return smartMethod;
    }

    /// <summary>
    /// Resolves the name to a process set and then to a process by ProcID. An exception in either
    /// call is swallowed and the method returns null with nothing cached; a null process set also
    /// caches nothing.
    /// </summary>
    private Workflow.Management.Process GetProcess(string fullname)
    {
      Workflow.Management.Process process;
      if (!this.ProcessCache.TryGetValue(fullname, out process))
      {
        try
        {
          ProcessSet procSet = this.WorkflowManager.GetProcSet(fullname);
          if (procSet != null)
          {
            process = this.WorkflowManager.GetProcess(procSet.ProcID);
            this.ProcessCache[fullname] = process;
          }
        }
        catch
        {
        }
      }
      return process;
    }

    /// <summary>
    /// Activities are cached per pair of activity name and process name. On a miss the process is
    /// resolved through GetProcess, its activities are listed, and the first one whose name matches
    /// ignoring case is cached and returned. A missing process, a failed listing or no match
    /// returns null and caches nothing, so later calls retry.
    /// </summary>
    private Workflow.Management.Activity GetActivity(string activityName, string processFullName)
    {
      Workflow.Management.Activity activity;
      SourceCode.Forms.Authoring.Key<string, string> key = new SourceCode.Forms.Authoring.Key<string, string>(activityName, processFullName);
      if (!this.ActivityCache.TryGetValue(key, out activity))
      {
        Workflow.Management.Process process = this.GetProcess(processFullName);
        if (process != null)
        {
          Activities procActivities;
          try
          {
            procActivities = this.WorkflowManager.GetProcActivities(process.ProcID);
          }
          catch
          {
            procActivities = (Activities) null;
          }
          if (procActivities != null)
          {
            foreach (Workflow.Management.Activity candidate in procActivities)
            {
              if (string.Equals(candidate.Name, activityName, StringComparison.OrdinalIgnoreCase))
              {
                activity = candidate;
                this.ActivityCache[key] = activity;
                break;
              }
            }
          }
        }
      }
      return activity;
    }
  }
}
