/*
 * Models a wizard page that is built either empty or from a JSON object, holding its controls,
 * rows and four string settings. The JSON constructor builds the control and row lists through the
 * controller and copies each string field from the JSON, falling back to a type default. It also
 * reads the component id from the class's Component attribute. With null JSON it does the same
 * setup as the parameterless constructor.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Collections;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.SmartWizards.WizardPages.Controls;
using System;
using System.Reflection;

namespace SourceCode.WebDesigner.Framework.ObjectModel.Workflow.SmartWizards.WizardPages
{
    [Component(60002)]
    public class SmartWizardPage : WizardPage
    {
        /// <summary>
        /// Kept out of JSON serialization.
        /// </summary>
        [JsonIgnore]
        public object parent
        {
            get;
            set;
        }

        public SmartWizardPage()
        {
            InitializeComponent();
        }

        public SmartWizardPage(ComponentController controller, object parent, JObject jsonObject) : base(controller, parent, jsonObject)
        {
            this.parent = parent;

            if (jsonObject != null)
            {
                dynamic json = jsonObject;

                // Passes this page as owner of the created controls.
                this.controls = controller.CreateVariantList<SmartWizardControl>(this, json.controls);

                this.rows = controller.CreateVariantList<SmartWizardRow>(this, json.rows);

                // A missing key yields null, so the default is used; for string properties the
                // default is also null.
                this.header = json.header != null ? json.header : this.GetDefaultValue("header");

                this.title = json.title != null ? json.title : this.GetDefaultValue("title");

                this.name = json.name != null ? json.name : this.GetDefaultValue("name");

                this.onLoad = json.onLoad != null ? json.onLoad : this.GetDefaultValue("onLoad");

                ComponentAttribute componentAttribute = this.GetType().GetCustomAttribute<ComponentAttribute>();
                if (componentAttribute != null)
                {
                    this.componentId = componentAttribute.ComponentId;
                }
            }
            else
            {
                // Gives empty lists rather than unset ones when no JSON is supplied.
                this.InitializeComponent();
            }
        }

        private void InitializeComponent()
        {
            this.controls = new VariantListCollection<SmartWizardControl>();

            this.rows = new VariantListCollection<SmartWizardRow>();

            ComponentAttribute componentAttribute = this.GetType().GetCustomAttribute<ComponentAttribute>();
            if (componentAttribute != null)
            {
                this.componentId = componentAttribute.ComponentId;
            }
        }

        private object GetDefaultValue(string propName)
        {
            // propName must match a public property name exactly, here lowercase, or GetProperty
            // returns null.
            Type type = this.GetType().GetProperty(propName).PropertyType;

            if (type.IsValueType)
            {
                // For example, an int property yields 0; reference types such as string yield
                // null.
                return Activator.CreateInstance(type);
            }

            return null;
        }

        public VariantListCollection<SmartWizardControl> controls { get; set; }

        public VariantListCollection<SmartWizardRow> rows { get; set; }

        public string header { get; set; }

        public string title { get; set; }

        public string name { get; set; }

        public string onLoad { get; set; }
    }
}
