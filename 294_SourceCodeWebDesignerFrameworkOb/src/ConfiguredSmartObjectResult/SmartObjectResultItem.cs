/*
 * Holds one configured SmartObject result entry as three string properties, filled from a JSON
 * object or left at their defaults. The JSON constructor reads each field by name and falls back
 * to a reflected type default when the field is absent.
 */
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment;
using Newtonsoft.Json.Linq;
using System;

namespace SourceCode.WebDesigner.Framework.ObjectModel.Workflow.ConfiguredSmartObjectResult
{
	[Component(-1)]
	public class SmartObjectResultItem
	{
        public SmartObjectResultItem()
        {
            InitializeComponent();
        }

        public SmartObjectResultItem(ComponentController controller, object parent, JObject jsonObject)
        {
            if (jsonObject != null)
            {
                // A missing JSON member gives null here, and GetDefaultValue returns null for a
                // string property, so absent fields stay null.
                this.name = (string) (((dynamic)jsonObject).name != null ? ((dynamic)jsonObject).name : GetDefaultValue("name"));
                this.value = (string) (((dynamic)jsonObject).value != null ? ((dynamic)jsonObject).value : GetDefaultValue("value"));
                this.returnControl = (string) (((dynamic)jsonObject).returnControl != null ? ((dynamic)jsonObject).returnControl : GetDefaultValue("returnControl"));

                return;
            }

            InitializeComponent();
        }

        private void InitializeComponent()
        {
        }

        /// <summary>
        /// Finds the public property by name through reflection; a value type gets a new default
        /// instance (an int would give 0), and a reference type gets null.
        /// </summary>
        private object GetDefaultValue(string propName)
        {
            var type = GetType()
                .GetProperty(propName)
                .PropertyType;

            return type.IsValueType
                ? Activator.CreateInstance(type)
                : null;
        }
        public string name { get; set; }
        public string value { get; set; }
        public string returnControl { get; set; }
    }
}
