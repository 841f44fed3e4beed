/*
 * Root model of a smart wizard, extending ISmartObjectWizardDefinition. Pages is the only member
 * marked RequiredProperty. Validations, runtime, data mapping sets, SmartObject mappings, events,
 * references, rules, data fields and exceptions are TypeScriptOptional, and every one of them is
 * flagged IsComponent = false. The remaining settings are scalars: most are strings, even where
 * they hold a flag, and only isCustom is a bool.
 */
namespace SourceCode.WebDesigner.Framework.CodeGen.Workflow.SmartWizards
{
    using SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes;
    using SourceCode.WebDesigner.Framework.CodeGen.Core.Deployment;
    using SourceCode.WebDesigner.Framework.CodeGen.Workflow.Process.K2Process;
    using SourceCode.WebDesigner.Framework.CodeGen.Workflow.SmartWizards.DataMappings;
    using SourceCode.WebDesigner.Framework.CodeGen.Workflow.SmartWizards.Datafields;
    using SourceCode.WebDesigner.Framework.CodeGen.Workflow.SmartWizards.Events;
    using SourceCode.WebDesigner.Framework.CodeGen.Workflow.SmartWizards.Exceptions;
    using SourceCode.WebDesigner.Framework.CodeGen.Workflow.SmartWizards.Outcomes;
    using SourceCode.WebDesigner.Framework.CodeGen.Workflow.SmartWizards.References;
    using SourceCode.WebDesigner.Framework.CodeGen.Workflow.SmartWizards.Runtime;
    using SourceCode.WebDesigner.Framework.CodeGen.Workflow.SmartWizards.SmartObjectMappings;
    using SourceCode.WebDesigner.Framework.CodeGen.Workflow.SmartWizards.Validation;
    using SourceCode.WebDesigner.Framework.CodeGen.Workflow.SmartWizards.WizardPages;
    using System.Collections.Generic;

    /// <summary>
    /// Registered under the SmartWizardDefinition lookup type. Child parts carry their own lookup
    /// types, such as SmartDataFieldMappingSet, DataField and Event.
    /// </summary>
    [GenerateCode("ObjectModel/Workflow/SmartWizards/smartWizardClasses.json")]
    [Component(LookupTypes.SmartWizardDefinition)]
    public interface ISmartWizardDefinition : ISmartObjectWizardDefinition
    {
        /// <summary>
        /// Gets or Sets a collection of pages for this Smart Wizard
        /// </summary>
        [PropertyDefinition(IsComponent = false)]
        [RequiredProperty]
        List<ISmartWizardPage> pages { get; set; }

        /// <summary>
        /// Gets or sets a collection of validations for this Smart Wizard
        /// </summary>
        [PropertyDefinition(IsComponent = false)]
        [TypeScriptOptional]
        List<ISmartWizardValidation> validations { get; set; }
        /// <summary>
        /// A single optional runtime object, not a list.
        /// </summary>
        [PropertyDefinition(IsComponent = false)]
        [TypeScriptOptional]
        ISmartWizardRuntime runtime { get; set; }

        /// <summary>
        /// Each entry is a named IDataMappingSet, whose own dataMappings list is required and
        /// flagged as a component.
        /// </summary>
        [TypeScriptOptional]
        [PropertyDefinition(IsComponent = false)]
        List<IDataMappingSet> dataMappingSets { get; set; }

        /// <summary>
        /// Optional list of SmartObject mappings, flagged IsComponent = false like the other
        /// collections.
        /// </summary>
        [TypeScriptOptional]
        [PropertyDefinition(IsComponent = false)]
        List<ISmartObjectMapping> smartObjectMappings { get; set; }

        /// <summary>
        /// Events whose name, type and target are each required by IsmartWizardDefinitionEvent.
        /// </summary>
        [TypeScriptOptional]
        [PropertyDefinition(IsComponent = false)]
        List<ISmartWizardDefinitionEvent> events { get; set; }

        /// <summary>
        /// Optional list of references held by the definition.
        /// </summary>
        [TypeScriptOptional]
        [PropertyDefinition(IsComponent = false)]
        List<IReference> references { get; set; }

        /// <summary>
        /// Optional list of outcome rules.
        /// </summary>
        [TypeScriptOptional]
        [PropertyDefinition(IsComponent = false)]
        List<IOutcomeRule> rules { get; set; }

        /// <summary>
        /// Data fields, each of which requires a name, title and type.
        /// </summary>
        [TypeScriptOptional]
        [PropertyDefinition(IsComponent = false)]
        List<IDatafield> dataFields { get; set; }

        /// <summary>
        /// Single exceptions object wrapping an optional list of controls.
        /// </summary>
        [TypeScriptOptional]
        [PropertyDefinition(IsComponent = false)]
        /// <summary>
        /// Gets or sets the different exception settings and overrides
        /// </summary>
        ISmartWizardExceptions exceptions { get; set; }

        /// <summary>
        /// Carries no TypeScriptOptional marker, unlike most of the scalar settings after it.
        /// </summary>
        string resourceHash { get; set; }

        /// <summary>
        /// Like resourceHash, carries no TypeScriptOptional marker.
        /// </summary>
        string resourceFile { get; set; }

        /// <summary>
        /// Optional setting held as a string.
        /// </summary>
        [TypeScriptOptional]
        string asyncServerEvent { get; set; }

        /// <summary>
        /// Typed as string, not bool, so any flag value is stored as text.
        /// </summary>
        [TypeScriptOptional]
        string continueOnError { get; set; }

        /// <summary>
        /// The only bool among the definition's settings.
        /// </summary>
        [TypeScriptOptional]
        bool isCustom { get; set; }

        /// <summary>
        /// Gets or sets a string the disabling/enabling of the required controls validation (true/false/server ("server" leaves it up to the server and event/control settings)).
        /// </summary>
        [TypeScriptOptional]
        string requiredFieldsValidation { get; set; }
    }
}
