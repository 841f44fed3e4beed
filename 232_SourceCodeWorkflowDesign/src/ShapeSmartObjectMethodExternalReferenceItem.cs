using SourceCode.Framework;

namespace SourceCode.Workflow.Design
{
    /// <summary>
    /// Custom implementation of the SO method external reference item that stores the SO's method details
    /// such as the Inputs, Parameters, and Outputs (Returns) as child external item references.
    /// </summary>
    public class ShapeSmartObjectMethodExternalReferenceItem : ShapeExternalReferenceItemBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ShapeSmartObjectMethodExternalReferenceItem"/> class.
        /// </summary>
        public ShapeSmartObjectMethodExternalReferenceItem()
            : base()
        {
            // Each collection is parented to this item. OnLoad fills these same instances in
            // place, so they must exist before loading starts.
            Inputs = new ShapeSmartObjectPropertyFieldExternalReferenceCollection(this);
            Returns = new ShapeSmartObjectPropertyFieldExternalReferenceCollection(this);
            Parameters = new ShapeSmartObjectPropertyFieldExternalReferenceCollection(this);
        }

        public ShapeSmartObjectPropertyFieldExternalReferenceCollection Inputs { get; set; }
        public ShapeSmartObjectPropertyFieldExternalReferenceCollection Parameters { get; set; }
        public ShapeSmartObjectPropertyFieldExternalReferenceCollection Returns { get; set; }

        #region PersistableObject

        protected override void OnSave(ISerializationInfo content)
        {
            base.OnSave(content);
            // Saved in the order Inputs, Parameters, Returns. Load reads by key, so the order does
            // not matter.
            if (Inputs != null)
                content.SetListProperty("Inputs", Inputs);

            if (Parameters != null)
                content.SetListProperty("Parameters", Parameters);

            if (Returns != null)
                content.SetListProperty("Returns", Returns);
        }

        protected override void OnLoad(ISerializationInfo content)
        {
            base.OnLoad(content);

            // GetListProperty fills the existing collection. If a collection was replaced with
            // null, loading that key would have nowhere to put the entries.
            if (content.HasProperty("Inputs"))
                content.GetListProperty("Inputs", Inputs);

            if (content.HasProperty("Returns"))
                content.GetListProperty("Returns", Returns);

            if (content.HasProperty("Parameters"))
                content.GetListProperty("Parameters", Parameters);
        }

        #endregion
    }
}
