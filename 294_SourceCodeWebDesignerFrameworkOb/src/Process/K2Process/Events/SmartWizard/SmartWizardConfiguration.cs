/*
 * Holds the settings of a smart wizard event: value collections keyed by string, item references,
 * data field names and a first-load flag. It is built empty through the parameterless constructor
 * or read from a JSON object through a component controller. When the class carries a Component
 * attribute, both paths copy its id into componentId.
 */
namespace SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Events.SmartWizard
{
    using System;
    using System.Collections.Generic;
    using System.Reflection;
    using Newtonsoft.Json;
    using Core.Deployment;
    using Core.Collections;
    using Newtonsoft.Json.Linq;
    using SourceCode.WebDesigner.Framework.ObjectModel.Core;

    [Component(30012)]
    public class SmartWizardConfiguration : EventConfiguration
    {
        public VariantDictionaryCollection<string, ControlValueCollection> controlValues { get; set; }

        /// <summary>
        /// Not serialized to JSON; only the JSON-reading constructor assigns it.
        /// </summary>
        [JsonIgnore]
        public object parent { get; set; }
        
        public List<string> itemReferences { get; set; }

        public List<string> dataFields { get; set; }

        public bool firstLoadEvaluated { get; set; }

        public SmartWizardConfiguration() : base()
        {
            this.InitializeComponent();
        }

        public SmartWizardConfiguration(ComponentController controller, object parent, JObject jsonObject) : base(controller, parent, jsonObject)
        {
            this.parent = parent;
            // A null JSON object gets the same empty setup as the parameterless constructor.
            if (jsonObject != null)
            {
                dynamic json = jsonObject;
                this.controlValues = controller.CreateVariantDictionary<string, ControlValueCollection>(this, json.controlValues);

                // Missing arrays become empty lists, so this path never leaves either list null.
                this.itemReferences = json.itemReferences != null ? ((JArray)json.itemReferences).ToObject<List<string>>() : new List<string>();
                this.dataFields = json.dataFields != null ? ((JArray)json.dataFields).ToObject<List<string>>() : new List<string>();
                // When the JSON omits the flag, GetDefaultValue gives the bool default, false.
                this.firstLoadEvaluated = json.firstLoadEvaluated != null ? json.firstLoadEvaluated : this.GetDefaultValue("firstLoadEvaluated");
                ComponentAttribute componentIdAttribute = this.GetType().GetCustomAttribute<ComponentAttribute>();
                if (componentIdAttribute != null)
                {
                    this.componentId = componentIdAttribute.ComponentId;
                }
            }
            else
            {
                this.InitializeComponent();
            }
		}

		private void InitializeComponent()
        {
            this.controlValues = new VariantDictionaryCollection<string, ControlValueCollection>();
            this.itemReferences = new List<string>();
            this.dataFields = new List<string>();

            ComponentAttribute componentIdAttribute = this.GetType().GetCustomAttribute<ComponentAttribute>();
            if (componentIdAttribute != null)
            {
                this.componentId = componentIdAttribute.ComponentId;
            }
        }

        private object GetDefaultValue(string propName)
        {
            var propType = this.GetType().GetProperty(propName).PropertyType;
            // Value types get their default instance, such as false or 0; reference types get
            // null.
            return propType.IsValueType ? Activator.CreateInstance(propType) : null;
        }
    }
}
