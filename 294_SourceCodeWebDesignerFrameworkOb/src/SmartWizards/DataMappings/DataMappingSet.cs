/*
 * Builds a data mapping set component, either empty or from a JSON object, reading its name and
 * its list of data mappings through the component controller. Both paths set componentId from the
 * class's Component attribute, which gives 60017.
 */
using System;
using System.Reflection;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Collections;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Model;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SourceCode.WebDesigner.Framework.ObjectModel.Workflow.SmartWizards.DataMappings
{
    [Component(60017)]
    public class DataMappingSet : ValidatedComponent
    {
        /// <summary>
        /// JsonIgnore keeps the parent reference out of serialized output.
        /// </summary>
        [JsonIgnore]
        public dynamic parent { get; set; }

        public string name { get; set; }

        public VariantListCollection<DataMapping> dataMappings { get; set; }

        public DataMappingSet()
        {
            this.InitializeComponent();
        }

        public DataMappingSet(ComponentController controller, object parent, JObject jsonObject)
            : base(controller, parent, jsonObject)
        {
            this.parent = parent;
            if (jsonObject != null)
            {
                // The controller builds the typed mapping list from the raw JSON array and passes
                // this set as the owner.
                this.dataMappings = (dynamic)controller.CreateVariantList<DataMapping>(this, ((dynamic)jsonObject).dataMappings);
                // A missing name falls back to GetDefaultValue. Because name is a string, which is
                // a reference type, that gives null.
                this.name = (((dynamic)jsonObject).name != null) ? ((dynamic)jsonObject).name : this.GetDefaultValue("name");
                var componentAttribute = (ComponentAttribute)GetType().GetCustomAttribute(typeof(ComponentAttribute));
                if (componentAttribute != null)
                {
                    this.componentId = componentAttribute.ComponentId;
                }
            }
            else
            {
                // A null JSON object leaves the same empty state as the parameterless constructor.
                this.InitializeComponent();
            }
        }

        private void InitializeComponent()
        {
            this.dataMappings = new VariantListCollection<DataMapping>();            
            var componentAttribute = (ComponentAttribute)GetType().GetCustomAttribute(typeof(ComponentAttribute));
            if (componentAttribute != null)
                this.componentId = componentAttribute.ComponentId;
            }
            private dynamic GetDefaultValue(string propName)
            {
                var prop = GetType().GetProperty(propName).PropertyType;
                // A value-type property gets its zero value, so an int gives 0. A reference type
                // gets null.
                if (prop.IsValueType)
                    return Activator.CreateInstance(prop);
                return null;
            }
            }
            }
