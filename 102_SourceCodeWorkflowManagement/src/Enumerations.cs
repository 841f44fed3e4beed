namespace SourceCode.Workflow.Management
{
    #region WorklistCriteria

    public enum WCCompare
    {
        Equal,
        NotEqual,
        Less,
        LessOrEqual,
        Greater,
        GreaterOrEqual,
        Like,
        NotLike
    }

    /// <summary>
    /// These values are not separate bit flags: EndBracket (10) equals StartBracket | AndBracket (8
    /// | 2), so combining members with | can produce EndBracket.
    /// </summary>
    public enum WCLogical
    {
        And = 0,
        Or = 1,
        AndBracket = 2,
        OrBracket = 4,
        StartBracket = 8,
        EndBracket = 10
    }

    public enum WCSortOrder
    {
        Ascending,
        Descending
    }

    public enum CriteriaLogical
    {
        And = 0,
        Or = 1
    }

    /// <summary>
    /// Same order as WCCompare, whose implicit values also run from 0 to 7, so a cast between the
    /// two maps each member to its namesake.
    /// </summary>
    public enum CriteriaCompare
    {
        Equal = 0,
        NotEqual = 1,
        Less = 2,
        LessOrEqual = 3,
        Greater = 4,
        GreaterOrEqual = 5,
        Like = 6,
        NotLike = 7,
    }

    /// <summary>
    /// Values match WCSortOrder's implicit 0 and 1. ResolveSortDirection also accepts "0" and "1"
    /// for these.
    /// </summary>
    public enum CriteriaSortOrder
    {
        Ascending = 0,
        Descending = 1,
    }

    public enum WCWorklistItemOwner
    {
        Me = 1,
        Other = 2
    }

    /// <summary>
    /// These numbers are the indexes used to look up criteria table columns, so renumbering changes
    /// which column a filter or sort uses. There is no 0 member, so default(WorklistFields) names
    /// no field.
    /// </summary>
    public enum WorklistFields
    {
        ProcessFullName = 1,
        ActionName = 2,
        EventName = 3,
        Folio = 4,
        Destination = 5,
        StartDate = 6,
        Status = 7,
        ActionID = 8,
        ActInstDestId = 9,
        ActInstId = 10,
        EventID = 11,
        ProcInstID = 12
    }
    #endregion

    /// <summary>
    /// Only the first value is explicit and later members count up from 1, so inserting a member
    /// shifts every value after it.
    /// </summary>
    public enum ProcessFields
    {
        VersionNumber = 1,
        VersionLabel,
        VersionDescription,
        VersionDate,
        Source,
        ExportUser,
        Default,
        ProcSetID,
        ProcessFullName,
        DefaultView
    }

    /// <summary>
    /// Numbered from 1 with implicit increments, like ProcessFields.
    /// </summary>
    public enum ProcSetPermissionsFields
    {
        UserGroup = 1,
        Admin,
        Start,
        View,
        ViewParticipate,
        ServerEvent,
        Type,
        ProcSetID,
        ProcessFullName
    }

    public enum AdminPermissionFields
    {
        User = 1,
        Admin,
        Export,
        Impersonate
    }

    /// <summary>
    /// Undefined sits at 99, apart from the run from 0 to 5.
    /// </summary>
    public enum ProcessInstanceStatus
    {
        Error = 0,
        Running = 1,
        Active = 2,
        Completed = 3,
        Stopped = 4,
        Deleted = 5,
        Undefined = 99
    }

    /// <summary>
    /// Numbered from 1 with implicit increments; ProcInstID is 1 and ProcessFullName is 8.
    /// </summary>
    public enum ProcessInstanceFields
    {
        ProcInstID = 1,
        FolioType,
        StartDate,
        Status,
        Originator,
        ProcSetID,
        ProcID,
        ProcessFullName
    }

    /// <summary>
    /// Possible events types that the serverside debugger supports
    /// </summary>
    public enum EventTypes
    {
        ServerEvent = 1,
        ClientEvent = 2,
        IPCEvent = 3
    }

    /// <summary>
    /// This enumeration describes the error log context.
    /// </summary>
    public enum ErrorLogContext
    {
        /// <summary>
        /// The error occurred in the precending rule.
        /// </summary>
        PrecedingRule = 0x0,
        /// <summary>
        /// The error occurred in the start rule.
        /// </summary>
        StartRule = 0x1,
        /// <summary>
        /// The error occurred in the destination rule
        /// </summary>
        DestinationRule = 0x2,
        /// <summary>
        /// The error occurred in the succeeding rule
        /// </summary>
        SucceedingRule = 0x3,
        /// <summary>
        /// The error occurred in the line rule
        /// </summary>
        LineRule = 0x4,
        /// <summary>
        /// The error occurred in a server event
        /// </summary>
        ServerEvent = 0x5,
        /// <summary>
        /// The error occurred in a client event
        /// </summary>
        ClientEvent = 0x6,
        /// <summary>
        /// Occurs in an event
        /// </summary>
        IPCEvent = 0x7,
        /// <summary>
        /// The error occurred in the escalation rule
        /// </summary>
        EscalationRule = 0x8,
        /// <summary>
        /// The error occurred in the escalation action
        /// </summary>
        EscalationAction = 0x9,
        /// <summary>
        /// The error occurred in the process escalation rule
        /// </summary>
        ProcessEscalationRule = 10,
        /// <summary>
        /// The error occurred in the process escalation action
        /// </summary>
        ProcessEscalationAction = 11,
        /// <summary>
        /// The process failed to start.
        /// </summary>
        ProcessStartRule = 12,
        /// <summary>
        /// The error occurred in the process finish rule
        /// <remarks>The process finish rule is checked to see if the process is complete.</remarks>
        /// </summary>
        ProcessFinishRule = 13,
        /// <summary>
        /// The error occurred in the event escalation rule
        /// </summary>
        EventEscalationRule = 14,
        /// <summary>
        /// The error occurred in the event escalation action
        /// </summary>
        EventEscalationAction = 15,
        /// <summary>
        /// The error occurred in the succeeding rule
        /// </summary>
        EventSucceedingRule = 16,
        /// <summary>
        /// The error occurred in the threshold rule
        /// </summary>
        ThresholdRule = 18,
        /// <summary>
        /// The error occurred while sending the workflow IPC inbound message to the queue
        /// </summary>
        IPCSend = 20,
        /// <summary>
        /// The error occurred while returning the event to workflow
        /// </summary>
        IPCReturn = 21,
        /// <summary>
        /// The error occurred while fetching the workflow IPC outbound messages from the queue
        /// </summary>
        IPCFetch = 22,
        /// <summary>
        /// The error occurred while deleting the workflow IPC inbound message from the queue
        /// </summary>
        IPCDelete = 23,
        /// <summary>
        /// The error occurred in the finish rule
        /// <remarks>The finish rule is checked to see if the process is complete.</remarks>
        /// </summary>
        FinishRule = 24
    }

    /// <summary>
    /// This emuneration describes IPC error types.
    /// </summary>
    public enum IPCErrorType
    {
        /// <summary>
        /// These equal the IPC members of ErrorLogContext (20 to 23), so a cast between the two
        /// keeps the meaning. They are declared here in descending order.
        /// </summary>
        IPCDelete = 23,
        IPCFetch = 22,
        IPCReturn = 21,
        IPCSend = 20
    }

    /// <summary>
    /// This enumeration describes the error log fields.
    /// </summary>
    public enum ErrorLogFields
    {
        /// <summary>
        /// The process instance id.
        /// </summary>
        ProcInstID = 1,
        /// <summary>
        /// The error log id.
        /// </summary>
        ErrorLogID,
        /// <summary>
        /// The process full name.
        /// </summary>
        ProcessFullName,
        /// <summary>
        /// The source of the error.
        /// </summary>
        Source,
        /// <summary>
        /// The description of the exception.
        /// </summary>
        Description,
        /// <summary>
        /// The date exception happened.
        /// </summary>
        Date,
        /// <summary>
        /// The error profile id.
        /// </summary>
        ErrorProfileID,
        /// <summary>
        /// The process folio.
        /// </summary>
        Folio,
        /// <summary>
        /// The date process was started.
        /// </summary>
        StartDate
    }

    /// <summary>
    /// This enumeration describes process delete options
    /// </summary>
    public enum ProcessDeleteOption
    {
        /// <summary>
        /// Delete specific version, compatible with the old signature
        /// </summary>
        SpecificVersion = 0,
        /// <summary>
        /// Delete all process version, exceptwhen the version is marked as default
        /// </summary>
        AllExceptDefault = 1,
        /// <summary>
        /// Delete all procesversion
        /// </summary>
        All = 2
    }

    /// <summary>
    /// None and OOF share the values 0 and 1 with ShareType.
    /// </summary>
    public enum UserStatuses
    {
        None = 0,
        OOF = 1,
        Available = 2
    }

    public enum ShareType
    {
        None = 0,
        OOF = 1,
        WorkList = 2
    }

    public enum UserManagerType
    {
        ActiveDirectory = 1,
        External = 2,
        Unknown = 3
    }

    /// <summary>
    /// Same numbering as ActionerType: User 1, Role 2, Group 3.
    /// </summary>
    public enum DestinationType
    {
        User = 1,
        Role = 2,
        Group = 3
    }

    public enum ActionerType
    {
        User = 1,
        Role,
        Group,
        SmartObject
    }
}
