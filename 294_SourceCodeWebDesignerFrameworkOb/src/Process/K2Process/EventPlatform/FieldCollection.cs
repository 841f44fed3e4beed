/*
 * Extends the property mapper row value collection with an identifier and a field type, read from
 * JSON when one is given. The base constructor handles the inherited content first. This class
 * then fills its own two properties, falling back to type defaults for missing keys, and sets
 * componentId from the Component attribute (90004).
 */
using System.Diagnostics;
using System.Reflection;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Collections;

namespace SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.EventPlatform
{
	/// <summary>
	/// The FieldCollection class.
	/// Represents a FieldCollection configuration.
	/// </summary>
	[Component(90004)]
	public class FieldCollection : SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Events.SmartWizard.PropertyMapperRowValueCollection
	{
		public FieldCollection()
		{
            this.InitializeComponent();
    }

		public FieldCollection(ComponentController controller, object parent, JObject jsonObject) : 
			base(controller, parent, jsonObject)
		{
			this.parent = parent;
				if ((jsonObject != null))
					{
						// A key absent from the JSON reads as null through dynamic access and
						// falls back to GetDefaultValue, which returns null for this string
						// property.
						this.identifier = ((((dynamic)jsonObject).identifier) != (null) ? (((dynamic)jsonObject).identifier) : (this.GetDefaultValue("identifier")));
						// Same fallback. The name passed to GetDefaultValue must match the
						// property name exactly, because an unknown name makes GetProperty return
						// null and the lookup then throws.
						this.fieldType = ((((dynamic)jsonObject).fieldType) != (null) ? (((dynamic)jsonObject).fieldType) : (this.GetDefaultValue("fieldType")));

					ComponentAttribute componentAttribute = ((ComponentAttribute)(this.GetType().GetCustomAttribute<ComponentAttribute>()));
					if ((componentAttribute != null))
					{
						this.componentId = componentAttribute.ComponentId;
					}
                }
                else
                {
                    // Without JSON, identifier and fieldType keep their type defaults and only
                    // componentId is set.
                    this.InitializeComponent();
                }
        }

		private void InitializeComponent()
		{

					ComponentAttribute componentAttribute = ((ComponentAttribute)(this.GetType().GetCustomAttribute<ComponentAttribute>()));
					if ((componentAttribute != null))
					{
						this.componentId = componentAttribute.ComponentId;
					}
        }

        private object GetDefaultValue(string propName)
        {
        	// A value type yields a fresh default instance from Activator, and a reference type
        	// yields null.
        	System.Type type = this.GetType().GetProperty(propName).PropertyType;
			if (type.IsValueType)
				return System.Activator.CreateInstance(type);
			else
				return null;
        }

		public string identifier {get; set;}

		public FieldType fieldType {get; set;}

		[JsonIgnore]
		public object parent { get; set; }
	}
}
