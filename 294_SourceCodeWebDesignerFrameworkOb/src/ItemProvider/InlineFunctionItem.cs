/*
 * Models a serializable item holding a parameter list, an assembly id, a class name, a return type
 * name and a description. It is built either empty or from a JSON object. Fields absent from the
 * JSON fall back to their property type's default value, found by reflection.
 */
using System;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Collections;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.ItemProvider;
using System.Xml.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.ComponentModel;

namespace SourceCode.WebDesigner.Framework.ObjectModel.Workflow.ItemProvider
{
    [Component(0)]
    public class InlineFunctionItem : ItemBase<InlineFunctionItem, WorkflowContextBrowserItemTypes>
    {
        /// <summary>
        /// Marked JsonIgnore so Json.NET leaves the parent reference out when serializing this
        /// item.
        /// </summary>
        [JsonIgnore]
        public object parent { get; set; }

        public InlineFunctionItem()
        {
            InitializeComponent();
        }

        public InlineFunctionItem(ComponentController controller, object parent, JObject jsonObject) : base(controller, parent, jsonObject)
        {
            this.parent = parent;

            if (jsonObject != null)
            {
                // The controller builds the parameter list from the JSON "parameters" value, with
                // this item passed as the owner.
                parameters = controller.CreateVariantList<InlineParameter>(this, ((dynamic)jsonObject).parameters);
                // A missing field falls back to GetDefaultValue, so an absent assemblyId becomes 0
                // and absent strings become null.
                assemblyId = ((dynamic)jsonObject).assemblyId != null ? ((dynamic)jsonObject).assemblyId : GetDefaultValue("assemblyId");
                className = ((dynamic)jsonObject).className != null ? ((dynamic)jsonObject).className : GetDefaultValue("className");
                methodReturnType = ((dynamic)jsonObject).methodReturnType != null ? ((dynamic)jsonObject).methodReturnType : GetDefaultValue("methodReturnType");
                description = ((dynamic)jsonObject).description != null ? ((dynamic)jsonObject).description : GetDefaultValue("description");
            }
            else
            {
                // With no JSON, only the parameter list is set, to an empty collection.
                InitializeComponent();
            }
        }

        void InitializeComponent()
        {
            parameters = new VariantListCollection<InlineParameter>();
        }

        /// <summary>
        /// Finds the property's declared type: value types yield a new zeroed instance (int gives
        /// 0), reference types yield null.
        /// </summary>
        object GetDefaultValue(string propName)
        {
            var t = this.GetType().GetProperty(propName).PropertyType;
            if (t.IsValueType)
            {
                return Activator.CreateInstance(t);
            }
            else
            {
                return null;
            }

        }

        public VariantListCollection<InlineParameter> parameters { get; set; }
        public int assemblyId { get; set; }
        public string className { get; set; }
        public string methodReturnType { get; set; }
        public string description { get; set; }
    }
}
