/*
 * Holds one persisted event-platform subscription for a shape. It keeps environment, creator and
 * event identifiers, a string version and type, a State value and a nested ShapeMapping. OnSave
 * writes the string properties, then State and ShapeMapping. OnLoad restores each one only when
 * the content contains it, so absent entries keep their current values.
 */
namespace SourceCode.Workflow.Design.EventPlatform
{
    using SourceCode.Framework;
    using SourceCode.Framework.Design;

    public class ShapeSubscription : ShapeItemBase
    {
        public ShapeSubscription()
        {
            // Every new subscription starts with the display name "_".
            DisplayName = "_";
        }

        public string EnvironmentId { get; set; }
        public string Identifier { get; set; }
        /// <summary>
        /// State is persisted as an enum and restored by type on load.
        /// </summary>
        public State State { get; set; }
        public string EventObjectIdentifier { get; set; }
        public string EventIdentifier { get; set; }
        public string CreatorSystem { get; set; }
        public string CreatorObjectIdentifier { get; set; }
        /// <summary>
        /// The nested mapping is saved as a persistable object, so its own OnSave and OnLoad handle
        /// the ShapeData inside it.
        /// </summary>
        public ShapeMapping ShapeMapping { get; set; }
        /// <summary>
        /// Version is a string here, whereas ShapeData keeps an integer Version.
        /// </summary>
        public string Version { get; set; }
        public string Type { get; set; }

        protected override void OnSave(ISerializationInfo content)
        {
            base.OnSave(content);

            if (!string.IsNullOrEmpty(nameof(EnvironmentId)))
                content.SetProperty(nameof(EnvironmentId), EnvironmentId);
            if (!string.IsNullOrEmpty(nameof(Identifier)))
                content.SetProperty(nameof(Identifier), Identifier);
            if (!string.IsNullOrEmpty(nameof(CreatorSystem)))
                content.SetProperty(nameof(CreatorSystem), CreatorSystem);
            if (!string.IsNullOrEmpty(nameof(CreatorObjectIdentifier)))
                content.SetProperty(nameof(CreatorObjectIdentifier), CreatorObjectIdentifier);

            if (!string.IsNullOrEmpty(nameof(EventObjectIdentifier)))
                content.SetProperty(nameof(EventObjectIdentifier), EventObjectIdentifier);
            if (!string.IsNullOrEmpty(nameof(EventIdentifier)))
                content.SetProperty(nameof(EventIdentifier), EventIdentifier);
            if (!string.IsNullOrEmpty(nameof(CreatorSystem)))
                content.SetProperty(nameof(CreatorSystem), CreatorSystem);
            if (!string.IsNullOrEmpty(nameof(CreatorSystem)))
                content.SetProperty(nameof(CreatorSystem), CreatorSystem);
            if (!string.IsNullOrEmpty(nameof(Version)))
                content.SetProperty(nameof(Version), Version);
            if (!string.IsNullOrEmpty(nameof(Type)))
                content.SetProperty(nameof(Type), Type);
            // State and ShapeMapping are written with no condition, after all the string
            // properties.
            content.SetProperty(nameof(State), State);
            content.SetProperty(nameof(ShapeMapping), ShapeMapping);
        }

        protected override void OnLoad(ISerializationInfo content)
        {
            base.OnLoad(content);

            if (content.HasProperty(nameof(EnvironmentId)))
                EnvironmentId = content.GetPropertyAsString(nameof(EnvironmentId));
            if (content.HasProperty(nameof(Identifier)))
                Identifier = content.GetPropertyAsString(nameof(Identifier));
            if (content.HasProperty(nameof(State)))
                State = (State)content.GetPropertyAsEnum(nameof(State), typeof(State));
            if (content.HasProperty(nameof(CreatorSystem)))
                CreatorSystem = content.GetPropertyAsString(nameof(CreatorSystem));
            if (content.HasProperty(nameof(CreatorObjectIdentifier)))
                CreatorObjectIdentifier = content.GetPropertyAsString(nameof(CreatorObjectIdentifier));

            if (content.HasProperty(nameof(EventObjectIdentifier)))
                EventObjectIdentifier = content.GetPropertyAsString(nameof(EventObjectIdentifier));
            if (content.HasProperty(nameof(EventIdentifier)))
                EventIdentifier = content.GetPropertyAsString(nameof(EventIdentifier));
            if (content.HasProperty(nameof(CreatorSystem)))
                CreatorSystem = content.GetPropertyAsString(nameof(CreatorSystem));
            if (content.HasProperty(nameof(CreatorObjectIdentifier)))
                CreatorObjectIdentifier = content.GetPropertyAsString(nameof(CreatorObjectIdentifier));
            if (content.HasProperty(nameof(Version)))
                Version = content.GetPropertyAsString(nameof(Version));
            if (content.HasProperty(nameof(Type)))
                Type = content.GetPropertyAsString(nameof(Type));
            if (content.HasProperty(nameof(ShapeMapping)))
                ShapeMapping = (ShapeMapping)content.GetPropertyAsPersistableObject(nameof(ShapeMapping));
        }
    }
}
