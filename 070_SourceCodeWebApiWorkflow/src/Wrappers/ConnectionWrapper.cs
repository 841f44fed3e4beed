/*
 * Exposes a client Connection through IConnection so the rest of the API works with wrappers
 * instead of client types. Its methods open worklists, worklist items and server items, create and
 * start process instances, impersonate users, and add or read comments and attachments. Each
 * passes its arguments through unchanged and wraps results that have a wrapper type, while comment
 * and attachment results are returned as client objects. Dispose releases the wrapped client
 * connection.
 */
using Newtonsoft.Json;
using SourceCode.Web.Api.Workflow.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using SMO = SourceCode.Workflow.Client;
using SourceCode.Web.Api.Common.Logging;

namespace SourceCode.Web.Api.Workflow.Wrappers
{
    /// <summary>
    /// Wrapper class for SourceCode.Workflow.Client
    /// </summary>
    public class ConnectionWrapper : IConnection
    {
        #region Properties

        /// <summary>
        /// An explicit interface member, so User is reachable only through an IConnection
        /// reference. Each read wraps the client's user anew.
        /// </summary>
        IUser IConnection.User
        {
            get
            {
                return new UserWrapper(Connection.User);
            }
        }

        #endregion Properties

        #region Internal Properties

        /// <summary>
        /// The single client connection every method forwards to. The default constructor leaves it
        /// null, and all methods then throw NullReferenceException.
        /// </summary>
        internal SMO.Connection Connection { get; set; }

        #endregion Internal Properties

        #region Constructors

        public ConnectionWrapper()
        { }

        public ConnectionWrapper(SMO.Connection cnn)
        {
            this.Connection = cnn;
        }

        #endregion Constructors

        #region Methods

        #region IConnection Members

        /// <summary>
        /// Not virtual, unlike the worklist and process overloads, so a subclass cannot override
        /// it.
        /// </summary>
        public IServerItem OpenServerItem(string SerialNumber)
        {
            return new ServerItemWrapper(Connection.OpenServerItem(SerialNumber));
        }

        /// <summary>
        /// Every worklist overload passes its arguments through and wraps the client worklist in a
        /// new WorklistWrapper.
        /// </summary>
        public virtual IWorklist OpenWorklist()
        {
            return new WorklistWrapper(Connection.OpenWorklist());
        }

        public virtual IWorklist OpenWorklist(SMO.WorklistCriteria Criteria)
        {
            return new WorklistWrapper(Connection.OpenWorklist(Criteria));
        }

        public virtual IWorklist OpenWorklist(string Platform)
        {
            return new WorklistWrapper(Connection.OpenWorklist(Platform));
        }

        public virtual IWorklist OpenWorklist(string Platform, string ManagedUser)
        {
            return new WorklistWrapper(Connection.OpenWorklist(Platform, ManagedUser));
        }

        /// <summary>
        /// The worklist item overloads add Platform, Alloc, IgnoreStatus, ManagedUser and
        /// SharedUser one at a time. Each passes its arguments in the same order and wraps the
        /// result.
        /// </summary>
        public virtual IWorklistItem OpenWorklistItem(string SerialNumber)
        {
            return new WorklistItemWrapper(Connection.OpenWorklistItem(SerialNumber));
        }

        public virtual IWorklistItem OpenWorklistItem(string SerialNumber, string Platform)
        {
            return new WorklistItemWrapper(Connection.OpenWorklistItem(SerialNumber, Platform));
        }

        public virtual IWorklistItem OpenWorklistItem(string SerialNumber, string Platform, bool Alloc)
        {
            return new WorklistItemWrapper(Connection.OpenWorklistItem(SerialNumber, Platform, Alloc));
        }

        public virtual IWorklistItem OpenWorklistItem(string SerialNumber, string Platform, bool Alloc, bool IgnoreStatus)
        {
            return new WorklistItemWrapper(Connection.OpenWorklistItem(SerialNumber, Platform, Alloc, IgnoreStatus));
        }

        public virtual IWorklistItem OpenWorklistItem(string SerialNumber, string Platform, bool Alloc, bool IgnoreStatus, string ManagedUser)
        {
            return new WorklistItemWrapper(Connection.OpenWorklistItem(SerialNumber, Platform, Alloc, IgnoreStatus, ManagedUser));
        }

        public virtual IWorklistItem OpenWorklistItem(string SerialNumber, string Platform, bool Alloc, bool IgnoreStatus, string ManagedUser, string SharedUser)
        {
            return new WorklistItemWrapper(Connection.OpenWorklistItem(SerialNumber, Platform, Alloc, IgnoreStatus, ManagedUser, SharedUser));
        }

        /// <summary>
        /// Unwraps through InternalProcessInstance, so ProcInst must carry a client instance, as
        /// one from CreateProcessInstance does. A null ProcInst throws NullReferenceException here.
        /// </summary>
        public virtual void StartProcessInstance(IProcessInstance ProcInst)
        {
            Connection.StartProcessInstance(ProcInst.InternalProcessInstance);
        }

        /// <summary>
        /// Same as the overload above, with the Sync flag handed to the client unchanged.
        /// </summary>
        public virtual void StartProcessInstance(IProcessInstance ProcInst, bool Sync)
        {
            Connection.StartProcessInstance(ProcInst.InternalProcessInstance, Sync);
        }

        /// <summary>
        /// These overloads forward the process name, with an optional version and layer, and wrap
        /// the new client instance.
        /// </summary>
        public virtual IProcessInstance CreateProcessInstance(string ProcName)
        {
            return new ProcessInstanceWrapper(Connection.CreateProcessInstance(ProcName));
        }

        public virtual IProcessInstance CreateProcessInstance(string ProcName, int Version)
        {
            return new ProcessInstanceWrapper(Connection.CreateProcessInstance(ProcName, Version));
        }

        public virtual IProcessInstance CreateProcessInstance(string ProcName, string Layer)
        {
            return new ProcessInstanceWrapper(Connection.CreateProcessInstance(ProcName, Layer));
        }

        public virtual IProcessInstance CreateProcessInstance(string ProcName, int Version, string Layer)
        {
            return new ProcessInstanceWrapper(Connection.CreateProcessInstance(ProcName, Version, Layer));
        }

        /// <summary>
        /// Returns the client's result as is, as does ImpersonateUser below.
        /// </summary>
        public bool RevertUser()
        {
            return Connection.RevertUser();
        }

        public bool ImpersonateUser(string userName)
        {
            return Connection.ImpersonateUser(userName);
        }

        /// <summary>
        /// Disposes the wrapped client connection; the wrapper holds nothing else to release.
        /// </summary>
        public void Dispose()
        {
            Connection.Dispose();
        }

        #endregion

        /// <summary>
        /// The client call runs immediately, but Select is lazy, so ProcessWrapper objects are
        /// created only when the result is enumerated, and again on every enumeration. The debug
        /// line shows the connection's type name, the method name and Rights in G format.
        /// </summary>
        public virtual IEnumerable<IProcess> GetProcesses(ProcRights Rights)
        {
            DevLog.Debug(string.Format("{0}.{1}({2:G})", Connection?.GetType().Name, nameof(GetProcesses), Rights));
            return Connection.GetProcesses(Rights).Select(p => new ProcessWrapper(p));
        }

        /// <summary>
        /// The comment and attachment methods return the client's objects without wrapping them.
        /// </summary>
        public SMO.IWorkflowComment AddComment(int procInstId, string message)
        {
            return Connection.AddComment(procInstId, message);
        }

        public SMO.IWorkflowComment AddComment(string serialNo, string message)
        {
            return Connection.AddComment(serialNo, message);
        }

        public SMO.IWorkflowComment AddComment(int procInstId, int actInstDestId, string message)
        {
            return Connection.AddComment(procInstId, actInstDestId, message);
        }

        /// <summary>
        /// The stream goes to the client as given; this wrapper neither reads, rewinds nor disposes
        /// it.
        /// </summary>
        public SMO.IWorkflowAttachment AddAttachment(int procInstId, string fileName, Stream content)
        {
            return Connection.AddAttachment(procInstId, fileName, content);
        }

        public SMO.IWorkflowAttachment AddAttachment(string serialNo, string fileName, Stream content)
        {
            return Connection.AddAttachment(serialNo, fileName, content);
        }

        public SMO.IWorkflowAttachment AddAttachment(int procInstId, int actInstDestId, string fileName, Stream content)
        {
            return Connection.AddAttachment(procInstId, actInstDestId, fileName, content);
        }

        /// <summary>
        /// The Open overloads forward the setup object, the server name, or the server plus a
        /// connection string to the client.
        /// </summary>
        public void Open(SMO.ConnectionSetup Setup)
        {
            Connection.Open(Setup);
        }

        public void Open(string Server)
        {
            Connection.Open(Server);
        }

        public void Open(string Server, string ConStr)
        {
            Connection.Open(Server, ConStr);
        }

        /// <summary>
        /// includeFile is passed through unchanged.
        /// </summary>
        public IEnumerable<SMO.IWorkflowAttachment> GetAttachments(int procInstId, bool includeFile)
        {
            return Connection.GetAttachments(procInstId, includeFile);
        }

        public IEnumerable<SMO.IWorkflowComment> GetComments(int procInstId)
        {
            return Connection.GetComments(procInstId);
        }

        public IEnumerable<SMO.IWorkflowComment> GetComments(string serialNumber)
        {
            return Connection.GetComments(serialNumber);
        }

        #endregion Methods
    }
}
