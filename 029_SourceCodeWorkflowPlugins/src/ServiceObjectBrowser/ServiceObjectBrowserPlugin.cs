/*
 * Adds an object-browser plugin that lists workflow service fields and service method field parts,
 * and shows it only while the current context is a SmartObjectDefinition. The constructor
 * registers an image for each node kind under the keys below, declares the two contained types,
 * and builds the root item from the full type name of WorkflowServiceField. OnContextChanged
 * remembers the last definition it accepted, so a repeat of that same instance is ignored. Every
 * other change, including a switch to a non-definition context, marks the browser for reset and
 * goes on to the base handler.
 */
using System;
using SourceCode.SmartObjects.Authoring;
using SourceCode.Workflow.Plugins;
using SourceCode.Workflow.Plugins.ObjectBrowser;

namespace SourceCode.Workflow.Plugins.ServiceObjectBrowser
{
    [PluginDescription("Service Object Browser")]
    public class ServiceObjectBrowserPlugin : ObjectBrowserPlugin
    {
        /// <summary>
        /// The definition accepted by the last context change, or null after a context that is not
        /// a SmartObjectDefinition; used only to detect a repeat of the same instance.
        /// </summary>
        private SourceCode.SmartObjects.Authoring.SmartObjectDefinition _currentContext;

        /// <summary>
        /// Keys into Images; internal, so other classes in this assembly can name the same images.
        /// </summary>
        internal const string IMGKEY_SERVICEOBJECTBROWSERROOTITEM = "ServiceObjectBrowserRootItem";
        internal const string IMGKEY_SERVERROOTITEM = "ServerRootItem";
        internal const string IMGKEY_SERVICEINSTANCE = "ServiceInstance";
        internal const string IMGKEY_SERVICEOBJECTITEM = "ServiceObjectItem";
        internal const string IMGKEY_SERVICEMETHODITEM = "ServiceMethodItem";
        internal const string IMGKEY_SERVICEFOLDER = "ServiceFolder";
        internal const string IMGKEY_SERVICETICKITEM = "ServiceTickItem";

        public ServiceObjectBrowserPlugin()
        {
            // Type.ToString gives the namespace-qualified type name, which becomes the field type
            // of the root item.
            string strfield = typeof(Design.EnvironmentSettings.WorkflowServiceField).ToString();
            Images.Add(IMGKEY_SERVICEOBJECTBROWSERROOTITEM, new ObjectBrowserImage(Properties.Resources.ServiceObjectBrowserRootItem));
            Images.Add(IMGKEY_SERVERROOTITEM, new ObjectBrowserImage(Properties.Resources.SmartObjectServerItem));
            Images.Add(IMGKEY_SERVICEINSTANCE, new ObjectBrowserImage(Properties.Resources.ServiceInstance));
            Images.Add(IMGKEY_SERVICEOBJECTITEM, new ObjectBrowserImage(Properties.Resources.ServiceObjectItem));
            Images.Add(IMGKEY_SERVICEMETHODITEM, new ObjectBrowserImage(Properties.Resources.ServiceMethodItem));
            Images.Add(IMGKEY_SERVICEFOLDER, new ObjectBrowserImage(Properties.Resources.ServiceFolder));
            Images.Add(IMGKEY_SERVICETICKITEM, new ObjectBrowserImage(Properties.Resources.ServiceTickItem));

            ContainedTypes = new Type[] { typeof(Design.EnvironmentSettings.WorkflowServiceField), typeof(Design.ServiceMethodFieldPart) };
            RootItem = new ServiceObjectBrowserItem(this, strfield);

        }

        protected override void OnContextChanged(object sender, ContextChangedEventArgs e)
        {
            if (e.Context is SmartObjectDefinition)
            {
                IsVisible = true;
                // The object cast forces a reference comparison. On a repeat of the same
                // definition the method returns before ResetPending and the base handler, so the
                // tree is not rebuilt.
                if ((object)_currentContext == e.Context)
                    return;

                _currentContext = e.Context as SmartObjectDefinition;
                e.QueryItem = true;
            }
            else
            {
                IsVisible = false;
                _currentContext = null;
                e.QueryItem = true;
                ResetPending = true;
            }

            // Reached both for a new definition and for any non-definition context, so each of
            // these refreshes the tree.
            ResetPending = true;
            base.OnContextChanged(sender, e);
        }

        protected override void OnReset(object sender, EventArgs e)
        {
            base.OnReset(sender, e);
        }
    }


}
