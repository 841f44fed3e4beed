/*
 * Builds a property-mapper row component, either empty or filled in from a JSON object. The JSON
 * constructor copies each scalar field from the JSON member of the same name. When that member is
 * absent, it uses the default value of the property's type. It asks the component controller to
 * resolve the nested value collection. Both construction paths leave value and parentGroupings
 * non-null and take componentId from the Component attribute on the runtime type.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Events.SmartWizard;

namespace SourceCode.WebDesigner.Framework.ObjectModel.Workflow.SmartWizards.WizardPages.Controls
{
    [Component(60029)]
    public class PropertyMapperRow : ValidatedComponent
    {
        /// <summary>
        /// Excluded from JSON serialization; holds whatever object was passed as parent to the JSON
        /// constructor.
        /// </summary>
        [JsonIgnore]
        public object parent { get; set; }

        public PropertyMapperRow()
        {
            InitializeComponent();
        }

        public PropertyMapperRow(ComponentController controller, object parent, JObject jsonObject) : base(controller, parent, jsonObject)
        {
            this.parent = parent;

            if (jsonObject != null)
            {
                // Dynamic access on a JObject gives null for a missing member, which triggers the
                // fallback. For key the fallback is null, while bool fields such as locked fall
                // back to false.
                key = ((dynamic)jsonObject).key != null ? ((dynamic)jsonObject).key : GetDefaultValue(nameof(key));
                rowTitle = ((dynamic)jsonObject).rowTitle != null ? ((dynamic)jsonObject).rowTitle : GetDefaultValue(nameof(rowTitle));
                type = ((dynamic)jsonObject).type != null ? ((dynamic)jsonObject).type : GetDefaultValue(nameof(type));
                typeIcon = ((dynamic)jsonObject).typeIcon != null ? ((dynamic)jsonObject).typeIcon : GetDefaultValue(nameof(typeIcon));
                locked = ((dynamic)jsonObject).locked != null ? ((dynamic)jsonObject).locked : GetDefaultValue(nameof(locked));
                altered = ((dynamic)jsonObject).altered != null ? ((dynamic)jsonObject).altered : GetDefaultValue(nameof(altered));
                required = ((dynamic)jsonObject).required != null ? ((dynamic)jsonObject).required : GetDefaultValue(nameof(required));
                // The controller maps the JSON value payload to an id for
                // PropertyMapperRowValueCollection. A positive id has the controller supply the
                // object by that id; zero or less builds a new collection from the same JSON.
                int componentId = controller.GetComponentId(((dynamic)jsonObject).value, typeof(PropertyMapperRowValueCollection));
                if (componentId>0)
                {
                    value = controller.GetObject<PropertyMapperRowValueCollection>(this, ((dynamic)jsonObject).value, componentId);
                }
                else
                {
                    value = new PropertyMapperRowValueCollection(controller, this, ((dynamic)jsonObject).value);
                }
                // An absent parentGroupings member yields an empty list rather than null, so
                // callers can enumerate it without a null check.
                parentGroupings = ((dynamic)jsonObject).parentGroupings != null ? ((Newtonsoft.Json.Linq.JArray)((dynamic)jsonObject).parentGroupings).ToObject<List<string>>() : new List<string>();
                isParameter = ((dynamic)jsonObject).isParameter != null ? ((dynamic)jsonObject).isParameter : GetDefaultValue(nameof(isParameter));
                isReturnProperty = ((dynamic)jsonObject).isReturnProperty != null ? ((dynamic)jsonObject).isReturnProperty : GetDefaultValue(nameof(isReturnProperty));
                // The attribute is read from GetType(), so a subclass carrying its own Component
                // attribute gets that id instead of 60029.
                SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment.ComponentAttribute caComponent = (SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment.ComponentAttribute)GetType().GetCustomAttribute(typeof(SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment.ComponentAttribute));
                if (caComponent != null)
                this.componentId = caComponent.ComponentId;
            }
            else
            {
                // With no JSON, only value, parentGroupings and componentId are set; string fields
                // stay null and bool fields false.
                InitializeComponent();
                
            }
        }

        private void InitializeComponent()
        {
             value = new PropertyMapperRowValueCollection();
             parentGroupings = new List<string>();
            SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment.ComponentAttribute caComponent = (SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment.ComponentAttribute)GetType().GetCustomAttribute(typeof(SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment.ComponentAttribute));
              if (caComponent != null)
                  this.componentId = caComponent.ComponentId;
        }

        /// <summary>
        /// Finds the property by name through reflection. Value types yield a fresh default
        /// instance and reference types null. For example, "locked" is bool and gives false, while
        /// "rowTitle" is string and gives null.
        /// </summary>
        private object GetDefaultValue(string propName)
        {
            Type type = this.GetType().GetProperty(propName).PropertyType;
            if (type.IsValueType)
                return  System.Activator.CreateInstance(type);
            return null;
        }

        public string key { get; set; }

        public string rowTitle { get; set; }

        public string type { get; set; }

        public string typeIcon { get; set; }

        public bool locked { get; set; }

        public bool altered { get; set; }

        public bool required { get; set; }

        public PropertyMapperRowValueCollection value { get; set; }

        public List<string> parentGroupings { get; set; }

        public bool isParameter { get; set; }

        public bool isReturnProperty { get; set; }
    }
}
