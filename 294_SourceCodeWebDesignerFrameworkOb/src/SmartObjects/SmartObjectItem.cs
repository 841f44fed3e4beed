/*
 * Builds a workflow SmartObject description, either empty or from a JSON object. The JSON
 * constructor reads each known key through dynamic access and falls back to a reflection-based
 * type default when a key is absent. It passes the property and method arrays to the controller,
 * which builds typed lists with this item as their owner. Without JSON, only the two collections
 * are created, so the scalar members keep their CLR defaults.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Collections;

namespace SourceCode.WebDesigner.Framework.ObjectModel.Workflow.SmartObjects
{
    [Component(0)]
    public class SmartObjectItem
    {
        /// <summary>
        /// Default constructor for the class.
        /// </summary>
        public SmartObjectItem()
        {
            InitializeComponent();
        }

        public SmartObjectItem(ComponentController controller, object parent, JObject jsonObject)
        {
            if(jsonObject != null)
            {
                dynamic json = jsonObject;
                // Dynamic member access on a JObject yields null for a missing key, so the default
                // comes from the matching public property: an absent categoryId gives 0 and an
                // absent name gives null.
                name = json.name == null ? GetDefaultValue("name") : json.name;
                description = json.description == null ? GetDefaultValue("description") : json.description;
                categoryId = json.categoryId == null ? GetDefaultValue("categoryId") : json.categoryId;
                // Passing this item makes it the owner of each created element.
                properties = controller.CreateVariantList<SmartObjectPropertyItem>(this, json.properties);
                methods = controller.CreateVariantList<SmartObjectMethodItem>(this, json.methods);
                allowWorkflowUse = json.allowWorkflowUse == null ? GetDefaultValue("allowWorkflowUse") : json.allowWorkflowUse;
            }
            else
                InitializeComponent();
        }
        /// <summary>
        /// Initializes any non-primitive fields that need initialized where the needs of the provided object model no longer support an
        /// automatic initialization pipeline.
        /// </summary>
        private void InitializeComponent()
        {
            properties = new VariantListCollection<SmartObjectPropertyItem>();
            methods = new VariantListCollection<SmartObjectMethodItem>();
        }
        #region Implementation Actions
        /// <summary>
        /// propName must name a public property of this type, or GetProperty returns null and the
        /// next line throws. Value types get their zero value (false for bool, 0 for int), and
        /// reference types get null.
        /// </summary>
        private object GetDefaultValue(string propName)
        {
            var prop = this.GetType().GetProperty(propName).PropertyType;
            if (prop.IsValueType)
                return Activator.CreateInstance(prop);

            return null;
        }
        #endregion
        public string name { get; set; }
        public string description { get; set; }
        public int categoryId { get; set; }
        public VariantListCollection<SmartObjectPropertyItem> properties { get; set; }
        public VariantListCollection<SmartObjectMethodItem> methods { get; set; }
        public bool allowWorkflowUse { get; set; }
    }
}
