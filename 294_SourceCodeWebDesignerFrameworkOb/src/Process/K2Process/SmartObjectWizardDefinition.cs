/*
 * Holds the settings of a SmartObject wizard step and fills them either empty or from a JSON
 * object. The JSON constructor reads each key in turn. Absent scalar keys fall back to
 * GetDefaultValue, which picks a default from the property's type by reflection. Absent array keys
 * become empty lists. Both paths end by copying the id from the class's Component attribute into
 * componentId.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process
{
    [Component(50005)]
    public class SmartObjectWizardDefinition : WizardDefinition
    {
        #region Constructors
        /// <summary>
        /// JsonIgnore keeps the owning object out of this step's serialized JSON.
        /// </summary>
        [JsonIgnore]
        public object parent { get; set; }

        public SmartObjectWizardDefinition()
        {
            // Gives the three list properties empty lists, so they start non-null.
            this.InitializeComponent();
        }

        public SmartObjectWizardDefinition(ComponentController controller, object parent, JObject jsonObject)
            : base(controller, parent, jsonObject)
        {
            this.parent = parent;
            if (jsonObject != null)
            {
                dynamic json = jsonObject;
                // Through dynamic access an absent key reads as null, which selects the type
                // default here and on the other scalar lines.
                this.smartObjectName = json.smartObjectName != null ? json.smartObjectName : GetDefaultValue("smartObjectName");
                this.smartObjectDisplayName = json.smartObjectDisplayName != null ? json.smartObjectDisplayName : GetDefaultValue("smartObjectDisplayName");
                this.smartObjectMethod = json.smartObjectMethod != null ? json.smartObjectMethod : GetDefaultValue("smartObjectMethod");
                this.smartObjectDefaultLoadMethod = json.smartObjectDefaultLoadMethod != null ? json.smartObjectDefaultLoadMethod : GetDefaultValue("smartObjectDefaultLoadMethod");
                this.smartObjectMethodType = json.smartObjectMethodType != null ? json.smartObjectMethodType : GetDefaultValue("smartObjectMethodType");
                this.smartObjectDescription = json.smartObjectDescription != null ? json.smartObjectDescription : GetDefaultValue("smartObjectDescription");
                // The value must be a JSON array of strings for the cast and ToObject to succeed.
                // A missing array yields a fresh empty list rather than null.
                this.objectTypes = json.objectTypes != null ? ((JArray)json.objectTypes).ToObject<List<string>>() : new List<string>();
                this.objectNames = json.objectNames != null ? ((JArray)json.objectNames).ToObject<List<string>>() : new List<string>();
                this.serviceTypes = json.serviceTypes != null ? ((JArray)json.serviceTypes).ToObject<List<string>>() : new List<string>();
                this.smartObjectPath = json.smartObjectPath != null ? json.smartObjectPath : GetDefaultValue("smartObjectPath");
                this.categoryId = json.categoryId != null ? json.categoryId : GetDefaultValue("categoryId");
                // GetType() returns the runtime type, so the Component attribute is looked up on
                // that type.
                var attribute = this.GetType().GetCustomAttribute<ComponentAttribute>();
                if (attribute != null)
                {
                    this.componentId = attribute.ComponentId;
                }
            }
            else
            {
                // Without JSON, only the lists and componentId are set, and the scalar properties
                // keep their CLR defaults.
                this.InitializeComponent();
            }
        }

        private void InitializeComponent()
        {
            this.objectTypes = new List<string>();
            this.objectNames = new List<string>();
            this.serviceTypes = new List<string>();
            var attribute = this.GetType().GetCustomAttribute<ComponentAttribute>();
            if (attribute != null)
            {
                this.componentId = attribute.ComponentId;
            }
        }
        #endregion
        
        #region Members
        /// <summary>
        /// propName must be the name of a public property on the runtime type. Value types get a
        /// new default instance, so categoryId (int) gets 0. Reference types such as string get
        /// null.
        /// </summary>
        private object GetDefaultValue(string propName)
        {
            Type type = this.GetType().GetProperty(propName).PropertyType;
            if(type.IsValueType)
            {
                return System.Activator.CreateInstance(type);
            }

            return null;
        }
        public string smartObjectName { get; set; }

        public string smartObjectDisplayName { get; set; }

        public string smartObjectMethod { get; set; }

        public string smartObjectDefaultLoadMethod { get; set; }

        public string smartObjectMethodType { get; set; }

        public string smartObjectDescription { get; set; }

        public List<string> objectTypes { get; set; }

        public List<string> objectNames { get; set; }

        public List<string> serviceTypes { get; set; }

        public string smartObjectPath { get; set; }

        public int categoryId { get; set; }
        
        #endregion
    }
}
