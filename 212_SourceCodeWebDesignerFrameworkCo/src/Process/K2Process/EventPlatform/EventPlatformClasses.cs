/*
 * Models event-platform subscriptions as a tree of components sharing one GenerateCode target
 * file. IEventPlatformConfiguration holds a list of ISubscription. Each subscription has an
 * IMapping, whose IData carries a list of ISetDataFieldMapping items taken from the SetDataFields
 * namespace. Each of the four interfaces extends IValidatedComponent and has its own lookup type.
 * The State enum goes to a separate enum file.
 */
using SourceCode.WebDesigner.Framework.CodeGen.Core;
using SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes;
using SourceCode.WebDesigner.Framework.CodeGen.Core.Model;
using System;
using System.Collections.Generic;

namespace SourceCode.WebDesigner.Framework.CodeGen.Workflow.Process.K2Process.EventPlatform
{

    [GenerateCode(@"ObjectModel/Workflow/Process/k2Process/k2ProcessClasses.json")]
    [Component(Core.Deployment.LookupTypes.EventPlatformSubscriptionData)]
    public interface IData : IValidatedComponent
    {
        string id { get;set ;}

        string subject { get;set ;}

        int version { get;set ;}

        /// <summary>
        /// IsComponent is false here, unlike the IsComponent = true lists in the client event
        /// configuration.
        /// </summary>
        [PropertyDefinition(IsComponent = false)]
        [TypeScriptOptional]
        List<SourceCode.WebDesigner.Framework.CodeGen.Workflow.Process.K2Process.Events.SetDataFields.ISetDataFieldMapping> fields { get;set ;}

    }
    /// <summary>
    /// Only this interface names a configuration-handler type string and an authoring type in its
    /// Component attribute; the other three pass only a lookup type.
    /// </summary>
    [GenerateCode(@"ObjectModel/Workflow/Process/k2Process/k2ProcessClasses.json")]
    [Component(Core.Deployment.LookupTypes.K2ProcessEventPlatform, @"SourceCode.WebDesigner.Deployment.K2Process.EventPlatform.ConfigurationHandler, SourceCode.WebDesigner.Deployment.K2Process, Version=4.0.0.0, Culture=neutral, PublicKeyToken=16a2c5aaaa1b130d", null, AuthoringTypes = new string[] {
            "SourceCode.Workflow.Design.EventPlatform.ShapeEventPlatformConfiguration"})]
    public interface IEventPlatformConfiguration : IValidatedComponent
    {

        [TypeScriptOptional]
        List<SourceCode.WebDesigner.Framework.CodeGen.Workflow.Process.K2Process.EventPlatform.ISubscription> subscriptions { get;set ;}

    }
    [GenerateCode(@"ObjectModel/Workflow/Process/k2Process/k2ProcessClasses.json")]
    [Component(Core.Deployment.LookupTypes.EventPlatformSubscriptionMapping)]
    public interface IMapping : IValidatedComponent
    {
        SourceCode.WebDesigner.Framework.CodeGen.Workflow.Process.K2Process.EventPlatform.IData data { get;set ;}

    }
    [GenerateCode(@"ObjectModel/Workflow/Process/k2Process/k2ProcessClasses.json")]
    [Component(Core.Deployment.LookupTypes.EventPlatformSubscription)]
    public interface ISubscription : IValidatedComponent
    {
        /// <summary>
        /// Here version is a string, while IData.version is an int.
        /// </summary>
        string version { get;set ;}

        string identifier { get;set ;}

        /// <summary>
        /// Only this member uses State, and State has no member with value 0. A value type's
        /// default of 0 therefore matches none of Enabled, Disabled or Deleted.
        /// </summary>
        SourceCode.WebDesigner.Framework.CodeGen.Workflow.Process.K2Process.EventPlatform.State state { get;set ;}

        string creatorSystem { get;set ;}

        string creatorObjectIdentifier { get;set ;}

        string eventObjectIdentifier { get;set ;}

        string eventIdentifier { get;set ;}

        string displayName { get;set ;}

        string description { get;set ;}

        string type { get;set ;}

        SourceCode.WebDesigner.Framework.CodeGen.Workflow.Process.K2Process.EventPlatform.IMapping mapping { get;set ;}

    }

    [GenerateCode(@"ObjectModel/Workflow/ItemProvider/WorkflowEnums.json")]
    public enum State
    {
        Enabled = 1,

        Disabled = 2,

        Deleted = 3
    }
}
