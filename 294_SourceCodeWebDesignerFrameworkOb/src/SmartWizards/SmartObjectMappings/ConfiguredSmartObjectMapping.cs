/*
 * Builds a smart-object mapping setting from a JSON configuration object, copying each named JSON
 * field onto the property of the same name. When a field is missing, the property gets the default
 * value of its declared type through reflection, so strings end up null and the boolean ends up
 * false. The three list properties are filled from JSON arrays, or become empty lists. The
 * parameterless constructor and a null JSON object both leave every list empty and every scalar at
 * its type default, so the lists are never null after construction.
 */
namespace SourceCode.WebDesigner.Framework.ObjectModel.Workflow.SmartWizards.SmartObjectMappings
{
    using System;
    using System.Collections.Generic;
    using SourceCode.WebDesigner.Framework.ObjectModel.Core;
    using SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment;
    using Newtonsoft.Json.Linq;

    [Component]
    public class ConfiguredSmartObjectMapping
    {

        public ConfiguredSmartObjectMapping()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// This is called when a component has been added to the object model and the ConfiguredSmartObjectMapping has been loaded
        /// </summary>
        /// <param name="controller">The controller of the component and all its related components</param>
        /// <param name="parent">The parent component and its property container</param>
        /// <param name="jsonObject">The configuration information of the component</param>
        public ConfiguredSmartObjectMapping(ComponentController controller, object parent, JObject jsonObject)
        {
            if (jsonObject != null)
            {
                // Reading through dynamic yields the JSON token for a present field and null for
                // an absent one, which is what each null check below tests.
                dynamic config = jsonObject;
                this.smartObjectName = config.smartObjectName != null ? config.smartObjectName : GetDefaultValue(nameof(this.smartObjectName));
                this.methodName = config.methodName != null ? config.methodName : GetDefaultValue(nameof(this.methodName));
                this.methodType = config.methodType != null ? config.methodType : GetDefaultValue(nameof(this.methodType));
                this.targetControlName = config.targetControlName != null ? config.targetControlName : GetDefaultValue(nameof(this.targetControlName));
                this.definition = config.definition != null ? config.definition : GetDefaultValue(nameof(this.definition));
                // This is the only value-type property, so an absent isLoadReference falls back to
                // false rather than null.
                this.isLoadReference = config.isLoadReference != null ? config.isLoadReference : GetDefaultValue(nameof(this.isLoadReference));
                this.referenceMethod = config.referenceMethod != null ? config.referenceMethod : GetDefaultValue(nameof(this.referenceMethod));
                this.referenceName = config.referenceName != null ? config.referenceName : GetDefaultValue(nameof(this.referenceName));
                this.referenceSmartbject = config.referenceSmartbject != null ? config.referenceSmartbject : GetDefaultValue(nameof(this.referenceSmartbject));
                // A present field must be a JSON array, or the cast throws; an absent one gives an
                // empty list, so callers can add items without a null check.
                this.inputs = config.inputs != null ? ((JArray)(config.inputs)).ToObject<List<string>>() : new List<string>();
                this.returns = config.returns != null ? ((JArray)(config.returns)).ToObject<List<string>>() : new List<string>();
                this.propertiesToExclude = config.propertiesToExclude != null ? ((JArray)(config.propertiesToExclude)).ToObject<List<string>>() : new List<string>();
                this.methodNameFilter = config.methodNameFilter != null ? config.methodNameFilter : GetDefaultValue(nameof(this.methodNameFilter));
                this.methodTypeFilter = config.methodTypeFilter != null ? config.methodTypeFilter : GetDefaultValue(nameof(this.methodTypeFilter));
                this.methodMetadataKey = config.methodMetadataKey != null ? config.methodMetadataKey : GetDefaultValue(nameof(this.methodMetadataKey));
                this.appendValues = config.appendValues != null ? config.appendValues : GetDefaultValue(nameof(this.appendValues));
            }
            else
            {
                // Only the lists are created here; the strings stay null and isLoadReference stays
                // false, as they would with the parameterless constructor.
                this.InitializeComponent();
            }
        }

        private void InitializeComponent()
        {
            this.inputs = new List<string>();
            this.returns = new List<string>();
            this.propertiesToExclude = new List<string>();
        }

        /// <summary>
        /// Finds the property by name and returns its type's default, so the fallback follows the
        /// declared type if a property's type changes.
        /// </summary>
        private object GetDefaultValue(string propName)
        {
            // The name must match a public property, since a missing one makes GetProperty return
            // null and the PropertyType read fail; the nameof arguments keep the names matched.
            Type targetType = GetType().GetProperty(propName).PropertyType;
            // Value types need a real instance as their default: for bool, CreateInstance gives
            // false, which can be stored in the property where null could not.
            if (targetType.IsValueType)
            {
                return Activator.CreateInstance(targetType);
            }

            // Reference types such as string and List<string> default to null.
            return null;
        }

        public string smartObjectName { get; set; }

        public string methodName { get; set; }

        public string methodType { get; set; }

        public string targetControlName { get; set; }

        public string definition { get; set; }

        public bool isLoadReference { get; set; }

        public string referenceMethod { get; set; }

        public string referenceName { get; set; }

        public string referenceSmartbject { get; set; }

        public List<string> inputs { get; set; }

        public List<string> returns { get; set; }

        public List<string> propertiesToExclude { get; set; }

        public string methodNameFilter { get; set; }

        public string methodTypeFilter { get; set; }

        public string methodMetadataKey { get; set; }

        public string appendValues { get; set; }

    }
}
