/*
 * OutcomeRule holds three strings (left, operatorValue, right) and two Outcome lists named for the
 * true and false results. It is built either empty, with both lists allocated, or from a JSON
 * object. The JSON constructor copies each field, falls back to GetDefaultValue for missing
 * strings, and has the controller build the lists. Both paths set componentId from the class's
 * Component attribute.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Collections;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Model;
using System.Reflection;

namespace SourceCode.WebDesigner.Framework.ObjectModel.Workflow.SmartWizards.Outcomes
{
    [Component(60019)]
    public class OutcomeRule : ValidatedComponent
    {
        /// <summary>
        /// Marked JsonIgnore so the parent reference is kept out of serialized output.
        /// </summary>
        [JsonIgnore]
        public object parent { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="OutcomeRule"/> class.
        /// </summary>
        public OutcomeRule()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="OutcomeRule"/> class.
        /// </summary>
        /// <param name="controller">The controller.</param>
        /// <param name="parent">The parent component.</param>
        /// <param name="jsonObject">The json object the component will be created from.</param>
        public OutcomeRule(ComponentController controller, object parent, JObject jsonObject) : base(controller, parent, jsonObject)
        {
            this.parent = parent;

            if (jsonObject != null)
            {
                dynamic json = jsonObject;

                // Because left is a string, GetDefaultValue returns null, so a missing or null
                // json.left leaves left null.
                left = (json.left != null) ? json.left : GetDefaultValue("left");
                operatorValue = (json.operatorValue != null) ? json.operatorValue : GetDefaultValue("operatorValue");
                right = (json.right != null) ? json.right : GetDefaultValue("right");
                trueOutcomes = controller.CreateVariantList<Outcome>(this, json.trueOutcomes);
                falseOutcomes = controller.CreateVariantList<Outcome>(this, json.falseOutcomes);

                // This branch does not call InitializeComponent, so componentId is set here as
                // well.
                ComponentAttribute attrib = GetType().GetCustomAttribute<ComponentAttribute>();
                if (attrib != null)
                    componentId = attrib.ComponentId;
            } else
                InitializeComponent();
        }


        /// <summary>
        /// Initializes the component to its default values.
        /// </summary>
        private void InitializeComponent()
        {
            trueOutcomes = new VariantListCollection<Outcome>();
            falseOutcomes = new VariantListCollection<Outcome>();

            ComponentAttribute attrib = GetType().GetCustomAttribute<ComponentAttribute>();
            if (attrib != null)
                componentId = attrib.ComponentId;
        }

        /// <summary>
        /// Looks up the named property by reflection. Value types get their zero value through
        /// Activator, and reference types such as string get null. An unknown name makes
        /// GetProperty return null, so reading PropertyType throws a NullReferenceException.
        /// </summary>
        private object GetDefaultValue(string propName)
        {
            var propType = GetType().GetProperty(propName).PropertyType;

            if (propType.IsValueType)
                return System.Activator.CreateInstance(propType);

            return null;
        }

        public string left { get; set; }

        public string operatorValue { get; set; }

        public string right { get; set; }

        public VariantListCollection<Outcome> trueOutcomes { get; set; }

        public VariantListCollection<Outcome> falseOutcomes { get; set; }
    }
}
