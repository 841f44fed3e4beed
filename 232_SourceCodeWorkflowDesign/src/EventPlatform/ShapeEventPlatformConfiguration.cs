namespace SourceCode.Workflow.Design.EventPlatform
{
    /// <summary>
    /// Shape-level holder for platform event subscriptions; the collection is created in the
    /// constructor so load can fill it in place.
    /// </summary>
    public class ShapeEventPlatformConfiguration : ShapeItemBase
    {
        /// <summary>
        /// A collection of ShapePlatformEventSubscriptions.
        /// </summary>
        public ShapeSubscriptionCollection ShapeSubscriptionCollection { get; set; }

        /// <summary>
        /// Default Constructor.
        /// </summary>
        public ShapeEventPlatformConfiguration()
        {
            this.ShapeSubscriptionCollection = new ShapeSubscriptionCollection(this);
        }

        /// <summary>
        /// Called when the shape is saved.
        /// </summary>
        /// <param name="content">The content.</param>
        protected override void OnSave(SourceCode.Framework.ISerializationInfo content)
        {
            base.OnSave(content);

            // The setter is public, so the collection may have been replaced with null; saving
            // then writes nothing for it.
            if (this.ShapeSubscriptionCollection != null)
            {
                content.SetListProperty("ShapeSubscriptionCollection", this.ShapeSubscriptionCollection);
            }
        }

        /// <summary>
        /// Called when the shape is loaded.
        /// </summary>
        /// <param name="content">The content.</param>
        protected override void OnLoad(SourceCode.Framework.ISerializationInfo content)
        {
            base.OnLoad(content);

            // Older or empty content may lack the property; the list created in the constructor is
            // then kept as it is.
            if (content.HasProperty("ShapeSubscriptionCollection"))
            {
                content.GetListProperty("ShapeSubscriptionCollection", this.ShapeSubscriptionCollection);
            }
        }
    }
}
