/*
 * Two workflow-designer components are defined here and rebuilt from JSON through a
 * ComponentController: a Set Data Fields event configuration and the field mappings it holds. The
 * configuration asks the controller to build its mappings list from the JSON, passing itself as
 * the parent of each entry. Each mapping then reads a data field reference string and a value
 * Expression from its own JSON. When no JSON is given, either class falls back to empty defaults:
 * an empty Expression or an empty mappings collection. Both classes take their componentId from
 * their Component attribute.
 */
#pragma warning disable 0108

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Collections;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.ConfiguredSmartFields;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Model;
using SourceCode.WebDesigner.Framework.ObjectModel.Workflow;
using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.CompilerServices;
#pragma warning restore 0108

namespace SourceCode.WebDesigner.Framework.ObjectModel.Workflow.Process.K2Process.Events.SetDataFields
{
	[Component(30003)]
	public
	class SetDataFieldMapping : ValidatedComponent
	{
		/// <summary>
		/// Kept out of JSON serialization; holds the owner passed to the constructor.
		/// </summary>
		[JsonIgnore]
		public object parent { get; set; }
        public SetDataFieldMapping():  base()
		{
			InitializeComponent();
		}
	
		public SetDataFieldMapping(ComponentController controller, object parent, JObject jsonObject) : base(controller, parent, jsonObject)
		{
			this.parent = parent;
		
			if (jsonObject != null)
			{
				// A missing key falls back to GetDefaultValue, which returns null here because
				// string is a reference type.
				this.dataFieldReference = ((dynamic)jsonObject).dataFieldReference != null ? ((dynamic)jsonObject).dataFieldReference : GetDefaultValue("dataFieldReference");
		
				int valueId = controller.GetComponentId(((dynamic)jsonObject).value, typeof(SourceCode.WebDesigner.Framework.ObjectModel.Core.ConfiguredSmartFields.Expression));
				// A positive id makes the controller resolve the value with GetObject. Zero or
				// below builds a new Expression from the JSON, with this mapping as its parent.
				if(valueId > 0)
				{
					value = controller.GetObject<SourceCode.WebDesigner.Framework.ObjectModel.Core.ConfiguredSmartFields.Expression>(this, ((dynamic)jsonObject).value, valueId);
				}
				else
				{
					value = new SourceCode.WebDesigner.Framework.ObjectModel.Core.ConfiguredSmartFields.Expression(controller, this, ((dynamic)jsonObject).value);
				}
				// Sets componentId to 30003 on the JSON path as well, so it matches the one set by
				// InitializeComponent.
				ComponentAttribute attr = this.GetType().GetCustomAttribute<ComponentAttribute>();
				if (attr != null)
					this.componentId = attr.ComponentId;
			}
			else
			{
					InitializeComponent();
			}
		}
		
		private void InitializeComponent()
		{
			this.value = new SourceCode.WebDesigner.Framework.ObjectModel.Core.ConfiguredSmartFields.Expression();
			ComponentAttribute attr = this.GetType().GetCustomAttribute<ComponentAttribute>();
			if (attr != null)
				this.componentId = attr.ComponentId;
		}
		/// <summary>
		/// Looks up the property type by name. For a value type it returns a new default instance,
		/// for example 0 for an int. For a reference type it returns null.
		/// </summary>
		private object GetDefaultValue(string propName)
		{
			Type type = this.GetType().GetProperty(propName).PropertyType;
			if (type.IsValueType)
				return Activator.CreateInstance(type);
			else
				return null;
		}
		public string dataFieldReference { get; set; }
		
		public SourceCode.WebDesigner.Framework.ObjectModel.Core.ConfiguredSmartFields.Expression value { get; set; }
	} 
	
	[Component(30001)]
	public
	class SetDataFieldsConfiguration : EventConfiguration
	{
		[JsonIgnore]
		public object parent { get; set; }
        public SetDataFieldsConfiguration():  base()
		{
			InitializeComponent();
		}
	
		public SetDataFieldsConfiguration(ComponentController controller, object parent, JObject jsonObject) : base(controller, parent, jsonObject)
		{
			this.parent = parent;
		
			if (jsonObject != null)
        	{
				// The controller builds each entry from the JSON mappings property, with this
				// configuration as its parent.
				this.mappings = controller.CreateVariantList<SetDataFieldMapping>(this, ((dynamic)jsonObject).mappings);
				ComponentAttribute attr = this.GetType().GetCustomAttribute<ComponentAttribute>();
				if (attr != null)
					this.componentId = attr.ComponentId;
			}
			else
			{
					InitializeComponent();
			}
		}
		
		private void InitializeComponent()
		{
			this.mappings = new VariantListCollection<SetDataFieldMapping>();
			ComponentAttribute attr = this.GetType().GetCustomAttribute<ComponentAttribute>();
			if (attr != null)
				this.componentId = attr.ComponentId;
		}
		private object GetDefaultValue(string propName)
		{
			Type type = this.GetType().GetProperty(propName).PropertyType;
			if (type.IsValueType)
				return Activator.CreateInstance(type);
			else
				return null;
		}
		public VariantListCollection<SetDataFieldMapping> mappings { get; set; }

    }
}
