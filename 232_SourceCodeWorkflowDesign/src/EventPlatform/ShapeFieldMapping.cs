/*
 * Describes one persisted field mapping of a shape: an identifier, an optional custom title, a
 * K2Field value and its FieldType. OnSave writes all four properties. OnLoad restores each one
 * only if the content holds it, leaving the others at their defaults.
 */
namespace SourceCode.Workflow.Design.EventPlatform
{
    using SourceCode.Framework;
    using SourceCode.Workflow.Authoring;

    public class ShapeFieldMapping : ShapeItemBase
    {
        public string Identifier { get; set; }
        public string CustomTitle { get; set; }
        public K2Field Value { get; set; }
        public FieldType FieldType { get; set; }

        protected override void OnSave(ISerializationInfo content)
        {
            base.OnSave(content);
            content.SetProperty(nameof(Identifier), Identifier);
            content.SetProperty(nameof(Value), Value);
            content.SetProperty(nameof(FieldType), FieldType);
            content.SetProperty(nameof(CustomTitle), CustomTitle);
        }

        protected override void OnLoad(ISerializationInfo content)
        {
            base.OnLoad(content);
            if (content.HasProperty(nameof(Identifier)))
                Identifier = content.GetPropertyAsString(nameof(Identifier));
            if (content.HasProperty(nameof(CustomTitle)))
                CustomTitle = content.GetPropertyAsString(nameof(CustomTitle));
            if (content.HasProperty(nameof(Value)))
                Value = (K2Field)content.GetPropertyAsPersistableObject(nameof(Value));
            if (content.HasProperty(nameof(FieldType)))
                FieldType = (FieldType)content.GetPropertyAsEnum(nameof(FieldType), typeof(FieldType));
        }
    }
}
