/*
 * Holds the name, type and target of a wizard definition event. The controller-based constructor
 * reads them from a JSON object, and the parameterless one leaves them unset. Both paths copy the
 * id from the class's Component attribute into componentId.
 */
#pragma warning disable 1591

namespace SourceCode.WebDesigner.Framework.ObjectModel.Workflow.SmartWizards.Events
{
	using System;
	using System.Reflection;
	using Core;
	using Core.Collections;
	using Core.Deployment;
	using Core.Model;
	using Newtonsoft.Json;
	using Newtonsoft.Json.Linq;
	
	[Component(60031)]
	public class SmartWizardDefinitionEvent : ValidatedComponent
	{
		public SmartWizardDefinitionEvent()
		{
			this.InitializeComponent();
		}

		public SmartWizardDefinitionEvent(ComponentController controller, object parent, JObject jsonObject) : base(controller, parent, jsonObject)
		{
			this.parent = parent;

			if (jsonObject != null)
			{
				// A JSON member that is missing falls back to GetDefaultValue, which gives null
				// here because name, type and target are all strings.
				name = ((dynamic)jsonObject).name != null ? ((dynamic)jsonObject).name : GetDefaultValue("name");
				type = ((dynamic)jsonObject).type != null ? ((dynamic)jsonObject).type : GetDefaultValue("type");
				target = ((dynamic)jsonObject).target != null ? ((dynamic)jsonObject).target : GetDefaultValue("target");
                ComponentAttribute ca = GetType().GetCustomAttribute<ComponentAttribute>();
                if (ca != null) { this.componentId = ca.ComponentId; }
            }
            else
			{
				this.InitializeComponent();
			}
		}
		
		private void InitializeComponent()
		{
            ComponentAttribute ca = GetType().GetCustomAttribute<ComponentAttribute>();
            if (ca != null) { this.componentId = ca.ComponentId; }
        }

        /// <summary>
        /// Gives the zero value for a value-type property, such as 0 for an int, and null for a
        /// reference type. It finds the property by name through reflection.
        /// </summary>
        private object GetDefaultValue(string propName)
		{
			Type propType = this.GetType().GetProperty(propName).PropertyType;

			if (propType.IsValueType)
			{
				return Activator.CreateInstance(propType);
			}
			else
			{
				return null;
			}
		}

        [JsonIgnore]
		public object parent { get; set; }

		public string name { get; set; }

		public string type { get; set; }

		public string target { get; set; }
    }
}
