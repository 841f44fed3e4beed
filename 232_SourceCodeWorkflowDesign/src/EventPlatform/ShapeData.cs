/*
 * Holds persisted event-platform data for a shape: an Id, an integer Version, a Subject and a
 * collection of shape mappings. OnSave writes these values and the collection, and OnLoad reads
 * back only the properties present in the content.
 */
namespace SourceCode.Workflow.Design.EventPlatform
{
    using SourceCode.Framework;

    public class ShapeData : ShapeItemBase
    {
        public ShapeMappingCollection ShapeMappingCollection { get; set; }
        public ShapeData()
        {
            // The collection is created with this object as its parent and is never replaced
            // during load, which fills it in place.
            this.ShapeMappingCollection = new ShapeMappingCollection(this);
        }
        public string Id { get; set; }
        public int Version { get; set; }
        public string Subject { get; set; }

        protected override void OnSave(ISerializationInfo content)
        {
            base.OnSave(content);

            if (!string.IsNullOrEmpty(nameof(Id)))
                content.SetProperty(nameof(Id), Id);
            if (!string.IsNullOrEmpty(nameof(Version)))
                content.SetProperty(nameof(Version), Version);
            if (!string.IsNullOrEmpty(nameof(Subject)))
                content.SetProperty(nameof(Subject), Subject);
            // The mapping collection is written as a list property.
            content.SetListProperty(nameof(ShapeMappingCollection), ShapeMappingCollection);
        }

        protected override void OnLoad(ISerializationInfo content)
        {
            base.OnLoad(content);

            if (content.HasProperty(nameof(Id)))
                Id = content.GetPropertyAsString(nameof(Id));
            if (content.HasProperty(nameof(Version)))
                Version = content.GetPropertyAsInteger(nameof(Version));
            if (content.HasProperty(nameof(Subject)))
                Subject = content.GetPropertyAsString(nameof(Subject));
            if (content.HasProperty(nameof(ShapeMappingCollection)))
                content.GetListProperty(nameof(ShapeMappingCollection), ShapeMappingCollection);
        }
    }
}
