/*
 * Represents a workflow activity's designer node that takes its component id from its
 * ComponentAttribute and, when built from JSON, also reads a color value. Both the parameterless
 * constructor and the JSON constructor look up componentId by reflection, and only a non-null JSON
 * object sets color.
 */
using System;
using System.Reflection;
using Newtonsoft.Json.Linq;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment;
using Newtonsoft.Json;

namespace SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process
{
    [Component(40009)]
    public class ActivityUI : ArtefactNodeUI
    {
        /// <summary>
        /// Excluded from JSON serialization; holds the parent object passed to the JSON
        /// constructor.
        /// </summary>
        [JsonIgnore]
        public object parent { get; set; }

        public string color { get; set; }

        #region Constructors

        public ActivityUI()
        {
            InitializeComponent();
        }

        public ActivityUI(ComponentController controller, object parent, JObject jsonObject)
            : base(controller, parent, jsonObject)
        {
            this.parent = parent;

            if (jsonObject != null)
            {
                // Because color is a string, a missing JSON color falls back to null.
                this.color = ((dynamic)jsonObject).color != null ? ((dynamic)jsonObject).color : GetDefaultValue("color");
                ComponentAttribute attr = this.GetType().GetCustomAttribute<ComponentAttribute>();
                if (attr != null)
                {
                    this.componentId = attr.ComponentId;
                }
            }
            else
            {
                // With no JSON, color stays unset and only componentId is filled in.
                InitializeComponent();
            }

        }

        private void InitializeComponent()
        {
            ComponentAttribute attr = this.GetType().GetCustomAttribute<ComponentAttribute>();
            if (attr != null)
            {
                this.componentId = attr.ComponentId;
            }
        }


        /// <summary>
        /// Returns a fresh default instance for value-type properties and null for reference types;
        /// an unknown property name makes GetProperty return null, so the next line throws.
        /// </summary>
        private object GetDefaultValue(string propName)
        {
            Type type = this.GetType().GetProperty(propName).PropertyType;
            if (type.IsValueType)
            {
                object thingType = Activator.CreateInstance(type);
                return thingType;
            }
            return null;
        }

        #endregion Constructors
    }
}
