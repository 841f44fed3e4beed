/*
 * Builds an item from a deserialized JSON object. Each core metadata field is read from the JSON
 * by name, and when that lookup yields null it falls back to GetDefaultValue with the same field
 * name. The type and defaultType fields are then resolved through the controller into the
 * item-type enum, and the child items are turned into a collection by the controller. When no JSON
 * object is given, construction is handed to InitializeComponent instead.
 */
#region Using Directives

using System;
using Newtonsoft.Json.Linq;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Collections;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Deployment;

#endregion

namespace SourceCode.WebDesigner.Framework.ObjectModel.Core.ItemProvider
{
    /// <summary>
    /// Base class for Item types; It contains base item-type related methods and properties.
    /// </summary>
    public partial class ItemBase<IItemImplementation, IItemTypeEnum> where IItemImplementation : class,new()
                                                                      where IItemTypeEnum : struct,IConvertible
    {
        /// <summary>
        /// Initializes a new instance of the ItemBase class.
        /// </summary>
        public ItemBase(ComponentController controller, object parent, JObject jsonObject)
        {
            // A null jsonObject skips every assignment below, so the fields keep whatever
            // InitializeComponent sets.
            if (jsonObject != null)
            {
                // Reading the JObject as dynamic lets each property be fetched by name; with
                // Newtonsoft a missing property reads as null, which is what sends a field to its
                // GetDefaultValue fallback.
                dynamic jsonData = jsonObject;

                // Initialize all the Core MetaData for an item
                this.internalId = jsonData.internalId != null ? jsonData.internalId : GetDefaultValue("internalId");
                this.name = jsonData.name != null ? jsonData.name : GetDefaultValue("name");
                this.title = jsonData.title != null ? jsonData.title : GetDefaultValue("title");
                this.defaultValue = jsonData.defaultValue != null ? jsonData.defaultValue : GetDefaultValue("defaultValue");
                this.isCategory = jsonData.isCategory != null ? jsonData.isCategory : GetDefaultValue("isCategory");
                this.categoryTitle = jsonData.categoryTitle != null ? jsonData.categoryTitle : GetDefaultValue("categoryTitle");
                this.isOpen = jsonData.isOpen != null ? jsonData.isOpen : GetDefaultValue("isOpen");
                this.checksum = jsonData.checksum != null ? jsonData.checksum : GetDefaultValue("checksum");
                this.isDraggable = jsonData.isDraggable != null ? jsonData.isDraggable : GetDefaultValue("isDraggable");
                this.type = jsonData.type != null ? jsonData.type : GetDefaultValue("type");
                // The type is resolved through controller.GetObject with this item as context;
                // when the JSON has no type, it becomes the enum's default value (the zero member)
                // rather than a value from GetDefaultValue.
                this.type = jsonData.type != null ? controller.GetObject<IItemTypeEnum>(this, jsonData.type) : new IItemTypeEnum();
                this.componentId = jsonData.componentId != null ? jsonData.componentId : GetDefaultValue("componentId");
                this.defaultType = jsonData.defaultType != null ? jsonData.defaultType : GetDefaultValue("defaultType");
                // Same resolution as type: GetObject when defaultType is present, otherwise the
                // enum's zero value.
                this.defaultType = jsonData.defaultType != null ? controller.GetObject<IItemTypeEnum>(this, jsonData.defaultType) : new IItemTypeEnum();
                this.defaultIsDraggable = jsonData.defaultIsDraggable != null ? jsonData.defaultIsDraggable : GetDefaultValue("defaultIsDraggable");
                // Unlike the other fields, items has no null check, so a missing items property is
                // passed as null and the controller decides what it becomes. The cast throws
                // InvalidCastException if the controller returns another list type.
                this.items = (VariantListCollection<IItemImplementation>)controller.CreateVariantList<IItemImplementation>(this, jsonData.items);
                this.excludeChecksum = jsonData.excludeChecksum != null ? jsonData.excludeChecksum : GetDefaultValue("excludeChecksum");
                this.spriteImageLocation = jsonData.spriteImageLocation != null ? jsonData.spriteImageLocation : GetDefaultValue("spriteImageLocation");
                this.spriteSheetLocation = jsonData.spriteSheetLocation != null ? jsonData.spriteSheetLocation : GetDefaultValue("spriteSheetLocation");
                this.spriteClass = jsonData.spriteClass != null ? jsonData.spriteClass : GetDefaultValue("spriteClass");
                this.groupOrder = jsonData.groupOrder != null ? jsonData.groupOrder : GetDefaultValue("groupOrder");
                this.recentProvider = jsonData.recentProvider != null ? jsonData.recentProvider : GetDefaultValue("recentProvider");
                this.isDefault = jsonData.isDefault != null ? jsonData.isDefault : GetDefaultValue("isDefault");
                this.fieldTypeId = jsonData.fieldTypeId != null ? jsonData.fieldTypeId : GetDefaultValue("fieldTypeId");
                this.hideDefault = jsonData.hideDefault != null ? jsonData.hideDefault : GetDefaultValue("hideDefault");
                this.resolverType = jsonData.resolverType != null ? jsonData.resolverType : GetDefaultValue("resolverType");
            }
            else
            {
                // Without JSON the item is set up by InitializeComponent, so that method provides
                // the starting values.
                InitializeComponent();
            }
        }
    }
}
