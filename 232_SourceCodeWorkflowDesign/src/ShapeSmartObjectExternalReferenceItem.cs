using SourceCode.Framework;

namespace SourceCode.Workflow.Design
{
	/// <summary>
	/// Represents a child SmartObject of a SmartList or SmartService.
	/// </summary>
	public class ShapeSmartObjectExternalReferenceItem : ShapeExternalReferenceItemBase
	{
        /// <summary>
        /// Initializes a new instance of the <see cref="ShapeSmartObjectExternalReferenceItem"/> class.
        /// </summary>
		public ShapeSmartObjectExternalReferenceItem()
			: base()
		{
			// Every new instance starts with a method holding empty field collections, so Method
			// is not null unless it is set to null later.
			this.Method = new ShapeSmartObjectMethodExternalReferenceItem();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ShapeSmartObjectExternalReferenceItem"/> class.
        /// </summary>
        /// <param name="displayName">The display name of the instance item.</param>
        /// <param name="persitableObject">The property.</param>
        /// <param name="internalId">The internal identifier of the instance item.</param>
		public ShapeSmartObjectExternalReferenceItem(string displayName, PersistableObject persitableObject, int internalId)
			: base(displayName, persitableObject, internalId) {
				// Same default method as the parameterless constructor.
				this.Method = new ShapeSmartObjectMethodExternalReferenceItem();
				}

		/// <summary>
		/// The property name is lowercase, and that same name is used as the stored key. Renaming
		/// it changes the stored format.
		/// </summary>
		public bool isDynamic { get; set; }

		public ShapeSmartObjectMethodExternalReferenceItem Method { get; set; }

		#region PersistableObject

		protected override void OnSave(ISerializationInfo content)
		{
			base.OnSave(content);

			// A method set to null is not saved. A reload then keeps the default empty method the
			// constructor created.
			if(Method != null)
				content.SetProperty("Method", Method);

			if (isDynamic)
				content.SetProperty("isDynamic", isDynamic);
		}

		protected override void OnLoad(ISerializationInfo content)
		{
			base.OnLoad(content);

			if(content.HasProperty("Method"))
				Method = (ShapeSmartObjectMethodExternalReferenceItem)content.GetPropertyAsPersistableObject("Method");

			if (content.HasProperty("isDynamic"))
				isDynamic = content.GetPropertyAsBoolean("isDynamic");
		}

		#endregion
	}
}
