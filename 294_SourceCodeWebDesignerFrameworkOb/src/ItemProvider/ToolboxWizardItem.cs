/*
 * Builds a toolbox entry for a wizard, either empty or from a JSON object whose fields are copied
 * one by one onto typed properties. The JSON constructor hands the controller, parent and JSON to
 * the base class and stores the parent in a property kept out of serialization. It then fills each
 * property from the matching JSON field. A missing field takes a type default found by reflection,
 * and a missing array field becomes an empty list.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment;

namespace SourceCode.WebDesigner.Framework.ObjectModel.Workflow.ItemProvider
{
    [Component]
    public class ToolboxWizardItem: ToolboxItem<ToolboxWizardItem>
    {
        /// <summary>
        /// Excluded from JSON output; only the JSON constructor sets it, and the parameterless
        /// constructor leaves it null.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public Object parent { get; set; }

        /// <summary>
        /// Scalar properties keep their type defaults; only the three lists are created.
        /// </summary>
        public ToolboxWizardItem() { InitializeComponent(); }


        public ToolboxWizardItem(ComponentController controller, Object parent, JObject jsonObject)
            : base(controller, parent, jsonObject)
        {
            this.parent = parent;

            // A null JSON object still gets its lists through InitializeComponent, while parent
            // keeps the passed value.
            if (jsonObject != null)
            {
                // Dynamic member access yields the field's token, or null when the field is
                // absent. Assigning it converts at run time, so a field that can't convert to the
                // property's type fails here.
                dynamic json = jsonObject;
                // For example, JSON without wizardId gives 0, and JSON without url gives null.
                wizardId = (json.wizardId != null) ? json.wizardId : GetDefaultValue("wizardId");
                categoryId = (json.categoryId != null) ? json.categoryId : GetDefaultValue("categoryId");
                url = (json.url != null) ? json.url : GetDefaultValue("url");
                resource = (json.resource != null) ? json.resource : GetDefaultValue("resource");
                isCustom = (json.isCustom != null) ? json.isCustom : GetDefaultValue("isCustom");
                description = (json.description != null) ? json.description : GetDefaultValue("description");
                smartObjectName = (json.smartObjectName != null) ? json.smartObjectName : GetDefaultValue("smartObjectName");
                smartObjectDisplayName = (json.smartObjectDisplayName != null) ? json.smartObjectDisplayName : GetDefaultValue("smartObjectDisplayName");
                smartObjectMethod = (json.smartObjectMethod != null) ? json.smartObjectMethod : GetDefaultValue("smartObjectMethod");
                smartObjectDefaultLoadMethod = (json.smartObjectDefaultLoadMethod != null) ? json.smartObjectDefaultLoadMethod : GetDefaultValue("smartObjectDefaultLoadMethod");
                smartObjectMethodType = (json.smartObjectMethodType != null) ? json.smartObjectMethodType : GetDefaultValue("smartObjectMethodType");
                // Arrays are cast to JArray and copied into a new List<string>. An empty list is
                // used instead of the reflected default, which would be null.
                objectTypes = (json.objectTypes != null) ? ((JArray)json.objectTypes).ToObject<List<string>>() : new List<string>();
                objectNames = (json.objectNames != null) ? ((JArray)json.objectNames).ToObject<List<string>>() : new List<string>();
                serviceTypes = (json.serviceTypes != null) ? ((JArray)json.serviceTypes).ToObject<List<string>>() : new List<string>();
                smartObjectPath = (json.smartObjectPath != null) ? json.smartObjectPath : GetDefaultValue("smartObjectPath");
                toolboxPath = (json.toolboxPath != null) ? json.toolboxPath : GetDefaultValue("toolboxPath");
                serviceType = (json.serviceType != null) ? json.serviceType : GetDefaultValue("serviceType");
                serviceObject = (json.serviceObject != null) ? json.serviceObject : GetDefaultValue("serviceObject");
                serviceMethod = (json.serviceMethod != null) ? json.serviceMethod : GetDefaultValue("serviceMethod");
                customStepUniqueId = (json.customStepUniqueId != null) ? json.customStepUniqueId : GetDefaultValue("customStepUniqueId");
            }
            else
            {
                InitializeComponent();
            }
        }

        private void InitializeComponent()
        {
            objectTypes = new List<string>();
            objectNames = new List<string>();
            serviceTypes = new List<string>();
        }

        /// <summary>
        /// Looks up a public property by name on the runtime type. Value types get their zero value
        /// from Activator, such as 0 for int and false for bool; reference types get null. An
        /// unknown name makes GetProperty return null, so reading PropertyType throws.
        /// </summary>
        private object GetDefaultValue(string propName)
        {
            Type propType = this.GetType().GetProperty(propName).PropertyType;
            if (propType.IsValueType)
                return Activator.CreateInstance(propType);
            else
                return null;
        }

        public int wizardId { get; set; }

        public int categoryId { get; set; }

        public string url { get; set; }

        public string resource { get; set; }

        public bool isCustom { get; set; }

        public string description { get; set; }

        public string smartObjectName { get; set; }

        public string smartObjectDisplayName { get; set; }

        public string smartObjectMethod { get; set; }

        public string smartObjectDefaultLoadMethod { get; set; }

        public string smartObjectMethodType { get; set; }

        public List<string> objectTypes { get; set; }

        public List<string> objectNames { get; set; }

        public List<string> serviceTypes { get; set; }

        public string smartObjectPath { get; set; }

        public string toolboxPath { get; set; }

        public string serviceType { get; set; }

        public string serviceObject { get; set; }

        public string serviceMethod { get; set; }

        public string customStepUniqueId { get; set; }
    }
}
