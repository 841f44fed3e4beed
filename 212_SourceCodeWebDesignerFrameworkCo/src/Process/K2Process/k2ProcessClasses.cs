using SourceCode.WebDesigner.Framework.CodeGen.Core.Attributes;
using SourceCode.WebDesigner.Framework.CodeGen.Core.Deployment;
using SourceCode.WebDesigner.Framework.CodeGen.Core.ConfiguredRules;
using SourceCode.WebDesigner.Framework.CodeGen.Core.ConfiguredSmartFields;
using SourceCode.WebDesigner.Framework.CodeGen.Core.Model;
using System;
using System.Collections.Generic;
#pragma warning disable 108, 114
namespace SourceCode.WebDesigner.Framework.CodeGen.Workflow.Process.K2Process
{
    #region Interface IDataField
    /// <summary>
    /// The Component attribute names its handler only through an assembly-qualified type string, so
    /// the compiler cannot check it. Renaming, moving or re-signing that handler class must be
    /// mirrored here by hand, as with the other handler strings in this file.
    /// </summary>
    [GenerateCode(@"ObjectModel/Workflow/Process/k2Process/k2ProcessClasses.json")]
    [Component(LookupTypes.IDataField, @"SourceCode.WebDesigner.Deployment.K2Process.DataFields.DataFieldHandler, SourceCode.WebDesigner.Deployment.K2Process, Version=4.0.0.0, Culture=neutral, PublicKeyToken=16a2c5aaaa1b130d", AuthoringTypes = new string[] {@"SourceCode.Workflow.Authoring.DataField"})]
    public interface IDataField : IValidatedComponent, IComponent
    {
        // Declared with new, so this property hides a member of the same name from an inherited
        // interface. Code holding the object as IDataField sees DataFieldTypes, code holding it
        // through the base interface sees the base member, and an implementer may need to supply
        // both.
        [EnumLookupBinding("displayType")]
        [DefaultValueHandling]
        [RequiredProperty()]
        new DataFieldTypes type
        {
            get;
            set;
        }

        [TypeScriptOptional]
        string dataFieldControl
        {
            get;
            set;
        }

        // dataFieldControl and dataFieldControlReference are two independent strings, and only
        // this one is marked TrackingReference. Nothing in the interface keeps the two in step.
        [TrackingReference()]
        [TypeScriptOptional]
        string dataFieldControlReference
        {
            get;
            set;
        }

        // Required, unlike every other member of IDataField apart from type.
        [RequiredProperty()]
        string title
        {
            get;
            set;
        }

        [TypeScriptOptional()]
        string categoryTitle
        {
            get;
            set;
        }

        [TypeScriptOptional()]
        string description
        {
            get;
            set;
        }

        [TypeScriptOptional()]
        bool hidden
        {
            get;
            set;
        }

        [TypeScriptOptional()]
        bool onDemand
        {
            get;
            set;
        }

        [TypeScriptOptional()]
        bool audit
        {
            get;
            set;
        }

        [TypeScriptOptional()]
        bool shared
        {
            get;
            set;
        }

        [TypeScriptOptional()]
        bool isXMLDataField
        {
            get;
            set;
        }

        [TypeScriptOptional()]
        bool isEmptyValue
        {
            get;
            set;
        }

        [TypeScriptOptional()]
        bool manuallySetEmptyCheckbox
        {
            get;
            set;
        }

        // The field's value is held in four typed slots beside type. Nothing here ties the slot in
        // use to type. The bool, decimal and DateTime slots are value types and can never be null,
        // so "no value" cannot be told apart from false, 0 or a default date by the slot alone;
        // isEmptyValue and manuallySetEmptyCheckbox are separate flags for that.
        [TypeScriptOptional()]
        string stringValue
        {
            get;
            set;
        }

        // decimal rather than double, so base-ten amounts such as 0.1 are stored exactly.
        [TypeScriptOptional()]
        decimal numberValue
        {
            get;
            set;
        }

        [TypeScriptOptional()]
        bool boolValue
        {
            get;
            set;
        }

        [TypeScriptOptional()]
        System.DateTime dateTimeValue
        {
            get;
            set;
        }

        [TypeScriptOptional()]
        DataFieldScope scope
        {
            get;
            set;
        }

        [TypeScriptOptional()]
        string schema
        {
            get;
            set;
        }

        [TypeScriptOptional()]
        bool systemField
        {
            get;
            set;
        }
    }
    #endregion

    #region Interface IDeadline
    /// <summary>
    /// Like IDataField, bound to its handler and authoring type only by strings in the Component
    /// attribute.
    /// </summary>
    [GenerateCode(@"ObjectModel/Workflow/Process/k2Process/k2ProcessClasses.json")]
    [Component(LookupTypes.DeadLine, @"SourceCode.WebDesigner.Deployment.K2Process.Activities.DeadLineHandler, SourceCode.WebDesigner.Deployment.K2Process, Version=4.0.0.0, Culture=neutral, PublicKeyToken=16a2c5aaaa1b130d", AuthoringTypes = new string[] {@"SourceCode.Workflow.Design.Escalations.DefaultEscalation"})]
    public interface IDeadline : IValidatedComponent, IComponent
    {
        [TypeScriptOptional()]
        string heading
        {
            get;
            set;
        }

        [TypeScriptOptional()]
        bool repeatReminder
        {
            get;
            set;
        }

        // All three action objects can be set at the same time. Which one applies is given by the
        // separate actionType enum, not by which of deadlineRedirectAction, deadlineEmailAction
        // and deadlineSmoAction is non-null.
        [TypeScriptOptional()]
        IDeadlineRedirectAction deadlineRedirectAction
        {
            get;
            set;
        }

        [TypeScriptOptional()]
        IDeadlineEmailAction deadlineEmailAction
        {
            get;
            set;
        }

        [TypeScriptOptional()]
        IDeadlineSmartObjectAction deadlineSmoAction
        {
            get;
            set;
        }

        [TypeScriptOptional()]
        DeadlineActionType actionType
        {
            get;
            set;
        }

        // The deadline time has two sets of members: specificDate, and the four offset parts
        // expressDays to expressSeconds. Each is an IExpression rather than a number, so any part
        // can be computed when the workflow runs. dateChecked and timeChecked are plain flags kept
        // beside them.
        [TypeScriptOptional()]
        SourceCode.WebDesigner.Framework.CodeGen.Core.ConfiguredSmartFields.IExpression specificDate
        {
            get;
            set;
        }

        // The offset parts are stored separately and never summed or normalised here. For example,
        // 1 day plus 30 hours stays as exactly those two values.
        [TypeScriptOptional()]
        SourceCode.WebDesigner.Framework.CodeGen.Core.ConfiguredSmartFields.IExpression expressDays
        {
            get;
            set;
        }

        [TypeScriptOptional()]
        SourceCode.WebDesigner.Framework.CodeGen.Core.ConfiguredSmartFields.IExpression expressHours
        {
            get;
            set;
        }

        [TypeScriptOptional()]
        SourceCode.WebDesigner.Framework.CodeGen.Core.ConfiguredSmartFields.IExpression expressMinutes
        {
            get;
            set;
        }

        [TypeScriptOptional()]
        SourceCode.WebDesigner.Framework.CodeGen.Core.ConfiguredSmartFields.IExpression expressSeconds
        {
            get;
            set;
        }

        // noDeadline is an independent flag; setting it does not clear any of the time expressions
        // above.
        [TypeScriptOptional()]
        bool noDeadline
        {
            get;
            set;
        }

        [TypeScriptOptional()]
        bool expireActiveSubWorkflow
        {
            get;
            set;
        }

        [TypeScriptOptional()]
        bool dateChecked
        {
            get;
            set;
        }

        [TypeScriptOptional()]
        bool timeChecked
        {
            get;
            set;
        }

        // Working hours take four members: the withinWorkingHoursOnly switch, the
        // isDefaultWorkingHours flag, a fixed workingHours string and an expression-based
        // dynamicWorkingHours. Nothing here rules out setting both the fixed and the dynamic form
        // at once.
        [TypeScriptOptional()]
        bool withinWorkingHoursOnly
        {
            get;
            set;
        }

        [TypeScriptOptional()]
        bool isDefaultWorkingHours
        {
            get;
            set;
        }

        [TypeScriptOptional()]
        string workingHours
        {
            get;
            set;
        }

        [TypeScriptOptional()]
        SourceCode.WebDesigner.Framework.CodeGen.Core.ConfiguredSmartFields.IExpression dynamicWorkingHours
        {
            get;
            set;
        }

        // waitForDeadline and expireOnDeadline are separate booleans, so as far as this interface
        // goes both may be true together.
        [TypeScriptOptional()]
        bool waitForDeadline
        {
            get;
            set;
        }

        [TypeScriptOptional()]
        bool expireOnDeadline
        {
            get;
            set;
        }

        // A plain string with no TrackingReference mark, unlike the reference members of
        // IDataField and IItemReference.
        [TypeScriptOptional()]
        string outcomeReference
        {
            get;
            set;
        }

        // reminderActionType and repetition sit beside the earlier repeatReminder flag; none of
        // the three constrains the others.
        [TypeScriptOptional()]
        ReminderActionType reminderActionType
        {
            get;
            set;
        }

        [TypeScriptOptional()]
        IDeadlineRepetition repetition
        {
            get;
            set;
        }

        // Marked ClientSideOnly; of all the interfaces here, this is the only member that carries
        // that attribute.
        [ClientSideOnly()]
        [TypeScriptOptional()]
        bool isExpanded
        {
            get;
            set;
        }
    }
    #endregion

    #region Interface IDeadlineEmailAction
    /// <summary>
    /// Has no handler string (LookupTypes.Undefined) and lives only as the deadlineEmailAction of
    /// an IDeadline.
    /// </summary>
    [GenerateCode(@"ObjectModel/Workflow/Process/k2Process/k2ProcessClasses.json")]
    [Component(LookupTypes.Undefined)]
    public interface IDeadlineEmailAction : IValidatedComponent, IComponent
    {
        [TypeScriptOptional()]
        SourceCode.WebDesigner.Framework.CodeGen.Core.ConfiguredSmartFields.IExpression repeatDays
        {
            get;
            set;
        }

        [TypeScriptOptional()]
        SourceCode.WebDesigner.Framework.CodeGen.Core.ConfiguredSmartFields.IExpression repeatHours
        {
            get;
            set;
        }

        [TypeScriptOptional()]
        SourceCode.WebDesigner.Framework.CodeGen.Core.ConfiguredSmartFields.IExpression repeatMinutes
        {
            get;
            set;
        }

        [TypeScriptOptional()]
        SourceCode.WebDesigner.Framework.CodeGen.Core.ConfiguredSmartFields.IExpression repeatSeconds
        {
            get;
            set;
        }

        /// <summary>
        /// The repeat count is named repeatAmount here but repeatCount in IDeadlineRepetition,
        /// although the other repeat members share names. Code copying between the two types must
        /// map this pair by hand.
        /// </summary>
        [TypeScriptOptional()]
        SourceCode.WebDesigner.Framework.CodeGen.Core.ConfiguredSmartFields.IExpression repeatAmount
        {
            get;
            set;
        }

        [TypeScriptOptional()]
        bool repeatInfinitely
        {
            get;
            set;
        }

        /// <summary>
        /// The email content comes from the Events.Email namespace's IEmailConfiguration, which is
        /// why the full type name is written out.
        /// </summary>
        [TypeScriptOptional()]
        SourceCode.WebDesigner.Framework.CodeGen.Workflow.Process.K2Process.Events.Email.IEmailConfiguration emailConfiguration
        {
            get;
            set;
        }
    }
    #endregion

    #region Interface IDeadlineRedirectAction
    [GenerateCode(@"ObjectModel/Workflow/Process/k2Process/k2ProcessClasses.json")]
    [Component(LookupTypes.Undefined)]
    public interface IDeadlineRedirectAction : IValidatedComponent, IComponent
    {
        /// <summary>
        /// Each destination is an IExpression, so a redirect target can be resolved at run time.
        /// The settable List means the whole list may be replaced or left null.
        /// </summary>
        [TypeScriptOptional()]
        System.Collections.Generic.List<SourceCode.WebDesigner.Framework.CodeGen.Core.ConfiguredSmartFields.IExpression> destinations
        {
            get;
            set;
        }
    }
    #endregion

    #region Interface IDeadlineRepetition
    /// <summary>
    /// Used as IDeadline.repetition. Its repeat interval is again split into day, hour, minute and
    /// second expressions with no normalisation.
    /// </summary>
    [GenerateCode(@"ObjectModel/Workflow/Process/k2Process/k2ProcessClasses.json")]
    [Component(LookupTypes.Undefined)]
    public interface IDeadlineRepetition : IValidatedComponent, IComponent
    {
        [TypeScriptOptional()]
        SourceCode.WebDesigner.Framework.CodeGen.Core.ConfiguredSmartFields.IExpression repeatDays
        {
            get;
            set;
        }

        [TypeScriptOptional()]
        SourceCode.WebDesigner.Framework.CodeGen.Core.ConfiguredSmartFields.IExpression repeatHours
        {
            get;
            set;
        }

        [TypeScriptOptional()]
        SourceCode.WebDesigner.Framework.CodeGen.Core.ConfiguredSmartFields.IExpression repeatMinutes
        {
            get;
            set;
        }

        [TypeScriptOptional()]
        SourceCode.WebDesigner.Framework.CodeGen.Core.ConfiguredSmartFields.IExpression repeatSeconds
        {
            get;
            set;
        }

        [TypeScriptOptional()]
        SourceCode.WebDesigner.Framework.CodeGen.Core.ConfiguredSmartFields.IExpression repeatCount
        {
            get;
            set;
        }

        [TypeScriptOptional()]
        bool repeatInfinitely
        {
            get;
            set;
        }
    }
    #endregion

    #region Interface IDeadlineSmartObjectAction
    [GenerateCode(@"ObjectModel/Workflow/Process/k2Process/k2ProcessClasses.json")]
    [Component(LookupTypes.Undefined)]
    public interface IDeadlineSmartObjectAction : IValidatedComponent, IComponent
    {
        /// <summary>
        /// Marked IsComponent = false, as are inputs and returns, while filter is marked
        /// IsComponent = true. Keep that flag when adding members of this kind.
        /// </summary>
        [PropertyDefinition(IsComponent = false)]
        System.Collections.Generic.Dictionary<string, SourceCode.WebDesigner.Framework.CodeGen.Core.ConfiguredSmartFields.IExpression> savedUIValues
        {
            get;
            set;
        }

        /// <summary>
        /// Like smartObjectCategory, smartObjectMethodReference and returnType, this member has no
        /// TypeScriptOptional mark, unlike the other members of IDeadlineSmartObjectAction.
        /// </summary>
        SourceCode.WebDesigner.Framework.CodeGen.Core.ConfiguredSmartFields.IExpression smartObjectReference
        {
            get;
            set;
        }

        /// <summary>
        /// An int category; no range or meaning for its values is given here.
        /// </summary>
        int smartObjectCategory
        {
            get;
            set;
        }

        SourceCode.WebDesigner.Framework.CodeGen.Core.ConfiguredSmartFields.IExpression smartObjectMethodReference
        {
            get;
            set;
        }

        [TypeScriptOptional()]
        SourceCode.WebDesigner.Framework.CodeGen.Core.ConfiguredSmartFields.IExpression smartObjectIdentifierReference
        {
            get;
            set;
        }

        [PropertyDefinition(IsComponent = true)]
        [TypeScriptOptional()]
        SourceCode.WebDesigner.Framework.CodeGen.Core.ConfiguredRules.IConfiguredFilter filter
        {
            get;
            set;
        }

        /// <summary>
        /// inputs and returns are keyed by string, each mapping to a collection of property-mapper
        /// rows from the SmartWizard namespace.
        /// </summary>
        [PropertyDefinition(IsComponent = false)]
        [TypeScriptOptional()]
        System.Collections.Generic.Dictionary<string, SourceCode.WebDesigner.Framework.CodeGen.Workflow.Process.K2Process.Events.SmartWizard.IPropertyMapperRowValueCollection> inputs
        {
            get;
            set;
        }

        [PropertyDefinition(IsComponent = false)]
        [TypeScriptOptional()]
        System.Collections.Generic.Dictionary<string, SourceCode.WebDesigner.Framework.CodeGen.Workflow.Process.K2Process.Events.SmartWizard.IPropertyMapperRowValueCollection> returns
        {
            get;
            set;
        }

        /// <summary>
        /// returnType comes with the optional itemReference and listOptions; no rule here links a
        /// given return type to either of them being set.
        /// </summary>
        SmartObjectEscalationActionReturnTypes returnType
        {
            get;
            set;
        }

        [TypeScriptOptional()]
        string itemReference
        {
            get;
            set;
        }

        [TypeScriptOptional()]
        ISmartObjectListOptions listOptions
        {
            get;
            set;
        }
    }
    #endregion

    #region Interface IDestinationSet
    /// <summary>
    /// One handler string serves two authoring types, so a change to it affects both.
    /// </summary>
    [GenerateCode(@"ObjectModel/Workflow/Process/k2Process/k2ProcessClasses.json")]
    [Component(LookupTypes.DestinationSet, @"SourceCode.WebDesigner.Deployment.K2Process.Activities.Destinations.DestinationSetHandler, SourceCode.WebDesigner.Deployment.K2Process, Version=4.0.0.0, Culture=neutral, PublicKeyToken=16a2c5aaaa1b130d", AuthoringTypes = new string[] {@"SourceCode.Workflow.Design.SimpleRules.DestinationSet", @"SourceCode.Workflow.Design.Shapes.UserTaskDestinationSet"})]
    public interface IDestinationSet : IValidatedComponent, IComponent
    {
        [RequiredProperty()]
        string title
        {
            get;
            set;
        }

        [TypeScriptOptional()]
        System.Collections.Generic.List<SourceCode.WebDesigner.Framework.CodeGen.Core.ConfiguredSmartFields.IExpression> destinationItems
        {
            get;
            set;
        }

        [TypeScriptOptional()]
        bool isRecipient
        {
            get;
            set;
        }
    }
    #endregion

    #region Interface IEvent
    /// <summary>
    /// title is not declared in IEvent itself. The type-level RequiredProperty names it by string,
    /// so renaming the inherited title member needs this string changed too.
    /// </summary>
    [GenerateCode(@"ObjectModel/Workflow/Process/k2Process/k2ProcessClasses.json")]
    [Component(LookupTypes.Base)]
    [RequiredProperty(Name = @"title")]
    public interface IEvent : IArtefact<IEventConfiguration, IEventUI>, INamedObject, IValidatedComponent, IComponent
    {
        /// <summary>
        /// Redeclared with new over the member inherited through IArtefact, as wizardDefinition is
        /// below.
        /// </summary>
        new int wizardId
        {
            get;
            set;
        }

        [TypeScriptOptional()]
        new IWizardDefinition wizardDefinition
        {
            get;
            set;
        }
    }
    #endregion

    #region Interface IEventConfiguration
    [GenerateCode(@"ObjectModel/Workflow/Process/k2Process/k2ProcessClasses.json")]
    [Component(LookupTypes.Base)]
    public interface IEventConfiguration : IConfiguration, IValidatedComponent, IComponent
    {
        /// <summary>
        /// The only member of IEventConfiguration; its other members come from IConfiguration.
        /// </summary>
        [TypeScriptOptional()]
        IExceptionSettings exceptionSettings
        {
            get;
            set;
        }
    }
    #endregion

    #region Interface IEventUI
    [GenerateCode(@"ObjectModel/Workflow/Process/k2Process/k2ProcessClasses.json")]
    [Component(LookupTypes.Undefined)]
    public interface IEventUI : IArtefactUI, IValidatedComponent, IComponent
    {
        string icon
        {
            get;
            set;
        }
    }
    #endregion

    #region Interface IExceptionSettings
    /// <summary>
    /// Unlike every other interface in this file, it derives only from IComponent and not from
    /// IValidatedComponent.
    /// </summary>
    [GenerateCode(@"ObjectModel/Workflow/Process/k2Process/k2ProcessClasses.json")]
    [Component(LookupTypes.ExceptionSettings)]
    public interface IExceptionSettings : IComponent
    {
        bool continueOnException
        {
            get;
            set;
        }

        /// <summary>
        /// The System.ComponentModel DefaultValue attribute only records true as the default for
        /// tools and serializers; it does not assign it. An implementing class has to initialise
        /// logException to true itself for that default to hold.
        /// </summary>
        [System.ComponentModel.DefaultValue(true)]
        bool logException
        {
            get;
            set;
        }

        bool sendEmail
        {
            get;
            set;
        }

        bool executeSmartObject
        {
            get;
            set;
        }
    }
    #endregion

    #region Interface IExpectedDuration
    /// <summary>
    /// Plain ints, unlike the expression-based deadline offsets, with no range rule here. 90
    /// minutes is stored as 90, not as 1 hour and 30 minutes.
    /// </summary>
    [GenerateCode(@"ObjectModel/Workflow/Process/k2Process/k2ProcessClasses.json")]
    [Component(LookupTypes.ActivityDuration)]
    public interface IExpectedDuration : IValidatedComponent, IComponent
    {
        [TypeScriptOptional()]
        int days
        {
            get;
            set;
        }

        [TypeScriptOptional()]
        int hours
        {
            get;
            set;
        }

        [TypeScriptOptional()]
        int minutes
        {
            get;
            set;
        }

        [TypeScriptOptional()]
        int seconds
        {
            get;
            set;
        }
    }
    #endregion

    #region Interface IExternalReferencePropertyReference
    [GenerateCode(@"ObjectModel/Workflow/Process/k2Process/k2ProcessClasses.json")]
    [Component(LookupTypes.ExternalReferencePropertyReference)]
    public interface IExternalReferencePropertyReference : IValidatedComponent, IComponent
    {
        /// <summary>
        /// Only propertyReference is tracked; propertySystemName is a plain string that nothing
        /// here keeps in step with it.
        /// </summary>
        [TrackingReference()]
        string propertyReference
        {
            get;
            set;
        }

        string propertySystemName
        {
            get;
            set;
        }
    }
    #endregion

    #region Interface IItemReference
    /// <summary>
    /// Each GetterBinding names a tracked member declared below (methodReference,
    /// smartObjectReference), a property read through it (systemName), a string type and a getter
    /// name, and both are flagged IsPropertyReference. Renaming either member must be mirrored in
    /// these strings.
    /// </summary>
    [GenerateCode(@"ObjectModel/Workflow/Process/k2Process/k2ProcessClasses.json")]
    [Component(LookupTypes.ExternalReference)]
    [GetterBinding("methodReference", "systemName", TypeScriptTypes.@string, "smartObjectMethod", IsPropertyReference = true)]
    [GetterBinding("smartObjectReference", "systemName", TypeScriptTypes.@string, "smartObjectSystemName", IsPropertyReference = true)]
    public interface IItemReference : IValidatedComponent, IComponent
    {
        [RequiredProperty()]
        string systemName
        {
            get;
            set;
        }

        [RequiredProperty()]
        string title
        {
            get;
            set;
        }

        [TypeScriptOptional()]
        string description
        {
            get;
            set;
        }

        /// <summary>
        /// type is the fourth required member of IItemReference, after systemName and title.
        /// </summary>
        [RequiredProperty()]
        ItemReferenceItemTypes type
        {
            get;
            set;
        }

        /// <summary>
        /// objectTypes and serviceTypes carry no TypeScriptOptional mark, while objectNames between
        /// them does.
        /// </summary>
        System.Collections.Generic.List<string> objectTypes
        {
            get;
            set;
        }

        [TypeScriptOptional()]
        System.Collections.Generic.List<string> objectNames
        {
            get;
            set;
        }

        System.Collections.Generic.List<string> serviceTypes
        {
            get;
            set;
        }

        /// <summary>
        /// Marked IsComponent = false, as properties is below.
        /// </summary>
        [TypeScriptOptional()]
        [PropertyDefinition(IsComponent = false)]
        System.Collections.Generic.List<IExternalReferencePropertyReference> propertyReferences
        {
            get;
            set;
        }

        /// <summary>
        /// methodReference and smartObjectReference are both required and tracked, and are the two
        /// members the GetterBinding strings at the top of the interface point to.
        /// </summary>
        [RequiredProperty()]
        [TrackingReference()]
        string methodReference
        {
            get;
            set;
        }

        [RequiredProperty()]
        [TrackingReference()]
        string smartObjectReference
        {
            get;
            set;
        }

        [TypeScriptOptional()]
        string referenceControl
        {
            get;
            set;
        }

        [TypeScriptOptional()]
        [PropertyDefinition(IsComponent = false)]
        System.Collections.Generic.List<IItemReferenceProperty> properties
        {
            get;
            set;
        }

        [TypeScriptOptional()]
        string definition
        {
            get;
            set;
        }

        /// <summary>
        /// primary is a flag and primaryReference a separate string; nothing here requires one to
        /// be set when the other is.
        /// </summary>
        [TypeScriptOptional()]
        bool primary
        {
            get;
            set;
        }

        [TypeScriptOptional()]
        string startMode
        {
            get;
            set;
        }

        [TypeScriptOptional()]
        string primaryReference
        {
            get;
            set;
        }
    }
    #endregion
}
#pragma warning restore 108, 114
