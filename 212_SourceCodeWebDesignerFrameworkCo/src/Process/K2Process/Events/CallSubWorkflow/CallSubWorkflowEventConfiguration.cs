/*
 * Declares the configuration for calling a sub-workflow, plus the editor flags for that event. It
 * also defines two enums that set how many calls are made and what is waited for. The selected
 * workflow is held three ways: as an expression, an int id and a full name, all marked required.
 * Send and return fields are string-keyed maps.
 */
using SourceCode.WebDesigner.Framework.CodeGen.Core;
using SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes;
using SourceCode.WebDesigner.Framework.CodeGen.Core.ConfiguredSmartFields;
using SourceCode.WebDesigner.Framework.CodeGen.Workflow.Process.K2Process.EventPlatform;
using SourceCode.WebDesigner.Framework.CodeGen.Core.Model;
using System;
using System.Collections.Generic;

namespace SourceCode.WebDesigner.Framework.CodeGen.Workflow.Process.K2Process.Events.CallSubWorkflow
{ 

    /// <summary>
    /// Neither member has the value 0. The default of an int-backed enum, 0, is therefore neither
    /// Single nor Multiple.
    /// </summary>
    [GenerateCode(@"ObjectModel/Workflow/ItemProvider/WorkflowEnums.json")]
    public enum CallSubWorkflowCallingType
    {
        Single = 1,

        Multiple = 2
    }

    [GenerateCode(@"ObjectModel/Workflow/ItemProvider/WorkflowEnums.json")]
    public enum CallSubWorkflowWaitMode
    {
        /// <summary>
        /// None is 0, so an unset waitMode, the enum's default, reads as None.
        /// </summary>
        None = 0,

        All = 1,

        First = 2
    }

    [GenerateCode(@"ObjectModel/Workflow/Process/k2Process/k2ProcessClasses.json")]
    [Component(Core.Deployment.LookupTypes.K2ProcessCallSubWorkflowEvent, @"SourceCode.WebDesigner.Deployment.K2Process.Events.CallSubWorkflow.CallSubWorkflowEventItemHandler, SourceCode.WebDesigner.Deployment.K2Process, Version=4.0.0.0, Culture=neutral, PublicKeyToken=16a2c5aaaa1b130d", null, AuthoringTypes = new string[] {
            "SourceCode.Workflow.Design.Shapes.SubProcessEventItem"})]
    public interface ICallSubWorkflowEventConfiguration : IEventConfiguration
    {
        [RequiredProperty]
        IExpression selectedWorkflow { get; set; }

        [RequiredProperty]
        int selectedWorkflowId { get; set; }

        [RequiredProperty]
        string selectedWorkflowFullName { get; set; }

        [RequiredProperty]
        bool synchronous { get; set; }

        // Outgoing fields map each string key to a property-mapper row collection from the
        // SmartWizard namespace. Return fields map each key to a plain IExpression.
        [TypeScriptOptional]
        Dictionary<string, Events.SmartWizard.IPropertyMapperRowValueCollection> processSendFields { get; set; }

        [TypeScriptOptional]
        Dictionary<string, IExpression> processReturnFields { get; set; }

        [RequiredProperty]
        string account { get; set; }

        [RequiredProperty]
        CallSubWorkflowCallingType subWorkflowCallType { get; set; }

        [TypeScriptOptional]
        CallSubWorkflowWaitMode waitMode { get; set; }

        [TypeScriptOptional]
        IExpression slotInstanceData { get; set; }
    }

    [GenerateCode(@"ObjectModel/Workflow/Process/k2Process/k2ProcessClasses.json")]
    [Component(Core.Deployment.LookupTypes.K2ProcessCallSubWorkflowEventUI)]
    public interface ICallSubWorkflowEventUI : IEventUI
    {
        [TypeScriptOptional]
        bool showInput { get; set; }

        [TypeScriptOptional]
        bool showOutput { get; set; }

        [TypeScriptOptional]
        bool showAccount { get; set; }
    }
}
