/*
 * Builds an asset item either empty or from a JSON object, copying each known field and falling
 * back to the property type's default when the JSON lacks it. The parameterless constructor and a
 * null JSON object both just create an empty path collection. Otherwise the controller builds the
 * path list from the JSON path value, with this item passed in as its owner. GetDefaultValue picks
 * each fallback by reflecting over this item's own properties.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Collections;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment;

namespace SourceCode.WebDesigner.Framework.ObjectModel.Core.ItemProvider
{
	[Component(0)]
	public class AssetItem : ItemBase<AssetItem, AssetItemTypes>
	{
		/// <summary>
		/// JsonIgnore keeps this back-reference to the owning object out of JSON serialization.
		/// </summary>
		[JsonIgnore]
		[SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "parent")]
		public object parent { get; set; }

		public AssetItem()
		{
			InitializeComponent();
		}

		public AssetItem(ComponentController controller, object parent, JObject jsonObject)
			: base(controller, parent, jsonObject)
		{
			this.parent = parent;

			if (jsonObject != null)
			{
				dynamic json = jsonObject;
				path = controller.CreateVariantList<AssetItem>(this, json.path);
				// A key missing from the JSON object reads as null through dynamic access, so it
				// takes the fallback; a present value is converted to the bool property at
				// runtime.
				allowDrillDown = json.allowDrillDown != null ? json.allowDrillDown : GetDefaultValue("allowDrillDown");
				allowAlternateDrillDown = json.allowAlternateDrillDown != null ? json.allowAlternateDrillDown : GetDefaultValue("allowAlternateDrillDown");
				key = json.key != null ? json.key : GetDefaultValue("key");
				selectable = json.selectable != null ? json.selectable : GetDefaultValue("selectable");
				selected = json.selected != null ? json.selected : GetDefaultValue("selected");
				metaData = json.metaData != null ? json.metaData : GetDefaultValue("metaData");

			}
			else
			{
				InitializeComponent();
			}
		}

		private void InitializeComponent()
		{
			path = new VariantListCollection<AssetItem>();
		}

		/// <summary>
		/// The name must match a public property of this item's runtime type. For example,
		/// "allowDrillDown" is bool, a value type, so false is returned; "key" is a string, so null
		/// is returned.
		/// </summary>
		private object GetDefaultValue(string propName)
		{
			var myType = GetType().GetProperty(propName).PropertyType;
			if (myType.IsValueType)
			{
				return Activator.CreateInstance(myType);
			}
			else
			{
				return null;
			}
		}

		[SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "path")]
		[SuppressMessage("Microsoft.Usage", "CA2227:CollectionPropertiesShouldBeReadOnly")]
		
		public VariantListCollection<AssetItem> path { get; set; }
		
		[SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "allow")]
		public bool allowDrillDown { get; set; }
		
		[SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "allow")]
		public bool allowAlternateDrillDown { get; set; }
		
		[SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "key")]
		public string key { get; set; }
		
		[SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "selectable")]
		public bool selectable { get; set; }
		
		[SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "selected")]
		public bool selected { get; set; }
		
		[SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "meta")]
		public string metaData { get; set; }

	}
}
