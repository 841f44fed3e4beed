/*
 * Holds an event platform configuration: a list of Subscription components plus a reference to its
 * owner. It is either built empty or filled from a JSON object through the ComponentController.
 * Both paths set componentId from the class's Component attribute, which is 90000 here.
 */
using System.Diagnostics;
using System.Reflection;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Collections;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Model;

namespace SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.EventPlatform
{
	/// <summary>
	/// The EventPlatformConfiguration class.
	/// Represents a EventPlatformConfiguration configuration.
	/// </summary>
	[Component(90000)]
	public class EventPlatformConfiguration : ValidatedComponent
	{
		public EventPlatformConfiguration()
		{
            // Gives a new instance an empty subscription list and its component id, the same state
            // the JSON constructor reaches when it is given null.
            this.InitializeComponent();
    }

		public EventPlatformConfiguration(ComponentController controller, object parent, JObject jsonObject) : 
			base(controller, parent, jsonObject)
		{
			this.parent = parent;
				if ((jsonObject != null))
                {
                    // The controller turns the JSON subscriptions value into Subscription
                    // components, passing this instance as their parent.
                    subscriptions = controller.CreateVariantList<Subscription>(this, ((dynamic)jsonObject).subscriptions);

					// GetType() reads the runtime class's attribute, so a subclass with its own
					// Component attribute gets that id instead of 90000.
					ComponentAttribute componentAttribute = ((ComponentAttribute)(this.GetType().GetCustomAttribute<ComponentAttribute>()));
					if ((componentAttribute != null))
					{
						this.componentId = componentAttribute.ComponentId;
					}
                }
                else
                {
                    this.InitializeComponent();
                }
        }

		private void InitializeComponent()
		{
			this.subscriptions = new VariantListCollection<Subscription>();

					ComponentAttribute componentAttribute = ((ComponentAttribute)(this.GetType().GetCustomAttribute<ComponentAttribute>()));
					if ((componentAttribute != null))
					{
						this.componentId = componentAttribute.ComponentId;
					}
        }

        private object GetDefaultValue(string propName)
        {
        	System.Type type = this.GetType().GetProperty(propName).PropertyType;
			if (type.IsValueType)
				return System.Activator.CreateInstance(type);
			else
				return null;
        }

		public VariantListCollection<Subscription> subscriptions {get; set;}

		/// <summary>
		/// Excluded from JSON so that serializing this component does not also serialize its owner.
		/// </summary>
		[JsonIgnore]
		public object parent { get; set; }
	}
}
