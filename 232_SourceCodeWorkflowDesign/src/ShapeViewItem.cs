/*
 * Holds the per-shape view metadata attached to an authoring object in a shapes view. It carries
 * UI artifact data, outcome references, smart fields, item references, event and activity items,
 * destination sets, expressions, data fields and event-platform configuration. Both constructors
 * run Initialize, which creates five of these sub-objects; the rest start null. OnSave writes only
 * sub-objects that are present, and a few only when they carry data. OnLoad mirrors this by
 * reading each entry only when the content has it. Parent exposes the owning container as a
 * K2Object.
 */
namespace SourceCode.Workflow.Design
{
    using SourceCode.Framework;
    using SourceCode.Workflow.Authoring;
    using SourceCode.Workflow.Design.EventPlatform;

    public class ShapeViewItem : ShapeItemBase
    {
        /// <summary>
        /// Saved only when true; a load without the entry leaves the default false.
        /// </summary>
        public bool HasDecisionStepRuleMetaData
        {
            get;
            set;
        }

        public ShapeArtifactUI ShapeArtifactUIData
        {
            get;
            set;
        }

        public ShapeOutcomeReference ShapeOutcomeReferenceData
        {
            get;
            set;
        }

        public ShapeSmartField ShapeSmartFieldData
        {
            get;
            set;
        }

        public ShapeItemReferenceDataCollection ShapeItemReferenceDataCollection
        {
            get;
            set;
        }

        public ShapeEventItem ShapeEventItemData
        {
            get;
            set;
        }

        /// <summary>
        /// This item and the others below it stay null until assigned or loaded, and are saved only
        /// when non-null.
        /// </summary>
        public ShapeActivityItem ShapeActivityItem { get; set; }

        public ShapeDestinationSetItem ShapeDestinationSetItem { get; set; }

        public ShapeExpressionItem ShapeExpressionItem { get; set; }

        public ShapeDataField ShapeDataField { get; set; }

        /// <summary>
        /// Created empty by Initialize; it is persisted only once it holds at least one
        /// subscription.
        /// </summary>
        public ShapeEventPlatformConfiguration ShapeEventPlatformConfiguration
        {
            get;
            set;
        }


        public ShapeViewItem()
        {
            this.Initialize();
        }

        public ShapeViewItem(string displayName, PersistableObject persitableObject, int internalId)
            : base(ShapeItemBase.SanitizeDisplayName(displayName), persitableObject, internalId)
        {
            this.Initialize();
        }


        private void Initialize()
        {
            this.ShapeArtifactUIData = new ShapeArtifactUI();
            this.ShapeOutcomeReferenceData = new ShapeOutcomeReference();
            this.ShapeSmartFieldData = new ShapeSmartField();
            // The reference collection is given this item as its parent, and OnLoad later fills
            // this same instance.
            this.ShapeItemReferenceDataCollection = new ShapeItemReferenceDataCollection(this);
            this.ShapeEventPlatformConfiguration = new ShapeEventPlatformConfiguration();
        }

        protected override void OnSave(ISerializationInfo content)
        {
            base.OnSave(content);

            if(HasDecisionStepRuleMetaData)
            { content.SetProperty("HasDecisionStepRuleMetaData", this.HasDecisionStepRuleMetaData); }

            if(this.ShapeArtifactUIData != null)
            { content.SetProperty("ShapeArtifactUIData", this.ShapeArtifactUIData); }

            if (this.ShapeOutcomeReferenceData != null)
            { content.SetProperty("ShapeOutcomeReferenceData", this.ShapeOutcomeReferenceData); }

            if(this.ShapeSmartFieldData != null)
            { content.SetProperty("ShapeSmartFieldData", this.ShapeSmartFieldData); }

            if (this.ShapeItemReferenceDataCollection != null)
            { content.SetListProperty("ShapeItemReferenceDataCollection", this.ShapeItemReferenceDataCollection); }

            if (this.ShapeEventItemData != null)
            { content.SetProperty("ShapeEventItemData", this.ShapeEventItemData); }

            if (this.ShapeActivityItem != null)
            { content.SetProperty("ShapeActivityItem", this.ShapeActivityItem); }

            if (this.ShapeDestinationSetItem != null)
            { content.SetProperty("ShapeDestinationSetItem", this.ShapeDestinationSetItem); }

            if (this.ShapeExpressionItem != null)
            { content.SetProperty("ShapeExpressionItem", this.ShapeExpressionItem); }

            if (this.ShapeDataField != null)
            { content.SetProperty("ShapeDataField", this.ShapeDataField); }

            // An empty event-platform configuration is skipped, so only configurations with
            // subscriptions reach the saved content.
            if (this.ShapeEventPlatformConfiguration != null && this.ShapeEventPlatformConfiguration.ShapeSubscriptionCollection.Count > 0)
            { content.SetProperty("ShapeEventPlatformConfiguration", this.ShapeEventPlatformConfiguration); }

        }

        protected override void OnLoad(ISerializationInfo content)
        {
            base.OnLoad(content);

            if (content.HasProperty("HasDecisionStepRuleMetaData"))
            {
                HasDecisionStepRuleMetaData = content.GetPropertyAsBoolean("HasDecisionStepRuleMetaData");
            }

            if (content.HasProperty("ShapeArtifactUIData"))
            {
                this.ShapeArtifactUIData = (ShapeArtifactUI)content.GetPropertyAsPersistableObject("ShapeArtifactUIData");
            }

            if (content.HasProperty("ShapeOutcomeReferenceData"))
            {
                this.ShapeOutcomeReferenceData = (ShapeOutcomeReference)content.GetPropertyAsPersistableObject("ShapeOutcomeReferenceData");
            }

            if (content.HasProperty("ShapeSmartFieldData"))
            {
                this.ShapeSmartFieldData = (ShapeSmartField)content.GetPropertyAsPersistableObject("ShapeSmartFieldData");
            }

            if (content.HasProperty("ShapeItemReferenceDataCollection"))
            {
                // Entries are loaded into the collection created by Initialize, not into a new
                // one.
                content.GetListProperty("ShapeItemReferenceDataCollection", this.ShapeItemReferenceDataCollection);
            }

            if (content.HasProperty("ShapeEventItemData"))
            {
                this.ShapeEventItemData = (ShapeEventItem)content.GetPropertyAsPersistableObject("ShapeEventItemData");
            }

            if (content.HasProperty("ShapeActivityItem"))
            {
                this.ShapeActivityItem = (ShapeActivityItem)content.GetPropertyAsPersistableObject("ShapeActivityItem");
            }

            if (content.HasProperty("ShapeDestinationSetItem"))
            {
                this.ShapeDestinationSetItem = (ShapeDestinationSetItem)content.GetPropertyAsPersistableObject("ShapeDestinationSetItem");
            }

            if (content.HasProperty("ShapeExpressionItem"))
            {
                this.ShapeExpressionItem = (ShapeExpressionItem)content.GetPropertyAsPersistableObject("ShapeExpressionItem");
            }

            if (content.HasProperty("ShapeDataField"))
            {
                this.ShapeDataField = (ShapeDataField)content.GetPropertyAsPersistableObject("ShapeDataField");
            }

            // The stored configuration is read once to check for subscriptions; when it has none,
            // the empty instance from Initialize is kept.
            if (content.HasProperty("ShapeEventPlatformConfiguration") && ((ShapeEventPlatformConfiguration)content.GetPropertyAsPersistableObject("ShapeEventPlatformConfiguration")).ShapeSubscriptionCollection.Count > 0)
            {
                this.ShapeEventPlatformConfiguration = (ShapeEventPlatformConfiguration)content.GetPropertyAsPersistableObject("ShapeEventPlatformConfiguration");
            }
        }

        /// <summary>
        /// Container is cast directly, so a container that is not a K2Object throws
        /// InvalidCastException. Only code in the same assembly can change it.
        /// </summary>
        public K2Object Parent
        {
            get
            {
                return (K2Object)this.Container;
            }
            internal set
            {
                this.Container = value;
            }
        }
    }
}
