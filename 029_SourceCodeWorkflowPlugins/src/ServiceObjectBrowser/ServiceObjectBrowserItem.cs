/*
 * Root node of the service object browser plugin, and the only public type in these files. It
 * declares the field types it holds and, through CreateNewFieldContainer, turns each environment
 * field into a ServerRootItem, which builds the tree below it.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using SourceCode.Workflow.Design;
using SourceCode.Hosting.Client.BaseAPI;

using SourceCode.Framework;
using SourceCode.Workflow.Design.EnvironmentSettings;
using SourceCode.Workflow.Plugins.ObjectBrowser;
using SourceCode.Workflow.Plugins.EnvironmentSettings;

using SourceCode.SmartObjects;
using SourceCode.SmartObjects.Authoring;
using SourceCode.SmartObjects.Management;

namespace SourceCode.Workflow.Plugins.ServiceObjectBrowser
{
    public class ServiceObjectBrowserItem : EnvironmentPluginRoot
    {
        /// <summary>
        /// Creates a new instance of the <see cref="ServiceObjectBrowserItem"/> class.
        /// </summary>
        /// <param name="plugin"></param>
        /// <param name="fieldType"></param>
        public ServiceObjectBrowserItem(ServiceObjectBrowserPlugin plugin, String fieldType)
            : base(plugin, fieldType)
        {
            // WorkflowServiceField is the server field each ServerRootItem wraps, and
            // ServiceMethodFieldPart is the type that method nodes serialize as drag data.
            ContainedTypes = new Type[] { typeof(WorkflowServiceField), typeof(ServiceMethodFieldPart) };
            _serviceObjectBrowserPlugin = plugin;
            InitializeItem();
        }

        private ServiceObjectBrowserPlugin _serviceObjectBrowserPlugin;

        #region EnvironmentPluginRoot methods

        /// <param name="field"></param>
        /// <returns></returns>
        public override ObjectBrowserItem CreateNewFieldContainer(SourceCode.EnvironmentSettings.Client.EnvironmentField field)
        {
            // The field is passed on unchecked. ServerRootItem only sets itself up correctly for a
            // WorkflowServiceField.
            ServerRootItem serverRootItem = new ServerRootItem(_serviceObjectBrowserPlugin, field);
            return serverRootItem;
        }

        #endregion
        private void Refresh_Click(object sender, EventArgs e)
        {
            // Reloading is left to the base Refresh.
            Refresh();
        }

        private void InitializeItem()
        {
            // Setup errors are reported here instead of escaping the constructor, so the node is
            // still created with whatever properties were set before the failure.
            try
            {
                Text = Properties.Resources.PluginName_ServiceObjectBrowser;
                Image = this.ObjectBrowserPlugin.Images["ServiceObjectBrowserRootItem"];
                AllowDrag = false;
                AllowQuery = true;
            }
            catch (Exception ex)
            {
                SourceCode.Workflow.VisualDesigners.WizardHost.ModalWindow.ShowMessage(
                    ObjectBrowserPlugin.WindowHandle,
                    ModalWindowIconTypes.Information,
                    Properties.Resources.MessageBoxTitle_General,
                    ex.Message, new ModalWindowButtonTypes[] { ModalWindowButtonTypes.Continue });
            }
        }
    }
}
