/*
 * Describes a form as a workflow context browser item, identified by the formGuid and smoGuid
 * strings. The JSON constructor lets ItemBase handle the controller, parent and JSON, and stores
 * the parent outside serialization. It then copies formGuid and smoGuid from the JSON, falling
 * back to GetDefaultValue when a key is missing. With no JSON, it only runs InitializeComponent.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.ItemProvider;
using System.ComponentModel;
using static SourceCode.WebDesigner.Framework.ObjectModel.Workflow.ItemProvider.WorkflowContextBrowserItemTypes;

namespace SourceCode.WebDesigner.Framework.ObjectModel.Workflow.ItemProvider
{
    [Component]
    public class FormsItem : ItemBase<FormsItem, WorkflowContextBrowserItemTypes>
    {
        [JsonIgnore]
        public object parent { get; set; }
        
        public FormsItem() => InitializeComponent();

        public FormsItem(ComponentController controller, object parent, JObject jsonObject) : base(controller, parent, jsonObject)
        {
            this.parent = parent;
            if (jsonObject != null)
            {
                // Both identifiers are held as strings, so a missing key leaves them null rather
                // than an empty Guid value.
                var pdv = ((dynamic)jsonObject).formGuid != null ? ((dynamic)jsonObject).formGuid : GetDefaultValue(nameof(formGuid));
                this.formGuid = pdv;
                var pdv1 = ((dynamic)jsonObject).smoGuid != null ? ((dynamic)jsonObject).smoGuid : GetDefaultValue(nameof(smoGuid));
                this.smoGuid = pdv1;
            }
            else InitializeComponent();            
        }

        private void InitializeComponent()
        {
        }

        private object GetDefaultValue(string propName)
        {
            // A value-typed property would get a new default instance here, but both callers name
            // string properties, so they receive null.
            var type = GetType().GetProperty(propName).PropertyType;

            if (type.IsValueType)
            {
                return Activator.CreateInstance(type);
            }

            return null;
        }
        public string formGuid { get; set; }

        public string smoGuid { get; set; }
    }
}
