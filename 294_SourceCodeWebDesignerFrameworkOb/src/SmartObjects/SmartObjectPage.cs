/*
 * Builds a page model, either empty or from a JSON object, reading header, title and name with
 * defaults for absent keys. It gets its SmartObjectItem from the controller by an id lookup, or
 * builds a new one from the nested JSON.
 */
using System;
using Newtonsoft.Json.Linq;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment;

namespace SourceCode.WebDesigner.Framework.ObjectModel.Workflow.SmartObjects
{
	[Component(0)]
	public class SmartObjectPage
	{
		public SmartObjectPage()
		{
			InitializeComponent();
		}

		public SmartObjectPage(ComponentController controller, object parent, JObject jsonObject)
		{
			if (jsonObject == null)
				InitializeComponent();
			else
			{
				// Absent keys fall back to GetDefaultValue, which returns null for these string
				// properties because string is not a value type.
				header = ((string)((((dynamic)jsonObject).header != null?((dynamic)jsonObject).header:GetDefaultValue("header"))));
				title = ((string)((((dynamic)jsonObject).title != null?((dynamic)jsonObject).title:GetDefaultValue("title"))));
				name = ((string)((((dynamic)jsonObject).name != null?((dynamic)jsonObject).name:GetDefaultValue("name"))));
				int smartObjectItemJsonObjectId = controller.GetComponentId(((dynamic)jsonObject).SmartObjectItem, typeof(SmartObjectItem));
				// Only a positive id goes through controller.GetObject; zero or negative
				// constructs a fresh item from the nested JSON.
				if (smartObjectItemJsonObjectId > 0)
				{
					SmartObjectItem = controller.GetObject<SmartObjectItem>(this, ((dynamic)jsonObject).SmartObjectItem, smartObjectItemJsonObjectId);
				}
				else
				{
					SmartObjectItem = new SmartObjectItem(controller, this, ((dynamic)jsonObject).SmartObjectItem);
				}
			}
		}

		private void InitializeComponent()
		{
			SmartObjectItem = new SmartObjectItem();
		}

		private object GetDefaultValue(string propName)
		{
			Type type = GetType().GetProperty(propName).PropertyType;
			// Value-type properties get their zero value, such as 0 for an int.
			if (type.IsValueType)
			{
				return Activator.CreateInstance(type);
			}
			else
				return null;
		}

		public string header { get; set; }
		public string title { get; set; }
		public string name { get; set; }
		public SmartObjectItem SmartObjectItem { get; set; }
	}
}
