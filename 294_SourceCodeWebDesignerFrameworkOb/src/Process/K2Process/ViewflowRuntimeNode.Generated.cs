/*
 * Extends ViewflowRuntime with an integer activity instance id, filled from a JSON object when one
 * is passed. The parameterless constructor leaves the id at 0.
 */
using System;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;

namespace SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process
{
    [Core.Deployment.Component(-2)]
    public class ViewflowRuntimeNode : ViewflowRuntime
    {
        // a back pointer to the parent class for advanced scenarios.
        // The developer should cast that object to the right class to access 
        [Newtonsoft.Json.JsonIgnore()]
        public new System.Object parent { get; set; }

        public ViewflowRuntimeNode()
        {
            this.InitializeComponent();
        }

        public ViewflowRuntimeNode(ComponentController controller, System.Object parent, Newtonsoft.Json.Linq.JObject jsonObject)
            : base(controller, parent, jsonObject)
        {
            // The `new` property hides the inherited parent, so code holding a ViewflowRuntime
            // reference does not see this assignment.
            this.parent = parent;
            if ((jsonObject != null))
            {
                // A missing or null JSON field falls back to GetDefaultValue, which gives 0 for
                // this int property.
                this.activityInstanceId = ((dynamic)jsonObject).activityInstanceId != null ? ((dynamic)jsonObject).activityInstanceId : GetDefaultValue("activityInstanceId");
                // The JSON path returns early and skips InitializeComponent.
                return;
            }
              this.InitializeComponent();
        }

        private void InitializeComponent()
        {
        }
        
        private object GetDefaultValue(string propName)
        {
            // Looks up the property's declared type by reflection. Value types get their zero
            // default, and reference types get null.
            System.Type valueType = this.GetType().GetProperty(propName).PropertyType;
            if (valueType.IsValueType)
                return Activator.CreateInstance(valueType);
            return null;
        }
        
        public int activityInstanceId { get; set; }
       }
}
