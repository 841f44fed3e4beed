using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment;
using System;
using System.Reflection;

namespace SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Events.Client
{
    /// <summary>
    /// Client event UI.
    /// </summary>
    [ObjectModel.Core.Deployment.Component(30028)]
    public class ClientEventUI : EventUI
    {
        /// <summary>
        /// The parent.
        /// </summary>
        [JsonIgnore]
        public object parent { get; set; }

        /// <summary>
        /// The 'ClientEventUI' constructor.
        /// </summary>
        public ClientEventUI()
        {
            // Takes the component id from the class's Component attribute, so it matches the
            // number declared on this type.
            InitializeComponent();
        }

        /// <summary>
        /// The 'ClientEventUI' constructor.
        /// </summary>
        /// <param name="controller">The <see cref="SourceCode.WebDesigner.Framework.ObjectModel.Core.ComponentController">ComponentController</see>.</param>
        /// <param name="parent">The parent.</param>
        /// <param name="jsonObject">The <see cref="JObject">JSON</see> object.</param>
        public ClientEventUI(ComponentController controller, object parent, JObject jsonObject) : base(controller, parent, jsonObject)
        {
            this.parent = parent;

            if (jsonObject != null)
            {
                // A missing key reads as null through dynamic access, so the property falls back
                // to its type's default, which is false for bool.
                showFrom = ((dynamic)jsonObject).showFrom != null ? ((dynamic)jsonObject).showFrom : GetDefaultValue("showFrom");
                showCC = ((dynamic)jsonObject).showCC != null ? ((dynamic)jsonObject).showCC : GetDefaultValue("showCC");
                showBCC = ((dynamic)jsonObject).showBCC != null ? ((dynamic)jsonObject).showBCC : GetDefaultValue("showBCC");
                // The id is set only when the JSON is present here; with no JSON it comes from
                // InitializeComponent instead, so both paths end with the same id.
                ComponentAttribute attribute = GetType().GetCustomAttribute(typeof(ComponentAttribute)) as ComponentAttribute;
                if (attribute != null)
                {
                    componentId = attribute.ComponentId;
                }
            }
            else
            {
                // With no JSON the show flags keep their bool defaults of false.
                InitializeComponent();
            }
        }

        /// <summary>
        /// InitializeComponent
        /// </summary>
        private void InitializeComponent()
        {
            ComponentAttribute attribute = GetType().GetCustomAttribute(typeof(ComponentAttribute)) as ComponentAttribute;
            if (attribute != null)
            {
                componentId = attribute.ComponentId;
            }
        }

        /// <summary>
        /// Get default value.
        /// </summary>
        /// <param name="propName">The property name.</param>
        /// <returns>The default value.</returns>
        private object GetDefaultValue(string propName)
        {
            // GetProperty returns null for an unknown name, so propName must name a public
            // property of this type.
            Type type = GetType().GetProperty(propName).PropertyType;
            if (type.IsValueType)
            {
                // Value types get their zero value, such as false for bool; reference types get
                // null.
                return Activator.CreateInstance(type);
            }
            return null;
        }

        /// <summary>
        /// Gets or sets a value indicating whether show 'From'.
        /// </summary>
        public bool showFrom { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether show 'Cc'.
        /// </summary>
        public bool showCC { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether show 'Bcc'.
        /// </summary>
        public bool showBCC { get; set; }
    }
}
