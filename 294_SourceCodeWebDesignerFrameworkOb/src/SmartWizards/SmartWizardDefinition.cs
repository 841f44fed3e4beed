namespace SourceCode.WebDesigner.Framework.ObjectModel.Workflow.SmartWizards
{
    using System;
    using System.ComponentModel;
    using System.Reflection;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using Process.K2Process;
    using Core;
    using Core.Collections;
    using Core.Deployment;

    using WizardPages;
    using Validation;
    using Runtime;
    using DataMappings;
    using SmartObjectMappings;
    using Events;
    using References;
    using Outcomes;
    using Datafields;
    using Exceptions;

    /// <summary>
    /// The fixed component number that the controller uses to recognise and construct this
    /// definition type.
    /// </summary>
    [Component(60001)]
    public class SmartWizardDefinition : SmartObjectWizardDefinition
    {
        /// <summary>
        /// Design-Time Property: Holds a collection of <see cref="SourceCode.WebDesigner.Framework.ObjectModel.Workflow.SmartWizards.WizardPages.SmartWizardPage"/> objects which define the pages for the SmartWizard itself.
        /// </summary>
        public VariantListCollection<WizardPages.SmartWizardPage> pages
        {
            get; set;
        }

        /// <summary>
        /// Design-Time Property: Holds a collection of <see cref="SourceCode.WebDesigner.Framework.ObjectModel.Workflow.SmartWizards.Validation.SmartWizardValidation"/> objects which define the validations for the SmartWizard itself.
        /// </summary>
        public VariantListCollection<Validation.SmartWizardValidation> validations
        {
            get; set;
        }

        /// <summary>
        /// Design-Time Property: Holds the <see cref="SourceCode.WebDesigner.Framework.ObjectModel.Workflow.SmartWizards.Runtime.SmartWizardRuntime"/> definition for the SmartWizard.
        /// </summary>
        public Runtime.SmartWizardRuntime runtime
        {
            get; set;
        }

        /// <summary>
        /// Design-Time Property: Holds a collection of <see cref="SourceCode.WebDesigner.Framework.ObjectModel.Workflow.SmartWizards.DataMappings.DataMappingSet"/> objects which define how Smartforms can be populated with data when the SmartWizard loads.
        /// </summary>
        public VariantListCollection<DataMappings.DataMappingSet> dataMappingSets
        {
            get; set;
        }

        /// <summary>
        /// Design-Time Property: Holds a collection of <see cref="SourceCode.WebDesigner.Framework.ObjectModel.Workflow.SmartWizards.SmartObjectMappings.SmartObjectMapping"/> objects which define how SmartObjects can be used for data entry in the SmartWizard.
        /// </summary>
        public VariantListCollection<SmartObjectMappings.SmartObjectMapping> smartObjectMappings
        {
            get; set;
        }

        /// <summary>
        /// Design-Time Property: Holds a collection of <see cref="SourceCode.WebDesigner.Framework.ObjectModel.Workflow.SmartWizards.Events.SmartWizardDefinitionEvent"/> objects which define the point in the lifecycle of the SmartWizard the events run.
        /// </summary>
        public VariantListCollection<Events.SmartWizardDefinitionEvent> events
        {
            get; set;
        }

        /// <summary>
        /// Design-Time Property: Holds a collection of <see cref="SourceCode.WebDesigner.Framework.ObjectModel.Workflow.SmartWizards.References.Reference"/> objects which define objects which have to be referenced at design time so that they can be built as part of the process.
        /// </summary>
        public VariantListCollection<References.Reference> references
        {
            get; set;
        }

        /// <summary>
        /// Design-Time Property: Holds a collection of <see cref="SourceCode.WebDesigner.Framework.ObjectModel.Workflow.SmartWizards.Outcomes.OutcomeRule"/> objects which define rules that run after SmartForms are submitted.
        /// </summary>
        public VariantListCollection<Outcomes.OutcomeRule> rules
        {
            get; set;
        }

        /// <summary>
        /// Design-Time Property: Holds a collection of <see cref="SourceCode.WebDesigner.Framework.ObjectModel.Workflow.SmartWizards.Datafields.Datafield"/> objects which define data available in the SmartWizard that can be used for evaluation
        /// </summary>
        public VariantListCollection<Datafields.Datafield> dataFields
        {
            get; set;
        }

        /// <summary>
        /// Design-Time Property: Holds the <see cref="SourceCode.WebDesigner.Framework.ObjectModel.Workflow.SmartWizards.Exceptions.SmartWizardExceptions"/> definition which defines what exceptions should occur on what SmartObject methods.
        /// </summary>
        public Exceptions.SmartWizardExceptions exceptions
        {
            get; set;
        }

        /// <summary>
        /// Design-Time Property: Holds the token for the file that contains all of the resources.
        /// </summary>
        public string resourceHash
        {
            get; set;
        }

        /// <summary>
        /// Design-Time Property: Holds the filename of the resource file.
        /// </summary>
        public string resourceFile
        {
            get; set;
        }

        /// <summary>
        /// Design-Time Property: Holds the token for the Async event definition to be executed after the Smartwizard has finished its run and all records are created.
        /// </summary>
        public string asyncServerEvent
        {
            get; set;
        }

        /// <summary>
        /// Design-Time Property: Holds the token that indicates if the processing of the smartwizzard should continue on errors or stop.
        /// </summary>
        public string continueOnError
        {
            get; set;
        }

        /// <summary>
        /// Design-Time Property: Indicates whether this configuration is a custom configuration.
        /// </summary>
        public bool isCustom
        {
            get; set;
        }

        /// <summary>
        ///  Design-Time Property: Holds the token to indicate if Required field validation on datafields is active 
        /// </summary>
        public string requiredFieldsValidation
        {
            get; set;
        }

        [JsonIgnore]
        public dynamic parent { get; set; }

        /// <summary>
        /// Empty definition, used when no stored JSON exists.
        /// </summary>
        public SmartWizardDefinition()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Builds the definition from a stored JSON definition. A null jsonObject gives the same
        /// empty state as the parameterless constructor, with all collections and sub-objects
        /// created.
        /// </summary>
        public SmartWizardDefinition(ComponentController controller, dynamic parent, JObject jsonObject) : base(controller, (object)parent, jsonObject)
        {

            // Kept on this class and marked JsonIgnore so the back-reference is not written out
            // when the definition is serialized.
            this.parent = parent;


            if (jsonObject != null)
            {
                dynamic jsonData = jsonObject;

                // Process each property
                pages = controller.CreateVariantList<WizardPages.SmartWizardPage>(this, jsonData.pages);
                validations = controller.CreateVariantList<Validation.SmartWizardValidation>(this, jsonData.validations);

                // Runtime Stuffs
                int componentId = controller.GetComponentId(jsonData.runtime, typeof(SourceCode.WebDesigner.Framework.ObjectModel.Workflow.SmartWizards.Runtime.SmartWizardRuntime));
                if (componentId > 0)
                {
                    // Load the component
                    runtime = controller.GetObject<Runtime.SmartWizardRuntime>(this, jsonData.runtime, componentId);
                }
                else
                {
                    runtime = new Runtime.SmartWizardRuntime(controller, this, jsonData.runtime);
                }
                dataMappingSets = controller.CreateVariantList<DataMappings.DataMappingSet>(this, jsonData.dataMappingSets);
                smartObjectMappings = controller.CreateVariantList<SmartObjectMappings.SmartObjectMapping>(this, jsonData.smartObjectMappings);
                events = controller.CreateVariantList<Events.SmartWizardDefinitionEvent>(this, jsonData.events);
                references = controller.CreateVariantList<References.Reference>(this, jsonData.references);
                rules = controller.CreateVariantList<Outcomes.OutcomeRule>(this, jsonData.rules);
                dataFields = controller.CreateVariantList<Datafields.Datafield>(this, jsonData.dataFields);

                // Same rule as for runtime: a positive component id loads the registered
                // exceptions type, anything else builds the base SmartWizardExceptions directly.
                int exceptionComponentId = controller.GetComponentId(jsonData.exceptions, typeof(SourceCode.WebDesigner.Framework.ObjectModel.Workflow.SmartWizards.Exceptions.SmartWizardExceptions));
                if (exceptionComponentId > 0)
                {
                    // Load the component
                    exceptions = controller.GetObject<Exceptions.SmartWizardExceptions>(this, jsonData.exceptions, exceptionComponentId);
                }
                else
                {
                    exceptions = new Exceptions.SmartWizardExceptions(controller, this, jsonData.exceptions);
                }
                // Each scalar is read only when the JSON carries it; a missing key yields null
                // from the dynamic JObject and falls through to the property's type default, so
                // absent settings load as null strings and false.
                resourceHash = jsonData.resourceHash != null ? jsonData.resourceHash : GetDefaultValue("resourceHash");
                resourceFile = jsonData.resourceFile != null ? jsonData.resourceFile : GetDefaultValue("resourceFile");
                asyncServerEvent = jsonData.asyncServerEvent != null ? jsonData.asyncServerEvent : GetDefaultValue("asyncServerEvent");
                continueOnError = jsonData.continueOnError != null ? jsonData.continueOnError : GetDefaultValue("continueOnError");
                // isCustom is a bool, so the fallback from GetDefaultValue is a boxed false, made
                // by Activator.CreateInstance; the string properties above fall back to null
                // instead.
                isCustom = jsonData.isCustom != null ? jsonData.isCustom : GetDefaultValue("isCustom");
                requiredFieldsValidation = jsonData.requiredFieldsValidation != null ? jsonData.requiredFieldsValidation : GetDefaultValue("requiredFieldsValidation");

                // The component number comes from the Component attribute of the runtime type, so
                // a subclass carrying its own attribute reports its own number rather than 60001.
                ComponentAttribute attr = GetType().GetCustomAttribute<ComponentAttribute>();
                if (attr != null)
                {
                    this.componentId = attr.ComponentId;
                }

            }
            else
            {
                InitializeComponent();
            }


        }

        /// <summary>
        /// Starts every collection empty and every sub-object with its default, so a new definition
        /// never holds a null collection, runtime or exceptions, and stamps the component number
        /// from the attribute as the JSON path does.
        /// </summary>
        private void InitializeComponent()
        {
            pages = new VariantListCollection<WizardPages.SmartWizardPage>();
            validations = new VariantListCollection<Validation.SmartWizardValidation>();
            runtime = new Runtime.SmartWizardRuntime();
            dataMappingSets = new VariantListCollection<DataMappings.DataMappingSet>();
            smartObjectMappings = new VariantListCollection<SmartObjectMappings.SmartObjectMapping>();
            events = new VariantListCollection<Events.SmartWizardDefinitionEvent>();
            references = new VariantListCollection<References.Reference>();
            rules = new VariantListCollection<Outcomes.OutcomeRule>();
            dataFields = new VariantListCollection<Datafields.Datafield>();
            exceptions = new Exceptions.SmartWizardExceptions();
            ComponentAttribute attr = GetType().GetCustomAttribute<ComponentAttribute>();
            if (attr != null)
            {
                this.componentId = attr.ComponentId;
            }

        }

        /// <summary>
        /// Returns the default of a property's declared type by reflection: a new zeroed instance
        /// for value types (false for a bool), null for reference types. The name must match a
        /// public property exactly, or GetProperty returns null and the next line throws.
        /// </summary>
        private object GetDefaultValue(string propName)
        {
            Type dt = GetType().GetProperty(propName).PropertyType;
            if (dt.IsValueType)
            {
                return Activator.CreateInstance(dt);
            }
            return null;
        }
    }
}
