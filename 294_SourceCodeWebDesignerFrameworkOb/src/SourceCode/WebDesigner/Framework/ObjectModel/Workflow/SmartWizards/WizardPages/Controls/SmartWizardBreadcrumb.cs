/*
 * Builds a breadcrumb wizard control, either empty or from a JSON object, filling each text
 * setting with a typed default when its key is absent. It builds the item list through the
 * controller and attaches an info bar. Both paths stamp the component id from the class's
 * Component attribute.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SourceCode.WebDesigner.Framework.ObjectModel.Core;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Collections;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment;
using System;
using System.Reflection;

namespace SourceCode.WebDesigner.Framework.ObjectModel.Workflow.SmartWizards.WizardPages.Controls
{
	[Component(60005)]
	public class SmartWizardBreadcrumb : SmartWizardControl
	{
		[JsonIgnore]
		public object parent { get; set; }

		public SmartWizardBreadcrumb()
		{
			this.InitializeComponent();
		}

		public SmartWizardBreadcrumb(ComponentController controller, object parent, JObject jsonObject)
			: base(controller,  parent, jsonObject)
		{
			this.parent = parent;

			if (jsonObject != null)
			{
				dynamic json = jsonObject;
				// A missing key falls back to GetDefaultValue, which gives null here because these
				// properties are strings.
				drilldown = (json.drilldown != null) ? json.drilldown : GetDefaultValue("drilldown");
				doubleClick = (json.doubleClick != null) ? json.doubleClick : GetDefaultValue("doubleClick");
				icon = (json.icon != null) ? json.icon : GetDefaultValue("icon");
				categoryIcon = (json.categoryIcon != null) ? json.categoryIcon : GetDefaultValue("categoryIcon");
				items = controller.CreateVariantList<ListControlItem>(this, json.items);
				// An id above zero makes the controller resolve an info bar for this JSON. Zero or
				// below builds a new one from the same JSON.
				int infoBarId = controller.GetComponentId(json.infoBar, typeof(SmartWizardInfoBar));
				if (infoBarId > 0) {
					infoBar = controller.GetObject<SmartWizardInfoBar>(this, json.infoBar, infoBarId);
				}
				else {
					infoBar = new SmartWizardInfoBar(controller, this, json.infoBar);
				}
				title = (json.title != null) ? json.title : GetDefaultValue("title");
				// Get ComponentAttribute
				ComponentAttribute attr = this.GetType().GetCustomAttribute<ComponentAttribute>();
				if (attr != null)
				{
					// This is set only when the attribute is present, which gives 60005 for this
					// class.
					this.componentId = attr.ComponentId;
				}
			}
			else
			{
				// A null JSON object gives the same empty state as the parameterless constructor,
				// but parent is still kept.
				this.InitializeComponent();
			}
		}

		private void InitializeComponent()
		{
			items = new VariantListCollection<ListControlItem>();
			infoBar = new SmartWizardInfoBar();
			// Get ComponentAttribute
			ComponentAttribute attr = this.GetType().GetCustomAttribute<ComponentAttribute>();
			if (attr != null)
			{
				this.componentId = attr.ComponentId;
			}
		}

		private object GetDefaultValue(string propName)
		{
			Type t = this.GetType().GetProperty(propName).PropertyType;
			// Value types get their zeroed instance, such as 0 for int, and reference types get
			// null.
			return t.IsValueType ? Activator.CreateInstance(t) : null;
		}

		#region Public Properties

		public string drilldown { get; set; }
		public string doubleClick { get; set; }
		public string icon { get; set; }
		public string categoryIcon { get; set; }
		public VariantListCollection<ListControlItem> items { get; set; }
		public SmartWizardInfoBar infoBar { get; set; }
		public string title { get; set; }

		#endregion

	}
}
