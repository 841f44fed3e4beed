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
    public class ViewflowRuntime
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ViewflowRuntime" /> class. The empty constructor is used when a new component is created from toolbox.
        /// </summary>
        public ViewflowRuntime()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ViewflowRuntime" /> class. The back end uses this constructor when restoring an existing component.
        /// </summary>
        /// <param name="controller">The controller to be used to initialize the component.</param>
        /// <param name="parent">The parent of the component. Currently the parent is the process.</param>
        /// <param name="jsonObject">The json object to use to initialize the component.</param>
        public ViewflowRuntime(ComponentController controller, object parent, JObject jsonObject)
        {
            // With no saved state the properties keep their type defaults, exactly as if every key
            // were missing.
            if (jsonObject != null)
            {
                dynamic json = jsonObject;
                // A missing JSON key and an explicit JSON null both fall back to the type default,
                // so completed becomes false, status 0 and dates DateTime.MinValue; the dynamic
                // assignment converts the JToken to the property type at run time and throws if it
                // cannot.
                completed = json.completed != null ? json.completed : GetDefaultValue(nameof(completed));
                status = json.status != null ? json.status : GetDefaultValue(nameof(status));
                startDate = json.startDate != null ? json.startDate : GetDefaultValue(nameof(startDate));
                finishDate = json.finishDate != null ? json.finishDate : GetDefaultValue(nameof(finishDate));
            }
            else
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
            // GetType() returns the runtime type, so a derived class reaching this still resolves
            // these properties through inheritance; the name must match a public property or
            // PropertyType throws a null reference.
            var type = this.GetType().GetProperty(propName).PropertyType;
            // Every property restored here is a value type, so this branch always supplies the
            // default; the null return only serves a reference-typed property.
            if (type.IsValueType)
                return Activator.CreateInstance(type);

            return null;
        }

        /// <summary>
        /// Get or set the completed flag of viewflow.
        /// </summary>
        public bool completed { get; set; }

        /// <summary>
        /// Get or set the status of viewflow.
        /// </summary>
        public int status { get; set; }

        /// <summary>
        /// Get or set the start date of viewflow.
        /// </summary>
        public DateTime startDate { get; set; }

        /// <summary>
        /// Get or set the finish date of viewflow.
        /// </summary>
        public DateTime finishDate { get; set; }
    }
}
