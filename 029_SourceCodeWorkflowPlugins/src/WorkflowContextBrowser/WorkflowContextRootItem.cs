/*
 * Queryable, non-draggable browser folder with empty display text, whose OnLoadItems adds a
 * ProcessRootItem after the base load.
 */
#region Using Directives

using System;
using SourceCode.Workflow.Plugins.ObjectBrowser;
using SourceCode.Workflow.Plugins.Properties;

#endregion

namespace SourceCode.Workflow.Plugins.WorkflowContextBrowser
{
	internal class WorkflowContextRootItem : ObjectBrowserItem
	{
        #region Public Properties

        public string ItemName
        {
            get { return _itemName; }
            set { _itemName = value; }
        }
        private string _itemName;

        #endregion

        #region Constructor

        public WorkflowContextRootItem(ObjectBrowserPlugin plugin, string itemName)
			: base(plugin)
		{
            this.Text = "";
			InitializeItem();
		}

        #endregion

        #region Private Methods
        
        private void InitializeItem()
        {
            try
            {
                // Reads the "WorkflowContextRootItem" key from the plugin's Images, so the plugin
                // must hold that key before this item is constructed.
                this.Image = ObjectBrowserPlugin.Images["WorkflowContextRootItem"];
                this.AllowDrag = false;
                this.AllowQuery = true;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        #endregion

        #region Methods


        /// <summary>
        /// The calls below run in a fixed order, and AddProcessRootItem comes last.
        /// </summary>
        protected override void OnLoadItems()
        {
            base.OnLoadItems();
            this.AddActivityRootItem();
            this.AddActivityDestRootItem();
            this.AddEventRootItem();
            this.AddLineRootItem();
            this.AddProcessRootItem();
        }

        private void AddProcessRootItem()
        {
            this.Items.Add(new ProcessRootItem(this.ObjectBrowserPlugin));
        }

        private void AddActivityRootItem()
        {
        }

        private void AddActivityDestRootItem()
        {
        }

        private void AddEventRootItem()
        {
        }

        private void AddLineRootItem()
        {
        }

        #endregion
    }
}
