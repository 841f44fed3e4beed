using System;
using System.Diagnostics.CodeAnalysis;
using SourceCode.WebDesigner.Framework.ObjectModel.Core.Collections;

namespace SourceCode.WebDesigner.Framework.ObjectModel.Core.ItemProvider
{
    public partial class ItemBase<IItemImplementation, IItemTypeEnum> where IItemImplementation : class, new()
                                                              where IItemTypeEnum : struct, IConvertible
    {
        /// <summary>
        /// Starts every item with an empty, non-null child collection so items can be added to
        /// without a null check. The items setter can still replace it with null or another
        /// instance afterwards, so this guarantees only the starting state.
        /// </summary>
        private void InitializeComponent()
        {
            this.items = new VariantListCollection<IItemImplementation>();
        }

        /// <summary>
        /// Returns what an unassigned property of the named type holds, as a boxed object, without
        /// reading the property's current value on this instance. Callers compare against or assign
        /// this result, so it must match the CLR default for the declared type rather than any
        /// value set elsewhere.
        /// </summary>
        private object GetDefaultValue(string propName)
        {
            // Looks up a public instance property by exact, case-sensitive name on the runtime
            // type, so a derived class's properties are found too. A name with no matching public
            // property makes GetProperty return null, and reading PropertyType then throws
            // NullReferenceException. Two properties with the same name, as when a derived class
            // hides one with new, make GetProperty throw AmbiguousMatchException.
            Type propType = this.GetType().GetProperty(propName).PropertyType;
            // Value types get their zero-initialised instance, such as 0 for groupOrder and false
            // for isDefault. The bool? and int? properties count as value types here, but
            // Activator.CreateInstance on a Nullable type returns null once boxed, so they yield
            // null just as strings and other reference types do. For the enum-typed type and
            // defaultType the result is the boxed enum whose underlying value is 0.
            if (propType.IsValueType)
                return Activator.CreateInstance(propType);
            else
                return null;
        }

        /// <summary>
        /// Gets or sets the id.
        /// </summary>
        /// <value>The id.</value>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "internal")]
        public int internalId { get; set; }
        /// <summary>
        /// The name of the item
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "name")]
        public string name { get; set; }
        /// <summary>
        /// The display title of the item
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "title")]
        public string title { get; set; }
        /// <summary>
        /// The defaultValue of the item
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "default")]
        public string defaultValue { get; set; }
        /// <summary>
        /// Indicates if the item is a category or not
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "is")]
        public bool? isCategory { get; set; }
        /// <summary>
        /// The name of the category if the item belongs to a category
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "category")]
        public string categoryTitle { get; set; }
        /// <summary>
        /// Indicates if the item category is open or not
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "is")]
        public bool? isOpen { get; set; }
        /// <summary>
        /// The checksum of the item
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "checksum")]
        public int? checksum { get; set; }
        /// <summary>
        /// Indicates if the item can be dragged or not
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "is")]
        public bool? isDraggable { get; set; }
        /// <summary>
        /// The type of the item
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "type")]
        public IItemTypeEnum type { get; set; }
        /// <summary>
        /// The componentId of the item
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "component")]
        public int? componentId { get; set; }
        /// <summary>
        /// The defaultType of the item
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "default")]
        public IItemTypeEnum defaultType { get; set; }
        /// <summary>
        /// Indicates if the item can be dragged by default or not
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "default")]
        public bool? defaultIsDraggable { get; set; }
        /// <summary>
        /// The child items
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "items")]
        [SuppressMessage("Microsoft.Usage", "CA2227:CollectionPropertiesShouldBeReadOnly")]
        public VariantListCollection<IItemImplementation> items { get; set; }
        /// <summary>
        /// Indicates if the item must be excluded from checksum or not
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "exclude")]
        public bool? excludeChecksum { get; set; }
        /// <summary>
        /// The spriteImageLocation of the item
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "sprite")]
        public string spriteImageLocation { get; set; }
        /// <summary>
        /// The spriteSheetLocation of the item
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "sprite")]
        public string spriteSheetLocation { get; set; }
        /// <summary>
        /// The spriteClass of the item
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "sprite")]
        public string spriteClass { get; set; }
        /// <summary>
        /// The groupOrder of the item
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "group")]
        public int groupOrder { get; set; }
        /// <summary>
        /// The recentProvider of the item
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "recent")]
        public string recentProvider { get; set; }
        /// <summary>
        /// Indicates if this is the default item within the category or not
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "is")]
        public bool isDefault { get; set; }
        /// <summary>
        /// The fieldTypeId of the item
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "field")]
        public string fieldTypeId { get; set; }
        /// <summary>
        /// Indicates if the item should be hidden by default or not
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "hide")]
        public bool hideDefault { get; set; }
        /// <summary>
        /// ObjectModel resolver type
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "resolver")]
        public string resolverType { get; set; }
    }
}
