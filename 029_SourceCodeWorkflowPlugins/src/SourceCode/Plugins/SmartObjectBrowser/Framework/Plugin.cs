/*
 * Base class for the SmartObject browser plugin. Its constructor registers every image the tree
 * nodes look up by key and marks the plugin as needing a context. It then asks the subclass for
 * the contained types and the root node and sets the initial visibility. Later context changes
 * re-evaluate visibility through the abstract VisibilityForContext. Because these abstract members
 * are called from the base constructor, subclass overrides run before the subclass's own
 * constructor body.
 */
using System;
using SourceCode.Workflow.Plugins.ObjectBrowser;
using SourceCode.Workflow.Plugins.EnvironmentSettings;
using SourceCode.Workflow.Design.EnvironmentSettings;
using SourceCode.EnvironmentSettings.Client;
using Resources = SourceCode.Workflow.Plugins.SmartObjectBrowser.Framework.Resources;

namespace SourceCode.Plugins.SmartObjectBrowser.Framework
{
    public abstract class Plugin : ObjectBrowserPlugin
    {
        /// <summary>
        /// Receives FieldType, so the root node is created for the SmartObjectField type.
        /// </summary>
        public abstract RootItem CreateRootItemInstance(ObjectBrowserPlugin plugin, string fieldType);

        protected abstract Type[] GetContainedTypes();

        /// <summary>
        /// typeof(...).ToString() gives the namespace-qualified type name, not the short class
        /// name.
        /// </summary>
        public string FieldType
        {
            get
            {
                return typeof(SmartObjectField).ToString();
            }
        }

        public Plugin()
            : base()
        {
            // These keys are the strings the node classes use for lookup; renaming a key here
            // requires the same change wherever it is read.
            this.CollapsedImages.Add("RootCollapsedItem", new ObjectBrowserImage(Resources.Resource.SmartObjectBrowserRootCollapsedItem));
            this.Images.Add("RootItem", new ObjectBrowserImage(Resources.Resource.SmartObjectBrowserRootItem));
            this.Images.Add("LocalItem", new ObjectBrowserImage(Resources.Resource.SmartObjectLocalItem));
            this.Images.Add("ServerRootItem", new ObjectBrowserImage(Resources.Resource.SmartObjectServerItem));

            this.Images.Add("CategoryItem", new ObjectBrowserImage(Resources.Resource.SmartObjectCategoryItem));
            this.CollapsedImages.Add("CategoryItemCollapsed", new ObjectBrowserImage(Resources.Resource.SmartObjectCategoryCollapsedItem));

            this.Images.Add("SmartObjectItems", new ObjectBrowserImage(Resources.Resource.SmartObjectItem));
            this.Images.Add("SmartObjectItemsError", new ObjectBrowserImage(Resources.Resource.SmartObjectErrorItem));

            this.Images.Add("MethodRootItem", new ObjectBrowserImage(Resources.Resource.SmartObjectMethodRootItem));
            this.CollapsedImages.Add("MethodRootItemCollapsed", new ObjectBrowserImage(Resources.Resource.SmartObjectMethodRootCollapsedItem));
            this.Images.Add("MethodItem", new ObjectBrowserImage(Resources.Resource.SmartObjectMethodItem));

            this.Images.Add("PropertyRootItem", new ObjectBrowserImage(Resources.Resource.SmartObjectPropertyRootItem));
            this.CollapsedImages.Add("PropertyRootItemCollapsed", new ObjectBrowserImage(Resources.Resource.SmartObjectPropertyRootCollapsedItem));
            this.Images.Add("PropertyItem", new ObjectBrowserImage(Resources.Resource.SmartObjectPropertyItem));

            // Without a context the plugin stays hidden, and a context is required.
            this.IsVisibleWithNoContext = false;
            this.RequiresContext = true;

            // The images are registered before the root item is created because the RootItem
            // constructor reads them.
            this.ContainedTypes = this.GetContainedTypes();

            this.RootItem = this.CreateRootItemInstance(this, this.FieldType);

            // Initial visibility comes from whatever context is present during construction.
            this.IsVisible = VisibilityForContext(this.Context);
        }

        protected override void OnContextChanged(object item, ContextChangedEventArgs e)
        {
            base.OnContextChanged(item, e);
            // Visibility follows the new context carried in the event arguments.
            this.IsVisible = VisibilityForContext(e.Context);
        }

        public abstract bool VisibilityForContext(object context);
    }
}
