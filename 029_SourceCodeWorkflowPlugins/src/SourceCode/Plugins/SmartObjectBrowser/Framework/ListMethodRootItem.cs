/*
 * Builds the tree node that groups a SmartObject's list methods. The constructor stores the method
 * collection and a local-or-server flag. When the node is expanded, OnLoadItems turns each method
 * into a child through an abstract factory that subclasses supply. The node adds no menu verbs and
 * shows no description. If building the children fails, the error is shown to the user in a dialog
 * instead of being thrown.
 */
using System;
using SourceCode.Workflow.Plugins.EnvironmentSettings;
using System.ComponentModel.Design;
using SourceCode.Workflow.Plugins.ObjectBrowser;
using System.Windows.Forms;
using ComponentModel = System.ComponentModel;
using System.Runtime.CompilerServices;
using SourceCode.Categories.DesignObjects;
using SourceCode.Workflow.Design.EnvironmentSettings;
using SourceCode.SmartObjects.Client;
using WizardHost = SourceCode.Workflow.VisualDesigners.WizardHost;
using Resources = SourceCode.Workflow.Plugins.SmartObjectBrowser.Framework.Resources;

namespace SourceCode.Plugins.SmartObjectBrowser.Framework
{
    /// <summary>
    /// Abstract so that a concrete browser decides which ListMethodItem type each method becomes;
    /// this base only loops over the methods and reports errors.
    /// </summary>
    public abstract class ListMethodRootItem : EnvironmentPluginField
    {
        /// <summary>
        /// Set by the constructor and cleared on dispose; children are built from it only when the
        /// node first loads its items.
        /// </summary>
        SmartListMethodCollection _listmethodcollection;
        /// <summary>
        /// Passed unchanged to every child so each item knows whether its SmartObject came from the
        /// local project or from a server.
        /// </summary>
        bool _localSmartObject;

        /// <summary>
        /// Called once per list method, in collection order, from OnLoadItems.
        /// </summary>
        protected abstract ListMethodItem CreateListMethodItemInstance(ObjectBrowserPlugin plugin, SmartObjectField environmentfield, SmartListMethod listmethod, bool localSmartObject);

        /// <summary>
        /// The field is cast to the base EnvironmentField type for the base constructor; the typed
        /// view is read back later through SOEnvironmentField.
        /// </summary>
        public ListMethodRootItem(ObjectBrowserPlugin plugin, SmartObjectField environmentfield, SmartListMethodCollection listmethodcollection, bool localSmartObject)
            : base(plugin, (EnvironmentSettings.Client.EnvironmentField)environmentfield)
        {
            this.Text = Resources.Resource.SmartObjectListMethod;
            // These keys must match the ones registered in the plugin constructor, since the
            // images are looked up by string.
            this.CollapsedImage = plugin.CollapsedImages["MethodRootItemCollapsed"];
            this.Image = plugin.Images["MethodRootItem"];
            this.AllowDrag = false;
            this.AllowQuery = true;

            this.ListMethodCollection = listmethodcollection;
            this.LocalSmartObject = localSmartObject;
        }

        public bool LocalSmartObject
        {
            get
            {
                return _localSmartObject;
            }
            private set
            {
                _localSmartObject = value;
            }
        }
        public SmartObjectField SOEnvironmentField
        {
            get
            {
                return (SmartObjectField)this.EnvironmentFieldInstance;
            }
        }
        public SmartListMethodCollection ListMethodCollection
        {
            get
            {
                return _listmethodcollection;
            }
            private set
            {
                _listmethodcollection = value;
            }
        }

        /// <summary>
        /// Empty override: this grouping node contributes no context menu verbs.
        /// </summary>
        public override void QueryMenu(QueryMenuEventArgs e)
        {
        }

        protected override void OnLoadItems()
        {
            try
            {
                // If a factory call throws partway, the children added before it stay in Items and
                // the remaining methods are skipped.
                foreach (SmartListMethod listmethod in this.ListMethodCollection)
                {
                    this.Items.Add(this.CreateListMethodItemInstance(this.ObjectBrowserPlugin, this.SOEnvironmentField, listmethod, this.LocalSmartObject));
                }
            }
            catch (Exception ex)
            {
                // Only the exception message reaches the dialog; no detail text is passed.
                WizardHost.ModalWindow.ShowMessage(this.ObjectBrowserPlugin.WindowHandle,
                                                    SourceCode.Framework.ModalWindowIconTypes.Error,
                                                    Resources.Resource.MessageBoxTitle_General,
                                                    ex.Message,
                                                    new SourceCode.Framework.ModalWindowButtonTypes[]{SourceCode.Framework.ModalWindowButtonTypes.OK});
            }
        }
        protected override void Dispose(bool disposing)
        {
            // The collection is released whatever the value of disposing.
            _listmethodcollection = null;
            base.Dispose(disposing);
        }
        public override string Description
        {
            get
            {
                // Empty, so the browser shows no description for this grouping node.
                return String.Empty;
            }
        }
    }
}
