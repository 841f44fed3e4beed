using System;

namespace SourceCode.Workflow.Design
{
    /// <summary>
    /// Provides a collection of smart fields and their type.
    /// </summary>
    public enum SmartFieldTypes
    {
        /// <summary>None.</summary>
        None = 0,
        /// <summary>Text</summary>
        TextSmartField,
        /// <summary>User</summary>
        UserSmartField,
        /// <summary>Workflow Context</summary>
        WorkflowContextSmartField,
        /// <summary>SmartObject</summary>
        SmartObjectSmartField,
        /// <summary>Data</summary>
        DataSmartField,
        /// <summary>Environment</summary>
        EnvironmentSmartField,
        /// <summary>Inline Function</summary>
        InlineFunctionSmartField,
        /// <summary>Item Reference</summary>
        ItemReferenceSmartField,
        /// <summary>Smart Wizard</summary>
        SmartWizardSmartField,
        /// <summary>Html Element</summary>
        HtmlElementField,
        /// <summary>HtmlElement Line Break</summary>
        HtmlElementFieldLineBreak = 14,
        /// <summary>DateTime Field</summary>
        DateTimeField = 11,
        /// <summary>Voting Outcome</summary>
        VotingOutcomeField = 12,
        /// <summary>Serial Number Field</summary>
        SNFieldPart = 15,
        /// <summary>Serial Number Parameter</summary>
        SerialNumberParameterPlaceholder,
        /// <summary>Smart Wizard Smart Object FilterString</summary>
        SmartWizardSmartObjectFilterStringXml = 13,
        /// <summary>Installation Emailer - Destination User -Email</summary>
        ActivityInstanceDestUserEmail = 17,
        /// <summary>Installation Emailer - Destination User -UserName</summary>
        ActivityInstanceDestUserName,
        /// <summary>Installation Emailer - Destination User -DisplayName</summary>
        ActivityInstanceDestUserDisplayName,
        /// <summary>Installation Emailer - Destination User -FQN</summary>
        ActivityInstanceDestUserFQN,
        /// <summary>Installation Emailer - Destination User -Managed Users</summary>
        ActivityInstanceDestUserManagedUsers,
        /// <summary>
        /// A smart wizard's action, set by the web designer's deployment.
        /// </summary>
        SmartWizardAction,
        /// <summary>
        /// An inline function, set by the web designer's deployment.
        /// </summary>
        FunctionIL,
        /// <summary>
        /// A task's outcome, set by the web designer's deployment.
        /// </summary>
        Task,
        KO,
        CustomWizardField,
        ItemReference,
        ItemReferenceField,
        RecipientDisplayName,
        RecipientEmailAddress,
        RecipientFullyQualifiedName,
        RecipientManagedUsers,
        RecipientName,
        SerialNumber,
        Text,
        WFContextActivity,
        WFContextDestination,
        WFContextEvent,
        WFContextParent,
        WFContextProcess,
        WFContextServiceInstance,
        WFContextTask,
        WorkflowContext
    }

    /// <summary>
    /// This enum specifies the supported form integration types.
    /// </summary>
    public enum FormIntegrationTypes
    {
        /// <summary>
        /// None
        /// </summary>
        None = 0,
        /// <summary>
        /// Custom
        /// </summary>
        Custom = 1,
        /// <summary>
        /// SharePoint
        /// </summary>
        SharePoint = 2,
        /// <summary>
        /// SmartForm
        /// </summary>
        SmartForm = 3,        
        /// <summary>
        /// Basic
        /// </summary>
        Basic = 4,
        Task
    }

    /// <summary>
    /// No explicit values: None is 0, Email 1, SystemName 2, so inserting a member in the middle
    /// changes the stored numbers.
    /// </summary>
    public enum UserSmartFieldReturnTypes
    {
        /// <summary>None.</summary>
        None,
        /// <summary>Email</summary>
        Email,
        /// <summary>System Name</summary>
        SystemName,
        UserName
    }

    /// <summary>
    /// This enum specifies the supported voting rule templates
    /// </summary>
    public enum VotingRuleTemplateType
    {
        /// <summary> 
        /// None.
        /// </summary>
        None = 0,
        /// <summary>
        ///	First Response
        /// </summary>
        FirstResponse,
        /// <summary>
        ///	Concensus
        /// </summary>
        Concensus,
        /// <summary>
        ///	Custom
        /// </summary>
        Custom,
        /// <summary>
        ///	Submit not allowed until the rule is met
        /// </summary>
        DisallowSubmit,
        /// <summary>
        ///	Submit not allowed until consensus is reached
        /// </summary>
        DisallowSubmitConsensus,
        ConsensusDecision,
        ParallelShare
    }

    /// <summary>
    /// This enum specifies the supported operand values for merge rules when using the default template
    /// </summary>
    public enum MergeRuleRightOperand
    {
        /// <summary>
        /// Zero is the default, so notStarted is used when the XML gives no value.
        /// </summary>
        notStarted = 0, // Default value so this will be used if not defined in the XML
        started,
        inProgress,
        completed,
        Equal,
        NotEqual,
        EqualOrNotTaken,
        NotTaken
    }

    /// <summary>
    /// This enum specifies the supported left operand values for default voting rules
    /// </summary>
    public enum LeftOperandType
    {
        /// <summary>
        /// None
        /// </summary>
        none = 0,
        /// <summary>
        /// Number Of Recipients
        /// </summary>
        numberOfRecipients,
        /// <summary>
        /// All
        /// </summary>
        all,
        /// <summary>
        /// Every Response
        /// </summary>
        everyResponse,
        /// <summary>
        /// Number of Responses
        /// </summary>
        numberOfResponses,
        /// <summary>
        /// No Response
        /// </summary>
        noResponse,
        /// <summary>
        /// This Response
        /// </summary>
        thisResponse,
        /// <summary>
        /// A count of responses
        /// </summary>
        Count,
        /// <summary>
        /// A percentage of the responses
        /// </summary>
        PercentageCount
    }

    /// <summary>
    /// This enum specifies the supported logical operators for default voting rules
    /// </summary>
    public enum LogicalOperatorType
    {
        /// <summary>
        /// None
        /// </summary>
        None = 0,
        /// <summary>
        /// Of
        /// </summary>
        of,
        /// <summary>
        /// Did Not Respond
        /// </summary>
        DidNotRespond,
        ThisResponse
    }

    /// <summary>
    /// This enum specifies the formats supported by the Smart Field editor when configuring a Voting Outcome
    /// </summary>
    public enum VotingOutcomeValues
    {
        /// <summary>
        /// Default/Blank
        /// </summary>
        None = 0,
        /// <summary>
        /// All
        /// </summary>
        AllOutcomes,
        /// <summary>
        /// Main Response
        /// </summary>
        OneOutcomeOnly,
        /// <summary>
        /// User
        /// </summary>
        User,
        /// <summary>
        /// As many slots as the activity has
        /// </summary>
        Dynamic,
        /// <summary>
        /// Multiple choice
        /// </summary>
        MultipleChoice,
        /// <summary>
        /// Yes or no
        /// </summary>
        YesNo,
        Custom
    }


    /// <summary>
    /// This enum specifies the return types of voting expression ifelse rule
    /// </summary>
    public enum VotingExpressionType
    {
        /// <summary>
        /// None
        /// </summary>
        None = 0,
        /// <summary>
        /// This Response
        /// </summary>
        ThisResponse,
        /// <summary>
        /// Responses
        /// </summary>
        Responses
    }
}

namespace SourceCode.Workflow.Design.EventPlatform
{
    /// <summary>
    /// This enum specifies the formats supported by the Smart Field editor
    /// </summary>
    public enum FieldType
    {
        /// <summary>
        /// Starts at 1, so a zero FieldType matches no named member.
        /// </summary>
        DataField = 1,
        Folio,
        /// <summary>
        /// A value mapped by the event configuration.
        /// </summary>
        Configuration
    }

    /// <summary>
    /// This enum specifies the State of an event in Event Management
    /// </summary>
    public enum State
    {
        /// <summary>
        /// Event is enabled
        /// </summary>
        Enabled = 1,
        /// <summary>
        /// Event is disabled
        /// </summary>
        Disabled = 2,
        /// <summary>
        /// Event is deleted
        /// </summary>
        Deleted = 3
    }
}
