/*
 * Holds a list of wizard controls for exceptions. The controller builds the list from the JSON
 * controls member, and a new object starts with an empty collection instead. Both paths copy the
 * id from the Component attribute into componentId.
 */
#pragma warning disable 1591

namespace SourceCode.WebDesigner.Framework.ObjectModel.Workflow.SmartWizards.Exceptions
{
	using System;
	using System.Reflection;
	using Core;
	using Core.Collections;
	using Core.Deployment;
	using Core.Model;
	using Newtonsoft.Json;
	using Newtonsoft.Json.Linq;

	[Component(60037)]
	public class SmartWizardExceptions : ValidatedComponent
	{
		public SmartWizardExceptions()
		{
			this.InitializeComponent();
		}

		public SmartWizardExceptions(ComponentController controller, object parent, JObject jsonObject) : base(controller, parent, jsonObject)
		{
			this.parent = parent;

			if (jsonObject != null)
			{
				// The controller turns the JSON controls member into a VariantListCollection and
				// is also given this instance.
				this.controls = controller.CreateVariantList<SmartWizards.WizardPages.Controls.SmartWizardControl>(this, ((dynamic)jsonObject).controls);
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
			// This is a new object, initialize all properties to their default value
			this.controls = new VariantListCollection<SmartWizards.WizardPages.Controls.SmartWizardControl>();
            ComponentAttribute ca = GetType().GetCustomAttribute<ComponentAttribute>();
            if (ca != null) { this.componentId = ca.ComponentId; }
        }

        /// <summary>
        /// Gives a new default instance for a value-type property and null for any other, finding
        /// the property by name through reflection.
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

        /// <summary>
        /// JsonIgnore keeps the parent back-reference out of Newtonsoft serialization.
        /// </summary>
        [JsonIgnore]
		public object parent { get; set; }

        public VariantListCollection<SourceCode.WebDesigner.Framework.ObjectModel.Workflow.SmartWizards.WizardPages.Controls.SmartWizardControl> controls { get; set; }
    }
}
