/*
 * Holds one parameter entry, with a title, item type, parameter type and configured value, built
 * either empty or from a JSON object. With JSON, each property takes the matching JSON field, or a
 * reflection-derived default when that field is null or absent.
 */
using System;
using Newtonsoft.Json.Linq;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment;

namespace SourceCode.WebDesigner.Framework.ObjectModel.Workflow.ItemProvider
{
    [Component(0)]
    public class InlineParameter
    {
        public InlineParameter() => InitializeComponent();

        public InlineParameter(ComponentController controller, object parent, JObject jsonObject)
        {
            if (jsonObject != null)
            {
                dynamic json = jsonObject;
                title = (string)(json.title != null ? json.title : GetDefaultValue(nameof(title)));
                // A missing "type" field falls back to the enum's zero value, not to null.
                type = (WorkflowContextBrowserItemTypes)(json.type != null ? json.type : GetDefaultValue(nameof(type)));
                parameterType = (string)(json.parameterType != null ? json.parameterType : GetDefaultValue(nameof(parameterType)));
                configuredValue = (string)(json.configuredValue != null ? json.configuredValue : GetDefaultValue(nameof(configuredValue)));
                // Returning here means InitializeComponent runs only when no JSON was supplied.
                return;
            }

            InitializeComponent();
        }

        private void InitializeComponent()
        {
        }

        /// <summary>
        /// Value-typed properties get a freshly created zero instance; reference-typed ones, such
        /// as the strings, get null.
        /// </summary>
        private object GetDefaultValue(string propName)
        {
            var prop = GetType().GetProperty(propName);
            var type = prop.PropertyType;
            return type.IsValueType ? Activator.CreateInstance(type) : ((object)null);
        }

        public string title { get; set; }

        public WorkflowContextBrowserItemTypes type { get; set; }

        public string parameterType { get; set; }

        public string configuredValue { get; set; }
    }
}
