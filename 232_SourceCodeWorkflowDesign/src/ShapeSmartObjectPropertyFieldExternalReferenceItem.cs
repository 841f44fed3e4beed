using SourceCode.Framework;
using SourceCode.Workflow.Authoring;

namespace SourceCode.Workflow.Design
{
	/// <summary>
	/// Represents an instantiated field of a SmartObject method.
	/// This class is assigned to instantiated shapes
	/// that consume a SO method and contains the function's field value.
	/// </summary>
	public class ShapeSmartObjectPropertyFieldExternalReferenceItem : ShapeExternalReferenceItemBase
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="ShapeSmartObjectPropertyFieldExternalReferenceItem"/> class.
		/// </summary>
		public ShapeSmartObjectPropertyFieldExternalReferenceItem() : base() { }
    }
}
