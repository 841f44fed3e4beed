/*
 * Defines a validated workflow component for a client event's configuration action, filled from a
 * JSON object or left at defaults. The JSON constructor reads five fields and falls back to the
 * property type's default when a field is absent. Both construction paths copy the id from the
 * class's Component attribute into componentId.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Model;
using System;
using System.Reflection;

namespace SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Events.Client
{
    [Component(30019)]
    public class ClientEventConfigurationAction: ValidatedComponent
    {

        public bool alwaysVisible { get; set; }
        public bool continueWorkflow { get; set; }
        public string actionTitle { get; set; }
        public string originalTitle { get; set; }
        public string description { get; set; }
        /// <summary>
        /// Excluded from JSON serialization; it holds the parent object passed to the constructor.
        /// </summary>
        [JsonIgnore]
        public object parent { get; set; }


        /// <summary>
        /// Sets only componentId; the other properties keep their CLR defaults (false or null).
        /// </summary>
        public ClientEventConfigurationAction() //default constructor
        {
           
            InitializeComponent();
        }

        public ClientEventConfigurationAction(
            ComponentController controller,
            object parent,
            JObject jsonObject
            ): base( controller, parent, jsonObject)
        {
            this.parent = parent;
           
            if(jsonObject != null)
            {
                // The dynamic check is null when jsonObject lacks the key, and then
                // GetDefaultValue returns false for the bools and null for the strings.
                alwaysVisible = (((dynamic)jsonObject).alwaysVisible != null) ? ((dynamic)jsonObject).alwaysVisible : GetDefaultValue("alwaysVisible");
                continueWorkflow = (((dynamic)jsonObject).continueWorkflow != null) ? ((dynamic)jsonObject).continueWorkflow : GetDefaultValue("continueWorkflow");
                actionTitle = (((dynamic)jsonObject).actionTitle != null) ? ((dynamic)jsonObject).actionTitle : GetDefaultValue("actionTitle");
                originalTitle = (((dynamic)jsonObject).originalTitle != null) ? ((dynamic)jsonObject).originalTitle : GetDefaultValue("originalTitle");
                description = (((dynamic)jsonObject).description != null) ? ((dynamic)jsonObject).description : GetDefaultValue("description");

                // Repeats the InitializeComponent lookup, so componentId is set on this branch too
                // when the attribute is present.
                ComponentAttribute componentAttribute = this.GetType().GetCustomAttribute<ComponentAttribute>();
                if (componentAttribute != null)
                {
                    componentId = componentAttribute.ComponentId;
                }
            }
            else
            {
                InitializeComponent();
            }
        }

        void InitializeComponent()
        {
            ComponentAttribute componentAttribute = this.GetType().GetCustomAttribute<ComponentAttribute>();
            if (componentAttribute != null)
            {
                componentId = componentAttribute.ComponentId;
            }
        }

        /// <summary>
        /// Uses reflection on the named public property: a value type yields a new zero instance
        /// and a reference type yields null; an unknown name throws, because GetProperty returns
        /// null.
        /// </summary>
        object GetDefaultValue(string propName)
        {
            var propType = this.GetType().GetProperty(propName).PropertyType;
            return propType.IsValueType ? Activator.CreateInstance(propType) : null;
        }




    }
}
