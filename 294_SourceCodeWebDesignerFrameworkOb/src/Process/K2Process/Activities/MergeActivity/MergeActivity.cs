/*
 * Defines the merge activity component, tagged with its component id through ComponentAttribute.
 * Both constructors end with componentId copied from that attribute by reflection, and the JSON
 * constructor also hands controller, parent and JSON to the Activity base and keeps the parent in
 * a property the Newtonsoft serializer skips.
 */
using System;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Reflection;
using Core = SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.SmartObjects.Client;

namespace SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Activities.MergeActivity
{
    [Component(40010)]
    public class MergeActivity : Activity
    {
        //This property really shouldn't exist, but we need it because of the way we were deserializing the way we were deserializing.  
        [JsonIgnore]
        public object parent { get; set; }

        /// <summary>
        /// Used without JSON: only the component id is set here, after the base parameterless
        /// constructor has run.
        /// </summary>
        public MergeActivity()
        {
            InitializeComponent();
        }

        public MergeActivity(ComponentController controller, object parent, JObject jsonObject)
            : base(controller, parent, jsonObject)
        {
            this.parent = parent;

            //Get component attribute id
            if (jsonObject != null)
            {

                // GetType() gives the runtime type, so a subclass carrying its own attribute would
                // get that id instead.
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
            // If no public property has this name, GetProperty returns null and reading
            // PropertyType throws.
            System.Type type = this.GetType().GetProperty(propName).PropertyType;
            if (type.IsValueType)
            {
                // Value types get their zero value, e.g. false for bool; reference types get null.
                return Activator.CreateInstance(type);
            }
            return null;
        }
        #endregion
    }
}
