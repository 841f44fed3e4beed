/*
 * Represents a workflow context entry that the shared item base builds from JSON, adding a parent
 * name and a directly held parent reference. Construction first passes the controller, parent and
 * JSON to the base, then reads parentName, which defaults to null when the key is absent.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.ItemProvider;
using System;

namespace SourceCode.WebDesigner.Framework.ObjectModel.Workflow.ItemProvider
{
    [Component]
    public class WorkflowContextItem : ItemBase<WorkflowContextItem, WorkflowContextBrowserItemTypes>
    {
        /// <summary>
        /// Hides the base parent member and is left out of JSON serialization, so the parent
        /// reference is not written back out.
        /// </summary>
        [JsonIgnore]
        public new object parent { get; set; }

        public WorkflowContextItem() 
        {
            InitializeComponent();
        }

        public WorkflowContextItem(ComponentController controller, object parent, JObject jsonObject) : base(controller, parent, jsonObject)
        {
            // Assigned before the JSON check, so the reference is kept even when no JSON is given.
            this.parent = parent;

            if (jsonObject != null)
            {
                dynamic json = jsonObject;
                this.parentName = (json.parentName != null) ? json.parentName : GetDefaultValue(nameof(this.parentName));
            }
            else
            {
                InitializeComponent();
            }
        }

        private void InitializeComponent()
        {
        }

        private object GetDefaultValue(string propName)
        {
            var type = GetType().GetProperty(propName).PropertyType;
            if (type.IsValueType)
            {
                return System.Activator.CreateInstance(type);
            }
            return null;
        }
        public string parentName { get; set; }
    }
}
