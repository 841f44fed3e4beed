/*
 * Represents a forms control as a designer component item typed by
 * WorkflowContextBrowserItemTypes, with no data properties beyond its parent. The JSON constructor
 * hands the controller, parent and JSON to ItemBase and keeps the parent locally. It runs
 * InitializeComponent only when no JSON is given.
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
    public class FormsControlItem : ItemBase<FormsControlItem, WorkflowContextBrowserItemTypes>
    {
        /// <summary>
        /// Excluded from JSON serialization, so the parent link stays in memory only.
        /// </summary>
        [JsonIgnore]
        public object parent { get; set; }
        
        public FormsControlItem() => InitializeComponent();

        public FormsControlItem(ComponentController controller, object parent, JObject jsonObject) : base(controller, parent, jsonObject)
        {
            this.parent = parent;
            if (jsonObject == null) InitializeComponent();            
        }

        private void InitializeComponent()
        {
        }

        private object GetDefaultValue(string propName)
        {
            // Resolves the property type by name, giving a default instance for value types and
            // null otherwise.
            var type = GetType().GetProperty(propName).PropertyType;

            if (type.IsValueType)
            {
                return Activator.CreateInstance(type);
            }

            return null;
        }
    }
}
