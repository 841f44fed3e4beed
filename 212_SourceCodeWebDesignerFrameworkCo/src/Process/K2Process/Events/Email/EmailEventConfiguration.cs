/*
 * Declares the email event configuration, its priority enum and the email editor flags. Recipients
 * (to, cc, bcc) and attachments are lists of IExpression, while sender, subject and body are
 * single expressions. The client event configuration embeds IEmailConfiguration for its
 * notifications.
 */
using SourceCode.WebDesigner.Framework.CodeGen.Core;
using SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes;
using SourceCode.WebDesigner.Framework.CodeGen.Core.ConfiguredSmartFields;
using SourceCode.WebDesigner.Framework.CodeGen.Core.Model;
using System;
using System.Collections.Generic;

namespace SourceCode.WebDesigner.Framework.CodeGen.Workflow.Process.K2Process.Events.Email
{

    /// <summary>
    /// The numbers do not follow display order: med is 0, low is 1, high is 2. An unset
    /// mailPriority, the enum default 0, therefore means med, not low.
    /// </summary>
    [GenerateCode(@"ObjectModel/Workflow/Process/k2Process/k2ProcessClasses.json")]
    public enum EmailPriorityTypes
    {
        [EnumDisplayValue("priority_low")]
        low = 1,

        [EnumDisplayValue("priority_med")]
        med = 0,

        [EnumDisplayValue("priority_high")]
        high = 2
    }
    /// <summary>
    /// Two authoring type names map onto this one component.
    /// </summary>
    [GenerateCode(@"ObjectModel/Workflow/Process/k2Process/k2ProcessClasses.json")]
    [Component(Core.Deployment.LookupTypes.K2ProcessEmailEvent, @"SourceCode.WebDesigner.Deployment.K2Process.Events.Email.EmailEventItemHandler, SourceCode.WebDesigner.Deployment.K2Process, Version=4.0.0.0, Culture=neutral, PublicKeyToken=16a2c5aaaa1b130d", null, AuthoringTypes = new string[] {
            "SourceCode.Workflow.Design.Mail.MailEventItem",
            "SourceCode.Workflow.Design.Shapes.EmailEventItem"})]
    public interface IEmailConfiguration : IEventConfiguration
    {

        [TypeScriptOptional]
        EmailPriorityTypes mailPriority { get; set; }

        [TypeScriptOptional]
        bool sendEmailToTaskParticipants { get; set; }

        [TypeScriptOptional]
        bool sendEmailToWorkflowOriginator { get; set; }

        [TypeScriptOptional]
        bool showFrom { get; set; }

        // from is not marked TypeScriptOptional, while showFrom is.
        IExpression @from { get; set; }

        [TypeScriptOptional]
        List<IExpression> @to { get; set; }

        [TypeScriptOptional]
        List<IExpression> cc { get; set; }

        [TypeScriptOptional]
        List<IExpression> bcc { get; set; }

        IExpression subject { get; set; }

        IExpression body { get; set; }

        List<IExpression> attachments { get; set; }
    }

    [GenerateCode(@"ObjectModel/Workflow/Process/k2Process/k2ProcessClasses.json")]
    [Component(Core.Deployment.LookupTypes.K2ProcessEmailEventUI)]
    public interface IEmailEventUI : IEventUI
    {
        [TypeScriptOptional]
        bool showCC { get; set; }

        [TypeScriptOptional]
        bool showBCC { get; set; }
    }
}
