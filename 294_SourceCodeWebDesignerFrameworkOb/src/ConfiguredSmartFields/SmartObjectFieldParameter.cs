/*
 * Builds a workflow parameter field from its JSON form, or as an empty field when no JSON is
 * given. From JSON it keeps the parent, reads externalReference with a default, and resolves the
 * value into an Expression. Both paths take componentId from the Component attribute.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.ConfiguredSmartFields;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment;
using System.Reflection;
namespace SourceCode.WebDesigner.Framework.ObjectModel.Workflow.ConfiguredSmartFields
{
    [Component(10026)]
    public class SmartObjectFieldParameter : ConfiguredSmartField
    {
        /// <summary>
        /// Newtonsoft skips this when serializing, so the parent is not written back into the JSON.
        /// </summary>
        [JsonIgnore()]
        public new object parent { get; set; }
        public SmartObjectFieldParameter()
        {
            InitializeComponent();
        }
        public SmartObjectFieldParameter(ComponentController controller, object parent, JObject jsonObject) : base(controller, parent, jsonObject)
        {
            this.parent = parent;
            if ((jsonObject is object))
            {
                // A missing externalReference falls back to GetDefaultValue, which yields null for
                // this string property.
                externalReference = ((dynamic)jsonObject).externalReference == null ? GetDefaultValue("externalReference") : ((dynamic)jsonObject).externalReference;
                int guid = controller.GetComponentId(((dynamic)jsonObject).value, typeof(Expression));
                // A positive id makes the controller supply the Expression; zero or less builds a
                // fresh one from the JSON value.
                if (guid > 0)
                    value = controller.GetObject<Expression>(this, ((dynamic)jsonObject).value, guid);
                else
                    value = new Expression(controller, this, ((dynamic)jsonObject).value);
                var att = GetType().GetCustomAttribute<ComponentAttribute>();
                if ((att is object))
                    componentId = att.ComponentId;
            }
            else
            {
                InitializeComponent();
            }
        }
        private void InitializeComponent()
        {
            value = new Expression();
            var att = GetType().GetCustomAttribute<ComponentAttribute>();
            if ((att is object))
                componentId = att.ComponentId;
        }
        private object GetDefaultValue(string propName)
        {
            var prop = GetType().GetProperty(propName);
            var t = prop.PropertyType;
            // Value types get their zeroed instance, such as 0 for int.
            if (t.IsValueType)
            {
                return System.Activator.CreateInstance(t);
            }

            return null;
        }

        public new string externalReference { get; set; }
        public new Expression value { get; set; }
    }
}
