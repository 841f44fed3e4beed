/*
 * Defines an event component that keeps a reference to the object that created it and takes its
 * componentId from its own Component attribute. The JSON constructor first passes the controller,
 * parent and JSON to the Event base. Both constructor paths then read that attribute, so
 * componentId ends up the same either way.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment;
using System;
using System.Reflection;

namespace SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Events.SetFolio
{
    [Component(30007)]
    public class SetFolio : Event
    {
        #region Properties

        /// <summary>
        /// Left out of JSON output. It only holds the owner passed to the JSON constructor.
        /// </summary>
        [JsonIgnore]
        public object parent { get; set; }
        #endregion

        #region Constructors
        public SetFolio()
        {
            InitializeComponent();
        }

        public SetFolio(ComponentController controller, object parent, JObject jsonObject) : base(controller, parent, jsonObject)
        {
            this.parent = parent;
            // Both branches set the inherited componentId from the attribute. The null case just
            // reuses InitializeComponent.
            if (jsonObject != null)
            {
                var customAtt = (ComponentAttribute)this.GetType().GetCustomAttribute(typeof(ComponentAttribute));
                if (customAtt != null)
                    this.componentId = customAtt.ComponentId;
            }
            else
            {
                InitializeComponent();
            }
        }
        #endregion

        #region Initalizers
        private void InitializeComponent()
        {
            var customAtt = (ComponentAttribute)this.GetType().GetCustomAttribute(typeof(ComponentAttribute));
            if (customAtt != null)
                this.componentId = customAtt.ComponentId;
        }

        private object GetDefaultValue(string propName)
        {
            // propName must name a public property of the runtime type. Otherwise GetProperty
            // returns null and reading PropertyType throws.
            var pt = this.GetType().GetProperty(propName).PropertyType;
            // Value types get their zero value (for example 0 for int). Reference types get null.
            if (pt.IsValueType)
                return Activator.CreateInstance(pt);
            else
                return null;
        }
        #endregion
    }
}
