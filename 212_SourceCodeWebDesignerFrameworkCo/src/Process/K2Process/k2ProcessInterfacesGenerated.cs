/*
 * Declares the enums that an activity's settings use and three interfaces that give an activity
 * its shape. IActivity binds the generic node contract to IActivityConfiguration for settings,
 * IActivityUI for drawing data and IEvent for its children. The configuration groups outcomes,
 * deadline, duration, priority, decision, reminder, exception and data-field settings as plain
 * get/set properties, so implementing classes own storage and defaults. DataFieldScope,
 * DataFieldTypes and DeadlineActionType name WorkflowEnums.json as their generator source, while
 * the other types name k2ProcessClasses.json.
 */
namespace SourceCode.WebDesigner.Framework.CodeGen.Workflow.Process.K2Process
{
    using SourceCode.WebDesigner.Framework.CodeGen.Workflow.Process;
    using SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes;
    using SourceCode.WebDesigner.Framework.CodeGen.Core;
    using SourceCode.WebDesigner.Framework.CodeGen.Core.Deployment;
    using SourceCode.WebDesigner.Framework.CodeGen.Core.ConfiguredRules;

    /// <summary>
    /// Values run in reverse: high is 0 and low is 2. Sorting by numeric value therefore puts high
    /// priority first, and default(ActivityPriorityTypes) is high, not low.
    /// </summary>
    [GenerateCodeAttribute("ObjectModel/Workflow/Process/k2Process/k2ProcessClasses.json")]
    public enum ActivityPriorityTypes
    {
        [EnumDisplayValueAttribute("priority_low")]
        low = 2,
        [EnumDisplayValueAttribute("priority_med")]
        med = 1,
        [EnumDisplayValueAttribute("priority_high")]
        high = 0,
    }
    
    [GenerateCodeAttribute("ObjectModel/Workflow/ItemProvider/WorkflowEnums.json")]
    public enum DataFieldScope
    {
        [EnumDisplayValueAttribute("workflow_dataField_scope_process")]
        process = 1,
        [EnumDisplayValueAttribute("workflow_dataField_scope_environment")]
        environment = 2,
        [EnumDisplayValueAttribute("workflow_dataField_scope_destination")]
        destination = 3,
    }
    
    /// <summary>
    /// Values are not contiguous, because 3 and 5 have no member. A cast such as (DataFieldTypes)3
    /// gives an unnamed value that Enum.IsDefined rejects, so keep the explicit numbers when adding
    /// members.
    /// </summary>
    [GenerateCodeAttribute("ObjectModel/Workflow/ItemProvider/WorkflowEnums.json")]
    public enum DataFieldTypes
    {
        [EnumDisplayValueAttribute("workflow_dataFieldType_yesNo")]
        yesNo = 0,
        [EnumDisplayValueAttribute("workflow_dataFieldType_dateTime")]
        dateTime = 1,
        [EnumDisplayValueAttribute("workflow_dataFieldType_decimal")]
        @decimal = 2,
        [EnumDisplayValueAttribute("workflow_dataFieldType_number")]
        number = 4,
        [EnumDisplayValueAttribute("workflow_dataFieldType_string")]
        @string = 6,
    }
    
    /// <summary>
    /// None is 0, so a DeadlineActionType field that is never assigned reads as None.
    /// </summary>
    [GenerateCodeAttribute("ObjectModel/Workflow/ItemProvider/WorkflowEnums.json")]
    public enum DeadlineActionType
    {
        None = 0,
        DefaultActivityEscalation = 1,
        EmailEscalationAction = 2,
        ExpireActivityEscalationAction = 3,
        GotoActivityEscalationAction = 4,
        RedirectEscalationAction = 5,
        SmartObjectEscalationAction = 6,
    }

    /// <summary>
    /// none is 0, so an unset decisionOptionType on IActivityConfiguration reads as none.
    /// </summary>
    [GenerateCodeAttribute("ObjectModel/Workflow/Process/k2Process/k2ProcessClasses.json")]
    public enum DecisionOptionType
    {
        none = 0,
        auto = 1,
        custom = 2,
    }

    [GenerateCodeAttribute("ObjectModel/Workflow/Process/k2Process/k2ProcessClasses.json")]
    public enum DecisionOptionTypeStartRule
    {
        alwaysStart = 0,
        conditionalStart = 1,
    }

    /// <summary>
    /// The handler type is named inside a string rather than with typeof, so renaming or moving
    /// that type gives no compile error here.
    /// </summary>
    [GenerateCodeAttribute("ObjectModel/Workflow/Process/k2Process/k2ProcessClasses.json")]
    [Component(LookupTypes.Activity, "SourceCode.WebDesigner.Deployment.K2Process.Activities.DefaultActivityHandler, SourceCode.WebDesigner.Deployment.K2Process, Version=4.0.0.0, Culture=neutral, PublicKeyToken=16a2c5aaaa1b130d", AuthoringTypes= new string[] { "SourceCode.Workflow.Authoring.Activity", "SourceCode.Workflow.Design.DefaultActivity", "SourceCode.Workflow.Authoring.StartActivity" })]
    [RequiredProperty(Name = "title")]
    public interface IActivity : IArtefactNode<IActivityConfiguration, IActivityUI, IEvent>
    {
        [TypeScriptOptional]
        bool isStartActivity { get; set; }

        [TypeScriptOptional]
        IViewflowRuntimeNode viewflowRuntimeNode { get; set; }

    }

    [GenerateCodeAttribute("ObjectModel/Workflow/Process/k2Process/k2ProcessClasses.json")]
    [Component(LookupTypes.ActivityConfiguration)]
    public interface IActivityConfiguration : IConfiguration
    {
        /// <summary>
        /// The list properties here have setters, so an implementer may hold null instead of an
        /// empty list; code reading outcomes or datafields has to handle both.
        /// </summary>
        [TypeScriptOptional]
        [PropertyDefinition(IsComponent = true)]
        System.Collections.Generic.List<IOutcome> outcomes { get; set; }

        [TypeScriptOptional]
        IConfiguredRule outcomeRule { get; set; }

        /// <summary>
        /// outcomesEventReference is a plain string, not a typed link, so nothing at compile time
        /// ties it to an existing event.
        /// </summary>
        [TypeScriptOptional]
        [TrackingReference]
        string outcomesEventReference { get; set; }

        [TypeScriptOptional]
        [PropertyDefinition(IsComponent = true)]
        IDeadline deadline { get; set; }

        [TypeScriptOptional]
        [PropertyDefinition(IsComponent = true)]
        IExpectedDuration expectedDuration { get; set; }

        [TypeScriptOptional]
        ActivityPriorityTypes priority { get; set; }

        [TypeScriptOptional]
        DecisionOptionType decisionOptionType { get; set; }

        [TypeScriptOptional]
        bool isDecisionOutcomeCheckBoxChecked { get; set; }

        [TypeScriptOptional]
        IReminder reminder { get; set; }

        [TypeScriptOptional]
        IExceptionSettings exceptionSettings { get; set; }

        [TypeScriptOptional]
        [PropertyDefinition(IsComponent = true)]
        System.Collections.Generic.List<IDataField> datafields { get; set; }
    }

    [GenerateCodeAttribute("ObjectModel/Workflow/Process/k2Process/k2ProcessClasses.json")]
    [Component(LookupTypes.ActivityUI)]
    public interface IActivityUI : IArtefactNodeUI
    {
        string color { get; set; }
    }
}
