/*
 * Defines the task (client) event configuration and its parts. These cover actions, the
 * voting-rule template enum, the form choice, form parameters and editor flags.
 * IClientEventConfiguration links components declared elsewhere. These include destination sets, a
 * deadline, a reminder and a nested IEmailConfiguration for notifications. Actions and destination
 * sets are lists marked IsComponent = true. Each interface and each enum carries a GenerateCode
 * target.
 */
using SourceCode.WebDesigner.Framework.CodeGen.Core;
using SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes;
using SourceCode.WebDesigner.Framework.CodeGen.Core.ConfiguredRules;
using SourceCode.WebDesigner.Framework.CodeGen.Core.ConfiguredSmartFields;
using SourceCode.WebDesigner.Framework.CodeGen.Workflow.Process.K2Process.Events.Email;
using SourceCode.WebDesigner.Framework.CodeGen.Core.Model;
using System;
using System.Collections.Generic;

namespace SourceCode.WebDesigner.Framework.CodeGen.Workflow.Process.K2Process.Events.Client
{   

    [GenerateCode(@"ObjectModel/Workflow/Process/k2Process/k2ProcessClasses.json")]
    [Component(Core.Deployment.LookupTypes.K2ProcessClientEvent, @"SourceCode.WebDesigner.Deployment.K2Process.Events.Client.ClientEventItemHandler, SourceCode.WebDesigner.Deployment.K2Process, Version=4.0.0.0, Culture=neutral, PublicKeyToken=16a2c5aaaa1b130d", null, AuthoringTypes = new string[] {
            "SourceCode.Workflow.Design.Shapes.UserTaskEventItem"})]
    public interface IClientEventConfiguration : IEventConfiguration
    {
        // Only instruction and the two lists are not marked TypeScriptOptional; every other member
        // of this interface is.
        IExpression instruction { get; set; }

        [TypeScriptOptional]
        [PropertyDefinition(IsComponent = true)]
        List<SourceCode.WebDesigner.Framework.CodeGen.Workflow.Process.K2Process.Events.Client.IClientEventConfigurationAction> actions { get; set; }

        [TypeScriptOptional]
        IConfiguredRule actionStatementRule { get; set; }

        // Pairs with actionStatementRule: this value picks one of the four RuleTemplateTypes,
        // while the rule itself is an IConfiguredRule.
        [TypeScriptOptional]
        RuleTemplateTypes actionStatementRuleType { get; set; }

        [TypeScriptOptional]
        SourceCode.WebDesigner.Framework.CodeGen.Workflow.Process.K2Process.Events.Client.IClientForm formConfiguration { get; set; }

        [TypeScriptOptional]
        IConfiguredRule votingRule { get; set; }

        [TypeScriptOptional]
        [PropertyDefinition(IsComponent = true)]
        List<SourceCode.WebDesigner.Framework.CodeGen.Workflow.Process.K2Process.IDestinationSet> destinationSets { get; set; }

        [TypeScriptOptional]
        bool allRecipients { get; set; }

        [TypeScriptOptional]
        bool certainRecipients { get; set; }

        // The consensus outcome is stored as a tracked string reference.
        [TypeScriptOptional]
        [TrackingReference]
        string votingRuleConsensusSelectedOutcomeReference { get; set; }

        [TypeScriptOptional]
        IExpression slots { get; set; }

        [TypeScriptOptional]
        bool votingResolveGroupsToIndividuals { get; set; }

        [TypeScriptOptional]
        IConfiguredRule destintationRule { get; set; }

        [TypeScriptOptional]
        SourceCode.WebDesigner.Framework.CodeGen.Workflow.Process.K2Process.IDeadline timeLine { get; set; }

        [TypeScriptOptional]
        SourceCode.WebDesigner.Framework.CodeGen.Workflow.Process.K2Process.IReminder reminder { get; set; }

        [TypeScriptOptional]
        bool dontSentEmailIfTaskIsComplete { get; set; }

        // Reuses the full email event contract, so a notification from this event has the same
        // fields as an email event.
        [TypeScriptOptional]
        SourceCode.WebDesigner.Framework.CodeGen.Workflow.Process.K2Process.Events.Email.IEmailConfiguration emailConfiguration { get; set; }

        [TypeScriptOptional]
        bool sendNotification { get; set; }

        [TypeScriptOptional]
        bool useStandardTemplate { get; set; }

        [TypeScriptOptional]
        bool isSmartActionsEnabled { get; set; }

        [TypeScriptOptional]
        string selectedFormTypeText { get; set; }
    }

    [GenerateCode(@"ObjectModel/Workflow/Process/k2Process/k2ProcessClasses.json")]
    [Component(Core.Deployment.LookupTypes.K2ProcessClientEventAction, @"SourceCode.WebDesigner.Deployment.K2Process.Events.Client.ClientEventActionHandler, SourceCode.WebDesigner.Deployment.K2Process, Version=4.0.0.0, Culture=neutral, PublicKeyToken=16a2c5aaaa1b130d", null, AuthoringTypes = new string[] {
            "SourceCode.Workflow.Authoring.EventAction"})]
    public interface IClientEventConfigurationAction : IValidatedComponent
    {
        // Only alwaysVisible and continueWorkflow are required in the generated output; the title
        // and description strings are optional.
        bool alwaysVisible { get; set; }

        bool continueWorkflow { get; set; }

        [TypeScriptOptional]
        string actionTitle { get; set; }

        [TypeScriptOptional]
        string originalTitle { get; set; }

        [TypeScriptOptional]
        string description { get; set; }
    }

    /// <summary>
    /// Values start at 1, so 0 is not a named template. Each member has a display key:
    /// firstResponse → "first_response".
    /// </summary>
    [GenerateCode(@"ObjectModel/Workflow/ItemProvider/WorkflowEnums.json")]
    public enum RuleTemplateTypes
    {
        [EnumDisplayValue("first_response")]
        firstResponse = 1,

        [EnumDisplayValue("multiple_responses")]
        multipleResponses = 2,

        [EnumDisplayValue("consensus")]
        consensus = 3,

        [EnumDisplayValue("custom")]
        custom = 4
    }

    [GenerateCode(@"ObjectModel/Workflow/Process/k2Process/k2ProcessClasses.json")]
    [Component(Core.Deployment.LookupTypes.K2ProcessClientEventUI)]
    public interface IClientEventUI : IEventUI
    {
        [TypeScriptOptional]
        bool showFrom { get; set; }

        [TypeScriptOptional]
        bool showCC { get; set; }

        [TypeScriptOptional]
        bool showBCC { get; set; }
    }

    /// <summary>
    /// A form choice: formConfiguration is typed as IClientForm, and this interface narrows it to a
    /// URL expression plus a parameter list.
    /// </summary>
    [GenerateCode(@"ObjectModel/Workflow/Process/k2Process/k2ProcessClasses.json")]
    [Component(Core.Deployment.LookupTypes.K2ProcessCustomForm)]
    public interface ICustomForm : SourceCode.WebDesigner.Framework.CodeGen.Workflow.Process.K2Process.Events.Client.IClientForm
    {
        IExpression url { get; set; }

        List<SourceCode.WebDesigner.Framework.CodeGen.Workflow.Process.K2Process.Events.Client.IFormParameter> parameters { get; set; }
    }

    /// <summary>
    /// Both name and value are IExpression, not literal strings.
    /// </summary>
    [GenerateCode(@"ObjectModel/Workflow/Process/k2Process/k2ProcessClasses.json")]
    [Component(Core.Deployment.LookupTypes.K2ProcessClientEventFormParameter)]
    public interface IFormParameter : IValidatedComponent
    {
        IExpression name { get; set; }

        IExpression value { get; set; }
    }
}
