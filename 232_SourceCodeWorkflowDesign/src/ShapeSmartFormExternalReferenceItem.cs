using SourceCode.Framework;
using SourceCode.Workflow.Authoring;

namespace SourceCode.Workflow.Design
{
	/// <summary>
	/// Custom implementation of the form external reference item.  Enables us to have different behaviors depending on form types.
	/// </summary>
	public class ShapeSmartFormExternalReferenceItem : ShapeExternalReferenceItemBase
	{
		/// <summary>
		/// Adds no state of its own. Its type alone sets form references apart from other external
		/// references.
		/// </summary>
		public ShapeSmartFormExternalReferenceItem() : base() { }
		public ShapeSmartFormExternalReferenceItem(string displayName, PersistableObject persitableObject, int internalId)
			: base(displayName, persitableObject, internalId) { }
	}
}
