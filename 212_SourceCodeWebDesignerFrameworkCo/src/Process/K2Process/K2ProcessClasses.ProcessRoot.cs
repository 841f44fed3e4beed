/*
 * Defines the property-only model of a workflow process and its parts, with attributes that drive
 * code generation into k2ProcessClasses.json or, for the reminder enums, WorkflowEnums.json.
 * IK2Process is the root and binds IProcess to IK2ProcessConfiguration for settings, IActivity for
 * nodes and ILine for connections. The configuration owns process definitions, data fields, item
 * references and start outcomes. Outcomes and line configurations refer to other parts through
 * TrackingReference strings rather than object links. Wizard definitions nest tabs and pages, and
 * the viewflow runtime types carry completion state for a process and for each node.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes;
using SourceCode.WebDesigner.Framework.CodeGen.Core.ConfiguredRules;
using SourceCode.WebDesigner.Framework.CodeGen.Core.Deployment;
using SourceCode.WebDesigner.Framework.CodeGen.Core.Model;
using IComponent = SourceCode.WebDesigner.Framework.CodeGen.Core.Model.IComponent;

namespace SourceCode.WebDesigner.Framework.CodeGen.Workflow.Process.K2Process
{
    #region IK2Process Interface

    /// <summary>
    /// This is the only interface here with IsModelRoot set. The required-property list names
    /// title, nodes and configuration, none of which is declared in this body. The Component
    /// attribute pairs the DefaultProcess lookup type with an assembly-qualified handler type
    /// string and one authoring type name.
    /// </summary>
    [GenerateCode("ObjectModel/Workflow/Process/k2Process/k2ProcessClasses.json", IsModelRoot = true)]
    [Component(LookupTypes.DefaultProcess, "SourceCode.WebDesigner.Deployment.K2Process.Processes.DefaultProcessHandler, SourceCode.WebDesigner.Deployment.K2Process, Version=4.0.0.0, Culture=neutral, PublicKeyToken=16a2c5aaaa1b130d", AuthoringTypes = new[] { "SourceCode.Workflow.Design.DefaultProcess" })]
    [RequiredProperty(Name = "title")]
    [RequiredProperty(Name = "nodes")]
    [RequiredProperty(Name = "configuration")]
    public interface IK2Process : IProcess<IK2ProcessConfiguration, IK2ProcessUI, IActivity, ILine>, INamedObject
    {
        string jsonId { get; set; }
    }

    #endregion

    #region IK2ProcessDefinition Interface

    /// <summary>
    /// This named component carries a folio string, and its instances live in
    /// IK2ProcessConfiguration.processDefinitions.
    /// </summary>
    [GenerateCode("ObjectModel/Workflow/Process/k2Process/k2ProcessClasses.json")]
    [Component(LookupTypes.ProcessDefinition, null)]
    public interface IK2ProcessDefinition : INamedObject
    {
        string folio { get; set; }
    }

    #endregion IK2ProcessDefinition Interface

    #region IK2ProcessConfiguration Interface

    /// <summary>
    /// IK2Process receives these settings through its IProcess type argument, and the three lists
    /// marked IsComponent hold child components of the process.
    /// </summary>
    [GenerateCode("ObjectModel/Workflow/Process/k2Process/k2ProcessClasses.json")]
    [Component(LookupTypes.ActivityConfiguration, null)]
    public interface IK2ProcessConfiguration : IConfiguration
    {
        /// <summary>
        /// This is the only property of this interface marked as required, and every other setting
        /// may be left unset.
        /// </summary>
        [PropertyDefinition(IsComponent = true)]
        [RequiredProperty]
        List<IK2ProcessDefinition> processDefinitions { get; set; }

        [PropertyDefinition(IsComponent = true)]
        List<IDataField> dataFields { get; set; }

        [PropertyDefinition(IsComponent = true)]
        List<IItemReference> itemReferences { get; set; }

        /// <summary>
        /// DefaultValue only records 0 as the default, which is high in ProcessPriorityTypes, and
        /// does not assign the property itself. An unset enum also reads as 0, so both paths yield
        /// high.
        /// </summary>
        [TypeScriptOptional]
        [DefaultValue(0)]
        ProcessPriorityTypes processPriority { get; set; }

        [TypeScriptOptional]
        IExceptionSettings exceptionSettings { get; set; }

        [TypeScriptOptional]
        IConfiguredRule startRule { get; set; }

        [TypeScriptOptional]
        DecisionOptionTypeStartRule decisionOptionTypeStartRule { get; set; }

        /// <summary>
        /// This list holds IStartOutcome items, and the only member they add to IOutcome is
        /// startWorkflow.
        /// </summary>
        [TypeScriptOptional()]
        [PropertyDefinition(IsComponent = true)]
        List<IStartOutcome> outcomes { get; set; }

        [TypeScriptOptional]
        EventPlatform.IEventPlatformConfiguration eventPlatformConfiguration { get; set; }
    }

    #endregion

    #region ILine Interface

    /// <summary>
    /// Connections between nodes use ILineConfiguration as their configuration type. The Component
    /// attribute lists two authoring type names for one handler type string.
    /// </summary>
    [GenerateCode("ObjectModel/Workflow/Process/k2Process/k2ProcessClasses.json")]
    [Component(LookupTypes.Line, "SourceCode.WebDesigner.Deployment.K2Process.Lines.Default.LineHandler, SourceCode.WebDesigner.Deployment.K2Process, Version=4.0.0.0, Culture=neutral, PublicKeyToken=16a2c5aaaa1b130d", AuthoringTypes = new[] { "SourceCode.Workflow.Authoring.Line", "SourceCode.Workflow.Design.DefaultLine" })]
    public interface ILine : IArtefactLink<ILineConfiguration, ILineUI>
    {
        [TypeScriptOptional]
        IViewflowRuntimeLink viewflowRuntimeLink { get; set; }
    }

    #endregion

    #region ILineConfiguration Interface

    [GenerateCode("ObjectModel/Workflow/Process/k2Process/k2ProcessClasses.json")]
    [Component(LookupTypes.ExpressionRuleLineConfiguration, null)]
    public interface ILineConfiguration : IConfiguration
    {
        /// <summary>
        /// This property holds the tracked reference string of an outcome rather than the outcome
        /// object, the same way IOutcome stores its own links.
        /// </summary>
        [TypeScriptOptional]
        [TrackingReference]
        string associatedOutcomeReference { get; set; }
    }

    #endregion ILineConfiguration Interface

    #region IReminder Interface

    /// <summary>
    /// Unlike dontSendEmail, deadlines has no TypeScriptOptional mark. An unset dontSendEmail reads
    /// as false.
    /// </summary>
    [GenerateCode("ObjectModel/Workflow/Process/k2Process/k2ProcessClasses.json")]
    [Component(LookupTypes.Reminder, null)]
    public interface IReminder : IValidatedComponent, IComponent
    {
        List<IDeadline> deadlines { get; set; }

        [TypeScriptOptional]
        bool dontSendEmail { get; set; }
    }

    #endregion IReminder Interface

    #region IViewflowRuntimeInfo

    /// <summary>
    /// The process uses this runtime state directly, and each node uses it through
    /// IViewflowRuntimeNode. status is a plain int whose codes are not defined here.
    /// </summary>
    [GenerateCode("ObjectModel/Workflow/Process/k2Process/k2ProcessClasses.json")]
    [Component(LookupTypes.ViewflowRuntimeInfo, null)]
    public interface IViewflowRuntime
    {
        bool completed { get; set; }

        int status { get; set; }

        /// <summary>
        /// DateTime is a value type, so an optional date that was never set reads as
        /// DateTime.MinValue, not null.
        /// </summary>
        [TypeScriptOptional]
        DateTime startDate { get; set; }

        [TypeScriptOptional]
        DateTime finishDate { get; set; }
    }

    #endregion IViewflowRuntimeInfo

    #region IViewflowRuntimeNodeInfo

    /// <summary>
    /// This adds the activity instance id to the inherited runtime fields, and it reads 0 when
    /// unset.
    /// </summary>
    [GenerateCode("ObjectModel/Workflow/Process/k2Process/k2ProcessClasses.json")]
    [Component(LookupTypes.ViewflowRuntimeNodeInfo, null)]
    public interface IViewflowRuntimeNode : IViewflowRuntime
    {
        [TypeScriptOptional]
        int activityInstanceId { get; set; }
    }

    #endregion IViewflowRuntimeNodeInfo

    #region IOutcomes

    /// <summary>
    /// Four TrackingReference strings point to a linked action, a linked outcome, an event
    /// configuration and an outcome rule. actionRule, by contrast, embeds its expression object
    /// directly.
    /// </summary>
    [GenerateCode("ObjectModel/Workflow/Process/k2Process/k2ProcessClasses.json")]
    [Component(LookupTypes.Outcome, "SourceCode.WebDesigner.Deployment.K2Process.Activities.Outcomes.OutcomeHandler, SourceCode.WebDesigner.Deployment.K2Process, Version=4.0.0.0, Culture=neutral, PublicKeyToken=16a2c5aaaa1b130d", AuthoringTypes = new[] { "SourceCode.Workflow.Authoring.Outcome" })]
    public interface IOutcome : IValidatedComponent, IComponent
    {
        [TypeScriptOptional]
        string title { get; set; }

        [TypeScriptOptional]
        string originalTitle { get; set; }

        [TypeScriptOptional]
        [TrackingReference]
        string linkedActionReference { get; set; }

        [TypeScriptOptional]
        [TrackingReference]
        string linkedOutcomeReference { get; set; }

        [TypeScriptOptional]
        [TrackingReference]
        string eventConfigurationReference { get; set; }

        [TypeScriptOptional]
        [TrackingReference]
        string outcomeRuleReference { get; set; }

        [TypeScriptOptional]
        IConfiguredComplexLogicalGroupExpression actionRule { get; set; }

        [TypeScriptOptional]
        bool isExpiredOutcome { get; set; }

        [TypeScriptOptional]
        bool isCustomTitle { get; set; }

        // This property is marked obsolete, and its message directs callers to isCustomTitle, so
        // new code sets that flag instead.
        [ObsoleteProperty("isTitleAutoUpdate is deprecated. Use isCustomTitle instead.", true)]
        [TypeScriptOptional]
        bool isTitleAutoUpdate { get; set; }
    }

    #endregion IOutcomes

    #region IStartOutcomes

    [GenerateCode("ObjectModel/Workflow/Process/k2Process/k2ProcessClasses.json")]
    [Component(LookupTypes.StartOutcome, null)]
    public interface IStartOutcome : IOutcome
    {
        bool startWorkflow { get; set; }
    }

    #endregion IStartOutcomes

    #region IItemReferenceProperty

    /// <summary>
    /// None of these three strings carries a TypeScriptOptional mark.
    /// </summary>
    [GenerateCode("ObjectModel/Workflow/Process/k2Process/k2ProcessClasses.json")]
    [Component(LookupTypes.ItemReferenceProperty, null)]
    public interface IItemReferenceProperty : IValidatedComponent, IComponent
    {
        string name { get; set; }
        string title { get; set; }
        string value { get; set; }
    }

    #endregion IItemReferenceProperty

    #region SmartObject

    /// <summary>
    /// filterOption and orderedBy have no optional mark, while index, orderedByProperty and
    /// direction may be absent. orderedByProperty is a tracked reference string like the outcome
    /// links.
    /// </summary>
    [GenerateCode("ObjectModel/Workflow/Process/k2Process/k2ProcessClasses.json")]
    [Component(LookupTypes.SmartObjectListOptions, null)]
    public interface ISmartObjectListOptions : IValidatedComponent, IComponent
    {
        string filterOption { get; set; }

        [TypeScriptOptional]
        int index { get; set; }

        bool orderedBy { get; set; }

        [TypeScriptOptional]
        [TrackingReference]
        string orderedByProperty { get; set; }

        [TypeScriptOptional]
        string direction { get; set; }
    }

    /// <summary>
    /// None is 0, so an unset field of this enum reads as None.
    /// </summary>
    [GenerateCode("ObjectModel/Workflow/Process/k2Process/k2ProcessClasses.json")]
    public enum SmartObjectEscalationActionReturnTypes
    {
        None = 0,
        DataFields = 1,
        Reference = 2
    }

    /// <summary>
    /// This interface extends IWizardDefinition, so it also carries ids, tokens, pages and tabs.
    /// Every member it adds is optional, and the int categoryId reads 0 when unset.
    /// </summary>
    [GenerateCode("ObjectModel/Workflow/Process/k2Process/k2ProcessClasses.json")]
    [Component(LookupTypes.SmartObjectWizardDefinition, null)]
    public interface ISmartObjectWizardDefinition : IWizardDefinition
    {
        [TypeScriptOptional]
        string smartObjectName { get; set; }

        [TypeScriptOptional]
        string smartObjectDisplayName { get; set; }

        [TypeScriptOptional]
        string smartObjectMethod { get; set; }

        [TypeScriptOptional]
        string smartObjectDefaultLoadMethod { get; set; }

        [TypeScriptOptional]
        string smartObjectMethodType { get; set; }

        [TypeScriptOptional]
        string smartObjectDescription { get; set; }

        [TypeScriptOptional]
        List<string> objectTypes { get; set; }

        [TypeScriptOptional]
        List<string> objectNames { get; set; }

        [TypeScriptOptional]
        List<string> serviceTypes { get; set; }

        [TypeScriptOptional]
        string smartObjectPath { get; set; }

        [TypeScriptOptional]
        int categoryId { get; set; }
    }

    #endregion SmartObject

    #region WizardDefinition

    /// <summary>
    /// id, icon, name, type, the name and description tokens, scriptUrl and pages have no optional
    /// mark. template, both component ids, tabs and the tooltip tokens may be absent.
    /// </summary>
    [GenerateCode("ObjectModel/Workflow/Process/k2Process/k2ProcessClasses.json")]
    [Component(LookupTypes.WizardDefinition, null)]
    public interface IWizardDefinition : IValidatedComponent, IComponent
    {
        int id { get; set; }
        string icon { get; set; }
        string name { get; set; }

        [TypeScriptOptional]
        string template { get; set; }

        string type { get; set; }

        [TypeScriptOptional]
        int eventComponentId { get; set; }

        [TypeScriptOptional]
        int eventConfigurationComponentId { get; set; }

        string nameToken { get; set; }
        string descriptionToken { get; set; }
        string scriptUrl { get; set; }

        /// <summary>
        /// Pages appear here and again inside each IWizardTab, so a definition can hold pages both
        /// directly and through its tabs.
        /// </summary>
        [PropertyDefinition(IsComponent = true)]
        List<IWizardPage> pages { get; set; }

        [TypeScriptOptional]
        [PropertyDefinition(IsComponent = true)]
        List<IWizardTab> tabs { get; set; }

        [TypeScriptOptional]
        string tooltipTitleToken { get; set; }

        [TypeScriptOptional]
        string tooltipDescriptionToken { get; set; }
    }

    /// <summary>
    /// A tab owns its own pages and a single objectModel component, and it lists third panels
    /// through associatedThirdPanels.
    /// </summary>
    [GenerateCode("ObjectModel/Workflow/Process/k2Process/k2ProcessClasses.json")]
    [Component(LookupTypes.WizardTab, null)]
    public interface IWizardTab : IValidatedComponent, IComponent
    {
        string spriteClass { get; set; }
        string name { get; set; }
        string descriptionToken { get; set; }
        string tooltipTitleToken { get; set; }
        string tooltipDescriptionToken { get; set; }
        string type { get; set; }

        List<IWizardTabThirdPanel> associatedThirdPanels { get; set; }

        [PropertyDefinition(IsComponent = true)]
        List<IWizardPage> pages { get; set; }

        [PropertyDefinition(IsComponent = true)]
        IWizardTabObjectModel objectModel { get; set; }
    }

    /// <summary>
    /// A tab refers to this panel by pluginName. autoClose and autoOpen read false when unset, and
    /// model is a plain string.
    /// </summary>
    [GenerateCode("ObjectModel/Workflow/Process/k2Process/k2ProcessClasses.json")]
    [Component(LookupTypes.WizardTabThirdPanel, null)]
    public interface IWizardTabThirdPanel : IValidatedComponent, IComponent
    {
        string pluginName { get; set; }

        [TypeScriptOptional]
        bool autoClose { get; set; }

        [TypeScriptOptional]
        bool autoOpen { get; set; }

        [TypeScriptOptional]
        string model { get; set; }
    }

    /// <summary>
    /// A page is given by a main tab component name and a script URL, with an optional footer
    /// component name and footer script URL.
    /// </summary>
    [GenerateCode("ObjectModel/Workflow/Process/k2Process/k2ProcessClasses.json")]
    [Component(LookupTypes.WizardPage, null)]
    public interface IWizardPage : IValidatedComponent, IComponent
    {
        string mainTabComponentName { get; set; }
        string scriptUrl { get; set; }

        [TypeScriptOptional]
        string footerTabComponentName { get; set; }

        [TypeScriptOptional]
        string footerScriptUrl { get; set; }
    }

    #endregion

    #region Generic

    /// <summary>
    /// Values run from 0 with high first, so ordering by value gives high, med, low. This is also
    /// why processPriority's DefaultValue(0) selects high.
    /// </summary>
    [GenerateCode("ObjectModel/Workflow/Process/k2Process/k2ProcessClasses.json")]
    public enum ProcessPriorityTypes
    {
        [EnumDisplayValue("priority_high")]
        high = 0,

        [EnumDisplayValue("priority_med")]
        med = 1,

        [EnumDisplayValue("priority_low")]
        low = 2
    }

    /// <summary>
    /// Values start at 1, so 0 matches no member.
    /// </summary>
    [GenerateCode("ObjectModel/Workflow/Process/k2Process/k2ProcessClasses.json")]
    public enum ItemReferenceItemTypes
    {
        SmartObjectItem = 1,
        StaticItem = 2
    }

    #endregion Generic

    #region Reminders

    /// <summary>
    /// Unlike the other types here, the reminder enums generate into WorkflowEnums.json.
    /// ReminderMode's values are fixed at 2, 6 and 5, skipping 0, 1, 3 and 4, so Enum.GetValues
    /// returns mailReminder, redirect, smoReminder rather than declaration order.
    /// </summary>
    [GenerateCode("ObjectModel/Workflow/ItemProvider/WorkflowEnums.json")]
    public enum ReminderMode
    {
        [EnumDisplayValue("add_Mail_Reminder")]
        mailReminder = 2,

        [EnumDisplayValue("add_Smo")]
        smoReminder = 6,

        [EnumDisplayValue("add_Redirect")]
        redirect = 5
    }

    /// <summary>
    /// On, After and Before are numbered 1 to 3, so an unset value of 0 matches none of them.
    /// </summary>
    [GenerateCode("ObjectModel/Workflow/ItemProvider/WorkflowEnums.json")]
    public enum ReminderActionType
    {
        [EnumDisplayValue("on_date")]
        On = 1,

        [EnumDisplayValue("after")]
        After = 2,

        [EnumDisplayValue("before")]
        Before = 3
    }

    #endregion Reminders
}
