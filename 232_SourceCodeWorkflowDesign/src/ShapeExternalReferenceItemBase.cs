using SourceCode.Framework;

namespace SourceCode.Workflow.Design
{
	/// <summary>
	/// Base class that implements the scaffolding neccessary to exist.  Serialization / de-serialization.
	/// </summary>
	public class ShapeExternalReferenceItemBase : ShapeItemBase
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="ShapeExternalReferenceItemBase"/> class.
		/// </summary>
		public ShapeExternalReferenceItemBase() : base() { }

        /// <summary>
        /// Initializes a new instance of the <see cref="ShapeExternalReferenceItemBase"/> class.
        /// </summary>
        /// <param name="displayName">The display name of the instance item.</param>
        /// <param name="persitableObject">The property.</param>
        /// <param name="internalId">The internal identifier of the instance item.</param>
        public ShapeExternalReferenceItemBase(string displayName, PersistableObject persitableObject, int internalId)
            : base(displayName, persitableObject, internalId) { }
	}
}
