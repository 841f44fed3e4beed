/*
 * Defines the default process definition component on top of K2ProcessDefinition. It stores its
 * owner and sets the inherited componentId from its Component attribute. The JSON constructor
 * hands controller, parent and JSON to the base first. Both of its branches and the parameterless
 * constructor read the same attribute, so componentId does not depend on whether JSON was given.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment;
using System;
using System.Reflection;

namespace SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.ProcessDefinitions.DefaultPD
{
    [Component(20000)]
    public class DefaultProcessDefinition : K2ProcessDefinition
    {
        #region Properties

        /// <summary>
        /// Not serialized. It holds only the parent passed in through the JSON constructor.
        /// </summary>
        [JsonIgnore]
        public object parent { get; set; }
        #endregion

        #region Constructors
        public DefaultProcessDefinition()
        {
            InitializeComponent();
        }

        public DefaultProcessDefinition(ComponentController controller, object parent, JObject jsonObject) : base(controller, parent, jsonObject)
        {
            this.parent = parent;
            // The JSON contents are read by the base constructor, not here. This class only adds
            // the attribute lookup.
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
            // Throws if propName matches no public property, because GetProperty then returns
            // null.
            var pt = this.GetType().GetProperty(propName).PropertyType;
            // For example, a bool property yields false and a string property yields null.
            if (pt.IsValueType)
                return Activator.CreateInstance(pt);
            else
                return null;
        }
        #endregion
    }
}
