/*
 * Carries five filter, index and ordering settings as a validated component, built either empty or
 * from a JSON object. The JSON constructor copies each setting from the JSON, falling back to the
 * property type's default when the key is absent. Every construction path then stamps componentId
 * from the class's Component attribute.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using SourceCode.SmartObjects.Client;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Model;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process;
using System;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics;
using System.Reflection;
using System.Web.Configuration;
using System.Xml.Serialization;

namespace SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process
{
    [Component(50011)]
    public class SmartObjectListOptions : ValidatedComponent
    {
        /// <summary>
        /// Kept out of JSON serialization, so only the five settings and base-class data are
        /// written.
        /// </summary>
        [JsonIgnore]
        public object parent { get; set; }

        public SmartObjectListOptions() { InitializeComponent(); }

        public SmartObjectListOptions(ComponentController controller, object parent, JObject jsonObject) : base(controller, parent, jsonObject)
        {
            this.parent = parent;
            if (jsonObject != null)
            {
                // A missing key reads as null through dynamic access, so the default is used
                // instead; for example, no "index" key gives GetDefaultValue("index"), which is 0,
                // and no "orderedBy" gives false.
                filterOption = ((dynamic)jsonObject).filterOption != null ? ((dynamic)jsonObject).filterOption : GetDefaultValue("filterOption");
                index = ((dynamic)jsonObject).index != null ? ((dynamic)jsonObject).index : GetDefaultValue("index");
                orderedBy = ((dynamic)jsonObject).orderedBy != null ? ((dynamic)jsonObject).orderedBy : GetDefaultValue("orderedBy");
                orderedByProperty = ((dynamic)jsonObject).orderedByProperty != null ? ((dynamic)jsonObject).orderedByProperty : GetDefaultValue("orderedByProperty");
                direction = ((dynamic)jsonObject).direction != null ? ((dynamic)jsonObject).direction : GetDefaultValue("direction");

                // The same attribute lookup as InitializeComponent, done here because this branch
                // does not call it.
                var componentAttribute = GetType().GetCustomAttribute<ComponentAttribute>();
                if (componentAttribute != null)
                {
                    this.componentId = componentAttribute.ComponentId;
                }
            }
            else
            {
                InitializeComponent();
            }
        }

        private void InitializeComponent()
        {
            var componentAttribute = GetType().GetCustomAttribute<ComponentAttribute>();
            if (componentAttribute != null)
            {
                this.componentId = componentAttribute.ComponentId;
            }
        }


        /// <summary>
        /// propName must match a public property name exactly; value types get their zero value and
        /// reference types such as string get null.
        /// </summary>
        private object GetDefaultValue(string propName) {
            Type t = this.GetType().GetProperty(propName).PropertyType;
            if (t.IsValueType)
                return Activator.CreateInstance(t);
            else
                return null;
        }

        public string filterOption { get; set; }
        public int index { get; set; }
        public bool orderedBy { get; set; }
        public string orderedByProperty { get; set; }
        public string direction { get; set; }
    }

}
