/*
 * Wraps one client session with a workflow server and offers calls for process instances,
 * worklists, worklist items, views, comments, attachments, user status, worklist sharing and work
 * types. Nearly every call follows the same pattern: build an ArchiveX request (protocol version,
 * function name string, arguments), call Update, send it through the shared InternalConnection
 * with CallFunction, read the response fields in the order the server wrote them, and dispose both
 * archives in a finally block. Open must run first, because it connects, authenticates and loads
 * m_User, which many calls read. Impersonation, RevertUser and the security-label lookups replace
 * m_User with the user the server sends back. Close and Dispose both end the session by closing
 * the communication object held by the internal connection.
 */
using System;
using SourceCode.Workflow.Runtime;
using System.IO;
using System.Collections.Generic;

namespace SourceCode.Workflow.Client
{
    public partial class Connection : IDisposable
    {
        /// <summary>
        /// The single channel to the server. It is handed to every User, ProcessInstance, Worklist,
        /// WorklistItem, ServerItem, WorkflowComment and WorkflowAttachment this class creates, so
        /// they all share one session. Its m_Com is what Close and Dispose shut down.
        /// </summary>
        internal InternalConnection m_InternalConnection;
        /// <summary>
        /// Null until one of the Open overloads succeeds in building it. Open, RevertUser,
        /// ImpersonateUserInternal and the two security-label lookups replace it. Methods that read
        /// m_User.FQN or m_User.Name before Open will throw a NullReferenceException.
        /// </summary>
        internal User m_User;
        /// <summary>
        /// The Open(string) overloads write into this instance. Open(ConnectionSetup) replaces it
        /// with the caller's object, so later changes the caller makes to that object are visible
        /// here.
        /// </summary>
        internal ConnectionSetup m_Setup;
        /// <summary>
        /// Set by either dispose path. DisposeConnection checks it so a second Dispose does not
        /// close the channel again.
        /// </summary>
        private bool m_Disposed;

        /// <summary>
        /// Wraps an internal connection created elsewhere instead of making a new one. Nothing is
        /// opened here; Open still has to be called before the session can be used.
        /// </summary>
        internal Connection(InternalConnection internalConnection)
        {
            m_InternalConnection = internalConnection;
            m_User = null;
            m_Setup = new ConnectionSetup();
            m_Disposed = false;
        }

        /// <summary>
        /// Creates its own InternalConnection and a default setup. The object cannot be used for
        /// server calls until Open connects and authenticates.
        /// </summary>
        public Connection()
        {
            m_InternalConnection = new InternalConnection();
            m_User = null;
            m_Setup = new ConnectionSetup();
            m_Disposed = false;
        }

        /// <summary>
        /// Standard dispose pattern: true comes from the public Dispose and takes the guarded path;
        /// false takes the unguarded close path.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if(disposing)DisposeConnection();
            else FinalizeConnection();
        }

        /// <summary>
        /// Sets the flag without checking it first, so this path closes the channel every time it
        /// runs. A null m_Com, meaning no connection was made, is skipped.
        /// </summary>
        private void FinalizeConnection()
        {
            m_Disposed=true;
            IClientCommunication com=m_InternalConnection.m_Com;
            if(com!=null)com.Close();
        }

        /// <summary>
        /// The flag check makes repeated Dispose calls harmless: only the first one reaches Close.
        /// </summary>
        private void DisposeConnection()
        {
            if(!m_Disposed)
            {
                m_Disposed=true;
                IClientCommunication com=m_InternalConnection.m_Com;
                if(com!=null)com.Close();
            }
        }

        /// <summary>
        /// Stores the connection string in the current setup, then takes the same connect and
        /// authenticate path as Open(Server).
        /// </summary>
        public void Open(string Server,string ConStr)
        {
            m_Setup.ConnectionString=ConStr;
            Open(Server);
        }

        /// <summary>
        /// Steps run in this order: record the host in the setup parameters, connect, authenticate,
        /// load the user from the authentication response, then run the Kerberos check. Connect
        /// must come before Authenticate, and m_User is built from that response. Calling this on
        /// an already-open connection replaces the host and the user.
        /// </summary>
        public void Open(string Server)
        {
            m_Setup.ConnectionParameters[ConnectionSetup.ParamKeys.Host]=Server;
            m_InternalConnection.Connect(m_Setup.ConnectionParameters);
            m_User=new User(m_InternalConnection);
            m_User.Load(m_InternalConnection.Authenticate());
            DoKerberosCheck();
        }

        /// <summary>
        /// Same sequence as Open(Server), except the caller's setup replaces m_Setup completely, so
        /// its Host parameter is used as given.
        /// </summary>
        public void Open(ConnectionSetup Setup)
        {
            m_Setup=Setup;
            m_InternalConnection.Connect(Setup.ConnectionParameters);
            // Declared outside the try so the finally block can dispose the authentication
            // response even when User.Load or DoKerberosCheck throws.
            ArchiveX response=null;
            try
            {
                response=m_InternalConnection.Authenticate();
                User user=new User(m_InternalConnection);
                // m_User is assigned before Load runs. If Load throws, the connection keeps this
                // new, partly loaded user.
                m_User=user;
                user.Load(response);
                DoKerberosCheck();
            }
            finally{if(response!=null)((IDisposable)response).Dispose();}
        }

        /// <summary>
        /// Closes the channel but leaves m_Disposed unset, so a later Dispose still reaches Close a
        /// second time.
        /// </summary>
        public void Close()
        {
            IClientCommunication com=m_InternalConnection.m_Com;
            if(com!=null)com.Close();
        }

        /// <summary>
        /// Asks the server to create an instance of the named process and returns it loaded from
        /// the response. It does not start the instance; StartProcessInstance does that. Request
        /// layout: version, "CreateProcessInstance", name, Int32 version, layer string. The shorter
        /// overloads send 0 for the version and null for the layer.
        /// </summary>
        public ProcessInstance CreateProcessInstance(string ProcName,int Version,string Layer)
        {
            ArchiveX request=null;
            ArchiveX response=null;
            ProcessInstance procInst;
            try
            {
                request=new ArchiveX();
                request.AddVersion(m_InternalConnection.Version);
                request.AddString("CreateProcessInstance");
                request.AddString(ProcName);
                request.AddInt32(Version);
                request.AddString(Layer);
                // In every request here, Update follows the last Add and precedes CallFunction.
                request.Update();
                response=m_InternalConnection.CallFunction(request);
                // The new instance gets the shared internal connection, so later calls made
                // through it use this session.
                procInst=new ProcessInstance(m_InternalConnection);
                procInst.LoadServer(response);
            }
            finally
            {
                if(request!=null)((IDisposable)request).Dispose();
                if(response!=null)((IDisposable)response).Dispose();
            }
            return procInst;
        }

        public ProcessInstance CreateProcessInstance(string ProcName,string Layer)
        {
            // Version 0 is the default the shorter overloads pass for the version argument.
            return CreateProcessInstance(ProcName,0,Layer);
        }

        public ProcessInstance CreateProcessInstance(string ProcName,int Version)
        {
            return CreateProcessInstance(ProcName,Version,null);
        }

        public ProcessInstance CreateProcessInstance(string ProcName)
        {
            return CreateProcessInstance(ProcName,0,null);
        }

        /// <summary>
        /// The request carries the Sync flag ahead of the instance data that SaveClient writes. The
        /// response is read in a fixed order: Int32 ID, start date, one status byte, GUID. Changing
        /// that order would misread every field after the change.
        /// </summary>
        public void StartProcessInstance(ProcessInstance ProcInst,bool Sync)
        {
            ArchiveX request=null;
            ArchiveX response=null;
            try
            {
                request=new ArchiveX();
                request.AddVersion(m_InternalConnection.Version);
                request.AddString("StartProcessInstance");
                request.AddBool(Sync);
                ProcInst.SaveClient(request);
                request.Update();
                response=m_InternalConnection.CallFunction(request);
                ProcInst.m_ID=response.GetInt32();
                ProcInst.m_StartDate=response.GetDateTime();
                // The byte is cast straight to the enum. A value with no matching member still
                // produces an enum value.
                ProcInst.m_Status=(ProcessInstance.Status)response.GetByte();
                ProcInst.m_Guid=response.GetGuid();
                // The pending comment and attachment lists are cleared only after the server
                // replied. If CallFunction throws, they stay queued on the instance.
                ProcInst.m_NewComments.Clear();
                ProcInst.m_NewAttachments.Clear();
            }
            finally{if(request!=null)((IDisposable)request).Dispose();if(response!=null)((IDisposable)response).Dispose();}
        }

        public void StartProcessInstance(ProcessInstance ProcInst)
        {
            // The single-argument form always sends Sync as false.
            StartProcessInstance(ProcInst,false);
        }

        /// <summary>
        /// Loads an existing instance by its numeric ID, using the same LoadServer path that
        /// CreateProcessInstance uses.
        /// </summary>
        public ProcessInstance OpenProcessInstance(int ID)
        {
            ArchiveX request=null;
            ArchiveX response=null;
            ProcessInstance procInst;
            try
            {
                request=new ArchiveX();
                request.AddVersion(m_InternalConnection.Version);
                request.AddString("OpenProcessInstance");
                request.AddInt32(ID);
                request.Update();
                response=m_InternalConnection.CallFunction(request);
                procInst=new ProcessInstance(m_InternalConnection);
                procInst.LoadServer(response);
            }
            finally{if(request!=null)((IDisposable)request).Dispose();if(response!=null)((IDisposable)response).Dispose();}
            return procInst;
        }

        public Worklist OpenWorklist(WorklistCriteria Criteria)
        {
            // Platform and managed user are copied from the criteria object, and the criteria are
            // passed again to Open, so the worklist is filtered by them.
            Worklist worklist=new Worklist(m_InternalConnection,Criteria.m_Platform,Criteria.m_ManagedUser);
            worklist.Open(Criteria);
            return worklist;
        }

        public Worklist OpenWorklist(string Platform,string ManagedUser)
        {
            Worklist worklist=new Worklist(m_InternalConnection,Platform,ManagedUser);
            worklist.Open();
            return worklist;
        }

        public Worklist OpenWorklist(string Platform)
        {
            // A null managed user means the worklist belongs to the connection's own user.
            Worklist worklist=new Worklist(m_InternalConnection,Platform,null);
            worklist.Open();
            return worklist;
        }

        public Worklist OpenWorklist()
        {
            // The parameterless form passes an empty platform string and a null managed user.
            Worklist worklist=new Worklist(m_InternalConnection,string.Empty,null);
            worklist.Open();
            return worklist;
        }

        /// <summary>
        /// The six-argument form is the only one that sends a SharedUser field, and the request is
        /// tagged with at most version 12.
        /// </summary>
        public WorklistItem OpenWorklistItem(string SerialNumber,string Platform,bool Alloc,
                                             bool IgnoreStatus,string ManagedUser,string SharedUser)
        {
            ArchiveX request=null;
            ArchiveX response=null;
            WorklistItem item;
            try
            {
                request=new ArchiveX();
                // The connection's version is capped for this message. A connection at 14 sends
                // 12; one at 9 sends 9. The cast back to sbyte is safe because the result never
                // exceeds 12.
                sbyte version=(sbyte)Math.Min((int)m_InternalConnection.Version,12);
                request.AddVersion(version);
                request.AddString("OpenWorklistItem");
                request.AddString(SerialNumber);
                request.AddString(Platform);
                request.AddBool(Alloc);
                request.AddBool(IgnoreStatus);
                request.AddString(ManagedUser);
                request.AddString(SharedUser);
                request.Update();
                response=m_InternalConnection.CallFunction(request);
                // The item is given the managed user but not the shared user, so SharedUser only
                // affects this one request.
                item=new WorklistItem(m_InternalConnection,ManagedUser);
                item.LoadServer(response);
            }
            finally{if(request!=null)((IDisposable)request).Dispose();if(response!= null)((IDisposable)response).Dispose();}
            return item;
        }

        /// <summary>
        /// Five-argument form: no SharedUser field, and the version is capped at 11, so a
        /// connection at 12 or higher sends 11. All the shorter OpenWorklistItem and
        /// OpenManagedWorklistItem overloads end up here.
        /// </summary>
        public WorklistItem OpenWorklistItem(string SerialNumber,string Platform,bool Alloc,bool IgnoreStatus,
                                             string ManagedUser)
        {
            ArchiveX request=null;
            ArchiveX response=null;
            WorklistItem item;
            try
            {
                request=new ArchiveX();
                sbyte version=(sbyte)Math.Min((int)m_InternalConnection.Version,11);
                request.AddVersion(version);
                request.AddString("OpenWorklistItem");
                request.AddString(SerialNumber);
                request.AddString(Platform);
                request.AddBool(Alloc);
                request.AddBool(IgnoreStatus);
                request.AddString(ManagedUser);
                request.Update();
                response=m_InternalConnection.CallFunction(request);
                item=new WorklistItem(m_InternalConnection,ManagedUser);
                item.LoadServer(response);
            }
            finally{if(request!=null)((IDisposable)request).Dispose();if(response!=null)((IDisposable)response).Dispose();}
            return item;
        }

        public WorklistItem OpenWorklistItem(string SerialNumber,string Platform,bool Alloc,bool IgnoreStatus)
        {
            // Defaults used by the shorter overloads: empty managed user string, IgnoreStatus
            // false, Alloc true, platform empty.
            return OpenWorklistItem(SerialNumber,Platform,Alloc,IgnoreStatus,string.Empty);
        }


        public WorklistItem OpenWorklistItem(string SerialNumber,string Platform,bool Alloc)
        {
            // Alloc as given, IgnoreStatus false, managed user empty.
            return OpenWorklistItem(SerialNumber,Platform,Alloc,false,string.Empty);
        }


        public WorklistItem OpenWorklistItem(string SerialNumber,string Platform)
        {
            // Alloc true and IgnoreStatus false, with the caller's platform.
            return OpenWorklistItem(SerialNumber,Platform,true,false,string.Empty);
        }


        public WorklistItem OpenWorklistItem(string SerialNumber)
        {
            // Serial number only: empty platform, Alloc true, IgnoreStatus false, no managed user.
            return OpenWorklistItem(SerialNumber,string.Empty,true,false,string.Empty);
        }

        /// <summary>
        /// The managed user comes first here but last in OpenWorklistItem, so the arguments are
        /// reordered when passed on. These overloads stay on the version-11 path.
        /// </summary>
        public WorklistItem OpenManagedWorklistItem(string ManagedUser,string SerialNumber,
                                                    string Platform,bool Alloc,bool IgnoreStatus)
        {
            return OpenWorklistItem(SerialNumber,Platform,Alloc,IgnoreStatus,ManagedUser);
        }

        public WorklistItem OpenManagedWorklistItem(string ManagedUser,string SerialNumber,
                                                    string Platform,bool Alloc)
        {
            // IgnoreStatus defaults to false.
            return OpenWorklistItem(SerialNumber,Platform,Alloc,false,ManagedUser);
        }

        public WorklistItem OpenManagedWorklistItem(string ManagedUser,string SerialNumber,string Platform)
        {
            // Alloc defaults to true and IgnoreStatus to false.
            return OpenWorklistItem(SerialNumber,Platform,true,false,ManagedUser);
        }

        public WorklistItem OpenManagedWorklistItem(string ManagedUser,string SerialNumber)
        {
            // Empty platform, Alloc true, IgnoreStatus false.
            return OpenWorklistItem(SerialNumber,string.Empty,true,false,ManagedUser);
        }

        /// <summary>
        /// Every OpenSharedWorklistItem overload goes to the six-argument form, so these requests
        /// carry SharedUser and use the version-12 cap.
        /// </summary>
        public WorklistItem OpenSharedWorklistItem(string SharedUser,string ManagedUser,string SerialNumber,
                                                   string Platform,bool Alloc,bool IgnoreStatus)
        {
            return OpenWorklistItem(SerialNumber,Platform,Alloc,IgnoreStatus,ManagedUser,SharedUser);
        }

        public WorklistItem OpenSharedWorklistItem(string SharedUser,string ManagedUser,string SerialNumber,
                                                   string Platform,bool Alloc)
        {
            // IgnoreStatus defaults to false.
            return OpenWorklistItem(SerialNumber,Platform,Alloc,false,ManagedUser,SharedUser);
        }

        public WorklistItem OpenSharedWorklistItem(string SharedUser,string ManagedUser,string SerialNumber,
                                                   string Platform)
        {
            // Alloc defaults to true and IgnoreStatus to false.
            return OpenWorklistItem(SerialNumber,Platform,true,false,ManagedUser,SharedUser);
        }

        public WorklistItem OpenSharedWorklistItem(string SharedUser,string ManagedUser,string SerialNumber)
        {
            // Empty platform, Alloc true, IgnoreStatus false.
            return OpenWorklistItem(SerialNumber,string.Empty,true,false,ManagedUser,SharedUser);
        }


        /// <summary>
        /// Sends the XML string in one request. The value CallFunction returns is not read here, so
        /// callers learn of failure only through an exception from CallFunction.
        /// </summary>
        public void Export(string Xml)
        {
            ArchiveX request=null;
            try
            {
                request=new ArchiveX();
                request.AddVersion(m_InternalConnection.Version);
                request.AddString("Export");
                request.AddString(Xml);
                request.Update();
                m_InternalConnection.CallFunction(request);
            }
            finally{if(request!=null)((IDisposable)request).Dispose();}
        }

        /// <summary>
        /// Opens an item by serial number as a ServerItem rather than a WorklistItem; the request
        /// carries only the serial number, and the item is loaded with LoadServer.
        /// </summary>
        public ServerItem OpenServerItem(string SerialNumber)
        {
            ArchiveX request=null;
            ArchiveX response=null;
            ServerItem item;
            try
            {
                request=new ArchiveX();
                request.AddVersion(m_InternalConnection.Version);
                request.AddString("OpenServerItem");
                request.AddString(SerialNumber);
                request.Update();
                response=m_InternalConnection.CallFunction(request);
                item=new ServerItem(m_InternalConnection);
                item.LoadServer(response);
            }
            finally{if(request!=null)((IDisposable)request).Dispose();if(response!=null)((IDisposable)response).Dispose();}
            return item;
        }

        /// <summary>
        /// Returns the server-produced view of an instance as one string, the first field of the
        /// response.
        /// </summary>
        public string ViewProcessInstance(int procInstId,ViewData viewData)
        {
            ArchiveX request=null;
            ArchiveX response=null;
            string view;
            try
            {
                // A null argument becomes a default ViewData, so Save always writes its fields and
                // the request layout is the same for both overloads.
                if(viewData==null)viewData=new ViewData();
                request=new ArchiveX();
                request.AddVersion(m_InternalConnection.Version);
                request.AddString("ViewProcessInstance");
                request.AddInt32(procInstId);
                viewData.Save(request);
                request.Update();
                response=m_InternalConnection.CallFunction(request);
                view=response.GetString();
            }
            finally{if(request!=null)((IDisposable)request).Dispose();if(response!=null)((IDisposable)response).Dispose();}
            return view;
        }

        public string ViewProcessInstance(int procInstId)
        {
            return ViewProcessInstance(procInstId,null);
        }

        /// <summary>
        /// Same layout as ViewProcessInstance but with a process definition ID and a different
        /// function name.
        /// </summary>
        public string ViewProcessDefinition(int procId,ViewData viewData)
        {
            ArchiveX request=null;
            ArchiveX response=null;
            string view;
            try
            {
                // Replaced for the same reason as in ViewProcessInstance, so the one-argument
                // overload can pass null.
                if(viewData==null)viewData=new ViewData();
                request=new ArchiveX();
                request.AddVersion(m_InternalConnection.Version);
                request.AddString("ViewProcessDefinition");
                request.AddInt32(procId);
                viewData.Save(request);
                request.Update();
                response=m_InternalConnection.CallFunction(request);
                view=response.GetString();
            }
            finally{if(request!=null)((IDisposable)request).Dispose();if(response!=null)((IDisposable)response).Dispose();}
            return view;
        }

        public string ViewProcessDefinition(int procId)
        {
            return ViewProcessDefinition(procId,null);
        }

        public ViewList GetProcessInstanceViews(int procInstId)
        {
            ArchiveX request=null;
            ArchiveX response=null;
            // Created before the try, so the list ViewList.Load fills is the one returned.
            ViewList views=new ViewList();
            try
            {
                request=new ArchiveX();
                request.AddVersion(m_InternalConnection.Version);
                request.AddString("GetProcessInstanceViews");
                request.AddInt32(procInstId);
                request.Update();
                response=m_InternalConnection.CallFunction(request);
                views.Load(response);
            }
            finally{if(request!=null)((IDisposable)request).Dispose();if(response!=null)((IDisposable)response).Dispose();}
            return views;
        }

        /// <summary>
        /// Same as GetProcessInstanceViews but keyed by process definition ID.
        /// </summary>
        public ViewList GetProcessDefinitionViews(int procId)
        {
            ArchiveX request=null;
            ArchiveX response=null;
            ViewList views=new ViewList();
            try
            {
                request=new ArchiveX();
                request.AddVersion(m_InternalConnection.Version);
                request.AddString("GetProcessDefinitionViews");
                request.AddInt32(procId);
                request.Update();
                response=m_InternalConnection.CallFunction(request);
                views.Load(response);
            }
            finally{if(request!=null)((IDisposable)request).Dispose();if(response!=null)((IDisposable)response).Dispose();}
            return views;
        }

        /// <summary>
        /// Returns null when the server's leading flag is false, for example when no process
        /// matches the name and required rights. Only when it is true does Process read its fields
        /// from the response.
        /// </summary>
        public Process GetProcess(string name,ProcRights requiredRights)
        {
            ArchiveX request=null;
            ArchiveX response=null;
            Process process=null;
            try
            {
                request=new ArchiveX();
                request.AddVersion(m_InternalConnection.Version);
                request.AddString("GetProcess");
                request.AddString(name);
                // The rights value is narrowed to Int16 on the wire; GetProcesses sends it the
                // same way.
                request.AddInt16((short)requiredRights);
                request.Update();
                response=m_InternalConnection.CallFunction(request);
                bool found=response.GetBool();
                if(found)process=new Process(response);
            }
            finally{if(request!=null)((IDisposable)request).Dispose();if(response!=null)((IDisposable)response).Dispose();}
            return process;
        }

        /// <summary>
        /// The response is a count followed by that many process records. Each Process constructor
        /// reads its own fields from the shared response in sequence, so the records must be read
        /// strictly in order. A count of 0 or less returns an empty list.
        /// </summary>
        public IEnumerable<Process> GetProcesses(ProcRights Rights)
        {
            ArchiveX request=null;
            ArchiveX response=null;
            List<Process> processes=new List<Process>();
            try
            {
                request=new ArchiveX();
                request.AddVersion(m_InternalConnection.Version);
                request.AddString("GetProcesses");
                request.AddInt16((short)Rights);
                request.Update();
                response=m_InternalConnection.CallFunction(request);
                int count=response.GetInt32();
                for(int i=0;i<count;i++)
                {
                    processes.Add(new Process(response));
                }
            }
            finally
            {
                if(request!=null)((IDisposable)request).Dispose();
                if(response!=null)((IDisposable)response).Dispose();
            }
            return processes;
        }

        /// <summary>
        /// Null before Open. It may return a different User object after impersonation, RevertUser
        /// or a security-label lookup.
        /// </summary>
        public User User{get{return m_User;}}

        /// <summary>
        /// Sends a request only when the name differs from the current user's name, ignoring case.
        /// Asking to impersonate yourself returns false without calling the server. The request is
        /// marked as user-requested and not pre-authenticated.
        /// </summary>
        public bool ImpersonateUser(string userName)
        {
            if(!userName.Equals(m_User.Name,StringComparison.OrdinalIgnoreCase))
                return ImpersonateUserInternal(userName,ImpersonationType.UserRequested,false);

            return false;
        }

        /// <summary>
        /// The response holds the restored user's data first and the success flag after it. m_User
        /// is replaced even when the flag is false.
        /// </summary>
        public bool RevertUser()
        {
            ArchiveX request=null;
            ArchiveX response=null;
            bool reverted;
            try
            {
                request=new ArchiveX();
                request.AddVersion(m_InternalConnection.Version);
                request.AddString("RevertUser");
                request.Update();
                response=m_InternalConnection.CallFunction(request);
                User user=new User(m_InternalConnection);
                m_User=user;
                user.Load(response);
                reverted=response.GetBool();
            }
            finally{if(request!=null)((IDisposable)request).Dispose();if(response!=null)((IDisposable)response).Dispose();}
            return reverted;
        }

        /// <summary>
        /// A process instance ID of 0 is rejected before any request is sent. An activity
        /// destination ID of 0 is what the shorter overload passes when no destination is given.
        /// </summary>
        public IEnumerable<IWorkflowComment> GetComments(int procInstId,int actInstDestId)
        {
            // The message text comes from Global.m_RM and is formatted with the rejected ID, which
            // is always 0 here.
            if(procInstId==0)throw new Exception(string.Format(Global.m_RM.GetString("InvalidProcInstId"),0));
            return new WorkflowComment(m_InternalConnection).GetComments(procInstId,actInstDestId);
        }

        public IEnumerable<IWorkflowComment> GetComments(int procInstId)
        {
            return GetComments(procInstId,0);
        }

        /// <summary>
        /// The comments of the worklist item's activity, as GetAttachments(serialNo,...) finds its
        /// attachments.
        /// </summary>
        public IEnumerable<IWorkflowComment> GetComments(string serialNo)
        {
            // Looks up the worklist item only to get its process instance and activity destination
            // IDs. Alloc is false here, unlike the public OpenWorklistItem(serialNo) shortcut,
            // which passes true.
            WorklistItem item=OpenWorklistItem(serialNo,string.Empty,false,false,string.Empty);
            return GetComments(item.m_ProcInst.m_ID,item.m_ActInstDest.m_ID);
        }

        /// <summary>
        /// Rejects a process instance ID of 0, like GetComments. includeFile is passed through to
        /// WorkflowAttachment.
        /// </summary>
        public IEnumerable<IWorkflowAttachment> GetAttachments(int procInstId,int actInstDestId,
                                                               bool includeFile)
        {
            if(procInstId==0)throw new Exception(string.Format(Global.m_RM.GetString("InvalidProcInstId"),0));
            return new WorkflowAttachment(m_InternalConnection).GetAttachments(procInstId,actInstDestId,
                                                                                includeFile);
        }

        /// <summary>
        /// The serial-number overloads go straight to WorkflowAttachment, without opening a
        /// worklist item and without the ID-zero check.
        /// </summary>
        public IEnumerable<IWorkflowAttachment> GetAttachments(string serialNo,bool includeFile)
        {
            return new WorkflowAttachment(m_InternalConnection).GetAttachments(serialNo,includeFile);
        }

        public IEnumerable<IWorkflowAttachment> GetAttachments(int procInstId,bool includeFile)
        {
            // Destination 0 is used as it is in the GetComments overloads.
            return GetAttachments(procInstId,0,includeFile);
        }

        public IEnumerable<IWorkflowAttachment> GetAttachments(int procInstId,int actInstDestId)
        {
            return GetAttachments(procInstId,actInstDestId,false);
        }

        public IEnumerable<IWorkflowAttachment> GetAttachments(string serialNo)
        {
            // Defaults includeFile to false.
            return new WorkflowAttachment(m_InternalConnection).GetAttachments(serialNo,false);
        }

        public IEnumerable<IWorkflowAttachment> GetAttachments(int procInstId)
        {
            return GetAttachments(procInstId,0,false);
        }

        /// <summary>
        /// Each call creates a fresh WorkflowComment bound to the shared connection; the returned
        /// object comes from that helper.
        /// </summary>
        public IWorkflowComment AddComment(string serialNo,string message)
        {
            return new WorkflowComment(m_InternalConnection).AddComment(serialNo,message);
        }

        public IWorkflowComment AddComment(int procInstId,int actInstDestId,string message)
        {
            return new WorkflowComment(m_InternalConnection).AddComment(procInstId,actInstDestId,message);
        }

        public IWorkflowComment AddComment(int procInstId,string message)
        {
            // The overload without a destination sends 0 for the activity destination.
            return new WorkflowComment(m_InternalConnection).AddComment(procInstId,0,message);
        }

        /// <summary>
        /// Goes through a worklist item opened with Alloc false, so the attachment is added by that
        /// item rather than through WorkflowAttachment directly.
        /// </summary>
        public IWorkflowAttachment AddAttachment(string serialNo,string fileName,Stream content)
        {
            string platform=string.Empty;
            return OpenWorklistItem(serialNo,platform,false,false,string.Empty).AddAttachment(fileName,content);
        }

        public IWorkflowAttachment AddAttachment(int procInstId,int actInstDestId,string fileName,Stream content)
        {
            // Both ID-based overloads build a fresh WorkflowAttachment helper; the shorter one
            // sends destination 0.
            return new WorkflowAttachment(m_InternalConnection).AddAttachment(procInstId,actInstDestId,fileName,content);
        }

        public IWorkflowAttachment AddAttachment(int procInstId,string fileName,Stream content)
        {
            return new WorkflowAttachment(m_InternalConnection).AddAttachment(procInstId,0,fileName,content);
        }

        public IWorkflowAttachment UploadAttachmentContent(int id,Stream content)
        {
            // The helper is constructed with the existing attachment ID, so only the content is
            // sent, for that attachment.
            return new WorkflowAttachment(m_InternalConnection,id).UploadContent(content);
        }

        public IWorkflowAttachment GetAttachment(int id,bool includeFile)
        {
            // includeFile is passed through; the single-argument overload sends false.
            return new WorkflowAttachment(m_InternalConnection).GetAttachment(id,includeFile);
        }

        public IWorkflowAttachment GetAttachment(int id)
        {
            return new WorkflowAttachment(m_InternalConnection).GetAttachment(id,false);
        }

        /// <summary>
        /// The response starts with a flag. When it is true, a string follows that is parsed as an
        /// integer and cast to UserStatuses, so a reply of "2" gives (UserStatuses)2. When it is
        /// false the result is UserStatuses.None. A string that is not numeric makes int.Parse
        /// throw FormatException.
        /// </summary>
        public UserStatuses GetUserStatus(string UserName)
        {
            ArchiveX request=null;
            ArchiveX response=null;
            UserStatuses status;
            try
            {
                request=new ArchiveX();
                request.AddVersion(m_InternalConnection.Version);
                request.AddString("GetUserStatus");
                request.AddString(UserName);
                request.Update();
                response=m_InternalConnection.CallFunction(request);
                if(response.GetBool())status=(UserStatuses)int.Parse(response.GetString());
                else status=UserStatuses.None;
            }
            finally{if(request!=null)((IDisposable)request).Dispose();if(response!=null)((IDisposable)response).Dispose();}
            return status;
        }

        /// <summary>
        /// Same exchange as GetUserStatus(string), using the connection user's fully qualified
        /// name.
        /// </summary>
        public UserStatuses GetUserStatus()
        {
            ArchiveX request=null;
            ArchiveX response=null;
            UserStatuses status;
            try
            {
                request=new ArchiveX();
                request.AddVersion(m_InternalConnection.Version);
                request.AddString("GetUserStatus");
                request.AddString(m_User.FQN);
                request.Update();
                response=m_InternalConnection.CallFunction(request);
                if(response.GetBool())status=(UserStatuses)int.Parse(response.GetString());
                else status=UserStatuses.None;
            }
            finally{if(request!=null)((IDisposable)request).Dispose();if(response!=null)((IDisposable)response).Dispose();}
            return status;
        }

        /// <summary>
        /// The manager check runs locally against m_User.ManagedUsers before any request. The
        /// status is narrowed to Int16. No response is read, so failure shows up only as an
        /// exception.
        /// </summary>
        public void SetUserStatus(string ManagedUserName,UserStatuses status)
        {
            if(!IsUserManager(ManagedUserName))throw new Exception(
                "The User does not appear to be managed by the Connection user.");
            ArchiveX request=null;
            try
            {
                request=new ArchiveX();
                request.AddVersion(m_InternalConnection.Version);
                request.AddString("SetUserStatus");
                request.AddString(ManagedUserName);
                request.AddInt16((short)status);
                request.Update();
                m_InternalConnection.CallFunction(request);
            }
            finally{if(request!=null)((IDisposable)request).Dispose();}
        }

        /// <summary>
        /// Same as the managed-user overload but for the connection's own user, with no manager
        /// check.
        /// </summary>
        public void SetUserStatus(UserStatuses status)
        {
            ArchiveX request=null;
            try
            {
                request=new ArchiveX();
                request.AddVersion(m_InternalConnection.Version);
                request.AddString("SetUserStatus");
                request.AddString(m_User.FQN);
                request.AddInt16((short)status);
                request.Update();
                m_InternalConnection.CallFunction(request);
            }
            finally{if(request!=null)((IDisposable)request).Dispose();}
        }

        /// <summary>
        /// Requests the work types for the connection user and loads them into a new WorkTypes
        /// object from the response.
        /// </summary>
        public WorkTypes GetWorkTypes()
        {
            ArchiveX request=null;
            ArchiveX response=null;
            WorkTypes workTypes;
            try
            {
                request=new ArchiveX();
                request.AddVersion(m_InternalConnection.Version);
                request.AddString("GetWorkTypes");
                request.AddString(m_User.FQN);
                request.Update();
                response=m_InternalConnection.CallFunction(request);
                workTypes=new WorkTypes();
                workTypes.Load(response);
            }
            finally{if(request!=null)((IDisposable)request).Dispose();if(response!=null)((IDisposable)response).Dispose();}
            return workTypes;
        }

        /// <summary>
        /// Sends "UnShare" with only the user name. UnShare(WorklistShare) sends the same function
        /// name followed by a share ID.
        /// </summary>
        public void UnShareAll()
        {
            ArchiveX request=null;
            try
            {
                request=new ArchiveX();
                request.AddVersion(m_InternalConnection.Version);
                request.AddString("UnShare");
                request.AddString(m_User.FQN);
                request.Update();
                m_InternalConnection.CallFunction(request);
            }
            finally{if(request!=null)((IDisposable)request).Dispose();}
        }

        /// <summary>
        /// Checks locally that the connection user manages the named user. It returns null when the
        /// server's leading flag is false; otherwise WorklistShares loads the rest of the response.
        /// </summary>
        public WorklistShares GetCurrentSharingSettings(string ManagedUserName,ShareType shareType)
        {
            if(!IsUserManager(ManagedUserName))throw new Exception(
                "The User does not appear to be managed by the Connection user.");
            ArchiveX request=null;
            ArchiveX response=null;
            WorklistShares shares;
            try
            {
                request=new ArchiveX();
                request.AddVersion(m_InternalConnection.Version);
                request.AddString("GetCurrentSharingSettings");
                request.AddString(ManagedUserName);
                // The share type goes out as Int32 here, while statuses and rights elsewhere are
                // sent as Int16.
                request.AddInt32((int)shareType);
                request.Update();
                response=m_InternalConnection.CallFunction(request);
                shares=null;
                if(response.GetBool()){shares=new WorklistShares();shares.Load(response);}
            }
            finally{if(request!=null)((IDisposable)request).Dispose();if(response!=null)((IDisposable)response).Dispose();}
            return shares;
        }

        /// <summary>
        /// The connection user's own settings; same response handling, without the manager check.
        /// </summary>
        public WorklistShares GetCurrentSharingSettings(ShareType shareType)
        {
            ArchiveX request=null;
            ArchiveX response=null;
            WorklistShares shares;
            try
            {
                request=new ArchiveX();
                request.AddVersion(m_InternalConnection.Version);
                request.AddString("GetCurrentSharingSettings");
                request.AddString(m_User.FQN);
                request.AddInt32((int)shareType);
                request.Update();
                response=m_InternalConnection.CallFunction(request);
                shares=null;
                if(response.GetBool()){shares=new WorklistShares();shares.Load(response);}
            }
            finally{if(request!=null)((IDisposable)request).Dispose();if(response!=null)((IDisposable)response).Dispose();}
            return shares;
        }

        /// <summary>
        /// Sends the share's ID, narrowed to Int32, and returns the server's flag.
        /// </summary>
        public bool UnShare(WorklistShare worklistShare)
        {
            ArchiveX request=null;
            ArchiveX response=null;
            bool unshared;
            try
            {
                request=new ArchiveX();
                request.AddVersion(m_InternalConnection.Version);
                request.AddString("UnShare");
                request.AddString(m_User.FQN);
                request.AddInt32((int)worklistShare.m_ID);
                request.Update();
                response=m_InternalConnection.CallFunction(request);
                unshared=response.GetBool();
            }
            finally{if(request!=null)((IDisposable)request).Dispose();if(response!=null)((IDisposable)response).Dispose();}
            return unshared;
        }

        /// <summary>
        /// Overwrites the caller's worklistShare.m_UserName with the managed user before saving, so
        /// the object stays changed after the call. On success the same object is reloaded from the
        /// response.
        /// </summary>
        public bool ShareWorkList(string ManagedUserName,WorklistShare worklistShare)
        {
            if(!IsUserManager(ManagedUserName))throw new Exception(
                "The User does not appear to be managed by the Connection user.");
            ArchiveX request=null;
            ArchiveX response=null;
            bool shared;
            try
            {
                request=new ArchiveX();
                request.AddVersion(m_InternalConnection.Version);
                request.AddString("ShareWorkList");
                worklistShare.m_UserName=ManagedUserName;
                worklistShare.Save(request);
                request.Update();
                response=m_InternalConnection.CallFunction(request);
                shared=response.GetBool();
                if(shared)worklistShare.Load(response);
            }
            finally{if(request!=null)((IDisposable)request).Dispose();if(response!=null)((IDisposable)response).Dispose();}
            return shared;
        }

        /// <summary>
        /// Sets the share's user to the connection user's FQN, changing the caller's object, then
        /// behaves like the managed overload.
        /// </summary>
        public bool ShareWorkList(WorklistShare worklistShare)
        {
            ArchiveX request=null;
            ArchiveX response=null;
            bool shared;
            try
            {
                request=new ArchiveX();
                request.AddVersion(m_InternalConnection.Version);
                request.AddString("ShareWorkList");
                worklistShare.m_UserName=m_User.FQN;
                worklistShare.Save(request);
                request.Update();
                response=m_InternalConnection.CallFunction(request);
                shared=response.GetBool();
                if(shared)worklistShare.Load(response);
            }
            finally{if(request!=null)((IDisposable)request).Dispose();if(response!=null)((IDisposable)response).Dispose();}
            return shared;
        }

        public void AddWorkType(WorkType workType)
        {
            // Adding and updating use the same server function.
            UpdateWorkType(workType);
        }

        /// <summary>
        /// The work type is reloaded from the response only when the leading flag is true, so the
        /// server's version of the record replaces the caller's fields. When it is false, the
        /// object is left as the caller sent it.
        /// </summary>
        public void UpdateWorkType(WorkType workType)
        {
            ArchiveX request=null;
            ArchiveX response=null;
            try
            {
                request=new ArchiveX();
                request.AddVersion(m_InternalConnection.Version);
                request.AddString("UpdateWorkType");
                request.AddString(m_User.FQN);
                workType.Save(request);
                request.Update();
                response=m_InternalConnection.CallFunction(request);
                if(response.GetBool())workType.Load(response);
            }
            finally{if(request!=null)((IDisposable)request).Dispose();if(response!=null)((IDisposable)response).Dispose();}
        }

        /// <summary>
        /// Sends the work type's ID as Int32 together with the user name; no reply is read.
        /// </summary>
        public void DeleteWorkType(WorkType workType)
        {
            ArchiveX request=null;
            try
            {
                request=new ArchiveX();
                request.AddVersion(m_InternalConnection.Version);
                request.AddString("DeleteWorkType");
                request.AddString(m_User.FQN);
                request.AddInt32((int)workType.m_ID);
                request.Update();
                m_InternalConnection.CallFunction(request);
            }
            finally{if(request!=null)((IDisposable)request).Dispose();}
        }

        /// <summary>
        /// Same layout as DeleteWorkType but for a destination ID.
        /// </summary>
        public void DeleteWorkTypeDestination(Destination destination)
        {
            ArchiveX request=null;
            try
            {
                request=new ArchiveX();
                request.AddVersion(m_InternalConnection.Version);
                request.AddString("DeleteWorkTypeDestination");
                request.AddString(m_User.FQN);
                request.AddInt32((int)destination.m_ID);
                request.Update();
                m_InternalConnection.CallFunction(request);
            }
            finally{if(request!=null)((IDisposable)request).Dispose();}
        }

        /// <summary>
        /// Same layout as DeleteWorkTypeDestination under a different function name.
        /// </summary>
        public void DeleteExceptionDestination(Destination destination)
        {
            ArchiveX request=null;
            try
            {
                request=new ArchiveX();
                request.AddVersion(m_InternalConnection.Version);
                request.AddString("DeleteExceptionDestination");
                request.AddString(m_User.FQN);
                request.AddInt32((int)destination.m_ID);
                request.Update();
                m_InternalConnection.CallFunction(request);
            }
            finally{if(request!=null)((IDisposable)request).Dispose();}
        }

        /// <summary>
        /// A purely local check against the managed-user names loaded with m_User; no request is
        /// sent. Names are compared after upper-casing both sides, so "Dom\\Ann" matches
        /// "DOM\\ANN". A null UserName throws once the list is not empty.
        /// </summary>
        public bool IsUserManager(string UserName)
        {
            foreach(string managedUser in m_User.ManagedUsers)
            {
                if(managedUser.ToUpper()==UserName.ToUpper())return true;
            }
            return false;
        }

        public bool ManagedUsersEnableForWorklist()
        {
            ArchiveX request=null;
            ArchiveX response=null;
            bool enabled;
            try
            {
                request=new ArchiveX();
                request.AddVersion(m_InternalConnection.Version);
                request.AddString("ServerSettingGet");
                request.AddString("ManagedUsers");
                request.Update();
                response=m_InternalConnection.CallFunction(request);
                // The setting arrives as an object whose text must read as true or false, in any
                // letter case. Any other text makes bool.Parse throw FormatException.
                enabled=bool.Parse(response.GetObject().ToString());
            }
            finally{if(request!=null)((IDisposable)request).Dispose();if(response!=null)((IDisposable)response).Dispose();}
            return enabled;
        }

        /// <summary>
        /// A null or empty issuer returns null without calling the server. Otherwise the trimmed
        /// value is sent, and the response holds a user record before the label. That user replaces
        /// m_User, so this lookup changes the connection's current user.
        /// </summary>
        internal string GetSecurityLabelFromOriginalIssuer(string issuer)
        {
            string label=null;
            if(issuer!=null&&issuer.Length>0)
            {
                ArchiveX request=null;
                ArchiveX response=null;
                try
                {
                    request=new ArchiveX();
                    request.AddVersion(m_InternalConnection.Version);
                    request.AddString("GetSecurityLabelFromOriginalIssuer");
                    request.AddString(issuer.Trim());
                    request.Update();
                    response=m_InternalConnection.CallFunction(request);
                    User user=new User(m_InternalConnection);
                    m_User=user;
                    user.Load(response);
                    label=response.GetString();
                }
                finally{if(request!=null)((IDisposable)request).Dispose();if(response!=null)((IDisposable)response).Dispose();}
            }
            return label;
        }

        /// <summary>
        /// Mirror of GetSecurityLabelFromOriginalIssuer: null or empty input returns null, and a
        /// successful call replaces m_User before the issuer string is read.
        /// </summary>
        internal string GetOriginalIssuerFromSecurityLabel(string securityLabel)
        {
            string issuer=null;
            if(securityLabel!=null&&securityLabel.Length>0)
            {
                ArchiveX request=null;
                ArchiveX response=null;
                try
                {
                    request=new ArchiveX();
                    request.AddVersion(m_InternalConnection.Version);
                    request.AddString("GetOriginalIssuerFromSecurityLabel");
                    request.AddString(securityLabel.Trim());
                    request.Update();
                    response=m_InternalConnection.CallFunction(request);
                    User user=new User(m_InternalConnection);
                    m_User=user;
                    user.Load(response);
                    issuer=response.GetString();
                }
                finally{if(request!=null)((IDisposable)request).Dispose();if(response!=null)((IDisposable)response).Dispose();}
            }
            return issuer;
        }

        /// <summary>
        /// The request sends the trimmed name, the impersonation type as Int16 and the
        /// pre-authenticated flag. m_User is replaced with the user record from the response before
        /// the success flag is read, even when the flag is false.
        /// </summary>
        private bool ImpersonateUserInternal(string impersonateUser,ImpersonationType impType,bool isAuthenticated)
        {
            ArchiveX request=null;
            ArchiveX response=null;
            bool impersonated;
            try
            {
                request=new ArchiveX();
                request.AddVersion(m_InternalConnection.Version);
                request.AddString("ImpersonateUser");
                request.AddString(impersonateUser.Trim());
                request.AddInt16((short)impType);
                request.AddBool(isAuthenticated);
                request.Update();
                response=m_InternalConnection.CallFunction(request);
                User user=new User(m_InternalConnection);
                m_User=user;
                user.Load(response);
                impersonated=response.GetBool();
            }
            finally{if(request!=null)((IDisposable)request).Dispose();if(response!=null)((IDisposable)response).Dispose();}
            return impersonated;
        }

        /// <summary>
        /// Releases all resources used by the connection.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            // After an explicit dispose the runtime is told not to run finalization for this
            // object, so the unguarded close path is not used.
            GC.SuppressFinalize(this);
        }
    }
}
