/*
 * Shows a process's dependencies as one root node in the object browser, with one ReferenceItem
 * child per dependency, created when the node loads. The constructor subscribes to the process's
 * item-added and item-removing events. Adding a ProcessDependency calls Refresh, which reloads the
 * children through OnLoadItems. The handlers are removed again when the context changes and in
 * Dispose. The context menu offers Add, which opens the references wizard, and Refresh.
 */
using System;
using System.ComponentModel.Design;
using System.Diagnostics.CodeAnalysis;
using SourceCode.Framework;
using SourceCode.Framework.Data;
using SourceCode.Framework.Design;
using SourceCode.Workflow.Design;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Plugins.ObjectBrowser;
using SourceCode.Workflow.Plugins.Properties;

namespace SourceCode.Workflow.Plugins.DataBrowser
{
    public class ReferencesRootItem : ObjectBrowserItem
    {
        private SourceCode.Workflow.Authoring.Process _process;
        private ObjectBrowserVerb _menuAdd;
        private ObjectBrowserVerb _menuRefresh;

        public ReferencesRootItem(ObjectBrowserPlugin plugin, SourceCode.Workflow.Authoring.Process process) : base(plugin)
        {
            this.Text = global::SourceCode.Workflow.Plugins.Properties.Resources.DataBrowserReferencesRootItem;
            // Expansion starts disabled. It is turned on below only for a process that already has
            // at least one dependency, or later by Add_Click. A process with 0 dependencies gives
            // a node that cannot expand.
            this.AllowQuery = false;
            this.AllowDrag = true;

            if (process != null)
            {
                _process = process;
                // Once subscribed, the process keeps this item reachable through its events, so
                // the handlers must be removed in OnContextChanged or Dispose.
                _process.ItemAdded += new EventHandler<ItemChangeEventArgs>(OnProcessItemAdded);
                _process.ItemRemoving += new EventHandler<ItemChangeEventArgs>(OnProcessItemRemoving);

                if (process.Dependencies.Count > 0)
                {
                    this.AllowQuery = true;
                }
            }

            _menuAdd = new ObjectBrowserVerb(global::SourceCode.Workflow.Plugins.Properties.Resources.MenuItemText_Add, new EventHandler(Add_Click));
            _menuRefresh = new ObjectBrowserVerb(global::SourceCode.Workflow.Plugins.Properties.Resources.MenuItemText_Refresh, new EventHandler(Refresh_Click));
            // ComplexTypeReferenceFieldPart is the same type that ReturnProperty builds as its
            // drag data.
            this.ContainedTypes = new Type[] { typeof(ComplexTypeReferenceFieldPart) };
        }
        public SourceCode.Workflow.Authoring.Process Process
        {
            get { return _process; }
        }
        protected override void OnContextChanged(object oldContext, object newContext)
        {
            base.OnContextChanged(oldContext, newContext);

            if (oldContext != newContext)
            {
                if (_process != null)
                {
                    // A fresh delegate removes the earlier one because delegates compare equal by
                    // target and method. Nothing subscribes them again, so after a context change
                    // only the Refresh verb reloads this node.
                    _process.ItemAdded -= new EventHandler<ItemChangeEventArgs>(OnProcessItemAdded);
                    _process.ItemRemoving -= new EventHandler<ItemChangeEventArgs>(OnProcessItemRemoving);
                }
            }
        }
        public override void QueryMenu(QueryMenuEventArgs e)
        {
            base.QueryMenu(e);

            e.Verbs.Add(_menuAdd);
            e.Verbs.Add(_menuRefresh);
        }
        protected override void OnLoadItems()
        {
            if (_process != null)
            {
                foreach (SourceCode.Workflow.Authoring.ProcessDependency dependency in _process.Dependencies)
                {
                    // Each dependency becomes one child. With a null process the node stays empty.
                    Items.Add(new ReferenceItem(ObjectBrowserPlugin, _process, dependency), true);
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_process != null)
                {
                    // Removing a handler that is not attached does nothing, so running this after
                    // OnContextChanged has no further effect.
                    _process.ItemAdded -= new EventHandler<ItemChangeEventArgs>(OnProcessItemAdded);
                    _process.ItemRemoving -= new EventHandler<ItemChangeEventArgs>(OnProcessItemRemoving);
                }
            }

            _process = null;
            _menuAdd = null;
            _menuRefresh = null;
            base.Dispose(disposing);
        }

        private void OnProcessItemRemoving(object sender, ItemChangeEventArgs e)
        {
            if (e.Item != null)
            {
            }
        }

        private void OnProcessItemAdded(object sender, ItemChangeEventArgs e)
        {
            if (e.Item != null)
            {
                // Only dependency additions reload the node; other kinds of process items are
                // ignored.
                if (e.Item is ProcessDependency)
                {
                    Refresh();
                }
            }
        }

        private void Add_Click(object sender, EventArgs e)
        {
            if (_process != null)
            {
                // The wizard gets the plugin's window handle as its parent.
                DataPluginHelper.ShowReferencesWizard(_process, ObjectBrowserPlugin.WindowHandle, null);
            }

            // The count is checked again after the wizard, because the constructor may have left
            // AllowQuery false when there were no dependencies yet.
            if (_process != null && _process.Dependencies.Count > 0)
            {
                this.AllowQuery = true;
                this.Refresh();
            }
        }

        private void Refresh_Click(object sender, EventArgs e)
        {
            this.Refresh();
        }
    }
}
