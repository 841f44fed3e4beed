/*
 * Models a combo-box wizard control, built either empty or from a JSON object. The JSON
 * constructor builds the items through the controller, and title and watermark text fall back to a
 * type default when absent. Every construction path copies the component id from the class's
 * Component attribute when one is present.
 */
using System;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using Newtonsoft.Json.Linq;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Collections;
using Newtonsoft.Json;

namespace SourceCode.WebDesigner.Framework.ObjectModel.Workflow.SmartWizards.WizardPages.Controls
{
	[Core.Deployment.Component(60008)]
	public class SmartWizardComboBox : SmartWizardControl
	{
		[JsonIgnore()]
		public object parent {get; set;}

		public SmartWizardComboBox()
		{
			InitializeComponent();
		}

		public SmartWizardComboBox(ComponentController controller, object parent, JObject jsonObject) : base(controller, parent, jsonObject)
		{
			this.parent = parent ;
			if (jsonObject != null) {
                items = controller.CreateVariantList<ListControlItem>(this, ((dynamic)jsonObject).items);
                // Both title and watermarkText are strings, a reference type, so a missing value
                // here stays null.
                title = ((dynamic)jsonObject).title != null? ((dynamic)jsonObject).title: GetDefaultValue("title");
                watermarkText = ((dynamic)jsonObject).watermarkText != null? ((dynamic)jsonObject).watermarkText: GetDefaultValue("watermarkText");
                SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment.ComponentAttribute myAttribute=(SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment.ComponentAttribute)System.Attribute.GetCustomAttribute(GetType(), typeof(SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment.ComponentAttribute));
                if (myAttribute != null)	
                {
                    componentId = myAttribute.ComponentId;
                }
                } else {
                    // With no JSON, items become an empty collection rather than null.
                    InitializeComponent();
                }
		}

		private void InitializeComponent()
		{
			items = new VariantListCollection<ListControlItem>();
			SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment.ComponentAttribute myAttribute = (SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment.ComponentAttribute)System.Attribute.GetCustomAttribute(GetType(), typeof(SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment.ComponentAttribute));
			if (myAttribute != null)
			{
				componentId = myAttribute.ComponentId;
			}
		}

		private object GetDefaultValue(string propName)
		{
			var type = GetType().GetProperty(propName).PropertyType;
			// Value-typed properties get their zero value, such as 0 for an int; reference types
			// get null.
			if (type.IsValueType)
				return Activator.CreateInstance(type);
			else
				return null;
		}

		public VariantListCollection<ListControlItem> items {get; set;}
		public string title {get; set;}
		public string watermarkText {get; set;}
	}
}
