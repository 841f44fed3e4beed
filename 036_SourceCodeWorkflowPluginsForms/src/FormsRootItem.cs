/*
 * Acts as the top node of the Forms browser tree. It sets its own icons and query flags, enables
 * context changes on the browser service when one is available, and turns each environment field
 * it is given into the matching child item. All server items it creates share one
 * FormsServerContext held in a static field, so every root instance and every server under them
 * uses the same context object.
 */
using System;
using Properties = SourceCode.Workflow.Plugins.Forms.Properties;
using SourceCode.Categories.Client;
using SourceCode.EnvironmentSettings.Client;
using SourceCode.Workflow.Plugins.EnvironmentSettings;
using SourceCode.Workflow.Plugins.Forms.Environment;
using SourceCode.Workflow.Plugins.ObjectBrowser;

namespace SourceCode.Workflow.Plugins.Forms
{
    /// <summary>
    /// Item that represents root of FxObject collection.
    /// </summary>
    public class FormsRootItem : EnvironmentPluginRoot
    {

        /// <summary>
        /// The field is static, so one instance is shared by all FormsRootItem objects, and the
        /// setter replaces it for all of them.
        /// </summary>
        private static FormsServerContext _formsServerContext;
        /// <summary>
        /// FormsRootItem Constructor.
        /// </summary>
        /// <param name="plugin">The ObjectBrowserPlugin this item is managed under.</param>
        /// <param name="fieldType">The ObjectBrowserField that represents this object.</param>
        public FormsRootItem(ObjectBrowserPlugin plugin, string fieldType) : base(plugin, fieldType)
        {
            AllowDrag = false;
            AllowQuery = true;
            Text = Properties.Resources.RootItem_Text;
            Image = ObjectBrowserPlugin.Images["Servers"];
            CollapsedImage = ObjectBrowserPlugin.CollapsedImages["ServersCollapsed"];

            // CanChangeContext is switched on only when the plugin has a site and that site
            // supplies an IObjectBrowserService. Otherwise the constructor leaves it alone without
            // error.
            IObjectBrowserService objectBrowserService = null;
            if (ObjectBrowserPlugin.Site != null)
            {
                objectBrowserService =
                        ObjectBrowserPlugin.Site.GetService(typeof(IObjectBrowserService)) as IObjectBrowserService;
                if (objectBrowserService != null)
                {
                    objectBrowserService.CanChangeContext = true;

                }
            }
        }

        public FormsServerContext FormsServerContext
        {
            get
            {
                // The context is created lazily on first read, and again on the next read after
                // the setter has stored null.
                if (_formsServerContext == null)
                {
                    _formsServerContext = new FormsServerContext();
                }

                return _formsServerContext;
            }
            set { _formsServerContext = value; }
        }

        /// <summary>
        /// Override of ObjectBrowserItem.CreateNewFieldContainer, for FxObject Plugin Usage.
        /// </summary>
        public override ObjectBrowserItem CreateNewFieldContainer(EnvironmentField field)
        {
            // Server fields get the shared context and a depth of 3, runtime and designer URL
            // fields get their own item types, and any other field type reaches the throw below.
            if (field is FormsServerField)
            {
                return new FormsServerItem(ObjectBrowserPlugin, (FormsServerField) field, FormsServerContext, 3);
            }

            if (field is FormsRuntimeUrlField)
            {
                return new FormsRuntimeUrlItem(ObjectBrowserPlugin, (FormsRuntimeUrlField)field);
            }
            if (field is FormsDesignerUrlField)
            {
                return new FormsDesignerUrlItem(ObjectBrowserPlugin, (FormsDesignerUrlField)field);

            }

            throw new Exception("Invalid Type");
        }
    }
}
