/*
 * Builds a workflow item holding a form GUID and an SMO GUID as strings, read from a JSON object
 * when one is given. The JSON constructor passes its arguments to the base, keeps the parent and
 * copies each GUID, falling back to a reflection-derived default when a key is absent.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.ItemProvider;
using System;
using System.ComponentModel;

namespace SourceCode.WebDesigner.Framework.ObjectModel.Workflow.ItemProvider
{
    [Component]
    public class SmartFormsItem : ItemBase<SmartFormsItem, WorkflowContextBrowserItemTypes>
    {
        /// <summary>
        /// Excluded from JSON serialization so the parent back-reference is not written out.
        /// </summary>
        [JsonIgnore]
        public object parent { get; set; }

        public SmartFormsItem() : base()
        {
            InitializeComponent();
        }

        /// <param name="controller"></param>
        /// <param name="parent"></param>
        /// <param name="jsonObject"></param>
        public SmartFormsItem(ComponentController controller, object parent, JObject jsonObject) : base(controller, parent, jsonObject)
        {
            this.parent = parent;

            // show default values
            if (jsonObject == null)
            {
                InitializeComponent();
                return;
            }

            dynamic json = jsonObject;
            // A missing key gives null, and the fallback for a string property is also null
            // because string is not a value type.
            formGuid = json.formGuid != null ? json.formGuid : GetDefaultValue("formGuid");
            smoGuid = json.smoGuid != null ? json.smoGuid : GetDefaultValue("smoGuid");
        }
        // This initialises the members of your class
        private void InitializeComponent()
        {
        }

        private object GetDefaultValue(string propName)
        {
            // propName must name a public property of the runtime type, otherwise GetProperty
            // returns null and this line throws.
            var type = this.GetType().GetProperty(propName).PropertyType;
            if (type.IsValueType)
            {
                // Value types get their zero value, for example 0 for int.
                return Activator.CreateInstance(type);
            }
            return null;
        }

        #region [---  Add custom properties below. Do NOT add custom properties using the partial form definition ---]
        public string formGuid { get; set; }
        public string smoGuid { get; set; }
        #endregion
    }
}
