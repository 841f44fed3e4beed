/*
 * Defines a configured smart field, tagged with ComponentAttribute 10011, that holds string
 * references to an item reference definition, a SmartObject with its method and property, and an
 * external reference property. The JSON constructor copies each of eight keys from the incoming
 * object and falls back to GetDefaultValue when a key is absent. It then reads the
 * ComponentAttribute from the runtime type to set componentId. The parameterless constructor, and
 * the JSON constructor given a null object, perform only that attribute step and do not assign the
 * eight string properties.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SourceCode.SmartObjects.Client;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.ConfiguredSmartFields;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment;
using System;
using System.Reflection;

namespace SourceCode.WebDesigner.Framework.ObjectModel.Workflow.ConfiguredSmartFields
{
    [Component(10011)]
    public class ItemReferenceField : ConfiguredSmartField
    {
        /// <summary>
        /// Holds the parent passed to the JSON constructor; JsonIgnore keeps it out of serialized
        /// output.
        /// </summary>
        [JsonIgnore]
        public object parent
        {
            get;
            set;
        }
        #region Constructors
        public ItemReferenceField() :base()
        {
            InitializeComponent();
        }
        public ItemReferenceField(ComponentController controller, object parent, JObject jsonObject) : base(controller,parent,jsonObject)
        {
            this.parent = parent;
            if (jsonObject != null)
            {
                // A key counts as absent only when the indexer returns null. A key present with
                // JSON null converts to a null string, and an object or array token fails the
                // string cast.
                this.itemReferenceDefinitionReference = jsonObject["itemReferenceDefinitionReference"] != null ? (string)jsonObject["itemReferenceDefinitionReference"] : (string)GetDefaultValue("itemReferenceDefinitionReference");
                this.smartObjectPropertyReference = jsonObject["smartObjectPropertyReference"] != null ? (string)jsonObject["smartObjectPropertyReference"] : (string)GetDefaultValue("smartObjectPropertyReference");
                this.smartObjectReference = jsonObject["smartObjectReference"] != null ? (string)jsonObject["smartObjectReference"] : (string)GetDefaultValue("smartObjectReference");
                this.customItemReferenceTitle = jsonObject["customItemReferenceTitle"] != null ? (string)jsonObject["customItemReferenceTitle"] : (string)GetDefaultValue("customItemReferenceTitle");
                this.smartObjectName = jsonObject["smartObjectName"] != null ? (string)jsonObject["smartObjectName"] : (string)GetDefaultValue("smartObjectName");
                this.smartObjectMethodName = jsonObject["smartObjectMethodName"] != null ? (string)jsonObject["smartObjectMethodName"] : (string)GetDefaultValue("smartObjectMethodName");
                this.smartObjectPropertyName = jsonObject["smartObjectPropertyName"] != null ? (string)jsonObject["smartObjectPropertyName"] : (string)GetDefaultValue("smartObjectPropertyName");
                this.externalReferencePropertyReference = jsonObject["externalReferencePropertyReference"] != null ? (string)jsonObject["externalReferencePropertyReference"] : (string)GetDefaultValue("externalReferencePropertyReference");
                // This runs after the property copy and is repeated in InitializeComponent so both
                // constructor paths set componentId. If the runtime type has no attribute,
                // componentId keeps its prior value.
                ComponentAttribute attr = this.GetType().GetCustomAttribute<ComponentAttribute>();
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
        private void InitializeComponent()
        {
            ComponentAttribute attr = this.GetType().GetCustomAttribute<ComponentAttribute>();
            if (attr != null)
            {
                this.componentId = attr.ComponentId;
            }
        }
        #endregion
        /// <summary>
        /// Uses reflection to return the default for the named property's type: a zeroed instance
        /// for value types, null otherwise. For example, "smartObjectName" resolves to type string
        /// and yields null, so every fallback in the constructor gives null.
        /// </summary>
        private object GetDefaultValue(string propName)
        {
            // propName must name a public property of the runtime type; otherwise GetProperty
            // returns null and reading PropertyType throws.
            Type t = this.GetType().GetProperty(propName).PropertyType;
            if (t.IsValueType)
            {
                return Activator.CreateInstance(t);
            }
            return null;
        }
        #region Public properties
        /// <summary>
        /// These eight strings correspond one for one, by name, to the JSON keys the constructor
        /// reads.
        /// </summary>
        public string itemReferenceDefinitionReference
        {
            get;
            set;
        }
        public string smartObjectPropertyReference
        {
            get;
            set;
        }
        public string smartObjectReference
        {
            get;
            set;
        }
        public string customItemReferenceTitle
        {
            get;
            set;
        }
        public string smartObjectName
        {
            get;
            set;
        }
        public string smartObjectMethodName
        {
            get;
            set;
        }
        public string smartObjectPropertyName
        {
            get;
            set;
        }
        public string externalReferencePropertyReference
        {
            get;
            set;
        }
        #endregion
    }
}
