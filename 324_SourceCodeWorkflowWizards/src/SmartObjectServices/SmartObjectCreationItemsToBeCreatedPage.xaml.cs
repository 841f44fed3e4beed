/*
 * Shows the host process as a tree of its activities and, optionally, their events, and lets the
 * user tick which items get SmartObjects, recording each unticked item by Guid in an exclusion
 * list. The constructor stores the list and the flags that decide which nodes get check boxes,
 * loads resources, then builds the tree from the Process reached through Wizard.Host. SaveData
 * walks the finished tree and edits the list passed in, so the caller sees the changes without any
 * copy-back. It also sets AllExcluded, which the caller reads to tell whether anything is still
 * selected.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using SourceCode.Framework;
using SourceCode.Framework.Design;
using SourceCode.Workflow.Authoring;
using SourceCode.Workflow.Design.SmartObjectServices;
using SourceCode.Workflow.VisualDesigners;
using SourceCode.Workflow.WizardFramework;
using SourceCode.Workflow.WizardFramework.Controls;
using SourceCode.Workflow.WizardFramework.Localization;

namespace SourceCode.Workflow.Wizards.SmartObjectServices
{
    /// <summary>
    /// Interaction logic for SmartObjectCreationItemsToBeCreatedPage.xaml
    /// </summary>
    public partial class SmartObjectCreationItemsToBeCreatedPage : WizardPage
    {
        /// <summary>
        /// Same instance the caller passed in; ProcessTreeViewItems adds and removes entries on it
        /// directly.
        /// </summary>
        private PersistableObjectList<SmartObjectCreationExcluded> _smartObjectCreationExcluded;
        private bool _activityCheckBoxEnabled;
        private bool _clientEventCheckBoxEnabled;
        private bool _serverEventCheckBoxEnabled;
        /// <summary>
        /// Set to true at the start of each SaveData and cleared by any checked checkable node, so
        /// a tree with no checkable nodes reports true.
        /// </summary>
        private bool _allExcluded;

        public SmartObjectCreationItemsToBeCreatedPage(PersistableObjectList<SmartObjectCreationExcluded> smartObjectCreationExcluded, bool activityCheckBoxEnabled, bool serverEventCheckBoxEnabled, bool clientEventCheckBoxEnabled)
        {
            SmartObjectCreationExcluded = smartObjectCreationExcluded;
            ActivityCheckBoxEnabled = activityCheckBoxEnabled;
            ClientEventCheckBoxEnabled = clientEventCheckBoxEnabled;
            ServerEventCheckBoxEnabled = serverEventCheckBoxEnabled;
            InitializeComponent();
            InitializeResources();
            LoadData();
        }

        public SmartObjectCreationItemsToBeCreatedPage(PersistableObjectList<SmartObjectCreationExcluded> smartObjectCreationExcluded, bool activityCheckBoxEnabled, bool serverEventCheckBoxEnabled, bool clientEventCheckBoxEnabled, PropertyWizard basewizard)
            : this(smartObjectCreationExcluded,activityCheckBoxEnabled, serverEventCheckBoxEnabled, clientEventCheckBoxEnabled)
        {
            // The chained constructor's LoadData ran before this assignment, so the tree is
            // rebuilt now that the wizard host and its process are reachable.
            baseWizard = basewizard;
            LoadData();
        }

        public bool ActivityCheckBoxEnabled
        {
            get { return _activityCheckBoxEnabled; }
            private set { _activityCheckBoxEnabled = value; }
        }

        public bool ServerEventCheckBoxEnabled
        {
            get { return _serverEventCheckBoxEnabled; }
            private set { _serverEventCheckBoxEnabled = value; }
        }

        public bool ClientEventCheckBoxEnabled
        {
            get { return _clientEventCheckBoxEnabled; }
            private set { _clientEventCheckBoxEnabled = value; }
        }

        /// <summary>
        /// Write-only; forwards to the base Wizard property, which LoadData reads to find the
        /// process.
        /// </summary>
        public PropertyWizard baseWizard
        {
            set
            {
                Wizard = value;
            }
        }

        public PersistableObjectList<SmartObjectCreationExcluded> SmartObjectCreationExcluded
        {
            get { return _smartObjectCreationExcluded; }
            private set { _smartObjectCreationExcluded = value; }
        }

        public bool AllExcluded
        {
            get { return _allExcluded; }
            private set { _allExcluded = value; }
        }

        /// <summary>
        /// Depth-first: each node's children are disposed and cleared before the node itself, and
        /// nodes that are not IDisposable are only detached.
        /// </summary>
        private void DisposeTreeItems(ItemCollection items)
        {
            foreach (TreeViewItem treeViewItem in items)
            {
                if(treeViewItem != null)
                {
                    if(treeViewItem.HasItems)
                    {
                        DisposeTreeItems(treeViewItem.Items);
                        treeViewItem.Items.Clear();
                    }
                    if(treeViewItem is IDisposable)
                    {
                        (treeViewItem as IDisposable).Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// Used both before rebuilding the tree and on disposal, so the old nodes never linger in
        /// trvItems.
        /// </summary>
        private void DisposeTreeItems()
        {
            if(trvItems != null)
            {
                DisposeTreeItems(trvItems.Items);
                trvItems.Items.Clear();
            }
        }

        /// <summary>
        /// Builds one process root, one node per activity, and event nodes under each activity only
        /// when server or client events are enabled. Every node's Tag holds a Guid that
        /// ProcessTreeViewItems later casts back, and a checkable node starts ticked unless its
        /// Guid is already in the exclusion list.
        /// </summary>
        private void LoadData()
        {
            DisposeTreeItems();
            if (Wizard != null)
            {
                // If the service provider is not a Process, the tree stays empty.
                var p = Wizard.Host.ServiceProvider as Process;
                if (p != null)
                {
                    // The root is a plain TreeViewItem, so the process itself is never added to or
                    // removed from the exclusion list.
                    var tviProcess = new TreeViewItem();
                    tviProcess.Header = p.Name;
                    tviProcess.IsExpanded = true;
                    tviProcess.Tag = p.Guid;

                    foreach (Activity activity in p.Activities)
                    {
                        TreeViewItem tviActivity = null;
                        if (ActivityCheckBoxEnabled)
                        {
                            tviActivity = new CheckableTreeItem();
                            (tviActivity as CheckableTreeItem).Checked = !CheckIfExcludedForSmartObjectCreation(activity.Guid);
                        }
                        else
                        {
                            tviActivity = new TreeViewItem();
                        }

                        tviActivity.Header = activity.DisplayName;
                        tviActivity.Tag = activity.Guid;
                        tviActivity.IsExpanded = true;

                        if (ServerEventCheckBoxEnabled || ClientEventCheckBoxEnabled)
                        {
                            foreach (Event serverEvent in activity.Events)
                            {
                                TreeViewItem tviServerEvent = null;
                                // Because && binds tighter than ||, this reads (client enabled and
                                // event is Client) or server enabled. For example, with only
                                // client enabled a server event gets a plain node; with server
                                // enabled every event is checkable whatever its type.
                                if (ClientEventCheckBoxEnabled && serverEvent.Type == EventTypes.Client ||
                                    ServerEventCheckBoxEnabled)
                                {
                                    tviServerEvent = new CheckableTreeItem();
                                    (tviServerEvent as CheckableTreeItem).Checked =
                                        !CheckIfExcludedForSmartObjectCreation(serverEvent.Guid);
                                }
                                else
                                {
                                    tviServerEvent = new TreeViewItem();
                                }

                                tviServerEvent.Header = serverEvent.Name;
                                tviServerEvent.IsExpanded = true;
                                tviServerEvent.Tag = serverEvent.Guid;
                                tviActivity.Items.Add(tviServerEvent);
                            }
                        }

                        tviProcess.Items.Add(tviActivity);
                    }
                    trvItems.Items.Add(tviProcess);
                }
            }
        }

        /// <summary>
        /// On an empty tree nothing resets AllExcluded, so it stays true.
        /// </summary>
        public void SaveData()
        {
            AllExcluded = true;
            foreach (TreeViewItem tvi in trvItems.Items)
            {
                ProcessTreeViewItems(tvi);
            }
        }

        private void InitializeResources()
        {
            try
            {
                // Resource loading failures are shown in a modal error message instead of being
                // thrown out of the constructor.
                using (var rm = new ResManager("SourceCode.Workflow.Wizards.SmartObjectServices.Resources.Resource"))
                {
                    rm.InitializeResources(this);
                }
            }
            catch(Exception ex)
            {
                VisualDesigners.WizardHost.ModalWindow.ShowMessage(Wizard.Host.WindowHandle, ModalWindowIconTypes.Error, Wizards.Resources.MessageBoxTitle_General.ToString(), ex.Message.ToString(), ModalWindowButtonTypes.OK);
            }
        }

        /// <summary>
        /// Linear scan by Guid; with an empty list every checkable node starts ticked.
        /// </summary>
        private bool CheckIfExcludedForSmartObjectCreation(Guid guid)
        {
            foreach (SmartObjectCreationExcluded excludedItem in SmartObjectCreationExcluded)
            {
                if (excludedItem.ExcludedItemGuid == guid)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// An unticked node adds its Guid to the list, and a ticked node removes every entry with
        /// that Guid and clears AllExcluded.
        /// </summary>
        private void ProcessTreeViewItems(TreeViewItem tvItem)
        {
            if (tvItem is CheckableTreeItem)
            {
                if (!(tvItem as CheckableTreeItem).Checked)
                {
                    SmartObjectCreationExcluded.Add(new SmartObjectCreationExcluded((Guid)tvItem.Tag));
                }
                else
                {
                    AllExcluded = false;
                    // Walks backwards so that removing an entry does not shift the indices still
                    // to be visited; this also clears every duplicate of the Guid.
                    for (int i = (SmartObjectCreationExcluded.Count - 1); i >= 0; i--)
                    {
                        SmartObjectCreationExcluded excludedItem = SmartObjectCreationExcluded[i];
                        if (excludedItem.ExcludedItemGuid == (Guid)tvItem.Tag)
                        {
                            SmartObjectCreationExcluded.Remove(excludedItem);
                            // Removed entries are disposed, so nothing else should keep using
                            // them.
                            excludedItem.Dispose();
                            excludedItem = null;
                        }
                    }
                }
            }
            // Children are visited whether or not the parent is checkable, so event nodes under a
            // plain activity node are still saved.
            foreach (TreeViewItem tvi in tvItem.Items)
            {
                ProcessTreeViewItems(tvi);
            }
        }

        /// <summary>
        /// Tree nodes are disposed only on explicit disposal. The exclusion list is released but
        /// not disposed because the caller owns it.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                DisposeTreeItems();
            }
            _smartObjectCreationExcluded = null;
            base.Dispose(disposing);
        }
    }
}
