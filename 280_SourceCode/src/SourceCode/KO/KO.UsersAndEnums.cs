/*
 * Holds a remotable collection of User objects keyed by upper-cased FQN, so lookups ignore case,
 * along with a logger and the enums, delegates and interfaces shared across the workflow server.
 * Users is created and filled only from inside the assembly through Add, then read through its
 * indexer, Count or enumeration. Dispose releases it by disposing each stored item, clearing and
 * dropping the table, and disconnecting the object from remoting. TempLogger starts receiving
 * notifications as soon as it is constructed, because its constructor attaches its handlers to
 * static server and event-instance events.
 */
using System;
using System.Collections;
using SourceCode.KO;


#pragma warning disable 0618

// "Normal" disable
#pragma warning disable 1559, 1584, 1591, 1573, 1571


namespace SourceCode.KO
{
    public class Users : System.MarshalByRefObject, System.Collections.IEnumerable, System.IDisposable
    {
        /// <summary>
        /// Maps each user's upper-cased FQN to the User; because Hashtable keys are unique, adding
        /// a second user whose FQN differs only in case throws ArgumentException.
        /// </summary>
        internal System.Collections.Hashtable m_Items = null;

        internal Users()
        {
            this.m_Items = new System.Collections.Hashtable();
        }

        public virtual System.Collections.IEnumerator GetEnumerator()
        {
            // The raw Hashtable enumerator is wrapped in FieldEnumerator before it is handed to
            // callers.
            return new FieldEnumerator(this.m_Items.GetEnumerator());
        }

        /// <summary>
        /// Upper-cases the index to match the keys built in Add, so "domain\bob" finds a user added
        /// as "DOMAIN\Bob"; a missing key yields null, and a null index throws from ToUpper.
        /// </summary>
        public User this[string Index]
        {
            get
            {
                return this.m_Items[(object)Index.ToUpper()] as User;
            }
        }

        public int Count
        {
            get
            {
                return this.m_Items.Count;
            }
        }

        /// <summary>
        /// Returning null when K2Server.m_MakeUseOfLeases is false gives the remoted object no
        /// lease expiry, so it stays reachable until ReleaseItems disconnects it.
        /// </summary>
        public override object InitializeLifetimeService()
        {
            if (K2Server.m_MakeUseOfLeases)
                return base.InitializeLifetimeService();
            return null;
        }

        internal void Add(User user)
        {
            this.m_Items.Add((object)user.FQN.ToUpper(), (object)user);
        }

        private void ReleaseAndSuppressFinalize()
        {
            this.ReleaseItems();
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Because of the null check, a second call skips item release but still runs Disconnect.
        /// </summary>
        private void ReleaseItems()
        {
            Hashtable items = this.m_Items;
            if (items != null)
            {
                foreach (object item in items.Values)
                {
                    IDisposable disposable = item as IDisposable;
                    if (disposable != null)
                        disposable.Dispose();
                }
                this.m_Items.Clear();
                // The table is also disposed if its runtime type implements IDisposable, after its
                // entries have been cleared.
                IDisposable disposableItems = (object)this.m_Items as IDisposable;
                if (disposableItems != null)
                    disposableItems.Dispose();
                // Nulling the field is what marks the items as released for any later call.
                this.m_Items = null;
            }
            System.Runtime.Remoting.RemotingServices.Disconnect(this);
        }

        /// <summary>
        /// With disposing true, finalization is also suppressed; the false path only releases the
        /// items.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
                this.ReleaseAndSuppressFinalize();
            else
                this.ReleaseItems();
        }

        public void Dispose()
        {
            // Dispose(true) already suppresses finalization, so the following call repeats it with
            // no further effect.
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}

internal class TempLogger
{
  private SourceCode.Logging.Logger m_Logger;

  /// <summary>
  /// The handlers are instance methods on static events, so the subscriptions keep this logger
  /// reachable and logging for as long as they stay attached.
  /// </summary>
  public TempLogger(SourceCode.Logging.Logger logger)
  {
    this.m_Logger = logger;
    K2Server.OnException += new ExceptionDelegate(OnException);
    K2Server.OnMessage += new MessageDelegate(OnMessage);
    SourceCode.KO.Eventing.EventInstanceEvents.OnEventStarted += new SourceCode.KO.Eventing.EventStartedDelegate(OnEventStarted);
    SourceCode.KO.Eventing.EventInstanceEvents.OnEventActive += new SourceCode.KO.Eventing.EventActiveDelegate(OnEventActive);
    SourceCode.KO.Eventing.EventInstanceEvents.OnEventCompleted += new SourceCode.KO.Eventing.EventCompletedDelegate(OnEventCompleted);
  }

  public void OnEventStarted(EventInstance ei)
  {
    // Each event-instance handler passes the event's name as the only argument, and the three
    // handlers differ only in message id.
    this.m_Logger.LogMessage("EventInstance", 28066L, new string[1]{ ei.Event.Name });
  }

  public void OnEventActive(EventInstance ei)
  {
    this.m_Logger.LogMessage("EventInstance", 28067L, new string[1]{ ei.Event.Name });
  }

  public void OnEventCompleted(EventInstance ei)
  {
    this.m_Logger.LogMessage("EventInstance", 28068L, new string[1]{ ei.Event.Name });
  }

  public void OnActivityStarted(ActivityInstance ai)
  {
    // The activity handlers log the instance status as text instead of a name.
    this.m_Logger.LogMessage("ActivityInstance", 28069L, new string[1]
    {
      ai.Status.ToString()
    });
  }

  public void OnActivityActive(ActivityInstance ai)
  {
    this.m_Logger.LogMessage("ActivityInstance", 28070L, new string[1]
    {
      ai.Status.ToString()
    });
  }

  public void OnActivityCompleted(ActivityInstance ai)
  {
    this.m_Logger.LogMessage("ActivityInstance", 28071L, new string[1]
    {
      ai.Status.ToString()
    });
  }

  public void OnException(string loc, Exception e)
  {
    // The innermost exception's message becomes the message argument, while the full exception is
    // passed along for its details.
    this.m_Logger.LogExceptionMsg(loc, 1L, new string[1]
    {
      e.GetBaseException().Message.ToString()
    }, e);
  }

  public void OnMessage(string loc, string msg)
  {
    this.m_Logger.LogMessage(loc, 15L, new string[1]{ msg });
  }
}

/// <summary>
/// Explicit values pin each member's integer, so they stay the same if members are reordered.
/// </summary>
internal enum ClusterMsg
{
  UpdateStringTable = 1,
  UpdateServerRights = 2,
  UpdateDestinationQueue = 3,
  UpdateUserRights = 4,
  UpdateGroupRights = 5,
  ExecuteAsync = 6,
  RepairError = 7,
  UpdateProcVersionDefault = 8,
  ExecuteQueueItem = 9,
  ExecuteIPC = 10,
  DynamicUpdate = 11,
  UpdateLayerCredentials = 12,
  RemoveProcess = 13,
  RemoveAllProcessInstances = 14,
  StopProcessInstance = 15,
  UpdateProcThreshold = 16,
  UpdateServerThreshold = 17,
  RemoveProcessDefinition = 18,
  RemoveEvents = 19,
}

/// <summary>
/// TempLogger.OnException matches this signature and is subscribed to K2Server.OnException.
/// </summary>
public delegate void ExceptionDelegate(string Location, Exception Excep);

public interface IDataService
{
  bool HasUserParticipatedInProcInst(int ProcInstID, string userName);

  int GetPSIDFromPIID(int piid);

  string ViewProcInst(int procInstId, SourceCode.Workflow.Client.ViewData viewData);

  void CreateRunAsEntry(ValueType ObjectUID, ValueType UserUID, int ProcID);

  void DeleteRunAsEntry(ValueType ObjectUID, int ProcID);

  void RemoveProcess(int procid, bool adunload);

  SourceCode.KO.Process GetProcess(int ProcID);

  void ClusterBroadcast(int ServerID, SourceCode.Workflow.Runtime.ArchiveX ar);

  ProcessInstance LoadProcInstFromDB(int piid);

  int GetProcInstServerId(int piid);

  /// <summary>
  /// Results come back only through the out parameters result and wi.
  /// </summary>
  void OpenWorklistItem(string sn, string platform, bool alloc, bool ignorestatus, User openuser, string groups, string sharer, out int result, out SourceCode.Workflow.Client.WorklistItem wi);

  WorkflowComment AddComment(int procInstId, int actInstDestId, string fqn, string createdBy, DateTime createdDate, string message);

  WorkflowAttachment AddAttachment(int procInstId, int actInstDestId, string fqn, string createdBy, DateTime createdDate, string fileName, byte[] content);

  WorkflowComments GetComments(int procInstId, int actInstDestId);

  WorkflowAttachments GetAttachments(int procInstId, int actInstDestId, bool includeFile);

  WorkflowAttachment GetAttachment(int id, bool includeFile);

  WorkflowAttachment UploadAttachmentContent(int attachmentId, byte[] content, string fqn);

  bool SetProcSetThreshold(int psid, IProcSetThreshold threshold);

  IProcSetThreshold GetProcSetThreshold(int psid);

  void ClearProcSetThreshold(int psid);

  void SetServerThreshold(IProcSetThreshold threshold);

  IWorklistItemContextBase GetWorklistBaseData(int piid, int aidid);
}

/// <summary>
/// Values run from 20 to 25 with no member for 24.
/// </summary>
internal enum IPCContextType
{
  IPCSendCtxt = 20,
  IPCReturnCtxt = 21,
  IPCFetchCtxt = 22,
  IPCRemoveCtxt = 23,
  IPCExpireCtxt = 25,
}

/// <summary>
/// These members are properties despite their field-style names, so implementers must supply both
/// get and set.
/// </summary>
public interface IWorkflowClientConnection
{
  sbyte m_Version { get; set; }

  User m_User { get; set; }

  SourceCode.Workflow.Runtime.IK2Connection m_Connection { get; set; }

  void Send(SourceCode.Workflow.Runtime.ArchiveX ar);

  void SendError(string err);
}

/// <summary>
/// Values are contiguous from 0 to 61 and each is set explicitly, so a member's number stays fixed
/// if members are reordered.
/// </summary>
public enum LogType
{
  ProcInstCreate_NoProcSetID = 0,
  ProcInstSave = 1,
  ProcInstStatusSave = 2,
  ProcInstRemove = 3,
  ActInstCreate = 4,
  ActInstSave = 5,
  ActInstDestCreate = 6,
  ActInstDestSave = 7,
  EventInstCreate = 8,
  EventInstSave = 9,
  EscInstCreate = 10,
  LineInstCreate = 11,
  LineInstSave = 12,
  PIDCreate = 13,
  PIDSave = 14,
  PIDAudit = 15,
  PIXCreate = 16,
  PIXSave = 17,
  PIXAudit = 18,
  AIDDCreate = 19,
  AIDDSave = 20,
  AIDDAudit = 21,
  AIDXCreate = 22,
  AIDXSave = 23,
  AIDXAudit = 24,
  ProcAudit = 25,
  ActAudit = 26,
  IPCCreate = 27,
  IPCSave = 28,
  ParticipateRTM = 29,
  RemoveLogBatch = 30,
  ProcEscInstCreate = 31,
  AIDCreate = 32,
  AIDSave = 33,
  AIDAudit = 34,
  AIXCreate = 35,
  AIXSave = 36,
  AIXAudit = 37,
  ActInstSlotCreateRTM = 38,
  ActInstSlotSaveRTM = 39,
  AISDCreate = 40,
  AISDSave = 41,
  AISDAudit = 42,
  AISXCreate = 43,
  AISXSave = 44,
  AISXAudit = 45,
  EventEscInstCreate = 46,
  ActInstSlotCreate = 47,
  ActInstSlotSave = 48,
  WorklistAdd = 49,
  WorklistSave = 50,
  WorklistItemRemove = 51,
  WorklistRemove = 52,
  WorklistExpire = 53,
  WorklistExpireAll = 54,
  ProcInstRevision = 55,
  ProcRemoveByName = 56,
  ProcInstCommentCreate = 57,
  ProcInstAttachmentCreate = 58,
  ProcRemove = 59,
  ProcInstCreate = 60,
  ProcInstancesDelete = 61,
}

/// <summary>
/// TempLogger.OnMessage matches this signature and is subscribed to K2Server.OnMessage.
/// </summary>
public delegate void MessageDelegate(string Location, string Message);

/// <summary>
/// Explicit values starting at 0 make Available the default for an uninitialised field of this
/// type.
/// </summary>
internal enum WorklistStatus
{
  Available = 0,
  Open = 1,
  Allocated = 2,
  Sleep = 3,
  Completed = 4,
  Expired = 5,
}
