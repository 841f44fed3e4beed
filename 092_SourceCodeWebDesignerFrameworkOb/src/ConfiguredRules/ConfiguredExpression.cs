/*
 * Represents one configured expression entry that carries a directive string, an index and a
 * selectable flag, read from a JSON object when one is given. Any of the three fields that is
 * absent from the JSON falls back to the default of its property type, resolved by reflection in
 * GetDefaultValue.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Diagnostics.CodeAnalysis;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Model;
using Newtonsoft.Json;

namespace SourceCode.WebDesigner.Framework.ObjectModel.Core.ConfiguredRules
{
    [Component(-2)]
    public class ConfiguredExpression : ValidatedComponent
    {
        [JsonIgnore]
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "parent")]
        public object parent { get; set; }

        public ConfiguredExpression()
        {
            InitializeComponent();
        }

        public ConfiguredExpression(ComponentController controller, object parent, JObject jsonObject)
            : base(controller, parent, jsonObject)
        {
            // The parent is kept on its own property marked JsonIgnore, so this back-reference is
            // left out when the component is serialized.
            this.parent = parent;
            if (jsonObject != null)
            {   
                dynamic json = jsonObject;
                // A missing key reads as null through the dynamic JObject, so the fallback
                // applies: with no "index" key, index becomes 0 and directive becomes null.
                this.directive = (string)(json.directive != null ? json.directive : GetDefaultValue("directive"));
                this.index = (int)(json.index != null ? json.index : GetDefaultValue("index"));
                this.isSelectable = (bool)(json.isSelectable != null ? json.isSelectable : GetDefaultValue("isSelectable"));
            }
            else
            {
                InitializeComponent();
            }
        }

        private void InitializeComponent() { /* Just here to make code analysis happy */}


        /// <summary>
        /// Looks up the public property by exact name; for a value type such as int or bool it
        /// returns a new default instance (0 or false), otherwise null. A name with no matching
        /// property makes GetProperty return null, and reading PropertyType then throws.
        /// </summary>
        private object GetDefaultValue(string propName)
        {
            Type type = GetType().GetProperty(propName).PropertyType;
            if (type.IsValueType)
                return Activator.CreateInstance(type);
            else
                return null;
        }

        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "directive")]
        public string directive {get; set;}
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "index")]
        public int index { get; set; }
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "is")]
        public bool isSelectable { get; set; }
        }
}
