/*
 * Extends the form component with a URL expression and a list of form parameters. Built from JSON,
 * it reuses or creates the URL expression depending on the id the controller resolves, builds the
 * parameter list through the controller, and takes its component id from its Component attribute.
 * Built empty, it gets a blank expression, an empty list and the same id.
 */
using System;
using System.Reflection;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Model;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Collections;

using SourceCode.WebDesigner.Framework.ObjectModel.Core.ConfiguredSmartFields;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Events;

namespace SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Events.Client
{
    [Component(30015)]
    public class CustomForm : ClientForm
    {
        /// <summary>
        /// This hides the base class parent, so both are assigned: the base constructor sets its
        /// own and this constructor sets this one.
        /// </summary>
        [JsonIgnore]
        public object parent { get; set; }

        public Expression url { get; set; }

        public VariantListCollection<FormParameter> parameters { get; set; }

        public CustomForm()
        {
            InitializeComponent();
        }

        public CustomForm(ComponentController controller, object parent, JObject jsonObject) : base(controller, parent, jsonObject)
        {
            this.parent = parent;
            if (jsonObject != null)
            {
                // A positive id means the controller can supply an existing Expression for this
                // JSON; zero or less builds a new one from the JSON.
                int componentId = controller.GetComponentId(((dynamic)jsonObject).url, typeof(Expression));
                if (componentId > 0)
                {
                    url = controller.GetObject<Expression>(this, ((dynamic)jsonObject).url, componentId);
                }
                else
                {
                    url = new Expression(controller, this, ((dynamic)jsonObject).url);
                }

                parameters = controller.CreateVariantList<FormParameter>(this, ((dynamic)jsonObject).parameters);

                // The attribute is read from the runtime type, so a subclass with its own
                // attribute gets its own id.
                var attribute = GetType().GetCustomAttribute<ComponentAttribute>();
                if (attribute != null)
                {
                    this.componentId = attribute.ComponentId;
                }
            }
            else
                InitializeComponent();
        }

        /// <summary>
        /// Gives both members non-null empty values so a fresh form can be used before any URL or
        /// parameter is set.
        /// </summary>
        void InitializeComponent()
        {
            url = new Expression();
            parameters = new VariantListCollection<FormParameter>();

            var attribute = GetType().GetCustomAttribute<ComponentAttribute>();
            if (attribute != null)
            {
                this.componentId = attribute.ComponentId;
            }
        }

        private object GetDefaultValue(string propName)
        {
            var propType = GetType().GetProperty(propName).PropertyType;
            if (propType.IsValueType) return Activator.CreateInstance(propType);
            else return null;
        }
    }
}
