#region Namespaces

using System;
using System.ComponentModel.Design;
using SourceCode.Workflow.Design.Properties;
using SourceCode.Workflow.Plugins.ObjectBrowser;
using SourceCode.Workflow.Plugins.Properties;

#endregion

namespace SourceCode.Workflow.Plugins.WorkflowContextBrowser
{
    /// <summary>
    /// The item used to describe the Workflow context in the browser.
    /// </summary>
    public class WorkflowContextBrowserItem : ObjectBrowserItem
    {
        #region Constructor

        /// <summary>
        /// Creates a new instance of this class.
        /// </summary>
        /// <param name="plugin">The plugin providing the browser item.</param>
        /// <param name="itemName">The name of the item.</param>
        public WorkflowContextBrowserItem(ObjectBrowserPlugin plugin, string itemName)
            : base(plugin)
        {
            ItemName = itemName;
            // Limits what this root item contains to workflow context field parts, the same type
            // the plugin declares.
            base.ContainedTypes = new Type[] { typeof(SourceCode.Workflow.Design.WorkflowContextFieldPart) };
            InitializeItem();
        }

        #endregion

        #region Private Methods

        private void InitializeItem()
        {
            try
            {
                Text = ItemName;
                // The "WorkflowContextBrowserItem" image key is registered in the plugin
                // constructor before this item is created.
                Image = this.ObjectBrowserPlugin.Images["WorkflowContextBrowserItem"];
                AllowDrag = false;
                AllowQuery = true;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Not used for this type of item.
        /// </summary>
        public WorkflowContextProperties WFProp
        {
            get { return _wfProp; }
            set { _wfProp = value; }
        }
        private WorkflowContextProperties _wfProp;

        /// <summary>
        /// The setters only hold the value; nothing in this item reads it.
        /// </summary>
        public WorkflowContext WFContext
        {
            get { return _wfContext; }
            set { _wfContext = value; }
        }
        private WorkflowContext _wfContext;

        /// <summary>
        /// The context of this item.
        /// </summary>
        public object Context
        {
            get { return _context; }
            set { _context = value; }
        }
        private object _context;

        /// <summary>
        /// The name of this item.
        /// </summary>
        public string ItemName
        {
            get { return _itemName; }
            set { _itemName = value; }
        }
        private string _itemName;

        #endregion

        #region Methods

        /// <summary>
        /// Handles the special case of loading the root items.
        /// </summary>
        protected override void OnLoadItems()
        {
            // This local is not used; child items read the plugin context themselves.
            Object context = this.ObjectBrowserPlugin.Context;

            // The root always lists all six groups in this order, whatever the current context
            // holds.
            Items.Add(new ProcessRootItem(this.ObjectBrowserPlugin));
            Items.Add(new ActivityRootItem(this.ObjectBrowserPlugin));
            Items.Add(new ActivityDestRootItem(this.ObjectBrowserPlugin));
            Items.Add(new EventRootItem(ObjectBrowserPlugin));
            Items.Add(new LineRootItem(ObjectBrowserPlugin));
            Items.Add(new WorklistItemRootItem(ObjectBrowserPlugin));
            // Children are added first so the base load sees the completed list.
            LoadItems();
        }


        /// <summary>
        /// Disposes of this item.
        /// </summary>
        /// <param name="disposing">Indicates if dispose() is being called from the user.</param>
        protected override void Dispose(bool disposing)
        {
            _context = null;
            _itemName = null;
            base.Dispose(disposing);
        }

        private void AddProcessRootItem()
        {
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

        #region Menu Handlers

        public override void QueryMenu(QueryMenuEventArgs e)
        {
            // The only context menu entry is an empty-handler verb, a placeholder that shows there
            // are no actions.
            e.Verbs.Add(new ObjectBrowserVerb(Resources.ContextMenu_NoItems, new EventHandler(Empty)));
        }

        public void Empty(object o, EventArgs e) { }

        #endregion
    }
}
