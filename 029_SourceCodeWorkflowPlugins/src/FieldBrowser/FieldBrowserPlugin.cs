/*
 * Registers the field browser: icons for its collapsed root, expanded root and field nodes,
 * MiscellaneousField as its only contained type, a FieldBrowserRootItem as its root, and a
 * resource manager for its strings. It needs no context to show its tree.
 */
using System;
using System.Windows;
using SourceCode.EnvironmentSettings.Client;
using SourceCode.Workflow.Plugins.ObjectBrowser;
using SourceCode.Workflow.WizardFramework.Localization;

namespace SourceCode.Workflow.Plugins.FieldBrowser
{
    [PluginDescription("FieldBrowserPlugin")]
    public sealed class FieldBrowserPlugin : ObjectBrowserPlugin
    {
        #region Instance Variables
        private ResManager _resManager;
        #endregion

        #region Internal Properties
        public ResManager ResourceManager
        {
            get { return _resManager; }
        }
        #endregion

        #region Constructor
        public FieldBrowserPlugin()
        {
            this.CollapsedImages.Add(@"FieldBrowserPluginRootCollapsed", new ObjectBrowserImage(Properties.Resources.fields_closed, typeof(FieldBrowserRootItem)));

            this.Images.Add(@"FieldBrowserPluginRoot", new ObjectBrowserImage(Properties.Resources.fields_open, typeof(FieldBrowserRootItem)));
            this.Images.Add(@"FieldBrowserItem", new ObjectBrowserImage(Properties.Resources.field, typeof(FieldBrowserItem)));

            Type[] containedTypes = new Type[] { typeof(Design.EnvironmentSettings.MiscellaneousField) };
            this.ContainedTypes = containedTypes;

            // Type.ToString gives the namespace-qualified full name of the same type listed in
            // ContainedTypes, and the root item receives that name.
            string fieldType = typeof(Design.EnvironmentSettings.MiscellaneousField).ToString();
            this.RootItem = new FieldBrowserRootItem(this, fieldType);

            this.RequiresContext = false;
            // Assigned after the root item is built, so ResourceManager is still null while the
            // FieldBrowserRootItem constructor runs.
            _resManager = new ResManager("SourceCode.Workflow.Plugins.FieldBrowser.Resources.Resources");
        }
        #endregion

        /// <summary>
        /// Adds nothing beyond the base handling of context changes.
        /// </summary>
        protected override void OnContextChanged(object sender, SourceCode.Workflow.Plugins.ObjectBrowser.ContextChangedEventArgs e)
        {
            base.OnContextChanged(sender, e);
        }
    }
}
