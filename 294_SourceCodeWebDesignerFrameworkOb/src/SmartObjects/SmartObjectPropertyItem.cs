/*
 * Builds a smart object property description from a JSON object, reading the name, key, required,
 * unique and type settings, and using the property type's default value for any setting the JSON
 * lacks.
 */
using System;

using Newtonsoft.Json.Linq;

using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment;

namespace SourceCode.WebDesigner.Framework.ObjectModel.Workflow.SmartObjects
{
    [Component]
    public class SmartObjectPropertyItem
    {
        public SmartObjectPropertyItem()
        {
            InitializeComponent();
        }

        public SmartObjectPropertyItem(ComponentController controller, object parent, JObject jsonObject)
        {
            // Initialize
            if (jsonObject != null)
            {
                // Reading through dynamic lets each JSON token be converted at runtime to the type
                // of the property it is assigned to.
                dynamic json = jsonObject;

                // Get Name
                this.name = (json.name != null ? json.name : GetDefaultValue("name"));

                // Get isKey
                this.isKey = (json.isKey != null ? json.isKey : GetDefaultValue("isKey"));

                // Get isRequired
                this.isRequired = (json.isRequired != null ? json.isRequired : GetDefaultValue("isRequired"));

                // Get isUnique
                this.isUnique = (json.isUnique != null ? json.isUnique : GetDefaultValue("isUnique"));

                // Get type
                this.type = (json.type != null ? json.type : GetDefaultValue("type"));
            }
            else
            {
                // With no JSON, every property keeps its language default.
                InitializeComponent();
            }
        }

        #region Non-Serialization Components

        private void InitializeComponent()
        {
        }

        #endregion Non-Serialization Components

        /// <summary>
        /// Finds the property by name through reflection, so propName must match a declared
        /// property; value types such as bool yield their default instance (false), reference types
        /// such as string yield null.
        /// </summary>
        private object GetDefaultValue(string propName)
        {
            Type propType = this.GetType().GetProperty(propName).PropertyType;

            if (propType.IsValueType)
                return Activator.CreateInstance(propType);
            else
                return null;
        }

        #region Serialization Components

        public string name { get; set; }
        public bool isKey { get; set; }
        public bool isRequired { get; set; }
        public bool isUnique { get; set; }
        public SmartObjectPropertyItemType type { get; set; }

        #endregion Serialization Components
    }
}
