/*
 * Defines the timer activity and its configuration as two components with separate component ids.
 * Neither type reads any value of its own from the JSON: the JSON constructor passes controller,
 * parent and JSON to the base class, stores the parent in a property Newtonsoft ignores, and sets
 * componentId from ComponentAttribute by reflection. The parameterless constructor reaches the
 * same componentId through InitializeComponent.
 */
using System;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Reflection;
using Core = SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.SmartObjects.Client;

namespace SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Activities.TimerActivity
{
    /// <summary>
    /// The number in this attribute is what both constructors copy into componentId.
    /// </summary>
    [Component(40005)]
    public class TimerActivity : Activity
    {
        //This property really shouldn't exist, but we need it because of the way we were deserializing the way we were deserializing.  
        [JsonIgnore]
        public object parent { get; set; }

        public TimerActivity()
        {
            InitializeComponent();
        }

        /// <summary>
        /// A null jsonObject is still passed to the base constructor before the else branch sets
        /// the id.
        /// </summary>
        public TimerActivity(ComponentController controller, object parent, JObject jsonObject)
            : base(controller, parent, jsonObject)
        {
            this.parent = parent;

            //Get component attribute id
            if (jsonObject != null)
            {
                ComponentAttribute componentAttribute = GetType().GetCustomAttribute<ComponentAttribute>();
                if (componentAttribute != null)
                {
                    this.componentId = componentAttribute.ComponentId;
                }

            }
            //initialize properties and properties collections
            else
            {
                InitializeComponent();
            }

        }

        #region Methods
        private void InitializeComponent()
        {
            //Get component attribute id
            ComponentAttribute componentAttribute = GetType().GetCustomAttribute<ComponentAttribute>();
            if (componentAttribute != null)
            {
                this.componentId = componentAttribute.ComponentId;
            }
        }

        /// <summary>
        /// If propName names no public property, GetProperty returns null and the PropertyType
        /// access throws.
        /// </summary>
        private object GetDefaultValue(string propName)
        {
            System.Type type = this.GetType().GetProperty(propName).PropertyType;
            if (type.IsValueType)
            {
                return Activator.CreateInstance(type);
            }
            return null;
        }
        #endregion
    }

    /// <summary>
    /// Tagged separately from TimerActivity, so the two classes resolve to different componentId
    /// values.
    /// </summary>
    [Component(40006)]
    public class TimerActivityConfiguration : ActivityConfiguration
    {
        //This property really shouldn't exist, but we need it because of the way we were deserializing the way we were deserializing.  
        [JsonIgnore]
        public object parent { get; set; }

        public TimerActivityConfiguration()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The parent is stored here after the base constructor has already received it.
        /// </summary>
        public TimerActivityConfiguration(ComponentController controller, object parent, JObject jsonObject)
            : base(controller, parent, jsonObject)
        {
            this.parent = parent;

            //Get component attribute id
            if (jsonObject != null)
            {
                ComponentAttribute componentAttribute = GetType().GetCustomAttribute<ComponentAttribute>();
                if (componentAttribute != null)
                {
                    this.componentId = componentAttribute.ComponentId;
                }

            }
            //initialize properties and properties collections
            else
            {
                InitializeComponent();
            }
        }

        #region Methods
        private void InitializeComponent()
        {
            //Get component attribute id
            ComponentAttribute componentAttribute = GetType().GetCustomAttribute<ComponentAttribute>();
            if (componentAttribute != null)
            {
                this.componentId = componentAttribute.ComponentId;
            }
        }

        private object GetDefaultValue(string propName)
        {
            // Returns the zero value of a value-type property, or null for a reference type.
            System.Type type = this.GetType().GetProperty(propName).PropertyType;
            if (type.IsValueType)
            {
                return Activator.CreateInstance(type);
            }
            return null;
        }
        #endregion
    }
}
