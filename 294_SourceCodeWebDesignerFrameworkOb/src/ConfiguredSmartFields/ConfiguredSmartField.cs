/*
 * Defines two configured smart field components. Each can be rebuilt from a JObject through a
 * ComponentController or created empty, and each takes its numeric component id from its Component
 * attribute. The JSON constructors read fields through dynamic access and fall back to the
 * property type's default when a field is absent. A null JObject runs the same initialization as
 * the parameterless constructor. SmartObjectFieldProperty also builds its value Expression, either
 * through the controller or directly from the JSON.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.ConfiguredSmartFields;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment;
using System;
using System.Linq;
using System.Reflection;


namespace SourceCode.WebDesigner.Framework.ObjectModel.Workflow.ConfiguredSmartFields
{
    [Component(10027)]
    public class SmartObjectFieldProperty : ConfiguredSmartField
    {
        /// <summary>
        /// Left out of JSON serialization; it only holds the owner passed to the constructor.
        /// </summary>
        [JsonIgnore]
        public object parent { get; set; }

        public SmartObjectFieldProperty()
        {
            InitializeComponent();
        }

        public SmartObjectFieldProperty(ComponentController controller, object parent, JObject jsonObject) : base(controller, parent, jsonObject)
        {
            this.parent = parent;

            if (jsonObject != null)
            {
                // An absent externalReference falls back to GetDefaultValue, which yields null
                // here because the property is a string.
                this.externalReference = (string)(((dynamic)jsonObject).externalReference != null ? ((dynamic)jsonObject).externalReference : GetDefaultValue("externalReference"));

                int valueComponentId = (int)controller.GetComponentId(((dynamic)jsonObject).value, typeof(Expression));
                // A positive id from the controller means the Expression is fetched through
                // GetObject. Zero or less means a new Expression is built straight from the JSON
                // value.
                if (valueComponentId > 0)
                {
                    this.value = controller.GetObject<Expression>(this, ((dynamic)jsonObject).value, valueComponentId);
                }
                else
                {
                    this.value = new Expression(controller, this, ((dynamic)jsonObject).value);
                }

                // With the attribute on this class, componentId becomes 10027.
                var componentAttribute = GetType().GetCustomAttribute<ComponentAttribute>();
                if (componentAttribute != null)
                {
                    // set ComponentId from Attribute
                    this.componentId = componentAttribute.ComponentId;
                }
            }
            else
            {
                // Without JSON, the object gets the same empty Expression and component id as the
                // parameterless constructor.
                InitializeComponent();
            }
        }

        void InitializeComponent()
        {
            this.value = new Expression();
            var ca = GetType().GetCustomAttribute<ComponentAttribute>();
            if (ca != null)
            {
                componentId = ca.ComponentId;
            }
        }

        /// <summary>
        /// Returns a zeroed instance for value-type properties and null otherwise. The name must
        /// match a public property, or GetProperty returns null and the next step throws.
        /// </summary>
        object GetDefaultValue(string propName)
        {
            var type = this.GetType().GetProperty(propName).PropertyType;
            if (type.IsValueType) return Activator.CreateInstance(type);
            else return null;
        }

        public string externalReference { get; set; }

        public Expression value { get; set; }
    }

    [Component(10018)]
    public class SmartWizardField : ConfiguredSmartField
    {
        [JsonIgnore]
        public object parent { get; set; }

        public SmartWizardField()
        {
            InitializeComponent();
        }

        public SmartWizardField(ComponentController controller, object parent, JObject jsonObject) : base(controller, parent, jsonObject)
        {
            this.parent = parent;

            if (jsonObject != null)
            {
                // An absent id leaves the property null, since GetDefaultValue returns null for
                // the string type.
                this.id = (string)(((dynamic)jsonObject).id != null ? ((dynamic)jsonObject).id : GetDefaultValue("id"));

                ComponentAttribute componentAttribute = GetType().GetCustomAttribute<ComponentAttribute>();
                if (componentAttribute != null)
                {
                    // set ComponentId from Attribute
                    this.componentId = componentAttribute.ComponentId;
                }
            }
            else
            {
                InitializeComponent();
            }
        }

        /// <summary>
        /// Sets componentId to 10018 from the attribute; unlike the other class, there is no value
        /// to initialize.
        /// </summary>
        void InitializeComponent()
        {
            ComponentAttribute componentAttribute = GetType().GetCustomAttribute<ComponentAttribute>();
            if (componentAttribute != null)
            {
                // set ComponentId from Attribute
                this.componentId = componentAttribute.ComponentId;
            }
        }

        object GetDefaultValue(string propName)
        {
            var type = this.GetType().GetProperty(propName).PropertyType;
            if (type.IsValueType) return Activator.CreateInstance(type);
            else return null;
        }

        public string id { get; set; }
    }
}
