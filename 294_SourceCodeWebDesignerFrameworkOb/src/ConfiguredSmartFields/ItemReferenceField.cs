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
    /// <summary>
    /// InitializeComponent and the JSON constructor read this number through reflection to fill
    /// componentId.
    /// </summary>
    [Component(10011)]
    public class ItemReferenceField : ConfiguredSmartField
    {
        /// <summary>
        /// Kept out of serialized JSON, so the owner is not written back into the saved field data.
        /// </summary>
        [JsonIgnore]
        public object parent
        {
            get;
            set;
        }
        #region Constructors
        /// <summary>
        /// The parameterless path sets only componentId; all reference properties stay null.
        /// </summary>
        public ItemReferenceField() :base()
        {
            InitializeComponent();
        }
        public ItemReferenceField(ComponentController controller, object parent, JObject jsonObject) : base(controller,parent,jsonObject)
        {
            this.parent = parent;
            if (jsonObject != null)
            {
                // A key absent from the JSON falls back to the property's default instead of
                // failing, so older or partial saved data still loads.
                this.itemReferenceDefinitionReference = (string)(jsonObject["itemReferenceDefinitionReference"] != null ? jsonObject["itemReferenceDefinitionReference"] : GetDefaultValue("itemReferenceDefinitionReference"));
                this.smartObjectPropertyReference = (string)(jsonObject["smartObjectPropertyReference"] != null ? jsonObject["smartObjectPropertyReference"] : GetDefaultValue("smartObjectPropertyReference"));
                this.smartObjectReference = (string)(jsonObject["smartObjectReference"] != null ? jsonObject["smartObjectReference"] : GetDefaultValue("smartObjectReference"));
                this.customItemReferenceTitle = (string)(jsonObject["customItemReferenceTitle"] != null ? jsonObject["customItemReferenceTitle"] : GetDefaultValue("customItemReferenceTitle"));
                this.smartObjectName = (string)(jsonObject["smartObjectName"] != null ? jsonObject["smartObjectName"] : GetDefaultValue("smartObjectName"));
                this.smartObjectMethodName = (string)(jsonObject["smartObjectMethodName"] != null ? jsonObject["smartObjectMethodName"] : GetDefaultValue("smartObjectMethodName"));
                this.smartObjectPropertyName = (string)(jsonObject["smartObjectPropertyName"] != null ? jsonObject["smartObjectPropertyName"] : GetDefaultValue("smartObjectPropertyName"));
                this.externalReferencePropertyReference = (string)(jsonObject["externalReferencePropertyReference"] != null ? jsonObject["externalReferencePropertyReference"] : GetDefaultValue("externalReferencePropertyReference"));
                // The JSON branch does not call InitializeComponent, so the component number is
                // copied here as well; removing this would leave componentId unset for
                // deserialized fields.
                ComponentAttribute attr = this.GetType().GetCustomAttribute<ComponentAttribute>();
                if (attr != null)
                {
                    this.componentId = attr.ComponentId;
                }
            }
            else
            {
                // A null JSON object leaves every property null and sets only the component
                // number.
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
        /// Returns the CLR default for the named property's type: a new zero instance for value
        /// types, null otherwise. Every property it is called with here is a string, so it yields
        /// null. The name must match a public property exactly, or GetProperty returns null and the
        /// next access throws.
        /// </summary>
        private object GetDefaultValue(string propName)
        {
            Type t = this.GetType().GetProperty(propName).PropertyType;
            if (t.IsValueType)
            {
                return Activator.CreateInstance(t);
            }
            return null;
        }
        #region Public properties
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
