/*
 * Builds an attachment smart field from designer JSON. The controller constructor reads "url", and
 * both constructors set componentId from the class's ComponentAttribute, so every instance carries
 * that id.
 */
namespace SourceCode.WebDesigner.Framework.ObjectModel.Workflow.ConfiguredSmartFields
{
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using SourceCode.WebDesigner.Framework.ObjectModel.Core;
    using SourceCode.WebDesigner.Framework.ObjectModel.Core.ConfiguredSmartFields;
    using SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment;
    using System;
    using System.Reflection;

    [ComponentAttribute(10015)]
    public class AttachmentField : ConfiguredSmartField
    {
        /// <summary>
        /// Hides the base parent member. JsonIgnore keeps this back-reference out of serialized
        /// output.
        /// </summary>
        [JsonIgnore]
        public new object parent { get; set; }

        public AttachmentField()
        {
            InitializeComponent();
        }

        public AttachmentField(ComponentController controller, object parent, JObject jsonObject) : base(controller, parent, jsonObject)
        {
            this.parent = parent;

            // A null jsonObject skips url parsing and only sets componentId, so url stays null.
            if (jsonObject != null)
            {
                JToken urlToken = jsonObject.GetValue("url");
                // When "url" is absent, GetDefaultValue("url") returns null because string is a
                // reference type.
                url = urlToken != null ? (string)urlToken : (string)GetDefaultValue("url");

                var componentAttribute = GetType().GetCustomAttribute<ComponentAttribute>();
                if (componentAttribute != null)
                    this.componentId = componentAttribute.ComponentId;
            }
            else
                InitializeComponent();
        }

        private void InitializeComponent()
        {
            var componentAttribute = GetType().GetCustomAttribute<ComponentAttribute>();
            if (componentAttribute != null)
                this.componentId = componentAttribute.ComponentId;
        }

        private object GetDefaultValue(string propName)
        {
            // propName must name a public property of the runtime type; otherwise GetProperty
            // returns null and this line throws. Value types get a zero instance, for example 0
            // for int.
            Type t = this.GetType().GetProperty(propName).PropertyType;
            return t.IsValueType ? Activator.CreateInstance(t) : null;
        }

        public string url { get; set; }
    }
}
