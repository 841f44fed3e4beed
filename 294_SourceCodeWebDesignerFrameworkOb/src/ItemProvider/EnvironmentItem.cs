/*
 * Represents an environment entry as a designer component item typed by DataFieldTypes, with no
 * data properties beyond its parent. The JSON constructor hands the controller, parent and JSON to
 * ItemBase and stores the parent locally. It runs InitializeComponent only when no JSON is
 * supplied.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.ItemProvider;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process;
using System.ComponentModel;
using static SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.DataFieldTypes;

namespace SourceCode.WebDesigner.Framework.ObjectModel.Workflow.ItemProvider
{
    [Component]
    public class EnvironmentItem : ItemBase<EnvironmentItem, DataFieldTypes>
    {
        /// <summary>
        /// Ignored by the JSON serializer, so the parent link is never written out.
        /// </summary>
        [JsonIgnore]
        public object parent { get; set; }
        
        public EnvironmentItem() => InitializeComponent();

        public EnvironmentItem(ComponentController controller, object parent, JObject jsonObject) : base(controller, parent, jsonObject)
        {
            this.parent = parent;
            if (jsonObject == null) InitializeComponent();            
        }

        private void InitializeComponent()
        {
        }

        private object GetDefaultValue(string propName)
        {
            // Finds the named property by reflection and returns a new default instance for a
            // value type, or null for a reference type.
            var type = GetType().GetProperty(propName).PropertyType;

            if (type.IsValueType)
            {
                return Activator.CreateInstance(type);
            }

            return null;
        }
    }
}
