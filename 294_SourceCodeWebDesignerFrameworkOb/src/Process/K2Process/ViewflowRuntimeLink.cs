using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using System;
using System.Linq;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment;

namespace SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process
{
    /// <summary>
    /// The viewflow component that deals with activity and line interactions during process execution.
    /// </summary>
    [Component(-2)]
    public class ViewflowRuntimeLink : ViewflowRuntime
    {
        /// <summary>
        /// The parent object of this component.
        /// </summary>
        [JsonIgnore]
        public object parent { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ViewflowRuntimeLink" /> class. The empty constructor is used when a new component is created from toolbox.
        /// </summary>
        public ViewflowRuntimeLink()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ViewflowRuntimeLink" /> class. The back end uses this constructor when restoring an existing component.
        /// </summary>
        /// <param name="controller">The controller to be used to initialize the component.</param>
        /// <param name="parent">The parent of the component. Currently the parent is the process.</param>
        /// <param name="jsonObject">The json object to use to initialize the component.</param>
        public ViewflowRuntimeLink(ComponentController controller, object parent, JObject jsonObject) : base(controller, parent, jsonObject)
        {
            // The parent is kept only in memory; JsonIgnore leaves it out of saved JSON, so it
            // must be passed in again on each restore.
            this.parent = parent;

            // The base constructor has already copied the saved fields from jsonObject, so the
            // only remaining step is the empty initialization when nothing was saved.
            if (jsonObject == null)
                this.InitializeComponent();
        }

        /// <summary>
        /// Initialize the component.
        /// </summary>
        private void InitializeComponent()
        {
        }

        /// <summary>
        /// Get the value based on the type. Returns default value of the correspondingly type. 
        /// </summary>
        /// <returns> default value of the corresponding component. </returns>
        private object GetDefaultValue(string propName)
        {
            // This private copy is not reached by the base constructor, which calls its own
            // version; here it resolves properties on the runtime type the same way.
            var type = this.GetType().GetProperty(propName).PropertyType;
            if (type.IsValueType)
                return Activator.CreateInstance(type);

            return null;
        }
    }
}
