/*
 * Declares the generic contracts that a process diagram is built from. IProcess holds lists of
 * nodes and links plus configuration, UI, reference and error lists. Nodes extend IArtefactNode,
 * which adds a child list to IArtefact's ui and configuration pair, and links extend
 * IArtefactLink, which records its two end nodes by int id. Drawing data lives in separate UI
 * interfaces: a node UI keeps four port lists, one per side, and a link UI names its end ports by
 * string. Every interface here extends IValidatedComponent and IComponent and declares only
 * get/set properties.
 */
namespace SourceCode.WebDesigner.Framework.CodeGen.Workflow.Process
{
    using SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes;
    using SourceCode.WebDesigner.Framework.CodeGen.Core;
    using SourceCode.WebDesigner.Framework.CodeGen.Core.Deployment;
    using SourceCode.WebDesigner.Framework.CodeGen.Core.ConfiguredRules;
    using System.Collections.Generic;
    using SourceCode.WebDesigner.Framework.CodeGen.Core.Model;

    /// <summary>
    /// End ports are named by string in fromPortId and toPortId, unlike the int node ids on
    /// IArtefactLink.
    /// </summary>
    [GenerateCodeAttribute("ObjectModel/Workflow/Process/processClasses.json")]
    [Component(LookupTypes.Interface)]
    public interface IArtefactLinkUI : IArtefactUI, IValidatedComponent, IComponent
    {
        string color { get; set; }

        string fromPortId { get; set; }

        string toPortId { get; set; }

        [TypeScriptOptional]
        bool customPath { get; set; }

        [TypeScriptOptional]
        string path { get; set; }

        /// <summary>
        /// Unassigned int members default to 0, so labelX, labelY and the two offsets cannot tell
        /// an unset position from one at 0.
        /// </summary>
        [TypeScriptOptional]
        int labelX { get; set; }

        [TypeScriptOptional]
        int labelY { get; set; }

        [TypeScriptOptional]
        bool showLabel { get; set; }

        [TypeScriptOptional]
        int labelOffsetX { get; set; }

        [TypeScriptOptional]
        int labelOffsetY { get; set; }

        [TypeScriptOptional]
        bool customLabelOffset { get; set; }

    }

    /// <summary>
    /// Links point at nodes only through these two ints, with no typed reference, so the compiler
    /// cannot check that a matching node exists. Both are marked RequiredProperty, yet as value
    /// types they read 0 when never assigned.
    /// </summary>
    [GenerateCodeAttribute("ObjectModel/Workflow/Process/processClasses.json")]
    [Component(LookupTypes.Interface)]
    public interface IArtefactLink<IConfigurationType, IUIType> : IArtefact<IConfigurationType, IUIType>, INamedObject, IValidatedComponent, IComponent
    {
        [RequiredProperty]
        int fromInternalId { get; set; }

        [RequiredProperty]
        int toInternalId { get; set; }

    }

    [GenerateCodeAttribute("ObjectModel/Workflow/Process/processClasses.json")]
    [Component(LookupTypes.Schema)]
    public interface IArtefactNodePort : IValidatedComponent, IComponent
    {
        string portId { get; set; }

        [TypeScriptOptional]
        string label { get; set; }

        [TypeScriptOptional]
        bool showLabel { get; set; }

        [TypeScriptOptional]
        int labelX { get; set; }

        [TypeScriptOptional]
        int labelY { get; set; }

        [TypeScriptOptional]
        bool hideLabel { get; set; }

        [TypeScriptOptional]
        bool labelRightAligned { get; set; }

        [TypeScriptOptional]
        [TrackingReference]
        string outcomeReference { get; set; }

        /// <summary>
        /// Both reference lists are settable and may be null when unset, so readers should check
        /// for null before iterating.
        /// </summary>
        [TypeScriptOptional]
        List<string> incomingLinkReferences { get; set; }

        [TypeScriptOptional]
        List<string> outgoingLinkReferences { get; set; }

    }

    [GenerateCodeAttribute("ObjectModel/Workflow/Process/processClasses.json")]
    [Component(LookupTypes.Interface)]
    public interface IArtefactNodeUI : IArtefactUI, IValidatedComponent, IComponent
    {
        int x { get; set; }

        int y { get; set; }

        string icon { get; set; }

        [TypeScriptOptional]
        int labelX { get; set; }

        [TypeScriptOptional]
        int labelY { get; set; }

        [TypeScriptOptional]
        bool showLabel { get; set; }

        /// <summary>
        /// Ports are split into four lists by side, and IArtefactNodePort holds no side of its own.
        /// Moving a port to another side means removing it from one list and adding it to another.
        /// </summary>
        List<IArtefactNodePort> topPorts { get; set; }

        List<IArtefactNodePort> leftPorts { get; set; }

        List<IArtefactNodePort> bottomPorts { get; set; }

        List<IArtefactNodePort> rightPorts { get; set; }

    }

    /// <summary>
    /// IChildType has no constraint, so children may hold any type; IActivity binds it to IEvent.
    /// </summary>
    [GenerateCodeAttribute("ObjectModel/Workflow/Process/processClasses.json")]
    [Component(LookupTypes.Interface)]
    public interface IArtefactNode<IConfigurationType, IUIType, IChildType> : IArtefact<IConfigurationType, IUIType>, INamedObject, IValidatedComponent, IComponent
    {
        [PropertyDefinition(IsComponent = true)]
        List<IChildType> children { get; set; }

    }

    [GenerateCodeAttribute("ObjectModel/Workflow/Process/processClasses.json")]
    [Component(LookupTypes.Interface)]
    public interface IArtefactUI : IValidatedComponent, IComponent
    {
        string template { get; set; }

    }

    /// <summary>
    /// ui and configuration are typed by the generic parameters, so each concrete artefact chooses
    /// its own UI and settings interfaces, as IActivity does with IActivityUI and
    /// IActivityConfiguration.
    /// </summary>
    [GenerateCodeAttribute("ObjectModel/Workflow/Process/processClasses.json")]
    [Component(LookupTypes.Interface)]
    public interface IArtefact<IConfigurationType, IUIType> : INamedObject, IValidatedComponent, IComponent
    {
        [PropertyDefinition(IsComponent = false)]
        [TypeScriptOptional]
        IUIType ui { get; set; }

        [PropertyDefinition(IsComponent = false)]
        [TypeScriptOptional]
        IConfigurationType configuration { get; set; }

    }

    [GenerateCodeAttribute("ObjectModel/Workflow/Process/processClasses.json")]
    [Component(LookupTypes.Interface)]
    public interface INamedObject : IValidatedComponent, IComponent
    {
        string systemName { get; set; }

        [TypeScriptOptional]
        string title { get; set; }

        [TypeScriptOptional]
        bool customTitle { get; set; }

        [TypeScriptOptional]
        string description { get; set; }

        [TypeScriptOptional]
        string notes { get; set; }

    }

    [GenerateCodeAttribute("ObjectModel/Workflow/Process/processClasses.json")]
    [Component(LookupTypes.Interface)]
    public interface IProcessUI : IValidatedComponent, IComponent
    {
        [TypeScriptOptional]
        int top { get; set; }

        [TypeScriptOptional]
        int left { get; set; }

    }

    /// <summary>
    /// IProcess does not extend IArtefact. It declares configuration and ui itself and adds nodes
    /// and links, whose element types are open type parameters with no constraints.
    /// </summary>
    [GenerateCodeAttribute("ObjectModel/Workflow/Process/processClasses.json")]
    [Component(LookupTypes.Interface)]
    public interface IProcess<IConfigurationType, IUIType, INodeType, ILinkType> : INamedObject, IValidatedComponent, IComponent
    {
        [PropertyDefinition(IsComponent = true)]
        List<INodeType> nodes { get; set; }

        [PropertyDefinition(IsComponent = true)]
        List<ILinkType> links { get; set; }

        [PropertyDefinition(IsComponent = false)]
        IConfigurationType configuration { get; set; }

        [PropertyDefinition(IsComponent = false)]
        IUIType ui { get; set; }

        [PropertyDefinition(IsComponent = false)]
        [ExternalReferenceDefinitions]
        List<IExternalReferenceDefinition> externalReferenceDefinitions { get; set; }

        [PropertyDefinition(IsComponent = false)]
        [TrackedReferenceList]
        [ClientSideOnly]
        List<ITrackedReference> trackedReferences { get; set; }

        [PropertyDefinition(IsComponent = false)]
        List<IErrorInformation> errors { get; set; }
    }
}
