/*
 * Builds an item that carries three string references, filled from a JSON object when one is
 * supplied. The JSON constructor reads each property by name through dynamic access. Any property
 * the JSON leaves null falls back to GetDefaultValue, which uses reflection to pick a type
 * default.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.ItemProvider;
using System;

namespace SourceCode.WebDesigner.Framework.ObjectModel.Workflow.ItemProvider
{
    [Component]
    public class ItemReferenceItem : ItemBase<ItemReferenceItem, ItemReferenceItemTypes>
    {
        /// <summary>
        /// JsonIgnore keeps this back-link to the owner out of Newtonsoft.Json serialized output.
        /// </summary>
        [JsonIgnore]
        public object parent { get; set; }

        public ItemReferenceItem()
        {
            InitializeComponent();
        }

        public ItemReferenceItem(ComponentController controller, object parent, JObject jsonObject)
            : base(controller, parent, jsonObject)
        {
            this.parent = parent;

            if (jsonObject != null)
            {
                // Each of these three lines is independent of the others. When the JSON lacks a
                // field, the property gets GetDefaultValue instead.
                this.itemReferenceDefinitionReference = ((((dynamic)jsonObject).itemReferenceDefinitionReference != null)) ? ((dynamic)jsonObject).itemReferenceDefinitionReference : GetDefaultValue("itemReferenceDefinitionReference");
                this.smartObjectPropertyReference = ((((dynamic)jsonObject).smartObjectPropertyReference != null)) ? ((dynamic)jsonObject).smartObjectPropertyReference : GetDefaultValue("smartObjectPropertyReference");
                this.customItemReferenceTitle = ((((dynamic)jsonObject).customItemReferenceTitle != null)) ? ((dynamic)jsonObject).customItemReferenceTitle : GetDefaultValue("customItemReferenceTitle");
            }
            else
            {
                // Without JSON, the three string properties keep their initial null.
                InitializeComponent();
            }
        }

        private void InitializeComponent()
        {

        }

        /// <summary>
        /// The name must match a public property exactly, or GetProperty returns null and reading
        /// PropertyType throws. For the string properties here, string is not a value type, so the
        /// result is null.
        /// </summary>
        private object GetDefaultValue(string propName)
        {
            // Identifies the type of the property
            Type propertyType = this.GetType().GetProperty(propName).PropertyType;

            if (propertyType.IsValueType)
            {
                // create a new instance of the object which has default values
                return Activator.CreateInstance(propertyType);
            }

            return null;
        }

        #region Properties

        public string itemReferenceDefinitionReference { get; set; }
        public string smartObjectPropertyReference { get; set; }
        public string customItemReferenceTitle { get; set; }

        #endregion
    }
}
