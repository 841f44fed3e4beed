/*
 * Defines a workflow voting rule component whose componentId comes from the ComponentAttribute on
 * its runtime type, which is 80105 for this class. It keeps the parent passed to its constructor
 * and can compute a type-based default value for any of its properties.
 */
using Newtonsoft.Json.Linq;
using System.ComponentModel;
using Newtonsoft.Json;
using System.Reflection;
using System;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment;

namespace SourceCode.WebDesigner.Framework.ObjectModel.Workflow.ConfiguredRules
{
    [Component(80105)]
    public class ConfiguredVotingCustomRule : SourceCode.WebDesigner.Framework.ObjectModel.Core.ConfiguredRules.ConfiguredRule
    {
         /// <summary>
         /// JsonIgnore keeps the parent object out of the rule's serialized JSON.
         /// </summary>
         [JsonIgnore]
        public object parent
        {
            get; set;
        }

        public ConfiguredVotingCustomRule()
            : base()
        {
            InitializeComponent();
        }
                
        public ConfiguredVotingCustomRule(ComponentController controller, object parent, JObject jsonObject) :
            base(controller, parent, jsonObject)
        {
            this.parent = parent;

            // Either branch takes componentId from the attribute; without one, the value set by
            // the base constructor stays.
            if(jsonObject != null)
            {
                var componentAttrib = GetType().GetCustomAttribute<ComponentAttribute>();

                if(componentAttrib != null)
                {
                    this.componentId = componentAttrib.ComponentId;
                }
            }
            else
            {
                InitializeComponent();
            }            
        }

        private void InitializeComponent()
        {
            var componentAttrib = GetType().GetCustomAttribute<ComponentAttribute>();

            if(componentAttrib != null)
            {
                this.componentId = componentAttrib.ComponentId;
            }
        }

        private object GetDefaultValue(string propName)
        {
            // propName must name a public property of the runtime type, otherwise prop is null and
            // the next line throws.
            var prop = GetType().GetProperty(propName);
            var t = prop.PropertyType;
           
            // Value types get a new default instance, for example 0 for int or false for bool;
            // reference types get null.
            return t.IsValueType ? Activator.CreateInstance(t) : null;
        }
    }
}
