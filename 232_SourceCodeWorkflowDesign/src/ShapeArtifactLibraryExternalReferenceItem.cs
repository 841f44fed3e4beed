using SourceCode.Framework;

namespace SourceCode.Workflow.Design
{
	/// <summary>
	/// Custom implementation of the artifact library external reference item.
	/// </summary>
	public class ShapeArtifactLibraryExternalReferenceItem : ShapeExternalReferenceItemBase
	{
		/// <summary>
		/// Adds no state. Its type alone marks a reference to an artifact library.
		/// </summary>
		public ShapeArtifactLibraryExternalReferenceItem() : base() { }
		public ShapeArtifactLibraryExternalReferenceItem(string displayName, PersistableObject persitableObject, int internalId)
			: base(displayName, persitableObject, internalId) { }
	}
}
