/*
 * Declares the contracts the Web API's workflow code uses for the SourceCode workflow and
 * SmartObject client objects, using interfaces whose members mirror those client types.
 * IConnectionFactory hands out an IConnection. From that connection a caller reaches worklists,
 * single worklist items, server items and process instances, and each of these exposes data
 * fields, XML fields, comments and attachments through further interfaces declared here. Several
 * members still accept or return concrete client types such as ConnectionSetup, WorklistCriteria,
 * Destinations and IWorkflowComment, so implementations and callers remain tied to those
 * libraries.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using SourceCode.Web.Api.Workflow.Models;
using Newtonsoft.Json.Linq;
using SourceCode.Workflow.Management;
using SourceCode.Workflow.Management.Criteria;

namespace SourceCode.Web.Api.Workflow.Interfaces
{
    /// <summary>
    /// An action that can be run on a worklist item. Execute() and Execute(bool Sync) are separate
    /// members, so each implementation decides what the parameterless form does.
    /// </summary>
    public interface IAction
    {
        bool Batchable { get; }
        string MetaData { get; }
        string Name { get; }
        void Execute();
        void Execute(bool Sync);
    }
    /// <summary>
    /// Actions can be looked up by name or by position. Because this extends only the non-generic
    /// IEnumerable, foreach yields object. A loop variable typed as IAction is cast at run time and
    /// throws InvalidCastException for any element that is not an IAction.
    /// </summary>
    public interface IActions : System.Collections.IEnumerable
    {
        IAction this[string value] { get; }
        IAction this[int value] { get; }
        int Count { get; }
    }
    /// <summary>
    /// Only ExpectedDuration and Priority are writable. ActID, ActInstID and ProcInstID tie the
    /// destination back to its activity, activity instance and process instance.
    /// </summary>
    public interface IActivityInstanceDestination
    {
        int ActID { get; }
        int ActInstID { get; }
        IDataFields DataFields { get; }
        string Description { get; }
        string DisplayName { get; }
        int ExpectedDuration { get; set; }
        int ID { get; }
        string MetaData { get; }
        string Name { get; }
        int Priority { get; set; }
        int ProcInstID { get; }
        DateTime StartDate { get; }
        IXmlFields XmlFields { get; }
    }
    /// <summary>
    /// Extends IDisposable, so a connection obtained from IConnectionFactory can be released with a
    /// using block. The Open overloads take either a ConnectionSetup or a server name with an
    /// optional connection string.
    /// </summary>
    public interface IConnection : IDisposable
    {
        void Open(SourceCode.Workflow.Client.ConnectionSetup Setup);
        void Open(string Server);
        void Open(string Server, string ConStr);
        IServerItem OpenServerItem(string SerialNumber);
        IWorklist OpenWorklist();
        IWorklist OpenWorklist(string Platform);
        IWorklist OpenWorklist(SourceCode.Workflow.Client.WorklistCriteria Criteria);
        IWorklist OpenWorklist(string Platform, string ManagedUser);
        /// <summary>
        /// Each OpenWorklistItem overload adds one parameter to the previous one. The list grows
        /// from SerialNumber alone up to SerialNumber, Platform, Alloc, IgnoreStatus, ManagedUser
        /// and SharedUser.
        /// </summary>
        IWorklistItem OpenWorklistItem(string SerialNumber);
        IWorklistItem OpenWorklistItem(string SerialNumber, string Platform);
        IWorklistItem OpenWorklistItem(string SerialNumber, string Platform, bool Alloc);
        IWorklistItem OpenWorklistItem(string SerialNumber, string Platform, bool Alloc, bool IgnoreStatus);
        IWorklistItem OpenWorklistItem(string SerialNumber, string Platform, bool Alloc, bool IgnoreStatus, string ManagedUser);
        IWorklistItem OpenWorklistItem(string SerialNumber, string Platform, bool Alloc, bool IgnoreStatus, string ManagedUser, string SharedUser);
        bool RevertUser();
        IEnumerable<IProcess> GetProcesses(ProcRights Rights);
        /// <summary>
        /// Overloads pick the process by name, optionally narrowed by Version, Layer or both.
        /// StartProcessInstance then takes the IProcessInstance these return.
        /// </summary>
        IProcessInstance CreateProcessInstance(string ProcName);
        IProcessInstance CreateProcessInstance(string ProcName, string Layer);
        IProcessInstance CreateProcessInstance(string ProcName, int Version);
        IProcessInstance CreateProcessInstance(string ProcName, int Version, string Layer);
        void StartProcessInstance(IProcessInstance ProcInst);
        void StartProcessInstance(IProcessInstance ProcInst, bool Sync);
        bool ImpersonateUser(string userName);

        /// <summary>
        /// A comment is addressed by process instance id, by serial number, or by process instance
        /// id plus activity instance destination id. AddAttachment below uses the same three forms
        /// and also takes a file name and a Stream.
        /// </summary>
        SourceCode.Workflow.Client.IWorkflowComment AddComment(int procInstId, string message);
        SourceCode.Workflow.Client.IWorkflowComment AddComment(string serialNo, string message);
        SourceCode.Workflow.Client.IWorkflowComment AddComment(int procInstId, int actInstDestId, string message);

        SourceCode.Workflow.Client.IWorkflowAttachment AddAttachment(int procInstId, string fileName, System.IO.Stream content);
        SourceCode.Workflow.Client.IWorkflowAttachment AddAttachment(string serialNo, string fileName, System.IO.Stream content);
        SourceCode.Workflow.Client.IWorkflowAttachment AddAttachment(int procInstId, int actInstDestId, string fileName, System.IO.Stream content);

        /// <summary>
        /// Attachments are listed only by process instance id, and includeFile is passed through as
        /// given. Comments can also be listed by serial number.
        /// </summary>
        IEnumerable<SourceCode.Workflow.Client.IWorkflowAttachment> GetAttachments(int procInstId, bool includeFile);

        IEnumerable<SourceCode.Workflow.Client.IWorkflowComment> GetComments(int procInstId);
        IEnumerable<SourceCode.Workflow.Client.IWorkflowComment> GetComments(string serialNumber);

        IUser User { get; }
    }
    public interface IConnectionFactory
    {
        /// <summary>
        /// The single entry point for obtaining connections. It returns the IDisposable
        /// IConnection, which the caller then opens.
        /// </summary>
        IConnection GetConnection();
    }
    public interface IDataField
    {
        string Category { get; }
        bool Hidden { get; }
        string MetaData { get; }
        string Name { get; }
        object Value { get; set; }
        SourceCode.Workflow.Client.DataType ValueType { get; }
    }
    /// <summary>
    /// Fields can be indexed by string name or by int position. Enumerating yields object, as with
    /// IActions.
    /// </summary>
    public interface IDataFields : System.Collections.IEnumerable
    {
        IDataField this[string Index] { get; }
        IDataField this[int Index] { get; }
        int Count { get; }
    }
    public interface IEventInstance
    {
        string Description { get; }
        int ExpectedDuration { get; set; }
        int ID { get; }
        string MetaData { get; }
        string Name { get; }
        int Priority { get; set; }
        DateTime StartDate { get; }
    }
    /// <summary>
    /// Internal, so it is visible only inside this assembly. It turns an ItemReferenceProperty into
    /// a string name.
    /// </summary>
    internal interface IItemReferenceNameGenerator
    {
        string GetName(ItemReferenceProperty property);
    }
    public interface IProcess
    {
        string Folder { get; set; }
        string FullName { get; set; }
        string Name { get; set; }
        /// <summary>
        /// ProcID and ProcSetID are typed as System.ValueType. Assigning an int boxes it, and
        /// readers must unbox to the concrete type, because a cast to the wrong struct type throws
        /// InvalidCastException.
        /// </summary>
        ValueType ProcID { get; set; }
        ValueType ProcSetID { get; set; }
    }
    public interface IProcessInstance
    {
        SourceCode.Workflow.Client.ProcessInstance InternalProcessInstance { get; set; }
        IEnumerable<SourceCode.Workflow.Client.IWorkflowAttachment> Attachments { get; }
        IEnumerable<SourceCode.Workflow.Client.IWorkflowComment> Comments { get; }
        IDataFields DataFields { get; }
        string Description { get; }
        int ExpectedDuration { get; set; }
        string Folder { get; }
        string Folio { get; set; }
        string FullName { get; }
        Guid Guid { get; }
        int ID { get; }
        string MetaData { get; }
        string Name { get; }
        IUser Originator { get; }
        int Priority { get; set; }
        DateTime StartDate { get; }
        SourceCode.Workflow.Client.ProcessInstance.Status Status1 { get; }
        string ViewFlow { get; }
        IXmlFields XmlFields { get; }
        SourceCode.Workflow.Client.IWorkflowAttachment AddAttachment(string fileName, System.IO.Stream content);
        SourceCode.Workflow.Client.IWorkflowComment AddComment(string message);
        void Update();
    }
    public interface IServerItem
    {
        string SerialNumber { get; }
        IEventInstance EventInstance { get; }
        IActivityInstanceDestination ActivityInstanceDestination { get; }
        IProcessInstance ProcessInstance { get; }
        void Finish(bool Sync);
        void Finish();
        void Update(bool Sync);
        void Update();
    }
    public interface ISmartProperty
    {
        List<string> AssociationsTo { get; }
        bool IsArray { get; }
        bool IsSystem { get; }
        bool IsUnique { get; }
        string JoinedSmartObjectGuid { get; }
        string JoinedSmartObjectName { get; }
        SourceCode.SmartObjects.Client.MetaData Metadata { get; }
        string Name { get; }
        string ResultName { get; }
        string ServiceObjectName { get; }
        SourceCode.SmartObjects.Client.SmartObject SmartObject { get; }
        SourceCode.SmartObjects.Client.PropertyType Type { get; }
        string Value { get; set; }
        SourceCode.SmartObjects.Client.ValueBehaviour ValueBehaviour { get; set; }
        void Clear();
        /// <summary>
        /// Clone returns the concrete SmartProperty type, while DeepClone returns object and needs
        /// a cast.
        /// </summary>
        SourceCode.SmartObjects.Client.SmartProperty Clone();
        object DeepClone();
        /// <summary>
        /// Dispose is declared as an ordinary method and the interface does not extend IDisposable.
        /// A using statement therefore cannot take a variable of this type, so Dispose has to be
        /// called explicitly.
        /// </summary>
        void Dispose();
        string ToXml();
    }
    public interface IUser
    {
        string Description { get; }
        string DisplayName { get; }
        string Email { get; }
        string FQN { get; }
        SourceCode.Workflow.Client.GroupList ManagedGroups { get; }
        SourceCode.Workflow.Client.UserList ManagedUsers { get; }
        string Manager { get; }
        string Name { get; }
        string UserLabel { get; }
    }
    public interface IWorkflowManagerFacade
    {
        /// <summary>
        /// Exposes a single query that returns the management library's ProcessInstances for the
        /// given criteria filter.
        /// </summary>
        ProcessInstances GetProcessInstancesAll(ProcessInstanceCriteriaFilter filter);
    }
    /// <summary>
    /// Unlike IActions and IDataFields, a worklist is indexed only by int position. Count and
    /// TotalCount are separate members, and Clear and Refresh act on the list in place.
    /// </summary>
    public interface IWorklist : System.Collections.IEnumerable
    {
        IWorklistItem this[int index] { get; }
        int Count { get; }
        int TotalCount { get; }
        void Clear();
        void Refresh();
    }
    public interface IWorklistItem
    {
        /// <summary>
        /// Every property has a setter except InstructionField and DueDate. An implementation can
        /// therefore be filled in member by member, for example when building a response model.
        /// </summary>
        IActions Actions { get; set; }
        IActivityInstanceDestination ActivityInstanceDestination { get; set; }
        string AllocatedUser { get; set; }
        IEnumerable<SourceCode.Workflow.Client.IWorkflowAttachment> Attachments { get; set; }
        IEnumerable<SourceCode.Workflow.Client.IWorkflowComment> Comments { get; set; }
        string Data { get; set; }
        SourceCode.Workflow.Client.Destinations DelegatedUsers { get; set; }
        IEventInstance EventInstance { get; set; }
        int ID { get; set; }
        IProcessInstance ProcessInstance { get; set; }
        string SerialNumber { get; set; }
        SourceCode.Workflow.Client.WorklistStatus Status { get; set; }
        string InstructionField { get; }
        System.DateTime DueDate { get; }
        SourceCode.Workflow.Client.IWorkflowAttachment AddAttachment(string fileName, System.IO.Stream content);
        SourceCode.Workflow.Client.IWorkflowComment AddComment(string message);
        void Delegate(SourceCode.Workflow.Client.Destination Destination);
        void Delegate(SourceCode.Workflow.Client.Destinations Destinations);
        /// <summary>
        /// GetWakeDate is paired with the two Sleep overloads, one of which takes a Seconds count
        /// in addition to Flag.
        /// </summary>
        DateTime GetWakeDate();
        void GotoActivity(string Activity);
        void GotoActivity(string Activity, bool Sync);
        void GotoActivity(string Activity, bool Sync, bool ExpireAll);
        void Open();
        void Open(bool Alloc);
        void Open(bool Alloc, bool IgnoreStatus);
        void Redirect(string User);
        void Release();
        void Sleep(bool Flag);
        void Sleep(bool Flag, int Seconds);
    }
    /// <summary>
    /// Every member is settable, whereas on IDataField only Value is. Value here is a string, while
    /// IDataField.Value is object and carries a separate ValueType.
    /// </summary>
    public interface IXmlField
    {
        string Category { get; set; }
        bool Hidden { get; set; }
        string MetaData { get; set; }
        string Name { get; set; }
        string Schema { get; set; }
        string Value { get; set; }
        string Xsl { get; set; }
    }
    public interface IXmlFields : System.Collections.IEnumerable
    {
        IXmlField this[string Index] { get; }
        IXmlField this[int Index] { get; }
        int Count { get; }
    }

    /// <summary>
    /// Combines a typed list of UserDefinedXmlField with item references and data fields held as
    /// Newtonsoft JObject values. The JObject contents have no fixed shape at compile time.
    /// </summary>
    public interface IXmlFieldsItemReferencesDataFields
    {
        List<UserDefinedXmlField> XmlFields { get; set; }
        JObject ItemReferences { get; set; }
        JObject DataFields { get; set; }
    }
}
