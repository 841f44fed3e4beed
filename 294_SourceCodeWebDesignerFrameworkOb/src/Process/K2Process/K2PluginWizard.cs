/*
 * Defines two designer components that each set their componentId from the number in the
 * ComponentAttribute on their class. Both keep the parent they are built with and accept an
 * optional JObject. When JSON is given, the third-panel component copies four fields from it and
 * uses a type default for any field that is missing. Without JSON, both call InitializeComponent,
 * which only stamps the id.
 */
using Newtonsoft.Json.Linq;
using SourceCode.SmartObjects.Client;
using System;
using System.Reflection;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment;
using ComponentAttribute = SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment.ComponentAttribute;
using Newtonsoft.Json;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Model;

namespace SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process
{
    [ComponentAttribute(50007)]
    public class WizardTabObjectModel : ValidatedComponent
    {
        /// <summary>
        /// Kept out of JSON output, so only the component's own data is serialized and not the
        /// object that owns it.
        /// </summary>
        [JsonIgnore]
        public Object parent { get; set; }

        public WizardTabObjectModel() : base()
        {
            InitializeComponent();
        }

        public WizardTabObjectModel(ComponentController controller, Object parent, JObject jsonObject)
            : base(controller, parent, jsonObject)
        {
            this.parent = parent;

            if (jsonObject != null)
            {
                // Even when built from JSON, the id comes from the class attribute and not from
                // the JSON, so it is always 50007 here.
                var attribute = this.GetType().GetCustomAttribute<ComponentAttribute>();
                if (attribute != null)
                {
                    this.componentId = attribute.ComponentId;
                }
            }
            else
            {
                InitializeComponent();
            }
        }

        private void InitializeComponent()
        {
            var attribute = this.GetType().GetCustomAttribute<ComponentAttribute>();
            if (attribute != null)
            {
                this.componentId = attribute.ComponentId;
            }
            
        }
        /// <summary>
        /// Finds the named property's type by reflection and returns a new default instance for
        /// value types, or null otherwise.
        /// </summary>
        private Object GetDefaultValue(string propName)
        {
            var t = this.GetType().GetProperty(propName).PropertyType;
            if (t.IsValueType)
                return Activator.CreateInstance(t);
            else
                return null;
        }
    }

    [ComponentAttribute(50010)]
    public class WizardTabThirdPanel : ValidatedComponent
    {
        [JsonIgnore]
        public Object parent { get; set; }
        
        public string pluginName { get; set; }
        public bool autoClose { get; set; }
        public bool autoOpen { get; set; }
        public string model { get; set; }

        public WizardTabThirdPanel() : base()
        {
            InitializeComponent();
        }

        public WizardTabThirdPanel(ComponentController controller, Object parent, JObject jsonObject)
            : base(controller, parent, jsonObject)
        {
            this.parent = parent;

            if (jsonObject != null)
            {
                // A missing key reads as null, so that property gets GetDefaultValue's result; for
                // example, JSON without autoClose leaves autoClose false and JSON without model
                // leaves model null.
                pluginName = ((dynamic)jsonObject).pluginName != null ? ((dynamic)jsonObject).pluginName : GetDefaultValue("pluginName");
                autoClose = ((dynamic)jsonObject).autoClose != null ? ((dynamic)jsonObject).autoClose : GetDefaultValue("autoClose");
                autoOpen = ((dynamic)jsonObject).autoOpen != null ? ((dynamic)jsonObject).autoOpen : GetDefaultValue("autoOpen");
                model = ((dynamic)jsonObject).model != null ? ((dynamic)jsonObject).model : GetDefaultValue("model");

                var attribute = this.GetType().GetCustomAttribute<ComponentAttribute>();
                if (attribute != null)
                {
                    this.componentId = attribute.ComponentId;
                }
            }
            else
            {
                // Without JSON the four fields keep their default values: null for the strings and
                // false for the flags.
                InitializeComponent();
            }
        }

        private void InitializeComponent()
        {
            var attribute = this.GetType().GetCustomAttribute<ComponentAttribute>();
            if (attribute != null)
            {
                this.componentId = attribute.ComponentId;
            }

        }
        private Object GetDefaultValue(string propName)
        {
            var t = this.GetType().GetProperty(propName).PropertyType;
            if (t.IsValueType)
                return Activator.CreateInstance(t);
            else
                return null;
        }
    }
}
