/*
 * Describes how an expression shape item is presented through five flags, each stored as an
 * optional key on top of the base item data. A flag is saved only when true and read back only
 * when its key exists, so an unset flag round-trips as false.
 */
using SourceCode.Framework;
using SourceCode.Workflow.Authoring;

namespace SourceCode.Workflow.Design
{
    public class ShapeExpressionItem : ShapeItemBase
    {
        public bool IsDynamic { get; set; }

        public bool IsDecoratedPart { get; set; }

        public bool IsMultiLine { get; set; }

        public bool IsRichText { get; set; }

        public bool IsAutoWrapped { get; set; }

        public ShapeExpressionItem()
            : base() { }

        #region PersistableObject

        protected override void OnSave(ISerializationInfo content)
        {
            base.OnSave(content);

            // Each flag uses its own property name as its key; OnLoad must use identical names or
            // the value is lost on reload.
            if (IsDynamic)
                content.SetProperty("IsDynamic", IsDynamic);

            if (IsDecoratedPart)
                content.SetProperty("IsDecoratedPart", IsDecoratedPart);

            if (IsMultiLine)
                content.SetProperty("IsMultiLine", IsMultiLine);

            if (IsRichText)
                content.SetProperty("IsRichText", IsRichText);

            if (IsAutoWrapped)
                content.SetProperty("IsAutoWrapped", IsAutoWrapped);
        }

        protected override void OnLoad(ISerializationInfo content)
        {
            base.OnLoad(content);

            // Loading onto an object whose flags are already true keeps them true when a key is
            // absent, because nothing resets them first.
            if (content.HasProperty("IsDynamic"))
                IsDynamic = content.GetPropertyAsBoolean("IsDynamic");

            if (content.HasProperty("IsDecoratedPart"))
                IsDecoratedPart = content.GetPropertyAsBoolean("IsDecoratedPart");

            if (content.HasProperty("IsMultiLine"))
                IsMultiLine = content.GetPropertyAsBoolean("IsMultiLine");

            if (content.HasProperty("IsRichText"))
                IsRichText = content.GetPropertyAsBoolean("IsRichText");

            if (content.HasProperty("IsAutoWrapped"))
                IsAutoWrapped = content.GetPropertyAsBoolean("IsAutoWrapped");
        }

        #endregion
    }
}
