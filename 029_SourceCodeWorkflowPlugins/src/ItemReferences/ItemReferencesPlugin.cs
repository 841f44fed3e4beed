/*
 * Hosts the item references tree as an object browser plugin with a single root item. When the
 * context changes, it records the new process, makes itself visible and refreshes the root, which
 * reloads the references from the context. Failures during that refresh are shown in an error
 * dialog rather than thrown. A reset that is pending is carried out on the next activation.
 */
using SourceCode.Workflow.Plugins.ObjectBrowser;
using System;
using SourceCode.Workflow.Plugins.DataBrowser;
using SourceCode.Workflow.WizardFramework.Localization;
using SourceCode.Workflow.Authoring;
using System.ComponentModel.Design;
using SourceCode.Framework;
using SourceCode.Workflow.VisualDesigners.WizardHost;

namespace SourceCode.Workflow.Plugins.ItemReferences
{
    #region Plugin

    [PluginDescription("EnvironmentPlugin")]
    public sealed class ItemReferencesPlugin : ObjectBrowserPlugin
    {
        #region Class variables

        private Process _process = null;
        private ResManager _resManager = null;

        #endregion

        #region Constructor

        public ItemReferencesPlugin()
        {
            // The root item keeps the process resolved at this point; later context changes only
            // refresh the root and do not pass it a new process.
            RootItem = new ItemReferencesRootItem(this, ProcessContext);

            this.RequiresContext = false;
        }

        #endregion

        #region Public properties

        /// <summary>
        /// Takes the owning process of an Activity, a Process itself, or the first Process found in
        /// an object array; any other context gives null.
        /// </summary>
        private Authoring.Process ProcessContext
        {
            get
            {
                if (Context == null) return null;
                if (Context is Activity) return (Context as Activity).Process;
                if (Context is Process) return Context as Process;

                if (Context is object[])
                {
                    foreach (var item in Context as object[])
                    {
                        if (item is Process) return item as Process;
                    }
                }

                return null;
            }
        }

        /// <summary>
        /// Created on first access and reused after that.
        /// </summary>
        internal ResManager ResourceManager
        {
            get
            {
                if (_resManager == null) _resManager = new ResManager("SourceCode.Workflow.Plugins.EnvironmentSettings.Resources.Resources");

                return _resManager;
            }
        }

        public bool QueryReconnect { get; set; }

        #endregion

        #region Overrides

        /// <summary>
        /// The flag is cleared before OnReset is called, so each pending reset runs only once.
        /// </summary>
        protected override void OnActivate()
        {
            if (this.ResetPending)
            {
                this.ResetPending = false;
                this.OnReset(this, new EventArgs());
            }
        }

        /// <summary>
        /// The base call sits outside the try block, so it still runs when the refresh throws.
        /// </summary>
        protected override void OnContextChanged(object sender, ContextChangedEventArgs e)
        {
            try
            {
                if (e.Context is Process && _process != e.Context)
                {
                    this._process = e.Context as Process;
                }

                IsVisible = true;

                RootItem.Refresh();
            }
            catch (Exception ex)
            {
                ItemReferencesPluginHelper.ShowErrorMessage(this.WindowHandle, ResourceManager.GetString("lblError"), ex);
            }

            base.OnContextChanged(sender, e);
        }


        #endregion
    }

    #endregion
}
