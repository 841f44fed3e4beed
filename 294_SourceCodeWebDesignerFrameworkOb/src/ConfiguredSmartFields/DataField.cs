/*
 * Defines a smart field (component id 10000) that carries one string, dataFieldReference. The JSON
 * constructor copies that member, falling back to the property's default when it is absent. It
 * also takes componentId from the class's Component attribute. The parameterless constructor and a
 * null JSON both set only componentId.
 */
using System;
using System.Reflection;
using System.Runtime.CompilerServices;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SourceCode.WebDesigner.Framework.ObjectModel.Workflow.ConfiguredSmartFields
{
    using SourceCode.WebDesigner.Framework.ObjectModel.Core;
    using SourceCode.WebDesigner.Framework.ObjectModel.Core.ConfiguredSmartFields;
    using SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment;
    
    [Component(10000)]
    public class DataField : ConfiguredSmartField
    {
        /// <summary>
        /// Left out of JSON serialization; only the JSON constructor sets it.
        /// </summary>
        [JsonIgnore()]
        public Object parent { get; set; }

        public DataField()
        {
            this.InitializeComponent();
        }

        public DataField(ComponentController controller, Object parent, JObject jsonObject)
            : base(controller, parent, jsonObject)
        {
            this.parent = parent;
            if (jsonObject != null)
            {

                // For this String property, GetDefaultValue returns null, since String is not a
                // value type. A value-type property would get its zero value instead.
                dataFieldReference = (((dynamic)jsonObject).dataFieldReference != null ? ((dynamic)jsonObject).dataFieldReference : GetDefaultValue("dataFieldReference"));
                ComponentAttribute c = this.GetType().GetCustomAttribute<ComponentAttribute>();
                if (c != null)
                {
                    this.componentId = c.ComponentId;
                }
            }
            else
            {
                this.InitializeComponent();
            }
        }
        private void InitializeComponent()
        {
            ComponentAttribute c = this.GetType().GetCustomAttribute<ComponentAttribute>();
            if (c != null)
            {
                this.componentId = c.ComponentId;
            }

        }
        /// <summary>
        /// Looks up the named public property by reflection. A name that matches no property makes
        /// GetProperty return null, and reading PropertyType then throws.
        /// </summary>
        private object GetDefaultValue(string propName)
        {
            Type t = this.GetType().GetProperty(propName).PropertyType;
            if (t.IsValueType)
                return Activator.CreateInstance(t);
            return null;
        }
        public String dataFieldReference { get; set; }

    }
}
