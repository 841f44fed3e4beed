/*
 * Holds the settable state of an asset-picking wizard control: a collection of asset items plus
 * string and bool settings. InitializeComponent creates an empty item list and takes a component
 * id from a ComponentAttribute on the runtime type. GetDefaultValue uses reflection to give the
 * default value of a named property's type.
 */
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Collections;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.ItemProvider;
using System;
using System.Reflection;

namespace SourceCode.WebDesigner.Framework.ObjectModel.Workflow.SmartWizards.WizardPages.Controls
{
	public partial class SmartWizardAssetControl : SmartWizardControl
	{
		/// <summary>
		/// GetType() returns the runtime type, so a subclass's attribute is the one read. If no
		/// attribute is found, componentId keeps its current value.
		/// </summary>
		private void InitializeComponent()
		{
			this.items = new VariantListCollection<AssetItem>();
			var attr = this.GetType().GetCustomAttribute<ComponentAttribute>();
			if (attr != null)
				componentId = attr.ComponentId;
		}

		object GetDefaultValue(string propName)
		{
			// propName must match a public property of the runtime type by exact name, or prop is
			// null.
			var prop = GetType().GetProperty(propName);
			Type type = prop.PropertyType;
			// Value types get their zero value, so the bool toggled gives false; strings and
			// collections give null.
			if (type.IsValueType)
			{
				return Activator.CreateInstance(type);
			}
			return null;
		}

		public string browse { get; set; }

		/// <summary>
		/// InitializeComponent replaces this with a new, empty collection.
		/// </summary>
		public VariantListCollection<AssetItem> items { get; set; }

		public string heading { get; set; }

		public string recentContextValue { get; set; }

		public string referenceClicked { get; set; }

		public string drillDown { get; set; }

		public string recentClicked { get; set; }

		public string recentClickedDrillDown { get; set; }

		public string recentClickedRootSelected { get; set; }

		public string recentClickedFirstDrillDown { get; set; }

		public string alternateDrilldown { get; set; }

		public string firstDrillDown { get; set; }

		public string rootSelect { get; set; }

		public string rootValue { get; set; }

		public bool loadReferences { get; set; }

		public string dropDownIcon { get; set; }

		public string referenceDropDownIcon { get; set; }

		public string icon { get; set; }

		public string categoryIcon { get; set; }

		public string smartObjectName { get; set; }

		public string methodName { get; set; }

		public string methodType { get; set; }

		public string showBrowse { get; set; }

		public string onToggled { get; set; }

		public bool toggled { get; set; }

		public string showToggleButton { get; set; }

		public string watermarkText { get; set; }

		public string rootArtifactType { get; set; }

		public string artifactsType { get; set; }

		public bool autoSelect { get; set; }

		public string showMethodType { get; set; }

		public string serviceType { get; set; }

		public string serviceObjectType { get; set; }

		public string serviceObjectName { get; set; }
	}
}
