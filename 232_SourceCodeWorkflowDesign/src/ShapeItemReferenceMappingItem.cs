/*
 * Maps a referenced child item to a value of its parent. It stores both display names, the parent
 * value's internal id and its type text next to the base item data.
 */
using SourceCode.Framework;
using SourceCode.Workflow.Authoring;

namespace SourceCode.Workflow.Design
{
	/// <summary>
	/// All implementations of this class will represent a SmartForm external reference.  This includes
	/// subforms and footers, etc.
	/// </summary>
	public class ShapeItemReferenceMappingItem : ShapeItemBase
	{
		#region Properties

		public string ChildDisplayName { get; set; }
		public string ParentDisplayName { get; set; }
		public int ParentValueInternalId { get; set; }
		public string ParentValueType { get; set; }

		#endregion

		#region Constructors

		public ShapeItemReferenceMappingItem() : base() { }
		/// <summary>
		/// The name is sanitized here and again in the base constructor. The second pass changes
		/// nothing because no replacement text contains a replaced character; for example, "a:b"
		/// becomes "a - b" both times. A null or empty name leaves DisplayName unset, and
		/// persitableObject must be non-null because its Guid is read.
		/// </summary>
		public ShapeItemReferenceMappingItem(string displayName, PersistableObject persitableObject, int internalId)
			: base(ShapeItemBase.SanitizeDisplayName(displayName), persitableObject, internalId) { }

		#endregion

		#region PersistableObject

		protected override void OnSave(ISerializationInfo content)
		{
			base.OnSave(content);

			content.SetProperty("ChildDisplayName", ChildDisplayName);
			content.SetProperty("ParentValueInternalId", ParentValueInternalId);
			content.SetProperty("ParentValueType", ParentValueType);
			content.SetProperty("ParentDisplayName", ParentDisplayName);
		}

		protected override void OnLoad(ISerializationInfo content)
		{
			base.OnLoad(content);

			if (content.HasProperty("ChildDisplayName"))
				ChildDisplayName = content.GetPropertyAsString("ChildDisplayName");

			if (content.HasProperty("ParentValueType"))
				ParentValueType = content.GetPropertyAsString("ParentValueType");

			if (content.HasProperty("ParentValueInternalId"))
				ParentValueInternalId = content.GetPropertyAsInteger("ParentValueInternalId");

			if (content.HasProperty("ParentDisplayName"))
				ParentDisplayName = content.GetPropertyAsString("ParentDisplayName");
		}

		#endregion


	}
}
