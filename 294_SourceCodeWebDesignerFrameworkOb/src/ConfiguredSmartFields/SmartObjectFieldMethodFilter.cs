/*
 * Builds a smart object field method filter component, either empty or from a JSON object. The
 * JSON constructor reads the filter type, then resolves the configured filter and the list options
 * the same way: it asks the controller for an existing component id and reuses that object when
 * the id is positive, or else builds a new child. The two dictionaries are created through the
 * controller. Both construction paths set componentId from the class's Component attribute.
 */
using System;
using System.Reflection;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Collections;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.ConfiguredRules;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Events.SmartWizard;

namespace SourceCode.WebDesigner.Framework.ObjectModel.Workflow.ConfiguredSmartFields
{
	[Component(10029)]
    public class SmartObjectFieldMethodFilter : ValidatedComponent
    {
        /// <summary>
        /// Excluded from JSON output.
        /// </summary>
        [JsonIgnore]
        public object parent { get; set; }

        public SmartObjectFieldMethodFilter()
        {
            InitializeComponent();
        }

        public SmartObjectFieldMethodFilter(ComponentController controller, object parent, JObject jsonObject)
            : base(controller, parent, jsonObject)
        {
            this.parent = parent;

            if (jsonObject != null)
            {
                dynamic json = jsonObject;
                // When filterType is missing, GetDefaultValue returns null because string is a
                // reference type.
                filterType = json.filterType != null ? json.filterType : GetDefaultValue("filterType");

                // An id above zero means the controller already holds this filter, so that
                // instance is fetched rather than duplicated.
                int existingId = controller.GetComponentId(json.configuredFilter, typeof(ConfiguredFilter));
			    if (existingId > 0)
			    {
				    this.configuredFilter = controller.GetObject<ConfiguredFilter>(this, json.configuredFilter, existingId);
			    }
			    else
			    {
				    this.configuredFilter = new ConfiguredFilter(controller, this, json.configuredFilter);
			    }
			    this.savedUIValues = controller.CreateVariantDictionary<string, Core.ConfiguredSmartFields.Expression>(this, json.savedUIValues);
                existingId = controller.GetComponentId(json.configuredListOptions, typeof(SmartObjectListOptions));
			    if (existingId > 0)
			    {
				    this.configuredListOptions = controller.GetObject<SmartObjectListOptions>(this, json.configuredListOptions, existingId);
			    }
			    else
			    {
				    this.configuredListOptions = new SmartObjectListOptions(controller, this, json.configuredListOptions);
			    }
			    this.inputMappings = controller.CreateVariantDictionary<string, PropertyMapperRowValueCollection>(this, json.inputMappings);
			    // For this class the attribute gives 10029.
			    ComponentAttribute componentIDInfo = this.GetType().GetCustomAttribute<ComponentAttribute>();
                if (componentIDInfo != null)
                {
                    componentId = componentIDInfo.ComponentId;
                }
            }
            else
            {
                // A null jsonObject falls back to the same empty children as the parameterless
                // constructor.
                InitializeComponent();
            }
        }

        private void InitializeComponent()
		{
            this.configuredFilter = new ConfiguredFilter();
            this.savedUIValues = new Core.Collections.VariantDictionaryCollection<string, Core.ConfiguredSmartFields.Expression>();
            this.configuredListOptions = new SmartObjectListOptions();
            this.inputMappings = new Core.Collections.VariantDictionaryCollection<string, PropertyMapperRowValueCollection>();
			ComponentAttribute componentIDInfo = this.GetType().GetCustomAttribute<ComponentAttribute>();
			if (componentIDInfo != null)
			{
				componentId = componentIDInfo.ComponentId;
			}
		}

        /// <summary>
        /// Returns the default for a named property's type: a new zero-valued instance for value
        /// types such as int (0), and null for reference types.
        /// </summary>
        private object GetDefaultValue(string propName)
        {
            Type type = this.GetType().GetProperty(propName).PropertyType;
            if (type.IsValueType)
            {
                return Activator.CreateInstance(type);
            }
            return null;
        }

		public string filterType
		{
			get;
			set;
		}

		public ConfiguredFilter configuredFilter
		{
			get;
			set;
		}

		public Core.Collections.VariantDictionaryCollection<string, Core.ConfiguredSmartFields.Expression> savedUIValues
		{
			get;
			set;
		}

		public SmartObjectListOptions configuredListOptions
		{
			get;
			set;
		}

		public Core.Collections.VariantDictionaryCollection<string, PropertyMapperRowValueCollection> inputMappings
		{
			get;
			set;
		}
	}
}
