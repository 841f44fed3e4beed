/*
 * Models a client context item whose JSON loading is left to the generic item base. The class only
 * keeps the parent reference it is given and, when built without JSON, calls an initialization
 * hook whose body is empty.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.ItemProvider;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment;

namespace SourceCode.WebDesigner.Framework.ObjectModel.Workflow.ItemProvider
{
    [Component(0)]
    public class ClientContextItem : ItemBase<ClientContextItem, WorkflowContextBrowserItemTypes>
    {
        /// <summary>
        /// Excluded from Json.NET serialization, so the link back to the parent exists only in
        /// memory.
        /// </summary>
        [JsonIgnore]
        public object parent { get; set; }
        public ClientContextItem() : base()
        {
            InitializeComponent();
        }

        public ClientContextItem(ComponentController controller, object parent, JObject jsonObject) : base(controller, parent, jsonObject)
        {
            this.parent = parent;
            if (jsonObject == null)
            {
                InitializeComponent();
            }
        }

        private void InitializeComponent()
        {
        }

        /// <summary>
        /// Returns the zero value for a value-type property (false, 0) and null otherwise; propName
        /// must name a public property of the runtime type, or PropertyType is read on null.
        /// </summary>
        private object GetDefaultValue(string propName)
        {
            Type type = this.GetType().GetProperty(propName).PropertyType;
            if (type.IsValueType)
            {
                return Activator.CreateInstance(type);
            }
            else
            {
                return null;
            }
        }
    }
}
