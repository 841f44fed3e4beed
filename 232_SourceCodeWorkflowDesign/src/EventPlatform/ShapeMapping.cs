/*
 * Wraps a single ShapeData object so it can be persisted as a nested property, and restores it on
 * load when the content contains it.
 */
namespace SourceCode.Workflow.Design.EventPlatform
{
    using SourceCode.Framework;

    public class ShapeMapping : ShapeItemBase
    {
        public ShapeData ShapeData { get; set; }

        protected override void OnSave(ISerializationInfo content)
        {
            base.OnSave(content);
            if (!string.IsNullOrEmpty(nameof(ShapeData)))
                content.SetProperty(nameof(ShapeData), ShapeData);
            content.SetProperty(nameof(ShapeData), ShapeData);
        }

        protected override void OnLoad(ISerializationInfo content)
        {
            base.OnLoad(content);
            if (content.HasProperty(nameof(ShapeData)))
                ShapeData = (ShapeData)content.GetPropertyAsPersistableObject(nameof(ShapeData));
        }
    }
}
