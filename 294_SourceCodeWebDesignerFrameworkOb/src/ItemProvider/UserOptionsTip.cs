/*
 * Builds a tip setting that pairs a tip type with a boolean value. It starts empty or is filled
 * from a JSON object, where any missing field gets its type's default through a reflection lookup.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment;

namespace SourceCode.WebDesigner.Framework.ObjectModel.Workflow.ItemProvider
{
    [Serializable]
    [Component]
    public class UserOptionsTip
    {
        public UserOptionsTip()
        {
            InitializeComponent();
        }

        public UserOptionsTip(ComponentController controller, object parent, JObject jsonObject)
        {
            if (jsonObject != null)
            {
                dynamic json = jsonObject;
                // Dynamic access gives null for an absent key, so a missing tipType falls back to
                // the enum's zero value; the value is converted to the property type at runtime.
                this.tipType = (json.tipType != null) ? json.tipType : GetDefaultValue(nameof(this.tipType));
                this.tipValue = (json.tipValue != null) ? json.tipValue : GetDefaultValue(nameof(this.tipValue));
            }
            else
            {
                InitializeComponent();
            }
        }

        private void InitializeComponent()
        {
        }

        /// <summary>
        /// Looks up the property by name on the runtime type. Value types get a new default
        /// instance (false for tipValue), and reference types get null.
        /// </summary>
        private object GetDefaultValue(string propName)
        {
            var type = GetType().GetProperty(propName).PropertyType;
            if (type.IsValueType)
            {
                return System.Activator.CreateInstance(type);
            }
            return null;
        }

        public UserOptionsTipTypes tipType { get; set; }
        public bool tipValue { get; set; }
    }
}
